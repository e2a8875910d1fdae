using System;
using Valvabex.Communication;
using Valvabex.Communication.Structures;
using System.Collections.Generic;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Sets a motor current for the lifetime of the object and restores it on Dispose, so use it in
    /// a using block around a move. A custom or per-axis current bypasses both the preset level and
    /// the restore.
    /// </summary>
    internal class CurrentLevelControl
        : IDisposable
    {
        IChannel m_CommunicationChannel;

        CurrentLevelPresetsAuto m_AxisCurrentSettings;

        SetCurrent.Level m_LastLevelSet;

        SetCurrent.Level m_RestoreToLevel;

        /// <summary>
        /// Shared by every public constructor. It only records the presets and restore level, and
        /// sends nothing to the instrument.
        /// </summary>
        private CurrentLevelControl(CurrentLevelPresetsAuto AxisCurrentLevelSettings, SetCurrent.Level RestoreLevel = SetCurrent.Level.Idle)
        {
            m_AxisCurrentSettings = AxisCurrentLevelSettings;
            m_RestoreToLevel = RestoreLevel;
        }

        int CustomCurrent { get; set; }

        Dictionary<int, int> CurrentPerAxis { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="CommunicationChannel">Active communication channel</param>
        /// <param name="AxisCurrentLevelSettings">Current settings for this motor axis</param>
        /// <param name="RequestedSpeed">Requested speed, it will be matched against the presets the best it can</param>
        public CurrentLevelControl(
            ChannelCommandCache CachedCommunicationChannel,
            IChannel CommunicationChannel,
            CurrentLevelPresetsAuto AxisCurrentLevelSettings,
            int RequestedSpeed,
            SetCurrent.Level RestoreLevel,
            int customCurrent,
            Dictionary<int, int> currentPerAxis) : this(AxisCurrentLevelSettings, RestoreLevel)
        {
            // Custom current takes precedence over the presets. When it is sent, the channel field
            // stays null, and that alone keeps Dispose from sending a restore.
            if (SendCustomCurrentIfEnabled(CachedCommunicationChannel, customCurrent, currentPerAxis)) return;

            m_CommunicationChannel = CommunicationChannel;

            // ResolveLevel maps the speed onto a preset level. The result is stored so Dispose can
            // compare it with the restore level.
            m_LastLevelSet = m_AxisCurrentSettings.ResolveLevel(RequestedSpeed);

            SetCurrent Command = new SetCurrent(m_LastLevelSet, m_AxisCurrentSettings);

            m_CommunicationChannel.SendAndWaitForCompletion(Command);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="AxisCurrentLevelSettings">Current settings for this motor axis</param>
        /// <param name="RequestedSpeed">Requested speed, it will be matched against the presets the best it can</param>
        public CurrentLevelControl(
            ChannelCommandCache CachedCommunicationChannel,
            CurrentLevelPresetsAuto AxisCurrentLevelSettings,
            int RequestedSpeed,
            SetCurrent.Level RestoreLevel,
            int customCurrent,
            Dictionary<int, int> currentPerAxis) : this(AxisCurrentLevelSettings, RestoreLevel)
        {
            if (SendCustomCurrentIfEnabled(CachedCommunicationChannel, customCurrent, currentPerAxis)) return;

            // The underlying channel is kept for Dispose, which sends through it directly and not
            // through the cache.
            m_CommunicationChannel = CachedCommunicationChannel.Channel;

            m_LastLevelSet = m_AxisCurrentSettings.ResolveLevel(RequestedSpeed);

            SetCurrent Command = new SetCurrent(m_LastLevelSet, m_AxisCurrentSettings);

            // Sent under the same "Current" cache key as every other current command in this
            // class.
            CachedCommunicationChannel.SendAndWaitForCompletion(new ChannelCommandKey("Current", null), Command);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="CommunicationChannel">Active communication channel</param>
        /// <param name="AxisCurrentLevelSettings">Current settings for this motor axis</param>
        /// <param name="RequestedLevel">Requested current level, ignoring the actual speed of the motor axis</param>
        public CurrentLevelControl(
            ChannelCommandCache CachedCommunicationChannel,
            IChannel CommunicationChannel,
            CurrentLevelPresetsAuto AxisCurrentLevelSettings,
            SetCurrent.Level RequestedLevel, 
            SetCurrent.Level RestoreLevel,
            int customCurrent,
            Dictionary<int, int> currentPerAxis) : this(AxisCurrentLevelSettings, RestoreLevel)
        {
            if (SendCustomCurrentIfEnabled(CachedCommunicationChannel, customCurrent, currentPerAxis)) return;

            m_CommunicationChannel = CommunicationChannel;

            // The level is taken as given, so speed plays no part here.
            m_LastLevelSet = RequestedLevel;
            m_CommunicationChannel.SendAndWaitForCompletion(
                new SetCurrent(
                    RequestedLevel,
                    m_AxisCurrentSettings));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="AxisCurrentLevelSettings">Current settings for this motor axis</param>
        /// <param name="RequestedLevel">Requested current level, ignoring the actual speed of the motor axis</param>
        /// <param name="RestoreLevel">Level to restore after operation concludes: SetCurrent.Level.Idle - will idle the motor, SetCurrent.Level.Current - will leave the motor with the current enabled at the passed level.</param>
        public CurrentLevelControl(
            ChannelCommandCache CachedCommunicationChannel,
            CurrentLevelPresetsAuto AxisCurrentLevelSettings,
            SetCurrent.Level RequestedLevel,
            SetCurrent.Level RestoreLevel,
            int customCurrent,
            Dictionary<int, int> currentPerAxis) : this(AxisCurrentLevelSettings, RestoreLevel)
        {
            if (SendCustomCurrentIfEnabled(CachedCommunicationChannel, customCurrent, currentPerAxis)) return;

            m_CommunicationChannel = CachedCommunicationChannel.Channel;

            m_LastLevelSet = RequestedLevel;

            SetCurrent Command = new SetCurrent(m_LastLevelSet, m_AxisCurrentSettings);

            CachedCommunicationChannel.SendAndWaitForCompletion(new ChannelCommandKey("Current", null), Command);
        }

        /// <summary>
        /// A negative customCurrent means "no global override". currentPerAxis must not be null,
        /// because Count is read before anything is sent. Returns true when at least one custom
        /// command went out.
        /// </summary>
        bool SendCustomCurrentIfEnabled(ChannelCommandCache channel, int customCurrent, Dictionary<int, int> currentPerAxis)
        {
            CustomCurrent = customCurrent;
            CurrentPerAxis = currentPerAxis;

            // Both the properties are assigned before this check, because Dispose reads them even
            // when no custom current is used.
            if (CustomCurrent < 0 && CurrentPerAxis.Count == 0) return false;

            // The global override is sent with axis 0. The per-axis entries follow, so they can
            // change individual axes after it.
            if (customCurrent >= 0)
                channel.SendAndWaitForCompletion(
                new ChannelCommandKey("Current", null),
                new SetCurrent(CustomCurrent, 0));

            // Each entry maps axis key to current value. Entries go out one at a time, in
            // dictionary order.
            foreach (var item in CurrentPerAxis)
                channel.SendAndWaitForCompletion(
                new ChannelCommandKey("Current", null),
                new SetCurrent(item.Value, item.Key));

            return true;
        }

        #region IDisposable Members

        /// <summary>
        /// The order of the checks matters. The custom-current checks come first, because in that
        /// mode the channel field was never set.
        /// </summary>
        public void Dispose()
        {
            // don't restore if custom current enabled
            if (CustomCurrent >= 0) return;
            // Any per-axis entry counts as custom mode, even when customCurrent is negative.
            if (CurrentPerAxis.Count >= 1) return;

            if (m_CommunicationChannel == null) return;

            // When the level already equals the restore level, no command is needed.
            if (m_RestoreToLevel == m_LastLevelSet)
                // don't restore if the levels are the same
                return;

            try
            {
                // Idle is always sent here, whatever restore level was given. Any level other than
                // the one set gets the motor idled.
                m_CommunicationChannel.SendAndWaitForCompletion(
                    new SetCurrent(
                        SetCurrent.Level.Idle,
                        m_AxisCurrentSettings));
            }
            catch
            {
                throw;
            }
            finally
            {
                // Cleared even if the send throws, so a second Dispose becomes a no-op and never
                // sends twice.
                m_CommunicationChannel = null;
            }
        }

        #endregion
    }
}
