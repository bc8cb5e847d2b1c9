/*
 * Lists the volume units offered for display and maps each one to the suffix that is printed with
 * it. All yields them in a fixed order from cubic millimeters to liters. Parse turns a stored enum
 * name back into a value and falls back to liters for anything it does not recognize.
 */
using System;
using System.Collections.Generic;

namespace Resin3Calculator.Models
{
    /// <summary>
    /// Unterstützte Zielmaßeinheiten für die Volumenanzeige.
    /// </summary>
    public enum VolumeUnit
    {
        CubicMillimeters = 0,
        CubicCentimeters = 1,
        CubicDecimeters = 2,
        CubicMeters = 3,
        Milliliters = 4,
        Liters = 5,
    }

    /// <summary>
    /// Hilfsdaten zu den VolumeUnit-Werten.
    /// </summary>
    public static class VolumeUnitInfo
    {
        /// <summary>
        /// Every enum member has an entry, so Suffix finds a key for each defined value. A value
        /// cast from an undefined number would throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<VolumeUnit, string> Suffixes = new Dictionary<VolumeUnit, string>
        {
            { VolumeUnit.CubicMillimeters, "mm³" },
            { VolumeUnit.CubicCentimeters, "cm³" },
            { VolumeUnit.CubicDecimeters, "dm³" },
            { VolumeUnit.CubicMeters, "m³" },
            { VolumeUnit.Milliliters, "ml" },
            { VolumeUnit.Liters, "L" },
        };

        public static string Suffix(VolumeUnit unit) => Suffixes[unit];

        public static IEnumerable<VolumeUnit> All()
        {
            yield return VolumeUnit.CubicMillimeters;
            yield return VolumeUnit.CubicCentimeters;
            yield return VolumeUnit.CubicDecimeters;
            yield return VolumeUnit.CubicMeters;
            yield return VolumeUnit.Milliliters;
            yield return VolumeUnit.Liters;
        }

        /// <summary>
        /// This Enum.TryParse overload is case-sensitive, so "liters" is not recognized and yields
        /// the Liters fallback. A null or unknown name also gives Liters.
        /// </summary>
        public static VolumeUnit Parse(string name) =>
            Enum.TryParse<VolumeUnit>(name, out var parsed) ? parsed : VolumeUnit.Liters;
    }
}
