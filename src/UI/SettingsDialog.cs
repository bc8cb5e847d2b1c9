/*
 * Shows a modal form for editing the values held by PluginSettings plus the UI language, and
 * returns true only when the user confirms. The constructor builds and fills the controls, then
 * LoadFromSettings copies the current values into them. OK runs Save, which validates the mix
 * ratio before writing anything, pushes each control's value into PluginSettings and Loc, and
 * closes with true. Cancel closes with false and writes nothing. All labels are read from Loc
 * once, when the dialog is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Resin3Calculator.Models;
using Resin3Calculator.Services;
using Resin3Calculator.Settings;

namespace Resin3Calculator.UI
{
    /// <summary>
    /// Modal options dialog.
    /// </summary>
    public class SettingsDialog : Dialog<bool>
    {
        private readonly PluginSettings _settings;
        private readonly TextBox _mixRatioBox = new TextBox();
        /// <summary>
        /// The 0–6 range matches the clamp PluginSettings applies to DecimalPlaces.
        /// </summary>
        private readonly NumericStepper _decimalPlacesStepper = new NumericStepper { MinValue = 0, MaxValue = 6, Increment = 1 };
        private readonly CheckBox _autoUpdateCheckBox = new CheckBox();
        private readonly DropDown _themeDropDown = new DropDown();
        private readonly DropDown _languageDropDown = new DropDown();
        private readonly Dictionary<VolumeUnit, CheckBox> _unitCheckBoxes = new Dictionary<VolumeUnit, CheckBox>();

        public SettingsDialog(PluginSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));

            Title = Loc.Get("dialog.options.title");
            Resizable = false;
            Padding = new Padding(12);

            _autoUpdateCheckBox.Text = Loc.Get("check.autoupdate");

            foreach (PanelTheme theme in Enum.GetValues(typeof(PanelTheme)))
            {
                // Keys are enum names so Save can turn the selection back into a PanelTheme with
                // Enum.TryParse.
                _themeDropDown.Items.Add(new ListItem { Text = ThemeLabel(theme), Key = theme.ToString() });
            }

            foreach (Loc.LanguageInfo language in Loc.AvailableLanguages)
            {
                // Native names keep each language recognisable whatever the current UI language,
                // and the keys are the codes Loc accepts.
                _languageDropDown.Items.Add(new ListItem { Text = language.NativeName, Key = language.Code });
            }

            DynamicLayout unitsPanel = new DynamicLayout { DefaultSpacing = new Size(10, 2) };

            foreach (VolumeUnit unit in VolumeUnitInfo.All())
            {
                CheckBox cb = new CheckBox { Text = VolumeUnitInfo.Suffix(unit) };
                // Kept per unit so LoadFromSettings and Save can map each box to its VolumeUnit.
                _unitCheckBoxes[unit] = cb;
                unitsPanel.AddRow(cb);
            }

            TableLayout layout = new TableLayout
            {
                Spacing = new Size(10, 8),
                Rows =
                {
                    new TableRow(new Label { Text = Loc.Get("options.defaultratio") }, _mixRatioBox),
                    new TableRow(new Label { Text = Loc.Get("options.visibleunits") }, unitsPanel),
                    new TableRow(new Label { Text = Loc.Get("options.decimalplaces") }, _decimalPlacesStepper),
                    new TableRow(new Label { Text = string.Empty }, _autoUpdateCheckBox),
                    new TableRow(new Label { Text = Loc.Get("options.theme") }, _themeDropDown),
                    new TableRow(new Label { Text = Loc.Get("options.language") }, _languageDropDown),
                    new TableRow(new Label { Text = string.Empty }, new Label { Text = Loc.Get("app.credit"), TextColor = Colors.Gray }),
                }
            };

            Button okButton = new Button { Text = Loc.Get("button.ok") };
            okButton.Click += (s, e) => Save();
            // DefaultButton and AbortButton tie the Enter and Escape keys to OK and Cancel.
            DefaultButton = okButton;

            Button cancelButton = new Button { Text = Loc.Get("button.cancel") };
            cancelButton.Click += (s, e) => Close(false);
            AbortButton = cancelButton;

            PositiveButtons.Add(okButton);
            NegativeButtons.Add(cancelButton);

            Content = layout;
            // Runs last because SelectedKey can only select items that are already in the
            // drop-downs.
            LoadFromSettings();
        }

        /// <summary>
        /// Any value other than Light or Dark, including FollowRhino, gets the follow-Rhino label.
        /// </summary>
        private static string ThemeLabel(PanelTheme theme) => theme switch
        {
            PanelTheme.Light => Loc.Get("theme.light"),
            PanelTheme.Dark => Loc.Get("theme.dark"),
            _ => Loc.Get("theme.followrhino"),
        };

        private void LoadFromSettings()
        {
            _mixRatioBox.Text = _settings.DefaultMixRatio.ToString();
            _decimalPlacesStepper.Value = _settings.DecimalPlaces;
            _autoUpdateCheckBox.Checked = _settings.AutoUpdate;
            _themeDropDown.SelectedKey = _settings.Theme.ToString();
            // Shows the active Loc language rather than the stored setting, so the selection
            // matches the language the UI is currently in.
            _languageDropDown.SelectedKey = Loc.CurrentLanguage;

            IReadOnlySet<VolumeUnit> visible = _settings.VisibleUnits;
            foreach (KeyValuePair<VolumeUnit, CheckBox> pair in _unitCheckBoxes)
            {
                pair.Value.Checked = visible.Contains(pair.Key);
            }
        }

        private void Save()
        {
            // Validation comes first, so an invalid ratio leaves every setting unchanged and the
            // dialog open.
            if (!MixRatio.TryParse(_mixRatioBox.Text, out MixRatio ratio))
            {
                MessageBox.Show(this, Loc.Get("validation.invalidratio"), Loc.Get("validation.invalidinput"), MessageBoxType.Warning);
                return;
            }

            _settings.DefaultMixRatio = ratio;
            _settings.DecimalPlaces = (int)_decimalPlacesStepper.Value;
            // A checkbox with no state (null) counts as checked, matching the AutoUpdate default.
            _settings.AutoUpdate = _autoUpdateCheckBox.Checked ?? true;
            _settings.Theme = Enum.TryParse(_themeDropDown.SelectedKey, out PanelTheme selectedTheme) ? selectedTheme : PanelTheme.FollowRhino;

            HashSet<VolumeUnit> selectedUnits = new HashSet<VolumeUnit>(
                _unitCheckBoxes.Where(pair => pair.Value.Checked == true).Select(pair => pair.Key));
            // If no unit is checked, the VisibleUnits setter stores the empty set as all units.
            _settings.VisibleUnits = selectedUnits;

            string? selectedLanguage = _languageDropDown.SelectedKey;
            if (!string.IsNullOrEmpty(selectedLanguage))
            {
                _settings.Language = selectedLanguage;
                // The stored code is saved as given, while Loc.CurrentLanguage may resolve it to
                // English and raises LanguageChanged only if the active language differs.
                Loc.CurrentLanguage = selectedLanguage;
            }

            // Close(true) becomes the dialog's result and tells the caller the settings were
            // saved.
            Close(true);
        }
    }
}
