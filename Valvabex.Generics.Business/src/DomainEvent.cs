/*
 * Keeps one process-wide static list of callbacks. Register stores an Action<T>, Unregister
 * removes a matching delegate, and Raise calls each stored callback that can accept T.
 * IDomainEvent is an empty marker that constrains what can be registered and raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.Generics.Business
{
    public static class DomainEvents
    {
        private static readonly List<Delegate> Actions = new List<Delegate>();

        public static void Register<T>(Action<T> callback) where T : IDomainEvent
        {
            Actions.Add(callback);
        }

        public static void Unregister<T>(Action<T> callback)
        {
            if (Actions.Contains(callback))
            {
                Actions.Remove(callback);
            }
        }

        public static void Raise<T>(T args) where T : IDomainEvent
        {
            // ToList snapshots the list first, so a callback may register or unregister during
            // Raise without breaking the loop.
            foreach (var action in Actions.ToList())
            {
                if (action is Action<T>)
                {
                    ((Action<T>)action)(args);
                }
            }
        }
    }

    public interface IDomainEvent
    {
    }

    public class KeyValueDomainEvent : Dictionary<string, object>, IDomainEvent
    {
    }

    public class DeviceDisconnectedDomainEvent : IDomainEvent
    {
        public string Reason { get; set; }
    }
}
