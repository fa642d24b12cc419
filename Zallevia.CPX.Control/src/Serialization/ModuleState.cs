/*
 * Stores the saved form of one module: its INI identity (Code and Subcode), its channel index, its
 * parameter values, per-channel force, idle and fail-safe states, and data used only by CPI and
 * 2CI2DO modules. The constructor creates every list empty and sets Serial and Revision to "-", so
 * a freshly built or partly filled state can be compared or loaded without null lists. Equality
 * checks every field except AdditionalInfo, and compares lists element by element in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Zallevia.CPX.Control.Serialization
{
    /// <summary>
    /// Code and Subcode are what Loader uses to find the INI definition again.
    /// </summary>
    public class ModuleState : IEquatable<ModuleState>
    {
        [XmlAttribute]
        public int Code;

        [XmlAttribute]
        public int Subcode;

        [XmlAttribute]
        public int Channel;

        public List<ParameterState> Parameters;

        public List<ParameterState> ReadOnlyParameters;

        /// <summary>
        /// Holds the 16 CPI slot Ids in row-major order, as written by Saver.
        /// </summary>
        public List<int> CPModules;

        public List<byte[]> Objects2CI2DO;

        public List<ChannelState> ForceIChannels;
        public List<ChannelState> ForceOChannels;
        public List<ChannelState> IdleOChannels;
        public List<ChannelState> FailSafeOChannels;

        public string Revision;
        public string Serial;

        [OptionalField]
        public string AdditionalInfo;

        
        public ModuleState()
        {
            Parameters = new List<ParameterState>();
            ReadOnlyParameters = new List<ParameterState>();
            CPModules = new List<int>();
            ForceIChannels = new List<ChannelState>();
            ForceOChannels = new List<ChannelState>();
            IdleOChannels = new List<ChannelState>();
            FailSafeOChannels = new List<ChannelState>();
            Objects2CI2DO = new List<byte[]>();
            Serial = "-";
            Revision = "-";
        }

        #region Equality

        public bool Equals(ModuleState other)
        {
            if (other == null) return false;
            if (Code != other.Code) return false;
            if (Subcode != other.Subcode) return false;
            if (Channel != other.Channel) return false;
            // SequenceEqual uses ParameterState.Equals and ChannelState.Equals, so each list must
            // match in both length and order.
            if (Parameters.SequenceEqual(other.Parameters) == false) return false;
            if (ReadOnlyParameters.SequenceEqual(other.ReadOnlyParameters) == false) return false;
            if (CPModules.SequenceEqual(other.CPModules) == false) return false;
            // The objects are compared by content, so states read back separately compare equal.
            if (Objects2CI2DO.Count != other.Objects2CI2DO.Count) return false;
            // Zip only pairs items up to the shorter list, which is why the counts are checked on
            // the line before.
            if (Objects2CI2DO.Zip(other.Objects2CI2DO, (a, b) => a.SequenceEqual(b)).Contains(false)) return false;
            if (ForceIChannels.SequenceEqual(other.ForceIChannels) == false) return false;
            if (ForceOChannels.SequenceEqual(other.ForceOChannels) == false) return false;
            if (IdleOChannels.SequenceEqual(other.IdleOChannels) == false) return false;
            if (FailSafeOChannels.SequenceEqual(other.FailSafeOChannels) == false) return false;
            if (Serial != other.Serial) return false;
            if (Revision != other.Revision) return false;
            return true;
        }

        #endregion
    }
}
