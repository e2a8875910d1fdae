using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Valvabex.Generics.Extensions;

namespace Valvabex.Generics.Business.DataAcquisition
{
  /// <summary>
  /// Defines a Entity List
  /// </summary>
	[CollectionDataContract(Namespace = "")]
	public class EntityList : List<Entity>, IOptimizeable
	{
    /// <summary>
    /// Orders entities by the axes parsed from their position IDs. A null PositionID throws here.
    /// </summary>
    private static int SortByPositionID(Entity A, Entity B)
    {
      return Arrays.CompareTo(A.PositionID.ToAxesCollection(), B.PositionID.ToAxesCollection());
    }

    /// <summary>
    /// Gets or sets the value indicating if the list should be optimized automatically after editing
    /// </summary>
    public bool AutoOptimize { get; set; }
    /// <summary>
    /// Gets a value indicating if the list is optimized
    /// </summary>
    public bool IsOptimized { get; protected set; }

    /// <summary>
    /// Invoke after add/remove entity
    /// </summary>
    protected virtual void OnEntityListChanged()
    {
      // Any edit clears the optimized flag. Edits made through base List methods or the indexer
      // bypass this.
      this.IsOptimized = false;

      if (this.AutoOptimize)
      {
        this.Optimize();
      }
    }

    /// <summary>
    /// Performs optimization in the list
    /// </summary>
    public void Optimize()
    {
      // Sorting is skipped when the flag says the list is already sorted, so the flag must be
      // cleared on every edit.
      if (!this.IsOptimized)
      {
        this.Sort(SortByPositionID);
        this.IsOptimized = true;
      }
    }

    /// <summary>
    /// Adds an objects in the list
    /// </summary>
    public new void Add(Entity item)
    {
      base.Add(item);
      this.OnEntityListChanged();
    }

    /// <summary>
    /// Adds a list of elements
    /// </summary>
    public new void AddRange(IEnumerable<Entity> collection)
    {
      base.AddRange(collection);
      this.OnEntityListChanged();
    }

    /// <summary>
    /// Removes an object
    /// </summary>
    public new void Remove(Entity item)
    {
      base.Remove(item);
      this.OnEntityListChanged();
    }

    public new void RemoveRange(Int32 index, Int32 count)
    {
      base.RemoveRange(index, count);
      this.OnEntityListChanged();
    }
	}
}
