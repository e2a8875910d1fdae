/*
 * Drives a temperature controller over the instrument's peripheral channel using short ASCII
 * frames. Each frame is '*', a two-hex-digit controller ID, a two-character command code, eight
 * hex data digits and a two-hex-digit checksum. Each command or reading builds such a frame with
 * CalcChecksum and sends it with Send. It then locks the shared peripheral result queue, pulls out
 * the reply for this peripheral's port with GetPerhipheralData, rejects error or bad-checksum
 * replies in CheckForError, and unlocks the queue in a finally block. ReadTemperature refreshes
 * the cached readings and decodes the current temperature from hex hundredths, while
 * SetTemperature writes a set point and then enables the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Scripting;
using System.IO.Ports;
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Command codes placed right after the controller ID when frames are built. The two
    /// CommandAndData strings already carry their eight data digits, so callers append only the
    /// checksum.
    /// </summary>
    public static class TeTechPeltierCommands
    {

        /// <summary>
        /// Gets Write Set Point Temp Command
        /// </summary>
        public static String WriteSetPointCommand
        {
            get
            {
                return "1c";
            }
        }

        /// <summary>
        /// Gets Read Set Point Temp Command
        /// </summary>
        public static String ReadSetPointCommand
        {
            get
            {
                return "50";
            }
        }

        /// <summary>
        /// Gets Read Current Temp Command
        /// </summary>
        public static String ReadCurrentTempCommand
        {
            get
            {
                return "01";
            }
        }


        /// <summary>
        /// Gets Enable Command and Data
        /// </summary>
        public static String EnableCommandAndData
        {
            get
            {
                return "2d00000001";
            }
        }

        /// <summary>
        /// Gets Disable Command and Data
        /// </summary>
        public static String DisableCommandAndData
        {
            get
            {
                return "2d00000000";
            }
        }

    }
    /// <summary>
    /// Class for Tetech TE-10-10-RS232-MB controller
    /// </summary>
    public class TeTechPeltier : IPeripheral
    {
        internal InstrumentProxy Proxy;

        /// <summary>
        /// Constructor of TeTechPeltier class.
        /// </summary>
        public TeTechPeltier(InstrumentProxy HostProxy)
        {
            Proxy = Validations.NotNull(HostProxy, "Proxy");
        }
        public PeripheralParameters Parameters { get; set; }

        /// <summary>
        /// Random per instance, so two peltier objects differ in ID even though they share the same
        /// Name.
        /// </summary>
        private Guid m_id = Guid.NewGuid();

        public Guid ID { get { return m_id; } }

        /// <summary>
        /// Validate the Hardware Object Class
        /// </summary>
        public void Validate()
        {
            if (Proxy == null) { throw new ArgumentException("Missing active instrument proxy", "Proxy"); }
            Proxy.Validate();
        }

        public string Name
        {
            get
            {
                // The registry keys peripherals by this value, so every TeTechPeltier instance
                // reports the same Name.
                return this.GetType().Name;
            }

        }

        /// <summary>
        /// Send FW command to peripheral component.
        /// </summary>
        /// <param name="FWCommand">FW Command string.</param>
        public void Send(string FWCommand)
        {
            try
            {
                Validate();
                Proxy.Logger.DebugFormat("SendPeripheralCommand(): {0}", FWCommand);
                Proxy.Context.Events.Debug(this, String.Format("SendPeripheralCommand(): {0}", FWCommand));

                // The frame goes out exactly as given, with nothing appended, and this
                // peripheral's Parameters travel with the operation. SendAndWaitForCompletion
                // blocks until the channel reports the operation finished.
                var operation = new OperationPeripheral(this.Parameters, new PeripheralOperationParameters(FWCommand, 0));
                Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(operation);

            }
            catch (Exception x)
            {
                // Failures go to InstrumentExtensions.Handle. When it returns instead of throwing,
                // Send returns normally and the caller goes on to read a reply.
                InstrumentExtensions.Handle(x, this, Proxy);
                return;
            }
            finally
            {
                // The closing log line is written on success and failure alike, pairing with the
                // opening one.
                Proxy.Logger.DebugFormat("/SendPeripheralCommand(): {0}", FWCommand);
                Proxy.Context.Events.Debug(this, String.Format("/SendPeripheralCommand(): {0}", FWCommand));
            }
        }

        /// <summary>
        /// Sums the character codes of the frame body after '*', keeps the low byte and renders it
        /// as two lowercase hex digits; the ref parameter is only read. Example: ID 0 with
        /// ReadCurrentTempCommand and zero data gives body "000100000000". Its eleven '0' (48 each)
        /// and one '1' (49) sum to 577, and 577 &amp; 0xFF = 65. The checksum is therefore "41" and
        /// the frame "*00010000000041".
        /// </summary>
        private String CalcChecksum(ref String subCommand)
        {
            int sum = 0;
            foreach (char ch in subCommand)
            {
                sum = sum + Convert.ToInt32(ch);
            }

            int checksumbyte = (sum & 0xFF);
            return checksumbyte.ToString("x").PadLeft(2, '0');
        }

        /// <summary>
        /// Get the set point temperature response
        /// </summary>
        /// <returns>The raw controller response</returns>
        public String GetSetPoint()
        {
            ResultBufferParsedParameters peripheralQueue = null;

            try
            {

                Proxy.Logger.DebugFormat("GetSetPointTemp()");
                Proxy.Context.Events.Debug(this, String.Format("GetSetPointTemp()"));

                int data = 0;
                // Read commands carry zero data, written as "00000000" to fill the fixed
                // eight-digit data field.
                String datahx = data.ToString("x").PadLeft(8, '0');
                // ToString("x").PadLeft(2) fills exactly two digits only for IDs 0 to 255; larger
                // or negative IDs widen the field.
                String command = PeripheralComponentID.ToString("x").PadLeft(2, '0') + TeTechPeltierCommands.ReadSetPointCommand + datahx;
                String checksum = CalcChecksum(ref command);
                String commandToSend = "*" + command + checksum;

                // The reply is looked for only after Send returns. GetPerhipheralData leaves the
                // queue locked, and the finally block releases it.
                Send(commandToSend);
                String PeripheralData = GetPerhipheralData(ref peripheralQueue);
                CheckForError(PeripheralData);
                // Returned as the raw reply frame once its checksum has been checked.
                return PeripheralData;
            }
            catch (Exception x)
            {
                InstrumentExtensions.Handle(x, this, Proxy);
            }
            finally
            {
                // Unlocks the result queue that GetPerhipheralData locked. The null check covers
                // failures raised before the queue was taken.
                if (peripheralQueue != null)
                    peripheralQueue.Unlock();

                Proxy.Logger.DebugFormat("/GetSetPointTemp()");
                Proxy.Context.Events.Debug(this, String.Format("/GetSetPointTemp()"));
            }
            // Reached only when Handle returns without rethrowing; Refresh then stores "0" as
            // SetPoint1.
            return "0";
        }

        /// <summary>
        /// Same round trip as GetSetPoint, but with ReadCurrentTempCommand; characters 1 to 8 of
        /// the returned raw frame are what ReadTemperature decodes.
        /// </summary>
        public String GetCurrentTemp()
        {
            ResultBufferParsedParameters peripheralQueue = null;

            try
            {

                Proxy.Logger.DebugFormat("GetCurrentTemp()");
                Proxy.Context.Events.Debug(this, String.Format("GetCurrentTemp()"));

                int data = 0;
                String datahx = data.ToString("x").PadLeft(8, '0');
                String command = PeripheralComponentID.ToString("x").PadLeft(2, '0') + TeTechPeltierCommands.ReadCurrentTempCommand + datahx;
                String checksum = CalcChecksum(ref command);
                String commandToSend = "*" + command + checksum;

                Send(commandToSend);
                String PeripheralData = GetPerhipheralData(ref peripheralQueue);

                CheckForError(PeripheralData);
                return PeripheralData;
            }
            catch (Exception x)
            {
                InstrumentExtensions.Handle(x, this, Proxy);
            }
            finally
            {
                if (peripheralQueue != null)
                    peripheralQueue.Unlock();

                Proxy.Logger.DebugFormat("/GetCurrentTemp()");
                Proxy.Context.Events.Debug(this, String.Format("/GetCurrentTemp()"));
            }
            // Fallback after a handled failure. It is shorter than nine characters, so
            // ReadTemperature decodes a CurrentTemp of "0" as 0.
            return "0";
        }

        /// <summary>
        /// Takes and locks the peripheral result queue, which stays locked on return, so the caller
        /// must call Unlock. Items are dequeued until one whose PortNumber equals this peripheral's
        /// SerialPortNumber parameter, and that item's Value is returned. Items for other ports are
        /// kept as their raw ToParse text. The loop also stops at the first item that is not a
        /// ResultBufferPeripheralParser, including null from an empty queue; the result is then "".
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

            // Replies for other ports go back into the queue so that other peripherals reading it
            // can still find them.
            peripheralQueue.Add(PeripheralDataToRequeue);

            return PeripheralData;
        }

        /// <summary>
        /// Throws InvalidOperationException for the channel's timeout and error markers, for the
        /// exact reply string listed as a bad sent checksum, and for an empty or null reply. Any
        /// other reply must hold at least 11 characters: characters 1 to 8 are data and 9 to 10
        /// their checksum.
        /// </summary>
        private void CheckForError(String peripheralData)
        {
            switch (peripheralData)
            {
                case "serial_timeout":
                    Proxy.Logger.Info("peltier unavailable");
                    throw new InvalidOperationException("peltier unavailable");

                case "serial_error":
                    Proxy.Logger.Error("Badly formed response");
                    throw new InvalidOperationException("Badly formed response");

                case "*XXXXXXXXc0":
                    Proxy.Logger.Error("Bad checksum in sent command");
                    throw new InvalidOperationException("Bad checksum in sent command");

                case "":
                case null:
                    Proxy.Logger.Error("peltier data not found");
                    throw new InvalidOperationException("peltier data not found");
            }
             
            // get the answer and check checksum
            
            String answer = peripheralData.Substring(1, 8);
            // The checksum is recomputed over the eight data characters and compared with the two
            // received after them. A reply shorter than 11 characters makes Substring throw
            // ArgumentOutOfRangeException instead.
            String theirChecksum = CalcChecksum(ref answer);            
            String ourChecksum = peripheralData.Substring(9, 2);
                                      

            // The comparison is ordinal and case-sensitive, and CalcChecksum emits lowercase hex,
            // so a checksum received in uppercase digits fails here.
            if (theirChecksum != ourChecksum)
            {
                Proxy.Logger.Error("peltier data bad checksum");
                throw new InvalidOperationException("peltier data bad checksum");
            }

        }
        /// <summary>
        /// Sends the FirmwareCommand entry of toSend unchanged, then reads and checks this port's
        /// reply. There is no busy polling, so the method returns once a single reply has been
        /// checked.
        /// </summary>
        public void SendAndWaitToFinish(Generics.ParameterList toSend)
        {
            // Send sits outside the try and passes its own failures to Handle; if Handle rethrows
            // there, the queue has not been locked yet.
            Send(toSend["FirmwareCommand"].AsString);

            ResultBufferParsedParameters peripheralQueue = null;
            try
            {
                //check for error
                String PeripheralData = GetPerhipheralData(ref peripheralQueue);
                CheckForError(PeripheralData);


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


        }

    public PeripheralStatus Status
    {
        get
        {
            throw new NotImplementedException();
        }
    }


    public PeripheralStatus GetPeripheralComponentStatus()
    {
      throw new NotImplementedException();
    }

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

        #region IPeripheralID

        /// <summary>
        /// Fills the two-hex-digit address field at the start of every frame. Nothing in this class
        /// sets it, so it stays 0 unless a caller assigns it.
        /// </summary>
        public int PeripheralComponentID { get; set; }

        #endregion

        #region UIBindingISupportsRefresh

        /// <summary>
        /// Two round trips in sequence, set point first. Each stores the raw reply, or "0" after a
        /// handled failure, under a fixed parameter name.
        /// </summary>
        public void Refresh()
        {
            Parameters.AddOrReplace(new Parameter() { Name = "SetPoint1", Value = GetSetPoint() });
            Parameters.AddOrReplace(new Parameter() { Name = "CurrentTemp", Value = GetCurrentTemp() });

        }
        #endregion

        #region IPeripheral Members


        /// <summary>
        /// Raise a flag to abort next request.
        /// </summary>
        public void Abort()
        {
            throw new NotImplementedException("Unsupported by device");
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
            // Raises OnPaused only when there are subscribers; derived classes can override the
            // relay.
            if (OnPaused != null) OnPaused(Context);
        }

        public event FlowControlHandler OnPaused;

        #endregion

        /// <summary>
        /// Read the current temperature from the instrument
        /// </summary>
        /// <returns>The current temperature</returns>
        public double ReadTemperature()
        {
            // Refresh also reads the set point, so every temperature read costs two exchanges with
            // the controller.
            Refresh();

            var response = Parameters["CurrentTemp"].AsString;

            // Only a reply longer than eight characters is decoded: characters 1 to 8 are a 32-bit
            // hex value in hundredths. Example: "*000009c4" plus checksum gives 0x9c4 = 2500, so
            // 25.00. "fffffc18" parses as -1000 through base-16 two's complement, so -10.00.
            // Shorter replies, including the "0" fallback, give 0.
            if (response.Length > 8)
            {
                return Convert.ToInt32(response.Substring(1, 8), 16) / 100.0;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Disable the hardware power output
        /// </summary>
        public void DisableOutput()
        {
            // Uses the fixed command-plus-data payload, so only the ID prefix and the checksum are
            // added.
            string command = PeripheralComponentID.ToString("x").PadLeft(2, '0') + TeTechPeltierCommands.DisableCommandAndData;
            String checksum = CalcChecksum(ref command);
            String commandToSend = "*" + command + checksum;

            Valvabex.Communication.Structures.PeripheralOperationParameters parameters = new Valvabex.Communication.Structures.PeripheralOperationParameters(commandToSend, 0);
            SendAndWaitToFinish(parameters);

        }

        /// <summary>
        /// Command the instrument to a new target temperature
        /// </summary>
        /// <param name="targetTemp">The target temperature</param>
        public void SetTemperature(double targetTemp)
        {
            // The target is scaled to hundredths and written as eight hex digits; Convert.ToInt32
            // rounds to the nearest integer, with halves going to even. Example: 25.5 gives 2550 =
            // 0x9f6, so "000009f6". -10 gives -1000, which ToString("x") renders as "fffffc18",
            // still eight digits.
            string setpoint = Convert.ToInt32(targetTemp * 100).ToString("x").PadLeft(8, '0');
            string setTempcommand = PeripheralComponentID.ToString("x").PadLeft(2, '0') + TeTechPeltierCommands.WriteSetPointCommand + setpoint;
            string setTempchecksum = CalcChecksum(ref setTempcommand);
            string setTempcommandToSend = "*" + setTempcommand + setTempchecksum;

            Valvabex.Communication.Structures.PeripheralOperationParameters parameters = new Valvabex.Communication.Structures.PeripheralOperationParameters(setTempcommandToSend, 0);
            // This SendAndWaitToFinish finishes its reply check before the enable frame is built,
            // so the set point is written before the output is enabled.
            SendAndWaitToFinish(parameters);


            string commandenable = PeripheralComponentID.ToString("x").PadLeft(2, '0') + TeTechPeltierCommands.EnableCommandAndData;
            String checksumenable = CalcChecksum(ref commandenable);
            String commandToSendEnable = "*" + commandenable + checksumenable;

            var paramerEnable = new Valvabex.Communication.Structures.PeripheralOperationParameters(commandToSendEnable, 0);
            // The enable frame is sent even when the set-point exchange failed and Handle
            // swallowed the error.
            SendAndWaitToFinish(paramerEnable);

        }

        #region Properties

        /// <summary>
        /// Specifies whether invalid inputs, validation failures and runtime errors should be handled (swallowed) by component or delegated to its parent
        /// </summary>
        public ComponentErrorHandling ErrorHandling { get; set; }

        #endregion
    }
}
