/*
 * Caches command structures sent to a channel under ChannelCommandKey entries.
 * SendAndWaitForCompletion assigns a command to a key and decides hit or miss by comparing the
 * base cache's Misses counter before and after. The base cache is given a
 * ChannelCommandCacheProvider for the same channel, which sends written commands to the device,
 * and entries are considered stale after 200 minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Valvabex.Generics;
using Valvabex.Generics.Cache;
using Valvabex.Communication.Structures;

namespace Valvabex.Communication
{
    #region ChannelCommandCache
    public class ChannelCommandCache : Cache<ChannelCommandKey, ChannelCommandCached>
    {
        #region Ctor
        /// <summary>
        /// The channel is null-checked before the provider is built on it.
        /// </summary>
        public ChannelCommandCache(IChannel Channel) :
            base()
        {
            CacheStaleThreshold = TimeSpan.FromMinutes(200);
            this.Channel = Channel.NotNull("Channel");
            Provider = new ChannelCommandCacheProvider(Channel);
        }
        #endregion Ctor

        #region Cache
        /// <summary>
        /// Behaves exactly as the base Flush; a null Keys argument is passed through unchanged.
        /// </summary>
        public override void Flush(IEnumerable<ChannelCommandKey> Keys = null)
        {
            base.Flush(Keys);
        }
        #endregion Cache

        #region ICache
        public override TimeSpan CacheStaleThreshold
        {
            get;
            protected set;
        }

        public override ICacheProvider<ChannelCommandKey, ChannelCommandCached> Provider
        {
            get;
            protected set;
        }
        #endregion ICache

        #region ChannelCommandCache
        public IChannel Channel
        {
            get;
            protected set;
        }

        #region Programming Language Enhancement Attempt
        /// <summary>
        /// Returns the other keys, matched by ID, whose Meta is a key list containing ToCheck or,
        /// when ToCheck's own Meta is a key list, any of its entries. Example: key A with meta [B,
        /// C] is returned for ToCheck B, and for a ToCheck whose meta is [C, D]. Keys without list
        /// metadata are never returned.
        /// </summary>
        protected virtual List<ChannelCommandKey> GetSuperSetKeys(ChannelCommandKey ToCheck)
        {
            List<ChannelCommandKey> superKeys = new List<ChannelCommandKey>();

            foreach (ChannelCommandKey key in Keys)
            {
                if (key.ID == ToCheck.ID)
                    continue;

                List<ChannelCommandKey> keyMeta = key.Meta as List<ChannelCommandKey>;

                if (keyMeta != null)
                {
                    bool contains = false;

                    if (ToCheck.Meta is List<ChannelCommandKey>)
                        foreach (ChannelCommandKey nestedKey in ToCheck.Meta as List<ChannelCommandKey>)
                        {
                            if (keyMeta.Contains(nestedKey))
                            {
                                contains = true;
                                break;
                            }
                        }
                    else
                        contains = keyMeta.Contains(ToCheck);

                    if (contains)
                        superKeys.Add(key);
                }
            }

            return superKeys;
        }

        #endregion Programming Language Enhancement Attempt
        #endregion ChannelCommandCache

        #region ChannelCommandCache Logger
        /// <summary>
        /// Operations are logged by their sq0 text; other commands by ToString.
        /// </summary>
        protected virtual void LogHit(bool isHit, ICommandStructure LoggedCommand)
        {
            string commandLog = LoggedCommand.ToString();

            if (LoggedCommand is Operation)
                commandLog = (LoggedCommand as Operation).sq0;

            m_Logger.DebugFormat(
                "Channel cache {0}: '{1}'",
                isHit ? "hit" : "miss",
                commandLog);
        }
        #endregion ChannelCommandCache Logger

        #region IChannelCache
        /// <summary>
        /// Returns true when the assignment raised the base cache's miss count, i.e. the command
        /// was new for that key, and false on a hit.
        /// </summary>
        public bool SendAndWaitForCompletion(ChannelCommandKey CommandID, ICommandStructure CommandToWrite)
        {
            int prevMisses = Misses;
            this[CommandID] = new ChannelCommandCached(CommandToWrite);
            bool isHit = (Misses == prevMisses);

            LogHit(isHit, CommandToWrite);

            return !isHit;
        }
        #endregion IChannelCache

        #region Private Data
        private ILog m_Logger = Generics.Log.Initialize();
        #endregion Private Data
    }
    #endregion ChannelCommandCache
}
