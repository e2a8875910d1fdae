/*
 * Requests machine vision data from one camera through the proxy's channel and classifies the
 * reply. GetMachineVisionInfo sends a GetMachineVisionOperation carrying the camera index and
 * sub-command, and takes the first MachineVision queue entry whose index matches. Skipped entries
 * are re-added and the queue is unlocked in finally. The text is then mapped to a
 * MachineVisionStatus.
 */
using System;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Business;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Class: MachineVisionController.
    /// Provides methods to check existence of MachineVision Controller,Process the communication synax.
    /// Controller Class.
    /// </summary>
    internal class MachineVisionController : IMachineVisionController
    {
        /// <summary>
        /// The proxy supplying the logger, events, communication channel and profiler; it is set
        /// once in the constructor.
        /// </summary>
        internal InstrumentProxy Proxy;

        internal MachineVisionController(InstrumentProxy HostProxy)
        {
            this.Proxy = Validations.NotNull(HostProxy, "Proxy");
        }

        /// <summary>
        /// For example, the text "serial_timeout" yields Status Error with that same text as Data.
        /// </summary>
        public virtual MachineVisionInfo GetMachineVisionInfo(int cameraIndex, string subCommand)
        {
            string MachineVisionData = this.GetMachineVisionData(cameraIndex, subCommand);
            MachineVisionStatus status = this.CheckGetMachineVisionResponse(MachineVisionData);
            return new MachineVisionInfo(MachineVisionData, status);
        }

        string GetMachineVisionData(int cameraIndex, string subCommand)
        {
            // Only the catch path returns this value, and it overwrites it before doing so.
            string returnValue = string.Empty;
            // Declared outside the try block so that finally unlocks only a queue that was
            // actually locked.
            ResultBufferParsedParameters Machineresult = null;
            try
            {
                this.Proxy.Logger.DebugFormat("GetMachineVisionData(): CameraIndex {0}", cameraIndex);
                this.Proxy.Context.Events.Debug(this, string.Format("GetMachineVisionData(): CameraIndex {0},", cameraIndex));
                // The sub-command is passed through to the operation unchanged.
                this.Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(new GetMachineVisionOperation(cameraIndex, subCommand));
                Machineresult = this.Proxy.Context.CommunicationChannel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.MachineVision);
                ResultBufferMachineVisionDataParser current;
                var stack = new System.Collections.Generic.List<string>();
                // Stays empty when no entry matches the camera, and an empty string classifies as
                // Ok.
                string machineVisiondata = string.Empty;
                // Ends when the dequeued item is null or is not a machine vision parser.
                while ((current = Machineresult.Dequeue() as ResultBufferMachineVisionDataParser) != null)
                {
                    if (current.MachineVisionIndex == cameraIndex)
                    {
                        machineVisiondata = current.Value;
                        break;
                    }
                    stack.Add(current.ToParse);
                }

                // Skipped entries go back into the queue before finally releases the lock.
                Machineresult.Add(stack);
                return machineVisiondata;
            }
            catch (Exception e)
            {
                // When error handling does not rethrow, execution falls through and returns an
                // error response, so the status is reported as Error.
                returnValue = "vision_response_error";
                e.Handle(this, this.Proxy);
            }
            finally
            {
                // Runs on both the return path and the exception path.
                if (Machineresult != null) { Machineresult.Unlock(); }

                this.Proxy.Logger.DebugFormat("/GetMachineVisionData(): CameraIndex {0}", cameraIndex);
                this.Proxy.Context.Events.Debug(this, string.Format("/GetMachineVisionData(): CameraIndex {0}", cameraIndex));
            }

            return returnValue;
        }

        MachineVisionStatus CheckGetMachineVisionResponse(string MachineVisionResponse)
        {
            // Matching is exact and case-sensitive; only these three strings change the status
            // away from Ok.
            switch (MachineVisionResponse)
            {
                case "no_vision_present":
                    return MachineVisionStatus.Unavailable;
                case "serial_timeout":
                case "vision_response_error":
                    return MachineVisionStatus.Error;
                default:
                    return MachineVisionStatus.Ok;
            }
        }

        public void Validate()
        {
        }



        #region IComponent Members


        public void Sleep(params object[] Parameters)
        {
        }

        public void Shutdown()
        {
        }

        public void Initialize()
        {
        }

        public ComponentErrorHandling ErrorHandling { get; set; }

        #endregion


    }
}
