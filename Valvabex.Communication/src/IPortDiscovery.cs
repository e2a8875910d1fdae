using System;
using System.Security.Cryptography;

using Valvabex.Generics;

namespace Valvabex.Communication
{
    /// <summary>
    /// This interface exposes methods used for discovering available physical ports
    /// The underlying mechanism used to discover and enumerate available ports is implementation-specific
    /// </summary>
    public interface IPortDiscovery : IInitializable, IRefreshable, IDisposable
    {
        #region members

        /// <summary>
        /// Gets the current discovered list of port ID objects
        /// </summary>
        IPortIDList Discovered { get; }

        /// <summary>
        /// Occurs when a port is added with the discovery method
        /// </summary>
        event DiscoverySubscriber OnPortAdded;

        /// <summary>
        /// Occurs when the port is removed with the discover method
        /// </summary>
        event DiscoverySubscriber OnPortRemoved;

        /// <summary>
        /// Resets the list of available ports
        /// </summary>
        void Reset();
        #endregion
    }

    public delegate void DiscoverySubscriber(IPortIDList Discovered);
}
