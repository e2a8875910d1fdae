/*
 * Sends system-level commands to the instrument firmware through the host proxy's communication
 * channel, using SendAndWaitForCompletion so each call returns only after its command completes.
 * ProgramFW is the one multi-step operation: it subscribes to the firmware Manager's progress and
 * reboot events, discovers the device on the existing channel, programs the decoded image and
 * unsubscribes in finally. SystemControllerProfiled counts the low, normal and timeout calls on
 * the proxy's profiler and skips sending them when the profiler is exclusive; other calls pass
 * straight through uncounted.
 */
using System;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Threading;
using Valvabex.Metadata;
using Valvabex.Generics.FW;
using Valvabex.Generics.FW.Devices;
using Valvabex.Scripting.Trace;
using static Valvabex.Generics.Validations;

namespace Valvabex.Instruments
{
	public class SystemController: ISystemController
	{
        internal InstrumentProxy Proxy;

		/// <summary>
		/// Leaves Proxy null; the command methods use Proxy without calling Validate first.
		/// </summary>
		internal SystemController()
		{
		}
        internal SystemController(InstrumentProxy HostProxy)
        {
            // The proxy is checked for null once here, because every command goes through its
            // communication channel.
            Proxy = Validations.NotNull(HostProxy, "Proxy");
        }


        /// <summary>
        /// Set the current level to normal.
        /// </summary>
		public virtual void SetCurrentLevelNormal()
		{
            Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(new SetCurrent(SetCurrent.Level.Normal));
        }

       /// <summary>
       /// Set the current level to low.
       /// </summary>
        public virtual void SetCurrentLevelLow()
        {
            Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(new SetCurrent(SetCurrent.Level.Low));
        }
        /// <summary>
        /// Set the current level.
        /// </summary>
        /// <param name="level">Current level</param>
        public virtual void SetCurrentLevel(SetCurrent.Level level)
        {
            Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(new SetCurrent(level));
        }

        /// <summary>
        /// Set the current of the motors to a customized value per axis basis
        /// </summary>
        /// <param name="axisId">Axis Id</param>
        /// <param name="current">Current</param>
        public virtual void SetCurrentPerAxis(int axisId, int current)
        {
            Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(new  SetCurrent( current, axisId));
        }

        /// <summary>
        /// Set the timeout for delaying motor power reset.
        /// </summary>
        /// <param name="Seconds"></param>
        public virtual void SetTimeout(int Seconds = 8)
        {
            // Seconds must exceed 2, so 3 is the smallest value this check accepts; the default is
            // 8.
            Validations.IsTrue(Seconds > 2, "Seconds");
            Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(new SetSessionTimeout(Seconds));
        }

        /// <summary>
        /// Reboot the firmware.
        /// </summary>
        public virtual void Reboot()
        {
            // Disconnect runs only after the reboot request completes; if the send throws, the
            // channel stays connected.
            Proxy.Context.CommunicationChannel.SendAndWaitForCompletion(new RequestReboot());
            Proxy.Context.CommunicationChannel.Disconnect();
        }

        private void Progress(bool IsValid, double PercentComplete, String Message, out bool Abort)
        {
            // Abort is always false, so progress reports never cancel programming.
            Abort = false;

            // PercentComplete arrives as a fraction and is scaled and truncated: 0.456 becomes 45.
            var percent = PercentComplete * 100;
            int intPercentComplete = (int)percent;

            Proxy.Context.Events.Progress(this, intPercentComplete);
        }

        private void RebootRequest()
        {
            // Only posts a prompt through the event stream; it does not wait for the key press
            // itself.
            Proxy.Context.Events.Message(this, "Reboot your instrument, then press any key;");
        }

        /// <summary>Programs the firmware, requires the instrument to be powered up.</summary>
        /// <param name="Base64Image">Self-aware firmware image</param>
        public void ProgramFW(string Base64Image)
        {
            Proxy.Context.Events.Message(this, "Searching for device...");

            try
            {
                // Handlers are attached before discovery so that progress and reboot prompts
                // raised during both discovery and programming reach the event stream.
                Manager.OnProgress += Progress;
                Manager.OnRebootRequest += RebootRequest;

                var Channel = Manager.Discover(new DeviceTeltarex(), Proxy.Context.CommunicationChannel);
                Proxy.Logger.Debug("Firmware programming initiated");
                // The image text is decoded from Base64 to bytes before it is handed to the
                // programmer.
                Manager.Program(Channel, Base64.Decode(Base64Image));
                Proxy.Logger.Debug("Firmware programming complete");
            }
            catch (Exception e)
            {
                Proxy.Logger.Error(e);
                // The error is logged first, then rethrown with its original stack trace.
                throw;
            }
            finally
            {
                // Detaching in finally, on success or failure, keeps repeated calls from stacking
                // duplicate handlers on Manager.
                Manager.OnProgress -= Progress;
                Manager.OnRebootRequest -= RebootRequest;
            }
        }
        #region Interface: Valvabex.Generics.IInitializable
        public void Initialize()
        {
        }
        
        #endregion

        #region Interface: Valvabex.Instruments.IComponent
        public void Sleep(params Object[] Parameters)
        {
        }
        public void Shutdown()
        {
		}
        public ComponentErrorHandling ErrorHandling { get; set; }
        #endregion

        #region Interface: Valvabex.Generics.IValidate
        public void Validate()
        {
            if (Proxy == null)
                throw new ArgumentException("Missing active instrument proxy", "Proxy");
            Proxy.Validate();
        }
		#endregion
	}

    /// <summary>
    /// Profiled version of the base instrument component.
    /// </summary>
    public class SystemControllerProfiled : SystemController
    {
        /// <summary>
        /// Constructors
        /// </summary>
        public SystemControllerProfiled(InstrumentProxy HostProxy) : base(HostProxy)
        {
        }
        /// <summary>
        /// #Profiled methods#
        /// </summary>
        public override void SetCurrentLevelLow()
        {
            Proxy.Profiler.Increment(ProfilerOperationType.Component, 1);
            // When the profiler is exclusive the call is only counted, and nothing is sent to the
            // instrument.
            if (Proxy.Profiler.IsExclusive)
                return;

            base.SetCurrentLevelLow();
        }

        /// <summary>
        /// #Profiled methods#
        /// </summary>
        public override void SetCurrentLevelNormal()
        {
            // The same count-then-skip rule applies as in SetCurrentLevelLow.
            Proxy.Profiler.Increment(ProfilerOperationType.Component, 1);
            if (Proxy.Profiler.IsExclusive)
                return;

            base.SetCurrentLevelNormal();
        }

        /// <summary>
        /// #Profiled methods#
        /// </summary>
        public override void SetTimeout(int Seconds = 8)
        {
            // The count is taken before the base method checks Seconds, so a value of 2 or less is
            // still counted.
            Proxy.Profiler.Increment(ProfilerOperationType.Component, 1);
            if (Proxy.Profiler.IsExclusive)
                return;

            base.SetTimeout(Seconds);
        }
    }

}
