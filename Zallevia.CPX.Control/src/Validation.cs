/*
 * Checks a module list against the system's layout rules and reports every broken rule at once as
 * a flags value. Validate collects the errors it finds into a list and ORs them together, so a
 * clean list returns None. GetCpxValidationErrorString turns that flags value into resource
 * messages separated by newlines.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zallevia.CPX.Control
{
    /// <summary>
    /// The error for each rule is added separately, so the checks do not depend on each other's
    /// results.
    /// </summary>
    public class Validation
    {  
        /// <summary>
        /// Validates the current list of modules
        /// </summary>
        /// <returns>Returns a CpxValidationError flagged enum. If no error then will return None.</returns>
        public static CpxValidationError Validate(IList<ModuleInstance> list)
        {
            var errorList = new List<CpxValidationError>();

            // At most one pneumatic interface is allowed, and any pneumatic interface must be the
            // last module.
            bool isTooManyPneumatic = list.Count(x => x.CPXIniModule.IsPneumaticInterface) > 1;
            if (isTooManyPneumatic)
            {
                errorList.Add(CpxValidationError.MoreThanOnePneumaticInterface);
            }

            // Any() is checked first, so Last() never runs on an empty list.
            bool isPneumaticNotLast = list.Any(x => x.CPXIniModule.IsPneumaticInterface) && 
                                      list.Last().CPXIniModule.IsPneumaticInterface == false;
            if (isPneumaticNotLast)
            {
                errorList.Add(CpxValidationError.ModulesAfterPneumaticInterface);
            }

            bool isTooManyMaster = list.Count(x => x.CPXIniModule.IsMasterModule) > 1;
            if (isTooManyMaster)
            {
                errorList.Add(CpxValidationError.MoreThanOneMaster);
            }

            // Byte limit
            var totalInputs = list.Sum(x => x.Channel.InputCount * x.Channel.InputWidth);
            // The input limit is the first master's MaxInputs times 8, or 512 when there is no
            // master. Example: two modules with 4 inputs of width 16 total 128, which fits a
            // master with MaxInputs 64 (limit 512).
            var inputLimit = list.Any(x => x.CPXIniModule.IsMasterModule)
                ? list.First(x => x.CPXIniModule.IsMasterModule).CPXIniModule.MaxInputs * 8
                : 512;
            bool isInputRangeExceeded = totalInputs > inputLimit;
            if (isInputRangeExceeded)
            {
                errorList.Add(CpxValidationError.MaximumInputRangeExceeded);
            }

            // Output totals are the sum of count times width for each module, checked against the
            // limit computed on the lines below.
            var totalOutputs = list.Sum(x => x.Channel.OutputCount * x.Channel.OutputWidth);
            var outputLimit = list.Any(x => x.CPXIniModule.IsMasterModule) 
                ? list.First(x => x.CPXIniModule.IsMasterModule).CPXIniModule.MaxInputs * 8
                : 512;
            bool isOutputRangeExceeded = totalOutputs > outputLimit;
            if (isOutputRangeExceeded)
            {
                errorList.Add(CpxValidationError.MaximumOutputRangeExceeded);
            }
    
            if (list.Any() == false)
            {
                errorList.Add(CpxValidationError.NoModules);
            }

            // An empty list also has no master, so it gets both NoModules and NoMaster.
            bool isNoMaster = list.Count(x => x.CPXIniModule.IsMasterModule) == 0;
            if (isNoMaster)
            {
                errorList.Add(CpxValidationError.NoMaster);
            }
            else if (list.Count > 0)
            {
                // Meaning it has a master
                bool isAllCpxE = list.All(x => x.CPXIniModule.IsCPXEModule);
                // The master-must-be-first rule applies only when every module is a CPX-E module.
                if (isAllCpxE && list[0].CPXIniModule.IsMasterModule == false)
                {
                    errorList.Add(CpxValidationError.CpxEMasterIsNotFirstModule);
                }
            }

            // CPX and CPX-E can't be mixed
            if (list.Any(x => x.CPXIniModule.IsCPXModule))
            {
                bool isCpxE = list.Any(x => x.CPXIniModule.IsCPXEModule);
                if (isCpxE)
                {
                    errorList.Add(CpxValidationError.MixedCpxAndCpxE);
                }
            }

            CpxValidationError error = CpxValidationError.None;
            foreach (var err in errorList)
            {
                error = error | err;
            }

            return error;
        }

        public static string GetCpxValidationErrorString(CpxValidationError error)
        {
            StringBuilder sb = new StringBuilder();

            // Messages are added in a fixed order for each flag tested below, so the text does not
            // depend on the order in which Validate found the errors.
            if (error == CpxValidationError.None)
            {
                sb.Append(Resources.CpxStrings.Validation_Ok);
            } 
            else
            {
                if (error.HasFlag(CpxValidationError.NoModules))
                {
                    AppendCpxValidationError(sb, Resources.CpxStrings.Validation_Empty);
                }

                if (error.HasFlag(CpxValidationError.NoMaster))
                {
                    AppendCpxValidationError(sb, Resources.CpxStrings.Validation_NoMaster);
                }

                if (error.HasFlag(CpxValidationError.MoreThanOneMaster))
                {
                    AppendCpxValidationError(sb, Resources.CpxStrings.Validation_TooManyMasters);
                }

                if (error.HasFlag(CpxValidationError.MaximumInputRangeExceeded))
                {
                    AppendCpxValidationError(sb, Resources.CpxStrings.Validation_InputRangeExceeded);
                }

                if (error.HasFlag(CpxValidationError.MaximumOutputRangeExceeded))
                {
                    AppendCpxValidationError(sb, Resources.CpxStrings.Validation_OutputRangeExceeded);
                }

                if (error.HasFlag(CpxValidationError.ModulesAfterPneumaticInterface))
                {
                    AppendCpxValidationError(sb, Resources.CpxStrings.Validation_PbeforeE);
                }

                if (error.HasFlag(CpxValidationError.MoreThanOnePneumaticInterface))
                {
                    AppendCpxValidationError(sb, Resources.CpxStrings.Validation_TooManyPneumatics);
                }

                if (error.HasFlag(CpxValidationError.CpxEMasterIsNotFirstModule))
                {
                    AppendCpxValidationError(sb, Resources.CpxStrings.Validation_CpxEMasterNotFirstModule);
                }

            }

            return sb.ToString();
        }

        private static void AppendCpxValidationError(StringBuilder sb, string error)
        {
            // A newline is added only before the second and later messages, so the result has no
            // leading or trailing separator.
            if (sb.Length > 0)
                sb.Append("\n");

            sb.Append(error);
        }
        
    }
}
