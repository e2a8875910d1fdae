namespace Valvabex.Instruments.Ares.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Valvabex.ClientCore;
    using Valvabex.Instruments.Ares.Properties;
    using Valvabex.Instruments.Ares.Services;
    using Valvabex.Protocols;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;

    /// <summary>
    /// The deck camera: runs the product's MachineVisionInspection and
    /// MachineVisionPlungersInspection protocols and reads what they report.
    /// The scripts report the camera's answer for all of the deck tray (AllOfDeckTray) as their run message.
    /// </summary>
    public class AresVisionSystemViewModel : AresViewModelBase
    {
        public AresVisionSystemViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
        }

        /// <summary>The vision system is switched on in the settings.</summary>
        public new bool IsEnabled
        {
            get { return Managers.SettingsHelper.VisionSystemSettings.AllowVisionSystem; }
        }

        public bool IsVisionDetectionValid { get; private set; }
        public string DetectedCartrigePositions { get; private set; }
        public string DetectedPlungersPositions { get; private set; }
        public string DetectedTubesPositions { get; private set; }
        public string DetectedFoilsPositions { get; private set; }
        public bool IsFrontDeckPresent { get; set; }
        public bool IsBackDeckPresent { get; set; }

        /// <summary>
        /// Names the parts of the camera's answer for all of the deck tray,
        /// "&lt;front tray&gt;&lt;back tray&gt;/&lt;cartridges&gt;/&lt;plungers&gt;/&lt;tubes&gt;/&lt;foils&gt;": FrontDeck and BackDeck
        /// ('1' when seen), then Cartridges, Plungers, Tubes and Foils, one character per position
        /// (front deck 1-24, then back deck 25-48).
        /// </summary>
        public static Dictionary<string, string> ParseVisionMessage(string message)
        {
            var parts = (message ?? string.Empty).Split('/');
            var values = new[] { "Cartridges", "Plungers", "Tubes", "Foils" }.Zip(parts.Skip(1), (name, part) => new { name, part })
                .ToDictionary(p => p.name, p => p.part);
            values["FrontDeck"] = parts[0].Length > 0 ? parts[0].Substring(0, 1) : "";
            values["BackDeck"] = parts[0].Length > 1 ? parts[0].Substring(1, 1) : "";
            return values;
        }

        /// <summary>Inspects the whole deck; the detected positions are valid only after OK.</summary>
        public MachineVisionInspectionResult MachineVisionInspection()
        {
            IsVisionDetectionValid = false;
            string message;
            if (!RunVisionProtocol("MachineVisionInspection", out message))
                return MachineVisionInspectionResult.VisionSystemInspectionFailed;
            var values = ParseVisionMessage(message);
            string value;
            IsFrontDeckPresent = values.TryGetValue("FrontDeck", out value) && value == "1";
            IsBackDeckPresent = values.TryGetValue("BackDeck", out value) && value == "1";
            if (!IsFrontDeckPresent && !IsBackDeckPresent)
                return MachineVisionInspectionResult.VisionSystemErrorTraysNotDetected;
            if (!values.TryGetValue("Cartridges", out value))
                return MachineVisionInspectionResult.VisionSystemErrorIncorrectDeckRefPos;
            DetectedCartrigePositions = value;
            values.TryGetValue("Plungers", out value); DetectedPlungersPositions = value;
            values.TryGetValue("Tubes", out value); DetectedTubesPositions = value;
            values.TryGetValue("Foils", out value); DetectedFoilsPositions = value;
            IsVisionDetectionValid = true;
            return MachineVisionInspectionResult.OK;
        }

        public string GetMashineVisionErrorText(MachineVisionInspectionResult result)
        {
            switch (result)
            {
                case MachineVisionInspectionResult.VisionSystemErrorTraysNotDetected:
                    return Resources.FrontDeckTrayNotDetected + "\n" + Resources.BackDeckTrayNotDetected;
                case MachineVisionInspectionResult.VisionSystemErrorIncorrectDeckRefPos:
                    return Resources.VisionSystemUnexpectedObjectAtElutionPositionError;
                case MachineVisionInspectionResult.OK:
                    return string.Empty;
                default:
                    return Resources.MachineVisionDetectionErrorMessage;
            }
        }

        /// <summary>
        /// Looks for plungers still engaged (held by the plunger bar) over the cartridges of the present decks:
        /// none, some, or all of them. Without the vision system none are reported.
        /// </summary>
        public EngagedPlungers CheckForEngagedPlungers()
        {
            string message;
            if (!IsEnabled || (!IsFrontDeckPresent && !IsBackDeckPresent)
                || !RunVisionProtocol("MachineVisionPlungersInspection", out message, IsFrontDeckPresent, IsBackDeckPresent))
                return EngagedPlungers.None;
            string cartridges, plungers;
            var values = ParseVisionMessage(message);
            values.TryGetValue("Cartridges", out cartridges);
            values.TryGetValue("Plungers", out plungers);
            return CountEngaged(cartridges ?? string.Empty, plungers ?? string.Empty, IsFrontDeckPresent, IsBackDeckPresent);
        }

        /// <summary>
        /// A plunger is engaged where a cartridge is detected ('1') on a present deck and no plunger ('1') is seen
        /// in it. Front deck positions are the first 24, back deck the next 24.
        /// </summary>
        public static EngagedPlungers CountEngaged(string cartridges, string plungers, bool front, bool back)
        {
            var detected = cartridges.Select((c, i) => new { c, i }).Where(p => p.c == '1' && ((p.i < 24 && front) || (p.i >= 24 && back))).ToList();
            int engaged = detected.Count(p => p.i >= plungers.Length || plungers[p.i] != '1');
            if (engaged == 0)
                return EngagedPlungers.None;
            return engaged == detected.Count ? EngagedPlungers.All : EngagedPlungers.Partial;
        }

        bool RunVisionProtocol(string name, out string message, bool? front = null, bool? back = null)
        {
            message = null;
            Protocol protocol;
            if (!CreateSessionIfNeeded() || !TryRetrieveProtocol(name, out protocol))
                return false;
            if (front.HasValue)
            {
                protocol.MetaData.Execution.RequiredParameters["IsFrontDeckPresent"].Value = front.Value;
                protocol.MetaData.Execution.RequiredParameters["IsBackDeckPresent"].Value = back.Value;
            }
            string received = null;
            var runner = Managers.CreateProtocolRunner(protocol);
            runner.RunMessageReceived += (s, e) => received = e.Message;
            ProtocolRunStatus status = ProtocolRunStatus.Aborted;
            runner.RunEnded += (s, e) => { status = e.RunInfo.Status; DialogService.CloseBusyIndicator(); };
            runner.RunAsync();
            DialogService.DisplayDialogBox(DialogStatus.Busy, "", Resources.MachineVisionInspection, true, this);
            message = received;
            return status == ProtocolRunStatus.Completed;
        }
    }
}
