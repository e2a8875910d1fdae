/*
 * Defines the key and value types for the channel command cache and the provider behind it. Keys
 * turn an operation name, or an index converted to text, into a GUID with optional metadata.
 * Values wrap a command structure and compare Operations by their sq0 text. The provider sends
 * each written command through the channel and returns nothing on reads.
 */
using Valvabex.Generics.Cache;
using Valvabex.Generics;
using Valvabex.Communication.Structures;

namespace Valvabex.Communication
{
    public class ChannelCommandKey : CachedKeyMeta
    {
        /// <summary>
        /// The key's ID comes from GuidFactory.FromString using the CachedKeyMeta type and the
        /// operation name.
        /// </summary>
        public ChannelCommandKey(string OperationName, object KeyMetadata = null) :
            base(GuidFactory.FromString(typeof(CachedKeyMeta), OperationName), KeyMetadata)
        { }

        /// <summary>
        /// An index is converted to text, so index 7 builds the same ID as the name "7".
        /// </summary>
        public ChannelCommandKey(int OperationIndex, object KeyMetadata = null) :
            this(OperationIndex.ToString(), KeyMetadata)
        { }
    }

    public class ChannelCommandCached : Cached
    {
        public ChannelCommandCached(ICommandStructure Command)
        {
            // A null command is rejected through NotNull.
            Value = Command.NotNull("Command");
        }

        #region Compare
        public override bool Equals(object obj)
        {
            // Two operations with the same sq0 text compare equal; other commands compare by
            // their values.
            if (Value is Operation && (obj as Cached).Value is Operation)
                return (Value as Operation).sq0 == ((obj as Cached).Value as Operation).sq0;
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashes Operations by sq0 so the hash agrees with Equals.
            if (Value is Operation)
                return (Value as Operation).sq0.GetHashCode();

            return Value.GetHashCode();
        }
        #endregion Compare
    }

    public class ChannelCommandCacheProvider : ICacheProvider<ChannelCommandKey, ChannelCommandCached>
    {
        #region Ctor
        public ChannelCommandCacheProvider(IChannel Channel)
        {
            m_Channel = Channel.NotNull("Channel");
        }
        #endregion

        #region IChannelPipeProvider
        /// <summary>
        /// Asserts the value is a command structure, then blocks on the channel's
        /// SendAndWaitForCompletion until the command completes.
        /// </summary>
        protected virtual void SetMetaCommandStructure(ChannelCommandCached ToSend)
        {
            (ToSend.Value is ICommandStructure).IsTrue("Invalid Command Structure");
            m_Channel.SendAndWaitForCompletion(ToSend.Value as ICommandStructure);
        }
        #endregion IChannelPipeProvider

        #region ICachePipeProvider
        public ChannelCommandCached Read(ChannelCommandKey Key)
        {
            // Returns null for every key, so no value is ever read back from the device.
            return null;
        }

        public void Write(ChannelCommandKey Key, ChannelCommandCached Value)
        {
            // Values that are not command structures are ignored.
            if (Value.Value is ICommandStructure)
                SetMetaCommandStructure(Value);
        }
        #endregion ICachePipeProvider

        #region Private Data
        private IChannel m_Channel;
        #endregion Private Data
    }
}
