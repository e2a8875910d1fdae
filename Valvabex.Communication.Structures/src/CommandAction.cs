/*
 * Runs a simulated controller. ProcessCommand matches a whole command sequence. A background
 * thread then parses each command through CommandFactory, and Dispatch hands it to one of the
 * per-subsystem action objects, which append their replies to the shared result buffer.
 * ProcessQuery answers status and result polls from the caller's thread and drains that buffer.
 * Each started sequence gets a run number, and only the newest run may keep executing or clear the
 * busy flag, so a second ProcessCommand supersedes a sequence still running. The action objects
 * live as long as this instance, so their state carries over from one sequence to the next.
 */
using System;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Valvabex.Generics;
using Valvabex.Generics.Extensions;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// The simulated controller behind PortSim. A command sequence is accepted at once and run on
    /// its own thread; its replies collect in the result buffer, which a RES query drains. IsBusy
    /// holds while the sequence runs; Abort stops it between commands.
    /// </summary>
    public class CommandAction
    {
        #region Properties

        /// <summary>
        /// Checked before each command of a sequence, so setting it stops the run at the next
        /// command boundary rather than inside a command. ProcessCommand resets it to false for
        /// every new sequence.
        /// </summary>
        public bool Abort { get; set; }

        /// <summary>
        /// Also true while results wait in the buffer, so completion is reported only with the last
        /// of them.
        /// </summary>
        public bool IsBusy
        {
            // Read under the same lock that RES and Execute's finally block take on m_Results, so
            // the busy flag and the buffer length are seen together. Example: the last command has
            // run and m_Busy is false, but two replies wait; IsBusy stays true until RES empties
            // the buffer.
            get { lock (m_Results) return m_Busy || m_Results.Length > 0; }
            set { m_Busy = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns 1 (in progress) once the sequence is started, -1 when the text is not a command
        /// sequence.
        /// </summary>
        public int ProcessCommand(string Command)
        {
            Match sequence;
            // Group 1 of this match holds one capture per command, which Execute walks in order.
            // Text that does not match as a sequence is refused before any thread starts.
            if (!new Commands().TryMatch(Command, out sequence))
            {
                m_Log.WarnFormat("Simulator rejects '{0}'", Command);
                return -1;
            }

            // Example: run 1 is still executing when a new sequence arrives, so m_Run becomes 2.
            // The run-1 thread sees 1 != 2 at its next command and stops, and its finally block
            // leaves m_Busy alone because run 2 now owns it.
            int run = Interlocked.Increment(ref m_Run);
            Abort = false;
            // Set before the thread starts, so an OPMODE query issued right after this call
            // already reports busy.
            IsBusy = true;

            Thread worker = new Thread(() => Execute(sequence, run));
            worker.Name = "Simulator " + run;
            // A background thread does not keep the process alive once all foreground threads have
            // ended.
            worker.IsBackground = true;
            worker.Start();

            return 1;
        }

        /// <summary>
        /// OPMODE answers its status and go; RES hands over (and clears) the result buffer.
        /// </summary>
        public string ProcessQuery(string Operation)
        {
            switch (Operation)
            {
                case "OPMODE":
                    // Busy here covers both a running sequence and unread results, as IsBusy
                    // defines it.
                    return IsBusy ? "1 go=1" : "0 go=0";
                case "RES":
                    lock (m_Results)
                    {
                        // Reading and clearing happen under one lock on m_Results, the same lock
                        // that Execute's finally block and IsBusy use. The caller gets the replies
                        // gathered since the previous RES, concatenated, or an empty string.
                        string results = m_Results.ToString();
                        m_Results.Clear();
                        return results;
                    }
                default:
                    // Unknown queries get an empty string, not an error.
                    return string.Empty;
            }
        }

        private void Execute(Match Sequence, int Run)
        {
            try
            {
                // Commands run one after another on this worker thread, in the order they appear
                // in the sequence.
                foreach (Capture capture in Sequence.Groups[1].Captures)
                {
                    // Checked before each command, not during one, so a long command finishes
                    // first unless its handler polls Abort itself, as the orbital shake does
                    // through the reference passed to it.
                    if (Abort || Run != m_Run)
                        break;

                    ICommand command;
                    try
                    {
                        // The first two characters select the command type. A capture shorter than
                        // two characters makes Substring throw ArgumentOutOfRangeException, which
                        // derives from ArgumentException, so the catch below skips it as well.
                        command = CommandFactory.Parse(capture.Value.Substring(0, 2), capture.Value);
                    }
                    catch (ArgumentException ex)
                    {
                        // Commands the simulator has no model of are accepted and do nothing.
                        m_Log.DebugFormat("Simulator ignores '{0}': {1}", capture.Value, ex.Message);
                        continue;
                    }

                    Dispatch(command);
                }
            }
            catch (Exception ex)
            {
                // Any other exception ends the whole sequence: the remaining commands are not run,
                // and the finally block still clears the busy flag.
                m_Log.Error("Simulated command failed", ex);
            }
            finally
            {
                lock (m_Results)
                {
                    // Only the newest run clears m_Busy, so a superseded thread that finishes late
                    // cannot mark a newer sequence idle.
                    if (Run == m_Run)
                        m_Busy = false;
                }
            }
        }

        private void Dispatch(ICommand Command)
        {
            // m_Results is readonly, and C# does not allow a readonly field to be passed by ref
            // outside a constructor. The handlers' ref parameters therefore get this local, which
            // refers to the same builder.
            StringBuilder results = m_Results;

            // Each branch tests one command type, and a type with no branch falls through with no
            // reply. Only handlers given the results buffer can add a reply; the others only
            // change simulator state.
            if (Command is GetAxisInfoCommand) m_Motion.ProcessGetAxisInfoCommand((GetAxisInfoCommand)Command, ref results);
            else if (Command is MotionSegmentCommand) m_Motion.ProcessMotionSegmentCommand((MotionSegmentCommand)Command);
            else if (Command is MotionLaunchCommand) m_Motion.ProcessMotionLaunchCommand((MotionLaunchCommand)Command, ref results);
            else if (Command is AcqBaseCommand) m_Acquisition.ProcessCommand((AcqBaseCommand)Command, ref results);
            else if (Command is GetChannelTypeCommand)
            {
                int channel = ((GetChannelTypeCommand)Command).Channel;
                // The reply format is aA<channel>/<type>; with the type written as its integer
                // value, so channel 3 of type 2 gives aA3/2;.
                results.AppendSafe(string.Format("aA{0}/{1};", channel, (int)Valvabex.Generics.Business.DataAcquisition.DataChannelMapping.GetChannelType(channel)));
            }
            else if (Command is GPIOSetDataCommand) m_GPIO.ProcessGPIOSetDataCommand((GPIOSetDataCommand)Command);
            else if (Command is GPIOQueryCommand) m_GPIO.ProcessGPIOQueryCommand((GPIOQueryCommand)Command, ref results);
            else if (Command is NVSSetDataCommand) m_NVS.ProcessNVSSetDataCommand((NVSSetDataCommand)Command, ref results);
            else if (Command is CommandFWGetParameters)
            {
                int component = ((CommandFWGetParameters)Command).FirmwareComponent;
                results.AppendSafe(component == 0
                    ? string.Format("sA0/Simulator/{0}/SimulatorFPGA/{0};", m_Version)
                    : string.Format("sA{0}/SimulatorComponent{0}/{1};", component, m_Version));
            }
            else if (Command is PeripheralSendCommand) m_Peripheral.ProcessPeripheralCommand((PeripheralSendCommand)Command, ref results);
            else if (Command is OrbitalShakeParamSettingCommand) m_OrbitalShake.ProcessOrbitalShakeParamSettingCommand((OrbitalShakeParamSettingCommand)Command);
            else if (Command is OrbitalShakeStagingCommand) m_OrbitalShake.ProcessOrbitalShakeStagingCommand((OrbitalShakeStagingCommand)Command);
            else if (Command is OrbitalShakeLaunchCommand) m_OrbitalShake.ProcessOrbitalShakeLaunchCommand(this, (OrbitalShakeLaunchCommand)Command);
            else if (Command is SIDCommand) CommandSIDAction.ProcessSIDCommand((SIDCommand)Command, ref results);
            else if (Command is DelayCommand) m_Delay.ProcessDelayCommand((DelayCommand)Command);
            else if (Command is ControlNotificationCommand) m_ControlNotification.ProcessCommand((ControlNotificationCommand)Command, ref results);
            else if (Command is MachineVisionCommand) m_MachineVision.ProcessMachineVisionCommand((MachineVisionCommand)Command, ref results);
            else if (Command is RfidCommand)
            {
                RfidCommand rfid = (RfidCommand)Command;
                // A null value is answered as empty, so index 1 with no value gives sR1/;.
                results.AppendSafe(string.Format("sR{0}/{1};", rfid.RFIDIndex, rfid.Value ?? string.Empty));
            }
            else if (Command is BarcodeCommand)
            {
                BarcodeCommand barcode = (BarcodeCommand)Command;
                // Only reads answer; other barcode operations are accepted silently. For an
                // integer label the D4 format pads it to four digits, so reader 1 with label 7
                // answers sS1A7/SIM10007;.
                if (barcode.Operation == BarcodeOperationType.Read)
                    results.AppendSafe(string.Format("sS{0}A{1}/SIM{0}{1:D4};", barcode.ReaderIndex, barcode.Label));
            }
        }

        #endregion

        #region Data Members

        private static log4net.ILog m_Log = Log.Initialize();
        /// <summary>
        /// Read once per process from this assembly's version and reused in every
        /// firmware-parameter reply.
        /// </summary>
        private static readonly string m_Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Number of the newest started run. ProcessCommand increments it atomically, and each
        /// worker thread compares its own run number against it.
        /// </summary>
        private int m_Run;
        /// <summary>
        /// Written by ProcessCommand and the worker thread and read by pollers, hence volatile. It
        /// does not count pending results, which IsBusy adds.
        /// </summary>
        private volatile bool m_Busy;
        /// <summary>
        /// Shared reply buffer, filled through Dispatch and drained by RES. It is also the lock
        /// object for the busy state.
        /// </summary>
        private readonly StringBuilder m_Results = new StringBuilder();
        private readonly CommandMotionAction m_Motion = new CommandMotionAction();
        private readonly CommandAcquisitionAction m_Acquisition = new CommandAcquisitionAction();
        private readonly CommandGPIOAction m_GPIO = new CommandGPIOAction();
        private readonly CommandNVSAction m_NVS = new CommandNVSAction();
        private readonly CommandPeripheralAction m_Peripheral = new CommandPeripheralAction();
        private readonly CommandOrbitalShakeAction m_OrbitalShake = new CommandOrbitalShakeAction();
        private readonly DelayCommandAction m_Delay = new DelayCommandAction();
        private readonly CommandControlNotificationAction m_ControlNotification = new CommandControlNotificationAction(DateTime.Now);
        private readonly CommandMachineVisionAction m_MachineVision = new CommandMachineVisionAction();

        #endregion
    }
}
