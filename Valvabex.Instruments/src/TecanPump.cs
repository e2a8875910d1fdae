/*
 * Drives a pump whose Status checks injectors 1 and 2, sending short text commands from the XE1000
 * command profile over the instrument's peripheral channel. Send ends every command with the
 * profile's execute command. Readings and status share one round trip: Send, lock the shared
 * peripheral result queue, take this port's reply with GetPerhipheralData, interpret it, and
 * unlock in a finally block. CalculateStatus turns a one-character status reply into Ready, Busy
 * or Error from its bits, and CheckPumpErrorCode maps error bits to messages from the table built
 * in the constructor. SendAndWaitToFinish sends a command, then polls status every 100 ms while
 * the pump is Busy, sending the ID followed by "T" once Abort has raised a flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Scripting;
using System.Threading;
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments
{
    /// <summary>
    /// TecanPump - an instrument-dependent peripheral component that handles syringe pump operations.
    /// </summary>
    public class TecanPump : IPeripheral
    {
        internal InstrumentProxy Proxy;

        /// <summary>
        /// Constructor of TecanPump class.
        /// </summary>
        internal TecanPump(InstrumentProxy HostProxy)
        {
            Proxy = Validations.NotNull(HostProxy, "Proxy");

            // The ErrorMessage field initializer runs before this body, so the dictionary already
            // exists here. Keys are the codes CheckPumpErrorCode builds from status bits 0 to 3. A
            // code without an entry, such as 5, is reported as an unknown pump error.
            ErrorMessage.Add(0, "No Error");
            ErrorMessage.Add(1, "Initialization");
            ErrorMessage.Add(2, "Invalid Command");
            ErrorMessage.Add(3, "Invalid Operand");
            ErrorMessage.Add(4, "Invalid Command Sequence");
            ErrorMessage.Add(7, "Device Not Initialized");
            ErrorMessage.Add(9, "Plunger Overload" );
            ErrorMessage.Add(10, "Valve Overload" );
            ErrorMessage.Add(11, "Plunger Move Not Allowed" );
            ErrorMessage.Add(15, "Command Overflow");
        }
        private Guid m_id = Guid.NewGuid();

        public Guid ID { get { return m_id; } }


        public string Name
        {
            get
            {
                // Registry key: every TecanPump reports the same Name, so one registry holds at
                // most one of them.
                return this.GetType().Name;
            }

        }
        /// <summary>
        /// Optional hook run on each busy poll in SendAndWaitToFinish when no abort is pending,
        /// between the 100 ms sleeps.
        /// </summary>
        public Action YieldCallback
        {
            get;
            set;
        }

        /// <summary>
        /// Validate the Hardware Object Class
        /// </summary>
        public void Validate()
        {
            if (Proxy == null) { throw new ArgumentException("Missing active instrument proxy", "Proxy"); }
            Proxy.Validate();
        }


        /// <summary>
        /// Send FW command to peripheral component.
        /// </summary>
        /// <param name="FWCommand">FW Command string.</param>
        public  void Send(string FWCommand)
        {
            try
            {
                Validate();
                Proxy.Logger.DebugFormat("SendPeripheralCommand(): {0}", FWCommand);
                Proxy.Context.Events.Debug(this, String.Format("SendPeripheralCommand(): {0}", FWCommand));

                // Every command gets the profile's execute command appended, so callers pass
                // commands without it. Example: injector 1 status becomes "1" + "Q" + "R" = "1QR".
                var operation = new OperationPeripheral(this.Parameters, new PeripheralOperationParameters(FWCommand + TecanPumps.Model_XE1000.ExecuteCommand, 0));
                Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(operation);
            }
            catch (Exception x)
            {
                // Handled failures end Send quietly; callers then read whatever reply the queue
                // holds for this port.
                InstrumentExtensions.Handle(x, this, Proxy);
                return;
            }
            finally
            {
                Proxy.Logger.DebugFormat("/SendPeripheralCommand(): {0}", FWCommand);
                Proxy.Context.Events.Debug(this, String.Format("/SendPeripheralCommand(): {0}", FWCommand));
            }
        }

        #region IPeripheral


        private Dictionary<Int32, String> ErrorMessage = new Dictionary<Int32, String>();

        public event FlowControlHandler OnPaused;

        public PeripheralParameters Parameters { get; set; }

        /// <summary>
        /// Queries injector 1 and then injector 2 (two round trips) and combines them by priority:
        /// Unavailable over Error over Busy over Ready. Example: Ready and Busy give Busy; Busy and
        /// Error give Error.
        /// </summary>
        public PeripheralStatus Status
        {
            get
            {
                PeripheralStatus InjectorStatus1 = CheckInjectorStatus(1);
                PeripheralStatus InjectorStatus2 = CheckInjectorStatus(2);

                if (InjectorStatus1 == PeripheralStatus.Unavailable || InjectorStatus2 == PeripheralStatus.Unavailable)
                {
                    return PeripheralStatus.Unavailable;
                }

                if (InjectorStatus1 == PeripheralStatus.Error || InjectorStatus2 == PeripheralStatus.Error)
                {
                    return PeripheralStatus.Error;
                }

                if (InjectorStatus1 == PeripheralStatus.Busy || InjectorStatus2 == PeripheralStatus.Busy)
                {
                    return PeripheralStatus.Busy;
                }

                return PeripheralStatus.Ready;
            }
        }

        /// <summary>
        /// Same port-matching search as in TeTechPeltier. The queue is returned locked for the
        /// caller to unlock, other ports' raw replies are added back, and "" means no reply for
        /// this port was found.
        /// </summary>
        private String GetPerhipheralData(ref ResultBufferParsedParameters peripheralQueue)
        {
            peripheralQueue = Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.Peripheral);
            ResultBufferPeripheralParser peripheralParser;
            List<string> PeripheralDataToRequeue = new List<string>();
            var PeripheralData = "";

            while ((peripheralParser = peripheralQueue.Dequeue() as ResultBufferPeripheralParser) != null)
            {
                if (peripheralParser.PortNumber == this.Parameters["SerialPortNumber"].AsInt)
                {
                    PeripheralData = peripheralParser.Value;
                    break;
                }

                PeripheralDataToRequeue.Add(peripheralParser.ToParse);
            }

            peripheralQueue.Add(PeripheralDataToRequeue);

            return PeripheralData;

        }
        /// <summary>
        /// Get the plunger location.
        /// </summary>
        /// <param name="injectorID">The injector id</param>
        /// <returns>The plunger location</returns>
        public int GetCurrentLocation(int injectorID)
        {
            ResultBufferParsedParameters peripheralQueue = null;

            try
            {

                Proxy.Logger.DebugFormat("GetPumpPlungerLocation(): injectorID {0})", injectorID);
                Proxy.Context.Events.Debug(this, String.Format("GetPumpPlungerLocation(): injectorID {0})", injectorID));

                // Asks the given injector for its location; the code below reads it as decimal
                // digits after a leading backquote.
                Send(injectorID + TecanPumps.Model_XE1000.GetCurrentLocationCommand);
                String PeripheralData = GetPerhipheralData(ref peripheralQueue);


                // An empty reply is only logged; StartsWith then fails on "", so the method
                // returns 0.
                if (String.IsNullOrEmpty(PeripheralData))
                {
                    Proxy.Logger.Error("Peripheral data not found");
                }

                if (PeripheralData.StartsWith("`"))
                {
                    // Convert.ToInt16 parses decimal digits, so "`1500" gives 1500. Non-numeric
                    // text or a value above 32767 throws, and when Handle swallows that, 0 is
                    // returned.
                    return Convert.ToInt16(PeripheralData.Substring(1));
                }

            }
            catch (Exception x)
            {
                InstrumentExtensions.Handle(x, this, Proxy);
            }
            finally
            {
                if (peripheralQueue != null)
                    peripheralQueue.Unlock();

                Proxy.Logger.DebugFormat("/GetPumpPlungerLocation(): injectorID {0})", injectorID);
                Proxy.Context.Events.Debug(this, String.Format("/GetPumpPlungerLocation(): injectorID {0})", injectorID));
            }

            // Also the result for any reply not starting with a backquote, so a failed read and a
            // location of 0 both give 0.
            return 0;
        }

        /// <summary>
        /// Check injector status
        /// </summary>
        /// <param name="injectorID">The injector ID</param>
        private PeripheralStatus CheckInjectorStatus(int injectorID)
        {
            ResultBufferParsedParameters peripheralQueue = null;

            try
            {

                Proxy.Logger.DebugFormat("GetPeripheralStatus(): injectorID {0})", injectorID);
                Proxy.Context.Events.Debug(this, String.Format("GetPeripheralStatus(): injectorID {0})", injectorID));

                
                Send(injectorID + TecanPumps.Model_XE1000.StatusCommand);
                String PeripheralData = GetPerhipheralData(ref peripheralQueue);



                Validations.NotNullNorEmpty(PeripheralData, "Injector data not found");
                // A timeout marker yields Unavailable without throwing, whereas
                // SendAndWaitToFinish throws on the same marker.
                if (PeripheralData.Contains("serial_timeout"))
                {
                    Proxy.Logger.Info("Injector unavailable");
                    return PeripheralStatus.Unavailable;
                }

                if (PeripheralData.Contains("serial_error"))
                {
                    Proxy.Logger.Error("Badly formed response");
                    throw new InvalidOperationException("Badly formed response");
                }
                // Any other reply is decoded from its status bits.
                return CalculateStatus(PeripheralData);

            }
            catch (Exception x)
            {
                InstrumentExtensions.Handle(x, this, Proxy);
            }
            finally
            {
                if (peripheralQueue != null)
                    peripheralQueue.Unlock();

                Proxy.Logger.DebugFormat("/GetPeripheralStatus(): injectorID {0})", injectorID);
                Proxy.Context.Events.Debug(this, String.Format("/GetPeripheralStatus(): injectorID {0})", injectorID));
            }
            // Reached when Handle swallows an exception from this exchange, so a failed query
            // reads as Error.
            return PeripheralStatus.Error;
        }

        /// <summary>
        /// Expands the reply's ASCII bytes into bits, least significant bit of the first byte at
        /// index 0, so only a one-character reply gives exactly 8 bits. Any other length, or any of
        /// bits 0 to 3 set, is an error; otherwise bit 5 set means Ready and clear means Busy.
        /// Example: "`" is 0x60 with bits 5 and 6 set, so Ready. "@" is 0x40 with bit 5 clear, so
        /// Busy. "a" is 0x61 with bit 0 set, so error code 1.
        /// </summary>
        private PeripheralStatus CalculateStatus(string peripheralData)
        {
            var encoded = System.Text.Encoding.ASCII.GetBytes(peripheralData);
            BitArray status = new BitArray(encoded);

            if (status.Length != 8 ||
                status[0] ||
                status[1] ||
                status[2] ||
                status[3])
            {
                CheckPumpErrorCode(status, peripheralData);
                return PeripheralStatus.Error;
            }
            else
            {
                // The length test always holds here, since the error branch took every other
                // length.
                if (status.Length == 8 && status[5] == false)
                {
                    Proxy.Logger.InfoFormat("Pump Busy ({0})", peripheralData);
                    return PeripheralStatus.Busy;
                }
                else
                {
                    Proxy.Logger.InfoFormat("Pump Ready ({0})", peripheralData);
                    return PeripheralStatus.Ready;
                }
            }
        }

        /// <summary>
        /// Check pump error code
        /// </summary>
        /// <param name="statusBits">The status bits</param>
        /// <param name="text">The pump data</param>
        private void CheckPumpErrorCode(BitArray statusBits, string text)
        {
            // Always throws inside its own try and hands that exception to Handle. Callers
            // therefore see either a rethrow from Handle or a normal return, after which
            // CalculateStatus returns Error.
            try
            {
                int errorCode = 0;

                // Builds the code from bits 0 to 3 as a binary number: bits 0 and 1 set give 1 + 2
                // = 3, "Invalid Operand". For replies longer than one character these are the low
                // bits of the first character.
                for (int i = 0; i <= 3; i++)
                {
                    if (statusBits[i] == true)
                    {
                        errorCode = errorCode + Convert.ToInt16(Math.Pow(2, i));
                    }
                }
                // Code 0 is also reported as unknown; that happens when the reply length alone
                // sent CalculateStatus down the error branch.
                if ((errorCode != 0) && (ErrorMessage.ContainsKey(errorCode)))
                {
                    Proxy.Logger.ErrorFormat("Pump Error Code {0} ({1})", text, errorCode);
                    throw new InvalidOperationException("Pump Error: " + ErrorMessage[errorCode]);
                }
                else
                {
                    throw new InvalidOperationException("Unknown Pump Error");
                }
            }
            catch (Exception x)
            {
                InstrumentExtensions.Handle(x, this, Proxy);
            }
        }
        #endregion

        #region UIBindingISupportsRefresh

        public void Refresh()
        {
            // The parameter name includes the ID, so ID 2 stores "PlungerLocation2". Its value is
            // the injector's location, or 0 after a failed read.
            Parameters.AddOrReplace(new Parameter() { Name = "PlungerLocation" + PeripheralComponentID, Value = GetCurrentLocation(PeripheralComponentID) });

        }
        #endregion

        #region IPeripheralID

        /// <summary>
        /// Injector number used for status polling, plunger location and the abort command. Nothing
        /// in this class sets it, so it stays 0 unless assigned.
        /// </summary>
        public int PeripheralComponentID { get; set; }

        #endregion


        /// <summary>
        /// Sends the FirmwareCommand entry, judges the first reply, then polls until the pump is no
        /// longer Busy. Here a timeout marker throws instead of yielding Unavailable.
        /// </summary>
        public void SendAndWaitToFinish(Generics.ParameterList toSend)
        {
            Send(toSend["FirmwareCommand"].AsString);

            // Starts as Busy, so if Handle swallows a failure before a status is computed, the
            // loop below still polls the device.
            var status = PeripheralStatus.Busy;

            //content check
            ResultBufferParsedParameters peripheralQueue = null;
            try
            {
                String PeripheralData = GetPerhipheralData(ref peripheralQueue);
                Validations.NotNullNorEmpty(PeripheralData, "Injector data not found");
                if (PeripheralData.Contains("serial_timeout"))
                {
                    Proxy.Logger.Info("Injector unavailable");
                    throw new InvalidOperationException("Injector unavailable");
                }

                if (PeripheralData.Contains("serial_error"))
                {
                    Proxy.Logger.Error("Badly formed response");
                    throw new InvalidOperationException("Badly formed response");
                }
                status =  CalculateStatus(PeripheralData);


            }
            catch (Exception x)
            {
                InstrumentExtensions.Handle(x, this, Proxy);
            }
            finally
            {
                if (peripheralQueue != null)
                    peripheralQueue.Unlock();

       
            }

            // The loop polls every 100 ms while the device is Busy, and ends on Ready, Error or
            // Unavailable.
            while (status == PeripheralStatus.Busy)
            {
                // Each poll is a full CheckInjectorStatus round trip for the injector numbered by
                // PeripheralComponentID.
                status = GetPeripheralComponentStatus();
                if (m_isAbortRequested)
                {
                    // The flag is cleared before the nested call so that the nested poll loop does
                    // not send the abort again. The nested SendAndWaitToFinish waits until the
                    // abort command reports not Busy.
                    m_isAbortRequested = false;
                    Proxy.Logger.InfoFormat("Aborting pump '{0}'...", Name);
                    // Abort command is the ID followed by "T", with "R" appended by Send; for ID 1
                    // that is "1TR".
                    Valvabex.Communication.Structures.PeripheralOperationParameters parameters = new Valvabex.Communication.Structures.PeripheralOperationParameters(PeripheralComponentID + "T",0);
                    SendAndWaitToFinish(parameters);
                    Proxy.Logger.InfoFormat("Aborting completed!");
                }
                else
                {
                    if (YieldCallback != null)
                    {
                        YieldCallback();
                    }
                }

                    // The sleep follows every poll, including one that found the pump no longer
                    // Busy, so each iteration lasts at least 100 ms.
                    Thread.Sleep(100);
                
            }


        }
        /// <summary>
        /// Status of the single injector numbered by PeripheralComponentID, whereas the Status
        /// property combines injectors 1 and 2.
        /// </summary>
        public PeripheralStatus GetPeripheralComponentStatus()
        {
            return CheckInjectorStatus(PeripheralComponentID);
        }

        #region IPeripheral Members


        /// <summary>
        /// Set by Abort and consumed only inside the busy loop of SendAndWaitToFinish. A request
        /// made while no command is waiting stays set until a later command is seen Busy.
        /// </summary>
        private bool m_isAbortRequested = false;

        /// <summary>
        /// Raise a flag to abort next request.
        /// </summary>
        public void Abort()
        {
            // Only raises the flag; the stop command is sent later by the polling loop, not by
            // this call.
            Proxy.Logger.DebugFormat("Abort requested '{0}'...", Name);
            m_isAbortRequested = true;
        }
        /// <summary>
        /// Hold execution thread for specified amount of time.
        /// </summary>
        public void Pause(int MSec)
        {
            throw new NotImplementedException("Unsupported by device");
        }

        public void Pause()
        {
            throw new NotImplementedException("Unsupported by device");
        }

        /// <summary>
        /// Continue execution thread after manual pause.
        /// </summary>
        public void Continue()
        {
            throw new NotImplementedException("Unsupported by device");
        }

        /// <summary>
        /// Intercept a Paused event issued internally to push it up to bindings and scripts.
        /// </summary>
        /// <param name="Context">Context parameter object for publish recipients</param>
        protected virtual void PauseEventRelay(object Context = null)
        {
            if (OnPaused != null) OnPaused(Context);
        }

        #endregion
        #region IComponent Members

        /// <summary>
        /// Go to sleep mode (on hold)
        /// </summary>
        public void Sleep(params object[] Parameters)
        {

        }

        /// <summary>
        /// Shutdown the functional instance
        /// </summary>
        public void Shutdown()
        {
        }

        #endregion



        #region IInitializable Members

        public void Initialize()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Specifies whether invalid inputs, validation failures and runtime errors should be handled (swallowed) by component or delegated to its parent
        /// </summary>
        public ComponentErrorHandling ErrorHandling { get; set; }

        #endregion
    }
}
