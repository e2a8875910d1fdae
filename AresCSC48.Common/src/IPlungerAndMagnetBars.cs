namespace Valvabex.Instruments.Ares
    {
    /// <summary>
    /// Plunger and magnet bars moved together as one pair
    /// </summary>
    public interface IPlungerAndMagnetBars : IMovementInfo, IHomed, IMovementAbsolute, IMovementRelative, IShake, IUsageTimeMetrics, IReferenceLoss
        {
        }
    }
