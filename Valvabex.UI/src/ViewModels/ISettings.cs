namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// This interface defines settings that can be saved, loaded and checked for errors.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Saves the settings.
        /// </summary>
        void Save();

        /// <summary>
        /// Loads the settings.
        /// </summary>
        void Load();

        /// <summary>
        /// Determines whether the settings contain errors.
        /// </summary>
        /// <returns><c>true</c> if there are errors; otherwise, <c>false</c>.</returns>
        bool HasErrors();
    }
}
