/*
 * Wraps one INI parameter, its address and description, and a raw 64-bit value, and links
 * instances into a tree. Each instance owns a ParameterInstanceList of sub-parameters, and their
 * values are bit fields inside this instance's value bytes. Setting Value pushes the bytes down to
 * the sub-parameters and asks the parent to rebuild its own value from its sub-parameters, so both
 * directions stay consistent. TryParse turns user text into Value according to the format and
 * range, and GetParameterAsString turns a value back into text. An optional unit parameter, whose
 * value selects a unit info by Id, supplies the unit text and the decimal scaling.
 */
using Zallevia.CPX.Control.Model;
using Zallevia.CPX.IniParser;
using System;
using System.Globalization;
using System.Linq;

namespace Zallevia.CPX.Control
{
    public class ParameterInstance : ModelBase
    {
        /// <summary>
        /// The sibling or ancestor instance whose value selects which unit info applies; set by
        /// ParameterInstanceList after all siblings exist.
        /// </summary>
        private ParameterInstance _unitParameter;
        private ParameterInstance _parentParameter;
        private String _name;
        /// <summary>
        /// Raw bit pattern after ApplyAndOrMask. Signed values are decoded from it only when
        /// displayed.
        /// </summary>
        private long _value;
        private CPXIniParamAddress _iniParamAddress;
        private CPXIniParameter _iniParamDesc;
        private CPXIniParamText _text;
        private long _defaultValue;
        private ParameterInstanceList _subParameters;

        public event EventHandler ValueChanged;

        /// <summary>
        /// Suffixes appended by GetParameterAsString and stripped again by TryParse, so displayed
        /// text can be parsed back.
        /// </summary>
        private static String FormatSymbolBinary = "b";
        private static String FormatSymbolPercent = "%";
        private static String FormatSymbolHexadecimal = "h";
        private static String FormatSymbolOctal = "o";

        /// <summary>
        /// Constructor for ParamInstance.
        /// </summary>
        /// <param name="iniParser"></param>
        /// <param name="iniParamAddress"></param>
        public ParameterInstance(CPXIniParser iniParser, CPXIniParamAddress iniParamAddress, ParameterInstance parentParameter, ParameterInstanceList assignedParameterInstanceList)
        {
            //Parameter definition
            this.IniParamAddress = iniParamAddress;
            // The parent has to be known before the sub-parameters are built, because
            // GetUnitParameter climbs through ParentParameter while searching.
            this.ParentParameter = parentParameter;

            //Get Ini-Parameter
            this.IniParamDesc = iniParser.Parameters.Get(iniParamAddress);
            // Text is null when no text entry has the descriptor's TextNumber.
            this.Text = iniParser.Parameters.Texts.FirstOrDefault(t =>
                {
                    return t.Id == this.IniParamDesc.TextNumber;
                }
            );

            //Create sub parameter instances
            this.AssignedParameterInstanceList = assignedParameterInstanceList;
            // Needs IniParamDesc and IniParamAddress, so it must come after both are assigned.
            CalculateMinMaxValues();
            this.SubParameters = new ParameterInstanceList(iniParser, this.IniParamDesc.SubParameterAddresses, this);
            // Value is still 0 here, so all sub-parameters start at zero.
            this.SubParameters.SetMemoryBlock(BitConverter.GetBytes(this.Value));
        }

        /// <summary>
        /// Calculate local parameter dependant minimum and maximum value.
        /// </summary>
        private void CalculateMinMaxValues()
        {
            // Minimum
            this.Minimum = 0;

            // Maximum
            this.Maximum = (decimal)(Math.Pow(2, this.IniParamAddress.Length) - 1);

            // Use ini-range, if defined.
            if (this.IniParamDesc.RangeMin != 0)
                this.Minimum = this.IniParamDesc.RangeMin;

            // Use ini-range, if defined, and smaller to the address-dependant maximum.
            if (this.IniParamDesc.RangeMax != 0 && this.IniParamDesc.RangeMax < this.Maximum)
                this.Maximum = this.IniParamDesc.RangeMax;

            // When there is no limitation in ini-file, calculate minimum and maximum range dynamically
            if (this.IniParamDesc.Format == CPXIniParamFormat.signedValue ||
                this.IniParamDesc.Format == CPXIniParamFormat.signedValue_2)
            {
                // Signed formats with no ini limit are centred on zero: an 8-bit field with
                // maximum 255 gets -128..127, from floor(-127.5) and floor(127.5).
                if (this.IniParamDesc.RangeMin == 0)
                    this.Minimum = Math.Floor(this.Maximum/2 * -1);
                if (this.IniParamDesc.RangeMax == 0)
                    this.Maximum = Math.Floor(this.Maximum/2);
            }
        }

        /// <summary>
        /// CPX-Ini-Parameter-Address
        /// </summary>
        public CPXIniParamAddress IniParamAddress
        {
            // The address and description are reference types, and their setters compare with ==,
            // so PropertyChanged fires only when a different object is assigned.
            get
            {
                return _iniParamAddress;
            }

            set
            {
                if (_iniParamAddress == value)
                    return;

                _iniParamAddress = value;
                OnPropertyChanged("IniParamAddress");
            }
        }

        /// <summary>
        /// CPX-Ini-Parameter
        /// </summary>
        public CPXIniParameter IniParamDesc
        {
            get
            {
                return _iniParamDesc;
            }

            set
            {
                if (_iniParamDesc == value)
                    return;

                _iniParamDesc = value;
                OnPropertyChanged("IniParamDesc");
            }
        }

        /// <summary>
        /// CPX-Ini-Param-Text
        /// </summary>
        public CPXIniParamText Text
        {
            get
            {
                return _text;
            }

            set
            {
                if (_text == value)
                    return;

                _text = value;
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// Optional ParameterInstance Object to display the unit Parameters.
        /// </summary>
        public ParameterInstance UnitParameter
        {
            get
            {
                return _unitParameter;
            }

            // Subscribing makes a value change of the unit parameter re-raise this ValueChanged
            // and a Unit PropertyChanged.
            set
            {
                _unitParameter = value;

                if (_unitParameter != null)
                    _unitParameter.ValueChanged += new EventHandler(_UnitParameter_ValueChanged);

                OnPropertyChanged("UnitParameter");
            }
        }

        /// <summary>
        /// Optional parameter instance name.
        /// </summary>
        public String Name
        {
            get
            {
                // A null name means the default name is rebuilt from the address and description
                // on every read; assigning null restores it.
                if (_name == null)
                    return GetDefaultName(this.IniParamAddress, this.IniParamDesc);

                return _name;
            }

            set
            {
                if (_name == value)
                    return;

                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// The value of the parameter instance.
        /// </summary>
        public long Value
        {
            get
            {
                return _value;
            }

            // Order: mask the value, skip if it is unchanged, sync the parent, push bytes to the
            // children, then raise the events. The early return ends the parent and child round
            // trip as soon as the values already match.
            set
            {
                value = ApplyAndOrMask(value);

                if (_value == value)
                    return;

                _value = value;

                // The parent rebuilds its whole value from the memory block of all its
                // sub-parameters, which now includes this new value.
                if (_parentParameter != null)
                    _parentParameter.ReadFromSubParameters();

                // Sub-parameters receive the 8 little-endian bytes; their own setters return early
                // where a field did not change.
                if (this.SubParameters.Count > 0)
                    this.SubParameters.SetMemoryBlock(BitConverter.GetBytes(_value));

                if (this.ValueChanged != null)
                    this.ValueChanged(this, null);

                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Unit
        /// </summary>
        public string Unit
        {
            get
            {
                // Returns an empty string when there is no unit address or no matching unit info.
                var info = this.GetUnitInfo();

                if (info == null)
                    return "";
                else
                    return info.Unit;
            }
        }

        /// <summary>
        /// The default value of the parameter instance.
        /// </summary>
        public long DefaultValue
        {
            get
            {
                return _defaultValue;
            }

            set
            {
                if (_defaultValue == value)
                    return;

                _defaultValue = value;

                // SetDefaultValues loads these bytes into the sub-parameters' Value before copying
                // them into DefaultValue, so assigning a default also changes their current values
                // and, through the parent sync, this Value.
                if (this.SubParameters.Count > 0)
                    this.SubParameters.SetDefaultValues(BitConverter.GetBytes(_defaultValue));

                OnPropertyChanged("DefaultValue");
            }
        }

        /// <summary>
        /// List of subparameters.
        /// </summary>
        public ParameterInstanceList SubParameters
        {
            get
            {
                return _subParameters;
            }

            set
            {
                if (_subParameters == value)
                    return;

                _subParameters = value;
                OnPropertyChanged("SubParameters");
            }
        }

        /// <summary>
        /// Parent parameter.
        /// </summary>
        public ParameterInstance ParentParameter
        {
            get
            {
                return _parentParameter;
            }

            private set
            {
                if (_parentParameter == value)
                    return;

                _parentParameter = value;
                OnPropertyChanged("ParentParameter");
            }
        }

        /// <summary>
        /// Reference ParameterInstanceList to the assigned ParameterInstances for future use.
        /// </summary>
        public ParameterInstanceList AssignedParameterInstanceList { get; private set; }

        /// <summary>
        /// Minimum value.
        /// Get calculated final valid minimum value of this parameter instance.
        /// </summary>
        public decimal Minimum { get; private set; }

        /// <summary>
        /// Maximum value.
        /// Get calculated final valid maximum value of this parameter instance.
        /// </summary>
        public decimal Maximum { get; private set; }

        /// <summary>
        /// Get decimal value depending on the INI-Parameter values.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private decimal GetDecimalValue(long value)
        {
            // Signed formats sign-extend the field to its width. For an 8-bit field holding 0xFE,
            // bytes[0] is 254, so bytes[1] becomes 0xFF and Int16 0xFFFE gives -2. 24-bit fields
            // are extended into the fourth byte the same way. Unsigned formats and other lengths
            // return the raw value unchanged.
            if (this.IniParamDesc.Format == CPXIniParamFormat.signedValue ||
                this.IniParamDesc.Format == CPXIniParamFormat.signedValue_2)
            {
                byte[] bytes = BitConverter.GetBytes(value);
                switch (this.IniParamAddress.Length)
                {
                    case 8:
                        if (bytes[0] > 127)
                            bytes[1] = 0xff; //Negative value
                        return BitConverter.ToInt16(bytes, 0);
                    case 16:
                        return BitConverter.ToInt16(bytes, 0);
                    case 24:
                        if (bytes[2] > 127)
                            bytes[3] = 0xff; //Negative value
                        return BitConverter.ToInt32(bytes, 0);
                    case 32:
                        return BitConverter.ToInt32(bytes, 0);
                    case 64:
                        return BitConverter.ToInt64(bytes, 0);
                }
            }

            return value;
        }

        /// <summary>
        /// Set value bases on decimal depending on Ini-Value.
        /// </summary>
        /// <param name="value"></param>
        private void SetDecimalValue(decimal value)
        {
            // decimal.ToInt64 truncates toward zero, so a scaled 12.7 is stored as 12. A negative
            // result is kept as a full 64-bit long; a memory block stores only the field's low
            // bytes, and GetDecimalValue sign-extends them again.
            if (this.IniParamDesc.Format == CPXIniParamFormat.signedValue)
            {
                byte[] bits = BitConverter.GetBytes(decimal.ToInt64(value));
                this.Value = BitConverter.ToInt64(bits, 0);
            }
            else
            {
                this.Value = decimal.ToInt64(value);
            }
        }

        /// <summary>
        /// Read current value from subparameters.
        /// </summary>
        public void ReadFromSubParameters()
        {
            // The sub-parameter block is copied into a zeroed 8-byte buffer, so a 2-byte block
            // fills only the low bytes of the new value.
            byte[] memory = new byte[8];
            this.SubParameters.GetMemoryBlock().CopyTo(memory, 0);
            this.Value = BitConverter.ToInt64(memory, 0);
        }

        /// <summary>
        /// Try parsing the value from the user interface.
        /// </summary>
        /// <param name="value">The value from the user interface.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>True, if the value could be parsed.</returns>
        public bool TryParse(String value, out String errorMessage)
        {
            // Each branch strips the format's suffix, parses the text, checks it against Maximum
            // and then assigns Value, which propagates through the tree. On failure Value is left
            // unchanged and errorMessage holds a resource text.
            errorMessage = "";

            switch (this.IniParamDesc.Format)
            {
                case CPXIniParamFormat.binary:
                    try
                    {
                        // For example, "101 b" becomes "101" and parses to 5.
                        value = value.Replace(FormatSymbolBinary, String.Empty).Trim();
                        long newValue = Convert.ToInt64(value, 2);

                        // A value over Maximum is thrown as a FormatException so that it reaches
                        // the same range message as a parse error.
                        if (newValue > this.Maximum)
                            throw new FormatException();

                        this.Value = newValue;
                        return true;
                    }
                    catch
                    {
                        // The upper bound is shown in base 2; Maximum 255 appears as 11111111.
                        var max = Convert.ToString((long)this.Maximum, 2);
                        errorMessage = String.Format(Resources.CpxStrings.Param_Err_Range, "0", max);
                        return false;
                    }

                case CPXIniParamFormat.octal:
                case CPXIniParamFormat.octal_2:
                    try
                    {
                        // Spaces are removed as well because octal_2 output groups its digits with
                        // spaces; "17 o" parses to 15.
                        value = value.Replace(FormatSymbolOctal, String.Empty).Replace(" ", String.Empty).Trim();
                        long newValue = Convert.ToInt64(value, 8);

                        if (newValue > this.Maximum)
                            throw new FormatException();

                        this.Value = newValue;
                        return true;
                    }
                    catch
                    {
                        var max = Convert.ToString((long)this.Maximum, 8);
                        errorMessage = String.Format(Resources.CpxStrings.Param_Err_Range, "0", max);
                        return false;
                    }

                case CPXIniParamFormat.hexadecimal:
                case CPXIniParamFormat.hexadecimal_2:
                    try
                    {
                        // Spaces are removed because hexadecimal_2 output is grouped. Range errors
                        // return the range message, and parse failures fall to the catch with the
                        // hex input message.
                        value = value.Replace(FormatSymbolHexadecimal, String.Empty).Replace(" ", String.Empty).Trim();
                        long newValue = Int64.Parse(value, NumberStyles.HexNumber);

                        if (newValue > this.Maximum)
                        {
                            var max = ((long)this.Maximum).ToString("X");
                            errorMessage = String.Format(Resources.CpxStrings.Param_Err_Range, "0", max);
                            return false;
                        }

                        this.Value = newValue;
                        return true;
                    }
                    catch
                    {
                        errorMessage = Resources.CpxStrings.Param_Err_HexInput;
                        return false;
                    }

                case CPXIniParamFormat.ipAddress:
                    {
                        if (String.IsNullOrEmpty(value))
                        {
                            errorMessage = Resources.CpxStrings.Param_Err_IpInput;
                            return false;
                        }

                        // Expects exactly four dot-separated parts, each parsed by byte.TryParse,
                        // so each must be 0 to 255.
                        String[] values = value.Split('.');

                        if (values.Length != 4)
                        {
                            errorMessage = Resources.CpxStrings.Param_Err_IpInput2;
                            return false;
                        }

                        byte[] newValue = new byte[4];
                        for (int i = 0; i < 4; i++)
                        {
                            if (!byte.TryParse(values[i], out newValue[i]))
                            {
                                errorMessage = Resources.CpxStrings.Param_Err_IpInput3;                                
                                return false;
                            }
                        }

                        // The first part goes into the lowest byte, the same order
                        // GetParameterAsString reads them back. ToUInt32 keeps the result
                        // non-negative.
                        this.Value = BitConverter.ToUInt32(newValue, 0);
                        return true;
                    }

                case CPXIniParamFormat.macAddress:
                    {
                        if (String.IsNullOrEmpty(value))
                        {
                            errorMessage = Resources.CpxStrings.Param_Err_MacInput;
                            return false;
                        }

                        String[] values = value.Split(':');

                        if (values.Length != 6)
                        {
                            errorMessage = Resources.CpxStrings.Param_Err_MacInput2;
                            return false;
                        }

                        // Eight bytes so that ToInt64 can read it; the top two bytes stay zero.
                        byte[] newValue = new byte[8];
                        for (int i = 0; i < 6; i++)
                        {
                            // Each of the six colon-separated parts is read as hex, and the first
                            // part becomes the lowest byte.
                            if (!byte.TryParse(values[i], NumberStyles.HexNumber, CultureInfo.CurrentCulture.NumberFormat, out newValue[i]))
                            {
                                errorMessage = Resources.CpxStrings.Param_Err_MacInput3;
                                return false;
                            }
                        }

                        this.Value = BitConverter.ToInt64(newValue, 0);
                        return true;
                    }

                case CPXIniParamFormat.percentage:
                    try
                    {
                        value = value.Replace(FormatSymbolPercent, String.Empty).Trim();
                        // Convert.ToInt64 parses with the current culture, so "50 %" gives 50.
                        long newValue = Convert.ToInt64(value);

                        if (newValue > this.Maximum)
                            throw new FormatException();

                        this.Value = newValue;
                        return true;
                    }
                    catch
                    {
                        errorMessage = String.Format(Resources.CpxStrings.Param_Err_Range, Minimum.ToString(), Maximum.ToString());
                        return false;
                    }

                case CPXIniParamFormat.signedValue:
                case CPXIniParamFormat.unsignedValue:
                case CPXIniParamFormat.signedValue_2:
                case CPXIniParamFormat.unsignedValue_2:
                    {
                        // Keeps only digits, separators and signs, so "12.5 bar" becomes "12.5"
                        // before decimal.TryParse reads it in the current culture.
                        value = System.Text.RegularExpressions.Regex.Replace(value, @"[^0-9.,+-]", String.Empty).Trim();
                        decimal newValue = default(decimal);
                        Boolean result = decimal.TryParse(value, out newValue);
                        
                        decimal factor = 1;
                        var unit = GetUnitInfo();
                        
                        if (unit != null)
                            factor = (decimal)Math.Pow(10, unit.Precision);

                        newValue *= factor;

                        if (result == false || newValue < this.Minimum || newValue > this.Maximum)
                        {
                            // The bounds are divided back by the factor, so Maximum 1000 at
                            // Precision 1 is reported as 100.
                            errorMessage = String.Format(Resources.CpxStrings.Param_Err_Range, (this.Minimum / factor).ToString(), (this.Maximum / factor).ToString());
                            return false;
                        }
                        
                        this.SetDecimalValue(newValue);
                        return true;
                    }
            }

            // Formats without a branch here, such as multiState, reject all text.
            errorMessage = Resources.CpxStrings.Param_Err_Format;
            return false;
        }

        /// <summary>
        /// Splitt a string every n characters.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="partSize"></param>
        /// <returns></returns>
        private static System.Collections.Generic.IList<String> SplitStringToParts(String s, int partSize)
        {
            var parts = new System.Collections.Generic.List<String>();

            // Cuts from the left in chunks of partSize, with a shorter last chunk: "abcdefg" in 3s
            // gives "abc", "def", "g".
            for (int i = 0; i < s.Length; i += partSize)
                parts.Add(s.Substring(i, Math.Min(partSize, s.Length - i)));

            return parts;
        }

        /// <summary>
        /// Get the data representation as string.
        /// </summary>
        /// <param name="value">the value</param>
        /// <param name="includeUnit">true: append unit (for example "26 bar"); false: return only value (for example "26")</param>
        /// <returns></returns>
        public String GetParameterAsString(long value, Boolean includeUnit = true)
        {
            // Little-endian bytes of the value, used by the IP and MAC cases.
            byte[] val = BitConverter.GetBytes(value);

            switch (this.IniParamDesc.Format)
            {
                case CPXIniParamFormat.binary:
                    return String.Format("{0} {1}", Convert.ToString(value, 2), FormatSymbolBinary);

                case CPXIniParamFormat.octal:
                case CPXIniParamFormat.octal_2:
                    // The octal_2 grouping runs over the whole string, suffix included: "1234 o"
                    // becomes "123 4 o".
                    String octalString = String.Format("{0} {1}", Convert.ToString(value, 8), FormatSymbolOctal);

                    //Spaces after 3 chars
                    if (this.IniParamDesc.Format == CPXIniParamFormat.octal_2)
                        octalString = String.Join(" ", SplitStringToParts(octalString, 3));

                    return octalString;

                case CPXIniParamFormat.hexadecimal:
                case CPXIniParamFormat.hexadecimal_2:
                    // A negative long prints as 16 hex digits. Grouping by 4 also includes the
                    // suffix, so "1A2B3 h" becomes "1A2B 3 h".
                    String hexString = String.Format("{0} {1}", value.ToString("X"), FormatSymbolHexadecimal);

                    //Spaces after 4 chars
                    if (this.IniParamDesc.Format == CPXIniParamFormat.hexadecimal_2)
                        hexString = String.Join(" ", SplitStringToParts(hexString, 4));

                    return hexString;

                case CPXIniParamFormat.ipAddress:
                    return String.Format("{0:D}.{1:D}.{2:D}.{3:D}", val[0], val[1], val[2], val[3]);

                case CPXIniParamFormat.macAddress:
                    // Only the six lowest bytes are shown, matching the eight-byte buffer that
                    // TryParse fills.
                    return String.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                        val[0], val[1], val[2], val[3], val[4], val[5]);

                case CPXIniParamFormat.percentage:
                    return String.Format("{0} {1}", Convert.ToString(value), FormatSymbolPercent);

                case CPXIniParamFormat.signedValue:
                case CPXIniParamFormat.unsignedValue:
                case CPXIniParamFormat.signedValue_2:
                case CPXIniParamFormat.unsignedValue_2:
                    {
                        // The culture's number format is cloned with a space as the group
                        // separator, so 12345 prints as "12 345".
                        decimal number = this.GetDecimalValue(value);
                        NumberFormatInfo numberFormat = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
                        numberFormat.NumberGroupSeparator = " ";
                        String mask = "#,0";

                        var info = this.GetUnitInfo();
                        
                        if (info != null)
                        {
                            // With Precision 2, raw 1234 becomes 12.34 and the mask becomes
                            // "#,0.00", giving "12.34" followed by the unit when includeUnit is
                            // true.
                            var factor = (decimal)Math.Pow(10, info.Precision);
                            number = number / factor;

                            if(info.Precision > 0)
                                mask = String.Format("{0}.{1}", mask, new String('0', info.Precision));
                            
                            var v = number.ToString(mask, numberFormat);

                            if (includeUnit == false)
                                return v;
                            else
                                return String.Format("{0} {1}", v, info.Unit);
                        }
                        else
                        {
                            return number.ToString(mask, numberFormat);
                        }
                    }

                default:
                    break;
            }

            // Formats without a text form get this resource message instead of a number.
            return Resources.CpxStrings.Param_Err_NoTextualRepresentation;
        }

        /// <summary>
        /// Get the attached CPX unit info.
        /// </summary>
        /// <returns></returns>
        private CPXIniUnitInfo GetUnitInfo()
        {
            //Does not have unit address
            if (this.IniParamDesc.UnitAddress == null)
                return null;

            //Check maybe default unit parameter without unit parameter pointer
            if (_unitParameter == null)
            {
                // Without a unit parameter the first unit info is taken as the default; otherwise
                // the info whose Id equals the unit parameter's value is used. If no info matches,
                // the result is null and callers use factor 1 with no unit text.
                return this.IniParamDesc.UnitAddress.Unit.Infos.FirstOrDefault();
            }
            else
            {
                //Try to get the unit the following parameter points.
                return this.IniParamDesc.UnitAddress.Unit.Infos.FirstOrDefault(x => (x.Id == (int)_unitParameter.Value));
            }
        }

        /// <summary>
        /// Return value as string.
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            // Includes the unit text, so the result is display text and not always parseable by
            // TryParse.
            return this.GetParameterAsString(this.Value, true);
        }

        /// <summary>
        /// Get Default Text for Parameter.
        /// </summary>
        /// <param name="iniParamAddress"></param>
        /// <param name="iniParameter"></param>
        /// <returns></returns>
        private static String GetDefaultName(CPXIniParamAddress iniParamAddress, CPXIniParameter iniParameter)
        {
            // Input and output addresses are prefixed with a localized word and their channel
            // number; any other type uses only the description text.
            if (iniParamAddress.Type == CPXIniParamType.Input)
                return String.Format("{0} {1}: {2}", Resources.CpxStrings._Input, iniParamAddress.Channel, iniParameter.Text);
            if (iniParamAddress.Type == CPXIniParamType.Output)
                return String.Format("{0} {1}: {2}", Resources.CpxStrings._Output, iniParamAddress.Channel, iniParameter.Text);

            return iniParameter.Text.ToString();
        }

        /// <summary>
        /// Unit-Parameter valueChanged-Event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _UnitParameter_ValueChanged(object sender, EventArgs e)
        {
            // A change of unit alters the display but not the raw value, so listeners are told
            // through ValueChanged and a Unit PropertyChanged.
            if (this.ValueChanged != null)
                ValueChanged(this, null);

            this.OnPropertyChanged("Unit");
        }

        /// <summary>
        /// Apply AndMaskFor multi state
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private long ApplyAndOrMask(long value)
        {
            // For multiState, a positive RangeMin acts as a bit mask: RangeMin 0x0F turns 0x35
            // into 0x05. The same RangeMin also becomes Minimum in CalculateMinMaxValues.
            if (this.IniParamDesc.Format == CPXIniParamFormat.multiState && this.IniParamDesc.RangeMin > 0)
                value = value & this.IniParamDesc.RangeMin;
            
            return value;
        }
    }
}
