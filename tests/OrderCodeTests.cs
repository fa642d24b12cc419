/*
 * Tests that split electric and pneumatic order codes into module and valve lists, including count
 * prefixes and attached option letters.
 */
using System.Linq;
using Xunit;
using Zallevia.CPX.OrderCode;

namespace Zallevia.CPX.Tests
{
    public class OrderCodeTests
    {
        [Fact]
        public void DecodesElectricAndPneumaticCode()
        {
            var terminal = new CPXTerminal();
            // The lower-case "50e" comes back as "50E". "4D" expands to four D modules, and the
            // following GA and X attach to the last of them, Modules[5].
            terminal.Init("50e-F37T034DGAX2E-F+K", "MPA-S-D2-MA2BH-4M2JVP3QA");

            var electric = terminal.ElectricPart;
            Assert.Equal("50E", electric.TerminalType);
            Assert.Equal("K", electric.Accessories);
            Assert.Equal(new[] { "F37", "T03", "D", "D", "D", "D", "E", "E" }, electric.Modules.Select(m => m.OrderCode));
            Assert.Equal(ElectricModule.ModuleTypes.Fieldbus, electric.Modules[0].ModuleType);
            Assert.Equal(new[] { "GA", "X" }, electric.Modules[5].SelectedOptions);

            var mpa = Assert.IsType<MPA>(terminal.PneumaticPart);
            Assert.Equal("M", mpa.pneumaticInterface);
            Assert.Equal(new[] { "A", "B", "B" }, mpa.ModuleBlocks.Select(b => b.Type));
            // Count prefixes repeat a valve type: 4M, 2J and 3QA give four M, two J and three QA.
            Assert.Equal(new[] { "M", "M", "M", "M", "J", "J", "QA", "QA", "QA" }, mpa.Valves.Select(v => v.Type));
        }

        /// <summary>
        /// Options may be several characters long and attach to the last module of a counted run.
        /// In "4EZR12D", ZR1 joins the fourth E and the final 2 counts two D modules.
        /// </summary>
        [Theory]
        [InlineData("50E-F37DBJW2E-Z", "F37 D[BJW] E E")]
        [InlineData("50E-F374EZR12D-Z", "F37 E E E E[ZR1] D D")]
        [InlineData("50E-T03LVL24D-Z", "T03 L[VL2] D D D D")]
        public void ReadsLongerModuleOptions(string electric, string expected)
        {
            var part = new ElectricPart();
            part.Init(electric);
            Assert.Equal(expected, string.Join(" ", part.Modules.Select(m =>
                m.OrderCode + (m.SelectedOptions.Count > 0 ? "[" + string.Join(",", m.SelectedOptions) + "]" : ""))));
        }

        /// <summary>
        /// Valve types may be two letters (MS, HU, JO). Only options whose value is true are
        /// listed, and they attach to the last valve of a counted run, as PL does on the third J.
        /// </summary>
        [Theory]
        [InlineData("MPA-S-MAB-2MS2HUJO", "MS MS HU HU JO")]
        [InlineData("MPA-S-MAB-2MPA3JPL", "M M[PA] J J J[PL]")]
        [InlineData("MPA-S-MAB-MV122JQ05", "M[V12] J J[Q05]")]
        public void ReadsValveTypesAndOptions(string pneumatic, string expected)
        {
            var mpa = new MPA();
            mpa.Init(pneumatic);
            Assert.Equal(expected, string.Join(" ", mpa.Valves.Select(v => v.Type +
                (v.Options.Exists(o => o.Value) ? "[" + string.Join(",", v.Options.Where(o => o.Value).Select(o => o.Key)) + "]" : ""))));
        }
    }
}
