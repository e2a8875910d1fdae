namespace Valvabex.Instruments
{
    /// <summary>
    /// Represents an entity that has a defined home
    /// position.
    /// </summary>
    public interface IHomed
    {
        /// <summary>
        /// Will tell whether if an entity is at home position.
        /// </summary>
        bool IsHome
        { get; }
    }
}
