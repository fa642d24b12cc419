/*
 * Tests of CPXIniParser that feed it either the sample CPX.INI from the repository or small
 * in-memory INI texts, then assert on the parsed modules, parameters, texts and errors. The Parse
 * helper builds the in-memory cases, and the theories pin down edge rules for ranges, module
 * filtering and error messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zallevia.CPX.IniParser;

namespace Zallevia.CPX.Tests
{
    public class IniParserTests
    {
        static CPXIniParser Parse(string body, bool developer = false)
        {
            // Each body gets a leading catalog section with a Version entry so that small snippets
            // still form a complete file.
            var ini = "[catalog]\nVersion=$Revision: 3 $\n" + body;
            return new CPXIniParser(new MemoryStream(Encoding.ASCII.GetBytes(ini)), developer);
        }

        [Fact]
        public void ReadsSampleCatalogue()
        {
            CPXIniParser p;
            // The path climbs four directories from the test output directory to the repository
            // root, so it only resolves under that build layout.
            using (var s = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example/CPX.INI")))
                p = new CPXIniParser(s, false);

            Assert.Equal("12", p.Version);
            Assert.Equal("Busknoten", p.Catalog.GetById(2).Name["de"]);
            Assert.Equal(new[] { 240, 10, 11, 20, 195, 250, 183 }, p.Modules.Select(m => m.Code));
            var node = p.Modules[0];
            Assert.True(node.IsMasterModule && node.IsCPXModule && node.MaxInputs == 64);
            Assert.Equal("-", node.Channels.Single().Description["de"]);
            Assert.Equal(3, node.SysParamAddresses.Count);
            Assert.Equal(new[] { "8 DI", "16 DI" }, p.Modules[1].Channels.Select(c => c.ToString()));
            Assert.True(p.Modules[5].IsPneumaticInterface);
            Assert.Equal(new[] { 0, 1, 2 }, p.CPIModules.Select(m => m.Id));
            Assert.Equal(16, p.CPIModules[1].Channel.InputCount);

            var limit = p.Parameters.Get(CPXIniParameterGroup.Param, 11);
            Assert.Equal(CPXIniParamFormat.signedValue, limit.Format);
            Assert.Equal("bar", limit.UnitAddress.Unit.Infos[0].Unit);
            Assert.Equal(2, limit.UnitAddress.Unit.Infos[0].Precision);
            Assert.Equal(4u, p.Parameters.Texts.First(t => t.Id == 1831076).Items.Last().Index);
            Assert.Equal("Fail-safe delay", p.Parameters.Get(CPXIniParameterGroup.ParamS, 3).Text["gb"]);
            // Get is expected to find an item added to Items after parsing and return that same
            // instance. A lookup table built once at parse time would fail this.
            var added = new CPXIniParameter { Id = 13371330 };
            p.Parameters.Items.Add(added);
            Assert.Same(added, p.Parameters.Get(CPXIniParameterGroup.GroupA, 13371330));

            Assert.Equal(new byte[] { 3, 10 }, p.CpxSystem.SystemParamDefaults);
            Assert.Equal(7, p.CpxSystem.TraceParameters[4].StartByte);
            Assert.Equal("Drucksensor", p.Channels.First(c => c.Id == 2).Text["de"]);
            Assert.Equal("Kurzschluss", p.ErrorCodes.First(e => e.Id == 2).Messages["de"]);
            Assert.Equal("Lower limit exceeded", p.ErrorCodes.First(e => e.Id == 4).Messages["de"]);
        }

        /// <summary>
        /// Language-suffixed keys win for their language, and the plain key fills every other
        /// language.
        /// </summary>
        [Fact]
        public void ChoosesLanguageKeyElsePlainKey()
        {
            var m = Parse("[MODULE1]\nText.de=\"Modul\"\nText=\"Module\"\nType.GB=\"M-1\"\nChannels(1)=\"In\", 1, 8, 0, 0\n").Modules.Single();
            Assert.Equal("Modul", m.Text["de"]);
            Assert.Equal("Module", m.Text["gb"]);
            // With no plain Type key, other languages read as an empty string rather than failing.
            // The suffix in Type.GB is matched case-insensitively.
            Assert.Equal("", m.Type["de"]);
            Assert.Equal("M-1", m.Type["gb"]);
        }

        /// <summary>
        /// Range is "default min-max", and a minus on a bound stays part of the number. For
        /// example, "-15 -20--10" gives default -15, min -20 and max -10. A lone default yields
        /// ModuleBased with zero bounds, and a missing Range yields all zeros.
        /// </summary>
        [Theory]
        [InlineData("Range=5 0-10", 5, 0, 10, CPXIniParamRangeType.ParameterBased)]
        [InlineData("Range=0 -1000-1000", 0, -1000, 1000, CPXIniParamRangeType.ParameterBased)]
        [InlineData("Range=-5 -10-10", -5, -10, 10, CPXIniParamRangeType.ParameterBased)]
        [InlineData("Range=-15 -20--10", -15, -20, -10, CPXIniParamRangeType.ParameterBased)]
        [InlineData("Range=7", 7, 0, 0, CPXIniParamRangeType.ModuleBased)]
        [InlineData("Range=-7", -7, 0, 0, CPXIniParamRangeType.ModuleBased)]
        [InlineData("", 0, 0, 0, CPXIniParamRangeType.ModuleBased)]
        public void ReadsRange(string range, long def, long min, long max, CPXIniParamRangeType type)
        {
            var prm = Parse("[param1]\nFormat=1\n" + range + "\n").Parameters.Get(CPXIniParameterGroup.Param, 1);
            Assert.Equal(new[] { def, min, max }, new[] { prm.Default, prm.RangeMin, prm.RangeMax });
            Assert.Equal(type, prm.RangeType);
        }

        /// <summary>
        /// Without developer mode, modules with a Status entry (2 and 4) are dropped. Module 5,
        /// marked Obsolete=4.21, is dropped in both modes, while Obsolete=4.22 and 5.0 are kept.
        /// </summary>
        [Theory]
        [InlineData(false, "1 3")]
        [InlineData(true, "1 2 3 4")]
        public void KeepsStatusModulesForDeveloperOnlyAndDropsObsolete(bool developer, string codes)
        {
            var p = Parse("[module1]\nCode=1\n[module2]\nCode=2\nStatus=1\n[module3]\nCode=3\nObsolete=4.22\n" +
                "[module4]\nCode=4\nStatus=2\nObsolete=5.0\n[module5]\nCode=5\nObsolete=4.21\n", developer);
            Assert.Equal(codes, string.Join(" ", p.Modules.Select(m => m.Code)));
            Assert.Equal(new Version(4, 22), p.Modules.First(m => m.Code == 3).Obsolete);
        }

        [Fact]
        public void NamesSectionOfMalformedEntry()
        {
            // A Param entry with three fields is rejected. The message names the section in lower
            // case even though the header is written "Module1".
            var e = Assert.Throws<Exception>(() => Parse("[Module1]\nParam(1)=1, 64, 0\n").Modules);
            Assert.Equal("Malformed entry 'Param(1)' in section 'module1'.", e.Message);
        }
    }
}
