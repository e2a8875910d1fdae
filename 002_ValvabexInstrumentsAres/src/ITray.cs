namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// The tray axis
    /// </summary>
    public interface ITray 
        : Valvabex.Generics.IMovementInfo,
        Valvabex.Generics.IComponent,
        Valvabex.Generics.IInitializable,
        Valvabex.Generics.IHomed,
        Valvabex.Generics.IMovementAbsolute,
        Valvabex.Generics.IMovementRelative,
        Valvabex.Generics.IReferenceLoss,
        Valvabex.Generics.IUsageMetrics
    {
        /// <summary>
        /// Moves to a particular well.
        /// </summary>
        /// <param name="Number">The oridnal well position based on 1.</param>
        void MoveToWell(uint Number);

        /// <summary>
        /// Moves to a particular well at a particular speed.
        /// </summary>
        /// <param name="Number">The oridnal well position based on 1.</param>
        /// <param name="MaxSpeed">The maximum speed that we would like the tray to move, in mm/s.</param>
        void MoveToWell(uint Number,double MaxSpeed);

        /// <summary>
        /// Initializes the allow the tray to continue without homing.
        /// </summary>
        void InitializeWithoutHoming();
    }
}
