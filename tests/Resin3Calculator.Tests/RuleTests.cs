/*
 * Tests the rules that the panel jobs rest on: settings defaults, clamping and fallback from raw
 * stored values, profile storage, mix ratio parsing, profile serialization, the weight split, unit
 * conversion, the language tables and the view model's input guards. The settings tests write raw
 * values through Plugin.Settings and read them back through Plugin.CalculatorSettings, so they
 * exercise the parsing between the two.
 */
using System;
using System.IO;
using System.Linq;
using Resin3Calculator.Models;
using Resin3Calculator.Services;
using Resin3Calculator.Settings;
using Resin3Calculator.ViewModels;
using Rhino;
using Xunit;

namespace Resin3Calculator.Tests
{
    /// <summary>The rules that the jobs rest on.</summary>
    public class RuleTests : HostTest
    {
        [Fact]
        public void Job15_SettingsKeepDefaultsClampAndFallBackFromUnreadableValues()
        {
            PluginSettings settings = Plugin.CalculatorSettings;
            Assert.Equal("2:1", settings.DefaultMixRatio.ToString());
            Assert.Equal(2, settings.DecimalPlaces);
            Assert.True(settings.AutoUpdate);
            Assert.Equal(10.0, settings.SafetyMarginPercent);
            Assert.Equal(1.17, settings.ResinDensity);
            Assert.Equal(0.98, settings.HardenerDensity);
            Assert.Equal(PanelTheme.FollowRhino, settings.Theme);
            // By default every unit is visible, compared here in sorted order.
            Assert.Equal(VolumeUnitInfo.All(), settings.VisibleUnits.OrderBy(u => u));

            settings.DecimalPlaces = 9;
            settings.SafetyMarginPercent = -5;
            settings.ResinDensity = 0;
            settings.HardenerDensity = 20;
            // The setters clamp: 9 decimals become 6, a margin of −5 becomes 0, a density of 0
            // becomes 0.01 and a density of 20 becomes 10.
            Assert.Equal((6, 0.0, 0.01, 10.0), (settings.DecimalPlaces, settings.SafetyMarginPercent, settings.ResinDensity, settings.HardenerDensity));

            // Values stored out of range or unreadable, as another version or a hand edit may leave them.
            Plugin.Settings.SetInteger("DecimalPlaces", -3);
            Plugin.Settings.SetDouble("SafetyMarginPercent", double.NaN);
            Plugin.Settings.SetString("DefaultMixRatio", "2:0");
            Plugin.Settings.SetString("Theme", "Purple");
            Plugin.Settings.SetString("VisibleUnits", "Gallons,,Liters");
            Plugin.Settings.SetStringList("MaterialProfiles", new[] { "Broken|1", "Clear|1.1|0.9|2|1" });
            // Reading repairs each raw value. Decimals of −3 read as 0 and a NaN margin reads as
            // 0. A ratio with a zero part falls back to 2:1, and an unknown theme to FollowRhino.
            // Unknown and empty unit names are dropped, and a profile with too few fields is
            // skipped.
            Assert.Equal(0, settings.DecimalPlaces);
            Assert.Equal(0.0, settings.SafetyMarginPercent);
            Assert.Equal("2:1", settings.DefaultMixRatio.ToString());
            Assert.Equal(PanelTheme.FollowRhino, settings.Theme);
            Assert.Equal(new[] { VolumeUnit.Liters }, settings.VisibleUnits);
            Assert.Equal("Clear", settings.GetMaterialProfiles().Single().Name);

            // When no stored unit name is known, the list falls back to all six units.
            Plugin.Settings.SetString("VisibleUnits", "Gallons");
            Assert.Equal(6, settings.VisibleUnits.Count);
        }

        [Fact]
        public void Settings_ProfilesAreReplacedAndDeletedIgnoringCase()
        {
            PluginSettings settings = Plugin.CalculatorSettings;
            // Names match ignoring case: saving CLEAR replaces Clear and places it after Deep, and
            // deleting "deep" removes Deep.
            settings.SaveMaterialProfile(new ResinProfile("Clear", 1.1, 0.9, new MixRatio(2, 1)));
            settings.SaveMaterialProfile(new ResinProfile("Deep", 1.2, 0.9, new MixRatio(1, 1)));
            settings.SaveMaterialProfile(new ResinProfile("CLEAR", 1.3, 0.9, new MixRatio(3, 1)));
            Assert.Equal(new[] { "Deep", "CLEAR" }, settings.GetMaterialProfiles().Select(p => p.Name));

            settings.DeleteMaterialProfile("deep");
            // A profile serializes its fields in constructor order, separated by bars: name, the
            // two densities, then the ratio's two parts.
            Assert.Equal(new[] { "CLEAR|1.3|0.9|3|1" }, settings.GetMaterialProfiles().Select(p => p.Serialize()));
        }

        [Theory]
        [InlineData("1,5:1", 1.5, 1.0)]
        [InlineData("2:1:1", 0, 0)]
        [InlineData("0:1", 0, 0)]
        [InlineData("a:1", 0, 0)]
        [InlineData(" ", 0, 0)]
        public void MixRatio_ParsesTwoPositivePartsWithAPointOrComma(string text, double partsA, double partsB)
        {
            // Only exactly two positive numbers separated by a colon parse. Three parts, a zero
            // part, a non-number or blank text all fail, and the test reads a failed ratio as 0:0.
            bool parsed = MixRatio.TryParse(text, out MixRatio ratio);

            Assert.Equal(partsA > 0, parsed);
            Assert.Equal(partsA, ratio?.PartsA ?? 0);
            Assert.Equal(partsB, ratio?.PartsB ?? 0);
        }

        [Fact]
        public void ResinProfile_RoundTripsAndRejectsMalformedFields()
        {
            // The name is trimmed and its bar becomes a hyphen, so the five-field format stays
            // parseable.
            var profile = new ResinProfile(" Clear|Cast ", 1.125, 0.98, new MixRatio(100, 45));
            Assert.Equal("Clear-Cast|1.125|0.98|100|45", profile.Serialize());
            Assert.True(ResinProfile.TryDeserialize(profile.Serialize(), out ResinProfile back));
            Assert.Equal(profile.Serialize(), back.Serialize());

            // These are rejected: empty text, four fields, a blank name, a zero or negative
            // density, a zero part and a non-numeric part.
            foreach (string bad in new[] { "", "A|1|1|2", " |1|1|2|1", "A|0|1|2|1", "A|1|-1|2|1", "A|1|1|0|1", "A|1|1|2|x" })
            {
                Assert.False(ResinProfile.TryDeserialize(bad, out _), bad);
            }
        }

        [Fact]
        public void ResinWeightCalculator_SolvesTheWorkedExampleByWeight()
        {
            // For 100 cm³ at 2:1 by weight, 100 = wB·(2/1.17 + 1/0.98) = wB·2.7298, so wB ≈ 36.6 g
            // and wA ≈ 73.3 g. The two part volumes add back to the full 100 cm³.
            ResinWeightCalculator.Result result = ResinWeightCalculator.Compute(100, new MixRatio(2, 1), 1.17, 0.98);

            Assert.Equal(36.6, result.WeightBGrams, 1);
            Assert.Equal(73.3, result.WeightAGrams, 1);
            Assert.Equal(2 * result.WeightBGrams, result.WeightAGrams, 9);
            Assert.Equal(100, result.VolumeACm3 + result.VolumeBCm3, 9);
        }

        [Fact]
        public void UnitConversion_CubesTheLengthScale()
        {
            // Volume scales with the cube of length: 1 m³ = 1000³ mm³ = 1e9 mm³, and 1000 cm³ = 1
            // L.
            Assert.Equal(1e9, UnitConversionService.Convert(1, UnitSystem.Meters, VolumeUnit.CubicMillimeters), 3);
            Assert.Equal(1.0, UnitConversionService.Convert(1000, UnitSystem.Centimeters, VolumeUnit.Liters), 12);
        }

        [Fact]
        public void Loc_EveryLanguageHoldsEveryEnglishKeyAndUnknownsFallBack()
        {
            string[] Keys(string code)
            {
                // Reads a language's embedded string table. Keys are the text before the first '='
                // on lines that contain one and do not start with '#'.
                using var reader = new StreamReader(typeof(Loc).Assembly.GetManifestResourceStream($"Resin3Calculator.Resources.Strings.{code}.txt"));
                return reader.ReadToEnd().Split('\n').Where(l => l.Contains('=') && !l.StartsWith('#')).Select(l => l.Split('=')[0]).ToArray();
            }

            Assert.Equal(59, Keys("en").Length);
            Assert.Equal(11, Loc.AvailableLanguages.Count);
            foreach (Loc.LanguageInfo language in Loc.AvailableLanguages)
            {
                // Each language must list the same keys in the same order as English.
                Assert.Equal(Keys("en"), Keys(language.Code));
            }

            int changes = 0;
            Loc.LanguageChanged += (s, e) => changes++;
            // An unknown code falls back to English without raising LanguageChanged. Switching to
            // Japanese raises it once, and an unknown key is returned as itself.
            Loc.CurrentLanguage = "xx";
            Assert.Equal("en", Loc.CurrentLanguage);
            Assert.Equal(0, changes);
            Loc.CurrentLanguage = "ja";
            Assert.Equal("更新", Loc.Get("button.refresh"));
            Assert.Equal("no.such.key", Loc.Get("no.such.key"));
            Assert.Equal(1, changes);
        }

        [Fact]
        public void ViewModel_IgnoresDensitiesOfZeroOrLessAndClampsTheMargin()
        {
            RhinoDoc.Create(null);
            // The view model is built on the shared settings, so the values it keeps below are the
            // defaults 1.17 and 0.98.
            using var viewModel = new Resin3CalculatorViewModel(Plugin.CalculatorSettings);

            viewModel.ResinDensity = -1;
            viewModel.HardenerDensity = 0;
            viewModel.SafetyMarginPercent = 150;

            // Densities of zero or less are ignored, and a margin above 100 is clamped to 100.
            Assert.Equal((1.17, 0.98, 100.0), (viewModel.ResinDensity, viewModel.HardenerDensity, viewModel.SafetyMarginPercent));
        }
    }
}
