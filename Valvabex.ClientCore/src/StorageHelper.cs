using Valvabex.Generics;
using Valvabex.Metadata;
using Valvabex.StorageManager.Contracts;
using Valvabex.StorageManager;
using Valvabex.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.ClientCore
{
  /// <summary>
  /// Storage manager helper
  /// </summary>
  public class StorageHelper : IStorageHelper
  {
    /// <summary>
    /// Null is allowed and is handed unchanged to every Client this helper creates.
    /// </summary>
    private readonly string m_VolumeName;

    public StorageHelper(string VolumeName = null)
    {
      m_VolumeName = VolumeName;
      // Constructing a helper connects to storage once, so connection errors surface here; the
      // returned info is discarded.
      Refresh();
    }

    /// <summary>
    /// Attributes to stamp on newly stored items
    /// </summary>
    public StoredItemAttributes Attributes { get; set; }

    /// <summary>
    /// Executes a refresh
    /// </summary>
    /// <returns></returns>
    public StorageInfo Refresh()
    {
      // Each call opens its own client and no connection is kept between calls.
      Client client = new Client(m_VolumeName);
      try
      {
        client.Connect();
        client.GetInfo(out StorageInfo info);
        return info;
      }
      finally
      {
        // Runs even when Connect or GetInfo throws, so the client is always disconnected before
        // the exception leaves.
        client.Disconnect();
      }
    }

    /// <summary>
    /// Stores an object
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="parent"></param>
    /// <param name="itemName"></param>
    /// <param name="tags"></param>
    public void StoreObject(object obj, Guid? parent = null, String itemName = null, ParameterList tags = null)
    {
      Client client = new Client(m_VolumeName);
      try
      {
        client.Connect();
        // The helper's current Attributes overwrite the default passed to the constructor, so a
        // change to the property affects only items stored afterwards.
        var toStore = new StoredItem(obj, default(StoredItemAttributes))
        {
          Name = itemName,
          Attributes = Attributes
        };
        // Without a parent, ParentID keeps whatever value the StoredItem constructor gives it.
        if (parent.HasValue)
          toStore.ParentID = parent.Value;
        if (tags != null)
          toStore.Tags.Merge(tags, null, true, false, false);
        client.Store(toStore);
      }
      finally
      {
        client.Disconnect();
      }
    }

    /// <summary>
    /// Retrieves a list of objects of the specified type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="parent"></param>
    /// <returns></returns>
    public List<T> RetrieveObjects<T>(Guid? parent = null)
    {
      List<T> lst = new List<T>();
      // A null parent is sent as Guid.Empty here, whereas RetrieveItems<T> and Enumerate<T> use
      // the type-only criteria when no parent is given.
      var crit = new EnumerationCriteria(parent ?? Guid.Empty, typeof(T).FullName);
      Client client = new Client(m_VolumeName);
      try
      {
        client.Connect();
        client.Enumerate(crit, out StoredIDList lstStored);
        // Nothing is enumerated, so the batch call is skipped and an empty list is returned.
        if (lstStored.Count > 0)
          {
          client.RetrieveBatch(lstStored, out StoredItemList lstObj);
          // Drains the batch one entry at a time, converting each value to T; the result order
          // follows the order in which First returns entries.
          while (lstObj.Count > 0)
          {
            var kvp = lstObj.First();
            lst.Add(kvp.Value.As<T>());
            lstObj.Remove(kvp.Key);
          }
        }
      }
      finally
      {
        client.Disconnect();
      }
      return lst;
    }

    /// <summary>
    /// Retrieved objects by name
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="name"></param>
    /// <param name="parent"></param>
    /// <returns></returns>
    public T RetrieveObjectByName<T>(String name, Guid? parent = null) where T: INameable
    {
      Client client = new Client(m_VolumeName);
      try
      {
        client.Connect();
        // Names are compared with ordinal, case-sensitive equality, and the first match wins when
        // names repeat.
        var id = Enumerate<T>(parent: parent).Where(o => o.Value.Name == name).FirstOrDefault();
        // When nothing matches, FirstOrDefault yields a default pair whose Value is null, which is
        // what this check rejects.
        Validations.NotNull(id.Value, $"{typeof(T).Name} '{name}' not found!");
        return RetrieveObject<T>(id.Value.ID);
      }
      finally
      {
        client.Disconnect();
      }
    }

    /// <summary>
    /// Retrieves an object of the specified type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public T RetrieveObject<T>() => RetrieveObjects<T>().FirstOrDefault();

    /// <summary>
    /// Retrieves an object of the specified type and key
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="id"></param>
    /// <returns></returns>
    public T RetrieveObject<T>(Guid id) => RetrieveItem(id).As<T>();

    /// <summary>
    /// Retrieves an item of the specified type and key
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public StoredItem RetrieveItem(Guid id)
    {
      Client client = new Client(m_VolumeName);
      StoredItem result;
      try
      {
        client.Connect();
        client.Retrieve(id, out result);
      }
      finally
      {
        client.Disconnect();
      }
      // The item read inside the try is returned only after the client is disconnected.
      return result;
    }

    /// <summary>
    /// Retrieves items
    /// </summary>
    /// <param name="ids"></param>
    /// <returns></returns>
    public void RetrieveItems(StoredIDList ids, out StoredItemList list)
    {
      Client client = new Client(m_VolumeName);
      try
      {
        client.Connect();
        client.RetrieveBatch(ids, out list);
      }
      finally
      {
        client.Disconnect();
      }
    }

    /// <summary>
    /// Retrieves a list of objects of the specified type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="parent"></param>
    /// <returns></returns>
    public List<IStoredItem> RetrieveItems<T>(Guid? parent = null)
    {
      List<IStoredItem> lst = new List<IStoredItem>();
      // With no parent, only the type name filters the enumeration.
      var crit = parent.HasValue ?
        new EnumerationCriteria(parent.Value, typeof(T).FullName) :
        new EnumerationCriteria(typeof(T).FullName);
      Client client = new Client(m_VolumeName);
      try
      {
        client.Connect();
        client.Enumerate(crit, out StoredIDList lstStored);
        // An empty enumeration returns the empty list without a batch request.
        if (lstStored.Count > 0)
        {
          client.RetrieveBatch(lstStored, out StoredItemList lstObj);
          lst = lstObj.Values.ToList();
        }
      }
      finally
      {
        client.Disconnect();
      }
      return lst;
    }

    /// <summary>
    /// Retrieves a list of StoredIDs of the specified type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public List<IStoredID> RetrieveStoredIDs<T>()
    {
      List<IStoredID> lst = new List<IStoredID>();
      var crit = new EnumerationCriteria(typeof(T).FullName);
      Client client = new Client(m_VolumeName);
      try
      {
        client.Connect();
        client.Enumerate(crit, out StoredIDList lstStored);
        // No parent is given, so the criteria carry only the type name.
        lst.AddRange(lstStored.Values);
      }
      finally
      {
        client.Disconnect();
      }
      return lst;
    }

    /// <summary>
    /// Enumerates items of the specified type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="parent"></param>
    /// <param name="modifiedAfter"></param>
    /// <param name="modifiedBefore"></param>
    /// <returns></returns>
    public StoredIDList Enumerate<T>(DateTime? modifiedAfter = null, DateTime? modifiedBefore = null, Guid? parent = null)
    {
      Client client = new Client(m_VolumeName);
      try
      {
        client.Connect();
        var crit = parent.HasValue ?
          new EnumerationCriteria(parent.Value, typeof(T).FullName) :
          new EnumerationCriteria(typeof(T).FullName);
        // Both bounds are assigned even when null, and they are combined with the type and parent
        // criteria.
        crit.ModifiedAfter = modifiedAfter;
        crit.ModifiedBefore = modifiedBefore;
        client.Enumerate(crit, out StoredIDList lstStored);
        return lstStored;
      }
      finally
      {
        client.Disconnect();
      }
    }

    /// <summary>
    /// Removes a stored item
    /// </summary>
    /// <param name="id"></param>
    public void RemoveItem(Guid id)
    {
      Client client = new Client(m_VolumeName);
      try
      {
        client.Connect();
        client.Remove(id);
      }
      finally
      {
        client.Disconnect();
      }
    }

    /// <summary>
    /// Removes stored items
    /// </summary>
    /// <param name="ids"></param>
    public void RemoveItems(StoredIDList ids)
    {
      Client client = new Client(m_VolumeName);
      try
      {
        client.Connect();
        client.RemoveBatch(ids);
      }
      finally
      {
        client.Disconnect();
      }
    }

    /// <summary>
    /// Shrinks the open database
    /// </summary>
    public void ShrinkDatabase()
    {
      Client client = new Client(m_VolumeName);
      try
      {
        client.Connect();
        client.ShrinkDatabase();
      }
      finally
      {
        client.Disconnect();
      }
    }

    /// <summary>
    /// Imports a package
    /// </summary>
    /// <param name="ToImport"></param>
    /// <returns></returns>
    public IdentifiableList Import(Package ToImport)
    {
      Client client = new Client(m_VolumeName);
      try
      {
        client.Connect();
        // Null is passed as the second import argument.
        return client.ImportPackage(ToImport, null);
      }
      finally
      {
        client.Disconnect();
      }
    }
  }
}
