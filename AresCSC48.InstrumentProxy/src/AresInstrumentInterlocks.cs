/*
 * Sends interlock settings to the firmware and remembers the last interlock mask that was sent.
 * Both Set overloads validate the proxy, build an InterlockSetDataCommand for instrument 0, wrap
 * its text in an Operation with go set to 1, and block on SendAndWaitForCompletion. Failures are
 * logged and passed to the context's Throw event instead of being rethrown here, and entry and
 * exit are traced through both the logger and the context's Debug event. The Armed mask is what
 * AresInstrumentEvents checks to decide whether a touch or door event is ignored.
 */
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Scripting;
using log4net;
using System;

namespace Valvabex.Instruments.Ares
{
    public class AresInstrumentInterlocks
    {
        private readonly ILog m_Logger = Log.Initialize();

        private IAres m_PublicProxy = null;
        private IAresInternal m_InternalProxy = null;

        /// <summary>
        /// Holds default(InterlockType) until the first successful mask Set; the underrun-limit
        /// overload never changes it.
        /// </summary>
        private InterlockType m_Armed;

        /// <summary>
        /// Initializes a new instance of the <see cref="AresInstrumentInterlocks"/> class.
        /// </summary>
        /// <param name="PublicProxy">The public proxy.</param>
        /// <param name="InternalProxy">The internal proxy.</param>
        internal AresInstrumentInterlocks(IAres PublicProxy, IAresInternal InternalProxy)
        {
            m_PublicProxy = Validations.NotNull<IAres>(PublicProxy, nameof(PublicProxy));
            m_InternalProxy = Validations.NotNull<IAresInternal>(InternalProxy, nameof(InternalProxy));
        }

        public InterlockType Armed
        {
            get
            {
                return m_Armed;
            }
        }

        public void Set(InterlockType ToSet)
        {
            // Runs outside the try, so a validation failure is not logged or routed to
            // Events.Throw by this method.
            m_InternalProxy.Validate();

            try
            {
                m_Logger.DebugFormat("Interlocks.Set(): {0}", ToSet);
                m_InternalProxy.Context.Events.Debug(this, $"Interlocks.Set(): {ToSet}");

                // The requested mask travels to the firmware as the command's VolatileMask.
                var CommandData = new InterlockSetDataCommand()
                {
                    InstrumentID = 0,
                    VolatileMask = (int)ToSet
                };

                var Command = new Operation()
                {
                    sq0 = CommandData.ToString(),
                    go = 1
                };

                var Result = m_InternalProxy.Context.CommunicationChannel.SendAndWaitForCompletion<Operation>(Command);
                // Updated only after the send completes, so a failed send leaves Armed at its
                // previous mask.
                m_Armed = ToSet;
            }
            catch (Exception Ex)
            {
                m_Logger.Error(Ex);
                // The exception is handed to the context's Throw event rather than rethrown from
                // here; the finally block still writes the exit trace.
                m_InternalProxy.Context.Events.Throw(this, Ex);
            }
            finally
            {
                m_Logger.DebugFormat("/Interlocks.Set(): {0}", ToSet);
                m_InternalProxy.Context.Events.Debug(this, $"/Interlocks.Set(): {ToSet}");
            }
        }

        public void Set(AresAxes ToSet, int UnderrunLimit)
        {
            m_InternalProxy.Validate();

            try
            {
                m_Logger.DebugFormat("Interlocks.Set(): {0} = {1}", ToSet.ToString(), UnderrunLimit);
                m_InternalProxy.Context.Events.Debug(this, $"Interlocks.Set(): {ToSet}");

                var CommandData = new InterlockSetDataCommand()
                {
                    InstrumentID = 0
                };

                // Only the underrun limit for the given axis is added, keyed by the axis value;
                // Armed is not touched by this overload.
                CommandData.UnderrunLimits.Add((int)ToSet, UnderrunLimit);

                var Command = new Operation()
                {
                    sq0 = CommandData.ToString(),
                    go = 1
                };

                var Result = m_InternalProxy.Context.CommunicationChannel.SendAndWaitForCompletion<Operation>(Command);
            }
            catch (Exception Ex)
            {
                m_Logger.Error(Ex);
                m_InternalProxy.Context.Events.Throw(this, Ex);
            }
            finally
            {
                m_Logger.DebugFormat("/Interlocks.Set(): {0}", ToSet.ToString());
                m_InternalProxy.Context.Events.Debug(this, $"/Interlocks.Set(): {ToSet.ToString()}");
            }
        }
    }
}
