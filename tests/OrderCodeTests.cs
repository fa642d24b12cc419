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
            Assert.Equal(new[] { "M", "M", "M", "M", "J", "J", "QA", "QA", "QA" }, mpa.Valves.Select(v => v.Type));
        }
    }
}
