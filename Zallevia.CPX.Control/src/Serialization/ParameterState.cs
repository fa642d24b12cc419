/*
 * Stores one saved parameter value. The value is held as ulong, so Saver's cast from long keeps
 * negative values as their bit pattern.
 */
using System;
using System.Xml.Serialization;

namespace Zallevia.CPX.Control.Serialization
{
    public class ParameterState : IEquatable<ParameterState>
    {
        [XmlAttribute]
        public ulong Value;

        public bool Equals(ParameterState other)
        {
            if (other == null) return false;
            if (Value != other.Value) return false;
            return true;
        }
    }
}
