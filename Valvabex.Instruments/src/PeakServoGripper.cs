/*
 * Drives a servo gripper on an instrument's serial peripheral port: text commands are hex-encoded
 * and sent through the proxy's communication channel, and replies are read from the shared
 * peripheral result queue. Readers such as GetGripperMotorStatus, GetMotionParam and
 * GetCurrentPosition call Send, then GetPerhipheralData, which locks that queue and returns the
 * first reply for this gripper's port; each reader unlocks the queue in a finally block. Motion
 * methods stop, disable and re-enable the motor, write targets, then start the move with a timeout
 * from GetTimeout. SetBanks writes the motion banks that Grip and MoveRelative later start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;

namespace Valvabex.Instruments
{
    public class PeakServoGripper : IPeripheral
    {
        #region Declarations
        /// <summary>
        /// Origin search speed is this value times OriginSearchSpeedUnit, 2000 × 100 = 200000, and
        /// is used only to size SearchOrigin's timeout, together with OriginSearchAcceleration.
        /// </summary>
        private const int OriginSearchSpeed = 2000;

        private const int OriginSearchSpeedUnit = 100;

        private const int OriginSearchAcceleration = 5000;

        /// <summary>
        /// Used by Grip, and by MoveTo and MoveRelative when callers omit speed or acceleration;
        /// Grip also writes both to the device as S1 and A1.
        /// </summary>
        private const int DefaultSpeed = 125000;

        private const int DefaultAcceleration = 10750;

        /// <summary>
        /// Value of motion parameter P2 that means the origin has been found; SetOriginFoundFlag
        /// writes it and IsOriginFound compares against it.
        /// </summary>
        private const int OriginFoundFlagLocation = 2;

        internal InstrumentProxy Proxy;

        /// <summary>
        /// Generated per instance, so each gripper object reports its own ID even when several
        /// share a port.
        /// </summary>
        private Guid m_id = Guid.NewGuid();

        private int m_PeripheralComponentID = 0;

        #endregion

        #region Construction
        public PeakServoGripper(InstrumentProxy HostProxy)
            : base()
        {
            Proxy = HostProxy.NotNull("Proxy");
        }
        #endregion

        #region Interface Implementation
        public Guid ID
        {
            get { return m_id; }
        }

        public string Name
        {
            // Runtime type name, so a subclass reports its own name.
            get { return GetType().Name; }
        }

        /// <summary>
        /// Must be assigned before any command: Send passes it to each OperationPeripheral, and
        /// GetPerhipheralData reads its SerialPortNumber entry to pick this gripper's replies.
        /// </summary>
        public PeripheralParameters Parameters
        {
            get;
            set;
        }

        public void Validate()
        {
            // Proxy is an internal field that other code can reassign, so it is checked on every
            // send, not only at construction.
            if (Proxy == null)
            {
                throw new ArgumentException("Missing active instrument proxy", "Proxy");
            }

            Proxy.Validate();
        }

        public void Abort()
        {
            throw new NotImplementedException("Unsupported by device");
        }

        /// <summary>
        /// Empty body: the ParameterList is ignored and nothing is sent.
        /// </summary>
        public void SendAndWaitToFinish(ParameterList toSend)
        {

        }

        /// <summary>
        /// Throws for a "serial_timeout" reply or an empty one; any other text passes without
        /// effect.
        /// </summary>
        private void DecodeResponse(string peripheralData)
        {
            switch (peripheralData)
            {
                case "serial_timeout":
                    Proxy.Logger.Info("gripper unavailable");
                    throw new InvalidOperationException("gripper unavailable");
                default:
                    if (String.IsNullOrEmpty(peripheralData))
                    {
                        Proxy.Logger.Error("gripper data not found");
                        throw new InvalidOperationException("peltier data not found");
                    }

                    break;
            }
        }

        public bool IsOriginFound
        {
            // GetMotionParam returns 0 when its error is handled without a rethrow, which reads
            // here as origin not found.
            get { return GetMotionParam("P2") == OriginFoundFlagLocation; }
        }

        public MotorStatus GetGripperMotorStatus()
        {
            // Declared outside try so finally can unlock whatever queue GetPerhipheralData locked,
            // even when parsing throws.
            ResultBufferParsedParameters peripheralQueue = null;
            try
            {
                Proxy.Logger.DebugFormat("GetGripperMotorStatus()");
                Proxy.Context.Events.Debug(this, "GetPeripheralStatus()");

                // 500 ms is the device-side timeout; Send then pauses 200 ms before the reply is
                // read.
                Send("?99", 500);

                string PeripheralData = GetPerhipheralData(out peripheralQueue);
                PeripheralData.NotNullNorEmpty("PeakServoGripper data not found");
                // Replies arrive hex-encoded except the bare "sto" marker, which is kept as is so
                // it can reach the "sto" case.
                string data = PeripheralData != "sto"? PeripheralData.HexToString() : PeripheralData;
                // Matches the whole decoded reply exactly, so a reply carrying two flags at once,
                // such as "Ux.1=40" (8 + 32), matches no case and falls through to the Disabled
                // return.
                switch (data)
                {
                    // Error states throw inside try and so reach ex.Handle; if Handle does not
                    // rethrow, the method ends at the Disabled return.
                    case "sto":
                        Proxy.Logger.Info("Serial timeout");
                        throw new InvalidOperationException("gripper sto response");
                    case "Ux.1=0":
                        { return MotorStatus.Moving; }
                    case "Ux.1=1":
                        Proxy.Logger.Error("PeakServoGripper position overflow error");
                        throw new InvalidOperationException("PeakServoGripper position overflow error");
                    case "Ux.1=2":
                        Proxy.Logger.Error("PeakServoGripper overload speed error");
                        throw new InvalidOperationException("PeakServoGripper overload speed error");
                    case "Ux.1=4":
                        Proxy.Logger.Error("PeakServoGripper overload current error");
                        throw new InvalidOperationException("PeakServoGripper overload current error");
                    case "Ux.1=8":
                        Proxy.Logger.Info("PeakServoGripper in position and ready state");
                        { return MotorStatus.InPositionAndReady; }
                    case "Ux.1=16":
                        Proxy.Logger.Info("PeakServoGripper in disabled state");
                        { return MotorStatus.Disabled; }
                    case "Ux.1=32":
                        Proxy.Logger.Info("PeakServoGripper motor is in push mode and gripping");
                        { return MotorStatus.Gripping; }

                    case "Ux.1=128":
                        Proxy.Logger.Error("PeakServoGripper temperature limit exceeded");
                        throw new InvalidOperationException("PeakServoGripper temperature limit exceeded");
                    case "Ux.1=256":
                        Proxy.Logger.Info("Motor reached end of push move without encountering resistance (failed to grip) ");
                        { return MotorStatus.PushFailedToGrip; }
                    case "Ux.1=512":
                        Proxy.Logger.Info("Emergency stop");
                        { return MotorStatus.EmergencyStop; }
                }
            }
            catch (Exception ex)
            {
                ex.Handle(this, Proxy);
            }
            finally
            {
                peripheralQueue?.Unlock();
                Proxy.Logger.DebugFormat("/GetGripperMotorStatus()");
                Proxy.Context.Events.Debug(this, "/GetGripperMotorStatus()");
            }

            // Also reached for any reply not listed in the switch, so Disabled here is a fallback
            // as well as a reported state.
            return MotorStatus.Disabled;
        }

        public int GetMotionParam(string parameter)
        {
            ResultBufferParsedParameters peripheralQueue = null;
            try
            {
                Proxy.Logger.DebugFormat("GetMotionParam()");
                Proxy.Context.Events.Debug(this, "GetMotionParam()");

                string command;
                // P2 is sent bare; any other name is wrapped, so "A" goes out as "?A1".
                command = parameter == "P2"
                    ? "P2"
                    : "?" + parameter + "1";

                Send(command, 200);

                string PeripheralData = GetPerhipheralData(out peripheralQueue);
                PeripheralData.NotNullNorEmpty("PeakServoGripper data not found");
                string data = PeripheralData != "sto" ? PeripheralData.HexToString() : PeripheralData;

                // Skips the two-character prefix of the decoded reply. Convert.ToInt32 throws on a
                // non-numeric tail.
                return Convert.ToInt32(data.Substring(2));
            }
            catch (Exception ex)
            {
                ex.Handle(this, Proxy);
            }
            finally
            {
                peripheralQueue?.Unlock();
                Proxy.Logger.DebugFormat("/GetMotionParam()");
                Proxy.Context.Events.Debug(this, "/GetMotionParam()");
            }

            // Reached only when ex.Handle does not rethrow, so 0 can mean a failed read as well as
            // a real zero.
            return 0;
        }

        public int GetCurrentPosition()
        {
            ResultBufferParsedParameters peripheralQueue = null;
            try
            {
                Proxy.Logger.DebugFormat("GetCurrentPosition()");
                Proxy.Context.Events.Debug(this, "GetCurrentPosition()");

                Send("?96", 1000);

                string PeripheralData = GetPerhipheralData(out peripheralQueue);
                PeripheralData.NotNullNorEmpty("PeakServoGripper data not found");
                string data = PeripheralData != "sto" ? PeripheralData.HexToString() : PeripheralData;

                // Drops the first five characters of the decoded reply and parses the rest; a
                // three-character "sto" reply makes Substring throw, and that error goes to
                // ex.Handle.
                return Convert.ToInt32(data.Substring(5));
            }
            catch (Exception ex)
            {
                ex.Handle(this, Proxy);
            }
            finally
            {
                peripheralQueue?.Unlock();
                Proxy.Logger.DebugFormat("/GetCurrentPosition()");
                Proxy.Context.Events.Debug(this, "/GetCurrentPosition()");
            }

            // Fallback when Handle does not rethrow; Grip and MoveTo then base their timeout on 0
            // plus the requested value.
            return 0;
        }

        public void SearchOrigin(int maxDistance)
        {
            // Called before the try, so a failure here bypasses this method's handler and its
            // debug trace.
            EnablerMotor();

            ResultBufferParsedParameters peripheralQueue = null;

            // Example: maxDistance 10000000 at speed 200000 and acceleration 5000 gives sacc
            // 4000000; 2*sacc < d, so t = 200000/5000 + 10000000/200000 = 40 + 50 = 90 s and the
            // timeout is 90000 × 1.5 + 200 = 135200 ms.
            int timeout = GetTimeout(
                maxDistance,
                OriginSearchSpeed * OriginSearchSpeedUnit,
                OriginSearchAcceleration);

            try
            {
                Proxy.Logger.DebugFormat("SearchOrigin()");
                Proxy.Context.Events.Debug(this, "SearchOrigin()");

                string PeripheralData = string.Empty;

                // Four attempts (i = 0 to 3), each sending "|" with the full search timeout.
                for (var i = 0; i <= 3; i++)
                {
                    Send("|", timeout);

                    PeripheralData = GetPerhipheralData(out peripheralQueue);
                    PeripheralData.NotNullNorEmpty("PeakServoGripper data not found");

                    string data = PeripheralData != "sto" ? PeripheralData.HexToString() : PeripheralData;
                    // Returning here leaves peripheralQueue set, so finally unlocks this attempt's
                    // queue.
                    if(data.Contains("Origin")) return;
                    // Unlocked and cleared per failed attempt so the next GetPerhipheralData can
                    // lock it again and finally does not unlock it a second time.
                    peripheralQueue.Unlock();
                    peripheralQueue = null;
                }

                // Thrown inside try, so it goes to ex.Handle like any other failure.
                throw new Exception("Failed to find origin");
            }
            catch (Exception ex)
            {
                ex.Handle(this, Proxy);
            }
            finally
            {
                peripheralQueue?.Unlock();
                Proxy.Logger.DebugFormat("/SearchOrigin()");
                Proxy.Context.Events.Debug(this, "/SearchOrigin()");
            }
        }

        private void SetOriginFoundFlag()
        {
            SendAndDiscardResponse("P2=2", 50);
        }

        /// <summary>
        /// Estimates motion time for a trapezoidal profile, then applies a 1.5x margin plus 200 ms.
        /// For example, d=100000, v=125000, a=10750 gives sacc of about 726744; because 2*sacc
        /// &gt;= d, t = 2*sqrt(100000/10750) ≈ 6.10 s, giving a timeout of about 9349 ms.
        /// </summary>
        private int GetTimeout(int distance, int speed, int acceleration = DefaultAcceleration)
        {
            const double safetyExtendFactor = 1.5;
            const int minimumTimeout = 200;

            // Timing ignores direction, so a negative relative move gets the same timeout as the
            // positive one.
            distance = Math.Abs(distance);

            // Reference:
            // tacc = v / a          (time to accelerate to full velocity)
            // sacc = v ^ 2 / 2a     (the distance travelled during acceleration to velocity v)
            // if the distance is large enough to achieve full velocity (while accelerating then decelerating)
            // t = tacc + tdec + tcr = 2tacc + tcr
            //   = 2v / a + (d - 2sacc) / v

            long maxDistance = (long)speed * speed / (2 * acceleration);
            double ttotal = 0;

            // When twice the acceleration distance covers d, the move never reaches full speed: it
            // accelerates over d/2 and decelerates over d/2, giving t = 2*sqrt(d/a). An
            // acceleration of 0 fails before this, in the integer division that computes
            // maxDistance.
            if (maxDistance * 2 >= distance)
            {
                ttotal = 2 * Math.Sqrt((1.0 * distance / acceleration));
            }
            else
            {
                // Reduced form of 2v/a + (d - 2sacc)/v: with 2sacc = v²/a the terms collapse to
                // v/a + d/v.
                ttotal = (1.0 * speed / acceleration) + (1.0 * distance / speed);
            }

            // Seconds to milliseconds, stretched by 1.5, plus 200 ms, so even a zero-distance move
            // gets a 200 ms timeout.
            return (int)(ttotal * 1000 * safetyExtendFactor) + (int)minimumTimeout;
        }

        /// <summary>
        /// Each bank is written as three commands in order (bank number, field list, "END"); bank 7
        /// lists "P1" where bank 2 lists "P1+".
        /// </summary>
        public void SetBankParamsForAbsoluteMove()
        {
            SendAndDiscardResponse("B7", 50);
            SendAndDiscardResponse("S1,A1,M1,P1", 50);
            SendAndDiscardResponse("END", 50);
        }

        public void SetBankParamsForRelativeMotion()
        {
            // Bank 2 is the one MoveRelative starts with "[2".
            SendAndDiscardResponse("B2", 50);
            SendAndDiscardResponse("S1,A1,M1,P1+", 50);
            SendAndDiscardResponse("END", 50);
        }

        public void SetBankParamsForPushMotion()
        {
            // Bank 20 is the one Grip starts with "[20"; its field list has Q1 where the other
            // banks have P1.
            SendAndDiscardResponse("B20", 50);
            SendAndDiscardResponse("S1,A1,M1,Q1", 50);
            SendAndDiscardResponse("END", 50);
        }

        public void StopBank()
        {
            SendAndDiscardResponse("],]", 100);
        }

        public void EnablerMotor()
        {
            SendAndDiscardResponse("(", 100);
        }

        public void DisableMotor()
        {
            SendAndDiscardResponse(")", 100);
        }

        public void SetMotionParameters(
            int speed,
            int acceleration,
            int torque)
        {
            // Writes the unindexed S, A and M values, unlike Grip and MoveRelative, which write
            // S1, A1 and M1.
            SendAndDiscardResponse($"S={speed}", 50);
            SendAndDiscardResponse($"A={acceleration}", 50);
            SendAndDiscardResponse($"M={torque}", 50);
        }
        public void Grip(int Position)
        {
            // The timeout distance is the current position plus Position, while the device
            // receives Position itself as P1.
            int nCurrentPosition = GetCurrentPosition();
            int nPosition = nCurrentPosition + Position;
            int timeout = GetTimeout(nPosition, DefaultSpeed, DefaultAcceleration);

            // Stop, disable and enable run in this order before new targets are written; each one
            // drains its own reply, so no stale reply is queued when the move starts.
            StopBank();
            DisableMotor();
            EnablerMotor();
            
            SendAndDiscardResponse($"P1={Position}", 50);
            SendAndDiscardResponse("S1="+DefaultSpeed, 50);
            SendAndDiscardResponse("A1=" + DefaultAcceleration, 50);
            SendAndDiscardResponse("M1=70", 50);
            // Only this trigger waits for the computed motion timeout; the setup writes use 50 ms
            // each.
            SendAndDiscardResponse("[20", timeout);
        }

        public void MoveTo(int position, int speed = DefaultSpeed, int acceleration = DefaultAcceleration)
        {
            int nCurrentPosition = GetCurrentPosition();
            int nPosition = nCurrentPosition + position;
            int timeout = GetTimeout(nPosition, speed, acceleration);

            StopBank();
            DisableMotor();
            EnablerMotor();

            // Unlike Grip and MoveRelative, this writes the unindexed P and starts with "^" rather
            // than a stored bank; speed and acceleration only shape the timeout and are not sent.
            SendAndDiscardResponse($"P={position}", 50);
            SendAndDiscardResponse($"^", timeout);
        }

        public void MoveRelative(int position, int speed = DefaultSpeed, int acceleration = DefaultAcceleration)
        {
            // Timeout is based on the requested offset alone, with no position query.
            int timeout = GetTimeout(position, speed, acceleration);

            StopBank();
            DisableMotor();
            EnablerMotor();

            SendAndDiscardResponse($"P1={position}", 50);
            SendAndDiscardResponse($"S1={speed}", 50);
            SendAndDiscardResponse($"A1={acceleration}", 50);
            SendAndDiscardResponse("M1=70", 50);
            SendAndDiscardResponse("[2", timeout);
        }

        private string GetPerhipheralData(out ResultBufferParsedParameters peripheralQueue)
        {
            // The queue comes back locked, and every caller in this class unlocks it in a finally
            // block.
            peripheralQueue = Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.Peripheral);
            ResultBufferPeripheralParser item;
            var remainingItems = new List<string>();
            string result = "";
            // Stops at the first item for this port, so an older unread reply from the same port
            // is returned ahead of a newer one.
            while ((item = peripheralQueue.Dequeue() as ResultBufferPeripheralParser) != null)
            {
                if (item.PortNumber == this.Parameters["SerialPortNumber"].AsInt)
                {
                    result = item.Value;
                    break;
                }

                // Items for other ports are set aside by their raw ToParse text and handed back to
                // the queue after the loop.
                remainingItems.Add(item.ToParse);
            }

            peripheralQueue.Add(remainingItems);
            Proxy.Logger.DebugFormat("Returned response from gripper: {0}", result.HexToString());
            // Empty when no item for this port was found.
            return result;
        }

        public void Send(string FWCommand, int timeoutMs)
        {
            try
            {
                Validate();
                Proxy.Logger.DebugFormat("SendPeripheralCommand(): {0}", FWCommand);
                Proxy.Context.Events.Debug(this, "SendPeripheralCommand(): " + FWCommand);
                // The channel carries hex text, which is why readers decode replies with
                // HexToString.
                string hexCommand = FWCommand.ToHex();
                var opPeriphal = new OperationPeripheral(
                    this.Parameters,
                    new PeripheralOperationParameters(hexCommand, timeoutMs));
                Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(opPeriphal);
            }
            catch (Exception ex)
            {
                ex.Handle(this, Proxy);
            }
            finally
            {
                Proxy.Logger.DebugFormat("/SendPeripheralCommand(): {0}", FWCommand);
                // Runs even when sending fails, giving a fixed 200 ms pause before the caller
                // reads the reply; SendAndDiscardResponse has no such pause.
                Thread.Sleep(200);
                Proxy.Context.Events.Debug(this, "/SendPeripheralCommand(): " + FWCommand);
            }
        }

        public void SendAndDiscardResponse(string FWCommand, int timeoutMs)
        {
            try
            {
                Validate();
                Proxy.Logger.DebugFormat("SendPeripheralCommand(): {0}", FWCommand);
                Proxy.Context.Events.Debug(this, "SendPeripheralCommand(): " + FWCommand);
                string hexCommand = FWCommand.ToHex();
                var opPeriphal = new OperationPeripheral(
                    this.Parameters,
                    new PeripheralOperationParameters(hexCommand, timeoutMs));
                Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(opPeriphal);
            }
            catch (Exception ex)
            {
                ex.Handle(this, Proxy);
            }
            finally
            {
                Proxy.Logger.DebugFormat("/SendPeripheralCommand(): {0}", FWCommand);
                Proxy.Context.Events.Debug(this, "/SendPeripheralCommand(): " + FWCommand);
            }

            // Reads and drops this command's reply so it cannot be taken as the answer to a later
            // query, since GetPerhipheralData returns the first reply for the port.
            ResultBufferParsedParameters peripheralQueue = null;
            try
            {
                GetPerhipheralData(out peripheralQueue);
            }
            catch (Exception ex)
            {
                ex.Handle(this, Proxy);
            }
            finally
            {
                peripheralQueue?.Unlock();
            }
        }



        /// <summary>
        /// The overload without a timeout throws; commands go through Send(string, int).
        /// </summary>
        public void Send(string FWCommand)
        {
            throw new NotImplementedException();
        }

        public PeripheralStatus GetPeripheralComponentStatus()
        {
            throw new NotImplementedException();
        }

        public PeripheralStatus Status
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Sleep, Shutdown, Initialize and Refresh have empty bodies and send nothing to the
        /// device.
        /// </summary>
        public void Sleep(params object[] Parameters)
        {
        }

        public void Shutdown()
        {
        }

        public void Initialize()
        {

        }

        /// <summary>
        /// Writes banks 7, 2 and 20, stops any running bank, then sets S, A and M to 107416, 10000
        /// and 80; Grip and MoveRelative start banks 20 and 2 from here.
        /// </summary>
        public void SetBanks()
        {
            SetBankParamsForAbsoluteMove();
            SetBankParamsForRelativeMotion();
            SetBankParamsForPushMotion();
            StopBank();
            SetMotionParameters(107416, 10000, 80);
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

        public void Refresh()
        {
        }

        public int PeripheralComponentID
        {
            get { return m_PeripheralComponentID; }
            set { m_PeripheralComponentID = value; }
        }


        public event FlowControlHandler OnPaused;
        /// <summary>
        /// Relay runs all the inner subscribers of OnPaused.
        /// </summary>
        /// <param name="Context">Optional context the will be sent to the subscribers</param>
        protected virtual void PauseEventRelay(Object Context = null)
        {
            // The event is null when nobody has subscribed, so invoking it unchecked would throw
            // NullReferenceException.
            if (OnPaused != null)
            {
                OnPaused(Context);
            }
        }

        public ComponentErrorHandling ErrorHandling
        {
            get;
            set;
        }

        #endregion
    }
}
