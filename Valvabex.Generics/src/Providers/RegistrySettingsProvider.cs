/*
 * Stores application settings as values of one registry key and records each value's .NET type
 * name under a _typedef subkey, so floating-point values can be converted back on read. Arrays are
 * kept as subkeys whose values, named 0, 1, 2 and so on, hold only the Int16 or Int32 elements.
 * ReadAll rebuilds a DefaultSettingsContainer from the values and from every subkey except
 * _typedef. WriteAll writes each setting and ignores per-setting failures.
 */
using System;
using Valvabex.Generics.Interfaces;
using Valvabex.Generics.Containers;
using Valvabex.Generics.Windows;
using Microsoft.Win32;
namespace Valvabex.Generics.Providers
{
    public class RegistrySettingsProvider : IApplicationSettingsProvider
    {
        private RegistryKey m_Container;
        private RegistryKey m_TypeContainer;

        /// <summary>
        /// RegistryKey.SetValue saves non-Int32 numbers such as a float as text. For example, 2.5f
        /// becomes "2.5" beside a "Single" entry in _typedef, which RegistryGetValue then uses to
        /// return Single 2.5.
        /// </summary>
        void RegistrySetValue(String name, object value)
        {
            m_TypeContainer.SetValue(name, value.GetType().Name); // will preserve object types when operation is obviously lossy (ex. float to double conversions are not re-constituted).
            m_Container.SetValue(name, value);
        }
        /// <summary>
        /// Types other than Single and Double come back as the registry returns them. Any failure,
        /// including a name with no _typedef entry, yields null.
        /// </summary>
        object RegistryGetValue(String name)
        {
            try
            {
                switch (m_TypeContainer.GetValue(name).ToString())
                {
                    case "Single":
                        return Convert.ToSingle(m_Container.GetValue(name));
                    case "Double":
                        return Convert.ToDouble(m_Container.GetValue(name));
                    default:
                        return m_Container.GetValue(name);
                }
            }
            catch { return null; }
        }
        public RegistrySettingsProvider(RegistryKey container)
        {
            m_Container = container.NotNull("container");
            m_TypeContainer = container.EnsureOpenPath("_typedef"); // fully qualify registry locations for setting types, allow identification to be made in read operations.
        }
        #region IApplicationSettingsProvider Members
        public void ReadAll(out IApplicationSettingsContainer settings)
        {
            lock (this)
            {
                settings = new DefaultSettingsContainer();
                foreach (String _SettingName in m_Container.GetValueNames())
                    settings.Add(_SettingName, new Parameter() { Name = _SettingName, Value = RegistryGetValue(_SettingName) });
                foreach (String _ArraySetting in m_Container.GetSubKeyNames())
                {
                    RegistryKey _ArrayContainer = m_Container.OpenSubKey(_ArraySetting);
                    // Compares full key paths to skip the _typedef subkey, which holds type names
                    // rather than an array.
                    if (_ArrayContainer.Name != m_TypeContainer.Name)
                    {
                        // The array is sized from ValueCount, so skipped non-integer values leave
                        // zeros at the end: values 5, "x" and 7 read as [5, 7, 0].
                        Int32[] _IntArray = new Int32[_ArrayContainer.ValueCount];
                        Int32 _Index = 0;
                        foreach (String _ArrayValueName in _ArrayContainer.GetValueNames())
                        {
                            String _TypeName = _ArrayContainer.GetValue(_ArrayValueName).GetType().Name;
                            if (_TypeName == "Int16" || _TypeName == "Int32")
                                _IntArray[_Index++] = (Int32)_ArrayContainer.GetValue(_ArrayValueName);
                        }
                        settings.Add(_ArraySetting, new Parameter() { Name = _ArraySetting, Value = _IntArray });
                    }
                }
            }
        }
        public void WriteAll(IApplicationSettingsContainer settings)
        {
            lock (this)
            {
                settings.NotNull("settings");
                foreach (String _Key in settings.Keys)
                {
                    // Each setting is written inside its own try, so a failing one, such as one
                    // with a null Value, is skipped while the rest are still written.
                    try
                    {
                        object _RValue = settings[_Key].Value;
                        if (!_RValue.GetType().IsArray)
                            RegistrySetValue(_Key, _RValue);
                        else
                        {
                            RegistryKey _ArrayContainer = m_Container.CreateSubKey(_Key);
                            // Deletes the old element values first, so a shorter array leaves no
                            // leftovers from a longer one.
                            foreach (String _OldValueName in _ArrayContainer.GetValueNames())
                                _ArrayContainer.DeleteValue(_OldValueName);
                            // Elements are named by a counter over the kept integers only, so [3,
                            // 9] is written as values "0" = 3 and "1" = 9; no _typedef entry is
                            // written for arrays.
                            Int32 _RegistryArrayKeyCount = 0;
                            foreach (object _Value in (_RValue as Array))
                            {
                                String _TypeName = _Value.GetType().Name;
                                if (_TypeName == "Int16" || _TypeName == "Int32")
                                    _ArrayContainer.SetValue((_RegistryArrayKeyCount++).ToString(), _Value);
                            }
                        }
                    }
                    catch { }
                }
                if (FullSyncOnWrite)
                {
                    foreach (String _Name in m_Container.GetValueNames())
                    {
                        try
                        {
                            if (!settings.ContainsKey(_Name)) // is a stale setting, remove it to maintain file integrity
                                m_Container.DeleteValue(_Name);
                        }
                        catch { }
                    }
                }
            }
        }
        #endregion
        #region IApplicationSettingsProvider Members
        /// <summary>
        /// Returning false keeps WriteAll from deleting registry values that have no matching
        /// setting.
        /// </summary>
        public Boolean FullSyncOnWrite { get { return false; } }
        #endregion
    }
}
