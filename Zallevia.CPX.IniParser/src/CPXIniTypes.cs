using System;
using System.Collections.Generic;

namespace Zallevia.CPX.IniParser
{
    public class CPXIniCatalog
    {
        /// <summary>
        /// Anzahl der Modulklassen
        /// </summary>
        public int ClassCount { get; set; }
        /// <summary>
        /// Anzahl der Module
        /// </summary>
        public int ModuleCount { get; set; }
        /// <summary>
        /// Alle Modulklassen
        /// </summary>
        public List<CPXIniClass> Classes { get; set; }
    }

    /// <summary>
    /// Kennt Text, parameter format, unit adresse,
    /// </summary>
    public class CPXIniChannel
    {
        public int Id { get; private set; }
        public CPXIniChannel (int Id)
        {
            this.Id = Id;
        }

        /// <summary>
        /// Sets HasText together with Text. Assigning the Text property directly leaves HasText
        /// unchanged.
        /// </summary>
        public void SetText (CPXIniText Text)
        {
            this.HasText = true;
            this.Text = Text;
        }

        public bool HasText { get; set; }
        /// <summary>
        /// Unlike HasText and HasFormat, this flag is not stored. It is derived, so it stays true
        /// exactly while UnitAddress is assigned.
        /// </summary>
        public bool HasUnit { get { return UnitAddress != null; } }
        public bool HasFormat { get; set; }
        public CPXIniText Text { get; set; }
        public CPXIniParamFormat Format { get; set; }
        public CPXIniUnitAddress UnitAddress { get; set; }
    }

    public class CPXIniClass
    {
        public CPXIniText Name { get; set; }
        public int Id { get; set; }
        public int Start { get; set; }
        public int Stop { get; set; }
    }

    public class CPXIniClassCollection
    {
        public List<CPXIniClass> Classes { get; set; }

        /// <summary>
        /// Find returns the first class with a matching id, or null if there is none. It throws if
        /// Classes is null.
        /// </summary>
        public CPXIniClass GetById(int id)
        {
            return Classes.Find(c => c.Id == id);
        }
    }

    public class CPXIniCPModule
    {
        public int Id { get; set; }
        public CPXIniText Text { get; set; }
        public CPXIniModuleChannel Channel { get; set; }
        public List<CPXIniParamAddress> ParamAddresses { get; set; }
        public Version Obsolete { get; set; }

        /// <summary>
        /// Throws NullReferenceException when Text has not been assigned.
        /// </summary>
        public override string ToString()
        {
            return Text.ToString();
        }
    }

    public class CPXIniError
    {
        public int Id { get; set; }
        /// <summary>
        /// Hinterlegte Strings
        /// </summary>
        public CPXIniText Messages { get; set; }
    }

    /// <summary>
    /// Repräsentiert ein Modul
    /// </summary>
    public class CPXIniModule
    {
        public int Id { get; set; }

        /// <summary>
        /// Item type
        /// </summary>
        public int Code { get; set; }
        public int Subcode { get; set; }

        public CPXIniText Text { get; set; }
        public CPXIniText Type { get; set; }
        public CPXIniText Description { get; set; }

        public int Status { get; set; }


        public string SVG { get; set; }
        public List<string> Bitmaps { get; set; }
        public Version Obsolete { get; set; }

        public string PartNumber { get; set; }
        public int ClassID { get; set; }

        public string OrderCode { get; set; }
        public string OrderText { get; set; }

        /// <summary>
        /// Ist verknüft mit der Subcode
        /// </summary>
        public List<CPXIniModuleChannel> Channels { get; set; }
        public List<CPXIniModuleChannelAddress> AdditionalChannelInfo { get; set; }

        public int ParamBytes { get; set; }
        public byte[] ParamDefaults { get; set; }

        /// <summary>
        /// Ist verknüft mit der ID
        /// </summary>
        public List<CPXIniParamAddress> ParamAddresses { get; set; }

        // Diagnose
        public List<CPXIniParamAddress> ReadOnlyParamAddresses { get; set; }
        public List<CPXIniParamAddress> SysParamAddresses { get; set; }

        public List<string> ExcludeFrom { get; set; }

        /// <summary>
        /// Bus nodes and controllers (Class 5, 6, 8 and 9) are masters of the terminal.
        /// </summary>
        public bool IsMasterModule { get { return ClassID == 5 || ClassID == 6 || ClassID == 8 || ClassID == 9; } }
        public bool IsPneumaticInterface { get { return ClassID == 4; } }

        /// <summary>
        /// Family key of the section: "CPX" or "CPX-E"; without it the module is of neither.
        /// </summary>
        public bool IsCPXModule { get; set; }
        public bool IsCPXEModule { get; set; }

        /// <summary>
        /// Input capacity of a master in bytes (key MaxInputs, default 64).
        /// </summary>
        public int MaxInputs { get; set; }

    }

    public class CPXIniModuleChannelAddress
    {
        private int number;

        public CPXIniModuleChannelAddress (int number, int channelsection)
        {
            this.number = number;
            this.ChannelSection = channelsection;
        }

        public int Number {
            get {
                // Raw numbers above 0x3F are input channels stored with 0x80 added, so the offset
                // is removed. For example, 0x83 gives 3 and 0x05 gives 5. Values 0x40 to 0x7F
                // would come out negative.
                if (this.number > 0x3F) {
                    return this.number - 0x80;
                }
                else 
                {
                    return this.number;
                }
            }
        }
        public int ChannelSection { get; set; }

        /// <summary>
        /// Uses the same 0x3F threshold as Number, so Type and Number always agree on which side a
        /// channel is on.
        /// </summary>
        public CPXIniModuleChannelType Type {
            get {
                if (number > 0x3F) {
                    return CPXIniModuleChannelType.Input;
                } else {
                    return CPXIniModuleChannelType.Output;
                }
            }
        }
    }

    public class CPXIniModuleChannel
    {
        public CPXIniModuleChannel(CPXIniText description, int inputcount, int inputwidth, int outputcount, int outputwidth)
        {
            this.Description = description;
            this.InputCount = inputcount;
            this.InputWidth = inputwidth;
            this.OutputCount = outputcount;
            this.OutputWidth = outputwidth;
        }

        /// <summary>
        /// Beschreibungstext des Kanals
        /// </summary>
        public CPXIniText Description { get; set; }

        /// <summary>
        /// Anzahl der Eingänge
        /// </summary>
        public int InputCount { get; set; }

        /// <summary>
        /// Bit je Eingang
        /// </summary>
        public int InputWidth { get; set; }

        /// <summary>
        /// Anzahl der Ausgänge
        /// </summary>
        public int OutputCount { get; set; }

        /// <summary>
        /// Bit je Ausgang
        /// </summary>
        public int OutputWidth { get; set; }

        /// <summary>
        /// Throws NullReferenceException if the channel was created with a null description.
        /// </summary>
        public override string ToString()
        {
            return Description.ToString();
        }
    }

    /// <summary>
    /// Parameteradresse von Typ PI
    /// </summary>
    public class CPXIniParamAddress
    {
        /// <summary>
        /// Erstellt eine Parameteradresse Typ PI/II/OI/IO
        /// </summary>
        public CPXIniParamAddress (CPXIniParameterGroup group, int number, int type, int startbyte, int startbit, int length)
        {
            this.Group = group;
            this.Number = number;
            // The type code 64 marks a module-wide parameter, which belongs to no channel, so
            // Channel is -1.
            if (type == 64) {
                this.Type = CPXIniParamType.Module;
                Channel = -1;
            }
            else if (type < 64 && type >= 0) {
                this.Type = CPXIniParamType.Output;
                this.Channel = type;
            }
            else if (type >= 128 && type <= 193) {
                this.Type = CPXIniParamType.Input;
                Channel = type - 128;
            }
            // A type outside these ranges assigns neither Type nor Channel. Both keep their
            // defaults: Type is the enum's zero value and Channel is 0.
            this.StartByte = startbyte;
            this.StartBit = startbit;
            this.Length = length;
        }

        /// <summary>
        /// Erstellt eine Parameteradresse Typ P/S/T/C
        /// </summary>
        public CPXIniParamAddress (CPXIniParameterGroup group, int number, int startbyte, int startbit, int length)
        {
            this.Group = group;
            this.Number = number;
            this.StartByte = startbyte;
            this.StartBit = startbit;
            this.Length = length;
            Channel = -1;
            this.Type = CPXIniParamType.Other;
        }
        /// <summary>
        /// Gruppe / Bereich der ID
        /// </summary>
        public CPXIniParameterGroup Group { get; set; }
        /// <summary>
        /// Globale ID im Group - Bereich
        /// </summary>
        public int Number { get; set; }
        /// <summary>
        /// Modul / Input / Output...
        /// </summary>
        public CPXIniParamType Type { get; set; }
        /// <summary>
        /// Enhält -1 wenn es ein Conf-Parameter ist, ansonsten "ChannelSection" / "OutputChannel"
        /// </summary>
        public int Channel { get; set; }
        public int StartByte { get; set; }
        public int StartBit { get; set; }
        public int Length { get; set; }
    }

    public class CPXIniParameter
    {
        public CPXIniParameter()
        { }
        /// <summary>
        /// Parameter-ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Erlaterungstext zum Parameter
        /// </summary>
        public CPXIniText Text { get; set; }
        /// <summary>
        /// Formatierung Datentyp f. ANSI - Sprache
        /// </summary>
        public CPXIniParamFormat Format { get; set; }
        /// <summary>
        /// Wertebereich-Typ
        /// </summary>
        public CPXIniParamRangeType RangeType { get; set; }
        /// <summary>
        /// Liste an Teilparameteradressen
        /// </summary>
        public List<CPXIniParamAddress> SubParameterAddresses { get; set; }
        /// <summary>
        /// Wertebereichsdefinition fr die Gateway - Konfigurationssoftware
        /// </summary>
        public Int64 Default { get; set; }

        /// <summary>
        /// Wertebereichsdefinition f. Konfig-Software (min)
        /// </summary>
        public Int64 RangeMin { get; set; }

        /// <summary>
        /// Wertebereichsdefinition f. Konfig-Software (max)
        /// </summary>
        public Int64 RangeMax { get; set; }

        /// <summary>
        /// Text für Param-Enum 
        /// </summary>
        public int TextNumber { get; set; }
        
        /// <summary>
        /// Einheit-Adresse 
        /// </summary>
        public CPXIniUnitAddress UnitAddress { get; set; }
    }

    public class CPXIniParameterCollection
    {
        public List<CPXIniParameter> Items { get; set; }
        /// <summary>
        /// The S, T and C parameter groups are kept in separate lists. Ids are only unique within
        /// one group's list.
        /// </summary>
        public List<CPXIniParameter> ItemsS { get; set; }
        public List<CPXIniParameter> ItemsT { get; set; }
        public List<CPXIniParameter> ItemsC { get; set; }

        public List<CPXIniParamText> Texts { get; set; }

        /// <summary>
        /// Returns null when no parameter in the group has this id. It throws if the group's list
        /// was never assigned.
        /// </summary>
        public CPXIniParameter Get(CPXIniParameterGroup group, int id)
        {
            return GetGroupByEnum(group).Find(d => d.Id == id);
        }

        /// <summary>
        /// Resolves an address to its parameter definition through the address's Group and Number.
        /// This is the same lookup as Get(group, id).
        /// </summary>
        public CPXIniParameter Get(CPXIniParamAddress address)
        {
            return GetGroupByEnum(address.Group).Find(d => d.Id == address.Number);
        }

        /// <summary>
        /// Maps each group to its own list. An unknown group falls back to Items, so a lookup with
        /// it searches the Param list.
        /// </summary>
        public List<CPXIniParameter> GetGroupByEnum(CPXIniParameterGroup group)
        {
            switch (group)
            {
                case CPXIniParameterGroup.Param:
                    return Items;
                case CPXIniParameterGroup.ParamS:
                    return ItemsS;
                case CPXIniParameterGroup.ParamT:
                    return ItemsT;
                case CPXIniParameterGroup.ParamC:
                    return ItemsC;
                default:
                    return Items;
            }
        }
    }

    public class CPXIniParamText
    {
        /// <summary>
        /// Param Textauswahl-Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Texte je Id
        /// </summary>
        public List<CPXIniParamTextEntry> Items {get;set;}
    }

    public class CPXIniParamTextEntry
    {
        /// <summary>
        /// Index des Textes
        /// </summary>
        public uint Index { get; set; }
        /// <summary>
        /// Der eigentliche Text
        /// </summary>
        public CPXIniText Text { get; set; }

        public CPXIniParamTextEntry(uint index, CPXIniText text)
        {
            this.Index = index;
            this.Text = text;
        }

        /// <summary>
        /// Throws NullReferenceException if the entry was created with a null text.
        /// </summary>
        public override string ToString()
        {
            return Text.ToString();
        }
    }

    public class CPXIniSystem
    {
        public byte[] SystemParamDefaults { get; set; }
        public byte[] TraceParamDefaults { get; set; }
        public List<CPXIniParamAddress> TraceParameters { get; set; }
    }

    public class CPXIniUnit
    {
        public CPXIniUnit(int id, List<CPXIniUnitInfo> infos)
        {
            this.Id = id;
            this.Infos = infos;
        }

        public int Id { get; set; }
        public List<CPXIniUnitInfo> Infos { get; set; }
    }

    /// <summary>
    /// One entry Unit(i)=id, precision, reserved, "label" of a unit section.
    /// </summary>
    public class CPXIniUnitInfo
    {
        public CPXIniUnitInfo(int unitId, int id, int precision, int reserved, string unit)
        {
            this.Id = id;
            this.Precision = precision;
            this.Unit = unit;
        }

        /// <summary>
        /// Value of the unit selection parameter that chooses this entry.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Number of decimals: the value is shown divided by 10^Precision.
        /// </summary>
        public int Precision { get; set; }
        public string Unit { get; set; }
    }

    /// <summary>
    /// The unit of a parameter or channel and the address of the parameter that selects it.
    /// </summary>
    public class CPXIniUnitAddress
    {
        public CPXIniUnitAddress(CPXIniUnit unit, int number, int startbyte, int startbit, int length)
        {
            this.Unit = unit;
            this.StartByte = startbyte;
            this.StartBit = startbit;
            this.Length = length;
        }

        public CPXIniUnit Unit { get; set; }
        public int StartByte { get; set; }
        public int StartBit { get; set; }
        public int Length { get; set; }
    }

    /// <summary>
    /// GroupA holds parameters the model adds itself; GetGroupByEnum keeps them with Param.
    /// </summary>
    public enum CPXIniParameterGroup
    {
        Param,
        ParamS,
        ParamT,
        ParamC,
        GroupA
    }

    public enum CPXIniModuleChannelType
    {
        Input,
        Output
    }

    public enum CPXIniParamType
    {
        Module,
        Output,
        Input,
        Other
    }

    /// <summary>
    /// The numbers are those of the Format key in the catalogue.
    /// </summary>
    public enum CPXIniParamFormat
    {
        unsignedValue = 0,
        signedValue = 1,
        binary = 2,
        octal = 3,
        hexadecimal = 4,
        percentage = 5,
        ipAddress = 6,
        macAddress = 7,
        Selection = 8,
        Bitmask = 9,
        MaskOfBitmask = 10,
        TableOfBitmask = 11,
        multiState = 12,
        unsignedValue_2 = 13,
        signedValue_2 = 14,
        octal_2 = 15,
        hexadecimal_2 = 16,
        ReadOnlyTextIp = 17,
        IpFormat = 18,
        ReadOnlyMessageIp = 19
    }

    public enum CPXIniParamRangeType
    {
        ModuleBased,
        ParameterBased
    }
}
