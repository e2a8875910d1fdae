/*
 * Defines a named parameter whose ID is derived from its name, and a dictionary type of such
 * parameters keyed by name.
 */
using System;
using Valvabex.Generics;
using Valvabex.Generics.Collections;
using System.Runtime.Serialization;
using Valvabex.Generics.Extensions;

namespace Valvabex.Generics.Business.Inventory
{
  [DataContract(Namespace = "")]
  [KnownType(typeof(Parameter))]
  [KnownType(typeof(ParameterList))]
  public class PartNumber : Parameter, IIdentifiableName
  {
    public PartNumber()
    {
      this.Name = "Untitled";
      Value = null;
    }

    [DataMember]
    public Guid ID
    {
      get;
      internal set;
    }

    [DataMember]
    public override string Name
    {
      get
      {
        return base.Name;
      }
      // Setting the name always recomputes ID, so the two stay in step; a blank or whitespace-only
      // name gives Guid.Empty.
      set
      {
        base.Name = value;
        this.ID = GetID(value);
      }
    }

    public static Guid GetID(string Name)
    {
      if (!String.IsNullOrWhiteSpace(Name)) 
      {
        return GuidFactory.FromString(typeof(PartNumber), Name);
      }

      return Guid.Empty;
    }
  }

  public class PartNumbers : ThreadSafeDictionary<string, PartNumber>
  {
    /// <summary>
    /// Adding a name that already exists replaces the stored entry instead of failing.
    /// </summary>
    public void Add(PartNumber ToAdd)
    {
      if (!this.ContainsKey(ToAdd.Name))
      {
        this.Add(ToAdd.Name, ToAdd);
      }
      else
      {
        this[ToAdd.Name] = ToAdd;
      }
    }
  }
}
