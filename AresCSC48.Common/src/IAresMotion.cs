namespace Valvabex.Instruments.Ares
    {
    /// <summary>
    /// Motion of one instrument axis, moves given in mm
    /// </summary>
    public interface IAresMotion : IMovementInfo, IMovementAbsolute, IMovementRelative
        {
        }
    }
