/*
 * Defines validation error flags, each a distinct bit, so several faults combine and are tested in
 * one value, plus a choice between integer and real data.
 */
namespace Zallevia.CPX.Control
{
  using System;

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

    CpxEMasterIsNotFirstModule = 0x100
  }

  public enum CustomParameter2CI2DODataType
  {
    Integer,

    Real
  }
}
