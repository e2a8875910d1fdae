namespace Valvabex.Generics.Interfaces
{
    /// <summary>
    /// Proxy object that interacts with a settings provider.  No class should directly interact with the 
    /// settings provider, and instead should connect to a settings proxy.  Many settings proxy's may 
    /// manipulate the same container within common providers, thus creating design collisions.
    /// The lifetime of the proxy object must exist for the duration of it's parent container.
    /// </summary>
    public interface IApplicationSettingsProxy
    {
        /// <summary>
        /// Optionally updates the proxy to setting provider connection.  This can be useful to
        /// change providers after the proxy connection has been created.
        /// </summary>
        /// <param name="settingsProvider"></param>
        void Connect(IApplicationSettingsProvider settingsProvider);

        /// <summary>
        /// Access to an individual setting item.  When a setting item is assigned, the
        /// assignment is eventually persisted to the settings provider
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        object this[string name]
        { get; set; }

        /// <summary>
        /// Settings can either be committed on update, or an expicit commit must be called
        /// </summary>
        bool CommitOnChange { get; }

        /// <summary>
        /// Expicitly commit all changes to the settings provider
        /// </summary>
        void CommitChanges();

        /// <summary>
        /// Return all settings as a container of parameters
        /// This is the live container updated as CommitOnChanged or explicitly with CommitChanges
        /// </summary>
        IApplicationSettingsContainer Collection { get; }
    }
}
