namespace Valvabex.Instruments
{
    /// <summary>
    /// Represents the implicit orbital shake directions on an instruremtn
    /// </summary>
    public enum OrbitalShakeDirection
    {
        /// <summary>
        /// Shaking mechanism directionality can be described as spinning the turntable clockwise.
        /// </summary>
        Clockwise,
        /// <summary>
        /// Shaking mechanism directionality can be described as spinning the turntable counter-clockwise
        /// </summary>
        AntiClockwise
    }
}
