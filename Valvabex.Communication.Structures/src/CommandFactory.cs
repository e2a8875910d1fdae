/*
 * Maps two-character command prefixes to command types and builds commands from text. The static
 * constructor fills the registry once per process. Parse(string, string) looks up the prefix and
 * hands the type and the full text to ParseableFactory<Command>. EnableNewMotionSetupCommand swaps
 * the mB entry, so every later parse of mB text in the process yields a MotionSetupCommand instead
 * of a MotionSegmentCommand.
 */
using System;
using System.Collections.Generic;

using Valvabex.Generics;
using Valvabex.Generics.Business;

namespace Valvabex.Communication.Structures
{
    public static class CommandFactory
    {
        /// <summary>
        /// Keys are case-sensitive under the default comparer, so mA and MA are different prefixes.
        /// The dictionary is static and shared by every caller.
        /// </summary>
        private static Dictionary<string, Type> CommandRegistry;

        static CommandFactory()
        {
            CommandRegistry = new Dictionary<string, Type>();
            CommandRegistry.Add("mA", typeof(GetAxisInfoCommand));
            CommandRegistry.Add("mB", typeof(MotionSegmentCommand));
            CommandRegistry.Add("mC", typeof(MotionLaunchCommand));
            CommandRegistry.Add("aA", typeof(GetChannelTypeCommand));
            
            // aB and aC both map to AcqBaseCommand; CommandAcquisitionAction.Create later rebuilds
            // such commands as a channel-specific subtype.
            CommandRegistry.Add("aB", typeof(AcqBaseCommand));
            CommandRegistry.Add("aC", typeof(AcqBaseCommand));
            CommandRegistry.Add("cB", typeof(GPIOQueryCommand));
            CommandRegistry.Add("cA", typeof(GPIOSetDataCommand));
            CommandRegistry.Add("sN", typeof(NVSSetDataCommand));
            CommandRegistry.Add("sA", typeof(CommandFWGetParameters));
            CommandRegistry.Add("sB", typeof(InterlockSetDataCommand));
            CommandRegistry.Add("dS", typeof(PeripheralSendCommand));
            CommandRegistry.Add("mD", typeof(OrbitalShakeParamSettingCommand));
            CommandRegistry.Add("mE", typeof(OrbitalShakeStagingCommand));
            CommandRegistry.Add("mF", typeof(OrbitalShakeLaunchCommand));
            CommandRegistry.Add("sD", typeof(SIDCommand));
            CommandRegistry.Add("|B", typeof(DelayCommand));
            CommandRegistry.Add("|D", typeof(ControlNotificationCommand));
            CommandRegistry.Add("sF", typeof(FWLoaderCommand));
            CommandRegistry.Add("mH", typeof(EncoderSetupCommand));
            CommandRegistry.Add("sV", typeof(MachineVisionCommand));
            CommandRegistry.Add("sR", typeof(RfidCommand));
            CommandRegistry.Add("sS", typeof(BarcodeCommand));

        }

        public static void EnableNewMotionSetupCommand()
        {
            // Indexer assignment replaces the existing entry, so calling this twice has the same
            // effect as calling it once; nothing in this class restores the old mapping.
            CommandRegistry["mB"] = typeof(MotionSetupCommand);
        }

        public static ICommand Parse(Type CommandType, string ToParse)
        {
            return ParseableFactory<Command>.Parse(CommandType, ToParse);
        }

        public static ICommand Parse(string CommandType, string ToParse)
        {
            // An unknown prefix throws ArgumentException instead of returning null, so callers
            // such as Commands.TryParse can throw even on text whose shape matched.
            if (!CommandRegistry.ContainsKey(CommandType))
            {
                throw new ArgumentException(string.Format("Unregistered CommandType {0}", CommandType), "CommandType");
            }
            // The whole text, including its prefix, is passed on, because each command's pattern
            // starts with that prefix.
            return Parse(CommandRegistry[CommandType], ToParse);
        }

    }
}
