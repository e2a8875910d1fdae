using System;

namespace StorageBrowser
{
    // The type type parameter T sets the type of the item to pass to handlers
    public class EventArgs<T> : EventArgs
    {
        /// <summary>
        /// Set once by the constructor; handlers can read the item but not replace it.
        /// </summary>
        private T item;

        public EventArgs(T item)
        {
            this.item = item;
        }

        public T Item { get { return item; } }
    }

    public delegate void EventHandler<T>(
        Object source, EventArgs<T> args);
}
