namespace Zallevia.CPX.Control
{
  using System;

  /// <summary>
  /// Flags, so several validation errors can be combined in one value.
  /// </summary>
  [Flags]
  public enum CpxValidationError
  {
    None = 0x00,

    MoreThanOnePneumaticInterface = 0x01,

    ModulesAfterPneumaticInterface = 0x02,

    MoreThanOneMaster = 0x04,

    MaximumInputRangeExceeded = 0x08,

    MaximumOutputRangeExceeded = 0x10,

    NoModules = 0x20,

    NoMaster = 0x40,

    MixedCpxAndCpxE = 0x80,

    /// <summary>
    /// This value shares bits with MixedCpxAndCpxE and MoreThanOnePneumaticInterface, so a flag
    /// test for either also matches it.
    /// </summary>
    CpxEMasterIsNotFirstModule = 0x80 | 0x01
  }

  public enum CustomParameter2CI2DODataType
  {
    Integer,

    Real
  }
}
