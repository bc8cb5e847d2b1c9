/*
 * Hosts a Rhino side panel that shows the selected object's details and volume and works out resin
 * and hardener amounts from densities, a mix ratio and a safety margin. The constructor builds
 * every control, then BuildPanelContent creates the view model, wires two-way bindings and click
 * handlers, lays out the controls, and fills them from the view model. The view model is the
 * single source of values: its PropertyChanged events go through OnViewModelPropertyChanged to the
 * matching Update method, which copies ready-made text into labels. Language changes replay stored
 * localization callbacks, and ApplyTheme recolours labels after the original theme colours have
 * been captured once.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Resin3Calculator.Models;
using Resin3Calculator.Services;
using Resin3Calculator.Settings;
using Resin3Calculator.ViewModels;
using Rhino;
using Rhino.UI;

namespace Resin3Calculator.UI
{
    /// <summary>
    /// The Guid attribute fixes the value that PanelId returns through typeof(...).GUID.
    /// </summary>
    [System.Runtime.InteropServices.Guid("C0808869-247B-453F-871F-F4EC0FA5F450")]
    public class Resin3CalculatorPanel : Panel, IPanel
    {
        private readonly uint _documentSerialNumber;

        /// <summary>
        /// Stays null if BuildPanelContent fails before or while the view model is created, so
        /// PanelShown and Dispose check for null.
        /// </summary>
        private Resin3CalculatorViewModel _viewModel;
        private readonly Label _nameValue;
        private readonly Label _layerValue;
        private readonly Label _materialValue;
        private readonly Label _isSolidValue;
        private readonly Label _selectionSummaryLabel;
        /// <summary>
        /// Object-info table, hidden during multi-selection in favour of _selectionSummaryLabel.
        /// </summary>
        private Control _infoTable;

        // Labels, deren Textfarbe vom App-Theme abhängt (in Baum-Reihenfolge) sowie
        // die ursprünglichen Farben zur Wiederherstellung im System-Modus.
        private readonly List<Label> _themableLabels;
        /// <summary>
        /// Filled only on the first ApplyTheme call and read back, looked up by label, whenever the
        /// System theme is applied.
        /// </summary>
        private readonly Dictionary<Label, Color> _originalLabelTextColors;
        private Color _originalPanelBackground;
        /// <summary>
        /// Ensures the original colours are captured only once, before any forced theme colour
        /// overwrites them.
        /// </summary>
        private bool _themeCaptured;

        /// <summary>
        /// One callback per Localize call, replayed in order by OnLanguageChanged to re-read every
        /// translated text.
        /// </summary>
        private readonly List<Action> _localizedRefreshers;
        /// <summary>
        /// Its content is replaced by a freshly built table on each UpdateUnitsLayout call.
        /// </summary>
        private readonly Panel _unitsLayout;
        /// <summary>
        /// Not in _themableLabels, so ApplyTheme leaves its Firebrick colour unchanged in every
        /// theme.
        /// </summary>
        private readonly Label _volumeErrorLabel;

        // Ressin(-Kalkulator)
        private readonly NumericStepper _resinDensityStepper;
        private readonly NumericStepper _hardenerDensityStepper;
        private readonly DropDown _profileDropDown;
        private readonly Button _saveProfileButton;
        private readonly Button _deleteProfileButton;
        private readonly TextBox _mixRatioBox;
        private readonly Label _rawVolumeValue;
        /// <summary>
        /// The slider and _safetyMarginStepper are both bound to SafetyMarginPercent, so moving one
        /// updates the other through the view model.
        /// </summary>
        private readonly Slider _safetyMarginSlider;
        private readonly NumericStepper _safetyMarginStepper;

        private readonly Label _totalLiterValue;
        private readonly Label _totalMlValue;
        private readonly Label _componentALiterValue;
        private readonly Label _componentAMlValue;
        private readonly Label _componentBLiterValue;
        private readonly Label _componentBMlValue;
        private readonly Label _totalWeightGValue;
        private readonly Label _totalWeightKgValue;
        private readonly Label _componentAWeightGValue;
        private readonly Label _componentAWeightKgValue;
        private readonly Label _componentBWeightGValue;
        private readonly Label _componentBWeightKgValue;

        private readonly CheckBox _autoUpdateCheckBox;
        private readonly Button _refreshButton;
        private readonly Button _optionsButton;
        private readonly Button _infoButton;

        public static Guid PanelId => typeof(Resin3CalculatorPanel).GUID;

        /// <summary>
        /// All controls are created before the try block, so the fields are non-null even if
        /// building the layout fails and error content is shown instead.
        /// </summary>
        public Resin3CalculatorPanel(uint documentSerialNumber)
        {
            _nameValue = new Label();
            _layerValue = new Label();
            _materialValue = new Label();
            _isSolidValue = new Label();
            _selectionSummaryLabel = new Label { Wrap = WrapMode.Word };
            _themableLabels = new List<Label>();
            _originalLabelTextColors = new Dictionary<Label, Color>();
            _localizedRefreshers = new List<Action>();
            _unitsLayout = new Panel();
            _volumeErrorLabel = new Label { TextColor = Colors.Firebrick, Wrap = WrapMode.Word };
            // Density range 0.01–10 in steps of 0.01, shown with up to 3 decimals.
            _resinDensityStepper = new NumericStepper
            {
                MinValue = 0.01,
                MaxValue = 10.0,
                Increment = 0.01,
                DecimalPlaces = 3,
                MaximumDecimalPlaces = 3,
                Width = 80
            };
            _hardenerDensityStepper = new NumericStepper
            {
                MinValue = 0.01,
                MaxValue = 10.0,
                Increment = 0.01,
                DecimalPlaces = 3,
                MaximumDecimalPlaces = 3,
                Width = 80
            };
            _profileDropDown = new DropDown();
            _saveProfileButton = new Button();
            _deleteProfileButton = new Button();
            _mixRatioBox = new TextBox();
            _rawVolumeValue = new Label();
            // Safety margin range 0–100 percent, matching the stepper below.
            _safetyMarginSlider = new Slider { MinValue = 0, MaxValue = 100 };
            _safetyMarginStepper = new NumericStepper
            {
                MinValue = 0,
                MaxValue = 100,
                Increment = 1,
                DecimalPlaces = 0,
                Width = 60
            };
            _totalLiterValue = new Label();
            _totalMlValue = new Label();
            _componentALiterValue = new Label();
            _componentAMlValue = new Label();
            _componentBLiterValue = new Label();
            _componentBMlValue = new Label();
            _totalWeightGValue = new Label();
            _totalWeightKgValue = new Label();
            _componentAWeightGValue = new Label();
            _componentAWeightKgValue = new Label();
            _componentBWeightGValue = new Label();
            _componentBWeightKgValue = new Label();
            _autoUpdateCheckBox = new CheckBox();
            _refreshButton = new Button();
            _optionsButton = new Button();
            _infoButton = new Button();
            _documentSerialNumber = documentSerialNumber;

            // A failure while building is logged to the Rhino command line and replaces the panel
            // content with a message, instead of letting the panel constructor throw.
            try
            {
                BuildPanelContent();
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Resin3Calculator: Fehler beim Erzeugen des Panels - " + ex);
                Content = BuildErrorContent(ex);
            }
        }

        /// <summary>
        /// Shows ex.Message in red with word wrap; the full exception text goes only to the command
        /// line log written by the caller.
        /// </summary>
        private static Control BuildErrorContent(Exception ex)
        {
            var layout = new TableLayout { Padding = new Padding(16) };
            layout.Rows.Add(new TableRow(new TableCell(new Label
            {
                Text = "Resin³ Calculator konnte nicht geladen werden:\n\n" + ex.Message +
                       "\n\nDetails wurden in die Rhino-Befehlszeilen-Historie geschrieben.",
                TextColor = Colors.Firebrick,
                Wrap = WrapMode.Word
            })));
            return layout;
        }

        /// <summary>
        /// Order matters here: the themable value labels are registered before BuildLayout, which
        /// adds caption labels through Caption, and ApplyTheme runs last so it captures every
        /// label's original colour. UpdateAllFromViewModel needs _infoTable, which only exists once
        /// BuildLayout has run.
        /// </summary>
        private void BuildPanelContent()
        {
            _viewModel = new Resin3CalculatorViewModel(Resin3CalculatorPlugin.Instance.CalculatorSettings);
            // Subscribed here and removed again in Dispose; the view model is disposed there as
            // well.
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            Loc.LanguageChanged += OnLanguageChanged;

            _mixRatioBox.TextBinding.Bind(_viewModel, nameof(Resin3CalculatorViewModel.MixRatioText), DualBindingMode.TwoWay);
            _autoUpdateCheckBox.CheckedBinding.Bind(_viewModel, nameof(Resin3CalculatorViewModel.AutoUpdate), DualBindingMode.TwoWay);
            _safetyMarginSlider.ValueBinding.Bind(_viewModel, nameof(Resin3CalculatorViewModel.SafetyMarginPercent), DualBindingMode.TwoWay);
            _safetyMarginStepper.ValueBinding.Bind(_viewModel, nameof(Resin3CalculatorViewModel.SafetyMarginPercent), DualBindingMode.TwoWay);
            _resinDensityStepper.ValueBinding.Bind(_viewModel, nameof(Resin3CalculatorViewModel.ResinDensity), DualBindingMode.TwoWay);
            _hardenerDensityStepper.ValueBinding.Bind(_viewModel, nameof(Resin3CalculatorViewModel.HardenerDensity), DualBindingMode.TwoWay);
            // Refresh is expected to recompute and raise PropertyChanged, which then reaches the
            // labels through OnViewModelPropertyChanged.
            _refreshButton.Click += (s, e) => _viewModel.Refresh();
            _optionsButton.Click += (s, e) => OpenOptionsDialog();
            _infoButton.Click += (s, e) => OpenAboutDialog();
            // This handler is detached and reattached inside RebuildProfileDropDown while the
            // items are rebuilt.
            _profileDropDown.SelectedIndexChanged += OnProfileDropDownChanged;
            _saveProfileButton.Click += (s, e) => SaveCurrentProfile();
            _deleteProfileButton.Click += (s, e) => DeleteSelectedProfile();

            // Texte sprachabhängig laden und bei Sprachwechsel live aktualisieren.
            Localize(t => _saveProfileButton.Text = t, "button.save");
            Localize(t => _deleteProfileButton.Text = t, "button.delete");
            Localize(t => _refreshButton.Text = t, "button.refresh");
            Localize(t => _optionsButton.Text = t, "button.options");
            Localize(t => _infoButton.Text = t, "button.info");
            Localize(t => _autoUpdateCheckBox.Text = t, "check.autoupdate");

            // This overrides the 3 decimal places set in the constructor with the user's setting.
            // OpenOptionsDialog reapplies it after the settings change.
            // The densities keep the 3 decimals of MaximumDecimalPlaces; a setting of 0–2 does not round them.
            _resinDensityStepper.DecimalPlaces = _hardenerDensityStepper.DecimalPlaces =
                Resin3CalculatorPlugin.Instance.CalculatorSettings.DecimalPlaces;

            // Any label that ApplyTheme recolours must be added before its first call, because
            // original colours are captured once and looked up by label in System mode.
            _themableLabels.AddRange(new[]
            {
                _nameValue, _layerValue, _materialValue, _isSolidValue, _rawVolumeValue, _totalLiterValue,
                _totalMlValue, _componentALiterValue, _componentAMlValue, _componentBLiterValue,
                _componentBMlValue, _selectionSummaryLabel, _totalWeightGValue, _totalWeightKgValue,
                _componentAWeightGValue, _componentAWeightKgValue, _componentBWeightGValue, _componentBWeightKgValue
            });

            Content = BuildLayout();
            UpdateAllFromViewModel();
            RebuildProfileDropDown();
            ApplyTheme();
        }

        /// <summary>
        /// Applies the translation at once and stores a closure over the same key, so a later
        /// language change re-applies it. Each call adds one more entry to _localizedRefreshers.
        /// </summary>
        private void Localize(Action<string> applyText, string key)
        {
            applyText(Loc.Get(key));
            _localizedRefreshers.Add(() => applyText(Loc.Get(key)));
        }

        /// <summary>
        /// Creates a translated caption label that is both localized and themable; bold uses the
        /// system bold font, for section headings.
        /// </summary>
        private Label Caption(string key, bool bold = false)
        {
            var label = new Label();
            if (bold)
            {
                label.Font = SystemFonts.Bold();
            }
            _themableLabels.Add(label);
            Localize(t => label.Text = t, key);
            return label;
        }

        /// <summary>
        /// Replays every stored text setter, then rebuilds the text that is assembled in code
        /// rather than through Localize: the no-profile entry in the dropdown, the yes/no and
        /// multi-selection summary, and the computed amount texts.
        /// </summary>
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            foreach (var refresh in _localizedRefreshers)
            {
                refresh();
            }
            RebuildProfileDropDown();
            UpdateObjectInfo(); // "mehrere Objekte"-Zusammenfassung ist übersetzt
            _viewModel.Refresh(); // mL/L-Suffixe stehen direkt im Rechentext
        }

        /// <summary>
        /// Builds, top to bottom: object info, volume, material data, resin calculator, the
        /// auto-update and refresh row, the options and info row, a vertical filler, and the
        /// credit. The whole layout is wrapped in a borderless Scrollable so a short panel can
        /// scroll.
        /// </summary>
        private Control BuildLayout()
        {
            var layout = new DynamicLayout
            {
                DefaultSpacing = new Size(6, 6),
                Padding = new Padding(8)
            };

            layout.AddSeparateRow(Caption("section.objectinfo", true));
            // Kept in a field so UpdateObjectInfo can swap it with the selection summary.
            _infoTable = BuildInfoGroup();
            layout.Add(_infoTable);
            layout.Add(_selectionSummaryLabel);

            layout.AddSeparateRow(Caption("section.volume", true));
            layout.Add(_volumeErrorLabel);
            layout.Add(_unitsLayout);

            layout.Add(BuildMaterialDataExpander());

            // Ressin(-Kalkulator) als eigener Block, standardmäßig aufgeklappt
            // (Eto.Forms.Expander zeigt auf Windows kein +/- wie WinForms).
            layout.AddSeparateRow(Caption("section.resincalculator", true));
            layout.Add(BuildResinGroup());

            // Neu berechnen links, Optionen und Info rechts (eine Zeile darunter)
            layout.AddSeparateRow(_autoUpdateCheckBox, null, _refreshButton);
            // The leading null is a flexible spacer that pushes the info and options buttons to
            // the right edge.
            layout.AddSeparateRow(null, _infoButton, _optionsButton);

            // Vertikaler Füller: überschüssige Höhe am unteren Rand des Panels.
            layout.Add(null);

            // Nulls on both sides centre the credit caption horizontally.
            layout.AddSeparateRow(null, Caption("app.credit"), null);

            return new Scrollable
            {
                Content = layout,
                Border = BorderType.None
            };
        }

        /// <summary>
        /// Two-column table of translated caption and value label, one row per object property.
        /// </summary>
        private Control BuildInfoGroup()
        {
            var table = new TableLayout { Spacing = new Size(8, 4) };
            table.Rows.Add(new TableRow(new TableCell(Caption("label.name")), new TableCell(_nameValue)));
            table.Rows.Add(new TableRow(new TableCell(Caption("label.layer")), new TableCell(_layerValue)));
            table.Rows.Add(new TableRow(new TableCell(Caption("label.material")), new TableCell(_materialValue)));
            table.Rows.Add(new TableRow(new TableCell(Caption("label.issolid")), new TableCell(_isSolidValue)));
            return table;
        }

        private Control BuildMaterialDataExpander()
        {
            var buttons = new TableLayout { Spacing = new Size(6, 0) };
            // The trailing null cell takes up the remaining width so both buttons stay at their
            // natural size on the left.
            buttons.Rows.Add(new TableRow(new TableCell(_saveProfileButton), new TableCell(_deleteProfileButton), null));

            var table = new TableLayout { Spacing = new Size(8, 4) };
            table.Rows.Add(new TableRow(new TableCell(Caption("label.profile")), new TableCell(_profileDropDown)));
            // An empty label in the first column aligns the save and delete buttons under the
            // dropdown rather than under the captions.
            table.Rows.Add(new TableRow(new TableCell(new Label()), new TableCell(buttons)));
            table.Rows.Add(new TableRow(new TableCell(Caption("label.resindensity")), new TableCell(_resinDensityStepper)));
            table.Rows.Add(new TableRow(new TableCell(Caption("label.hardenerdensity")), new TableCell(_hardenerDensityStepper)));
            table.Rows.Add(new TableRow(new TableCell(Caption("label.mixratio")), new TableCell(_mixRatioBox)));

            // Starts expanded so the material data is visible when the panel opens.
            return new Expander
            {
                Header = Caption("section.materialdata", true),
                Content = table,
                Expanded = true
            };
        }

        /// <summary>
        /// Bildet die Profil-Auswahl als Dropdown. "Kein Profil" steht immer als
        /// erster Eintrag ganz oben, danach folgen die gespeicherten Profile.
        /// </summary>
        private void RebuildProfileDropDown()
        {
            // Without detaching, clearing and refilling the items could call
            // OnProfileDropDownChanged and write a transient selection (an empty key, say) back
            // into the view model.
            _profileDropDown.SelectedIndexChanged -= OnProfileDropDownChanged;
            _profileDropDown.Items.Clear();
            // The empty key stands for no profile; a null SelectedProfileName is mapped to it
            // below, so this first entry is selected.
            _profileDropDown.Items.Add(new ListItem { Text = Loc.Get("dropdown.noprofile"), Key = string.Empty });
            foreach (string profileName in _viewModel.ProfileNames)
            {
                _profileDropDown.Items.Add(new ListItem { Text = profileName, Key = profileName });
            }
            _profileDropDown.SelectedKey = _viewModel.SelectedProfileName ?? string.Empty;
            _profileDropDown.SelectedIndexChanged += OnProfileDropDownChanged;
            // Delete is only possible while a named profile is selected.
            _deleteProfileButton.Enabled = !string.IsNullOrEmpty(_viewModel.SelectedProfileName);
        }

        /// <summary>
        /// Maps a missing key back to an empty string, so choosing the no-profile entry clears the
        /// selection in the view model.
        /// </summary>
        private void OnProfileDropDownChanged(object sender, EventArgs e)
        {
            _viewModel.SelectedProfileName = _profileDropDown.SelectedKey ?? string.Empty;
            _deleteProfileButton.Enabled = !string.IsNullOrEmpty(_viewModel.SelectedProfileName);
        }

        private void SaveCurrentProfile()
        {
            // Only an already selected profile name is offered as the default; with no profile
            // selected the prompt starts empty.
            string defaultName = string.IsNullOrEmpty(_viewModel.SelectedProfileName)
                ? null
                : _viewModel.SelectedProfileName;
            string name = PromptForProfileName(defaultName);
            // Cancel returns null, so cancelling, like an empty or whitespace-only name, saves
            // nothing.
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            // Surrounding spaces are stripped, e.g. "  Epoxy A " is saved as "Epoxy A".
            _viewModel.SaveCurrentAsProfile(name.Trim());
        }

        private void DeleteSelectedProfile()
        {
            string name = _viewModel.SelectedProfileName;
            // With nothing selected there is nothing to delete; the button is disabled in that
            // state as well.
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            // Deletion only happens after a Yes answer; No leaves the profile list unchanged.
            ShowMessageResult answer = Dialogs.ShowMessage(
                Loc.Format("dialog.deleteprofile.confirm", name),
                Loc.Get("dialog.deleteprofile.title"),
                ShowMessageButton.YesNo,
                ShowMessageIcon.Question);
            if (answer == ShowMessageResult.Yes)
            {
                _viewModel.DeleteProfile(name);
            }
        }

        /// <summary>
        /// Name für ein Profil erfragen; bei vorhandenem Profil als Vorgabe (dann =
        /// Überschreiben). Abbrechen → null.
        /// </summary>
        private string PromptForProfileName(string defaultName)
        {
            // The using block disposes the dialog once ShowModal has returned its result.
            using (var dialog = new Dialog<string>())
            {
                dialog.Title = Loc.Get("dialog.saveprofile.title");
                dialog.Resizable = false;
                dialog.Padding = new Padding(12);

                var nameBox = new TextBox
                {
                    Text = defaultName ?? string.Empty,
                    Width = 220
                };

                var layout = new TableLayout { Spacing = new Size(8, 8) };
                layout.Rows.Add(new TableRow(new TableCell(new Label
                {
                    Text = Loc.Get("dialog.saveprofile.label")
                }), new TableCell(nameBox)));

                var okButton = new Button { Text = Loc.Get("button.ok") };
                // OK closes with the text exactly as typed; SaveCurrentProfile checks and trims
                // it.
                okButton.Click += (s, e) => dialog.Close(nameBox.Text);
                // DefaultButton lets Enter trigger OK, and AbortButton below lets Escape trigger
                // Cancel.
                dialog.DefaultButton = okButton;

                var cancelButton = new Button { Text = Loc.Get("button.cancel") };
                // Cancel closes with null, which the caller treats as no name given.
                cancelButton.Click += (s, e) => dialog.Close(null);
                dialog.AbortButton = cancelButton;

                dialog.PositiveButtons.Add(okButton);
                dialog.NegativeButtons.Add(cancelButton);

                dialog.Content = layout;
                return dialog.ShowModal(this);
            }
        }

        /// <summary>
        /// Table of captions and value labels; most rows have a litre column and a millilitre
        /// column, or a gram column and a kilogram column.
        /// </summary>
        private Control BuildResinGroup()
        {
            // A plain "%" label is not localized, but it is added to _themableLabels so its colour
            // follows the theme.
            var percentLabel = new Label { Text = "%", VerticalAlignment = VerticalAlignment.Center };
            _themableLabels.Add(percentLabel);

            var marginLayout = new TableLayout { Spacing = new Size(6, 0) };
            marginLayout.Rows.Add(new TableRow(
                new TableCell(_safetyMarginSlider, true),
                new TableCell(_safetyMarginStepper),
                new TableCell(percentLabel)));

            var table = new TableLayout { Spacing = new Size(8, 4) };
            table.Rows.Add(new TableRow(new TableCell(Caption("label.rawvolume")), new TableCell(_rawVolumeValue)));
            table.Rows.Add(new TableRow(new TableCell(Caption("label.safetymargin")), new TableCell(marginLayout)));
            table.Rows.Add(new TableRow(new TableCell(Caption("label.totalwithmargin")), new TableCell(_totalLiterValue), new TableCell(_totalMlValue)));
            table.Rows.Add(new TableRow(new TableCell(Caption("label.componentaweight")), new TableCell(_componentAWeightGValue), new TableCell(_componentAWeightKgValue)));
            table.Rows.Add(new TableRow(new TableCell(Caption("label.componentbweight")), new TableCell(_componentBWeightGValue), new TableCell(_componentBWeightKgValue)));
            table.Rows.Add(new TableRow(new TableCell(Caption("label.totalweight")), new TableCell(_totalWeightGValue), new TableCell(_totalWeightKgValue)));
            table.Rows.Add(new TableRow(new TableCell(Caption("label.componentavolume")), new TableCell(_componentALiterValue), new TableCell(_componentAMlValue)));
            table.Rows.Add(new TableRow(new TableCell(Caption("label.componentbvolume")), new TableCell(_componentBLiterValue), new TableCell(_componentBMlValue)));

            return table;
        }

        /// <summary>
        /// Routes each changed view-model property to the update that reads it; property names not
        /// listed here are ignored.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Resin3CalculatorViewModel.ObjectInfo):
                case nameof(Resin3CalculatorViewModel.IsMultiSelection):
                case nameof(Resin3CalculatorViewModel.SelectionSummaryText):
                    UpdateObjectInfo();
                    break;
                case nameof(Resin3CalculatorViewModel.VolumeErrorMessage):
                case nameof(Resin3CalculatorViewModel.HasVolume):
                    UpdateVolumeError();
                    break;
                case nameof(Resin3CalculatorViewModel.VolumeByUnit):
                    UpdateUnitsLayout();
                    break;
                // Any one of these 13 amount texts changing rewrites all 13 labels in
                // UpdateResinAmounts.
                case nameof(Resin3CalculatorViewModel.ResinTotalMlText):
                case nameof(Resin3CalculatorViewModel.ComponentAMlText):
                case nameof(Resin3CalculatorViewModel.ComponentBMlText):
                case nameof(Resin3CalculatorViewModel.TotalWeightGText):
                case nameof(Resin3CalculatorViewModel.RawVolumeLiterText):
                case nameof(Resin3CalculatorViewModel.ResinTotalLiterText):
                case nameof(Resin3CalculatorViewModel.ComponentALiterText):
                case nameof(Resin3CalculatorViewModel.ComponentBLiterText):
                case nameof(Resin3CalculatorViewModel.TotalWeightKgText):
                case nameof(Resin3CalculatorViewModel.ComponentAWeightKgText):
                case nameof(Resin3CalculatorViewModel.ComponentBWeightKgText):
                case nameof(Resin3CalculatorViewModel.ComponentAWeightGText):
                case nameof(Resin3CalculatorViewModel.ComponentBWeightGText):
                    UpdateResinAmounts();
                    break;
                case nameof(Resin3CalculatorViewModel.IsMixRatioValid):
                    UpdateMixRatioValidity();
                    break;
                // A changed profile list or selection rebuilds the dropdown, which also refreshes
                // the delete button state.
                case nameof(Resin3CalculatorViewModel.ProfileNames):
                case nameof(Resin3CalculatorViewModel.SelectedProfileName):
                    RebuildProfileDropDown();
                    break;
            }
        }

        /// <summary>
        /// Initial fill of every view-dependent part; only the profile dropdown is left out, as
        /// BuildPanelContent rebuilds it right after.
        /// </summary>
        private void UpdateAllFromViewModel()
        {
            UpdateObjectInfo();
            UpdateVolumeError();
            UpdateUnitsLayout();
            UpdateResinAmounts();
            UpdateMixRatioValidity();
        }

        /// <summary>
        /// With several objects selected only the summary text is shown; otherwise the table shows
        /// the single object's name, layer, material and a translated yes/no for whether it is a
        /// closed solid.
        /// </summary>
        private void UpdateObjectInfo()
        {
            if (_viewModel.IsMultiSelection)
            {
                _infoTable.Visible = false;
                _selectionSummaryLabel.Visible = true;
                _selectionSummaryLabel.Text = _viewModel.SelectionSummaryText;
                return;
            }

            _infoTable.Visible = true;
            _selectionSummaryLabel.Visible = false;
            SelectedObjectInfo info = _viewModel.ObjectInfo;
            _nameValue.Text = info.Name;
            _layerValue.Text = info.Layer;
            _materialValue.Text = info.Material;
            _isSolidValue.Text = Loc.Get(info.IsClosedSolid ? "common.yes" : "common.no");
        }

        /// <summary>
        /// A null or empty message hides the error label. The unit table's visibility depends only
        /// on HasVolume, so an error message and volume values can be shown at the same time.
        /// </summary>
        private void UpdateVolumeError()
        {
            string error = _viewModel.VolumeErrorMessage;
            _volumeErrorLabel.Text = error ?? string.Empty;
            _volumeErrorLabel.Visible = !string.IsNullOrEmpty(error);
            _unitsLayout.Visible = _viewModel.HasVolume;
        }

        /// <summary>
        /// Builds a new table on each call with one "suffix:" and value row per unit. These labels
        /// are not in _themableLabels, so they take the forced theme colour only when they are
        /// created.
        /// </summary>
        private void UpdateUnitsLayout()
        {
            var table = new TableLayout { Spacing = new Size(8, 4) };
            foreach ((VolumeUnit unit, string value) in _viewModel.VolumeByUnit)
            {
                var unitLabel = new Label { Text = VolumeUnitInfo.Suffix(unit) + ":" };
                var valueLabel = new Label { Text = value };
                ApplyForcedTextColor(unitLabel);
                ApplyForcedTextColor(valueLabel);
                table.Rows.Add(new TableRow(new TableCell(unitLabel), new TableCell(valueLabel)));
            }
            _unitsLayout.Content = table;
        }

        /// <summary>
        /// Textfarbe aktiv unabhängig vom Rhino-Theme erzwingen; im System-Modus wird
        /// bewusst nichts gesetzt (automatisch).
        /// </summary>
        private static void ApplyForcedTextColor(Label label)
        {
            // The System theme matches no case, so the label keeps its default colour.
            switch (Resin3CalculatorPlugin.Instance.CalculatorSettings.Theme)
            {
                case PanelTheme.Light:
                    label.TextColor = Colors.Black;
                    break;
                case PanelTheme.Dark:
                    label.TextColor = Colors.White;
                    break;
            }
        }

        /// <summary>
        /// Copies the view model's preformatted texts; no number is converted or formatted here.
        /// </summary>
        private void UpdateResinAmounts()
        {
            _rawVolumeValue.Text = _viewModel.RawVolumeLiterText;
            _totalLiterValue.Text = _viewModel.ResinTotalLiterText;
            _totalMlValue.Text = _viewModel.ResinTotalMlText;
            _componentALiterValue.Text = _viewModel.ComponentALiterText;
            _componentAMlValue.Text = _viewModel.ComponentAMlText;
            _componentBLiterValue.Text = _viewModel.ComponentBLiterText;
            _componentBMlValue.Text = _viewModel.ComponentBMlText;
            _totalWeightGValue.Text = _viewModel.TotalWeightGText;
            _totalWeightKgValue.Text = _viewModel.TotalWeightKgText;
            _componentAWeightGValue.Text = _viewModel.ComponentAWeightGText;
            _componentAWeightKgValue.Text = _viewModel.ComponentAWeightKgText;
            _componentBWeightGValue.Text = _viewModel.ComponentBWeightGText;
            _componentBWeightKgValue.Text = _viewModel.ComponentBWeightKgText;
        }

        /// <summary>
        /// Fixed colours in every panel theme: white box with black text when the ratio is valid,
        /// dark red box with white text when it is not.
        /// </summary>
        private void UpdateMixRatioValidity()
        {
            if (_viewModel.IsMixRatioValid)
            {
                _mixRatioBox.BackgroundColor = Colors.White;
                _mixRatioBox.TextColor = Colors.Black;
            }
            else
            {
                _mixRatioBox.BackgroundColor = new Color(0.45f, 0.08f, 0.08f);
                _mixRatioBox.TextColor = Colors.White;
            }
        }

        /// <summary>
        /// Wendet das (nur für dieses Panel gültige) App-Theme an. Im System-Modus
        /// werden die ursprünglich vom Rhino-Theme gesetzten Farben wiederhergestellt.
        /// </summary>
        private void ApplyTheme()
        {
            // The original background and label colours are recorded once, before any forced
            // colour replaces them, so System mode can later restore them exactly.
            if (!_themeCaptured)
            {
                // Ursprüngliche, vom Rhino-Theme gesetzte Farben merken.
                _originalPanelBackground = BackgroundColor;
                foreach (var label in _themableLabels)
                {
                    _originalLabelTextColors[label] = label.TextColor;
                }
                _themeCaptured = true;
            }

            PanelTheme theme = Resin3CalculatorPlugin.Instance.CalculatorSettings.Theme;

            // Light forces a white background; Dark and System both keep the original background.
            if (theme == PanelTheme.Light)
            {
                BackgroundColor = Colors.White;
            }
            else
            {
                BackgroundColor = _originalPanelBackground; // im Dark- und System-Modus: Rhino-Theme
            }

            // Light sets black text and Dark white text; System restores each label's captured
            // colour.
            foreach (var label in _themableLabels)
            {
                if (theme == PanelTheme.Light)
                {
                    label.TextColor = Colors.Black;
                }
                else if (theme == PanelTheme.Dark)
                {
                    label.TextColor = Colors.White;
                }
                else
                {
                    label.TextColor = _originalLabelTextColors[label]; // System-Modus
                }
            }
        }

        /// <summary>
        /// Settings are only reapplied when the dialog returns true; otherwise the panel is left as
        /// it is.
        /// </summary>
        private void OpenOptionsDialog()
        {
            using (var dialog = new SettingsDialog(Resin3CalculatorPlugin.Instance.CalculatorSettings))
            {
                if (dialog.ShowModal(this))
                {
                    ApplyTheme();
                    _resinDensityStepper.DecimalPlaces = _hardenerDensityStepper.DecimalPlaces =
                        Resin3CalculatorPlugin.Instance.CalculatorSettings.DecimalPlaces;
                    // Refresh lets the view model rebuild its texts after the settings have
                    // changed.
                    _viewModel.Refresh();
                }
            }
        }

        private void OpenAboutDialog()
        {
            using (var dialog = new AboutDialog())
            {
                dialog.ShowModal(this);
            }
        }

        /// <summary>
        /// Recomputes whenever the panel is shown; the null check covers a panel whose construction
        /// failed before the view model existed.
        /// </summary>
        public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
        {
            _viewModel?.Refresh();
        }

        public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
        {
        }

        public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
        {
        }

        /// <summary>
        /// Removes the view-model and language subscriptions and disposes the view model. With the
        /// error panel the view model was never created, so only the base dispose runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _viewModel != null)
            {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                Loc.LanguageChanged -= OnLanguageChanged;
                _viewModel.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
