using System;
using System.Collections.Generic;
using System.Threading;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using log4net;
using Valvabex.Scripting;
using Valvabex.Generics.Extensions;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Represents Orbital Shaker control
    /// </summary>
    /// <remarks> This peripheral component communicates via a serial port. </remarks>
    public class BigBearOrbitalShaker : Valvabex.Instruments.IPeripheral
    {
        #region Internals
        internal InstrumentProxy Proxy;
        private int m_PeripheralComponentID;
        /// <summary>
        /// A new Guid is made per instance, so two shaker objects on the same port still have
        /// different IDs.
        /// </summary>
        private Guid m_id = Guid.NewGuid();         // Internal identifier for internal use only
        #endregion

        /// <summary> Constructor. </summary>
        /// <param name="HostProxy"> The host proxy.</param>
        public BigBearOrbitalShaker(InstrumentProxy HostProxy)
        {
            Proxy = Validations.NotNull(HostProxy, "Proxy");
        }
        #region Properties
        /// <summary> Provides access to peripheral parameters. </summary>
        public PeripheralParameters Parameters { get; set; }
        /// <summary> Provides access to the current shaker status. </summary>
        public PeripheralStatus Status { get { return GetPeripheralComponentStatus(); } }
        public ComponentErrorHandling ErrorHandling { get; set; }
        public int PeripheralComponentID { get { return m_PeripheralComponentID; } set { m_PeripheralComponentID = value; } }
        public Guid ID { get { return m_id; } }    // Provides ID of this class. Used internally only.
        public string Name { get { return this.GetType().Name; } } // Provides name of this class. Used internally only.
        #endregion

        public event FlowControlHandler OnPaused;

        /// <summary>
        /// Does nothing, required by interface spec
        /// </summary>
        /// <remarks> see <see cref="Valvabex.Generics.IFlowControl.Abort()"/> </remarks>
        public void Abort()
        {

        }
        /// <summary>
        /// Unsupported by device
        /// </summary>
        /// <remarks> see <see cref="Valvabex.Generics.IFlowControl.Continue()"/> </remarks>
        public void Continue()
        {
            throw new NotImplementedException("Unsupported by device");
        }
        /// <summary>
        /// Queries the shaker and returns its status
        /// </summary>
        public PeripheralStatus GetPeripheralComponentStatus()
        {
                      
            ResultBufferParsedParameters peripheralQueue = null;

            try
            {
                this.Proxy.Logger.DebugFormat("GetShakerStatus()");
                this.Proxy.Context.Events.Debug(this, "GetPeripheralStatus()");
                // "Q" is sent and its reply is read from the shared peripheral result queue,
                // matched by this shaker's serial port number.
                Send("Q");
                var resVal = GetPerhipheralData(ref peripheralQueue);
                Valvabex.Generics.Validations.NotNullNorEmpty(resVal, "Shaker data not found");
                // The reply arrives hex-encoded and is decoded before matching. Any reply other
                // than these four falls through to Error.
                switch (resVal.HexToString())
                {
                    
                    case "STOP": return Valvabex.Instruments.PeripheralStatus.Ready;
                    case "RUN":
                    case "RAMP+":
                    case "RAMP-": return Valvabex.Instruments.PeripheralStatus.Busy;
                        
                    default: break;
                }

            }
            catch (Exception e)
            {
                // Handled exceptions do not propagate from here; the method then returns Error.
                e.Handle(this, Proxy);
            }
            finally
            {
                // The queue is locked by GetPerhipheralData and must be unlocked even on failure,
                // or other readers of the queue block.
                if (peripheralQueue != null)
                    peripheralQueue.Unlock();
                this.Proxy.Logger.DebugFormat("/GetPeripheralStatus()");
                this.Proxy.Context.Events.Debug(this, "/GetPeripheralStatus()");


            }
            return Valvabex.Instruments.PeripheralStatus.Error;
           
        }
        /// <summary> dummy </summary>
        /// <remarks> 
        ///   Device does not require any action to initialize.
        /// </remarks>
        public void Initialize()
        {
        }
        /// <summary>
        /// Finds mechanical home for shaking drive assembly.
        /// </summary>
        public void FindHome()
        {
            PeripheralOperationParameters parameters = new Valvabex.Communication.Structures.PeripheralOperationParameters("F", 500);
            SendAndWaitToFinish(parameters);

        }
        /// <summary>
        /// Unsupported by device
        /// </summary>
        /// <remarks> see <see cref="Valvabex.Generics.IFlowControl.Pause(Int32)"/> </remarks>
        public void Pause(int MSec)
        {
            throw new NotImplementedException("Unsupported by device");
        }
        /// <summary>
        /// Unsupported by device
        /// </summary>
        /// <remarks> see <see cref="Valvabex.Generics.IFlowControl.Pause(Int32)"/> </remarks>
        public void Pause()
        {
            throw new NotImplementedException("Unsupported by device");
        }
        public void Refresh()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// sends raw formatted command, just takes care of marshalling it into a valid envelope
        /// </summary>
        public void Send(String FWCommand)
        {
            try
            {

                Validate();
                this.Proxy.Logger.DebugFormat("SendShakingCommand(): {0}", FWCommand);
                this.Proxy.Context.Events.Debug(this, "SendShakingCommand(): " + FWCommand);
                   
                String hexCommand = FWCommand.ToHex();
                OperationPeripheral PeripheralCommand = new Valvabex.Communication.Structures.OperationPeripheral(this.Parameters,
                            new Valvabex.Communication.Structures.PeripheralOperationParameters(hexCommand, 500));
                this.Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(PeripheralCommand);
            }

            catch (Exception e)
            {
                e.Handle(this, Proxy);
            }
            finally
            {
                this.Proxy.Logger.DebugFormat("/SendShakingCommand(): {0}", FWCommand);
                // There is a fixed 200 ms pause after every send, including failed ones, before
                // the next command reaches the device.
                Thread.Sleep(200);
                this.Proxy.Context.Events.Debug(this, "/SendShakingCommand(): " + FWCommand);

            }

            
        }
        public void SendAndDiscardResponse(String FWCommand, int timeoutMs)
        {
            ResultBufferParsedParameters peripheralQueue;

            try
            {
                Validate();
                this.Proxy.Logger.DebugFormat("SendPeripheralCommand(): {0}", FWCommand);
                this.Proxy.Context.Events.Debug(this, "SendPeripheralCommand(): " + FWCommand);
                   
                String hexCommand = FWCommand.ToHex();

                Valvabex.Communication.Structures.OperationPeripheral PeripheralCommand = new OperationPeripheral(Parameters,
                new Valvabex.Communication.Structures.PeripheralOperationParameters(hexCommand, timeoutMs));
                this.Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(PeripheralCommand);

            }

            catch (Exception e)
            {
                e.Handle(this, Proxy);
            }
            finally
            {
                this.Proxy.Logger.DebugFormat("/SendPeripheralCommand(): {0}", FWCommand);
                this.Proxy.Context.Events.Debug(this, "/SendPeripheralCommand(): " + FWCommand);
            }
            // The reply read runs even when the send failed, because the first block's exception
            // is handled and not rethrown.
            peripheralQueue = null;
            try
            {
                GetPerhipheralData(ref peripheralQueue);// dummy, read response and discard it
            }

            catch (Exception e)
            {
                e.Handle(this, Proxy);
            }
            finally
            {
                if (peripheralQueue != null)
                    peripheralQueue.Unlock();
            }
        }
        /// <summary>
        /// returns data, unparsed, no eiministing dupes.
        /// </summary>
        private String GetPerhipheralData(ref ResultBufferParsedParameters peripheralQueue)
        {
            // The queue stays locked on return, and the caller is responsible for Unlock.
            peripheralQueue = Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.PeripheralInfo);
            object obj;
            List<String> toReturn = new List<string>();
            String fmr = "";
            // The loop stops at the first entry matching this port or at the first non-parser
            // item. Only one response is taken per call.
            while ((obj = peripheralQueue.Dequeue()) is ResultBufferPeripheralParser)
            {
                ResultBufferPeripheralParser parser = (ResultBufferPeripheralParser)obj;
                if (parser.PortNumber == this.Parameters["SerialPortNumber"].AsInt)
                {
                    fmr = parser.Value;
                    break;
                }
                // Entries for other ports are put back so other peripherals sharing the queue
                // still receive them.
                toReturn.Add(parser.ToParse);// not the one we're looking for, return to the queue for processing by other class

            }
           // Set-aside entries are re-added after the scan, so they may end up in a different
           // position than before.
           peripheralQueue.Add(toReturn);
           Proxy.Logger.DebugFormat("Returned response from shaker: {0}", fmr.HexToString());
           // When nothing matches, this returns an empty string, and the status query then fails
           // its not-empty check.
           return fmr;
        }
        /// <summary>
        /// Performs orbital shaking action
        /// </summary>
        public void Shake(int duration, int RPM, int acceleration)
        {
            // Inclusive ranges: duration 0–30000, RPM 60–3570, acceleration 0–10.
            Valvabex.Generics.Validations.IsWithinRange(duration, 0, 30000, "shaking duration should be within 0 - 30,000 seconds range");
            Valvabex.Generics.Validations.IsWithinRange(RPM, 60, 3570, "RPM value should be within 60 - 3570 range");
            Valvabex.Generics.Validations.IsWithinRange(acceleration, 0, 10, "Acceleration value should be within 0 - 10 range");
            
            // Duration, RPM and acceleration settings are sent before the start command "N"; each
            // reply is read and thrown away.
            this.SendAndDiscardResponse("J=" + duration, 100);
            this.SendAndDiscardResponse("I=" + RPM, 100);
            this.SendAndDiscardResponse("H=" + acceleration, 100);
            this.SendAndDiscardResponse("L=0", 100);
          
            //start the thing
            PeripheralOperationParameters parameters = new Valvabex.Communication.Structures.PeripheralOperationParameters("N", 0);
            this.SendAndWaitToFinish(parameters);

        }
        public void SendAndWaitToFinish(ParameterList tosend)
        {
            // The command is read from the "FirmwareCommand" entry and sent as text, so this
            // relies on PeripheralOperationParameters storing the command under that key.
            this.SendAndDiscardResponse(tosend["FirmwareCommand"].AsString, 500);
            PeripheralStatus status = this.GetPeripheralComponentStatus();
            // The loop polls with no delay or timeout. It ends only on Ready or by throwing on
            // Error, and a shaker stuck in Busy keeps it looping.
            while (status != PeripheralStatus.Ready)
            {
                status = GetPeripheralComponentStatus();
                if (status == PeripheralStatus.Error)
                    throw new Exception("Unknown shaker error");
            }
        }
        /// <summary>
        /// Does nothing, required by interface spec
        /// </summary>
        /// <param name="Parameters">not used</param>
        public void Sleep(params object[] Parameters)
        {

        }
        /// <summary>
        /// Does nothing, required by interface spec
        /// </summary>
        /// <remarks><see cref="Valvabex.Instruments.IPeripheral.Shutdown()" /></remarks>
        public void Shutdown()
        {  

        }
        /// <summary>
        /// Throws if the instrument has no ownership
        /// </summary>
        /// <remarks><see cref="Valvabex.Instruments.IInstrumentValidation.Validate()"/></remarks>
        public void Validate()
        {
            if (Proxy == null)
                throw new System.ArgumentException("Missing active instrument proxy", "Proxy");

            // Proxy-level validation runs after the null check, so a failing proxy stops every
            // send.
            Proxy.Validate();
        }
    }
}
