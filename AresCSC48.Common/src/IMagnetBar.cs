namespace Valvabex.Instruments.Ares
    {
    /// <summary>
    /// Magnet bar component
    /// </summary>
    public interface IMagnetBar : IMovementInfo, IHomed, IMovementAbsolute, IMovementRelative, IShake, IUsageTimeMetrics, IReferenceLoss
        {
        }
    }
