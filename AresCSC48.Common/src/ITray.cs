/*
 * Declares the tray contract, which adds well positioning, an optional speed limit and
 * initialization without homing to the shared movement, homing, reference-loss and usage-metric
 * interfaces.
 */
namespace Valvabex.Instruments.Ares
    {
    /// <summary>
    /// Tray component
    /// </summary>
    public interface ITray : IMovementInfo, IHomed, IMovementAbsolute, IMovementRelative, IReferenceLoss, IUsageMetrics
        {
        void MoveToWell(uint Number);

        void MoveToWell(uint Number, double MaxSpeed);

        void InitializeWithoutHoming();
        }

   }
