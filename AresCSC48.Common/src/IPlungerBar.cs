namespace Valvabex.Instruments.Ares
    {
    /// <summary>
    /// Plunger bar component
    /// </summary>
    public interface IPlungerBar : IMovementInfo, IHomed, IMovementAbsolute, IMovementRelative, IShake, IUsageTimeMetrics, IReferenceLoss
        {
        /// <summary>
        /// Lowers the plunger bar until it is in the fully engaged position.
        /// </summary>
        void Eject();
        /// <summary>
        /// Number is unsigned, so negative positions cannot be passed.
        /// </summary>
        void Engage(uint Number);
        void Tap();
        void TapElutionTubes();
        /// <summary>
        /// Unlike Engage, the well is a signed int here.
        /// </summary>
        void TapCartridges(int well);
        }
    }
