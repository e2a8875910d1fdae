/*
 * Builds a channel message map that ties the firmware's reference-position underrun code to a
 * separate message for each axis. Each entry is keyed by the axis prefix string, so the same
 * exception code produces the plunger bar, magnet bar or tray text. The constructor registers
 * every entry in m_mapData once and exposes the result through Map.
 */
using System;

using Valvabex.Communication;

namespace Valvabex.Instruments.Ares
{
    public class FirmwareErrorMessageMap
    {
        /// <summary>
        /// Maps ExceptionCode to Error String
        /// </summary>
        /// <remarks>
        /// The first string is mapped to Axis id
        /// string[0] - "1/" ~ (int)AresAxes.PlungerBar
        /// string[1] - "2/" ~ (int)AresAxes.MagnetBar
        /// string[2] - "3/" ~ (int)AresAxes.Tray
        /// </remarks>
        private readonly Tuple<FirmwareExceptionCode, string, string>[] m_mapData =
            new Tuple<FirmwareExceptionCode, string, string>[]
            {
            Tuple.Create
            (FirmwareExceptionCode.ReferencePositionLossUnderrun,
                FirmwareErrorMessages.UnderrunPlungerBar,
                "1/"),
            Tuple.Create
            (FirmwareExceptionCode.ReferencePositionLossUnderrun,
                FirmwareErrorMessages.UnderrunMagnetBar,
                "2/"),
            Tuple.Create
            (FirmwareExceptionCode.ReferencePositionLossUnderrun,
                FirmwareErrorMessages.UnderrunTray,
                "3/")
            };

        public FirmwareErrorMessageMap()
        {
            ChannelCustomFWMessageMap map = new ChannelCustomFWMessageMap();
            // Each tuple is registered in array order as the exception code, the message and the
            // axis prefix.
            foreach (var mapping in m_mapData)
                map.RegisterMessage(mapping.Item1, mapping.Item2, mapping.Item3);
            Map = map;
        }

        /// <summary>
        /// Map is settable, so callers can replace the built map after construction.
        /// </summary>
        public ChannelCustomFWMessageMap Map { get; set; }
    }
}
