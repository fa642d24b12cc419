/*
 * Carries the message shown when a channel format rejects input.
 */
using System;

namespace Zallevia.CPX.Control
{
    public class InvalidValueException : ApplicationException
    {
        public InvalidValueException(string message)
            : base(message)
        {}
    }
}
