/*
 * Holds the parameter instances for one group of INI addresses and converts between a byte block
 * and their values using each address's StartByte, StartBit and Length. The constructor works in
 * three passes: it creates every instance, then links unit parameters, then subscribes to value
 * changes. The linking pass needs every sibling to exist first. SetMemoryBlock assigns each
 * instance's Value and GetMemoryBlock packs the values back into bytes. Value changes of the
 * members are relayed through the list's own ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zallevia.CPX.IniParser;

namespace Zallevia.CPX.Control
{
    public class ParameterInstanceList : List<ParameterInstance>
    {
        /// <summary>
        /// The sender is the member whose value changed, not the list.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Create instances of the parameter group.
        /// </summary>
        /// <param name="iniParser"></param>
        /// <param name="addresses"></param>
        /// <param name="parentParameter"></param>
        public ParameterInstanceList(CPXIniParser iniParser, List<CPXIniParamAddress> addresses, ParameterInstance parentParameter)
        {
            // Null addresses give an empty list with no subscriptions.
            if (addresses == null)
                return;

            //Create parameter instances
            for (int i = 0; i < addresses.Count; i++)
            {
                // Each instance receives this list so that GetUnitParameter can search its
                // siblings. Each instance also builds its own sub-parameter lists inside its
                // constructor.
                this.Add(new ParameterInstance(iniParser, addresses[i], parentParameter, this));
            }

            //set all unit parameters
            foreach (ParameterInstance p in this)
            {
                // A unit parameter can be a later sibling, so linking waits until every instance
                // has been added.
                p.UnitParameter = GetUnitParameter(p, p.IniParamDesc.UnitAddress);
            }

            //value changed event
            foreach (ParameterInstance p in this)
            {
                p.ValueChanged += new EventHandler(p_ValueChanged);
            }
        }

        private void p_ValueChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(sender as ParameterInstance, EventArgs.Empty);
        }

        /// <summary>
        /// Get the unit instance.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="unitParamAddress"></param>
        /// <returns></returns>
        public ParameterInstance GetUnitParameter(ParameterInstance p, CPXIniUnitAddress unitParamAddress)
        {
            // Matches StartByte, StartBit and Length exactly against p's own list, then against
            // each member's sub-parameters. If nothing matches there, it repeats the search from
            // p's parent.
            if (unitParamAddress != null)
            {
                foreach (ParameterInstance a in p.AssignedParameterInstanceList)
                {
                    //Found in regular parameter
                    if (a.IniParamAddress.StartByte == unitParamAddress.StartByte
                        && a.IniParamAddress.StartBit == unitParamAddress.StartBit
                        && a.IniParamAddress.Length == unitParamAddress.Length)
                        return a;

                    //Found in subparameter
                    foreach (ParameterInstance a2 in a.SubParameters)
                    {
                        // Sub-parameter start bytes are relative to their parent, so they are
                        // offset by it: a parent at byte 4 with a sub-parameter at byte 1 matches
                        // unit byte 5.
                        if (a2.IniParamAddress.StartByte + a.IniParamAddress.StartByte == unitParamAddress.StartByte
                            && a2.IniParamAddress.StartBit == unitParamAddress.StartBit
                            && a2.IniParamAddress.Length == unitParamAddress.Length)
                            return a2;
                    }
                }

                //Not found at current parameter level? Check for parent
                if (p.ParentParameter != null)
                    return this.GetUnitParameter(p.ParentParameter, unitParamAddress);
            }
            // Null when there is no unit address or no match up the parent chain.
            return null;
        }

        /// <summary>
        /// Apply default values to all parameters.
        /// </summary>
        /// <param name="paramDefaults"></param>
        public void SetDefaultValues(byte[] paramDefaults)
        {
            // A null block skips loading, and the current values simply become the defaults.
            if (paramDefaults != null)
                this.SetMemoryBlock(paramDefaults);

            foreach (ParameterInstance p in this)
            {
                //Workaround: Set default value to memory block value.
                p.DefaultValue = p.Value;
            }
        }
       
        /// <summary>
        /// Add values to memory block by attached parameter instances.
        /// </summary>
        public byte[] GetMemoryBlock()
        {
            // Starts zeroed at the size DetermineMemorySize computes, so bits not covered by any
            // member stay 0.
            byte[] memory = new byte[DetermineMemorySize()];

            foreach (ParameterInstance p in this)
            {
                CPXIniParamAddress a = p.IniParamAddress;
                int byteLength = a.Length / 8;

                long value = p.Value;

                if (byteLength == 0)
                {
                    // Fields shorter than a byte are shifted to StartBit and ORed in, with the
                    // cast keeping the low 8 bits: Length 3, StartBit 2 and value 5 set 0x14.
                    memory[a.StartByte] |= (byte)(value << a.StartBit);
                }
                else
                {
                    byte[] val = BitConverter.GetBytes(value);

                    for (int i = 0; i < byteLength; i++)
                    {
                        // Whole-byte fields copy their low byteLength bytes little-endian from
                        // StartByte.
                        memory[a.StartByte + i] = val[i];
                    }
                }
            }

            return memory;
        }

        /// <summary>
        /// Set parameter instance values from memory block.
        /// </summary>
        /// <param name="memory"></param>
        public void SetMemoryBlock(byte[] memory)
        {
            long value = 0;

            foreach (ParameterInstance p in this)
            {
                CPXIniParamAddress a = p.IniParamAddress;
                int byteLength = a.Length / 8;
                int bitLength = a.Length % 8;

                //Extrakt bits
                if (byteLength == 0)
                {                 
                    // Masks the field and shifts it down: Length 3 and StartBit 2 give mask 0x1C,
                    // and byte 0x34 yields 0x14 >> 2 = 5.
                    value = (((1 << a.Length) - 1) << a.StartBit & memory[a.StartByte]) >> a.StartBit;
                }
                else
                {
                    byte[] val = new byte[8];

                    for (int i = 0; i < byteLength; i++)
                    {
                        val[i] = memory[i + a.StartByte];
                    }

                    // The rest of the 8-byte buffer is zero, so whole-byte fields are read
                    // unsigned.
                    value = BitConverter.ToInt64(val, 0);
                }

                // Each assignment triggers the parent sync in the Value setter, so the parent is
                // re-read once per changed member.
                p.Value = value;
            }
        }

        /// <summary>
        /// Determine the memory size the parameter list may hold.
        /// </summary>
        /// <returns></returns>
        private int DetermineMemorySize()
        {
            // Takes the highest end bit over all members and rounds up to bytes: StartByte 2,
            // StartBit 4 and Length 4 end at bit 24, giving 3 bytes. An empty list gives 0.
            return (int)Math.Ceiling((double)(this.Select(x => (x.IniParamAddress.StartByte * 8) + x.IniParamAddress.StartBit + x.IniParamAddress.Length).DefaultIfEmpty().Max()) / 8);
        }
    }
}
