/*
 * Exposes the plugin's preferences as typed properties over a Rhino PersistentSettings store,
 * reading and writing through on every access with no cached copy. Enums and mix ratios are stored
 * as strings. Numbers are clamped both when written and when read, so unreadable or out-of-range
 * stored values come back as defaults or bounds. Material profiles are kept as a string list of
 * serialized ResinProfile entries, and each save or delete rewrites the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Resin3Calculator.Models;

namespace Resin3Calculator.Settings
{
    /// <summary>
    /// Plugin preferences backed by Rhino’s <see cref="Rhino.PersistentSettings"/>.
    /// </summary>
    public sealed class PluginSettings
    {
        /// <summary>
        /// Computed once per process and used as both the default and the empty-result fallback for
        /// VisibleUnits.
        /// </summary>
        private static readonly VolumeUnit[] AllUnits = VolumeUnitInfo.All().ToArray();

        private const string KeyDefaultRatio = "DefaultMixRatio";
        private const string KeyVisibleUnits = "VisibleUnits";
        private const string KeyDecimalPlaces = "DecimalPlaces";
        private const string KeyAutoUpdate = "AutoUpdate";
        private const string KeyTheme = "Theme";
        private const string KeySafetyMarginPercent = "SafetyMarginPercent";
        private const string KeyResinDensity = "ResinDensityGPerCm3";
        private const string KeyHardenerDensity = "HardenerDensityGPerCm3";
        private const string KeyMaterialProfiles = "MaterialProfiles";
        private const string KeySelectedMaterialProfile = "SelectedMaterialProfile";
        private const string KeyLanguage = "Language";

        private readonly PersistentSettings _settings;

        public PluginSettings(PersistentSettings settings)
        {
            // Every member reads or writes this store, so a null one is rejected at construction
            // rather than on first access.
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public MixRatio DefaultMixRatio
        {
            // A stored string that MixRatio.TryParse rejects yields MixRatio.Default instead of an
            // error.
            get => MixRatio.TryParse(_settings.GetString(KeyDefaultRatio, MixRatio.Default.ToString()), out MixRatio ratio)
                ? ratio
                : MixRatio.Default;
            set => _settings.SetString(KeyDefaultRatio, (value ?? MixRatio.Default).ToString());
        }

        public int DecimalPlaces
        {
            // The default is 2. A stored 9 reads back as 6 and a stored -1 as 0, matching the 0–6
            // range of the options dialog's stepper.
            get => Clamp(_settings.GetInteger(KeyDecimalPlaces, 2), 0, 6);
            set => _settings.SetInteger(KeyDecimalPlaces, Clamp(value, 0, 6));
        }

        public bool AutoUpdate
        {
            get => _settings.GetBool(KeyAutoUpdate, true);
            set => _settings.SetBool(KeyAutoUpdate, value);
        }

        /// <summary>
        /// Extra volume margin in percent (0–100).
        /// </summary>
        public double SafetyMarginPercent
        {
            // The default is 10. Clamp maps NaN to the minimum, so a NaN margin reads as 0.
            get => Clamp(_settings.GetDouble(KeySafetyMarginPercent, 10.0), 0, 100);
            set => _settings.SetDouble(KeySafetyMarginPercent, Clamp(value, 0, 100));
        }

        public PanelTheme Theme
        {
            get => Enum.TryParse(_settings.GetString(KeyTheme, PanelTheme.FollowRhino.ToString()), out PanelTheme theme)
                ? theme
                : PanelTheme.FollowRhino;
            set => _settings.SetString(KeyTheme, value.ToString());
        }

        public HashSet<VolumeUnit> VisibleUnits
        {
            get
            {
                // Units are stored as comma-joined enum names, with all units as the default.
                // Names that no longer parse are dropped, so a stored list holding one valid name
                // and one stale name yields just the valid unit.
                string raw = _settings.GetString(KeyVisibleUnits, string.Join(',', AllUnits));
                HashSet<VolumeUnit> selected = new HashSet<VolumeUnit>(
                    raw
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(name => Enum.TryParse(name, out VolumeUnit unit) ? (VolumeUnit?)unit : null)
                        .Where(unit => unit.HasValue)
                        .Select(unit => unit.GetValueOrDefault()));
                // The result is never empty: if nothing parsed, every unit is returned. Each call
                // builds a new set, so editing it changes nothing until it is assigned back.
                return selected.Count > 0 ? selected : new HashSet<VolumeUnit>(AllUnits);
            }
            set
            {
                // Null or empty input stores every unit, so unchecking all units in the dialog
                // shows all of them again.
                IEnumerable<VolumeUnit> values = value is { Count: > 0 } ? value : AllUnits.AsEnumerable();
                _settings.SetString(KeyVisibleUnits, string.Join(',', values));
            }
        }

        /// <summary>Active resin density g/cm³ (default 1.17).</summary>
        public double ResinDensity
        {
            // The 0.01 lower bound, with NaN mapped to it, keeps the density positive where it is
            // used as a divisor, as ResinWeightCalculator.Compute does with both densities.
            get => Clamp(_settings.GetDouble(KeyResinDensity, 1.17), 0.01, 10.0);
            set => _settings.SetDouble(KeyResinDensity, Clamp(value, 0.01, 10.0));
        }

        /// <summary>Active hardener density g/cm³ (default 0.98).</summary>
        public double HardenerDensity
        {
            get => Clamp(_settings.GetDouble(KeyHardenerDensity, 0.98), 0.01, 10.0);
            set => _settings.SetDouble(KeyHardenerDensity, Clamp(value, 0.01, 10.0));
        }

        /// <summary>Last-used profile name (empty when none).</summary>
        public string SelectedMaterialProfileName
        {
            get => _settings.GetString(KeySelectedMaterialProfile, string.Empty);
            set => _settings.SetString(KeySelectedMaterialProfile, value ?? string.Empty);
        }

        /// <summary>Returns the user’s saved profiles.</summary>
        public IReadOnlyList<ResinProfile> GetMaterialProfiles()
        {
            string[] raws = _settings.GetStringList(KeyMaterialProfiles, Array.Empty<string>());
            List<ResinProfile> profiles = new List<ResinProfile>();
            foreach (string raw in raws)
            {
                // Entries that fail to deserialize are skipped. SaveMaterialProfile and
                // DeleteMaterialProfile rewrite the list from this result, so such entries
                // disappear from storage on the next save or delete.
                if (ResinProfile.TryDeserialize(raw, out ResinProfile profile))
                {
                    profiles.Add(profile);
                }
            }

            return profiles;
        }

        /// <summary>Add or replace a profile by name (case-insensitive).</summary>
        public void SaveMaterialProfile(ResinProfile profile)
        {
            if (profile == null) throw new ArgumentNullException(nameof(profile));
            // Any profile whose name matches ignoring case is removed first and the new one is
            // appended, so a replaced profile moves to the end of the list.
            List<ResinProfile> current = GetMaterialProfiles().Where(p => !string.Equals(p.Name, profile.Name, StringComparison.OrdinalIgnoreCase)).ToList();
            current.Add(profile);
            _settings.SetStringList(KeyMaterialProfiles, current.Select(p => p.Serialize()).ToArray());
        }

        public void DeleteMaterialProfile(string name)
        {
            // A name that matches nothing still rewrites the list, unchanged except that any
            // unparseable entries are dropped.
            List<ResinProfile> current = GetMaterialProfiles().Where(p => !string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();
            _settings.SetStringList(KeyMaterialProfiles, current.Select(p => p.Serialize()).ToArray());
        }

        /// <summary>User-selected UI language code (e.g. <c>de</c>). Empty when unset.</summary>
        public string Language
        {
            // Stored without validation; Loc.CurrentLanguage is where an unknown code is turned
            // into English.
            get => _settings.GetString(KeyLanguage, string.Empty);
            set => _settings.SetString(KeyLanguage, value ?? string.Empty);
        }

        private static int Clamp(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        private static double Clamp(double value, double min, double max)
        {
            // NaN fails both comparisons below, so it is mapped to min here; otherwise a NaN would
            // pass through unchanged.
            if (double.IsNaN(value)) return min;
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }
    }
}
