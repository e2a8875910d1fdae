/*
 * Drives a temperature controller through the proxy's communication channel, building ASCII
 * commands from "*0", the PeripheralComponentID and a letter code from OmegaHeaterCommands. Each
 * exchange sends the command, then takes this device's reply from the shared peripheral result
 * queue by serial port number, checks it with CheckForError, and unlocks the queue. Reads go
 * through SendAndCheckForError, which turns any failure into the string "0". Refresh and
 * RefreshAll store these raw replies in Parameters, and the Read*Temperature methods parse them
 * into doubles. Writes (enable, set point, disable) go through SendAndWaitToFinish, which passes
 * failures to the Handle extension instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Exceptions;
using Valvabex.Generics.Extensions;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Temperature controller on a serial port. Commands have the form "*0" + PeripheralComponentID
    /// + command letters + register/data, and replies are checked for "?" error codes.
    /// </summary>
    public class OmegaHeater : IPeripheral
    {
        #region Declarations
        /// <summary>
        /// Set once in the constructor and used for logging, events and the communication channel.
        /// </summary>
        private InstrumentProxy m_Proxy;

        /// <summary>
        /// A new identifier for each instance, exposed unchanged through ID.
        /// </summary>
        private Guid m_id = Guid.NewGuid();

        /// <summary>
        /// Goes into every command right after "*0", so with the default 0 a set point read is
        /// "*00R01".
        /// </summary>
        private int m_PeripheralComponentID = 0;

        #endregion

        #region Construction
        public OmegaHeater(InstrumentProxy HostProxy)
            : base()
        {
            m_Proxy = HostProxy.NotNull("Proxy");
        }
        #endregion

        #region Interface Implementation
        public PeripheralParameters Parameters
        {
            get;
            set;
        }

        public Guid ID
        {
            get { return m_id; }
        }

        /// <summary>
        /// Send calls this before every transmission, so a proxy that fails its own Validate stops
        /// the send there.
        /// </summary>
        public void Validate()
        {
            if (m_Proxy == null)
            {
                throw new ArgumentException("Missing active instrument proxy", "Proxy");
            }

            m_Proxy.Validate();
        }

        public string Name
        {
            get { return GetType().Name; }
        }

        /// <summary>
        /// Exceptions, including those from Validate, go to Handle and do not reach the caller
        /// unless Handle rethrows.
        /// </summary>
        public void Send(string FWCommand)
        {
            try
            {
                Validate();
                m_Proxy.Logger.DebugFormat("SendPeripheralCommand(): {0}", FWCommand);
                m_Proxy.Context.Events.Debug(this, string.Format("SendPeripheralCommand(): {0}", FWCommand));
                // This path always uses timeout 0 and sends the command text as given, without hex
                // encoding.
                var opPeriphal = new OperationPeripheral(
                    Parameters,
                    new PeripheralOperationParameters(FWCommand, 0));
                m_Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(opPeriphal);
            }
            catch (Exception ex)
            {
                ex.Handle(this, m_Proxy);
            }
            finally
            {
                m_Proxy.Logger.DebugFormat("/SendPeripheralCommand(): {0}", FWCommand);
                m_Proxy.Context.Events.Debug(this, string.Format("/SendPeripheralCommand(): {0}", FWCommand));
            }
        }

        public string GetSetPoint()
        {
            // With PeripheralComponentID 1 this builds "*01R01", which reads register 01, the
            // register SetTemperature writes.
            string commandToSend =
                "*0" +
                PeripheralComponentID +
                OmegaHeaterCommands.ReadSetPointCommand +
                "01";

            return SendAndCheckForError(commandToSend, "GetSetPointTemp()");
        }

        /// <summary>
        /// Returns the raw reply, or "0" after any failure. Errors are only logged here, never
        /// rethrown.
        /// </summary>
        private string SendAndCheckForError(string toSend, string methodName)
        {
            // The queue stays null until GetPerhipheralData locks it, so the finally block unlocks
            // only a queue that was actually taken.
            ResultBufferParsedParameters peripheralQueue = null;
            m_Proxy.Logger.DebugFormat(methodName);
            m_Proxy.Context.Events.Debug(this, methodName);
            try
            {
                Send(toSend);

                string peripheralData = GetPerhipheralData(out peripheralQueue);

                CheckForError(peripheralData);

                return peripheralData;
            }
            catch (Exception ex)
            {
                // The same message is logged for set point reads and temperature reads. The
                // exception is not rethrown, so control falls through to the "0" return below.
                m_Proxy.Logger.Error(string.Format("Read temperature failure"), ex);
            }
            finally
            {
                peripheralQueue?.Unlock();
                m_Proxy.Logger.DebugFormat("/" + methodName);
                m_Proxy.Context.Events.Debug(this, "/" + methodName);
            }

            // The single-character "0" fails the Length > 2 checks in the temperature readers, so
            // a failed read becomes 0 or a warning.
            return "0";
        }

        public string GetCurrentTemp(int register)
        {
            // The register is padded to two digits, so register 2 with component ID 1 gives
            // "*01X02". RefreshAll stores register 1 as CurrentTemp, 2 as MaxTemp and 3 as
            // MinTemp.
            string toSend =
                "*0" +
                PeripheralComponentID +
                OmegaHeaterCommands.ReadCurrentTempCommand +
                register.ToString().PadLeft(2, '0');

            return SendAndCheckForError(toSend, string.Format("GetCurrentTemp({0})", register));
        }

        private string GetPerhipheralData(out ResultBufferParsedParameters peripheralQueue)
        {
            // Locks the peripheral queue. The lock is held after this method returns and must be
            // released by the caller.
            peripheralQueue = m_Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.Peripheral);
            ResultBufferPeripheralParser item;
            var remainingItems = new List<string>();
            string result = "";
            // Stops at the first item for this port, so any later items for the same port remain
            // queued for the next read.
            while ((item = peripheralQueue.Dequeue() as ResultBufferPeripheralParser) != null)
            {
                // The reply is matched by serial port number, exactly as in the gripper: other
                // ports' items are requeued and the queue stays locked for the caller.
                if (item.PortNumber == this.Parameters["SerialPortNumber"].AsInt)
                {
                    result = item.Value;
                    break;
                }

                remainingItems.Add(item.ToParse);
            }

            // When nothing matches, result stays "" and every dequeued item is put back.
            // CheckForError then treats the empty reply as missing data.
            peripheralQueue.Add(remainingItems);
            return result;
        }

        /// <summary>
        /// Throws InvalidOperationException for transport markers, empty replies and the listed
        /// error codes. Any other reply returns normally.
        /// </summary>
        private void CheckForError(string peripheralData)
        {
            switch (peripheralData)
            {
                case "serial_timeout":
                    m_Proxy.Logger.Info("heater unavailable");
                    throw new InvalidOperationException("heater unavailable");
                case "serial_error":
                    m_Proxy.Logger.Error("Badly formed response");
                    throw new InvalidOperationException("Badly formed response");
                default:
                    if (String.IsNullOrEmpty(peripheralData))
                    {
                        m_Proxy.Logger.Error("heater data not found");
                        throw new InvalidOperationException("heater data not found");
                    }
                    // Anything from the first "?" to the end of the reply is treated as an error
                    // code; a reply with no "?" passes this check.
                    switch (peripheralData.Contains('?')
                                ? peripheralData.Substring(peripheralData.IndexOf('?'))
                                : "")
                    {
                        // Only these exact suffixes throw. Any other text after "?" is returned to
                        // the caller as ordinary data.
                        case "?43":
                            m_Proxy.Logger.Error("heater command error");
                            throw new InvalidOperationException("heater command error");
                        case "?46":
                            m_Proxy.Logger.Error("heater format error");
                            throw new InvalidOperationException("heater format error");
                        case "?50":
                            m_Proxy.Logger.Error("heater parity error");
                            throw new InvalidOperationException("heater parity error");
                        case "?56":
                            m_Proxy.Logger.Error("serial device address error");
                            throw new InvalidOperationException("serial device address error");
                        // Sentinel readings of ±9999 indicate an open sensor input.
                        case "?+9999.": case "?-9999.":
                            m_Proxy.Logger.Error("thermistor/thermocouple is disconnected");
                            throw new InvalidOperationException("thermistor/thermocouple is disconnected");
                    }
                    break;
            }
        }

        /// <summary>
        /// Used for write commands. Only the "FirmwareCommand" entry of the list is sent; no reply
        /// value is returned.
        /// </summary>
        public void SendAndWaitToFinish(ParameterList toSend)
        {
            // Send handles its own failures, so a failed send still reaches the reply read below.
            Send(toSend["FirmwareCommand"].AsString);

            ResultBufferParsedParameters peripheralQueue = null;
            try
            {
                // A reply error goes to Handle rather than being returned, and the queue is
                // unlocked either way.
                string peripheralData = GetPerhipheralData(out peripheralQueue);

                CheckForError(peripheralData);
            }
            catch (Exception ex)
            {
                ex.Handle(this, m_Proxy);
            }
            finally
            {
                peripheralQueue?.Unlock();
            }
        }

        #endregion

        #region IPeripheral Implementation

        public PeripheralStatus Status
        {
            get { throw new NotImplementedException(); }
        }

        public PeripheralStatus GetPeripheralComponentStatus()
        {
            throw new NotImplementedException();
        }

        public void Sleep(params object[] Parameters)
        {
        }

        public void Shutdown()
        {
        }

        public void Initialize()
        {
        }
        #endregion

        #region IDevice Implementation
        public ComponentErrorHandling ErrorHandling
        {
            get;
            set;
        }

        public int PeripheralComponentID
        {
            get { return m_PeripheralComponentID; }
            set { m_PeripheralComponentID = value; }
        }

        public void Refresh()
        {
            // Stores the raw reply string; parsing is done by ReadTemperature.
            Parameters.AddOrReplace(new Parameter() { Name = "CurrentTemp", Value = GetCurrentTemp(1) });
        }

        public void RefreshAll()
        {
            // Makes four separate round trips in this order. A failed read stores "0" under its
            // name instead of stopping the sequence.
            Parameters.AddOrReplace(new Parameter() { Name = "SetPoint1", Value = GetSetPoint() });
            Parameters.AddOrReplace(new Parameter() { Name = "CurrentTemp", Value = GetCurrentTemp(1) });
            Parameters.AddOrReplace(new Parameter() { Name = "MaxTemp", Value = GetCurrentTemp(2) });
            Parameters.AddOrReplace(new Parameter() { Name = "MinTemp", Value = GetCurrentTemp(3) });
        }

        #endregion

        #region IFlowControl

        /// <summary>
        /// Flow control is not supported here; Abort and both Pause overloads and Continue all
        /// throw NotImplementedException.
        /// </summary>
        public void Abort()
        {
            throw new NotImplementedException("Unsupported by device");
        }

        public void Pause(int MSec)
        {
            throw new NotImplementedException("Unsupported by device");
        }

        public void Pause()
        {
            throw new NotImplementedException("Unsupported by device");
        }

        public void Continue()
        {
            throw new NotImplementedException("Unsupported by device");
        }

        #endregion

        public event FlowControlHandler OnPaused;
        /// <summary>
        /// Relay runs all the inner subscribers of OnPaused.
        /// </summary>
        /// <param name="Context">Optional context the will be sent to the subscribers</param>
        protected virtual void PauseEventRelay(Object Context = null)
        {
            if (OnPaused != null)
            {
                OnPaused(Context);
            }
        }

        /// <summary>
        /// Reads register 1 afresh on every call. A short or out-of-range reply yields 0, and any
        /// other failure is logged and rethrown.
        /// </summary>
        public double ReadTemperature()
        {
            try
            {
                // Refresh overwrites CurrentTemp, so the value parsed below always comes from this
                // call's exchange.
                Refresh();

                // A failed exchange leaves "0" here, whose length of 1 makes the check below
                // throw, and the method returns 0.
                var currentTemp = Parameters["CurrentTemp"].AsString;
                // Replies of length 3 or 4 pass this check, but Substring(5) then throws
                // ArgumentOutOfRangeException, which is also caught below and turned into 0.
                if (currentTemp.Length <= 2)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Response '{0}' too short", currentTemp));
                }
                // Skips a five-character reply prefix before the numeric value.
                double temperature = Convert.ToDouble(currentTemp.Substring(5));

                // Readings above 100 are rejected and reported as 0 through the warning path.
                if (temperature > 100)
                {
                    throw new ArgumentOutOfRangeException(String.Format("Response'{0}' invalid", currentTemp));
                }

                return temperature;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                m_Proxy.Logger.Warn(ex);
                return 0;
            }
            catch (Exception ex)
            {
                m_Proxy.Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Unlike ReadTemperature, there is no try block and no upper limit. A reply of length 3 or
        /// 4 makes Substring throw to the caller, as does a non-numeric tail.
        /// </summary>
        public double ReadMaxTemperature()
        {
            Parameters.AddOrReplace(new Parameter() { Name = "MaxTemp", Value = GetCurrentTemp(2) });
            var maxTmp = Parameters["MaxTemp"].AsString;
            // The "0" returned after a failed exchange fails this check, so the method returns 0.
            if(maxTmp.Length > 2)
                return Convert.ToDouble(maxTmp.Substring(5));
            return 0;
        }

        /// <summary>
        /// Follows the same steps as ReadMaxTemperature but reads register 03 and stores the result
        /// as MinTemp.
        /// </summary>
        public double ReadMinTemperature()
        {
            Parameters.AddOrReplace(new Parameter() { Name = "MinTemp", Value = GetCurrentTemp(3) });
            var minTmp = Parameters["MinTemp"].AsString;
            if (minTmp.Length > 2)
                return Convert.ToDouble(minTmp.Substring(5));
            return 0;
        }

        /// <summary>
        /// Convert.ToInt16 rounds the scaled value to the nearest integer, with halves going to the
        /// even number. A negative target such as -5 becomes -50, whose hex form "FFCE" is padded
        /// to "0FFCE".
        /// </summary>
        public void SetTemperature(double targetTemp)
        {
            const string Enable3 = "2";
            // With component ID 1 the enable command is "*01E03". It is sent and checked before
            // the set point is written.
            var enableCommand = new PeripheralOperationParameters(
                "*0" +
                PeripheralComponentID +
                OmegaHeaterCommands.EnableCommand, 0);
            // A reply error from the enable step is passed to Handle; if Handle returns, the set
            // point write still follows.
            SendAndWaitToFinish(enableCommand);

            // The set point is sent in tenths of a degree as uppercase hex: 37.5 becomes 375,
            // which is 0x177, giving "2" + "00177". Convert.ToInt16 throws when targetTemp * 10
            // falls outside the Int16 range.
            var toMultiply = Convert.ToInt16((targetTemp * 10)).ToString("X");
            // The leading "2" plus five hex digits makes the six-character data field.
            var paddedTo6 = Enable3 + toMultiply.PadLeft(5, '0');

            var setPointCommand = new PeripheralOperationParameters(
                "*0" +
                PeripheralComponentID +
                OmegaHeaterCommands.WriteCommand +
                "01" +
                paddedTo6, 0);
            // Enable is sent first, then the write to register 01, the same register that
            // GetSetPoint reads.
            SendAndWaitToFinish(setPointCommand);
        }

        /// <summary>
        /// With component ID 1 this sends "*01D03" and checks the reply through
        /// SendAndWaitToFinish.
        /// </summary>
        public void TurnOff()
        {
            var disableCommand = new PeripheralOperationParameters(
                "*0" +
                PeripheralComponentID +
                OmegaHeaterCommands.DisableCommand, 0);
            SendAndWaitToFinish(disableCommand);
        }
    }

    /// <summary>
    /// Each value is placed after "*0" and the component ID. The read codes are followed by a
    /// two-digit register, and the write code by a register and a six-character data field.
    /// </summary>
    public static class OmegaHeaterCommands
    {
        static public string WriteCommand { get { return "W"; } }

        static public string ReadSetPointCommand { get { return "R"; } }

        static public string ReadCurrentTempCommand { get { return "X"; } }

        /// <summary>
        /// Enable and disable carry their own two-digit suffix, so no register is appended to them.
        /// </summary>
        static public string EnableCommand { get { return "E03"; } }

        static public string DisableCommand { get { return "D03"; } }
    }
}
