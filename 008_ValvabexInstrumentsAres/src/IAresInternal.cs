/*
 * Internal Ares contract adding events, interlocks, configuration, per-axis current-level setup
 * and a firmware check to IInstrument and its controllers.
 */
using Valvabex.Generics;
using Valvabex.Instruments;
using Valvabex.Communication;
namespace Valvabex.Instruments.Ares
{
	using Valvabex.Instruments.Parameters;

	internal interface IAresInternal :
        IInstrument,
		Valvabex.Instruments.IInstrumentControllers
	{

        AresInstrumentEvents Events { get; }

        AresInstrumentInterlocks Interlocks { get; }

        AresInstrumentConfig Config { get; }

        void SetCurrentLevelSettings(int axisID);

        void VerifyFirmwareCompatibility();
	}
}
