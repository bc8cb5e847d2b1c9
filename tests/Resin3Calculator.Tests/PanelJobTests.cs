/*
 * Drives the plugin end to end as a user would. Each test opens a sample document through the
 * HostTest helpers and runs the command to get the panel. It then changes the selection, settings
 * or controls and asserts on the panel's rendered text. Clicking Refresh re-reads the selection,
 * while edits to the controls recompute at once. Values the panel writes are checked on
 * Plugin.CalculatorSettings.
 */
using System;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Resin3Calculator.Commands;
using Resin3Calculator.UI;
using Rhino;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.StandIn;
using Rhino.UI;
using Resin3Calculator.Services;
using Xunit;

namespace Resin3Calculator.Tests
{
    /// <summary>The jobs of ../shared/JOBS.md, one test each, run as the user runs them.</summary>
    public class PanelJobTests : HostTest
    {
        [Fact]
        public void Job01_LoadingCreatesThePluginAndItsCommandWhichRegistersThePanel()
        {
            // Loading is checked through identity: the plugin singleton, its startup load time and
            // the command's owner must all be the same instance.
            Assert.Same(Plugin, Resin3CalculatorPlugin.Instance);
            Assert.Equal(PlugInLoadTime.AtStartup, Plugin.LoadTime);
            Assert.Same(Plugin, ShowResin3CalculatorCommand.Instance.PlugIn);
            // GetPanel looks the panel up per document, so a document is created before the panel
            // is opened and queried.
            RhinoDoc doc = RhinoDoc.Create(null);

            Panels.OpenPanel(Resin3CalculatorPanel.PanelId);

            Assert.IsType<Resin3CalculatorPanel>(Panels.GetPanel(Resin3CalculatorPanel.PanelId, doc));
        }

        [Fact]
        public void Job02_CommandOpensThePanelOnceAndReportsAnErrorAndFails()
        {
            RhinoDoc doc = OpenSample();
            Resin3CalculatorPanel panel = RunCommand();
            Assert.Contains("Nothing selected.", Text(panel));
            // With auto-update off and Mold A selected, only a refresh from showing the panel
            // again could change the text, so the unchanged message proves the second run reused
            // the open panel.
            Plugin.CalculatorSettings.AutoUpdate = false;
            Named(doc, "Mold A").Select(true);

            // Open already: the panel is not shown again, so it does not refresh.
            Assert.Same(panel, RunCommand());
            Assert.Contains("Nothing selected.", Text(panel));

            // With no document the panel cannot open.
            Host.Start(typeof(Resin3CalculatorPlugin).Assembly, SettingsFolder);
            string shown = null;
            // Captures the message box's caption and text so the message shown to the user can be
            // asserted.
            HeadlessPlatform.MessageBoxShown = (text, caption) => { shown = caption + ": " + text; return null; };
            // Command-line output goes to the console, so it is redirected into a buffer in order
            // to read the logged error.
            var history = new StringWriter();
            Console.SetOut(history);
            try
            {
                Assert.False(RhinoApp.RunScript("Resin3Calculator", false));
            }
            finally
            {
                // Standard output is restored with auto-flush even if the script throws, so later
                // tests still write to the console.
                Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            }

            // The log names the exception type, while the message box is checked only by the start
            // of its text.
            Assert.Contains("Resin3Calculator: Fehler beim Oeffnen des Panels - System.InvalidOperationException", history.ToString());
            Assert.StartsWith("Resin³ Calculator: Beim Oeffnen", shown);
        }

        [Fact]
        public void Job03_ObjectInfoShowsNameLayerMaterialAndClosedSolid()
        {
            RhinoDoc doc = OpenSample("Mold A");
            Resin3CalculatorPanel panel = RunCommand();
            // The four info rows must appear together and in this order, with the nested layer
            // path joined by '::'.
            Assert.Contains("Name:  Mold A\nLayer:  Molds::Bottle\nMaterial:  Epoxy\nClosed solid:  yes", Lines(panel));

            doc.Objects.UnselectAll();
            // A unit square plane surface becomes an open Brep. It is added, looked up by its id
            // and selected alone, so Refresh shows the fallback texts.
            doc.Objects.FindId(doc.Objects.Add(Brep.CreateFromSurface(new PlaneSurface(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1))), null)).Select(true);
            ButtonOf(panel, "Refresh").PerformClick();

            // Unnamed, on the default layer with the default material.
            Assert.Contains("Name:  (unnamed)\nLayer:  Default\nMaterial:  (no material)\nClosed solid:  no", Lines(panel));
        }

        /// <summary>
        /// Each sample is a closed solid of a different geometry type, and the expected volumes are
        /// in cubic millimetres.
        /// </summary>
        [Theory]
        [InlineData("Mold A", 100000.0)] // Brep box 100 × 50 × 20 mm
        [InlineData("Mesh B", 27000.0)] // closed mesh cube, 30 mm
        [InlineData("Cylinder C", 12566.37)] // extrusion, π · 10² · 40 mm
        [InlineData("SubD D", 9368.0)] // closed SubD, limit surface inside its 8-sided control cage
        public void Job04_VolumeOfAClosedSolidInEachUnit(string name, double cubicMillimeters)
        {
            RhinoDoc doc = OpenSample(name);
            Resin3CalculatorPanel panel = RunCommand();

            Assert.Contains("Closed solid:  yes", Text(panel));
            // The tolerance is 0.5 % of the expected value, e.g. ±500 for Mold A. The cm³ and ml
            // rows share one expected value because 1 cm³ equals 1 ml.
            Assert.Equal(cubicMillimeters, Row(panel, "mm³"), cubicMillimeters * 0.005);
            Assert.Equal(cubicMillimeters / 1000, Row(panel, "cm³"), cubicMillimeters * 0.005);
            Assert.Equal(cubicMillimeters / 1000, Row(panel, "ml"), cubicMillimeters * 0.005);
            if (name == "Mold A")
            {
                // At two decimals 100,000 mm³ shows as 0.10 dm³ and 0.10 L, and 0.0001 m³ rounds
                // to 0.00 m³.
                Assert.Contains("dm³:  0.10 dm³\nm³:  0.00 m³\nml:  100.00 ml\nL:  0.10 L", Lines(panel));
                // The same object in a model in metres.
                doc.ModelUnitSystem = UnitSystem.Meters;
                ButtonOf(panel, "Refresh").PerformClick();
                // The geometry keeps its numbers, so the box now measures 100 × 50 × 20 m and
                // reads 100,000 m³ after Refresh.
                Assert.Contains("m³:  100,000.00 m³", Text(panel));
            }
        }

        [Fact]
        public void Job04_MessagesForNoSelectionAndForAnObjectThatIsNotAClosedSolid()
        {
            RhinoDoc doc = OpenSample();
            Resin3CalculatorPanel panel = RunCommand();
            // With nothing selected, the volume section holds only the message, directly between
            // the Volume and Material data headings.
            Assert.Contains("Volume\nNothing selected.\nMaterial data", Lines(panel));

            Named(doc, "Sheet E").Select(true);
            ButtonOf(panel, "Refresh").PerformClick();

            // An open sheet is reported as not a closed solid.
            Assert.Contains("Closed solid:  no\nVolume\nThe selected object is not a closed solid.\nMaterial data", Lines(panel));
            // The resin section shows a dash in place of the sheet's volume.
            Assert.Contains("Object volume:  -", Text(panel));
        }

        [Fact]
        public void Job05_SeveralObjectsGiveTheTotalOfTheValidSolidsAndASummary()
        {
            RhinoDoc doc = OpenSample("Mold A", "Mesh B", "Cylinder C", "SubD D", "Sheet E");
            Resin3CalculatorPanel panel = RunCommand();
            // The expected total sums the service's volume for every sample except the open sheet
            // and is compared in N2 format.
            double total = doc.Objects.Where(o => o.Name != "Sheet E").Sum(o => VolumeCalculationService.Compute(o).VolumeInModelUnits);

            Assert.Contains("5 objects selected, 4 closed solids counted. 1 skipped (not closed solids).", Text(panel));
            // With several objects selected, the per-object info rows such as Layer are left out.
            Assert.DoesNotContain("Layer:", Text(panel));
            Assert.Contains("mm³:  " + total.ToString("N2") + " mm³", Text(panel));

            doc.Objects.UnselectAll();
            Named(doc, "Sheet E").Select(true);
            // Duplicating the sheet's geometry gives two open objects, so nothing is counted and
            // the summary reports both as skipped.
            doc.Objects.FindId(doc.Objects.Add(Named(doc, "Sheet E").Geometry.Duplicate(), null)).Select(true);
            ButtonOf(panel, "Refresh").PerformClick();

            Assert.Contains("2 objects selected, 0 closed solids counted. 2 skipped (not closed solids).\nVolume\nNone of the selected objects is a closed solid.", Lines(panel));
        }

        [Fact]
        public void Job06_ResinAmountsFollowTheVolumeMarginDensitiesAndRatio()
        {
            OpenSample("Mold A");
            Resin3CalculatorPanel panel = RunCommand();

            // Mold A holds 100 cm³, and a 10 % margin gives 110 ml. Split 2:1 by weight with
            // densities 1.17 and 0.98: 110 = wB·(2/1.17 + 1/0.98) = wB·2.7298, so wB = 40.30 g and
            // wA = 80.59 g. The part volumes are 80.59/1.17 = 68.88 ml and 40.30/0.98 = 41.12 ml.
            Assert.Contains("Object volume:  0.10 L\nSafety margin:  10  10  %\nTotal with margin:  0.11 L  110.00 ml\n"
                + "Weight A (resin):  80.59 g  0.08 kg\nWeight B (hardener):  40.30 g  0.04 kg\nTotal weight:  120.89 g  0.12 kg\n"
                + "Volume A (resin):  0.07 L  68.88 ml\nVolume B (hardener):  0.04 L  41.12 ml", Lines(panel));

            // The slider and the stepper beside the margin label are linked. Setting either one
            // updates the row's two values and recomputes without Refresh.
            Beside<Slider>(panel, "Safety margin:").Value = 0;
            Assert.Contains("Safety margin:  0  0  %\nTotal with margin:  0.10 L  100.00 ml", Lines(panel));
            Beside<NumericStepper>(panel, "Safety margin:").Value = 100;
            Assert.Contains("Safety margin:  100  100  %\nTotal with margin:  0.20 L  200.00 ml", Lines(panel));
        }

        [Fact]
        public void Job07_TypedMixRatioRecomputesOrMarksTheBoxAndKeepsTheLastValidRatio()
        {
            OpenSample("Mold A");
            Resin3CalculatorPanel panel = RunCommand();
            TextBox ratio = Beside<TextBox>(panel, "Mix ratio A:B (by weight):");

            // A comma is read as a decimal point. At 1.5:1, 110 = wB·(1.5/1.17 + 1/0.98) =
            // wB·2.3025, giving wB = 47.77 g and wA = 71.66 g.
            ratio.Text = "1,5:1";
            Assert.Contains("Weight A (resin):  71.66 g  0.07 kg\nWeight B (hardener):  47.77 g  0.05 kg", Lines(panel));
            Assert.Equal(Colors.White, ratio.BackgroundColor);

            // An incomplete ratio marks the box dark red with white text, while the results keep
            // the last valid 1.5:1.
            ratio.Text = "1,5:";
            Assert.Equal(new Color(0.45f, 0.08f, 0.08f), ratio.BackgroundColor);
            Assert.Equal(Colors.White, ratio.TextColor);
            Assert.Contains("Weight A (resin):  71.66 g  0.07 kg", Text(panel));
        }

        [Fact]
        public void Job08_DensitiesRecomputeAndAreStoredButZeroIsIgnored()
        {
            OpenSample("Mold A");
            Resin3CalculatorPanel panel = RunCommand();
            NumericStepper resin = Beside<NumericStepper>(panel, "Resin density (g/cm³):");
            NumericStepper hardener = Beside<NumericStepper>(panel, "Hardener density (g/cm³):");

            // With both densities at 1.1, the 2:1 split gives wB = 110 · 1.1 / 3 = 40.33 g and wA
            // = 80.67 g. Both densities are also saved to the settings.
            resin.Value = 1.1;
            hardener.Value = 1.1;
            Assert.Contains("Weight A (resin):  80.67 g  0.08 kg\nWeight B (hardener):  40.33 g  0.04 kg", Lines(panel));
            Assert.Equal(1.1, Plugin.CalculatorSettings.ResinDensity);
            Assert.Equal(1.1, Plugin.CalculatorSettings.HardenerDensity);

            // A zero density is not applied: the results and the stored value both keep 1.1.
            resin.Value = 0;
            Assert.Contains("Weight A (resin):  80.67 g", Text(panel));
            Assert.Equal(1.1, Plugin.CalculatorSettings.ResinDensity);

            // No output decimals round the densities, neither those stored nor those typed.
            HeadlessPlatform.DialogShown = dialog =>
            {
                // The dialog hook answers the Options dialog by setting zero decimal places and
                // confirming.
                Beside<NumericStepper>(dialog, "Decimal places:").Value = 0;
                ButtonOf(dialog, "OK").PerformClick();
            };
            ButtonOf(panel, "Options").PerformClick();
            // Even at zero output decimals, the typed 1.15 is stored and shown unrounded, and the
            // untouched hardener density stays 1.1.
            resin.Value = 1.15;
            Assert.Equal(1.15, Plugin.CalculatorSettings.ResinDensity);
            Assert.Equal(1.1, Plugin.CalculatorSettings.HardenerDensity);
            Assert.Contains("Resin density (g/cm³):  1.15", Text(panel));
        }

        /// <summary>
        /// Reads the number for one unit. It takes the first line starting with the unit and a
        /// colon, then the field after the double space, then the number before its unit label. For
        /// example, "mm³:  100,000.00 mm³" yields 100000, since double.Parse accepts group
        /// separators by default.
        /// </summary>
        private static double Row(Control panel, string unit) =>
            double.Parse(Lines(panel).Split('\n').First(l => l.StartsWith(unit + ":")).Split("  ")[1].Split(' ')[0]);
    }
}
