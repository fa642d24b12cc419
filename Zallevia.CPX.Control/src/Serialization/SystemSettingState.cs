/*
 * Stores the saved system-level settings: the C-Bus master's INI Code and Subcode, the selected
 * idle and fail-safe mode indexes, and the system and trace parameter values. A master code of -1,
 * which is the default, stands for no master. Equality compares every field, and compares the
 * parameter lists by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Zallevia.CPX.Control.Serialization
{
    public class SystemSettingState : IEquatable<SystemSettingState>
    {
        [XmlAttribute]
        public int CBusMasterCode = -1;

        [XmlAttribute]
        public int CBusMasterSubcode = -1;

        [XmlAttribute]
        public int IdleMode;

        [XmlAttribute]
        public int FailSafeMode;

        public List<ParameterState> SystemParameters;
        public List<ParameterState> TraceParameters;

        public SystemSettingState()
        {
            SystemParameters = new List<ParameterState>();
            TraceParameters = new List<ParameterState>();
        }

        /// <summary>
        /// Sets the master identity on top of the default constructor, so the parameter lists are
        /// still created.
        /// </summary>
        public SystemSettingState(int CBusMasterCode, int CBusMasterSubcode) : this()
        {
            this.CBusMasterCode = CBusMasterCode;
            this.CBusMasterSubcode = CBusMasterSubcode;
        }

        public bool Equals(SystemSettingState other)
        {
            if (other == null) return false;
            if (CBusMasterCode != other.CBusMasterCode) return false;
            if (CBusMasterSubcode != other.CBusMasterSubcode) return false;
            if (IdleMode != other.IdleMode) return false;
            if (FailSafeMode != other.FailSafeMode) return false;
            if (SystemParameters.SequenceEqual(other.SystemParameters) == false) return false;
            if (TraceParameters.SequenceEqual(other.TraceParameters) == false) return false;
            return true;
        }
    }
}
