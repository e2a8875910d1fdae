namespace Valvabex.Instruments.Ares.Services
{
    /// <summary>
    /// Delegate method that will be called when an Ares warning occurs while
    /// initializing the instrument it couldn't be verified due to a comm error
    /// withh a peripheral device.
    /// </summary>
    /// <param name="message">The warning message.</param>
    public delegate void InitializationWarning(string message);
}
