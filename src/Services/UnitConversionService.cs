/*
 * Converts a volume from a document's model units into the chosen display unit. It maps the
 * display unit to a length unit, asks Rhino for the length scale between the two and cubes that
 * scale.
 */
using System;
using Rhino;
using Resin3Calculator.Models;

namespace Resin3Calculator.Services
{
    /// <summary>
    /// Rechnet ein Volumen von den Modell-Einheiten einer Rhino-Datei in die
    /// vom Anwender gewünschte Zielmaßeinheit um.
    /// </summary>
    public static class UnitConversionService
    {
        public static double Convert(
            double volumeInModelUnits,
            UnitSystem modelUnitSystem,
            VolumeUnit targetUnit)
        {
            // Milliliters map to centimeters and liters to decimeters, because 1 ml equals 1 cm³
            // and 1 L equals 1 dm³.
            UnitSystem targetLengthUnit = ToLengthUnit(targetUnit);
            double scale = RhinoMath.UnitScale(modelUnitSystem, targetLengthUnit);

            // Example: 2,000,000 in a millimeter model, shown in liters, uses a scale of 0.01
            // (millimeters to decimeters). Cubed, that is 0.000001, which gives 2 L.
            return volumeInModelUnits * Math.Pow(scale, 3.0);
        }

        private static UnitSystem ToLengthUnit(VolumeUnit unit)
        {
            switch (unit)
            {
                case VolumeUnit.CubicMillimeters:
                    return UnitSystem.Millimeters;
                case VolumeUnit.CubicCentimeters:
                case VolumeUnit.Milliliters:
                    return UnitSystem.Centimeters;
                case VolumeUnit.CubicDecimeters:
                case VolumeUnit.Liters:
                    return UnitSystem.Decimeters;
                case VolumeUnit.CubicMeters:
                    return UnitSystem.Meters;
                default:
                    // Reached only by values outside the six defined members.
                    throw new ArgumentOutOfRangeException(nameof(unit), unit, null);
            }
        }
    }
}
