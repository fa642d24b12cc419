/*
 * Stores the root of a saved configuration: the system settings plus the ordered module states.
 * Equality allows both sides to have no settings, and compares modules by position using
 * ModuleState.Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zallevia.CPX.Control.Serialization
{
    public class SystemState : IEquatable<SystemState>
    {     
        public SystemSettingState SystemSettings;

        public List<ModuleState> Modules;

        public bool Equals(SystemState other)
        {
            if (other == null) return false;
            if (SystemSettings == null ? other.SystemSettings != null : !SystemSettings.Equals(other.SystemSettings)) return false;
            if (Modules.SequenceEqual(other.Modules) == false) return false;
            return true;
        }

    }
}
