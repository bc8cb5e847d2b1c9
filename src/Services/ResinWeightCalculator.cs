using Resin3Calculator.Models;

namespace Resin3Calculator.Services
{
    /// <summary>
    /// Volume → weighed: ratio is by weight (A:B), converted via g/cm³ densities.
    /// </summary>
    public static class ResinWeightCalculator
    {
        public readonly struct Result
        {
            public Result(double weightAGrams, double weightBGrams, double volumeACm3, double volumeBCm3)
            {
                WeightAGrams = weightAGrams;
                WeightBGrams = weightBGrams;
                VolumeACm3 = volumeACm3;
                VolumeBCm3 = volumeBCm3;
            }

            public double WeightAGrams { get; }

            public double WeightBGrams { get; }

            public double VolumeACm3 { get; }

            public double VolumeBCm3 { get; }

            public double TotalWeightGrams => WeightAGrams + WeightBGrams;
        }

        public static Result Compute(double totalVolumeCm3, MixRatio ratio, double resinDensityGPerCm3, double hardenerDensityGPerCm3)
        {
            // This is the A:B weight ratio reduced to grams of A per gram of B.
            double weightRatio = ratio.PartsA / ratio.PartsB;
            // Solves wA/ρA + wB/ρB = V with wA = r·wB. Example: V=100, r=2, ρA=1.17, ρB=0.98 gives
            // wB = 100/(1.709+1.020) ≈ 36.6 g and wA ≈ 73.3 g.
            double weightB = totalVolumeCm3 / (weightRatio / resinDensityGPerCm3 + 1.0 / hardenerDensityGPerCm3);
            double weightA = weightRatio * weightB;
            double volumeA = weightA / resinDensityGPerCm3;
            double volumeB = weightB / hardenerDensityGPerCm3;
            // VolumeA and VolumeB add back up to totalVolumeCm3, apart from rounding.
            return new Result(weightA, weightB, volumeA, volumeB);
        }
    }
}
