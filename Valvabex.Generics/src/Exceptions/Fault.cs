/*
 * Turns exceptions into a serializable WCF fault detail and back. The Fault constructor sorts the
 * cause into a FaultType and wraps it in a TimeStampedException. On the service side,
 * FaultExceptions throws that detail inside FaultException<Fault>. On the client side, it rebuilds
 * the carried exception from the detail and throws it.
 */
using System;
using System.Runtime.Serialization;
using System.Security;
using System.ServiceModel;
using log4net;

namespace Valvabex.Generics.Exceptions
{
    /// <summary>
    /// Detail of a WCF fault: the kind of failure and the exception that caused it.
    /// </summary>
    [DataContract(Namespace = "")]
    public class Fault
    {
        public Fault() { }

        public Fault(Exception Cause)
        {
            Validations.NotNull(Cause, "Cause");
            Type = TypeOf(Cause);
            Exception = new TimeStampedException(Cause);
        }

        [DataMember]
        public FaultType Type { get; set; }

        [DataMember]
        public TimeStampedException Exception { get; set; }

        /// <summary>
        /// With no wrapped exception, the message falls back to the enum name, such as "Unknown".
        /// </summary>
        public string Message { get { return Exception == null ? Type.ToString() : Exception.Message; } }

        /// <summary>The exception the fault carries, rebuilt with its type and attached data.</summary>
        public Exception ToException()
        {
            return Exception == null ? new Exception(Message) : Exception.ToException(true);
        }

        /// <summary>
        /// Checks run in order and the first match wins, so derived types take their base's
        /// category: ArgumentNullException gives Argument, and FaultException, being a
        /// CommunicationException, gives Communication.
        /// </summary>
        public static FaultType TypeOf(Exception Cause)
        {
            if (Cause is ArgumentException) return FaultType.Argument;
            if (Cause is SecurityException || Cause is UnauthorizedAccessException) return FaultType.Security;
            if (Cause is TimeoutException || Cause is CommunicationException || Cause is System.IO.IOException) return FaultType.Communication;
            if (Cause is InvalidOperationException || Cause is NotSupportedException) return FaultType.Operation;
            return FaultType.Unknown;
        }
    }

    /// <summary>
    /// Service side: turns exceptions into FaultException&lt;Fault&gt;; client side: turns the
    /// fault back into the exception it carries.
    /// </summary>
    public static class FaultExceptions
    {
        public static void ThrowAsFault(Exception Cause)
        {
            var Detail = new Fault(Cause);
            // The reason text matches Message, so clients that read only the reason still see the
            // cause.
            throw new FaultException<Fault>(Detail, new FaultReason(Detail.Message));
        }

        public static void LogAndThrowAsFault(ILog Logger, Exception Cause)
        {
            // A null Logger only skips logging; the fault is thrown either way.
            if (Logger != null) Logger.Error(Cause.Message, Cause);
            ThrowAsFault(Cause);
        }

        public static void ThrowAsException(Fault Detail)
        {
            throw Validations.NotNull(Detail, "Detail").ToException();
        }

        public static void LogAndThrowAsException(ILog Logger, Fault Detail)
        {
            // A null Detail skips logging and goes on to the null check in ThrowAsException.
            if (Logger != null && Detail != null) Logger.ErrorFormat("Fault ({0}): {1}", Detail.Type, Detail.Message);
            ThrowAsException(Detail);
        }
    }
}
