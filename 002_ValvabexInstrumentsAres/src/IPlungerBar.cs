namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// The plunger bar interface
    /// </summary>
    public interface IPlungerBar :
        Valvabex.Generics.IMovementInfo,
        Valvabex.Generics.IComponent,
        Valvabex.Generics.IInitializable,
        Valvabex.Generics.IHomed,
        Valvabex.Generics.IMovementAbsolute,
        Valvabex.Generics.IMovementRelative,
        Valvabex.Generics.IShake,
        Valvabex.Generics.IUsageTimeMetrics,
        Valvabex.Generics.IUsageMetrics,
        Valvabex.Generics.IReferenceLoss
         
    {
        /// <summary>
        /// Ejects the plunger.
        /// </summary>
        void Eject();

        /// <summary>
        /// Engages the specified number.
        /// </summary>
        /// <param name="Number">The number.</param>
        void Engage(uint Number);

        /// <summary>
        /// Taps the plunger tips.
        /// </summary>
        void Tap();

        /// <summary>
        /// Taps the elution tubes.
        /// </summary>
        void TapElutionTubes();

        /// <summary>
        /// Taps the cartridges.
        /// </summary>
        /// <param name="well">The end well number of the cartridge.</param>
        void TapCartridges(int well);
    }
}
