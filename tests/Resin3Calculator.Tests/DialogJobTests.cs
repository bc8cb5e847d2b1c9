using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Resin3Calculator.Models;
using Resin3Calculator.Services;
using Resin3Calculator.Settings;
using Resin3Calculator.UI;
using Rhino;
using Rhino.Geometry;
using Rhino.StandIn;
using Xunit;

namespace Resin3Calculator.Tests
{
    /// <summary>The jobs of ../shared/JOBS.md that go through dialogs, filled in through the headless platform's hook.</summary>
    public class DialogJobTests : HostTest
    {
        /// <summary>
        /// Saving with OK stores a profile, while Cancel or a blank name stores nothing. Saving
        /// under an existing name in another case replaces that profile, taking the new spelling
        /// and values. Deleting asks first.
        /// </summary>
        [Fact]
        public void Job09_ProfilesAreSavedReplacedPickedAndDeleted()
        {
            OpenSample("Mold A");
            Resin3CalculatorPanel panel = RunCommand();
            DropDown profiles = Beside<DropDown>(panel, "Profile:");
            NumericStepper resin = Beside<NumericStepper>(panel, "Resin density (g/cm³):");
            resin.Value = 1.1;
            Beside<TextBox>(panel, "Mix ratio A:B (by weight):").Text = "3:1";

            // Only the first of these three saves stores anything: Cancel discards "Other" and the
            // all-space name is refused, so exactly one serialized entry is expected, ending in
            // 3|1 for the 3:1 ratio.
            SaveProfile(panel, "Clear Cast", "OK");
            SaveProfile(panel, "Other", "Cancel");
            SaveProfile(panel, "  ", "OK");
            Assert.Equal(new[] { "Clear Cast|1.1|0.98|3|1" }, Plugin.CalculatorSettings.GetMaterialProfiles().Select(p => p.Serialize()));
            Assert.Equal(new[] { "(no profile)", "Clear Cast" }, profiles.Items.Select(i => i.Text));
            Assert.Contains("Profile:  Clear Cast", Text(panel));

            resin.Value = 1.3;
            // The same name in lower case replaces the single profile instead of adding a second,
            // so the stored entry now has density 1.3 and the lower-case name.
            SaveProfile(panel, "clear cast", "OK");
            Assert.Equal(new[] { "clear cast|1.3|0.98|3|1" }, Plugin.CalculatorSettings.GetMaterialProfiles().Select(p => p.Serialize()));

            // Picking the profile from the drop-down applies it.
            profiles.SelectedIndex = 0;
            resin.Value = 1.0;
            Beside<TextBox>(panel, "Mix ratio A:B (by weight):").Text = "2:1";
            // Moving to index 0 and back to index 1 is what applies the profile again; the values
            // typed in between (1.0 and 2:1) are overwritten by the stored 1.30 and 3:1.
            profiles.SelectedIndex = 1;
            Assert.Contains("Resin density (g/cm³):  1.30", Text(panel));
            Assert.Contains("Mix ratio A:B (by weight):  3:1", Text(panel));

            string question = null;
            // Answering No to the confirmation leaves the profile in place; the hook also keeps
            // the question so its wording can be checked.
            HeadlessPlatform.MessageBoxShown = (text, caption) => { question = text; return DialogResult.No; };
            ButtonOf(panel, "Delete").PerformClick();
            Assert.Equal("Delete the profile \"clear cast\"?", question);
            Assert.Single(Plugin.CalculatorSettings.GetMaterialProfiles());

            // Answering Yes deletes the selected profile, and the drop-down shrinks back to its
            // placeholder item alone.
            HeadlessPlatform.MessageBoxShown = (text, caption) => DialogResult.Yes;
            ButtonOf(panel, "Delete").PerformClick();
            Assert.Empty(Plugin.CalculatorSettings.GetMaterialProfiles());
            Assert.Equal(new[] { "(no profile)" }, profiles.Items.Select(i => i.Text));
        }

        private static void SaveProfile(Control panel, string name, string button)
        {
            // The hook must be in place before the click, because the click is what shows the
            // dialog; it checks the title, types the name and closes with the given button.
            HeadlessPlatform.DialogShown = dialog =>
            {
                Assert.Equal("Save profile", dialog.Title);
                Beside<TextBox>(dialog, "Profile name:").Text = name;
                ButtonOf(dialog, button).PerformClick();
            };
            ButtonOf(panel, "Save").PerformClick();
        }

        /// <summary>
        /// With auto-update on, selection and geometry changes reach the panel without a click but
        /// not at once, so WaitFor polls. With it off, only Refresh updates the panel, and
        /// switching it back on refreshes straight away.
        /// </summary>
        [Fact]
        public void Job10_SelectionChangesRefreshThePanelOnlyWhileAutoUpdateIsOn()
        {
            RhinoDoc doc = OpenSample();
            Resin3CalculatorPanel panel = RunCommand();

            Named(doc, "Mold A").Select(true);
            WaitFor(panel, "Name:  Mold A");
            doc.Objects.Replace(Named(doc, "Mold A").Id, Brep.CreateFromBox(new BoundingBox(0, 0, 0, 10, 10, 10)));
            // The replacement is a 10 mm cube, so the panel must show 10 × 10 × 10 = 1,000 mm³.
            WaitFor(panel, "mm³:  1,000.00 mm³");
            doc.Objects.Delete(Named(doc, "Mold A").Id, true);
            WaitFor(panel, "Nothing selected.");

            CheckBox autoUpdate = ((Container)panel).Children.OfType<CheckBox>().Single();
            autoUpdate.Checked = false;
            Named(doc, "Mesh B").Select(true);
            // The pause gives a refresh that must not happen time to appear, so the assertion
            // after it means something.
            System.Threading.Thread.Sleep(400);
            Assert.Contains("Nothing selected.", Text(panel));
            // Refresh updates the panel synchronously, which is why the next line checks without
            // waiting.
            ButtonOf(panel, "Refresh").PerformClick();
            Assert.Contains("Name:  Mesh B", Text(panel));

            doc.Objects.UnselectAll();
            System.Threading.Thread.Sleep(400);
            Assert.Contains("Name:  Mesh B", Text(panel));
            // Turning auto-update back on refreshes at once to the current, empty selection.
            autoUpdate.Checked = true;
            Assert.Contains("Nothing selected.", Text(panel));
        }

        /// <summary>
        /// An invalid ratio is refused with a warning and a false dialog result. OK then stores
        /// every field and Cancel stores none. Unticking every unit stores all six.
        /// </summary>
        [Fact]
        public void Job11_OptionsDialogRefusesAnInvalidRatioStoresOnOkAndNothingOnCancel()
        {
            OpenSample("Mold A");
            Resin3CalculatorPanel panel = RunCommand();
            string warning = null;
            // Returning null answers the warning box with no button; the hook keeps caption and
            // text for the check below.
            HeadlessPlatform.MessageBoxShown = (text, caption) => { warning = caption + ": " + text; return null; };
            HeadlessPlatform.DialogShown = dialog =>
            {
                TextBox ratio = Beside<TextBox>(dialog, "Default mix ratio A:B:");
                ratio.Text = "3:x";
                ButtonOf(dialog, "OK").PerformClick();
                // The refused OK leaves Result false, and the same hook goes on editing the
                // still-open dialog.
                Assert.False(((Dialog<bool>)dialog).Result);
                ratio.Text = "3:1";
                foreach (CheckBox unit in Beside<DynamicLayout>(dialog, "Visible units:").Children.OfType<CheckBox>())
                {
                    unit.Checked = unit.Text is "cm³" or "L";
                }

                Beside<NumericStepper>(dialog, "Decimal places:").Value = 3;
                ((Container)dialog).Children.OfType<CheckBox>().Single(c => c.Text == "Update automatically").Checked = false;
                ButtonOf(dialog, "OK").PerformClick();
            };
            ButtonOf(panel, "Options").PerformClick();

            Assert.StartsWith("Invalid input: Enter the mix ratio", warning);
            PluginSettings settings = Plugin.CalculatorSettings;
            Assert.Equal("3:1", settings.DefaultMixRatio.ToString());
            Assert.Equal(new[] { VolumeUnit.CubicCentimeters, VolumeUnit.Liters }, settings.VisibleUnits.OrderBy(u => u));
            Assert.False(settings.AutoUpdate);
            // Mold A's 100,000 mm³ appears only in the two ticked units with three decimals,
            // 100.000 cm³ and 0.100 L, with no other row between the Volume heading and Material
            // data.
            Assert.Contains("Volume\ncm³:  100.000 cm³\nL:  0.100 L\nMaterial data", Lines(panel));

            HeadlessPlatform.DialogShown = dialog =>
            {
                Beside<NumericStepper>(dialog, "Decimal places:").Value = 5;
                ButtonOf(dialog, "Cancel").PerformClick();
            };
            ButtonOf(panel, "Options").PerformClick();
            // Cancel keeps the 3 stored earlier, not the 5 typed into the stepper.
            Assert.Equal(3, settings.DecimalPlaces);

            // None ticked shows every unit.
            HeadlessPlatform.DialogShown = dialog =>
            {
                foreach (CheckBox unit in Beside<DynamicLayout>(dialog, "Visible units:").Children.OfType<CheckBox>())
                {
                    unit.Checked = false;
                }

                ButtonOf(dialog, "OK").PerformClick();
            };
            ButtonOf(panel, "Options").PerformClick();
            Assert.Equal(6, settings.VisibleUnits.Count);
        }

        /// <summary>
        /// The chosen language relabels the open panel as soon as OK closes the dialog. It is also
        /// stored, so a fresh start of the host with the same settings folder uses it.
        /// </summary>
        [Fact]
        public void Job12_ChosenLanguageRelabelsTheOpenPanelAndIsUsedFromTheNextLoad()
        {
            OpenSample();
            Resin3CalculatorPanel panel = RunCommand();
            HeadlessPlatform.DialogShown = dialog =>
            {
                Beside<DropDown>(dialog, "Language:").SelectedKey = "de";
                ButtonOf(dialog, "OK").PerformClick();
            };
            ButtonOf(panel, "Options").PerformClick();
            Assert.Contains("Nichts ausgewählt.", Text(panel));
            Assert.Contains("Aktualisieren", Text(panel));

            // A new process starts in English, then loads the stored language.
            Loc.CurrentLanguage = "en";
            // The restart clears panels, commands and the active document but keeps the settings
            // file in SettingsFolder, so the sample has to be opened again.
            Host.Start(typeof(Resin3CalculatorPlugin).Assembly, SettingsFolder);
            OpenSample();
            // The new panel is German although Loc was reset to English, so the language must have
            // come from the stored settings when the plug-in loaded.
            Assert.Contains("Aktualisieren", Text(RunCommand()));
        }

        /// <summary>
        /// Light gives a white background and black text. Dark leaves the background unset and
        /// makes the text white. FollowRhino puts the text colour back to its default.
        /// </summary>
        [Fact]
        public void Job13_ThemeColoursThePanel()
        {
            Plugin.CalculatorSettings.Theme = PanelTheme.Light;
            OpenSample("Mold A");
            Resin3CalculatorPanel panel = RunCommand();
            Label caption = ((Container)panel).Children.OfType<Label>().First(l => l.Text == "Name:");
            Label unitRow = ((Container)panel).Children.OfType<Label>().First(l => l.Text == "100,000.00 mm³");
            Assert.Equal(Colors.White, panel.BackgroundColor);
            Assert.Equal(Colors.Black, caption.TextColor);
            Assert.Equal(Colors.Black, unitRow.TextColor);

            ChooseTheme(panel, "Dark");
            // The unit row is looked up again after the theme change while the caption label is
            // reused, since the row labels can be new controls after a refresh.
            unitRow = ((Container)panel).Children.OfType<Label>().First(l => l.Text == "100,000.00 mm³");
            Assert.Equal(default(Color), panel.BackgroundColor);
            Assert.Equal(Colors.White, caption.TextColor);
            Assert.Equal(Colors.White, unitRow.TextColor);

            ChooseTheme(panel, "FollowRhino");
            Assert.Equal(default(Color), caption.TextColor);
        }

        private static void ChooseTheme(Control panel, string theme)
        {
            HeadlessPlatform.DialogShown = dialog =>
            {
                Beside<DropDown>(dialog, "Theme:").SelectedKey = theme;
                ButtonOf(dialog, "OK").PerformClick();
            };
            ButtonOf(panel, "Options").PerformClick();
        }

        [Fact]
        public void Job14_AboutDialogShowsItsTexts()
        {
            OpenSample();
            Resin3CalculatorPanel panel = RunCommand();
            string shown = null;
            HeadlessPlatform.DialogShown = dialog =>
            {
                shown = Text(dialog);
                ButtonOf(dialog, "OK").PerformClick();
            };

            ButtonOf(panel, "Info").PerformClick();

            // The rendering lists the title, the product name, the four localized texts in order
            // and the OK button, one per line; taking the texts from Loc.Get keeps the check
            // independent of their wording.
            Assert.Equal(
                string.Join(System.Environment.NewLine, "About Resin³ Calculator", "Resin³ Calculator", Loc.Get("about.disclaimer"),
                    Loc.Get("about.usage"), Loc.Get("about.privacy"), Loc.Get("about.contact"), "OK"),
                shown);
        }
    }
}
