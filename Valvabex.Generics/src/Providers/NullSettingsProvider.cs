/*
 * Settings provider that keeps nothing: ReadAll returns a new DefaultSettingsContainer with
 * nothing added, WriteAll discards its input, and FullSyncOnWrite is false.
 */
using System;
using Valvabex.Generics.Interfaces;
using Valvabex.Generics.Containers;
namespace Valvabex.Generics.Providers
{
    public class NullSettingsProvider : IApplicationSettingsProvider
    {
        public void ReadAll(out IApplicationSettingsContainer settings)
        { settings = new DefaultSettingsContainer(); }
        public void WriteAll(IApplicationSettingsContainer settings) { return; }
        public Boolean FullSyncOnWrite { get { return false; } }
    }
}
