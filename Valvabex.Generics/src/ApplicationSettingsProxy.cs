/*
 * Wraps a settings provider so callers read and write named settings through an in-memory
 * container: Connect loads everything with ReadAll, the indexer reads or replaces entries, and
 * CommitChanges writes the whole container back with WriteAll.
 */
using Valvabex.Generics.Interfaces;
using System.Collections.Generic;

namespace Valvabex.Generics
{
    /// <summary>
    /// Default settings proxy, reads all settings from the provider on connect and
    /// writes them all back on commit
    /// </summary>
    public class ApplicationSettingsProxy : IApplicationSettingsProxy
    {
        protected IApplicationSettingsProvider SettingsProvider;
        protected IApplicationSettingsContainer SettingsContainer;

        public ApplicationSettingsProxy(IApplicationSettingsProvider settingsProvider)
        {
            this.Connect(settingsProvider);
        }

        public void Connect(IApplicationSettingsProvider settingsProvider)
        {
            this.SettingsProvider = settingsProvider;
            // ReadAll assigns the container through its out parameter, so reconnecting replaces
            // the container the proxy held, along with any changes not yet written.
            this.SettingsProvider.ReadAll(out this.SettingsContainer);
        }

        public object this[string name]
        {
            get
            {
                return this.SettingsContainer[Validations.NotNullNorEmpty(name, "name")].Value;
            }
            set
            {
                ((IDictionary<string, IParameter>)this.SettingsContainer)[Validations.NotNullNorEmpty(name, "name")] = new Parameter { Name = name, Value = value };
                // CommitOnChange is true here, so each assignment writes the full container back;
                // a subclass can override it to batch changes and call CommitChanges itself.
                if (this.CommitOnChange)
                    this.CommitChanges();
            }
        }

        public IApplicationSettingsContainer Collection => this.SettingsContainer;

        public virtual bool CommitOnChange => true;

        public virtual void CommitChanges()
        {
            this.SettingsProvider.WriteAll(this.SettingsContainer);
        }
    }
}
