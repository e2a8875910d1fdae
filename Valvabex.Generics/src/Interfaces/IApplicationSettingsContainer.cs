namespace Valvabex.Generics.Interfaces
{
    /// <summary>
    /// The settings a provider reads and writes, as a list of parameters.
    /// </summary>
    public interface IApplicationSettingsContainer : IParameters
    {
    }
}
