/*
 * Holds a named resin system: the densities of resin and hardener and their mixing ratio. It
 * converts the profile to and from a single pipe-separated line. The constructor checks the name,
 * both densities and the ratio, and replaces any pipe in the name with a hyphen so that a
 * serialized line always splits back into five fields. Numbers are written and read with the
 * invariant culture, so a line from Serialize parses the same under any system locale.
 * TryDeserialize returns false when a field is missing, empty, unparsable or not positive.
 */
using System;
using System.Globalization;

namespace Resin3Calculator.Models
{
    /// <summary>
    /// Harzprofil mit zwei Dichten (Harz und Härter) und einem
    /// Mischungsverhältnis.
    /// </summary>
    public sealed class ResinProfile
    {
        /// <summary>
        /// Separator between the five serialized fields. It cannot occur inside a field, because
        /// names have it replaced and invariant-culture numbers never contain it.
        /// </summary>
        private const char FieldSeparator = '|';

        public string Name { get; }

        /// <summary>Dichte der Komponente A (Harz).</summary>
        public double ResinDensity { get; }

        /// <summary>Dichte der Komponente B (Härter).</summary>
        public double HardenerDensity { get; }

        /// <summary>Mischungsverhältnis A:B.</summary>
        public MixRatio Ratio { get; }

        public ResinProfile(string name, double resinDensity, double hardenerDensity, MixRatio ratio)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Der Name eines Harzprofils darf nicht leer sein.", nameof(name));
            }

            if (resinDensity <= 0 || double.IsNaN(resinDensity))
            {
                throw new ArgumentOutOfRangeException(nameof(resinDensity), "Die Harz-Dichte muss positiv sein.");
            }

            if (hardenerDensity <= 0 || double.IsNaN(hardenerDensity))
            {
                throw new ArgumentOutOfRangeException(nameof(hardenerDensity), "Die Härter-Dichte muss positiv sein.");
            }

            // Example: "Resin|A" is stored as "Resin-A". Trimming happens after the replacement.
            Name = name.Replace(FieldSeparator, '-').Trim();
            ResinDensity = resinDensity;
            HardenerDensity = hardenerDensity;
            Ratio = ratio ?? throw new ArgumentNullException(nameof(ratio));
        }

        /// <summary>
        /// Serialisiert das Profil als Name|ResinDichte|HärterDichte|PartsA|PartsB.
        /// </summary>
        public string Serialize() =>
            string.Join(
                FieldSeparator.ToString(),
                Name,
                ResinDensity.ToString(CultureInfo.InvariantCulture),
                HardenerDensity.ToString(CultureInfo.InvariantCulture),
                Ratio.PartsA.ToString(CultureInfo.InvariantCulture),
                Ratio.PartsB.ToString(CultureInfo.InvariantCulture));

        /// <summary>
        /// Parst einen serialisierten String. Format muss exakt 5 Felder haben
        /// (Name|ResinDichte|HärterDichte|PartsA|PartsB).
        /// </summary>
        public static bool TryDeserialize(string text, out ResinProfile? profile)
        {
            profile = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            // A pipe inside any field, or a missing field, changes the count away from five and
            // the line is rejected.
            string[] fields = text.Split(FieldSeparator);
            if (fields.Length != 5)
            {
                return false;
            }

            // The name is taken as stored, untrimmed; the constructor trims it.
            string name = fields[0];
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            // Each density must parse as a number greater than zero; otherwise the whole line
            // fails instead of reaching the constructor's exception.
            if (!double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double resinDensity) || resinDensity <= 0)
            {
                return false;
            }

            if (!double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double hardenerDensity) || hardenerDensity <= 0)
            {
                return false;
            }

            // The ratio parts are checked here as well, because MixRatio would throw for values
            // that are not positive.
            if (!double.TryParse(fields[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double partsA)
                || !double.TryParse(fields[4], NumberStyles.Float, CultureInfo.InvariantCulture, out double partsB)
                || partsA <= 0 || partsB <= 0)
            {
                return false;
            }

            profile = new ResinProfile(name, resinDensity, hardenerDensity, new MixRatio(partsA, partsB));
            return true;
        }

        /// <summary>
        /// Returns only the name, without densities or ratio.
        /// </summary>
        public override string ToString() => Name;
    }
}
