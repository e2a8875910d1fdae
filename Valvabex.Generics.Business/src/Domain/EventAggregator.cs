/*
 * Keeps a list of callbacks and, on Publish, invokes every one whose delegate converts to
 * Action<T> for the published type, in registration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.Generics.Business.Domain
{
  public class EventAggregator
  {
    private readonly List<Delegate> _actions = new List<Delegate>();

    public void Register<T>(Action<T> callback) where T : IDomainEvent
    {
      this._actions.Add(callback);
    }

    public void Unregister<T>(Action<T> callback)
    {
      if (this._actions.Contains(callback))
      {
        this._actions.Remove(callback);
      }
    }

    public void Publish<T>(T args) where T : IDomainEvent
    {
      // Iterates over a snapshot, so callbacks may register or unregister during publishing
      // without breaking the loop.
      foreach (Delegate action in this._actions.ToList())
      {
        var specificAction = action as Action<T>;

        if (specificAction != null)
        {
          specificAction(args);
        }
      }
    }
  }
}
