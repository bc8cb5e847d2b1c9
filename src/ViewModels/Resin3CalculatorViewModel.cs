/*
 * Holds the calculator dialog's state. It reads the selected Rhino objects, gets their volume from
 * VolumeCalculationService and converts that volume into each visible unit and into liters. It
 * then adds the safety margin and splits the total into component A and B volumes and weights
 * through ResinWeightCalculator. Refresh runs on selection changes when AutoUpdate is on and feeds
 * UpdateDisplayValues, which in turn calls RecomputeResinAmounts. The density, margin and ratio
 * setters call RecomputeResinAmounts directly because the volume has not changed, and they persist
 * their values into PluginSettings. Dispose unhooks the selection monitor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using Resin3Calculator.Models;
using Resin3Calculator.Services;
using Resin3Calculator.Settings;

namespace Resin3Calculator.ViewModels
{
    /// <summary>
    /// Observable state and commands for the calculator dialog.
    /// </summary>
    public sealed class Resin3CalculatorViewModel : ViewModelBase, IDisposable
    {
        private readonly SelectionMonitor _selectionMonitor;
        private readonly PluginSettings _settings;

        private SelectedObjectInfo _objectInfo = SelectedObjectInfo.None;
        /// <summary>
        /// Begins as a no-selection failure and is replaced by Refresh; every volume and amount
        /// text is derived from this single result.
        /// </summary>
        private VolumeResult _volumeResult = VolumeResult.Failure(MessageNoSelection);
        /// <summary>
        /// Holds the raw text the user typed; _mixRatio keeps the last ratio that parsed, so while
        /// the text is invalid the calculations keep using the last good ratio.
        /// </summary>
        private string _mixRatioText;
        private MixRatio _mixRatio;
        private double _safetyMarginPercent;
        private bool _isMultiSelection;
        private string _selectionSummaryText = string.Empty;
        private double _resinDensity;
        private double _hardenerDensity;
        private bool _isMixRatioValid = true;
        private List<ResinProfile> _profiles;
        private string _selectedProfileName;

        /// <summary>
        /// Declared as properties so that each read calls Loc.Get again and reflects the current
        /// language.
        /// </summary>
        private static string MessageNoSelection => Loc.Get("message.noselection");

        private static string MessageNoVolumeInSelection => Loc.Get("message.novolumeinselection");

        public Resin3CalculatorViewModel(PluginSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _mixRatio = _settings.DefaultMixRatio;
            _mixRatioText = _mixRatio.ToString();
            _safetyMarginPercent = _settings.SafetyMarginPercent;
            _resinDensity = _settings.ResinDensity;
            _hardenerDensity = _settings.HardenerDensity;
            _profiles = _settings.GetMaterialProfiles().ToList();
            _selectedProfileName = _settings.SelectedMaterialProfileName;
            // A stored profile name that no longer exists is dropped here, but the setting is not
            // written back, unlike in RefreshProfiles.
            if (!string.IsNullOrEmpty(_selectedProfileName) && !ProfileExists(_selectedProfileName))
            {
                _selectedProfileName = string.Empty;
            }

            _selectionMonitor = new SelectionMonitor(0.12);
            // Subscribed before the first Refresh and removed again in Dispose.
            _selectionMonitor.Changed += OnSelectionChanged;

            // Fills every display property from the current selection so the dialog opens with
            // values already shown.
            Refresh();
        }

        /// <summary>
        /// Last computed volume per supported unit (respects hidden units).
        /// </summary>
        public IReadOnlyList<(VolumeUnit Unit, string Text)> VolumeByUnit { get; private set; }
            = Array.Empty<(VolumeUnit, string)>();

        /// <summary>
        /// Basic object metadata for the single selected object.
        /// </summary>
        public SelectedObjectInfo ObjectInfo
        {
            get => _objectInfo;
            private set => SetField(ref _objectInfo, value);
        }

        public bool IsMultiSelection
        {
            get => _isMultiSelection;
            private set => SetField(ref _isMultiSelection, value);
        }

        /// <summary>
        /// Human-readable summary for multi-selection mode (counts only).
        /// </summary>
        public string SelectionSummaryText
        {
            get => _selectionSummaryText;
            private set => SetField(ref _selectionSummaryText, value);
        }

        /// <summary>
        /// Null on success, so bindings show no error text.
        /// </summary>
        public string VolumeErrorMessage => _volumeResult.IsSuccess ? null : _volumeResult.ErrorMessage;

        public bool HasVolume => _volumeResult.IsSuccess;

        public string RawVolumeLiterText { get; private set; } = "-";

        public string ResinTotalLiterText { get; private set; } = "-";

        public string ResinTotalMlText { get; private set; } = "-";

        public string ComponentALiterText { get; private set; } = "-";

        public string ComponentAMlText { get; private set; } = "-";

        public string ComponentBLiterText { get; private set; } = "-";

        public string ComponentBMlText { get; private set; } = "-";

        public string TotalWeightKgText { get; private set; } = "-";

        public string TotalWeightGText { get; private set; } = "-";

        public string ComponentAWeightKgText { get; private set; } = "-";

        public string ComponentAWeightGText { get; private set; } = "-";

        public string ComponentBWeightKgText { get; private set; } = "-";

        public string ComponentBWeightGText { get; private set; } = "-";

        public double ResinDensity
        {
            get => _resinDensity;
            set
            {
                // Zero or negative input is replaced by the current density, so SetField sees no
                // change and nothing is saved or recomputed.
                double density = value <= 0 ? _resinDensity : value;
                if (!SetField(ref _resinDensity, density))
                {
                    return;
                }

                // The value is saved only after a real change. Recomputing reuses the stored
                // volume and does not read the selection again.
                _settings.ResinDensity = density;
                RecomputeResinAmounts();
            }
        }

        public double HardenerDensity
        {
            get => _hardenerDensity;
            set
            {
                // Same rule as ResinDensity: non-positive values are ignored.
                double density = value <= 0 ? _hardenerDensity : value;
                if (!SetField(ref _hardenerDensity, density))
                {
                    return;
                }

                _settings.HardenerDensity = density;
                RecomputeResinAmounts();
            }
        }

        /// <summary>
        /// Builds a new list on every read, so each ProfileNames notification hands bindings a
        /// fresh snapshot.
        /// </summary>
        public IReadOnlyList<string> ProfileNames => _profiles.Select(p => p.Name).ToList();

        public string SelectedProfileName
        {
            get => _selectedProfileName;
            set
            {
                // The name is stored and notified even when it has not changed. An empty or
                // unknown name only clears the selection and leaves the densities and the ratio
                // untouched.
                string name = value ?? string.Empty;
                _selectedProfileName = name;
                _settings.SelectedMaterialProfileName = name;
                OnPropertyChanged(nameof(SelectedProfileName));

                var profile = FindProfile(name);
                if (profile != null)
                {
                    // Going through the public setters saves each value and recomputes. The ratio
                    // is passed as text, so it is parsed and validated the same way as user input.
                    ResinDensity = profile.ResinDensity;
                    HardenerDensity = profile.HardenerDensity;
                    MixRatioText = profile.Ratio.ToString();
                }
            }
        }

        private ResinProfile FindProfile(string name)
        {
            // Empty names never match, and names compare ordinally while ignoring case, so "Epoxy"
            // and "EPOXY" find the same profile.
            return string.IsNullOrEmpty(name)
                ? null
                : _profiles.FirstOrDefault(p =>
                    string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private bool ProfileExists(string name)
        {
            return FindProfile(name) != null;
        }

        public void SaveCurrentAsProfile(string name)
        {
            // Blank names are ignored. The saved profile takes the trimmed name, the current
            // densities and the last valid ratio, not any invalid ratio text.
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            var profile = new ResinProfile(name.Trim(), _resinDensity, _hardenerDensity, _mixRatio);
            _settings.SaveMaterialProfile(profile);
            // The profiles are reloaded before the new one is selected so that FindProfile can see
            // it; selecting it then reapplies the values it was just built from.
            RefreshProfiles();
            SelectedProfileName = profile.Name;
        }

        public void DeleteProfile(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            _settings.DeleteMaterialProfile(name);
            // The selection is cleared before reloading so that the stored selection never names
            // the deleted profile.
            if (string.Equals(_selectedProfileName, name, StringComparison.OrdinalIgnoreCase))
            {
                SelectedProfileName = string.Empty;
            }

            RefreshProfiles();
        }

        public void RefreshProfiles()
        {
            _profiles = _settings.GetMaterialProfiles().ToList();
            // When the selected profile has vanished from the settings, both the field and the
            // stored setting are cleared and listeners are notified.
            if (!string.IsNullOrEmpty(_selectedProfileName) && !ProfileExists(_selectedProfileName))
            {
                _selectedProfileName = string.Empty;
                _settings.SelectedMaterialProfileName = string.Empty;
                OnPropertyChanged(nameof(SelectedProfileName));
            }
            OnPropertyChanged(nameof(ProfileNames));
        }

        public double SafetyMarginPercent
        {
            get => _safetyMarginPercent;
            set
            {
                // The value is clamped to the range 0 to 100 before the comparison; for example,
                // 150 becomes 100 and -5 becomes 0.
                double clamped = value < 0 ? 0 : value > 100 ? 100 : value;
                if (!SetField(ref _safetyMarginPercent, clamped))
                {
                    return;
                }

                _settings.SafetyMarginPercent = clamped;
                RecomputeResinAmounts();
            }
        }

        public string MixRatioText
        {
            get => _mixRatioText;
            set
            {
                // The text is stored and notified even when it does not parse, so the user's
                // typing stays visible.
                if (!SetField(ref _mixRatioText, value))
                {
                    return;
                }

                // When parsing fails, _mixRatio keeps its previous value and the amounts are not
                // recomputed; only IsMixRatioValid changes to false.
                if (MixRatio.TryParse(value, out var parsed))
                {
                    _mixRatio = parsed;
                    IsMixRatioValid = true;
                    RecomputeResinAmounts();
                }
                else
                {
                    IsMixRatioValid = false;
                }
            }
        }

        public bool IsMixRatioValid
        {
            get => _isMixRatioValid;
            private set => SetField(ref _isMixRatioValid, value);
        }

        public bool AutoUpdate
        {
            get => _settings.AutoUpdate;
            set
            {
                // Turning this on runs an immediate Refresh to catch up on selection changes
                // missed while it was off. Turning it off only stops OnSelectionChanged from
                // refreshing.
                if (_settings.AutoUpdate == value)
                {
                    return;
                }

                _settings.AutoUpdate = value;
                OnPropertyChanged(nameof(AutoUpdate));
                if (value)
                {
                    Refresh();
                }
            }
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            if (_settings.AutoUpdate)
            {
                Refresh();
            }
        }

        public void Refresh()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            var selection = SelectionMonitor.GetSelectedObjects(doc);

            // Branches on the selection count: no objects, a single object with full metadata, or
            // several objects whose volumes are summed.
            if (selection.Count == 0)
            {
                IsMultiSelection = false;
                ObjectInfo = SelectedObjectInfo.None;
                _volumeResult = VolumeResult.Failure(MessageNoSelection);
            }
            else if (selection.Count == 1)
            {
                IsMultiSelection = false;
                var rhinoObject = selection[0];
                // Whether the object is closed is read separately for the metadata; Compute
                // decides on its own whether a volume can be given.
                bool closed = VolumeCalculationService.IsClosedSolid(rhinoObject.Geometry);
                ObjectInfo = SelectedObjectInfo.From(rhinoObject, closed);
                _volumeResult = VolumeCalculationService.Compute(rhinoObject);
            }
            else
            {
                IsMultiSelection = true;
                ObjectInfo = SelectedObjectInfo.None;
                double totalVolume = 0;
                int validCount = 0;
                // Objects whose Compute fails are skipped rather than failing the whole selection.
                // For example, 5 selected objects with 3 valid volumes give the sum of those 3 and
                // a skipped count of 2.
                foreach (var rhinoObject in selection)
                {
                    var result = VolumeCalculationService.Compute(rhinoObject);
                    if (result.IsSuccess)
                    {
                        totalVolume += result.VolumeInModelUnits;
                        validCount++;
                    }
                }

                int skippedCount = selection.Count - validCount;
                // SelectionSummaryText is set only in this branch; the other branches leave it as
                // it is, and IsMultiSelection tells whether it applies.
                SelectionSummaryText = BuildSelectionSummary(selection.Count, validCount, skippedCount);
                _volumeResult = validCount > 0
                    ? VolumeResult.Success(totalVolume)
                    : VolumeResult.Failure(MessageNoVolumeInSelection);
            }

            OnPropertyChanged(nameof(VolumeErrorMessage));
            OnPropertyChanged(nameof(HasVolume));
            // Falls back to millimeters when there is no active document.
            UpdateDisplayValues(doc?.ModelUnitSystem ?? UnitSystem.Millimeters);
        }

        private void UpdateDisplayValues(UnitSystem modelUnitSystem)
        {
            int decimals = _settings.DecimalPlaces;
            var volumeRows = new List<(VolumeUnit Unit, string Text)>();
            // Rows are sorted by the numeric value of VolumeUnit rather than by settings order,
            // and units that are not visible get no row.
            foreach (var unit in _settings.VisibleUnits.OrderBy(u => (int)u))
            {
                // Every row shows "-" while there is no volume.
                string text = "-";
                if (_volumeResult.IsSuccess)
                {
                    double converted = UnitConversionService.Convert(
                        _volumeResult.VolumeInModelUnits,
                        modelUnitSystem,
                        unit);
                    text = Format(converted, decimals) + " " + VolumeUnitInfo.Suffix(unit);
                }

                volumeRows.Add((unit, text));
            }

            VolumeByUnit = volumeRows;
            OnPropertyChanged(nameof(VolumeByUnit));
            // Passes the same unit system on, so the liter figures match the rows just built.
            RecomputeResinAmounts(modelUnitSystem);
        }

        /// <summary>
        /// Raw object volume is always converted to liters.
        /// Required resin is raw volume plus the configured safety margin.
        /// Display fields use 1 L = 1,000 ml.
        /// </summary>
        private void RecomputeResinAmounts(UnitSystem? modelUnitSystem = null)
        {
            int decimals = _settings.DecimalPlaces;

            // On failure, every amount text is reset to "-".
            if (!_volumeResult.IsSuccess)
            {
                RawVolumeLiterText = "-";
                ResinTotalLiterText = ResinTotalMlText = "-";
                ComponentALiterText = ComponentAMlText = "-";
                ComponentBLiterText = ComponentBMlText = "-";
                TotalWeightKgText = TotalWeightGText = "-";
                ComponentAWeightKgText = ComponentAWeightGText = "-";
                ComponentBWeightKgText = ComponentBWeightGText = "-";
            }
            else
            {
                var doc = RhinoDoc.ActiveDoc;
                // Uses the caller's unit system when one is given. The setters pass none, so it is
                // read from the active document, with millimeters as the fallback.
                var unitSystem = modelUnitSystem ?? doc?.ModelUnitSystem ?? UnitSystem.Millimeters;
                double rawLiters = UnitConversionService.Convert(
                    _volumeResult.VolumeInModelUnits,
                    unitSystem,
                    VolumeUnit.Liters);
                // The margin scales the raw volume: 2 L with a 10% margin gives 2 × 1.1 = 2.2 L,
                // which is 2,200 ml.
                double totalLiters = rawLiters * (1.0 + _safetyMarginPercent / 100.0);
                double totalMl = totalLiters * 1000.0;

                RawVolumeLiterText = Format(rawLiters, decimals) + " L";
                ResinTotalLiterText = Format(totalLiters, decimals) + " L";
                ResinTotalMlText = Format(totalMl, decimals) + " ml";

                // The weights are split from the milliliters that already include the margin. Gram
                // values are divided by 1,000 for kilograms, so 2,400 g shows as 2.4 kg.
                var weights = ResinWeightCalculator.Compute(totalMl, _mixRatio, _resinDensity, _hardenerDensity);

                TotalWeightGText = Format(weights.TotalWeightGrams, decimals) + " g";
                TotalWeightKgText = Format(weights.TotalWeightGrams / 1000.0, decimals) + " kg";
                ComponentAWeightGText = Format(weights.WeightAGrams, decimals) + " g";
                ComponentAWeightKgText = Format(weights.WeightAGrams / 1000.0, decimals) + " kg";
                ComponentBWeightGText = Format(weights.WeightBGrams, decimals) + " g";
                ComponentBWeightKgText = Format(weights.WeightBGrams / 1000.0, decimals) + " kg";

                // 1 L = 1,000 cm³ and 1 ml = 1 cm³.
                ComponentALiterText = Format(weights.VolumeACm3 / 1000.0, decimals) + " L";
                ComponentAMlText = Format(weights.VolumeACm3, decimals) + " ml";
                ComponentBLiterText = Format(weights.VolumeBCm3 / 1000.0, decimals) + " L";
                ComponentBMlText = Format(weights.VolumeBCm3, decimals) + " ml";
            }

            // Notifications are raised in both branches, so bound labels show either the reset
            // values or the new ones.
            OnPropertyChanged(nameof(RawVolumeLiterText));
            OnPropertyChanged(nameof(ResinTotalLiterText));
            OnPropertyChanged(nameof(ResinTotalMlText));
            OnPropertyChanged(nameof(ComponentALiterText));
            OnPropertyChanged(nameof(ComponentAMlText));
            OnPropertyChanged(nameof(ComponentBLiterText));
            OnPropertyChanged(nameof(ComponentBMlText));
            OnPropertyChanged(nameof(TotalWeightKgText));
            OnPropertyChanged(nameof(TotalWeightGText));
            OnPropertyChanged(nameof(ComponentAWeightKgText));
            OnPropertyChanged(nameof(ComponentAWeightGText));
            OnPropertyChanged(nameof(ComponentBWeightKgText));
            OnPropertyChanged(nameof(ComponentBWeightGText));
        }

        private static string BuildSelectionSummary(int totalCount, int validCount, int skippedCount)
        {
            // The skipped-count text is appended only when at least one object was skipped.
            string summary = Loc.Format("message.selectionsummary", totalCount, validCount);
            if (skippedCount > 0)
            {
                summary += Loc.Format("message.selectionsummary.skipped", skippedCount);
            }

            return summary;
        }

        private static string Format(double value, int decimals)
        {
            // The "N" format groups thousands and uses the current culture's separators; for
            // example, 1234.5 with 2 decimals shows as 1,234.50 under en-US.
            return value.ToString("N" + decimals, CultureInfo.CurrentCulture);
        }

        public void Dispose()
        {
            // Unsubscribes before disposing the monitor so that no late Changed event reaches this
            // view model.
            _selectionMonitor.Changed -= OnSelectionChanged;
            _selectionMonitor.Dispose();
        }
    }
}
