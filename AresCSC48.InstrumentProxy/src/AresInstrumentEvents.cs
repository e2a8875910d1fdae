/*
 * Listens for result-queue updates on the instrument's communication channel and drains typed
 * event queues from each updated buffer. On every update, encoder stall and drift records raise
 * the motion controller's encoder-error flag and produce log and context messages. Interlock
 * records are then either logged as ignored or reported as failures through the internal proxy,
 * depending on the config flags and the mask last armed by AresInstrumentInterlocks. Attach needs
 * the internal proxy's context and channel to exist, which is why DoInitialize calls it only after
 * Validate. Detach removes the same handler, and m_IsAttached makes both calls repeat-safe.
 */
using Valvabex.Communication;
using Valvabex.Generics.Business;
using Valvabex.Instruments;
using log4net;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using System;
using System.Collections.Generic;

namespace Valvabex.Instruments.Ares
{
    public class AresInstrumentEvents
    {
        private readonly ILog m_Logger = Log.Initialize();

        private IAresInternal m_InternalProxy = null;
        private IAres m_PublicProxy = null;
        /// <summary>
        /// Records whether OnResultUpdate is currently subscribed, so the handler is added at most
        /// once and removed only if it was added.
        /// </summary>
        private bool m_IsAttached = false;

        /// <summary>
        /// Per axis maximum reference error margin
        /// </summary>
        private Dictionary<AresAxes, int> m_AxesMaxReferenceErrorMargin = new Dictionary<AresAxes, int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AresInstrumentEvents"/> class.
        /// </summary>
        /// <param name="PublicProxy">The public proxy.</param>
        /// <param name="InternalProxy">The internal proxy.</param>
        internal AresInstrumentEvents(IAres PublicProxy, IAresInternal InternalProxy)
        {
            m_PublicProxy = Validations.NotNull<IAres>(PublicProxy, nameof(PublicProxy));
            m_InternalProxy = Validations.NotNull<IAresInternal>(InternalProxy, nameof(InternalProxy));
        }

        /// <summary>
        /// Attaches this instance.
        /// </summary>
        internal void Attach()
        {
            // A second Attach returns here; without this check the handler would be subscribed
            // twice and every queue update would be handled twice.
            if (m_IsAttached) return;
            // Both checks run before the subscription below dereferences
            // Context.CommunicationChannel, so Attach must not be called before the context and
            // channel are set up.
            Validations.NotNull<IInstrumentContext>(m_InternalProxy.Context, "InternalProxy.Context");
            Validations.NotNull<Channel>(m_InternalProxy.Context.CommunicationChannel, "InternalProxy.Context.CommunicationChannel");

            // From here on, each update of the channel's ResultQueue calls OnResultUpdate with the
            // updated buffer.
            m_InternalProxy.Context.CommunicationChannel.ResultQueue.OnUpdated += OnResultUpdate;

            m_IsAttached = true;
        }

        /// <summary>
        /// Detaches this instance.
        /// </summary>
        internal void Detach()
        {
            // Detach without a prior Attach does nothing, so Shutdown can call it even when
            // initialization never reached Attach.
            if (!m_IsAttached) return;

            m_InternalProxy.Context.CommunicationChannel.ResultQueue.OnUpdated -= OnResultUpdate;

            m_IsAttached = false;
        }

        /// <summary>
        /// Processes the motion events.
        /// </summary>
        /// <param name="Updated">The updated.</param>
        private void ProcessMotionEvents(ResultBuffer Updated)
        {
            // Declared outside the try so the finally block can unlock it; it stays null if
            // GetAndLockQueueByType throws, and then there is nothing to unlock.
            ResultBufferParsedParameters MotionEvents = null;
            try
            {
                // The motion-event queue stays locked from here until the finally block, covering
                // the whole dequeue loop.
                MotionEvents = Updated.GetAndLockQueueByType(ResultBufferParserType.MotionEvents);
                // The loop stops at the first Dequeue result that is not a
                // ResultBufferMotionEventsParser, including null, because the type pattern does
                // not match null.
                while (MotionEvents.Dequeue() is ResultBufferMotionEventsParser MotionEvent && null != MotionEvent)
                {
                    // An axis ID that matches none of the cases keeps both values at 0, so any
                    // nonzero reported position is treated as step loss; for example, a value of 5
                    // gives a delta of 5, which exceeds a threshold of 0.
                    int ReferenceStep = 0;
                    int StepLossThreshold = 0;
                    switch ((AresAxes)MotionEvent.AxisID)
                    {
                        case AresAxes.PlungerBar:
                            ReferenceStep = m_InternalProxy.Properties["PlungerCalibrationLocation"].AsInt;
                            StepLossThreshold = m_PublicProxy.PlungerBar.StepLossThreshold;
                            break;

                        case AresAxes.MagnetBar:
                            ReferenceStep = m_InternalProxy.Properties["MagnetCalibrationLocation"].AsInt;
                            StepLossThreshold = m_PublicProxy.MagnetBar.StepLossThreshold;
                            break;

                        case AresAxes.Tray:
                            ReferenceStep = m_InternalProxy.Properties["TrayCalibrationLocation"].AsInt;
                            StepLossThreshold = m_PublicProxy.Tray.StepLossThreshold;
                            break;
                    }

                    // Example: calibration location 1200 and reported value 1185 give a delta of
                    // -15; with a threshold of 10, Math.Abs gives 15 > 10, so the obstruction
                    // error is logged and set on the channel.
                    int StepDelta = MotionEvent.Value - ReferenceStep;

                    // When StepLossThreshold is int.MaxValue, as DoInitialize sets it during
                    // homing, this comparison can never be true, so no step loss is reported.
                    if (Math.Abs(StepDelta) > StepLossThreshold)
                    {
                        string Message = $"{(AresAxes)MotionEvent.AxisID} motion is obstructed, {StepDelta} steps lost";
                        m_Logger.Error(Message);

                        // Block following operations
                        m_InternalProxy.Context.CommunicationChannel.EventErrorOccured = new InvalidOperationException(Message);
                    }
                }
            }
            catch (Exception Ex)
            {
                // The exception is logged and rethrown, and the finally block still releases the
                // queue lock.
                m_Logger.Error(Ex);
                throw;
            }
            finally
            {
                // The null-conditional call covers the case where the lock was never obtained.
                MotionEvents?.Unlock();
            }
        }

        /// <summary>
        /// Processes the interlock events.
        /// </summary>
        /// <param name="Updated">The updated.</param>
        /// <exception cref="System.InvalidOperationException"></exception>
        private void ProcessInterlockEvents(ResultBuffer Updated)
        {
            ResultBufferParsedParameters InterlockEvents = null;
            try
            {
                InterlockEvents = Updated.GetAndLockQueueByType(ResultBufferParserType.InterlockEvents);
                while (InterlockEvents.Dequeue() is ResultBufferInterlockEventsParser InterlockEvent && null != InterlockEvent)
                {
                    // This message is only kept for masks that match neither case; Ignored stays
                    // false for those, so an unknown mask, including one with both the touch and
                    // the door bit set, is always reported as an interlock failure.
                    string Message = $"Unknown ({InterlockEvent.VolatileMask})";
                    bool Ignored = false;
                    switch (InterlockEvent.VolatileMask)
                    {
                        case (int)InterlockType.Touchsensor:
                            Message = "Touch sensor engaged";
                            // The event is ignored when the config disables this interlock or when
                            // the bit is missing from the mask last sent through Interlocks.Set;
                            // before any Set, Armed has no bits, so both interlocks are ignored.
                            Ignored = m_InternalProxy.Config.IsTouchSensorInterlockDisabled || 0 == (m_InternalProxy.Interlocks.Armed & InterlockType.Touchsensor);
                            break;

                        case (int)InterlockType.Door:
                            Message = "Door sensor tripped";
                            Ignored = m_InternalProxy.Config.IsDoorInterlockDisabled || 0 == (m_InternalProxy.Interlocks.Armed & InterlockType.Door);
                            break;
                    }

                    if (!Ignored)
                    {
                        // Failures go through the internal proxy's Throw, not a direct throw, and
                        // carry the "Interlock failure:" prefix.
                        m_InternalProxy.Throw(new InvalidOperationException($"Interlock failure: {Message}"));
                    }
                    else
                    {
                        // Ignored events leave only an Info log entry.
                        m_Logger.Info(Message);
                    }
                }
            }
            catch (Exception Ex)
            {
                m_Logger.Error(Ex);
                throw;
            }
            finally
            {
                InterlockEvents?.Unlock();
            }
        }

        /// <summary>
        /// Encoders the firmware event received.
        /// </summary>
        /// <param name="Updated">The updated.</param>
        private void EncoderFirmwareEventReceived(ResultBuffer Updated)
        {
            // Same lock, loop and unlock pattern as the other handlers, applied to the encoder
            // stall and drift queue.
            ResultBufferParsedParameters encoderErrorParams = null;
            try
            {
                encoderErrorParams = Updated.GetAndLockQueueByType(ResultBufferParserType.EncoderStallDriftInfo);
                while (encoderErrorParams.Dequeue() is ResultBufferEncoderEventsParser encoderErrorParser && null != encoderErrorParser)
                {
                    // The flag is set for every dequeued record, even one with neither IsStall nor
                    // IsDrift, and nothing here clears it.
                    m_InternalProxy.Motion.IsEncoderError = true;
                    if (encoderErrorParser.IsStall)
                    {
                        m_Logger.Info($"Encoder stall detected for axis {encoderErrorParser.Axis}");
                        m_InternalProxy.Context.Events.Message(this, $"Encoder stall detected for axis {encoderErrorParser.Axis}");
                    }

                    // Stall and drift are checked independently, so one record can produce both
                    // messages.
                    if (encoderErrorParser.IsDrift)
                    {
                        m_Logger.Info($"Encoder drift detected for axis {encoderErrorParser.Axis}");
                        m_InternalProxy.Context.Events.Message(this, $"Encoder drift detected for axis {encoderErrorParser.Axis}");
                    }
                }
            }
            catch (Exception Ex)
            {
                m_Logger.Error(Ex);
                throw;
            }
            finally
            {
                encoderErrorParams?.Unlock();
            }
        }

        /// <summary>
        /// Called when [result update].
        /// </summary>
        /// <param name="Updated">The updated.</param>
        protected virtual void OnResultUpdate(ResultBuffer Updated)
        {
            // A null buffer is skipped, so neither queue is touched or locked.
            if (null == Updated) return;

            // Encoder events are handled before interlock events; if the encoder handler rethrows,
            // interlock events are not processed for this update.
            EncoderFirmwareEventReceived(Updated);
            ProcessInterlockEvents(Updated);
        }
    }
}
