/*
 * Represents an A:B mixing ratio such as 2:1 and splits a total volume between the two components
 * in proportion to their parts. The constructor requires both parts to be positive, so the
 * fractions are always defined and add up to one. TryParse accepts colon-separated text with
 * either a comma or a dot as the decimal mark, and ToString writes the parts back with dots.
 */
using System;
using System.Globalization;

namespace Resin3Calculator.Models
{
    /// <summary>
    /// Mischungsverhältnis wie "2:1": n Teile A auf m Teile B.
    /// </summary>
    public sealed class MixRatio
    {
        /// <summary>
        /// Fallback ratio of two parts A to one part B.
        /// </summary>
        public static readonly MixRatio Default = new MixRatio(2, 1);

        public double PartsA { get; }

        public double PartsB { get; }

        public MixRatio(double partsA, double partsB)
        {
            // NaN is rejected explicitly because every comparison with NaN is false, so the
            // positivity checks alone would let it through. The exception names partsA even when
            // partsB is the bad value.
            if (partsA <= 0 || partsB <= 0 || double.IsNaN(partsA) || double.IsNaN(partsB))
            {
                throw new ArgumentOutOfRangeException(nameof(partsA), "Mischungsverhältnis muss aus zwei positiven Werten bestehen.");
            }

            PartsA = partsA;
            PartsB = partsB;
        }

        /// <summary>Anteil A am Gesamtvolumen, 0..1 exklusiv.</summary>
        public double FractionA => PartsA / (PartsA + PartsB);

        public double FractionB => PartsB / (PartsA + PartsB);

        /// <summary>
        /// Example with the default 2:1 and a total of 300: FractionA is 2/3, so A gets 200 and B
        /// gets 100.
        /// </summary>
        public double ComponentAmountA(double totalVolume) => totalVolume * FractionA;

        public double ComponentAmountB(double totalVolume) => totalVolume * FractionB;

        public override string ToString()
        {
            return $"{PartsA.ToString(CultureInfo.InvariantCulture)}:{PartsB.ToString(CultureInfo.InvariantCulture)}";
        }

        /// <summary>
        /// Parst eine Eingabe im Format "Zahl:Zahl" wie "2:1" oder "1,5:1".
        /// </summary>
        public static bool TryParse(string text, out MixRatio? ratio)
        {
            ratio = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            // "1,5:1" splits into "1,5" and "1". Text with no colon, or with more than one, fails.
            string[] parts = text.Split(':');
            if (parts.Length != 2)
            {
                return false;
            }

            if (!TryParseNumber(parts[0], out double a) || !TryParseNumber(parts[1], out double b))
            {
                return false;
            }

            // double.TryParse accepts zero and negative numbers, so these are turned into a false
            // result here rather than reaching the constructor's exception.
            if (a <= 0 || b <= 0)
            {
                return false;
            }

            ratio = new MixRatio(a, b);
            return true;
        }

        private static bool TryParseNumber(string text, out double value)
        {
            // Surrounding spaces are trimmed and a comma becomes a dot, so "1,5" parses as 1.5
            // under the invariant culture.
            text = text.Trim().Replace(',', '.');
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
