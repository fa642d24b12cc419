/*
 * Stores the saved form of one I/O channel: its active flag and value as XML attributes, and an
 * optional text note. Equality compares only the flag and the value, so two channels that differ
 * only in AdditionalInfo are treated as equal.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Zallevia.CPX.Control.Serialization
{
    public class ChannelState : IEquatable<ChannelState>
    {
        [XmlAttribute]
        public bool IsActive;

        [XmlAttribute]
        public ulong Value;

        [OptionalField]
        public string AdditionalInfo;

        public bool Equals(ChannelState other)
        {
            if (other == null) return false;
            if (IsActive != other.IsActive) return false;
            if (Value != other.Value) return false;
            return true;
        }
    }
}
