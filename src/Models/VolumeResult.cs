/*
 * Carries either a computed volume in the model's own units or an error message. Instances are
 * created only through the Success and Failure factories.
 */
namespace Resin3Calculator.Models
{
    /// <summary>
    /// Ergebnis einer Volumenberechnung in Modelleinheiten.
    /// </summary>
    public sealed class VolumeResult
    {
        public double VolumeInModelUnits { get; }

        public bool IsSuccess { get; }

        public string ErrorMessage { get; }

        /// <summary>
        /// The constructor is private, so a success always has a null message and a failure always
        /// has a volume of zero.
        /// </summary>
        private VolumeResult(double volume, bool success, string errorMessage)
        {
            VolumeInModelUnits = volume;
            IsSuccess = success;
            ErrorMessage = errorMessage;
        }

        public static VolumeResult Success(double volumeInModelUnits) =>
            new VolumeResult(volumeInModelUnits, true, null);

        public static VolumeResult Failure(string errorMessage) =>
            new VolumeResult(0, false, errorMessage);
    }
}
