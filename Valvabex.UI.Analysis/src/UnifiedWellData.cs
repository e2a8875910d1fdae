namespace Valvabex.UI.Analysis;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Valvabex.UI.Common;
using Valvabex.UI.ViewModels;

/// <summary>
/// Everything one well of an analysis plate carries, as key/value items: its marks ("UNK",
/// "STD", "BLK", "POS", "NEG", "ISEXCLUDED"), values such as "CONCENTRATION" and its colours
/// ("BACKCOLOR", "FORECLOR"). Every change raises CollectionChanged and PropertyChanged.
/// </summary>
public class UnifiedWellData : ViewModelBase, IEnumerable<KeyValuePair<string, object>>, INotifyCollectionChanged, ITransferData, ICloneable
{
    private const string BackgroundKey = "BACKCOLOR";
    private const string ForegroundKey = "FORECLOR";
    private const string ExcludedKey = "ISEXCLUDED";

    private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public object this[string key]
    {
        get { return GetValue(key); }
        set
        {
            _items[key] = value;
            OnChanged();
        }
    }

    public string Background
    {
        get { return GetValue(BackgroundKey) as string; }
        set { this[BackgroundKey] = value; }
    }

    public string Foreground
    {
        get { return GetValue(ForegroundKey) as string; }
        set { this[ForegroundKey] = value; }
    }

    public bool IsExcluded
    {
        get { return ContainsKey(ExcludedKey); }
    }

    public object GetValue(string key)
    {
        object value;
        return _items.TryGetValue(key, out value) ? value : null;
    }

    public bool ContainsKey(string key)
    {
        return _items.ContainsKey(key);
    }

    public void AddItem(string key, object value)
    {
        _items.Add(key, value);
        OnChanged();
    }

    public bool Remove(string key)
    {
        if (!_items.Remove(key))
            return false;
        OnChanged();
        return true;
    }

    public bool RemoveItem(string key)
    {
        return Remove(key);
    }

    /// <summary>
    /// Removes the marks and values but keeps the colours.
    /// </summary>
    public void Clear()
    {
        foreach (var key in _items.Keys.Where(k => k != BackgroundKey && k != ForegroundKey).ToList())
            _items.Remove(key);
        OnChanged();
    }

    /// <summary>
    /// Removes every item, the colours included.
    /// </summary>
    public void ClearAll()
    {
        _items.Clear();
        OnChanged();
    }

    /// <summary>
    /// Copies the other well's items into this one, replacing items with the same key.
    /// </summary>
    public void LoadData(UnifiedWellData data)
    {
        foreach (var item in data._items)
            _items[item.Key] = item.Value;
        OnChanged();
    }

    public object Clone()
    {
        var clone = new UnifiedWellData();
        foreach (var item in _items)
            clone._items.Add(item.Key, item.Value);
        return clone;
    }

    /// <summary>
    /// The items as "key=value" pairs separated by ';'.
    /// </summary>
    public string ExportToString()
    {
        return string.Join(";", _items.Select(i => i.Key + "=" + i.Value));
    }

    /// <summary>
    /// Replaces the items by those of a text made by ExportToString; values come back as text.
    /// </summary>
    public void LoadFromString(string data)
    {
        _items.Clear();
        foreach (var pair in data.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var separator = pair.IndexOf('=');
            if (separator > 0)
                _items[pair.Substring(0, separator)] = pair.Substring(separator + 1);
        }
        OnChanged();
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
    {
        return _items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    private void OnChanged()
    {
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        OnPropertyChanged("Item[]");
    }
}
