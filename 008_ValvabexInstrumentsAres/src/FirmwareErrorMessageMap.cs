/*
 * Builds a channel-level map of custom firmware error messages from a fixed table. Each entry is
 * registered when an instance is created, and the filled map is exposed through Map.
 */
using System;

using Valvabex.Communication;

namespace Valvabex.Instruments.Ares
{
    public class FirmwareErrorMessageMap
    {
        /// <summary>
        /// Each tuple holds a firmware exception code, the message text and a third string passed
        /// as the last RegisterMessage argument. All three entries share SensorNotClosed and differ
        /// only in message and that string.
        /// </summary>
        private readonly Tuple<FirmwareExceptionCode, string, string>[] m_mapData = {

            new Tuple<FirmwareExceptionCode, string, string>(FirmwareExceptionCode.SensorNotClosed, FirmwareErrorMessages.UnderrunPlungerBar, "1/"),
            new Tuple<FirmwareExceptionCode, string, string>(FirmwareExceptionCode.SensorNotClosed, FirmwareErrorMessages.UnderrunMagnetBar, "2/"),
            new Tuple<FirmwareExceptionCode, string, string>(FirmwareExceptionCode.SensorNotClosed, FirmwareErrorMessages.UnderrunTray, "3/")
        };

        public FirmwareErrorMessageMap()
        {
            ChannelCustomFWMessageMap map = new ChannelCustomFWMessageMap();

            // Register custom firmware error messages
            foreach (Tuple<FirmwareExceptionCode, string, string> e in m_mapData)
            {
                map.RegisterMessage(e.Item1,e.Item2, e.Item3);
            }

            // Map has a public setter, so a caller can replace the map built here.
            this.Map = map;
        }
        
        public ChannelCustomFWMessageMap Map { get; set; }
    }
}
