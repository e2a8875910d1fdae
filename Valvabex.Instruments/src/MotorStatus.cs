namespace Valvabex.Instruments
{
    /// <summary>
    /// Protocol/Actuator motor status codes
    /// </summary>
    /// <remark>
    /// Please refer to 'IX2_ServerAPI_v4.3.pdf', p16, 'Idle_Status' for exact details pertaining to these flags
    /// </remark>
    public enum MotorStatus
    {
        /// <summary>
        /// Moving is zero, so it cannot be tested with HasFlag or a bitwise mask and means no bit
        /// set.
        /// </summary>
        Moving = 0,
        PositionOverflowError = 1,
        OverloadSpeed = 2,
        OverloadCurrent = 4,
        InPositionAndReady = 8,
        Disabled = 16,
        Gripping = 32,
        /// <summary>
        /// No member takes the value 64, so a raw status holding that bit matches no named value
        /// here.
        /// </summary>
        OverTemperature = 128,
        PushFailedToGrip = 256,
        EmergencyStop = 512,
    }
}
