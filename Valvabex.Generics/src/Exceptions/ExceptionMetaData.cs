/*
 * Holds named detail values about an exception as a parameter list, keyed by the text of
 * ExceptionMetaDataType members. Typed properties read through Get, which converts the stored
 * value to the property's type, and write through Set under the same key. The Exception
 * constructor first fills the list from Exception.Data. It then records the exception's type name
 * and, only when the data carried none, its full text as the stack trace. ToString prints the
 * entries line by line.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Valvabex.Generics.Extensions;

namespace Valvabex.Generics.Exceptions
{
    /// <summary>
    /// Details attached to an exception, kept under the ExceptionMetaDataType names so that they
    /// travel in Exception.Data (AttachData) and come back from it (ImportDictionary).
    /// </summary>
    [Serializable]
    [CollectionDataContract(Namespace = "")]
    [KnownType(typeof(ExceptionMetaDataOrigin))]
    public class ExceptionMetaData : ParameterList
    {
        public ExceptionMetaData() { }

        protected ExceptionMetaData(SerializationInfo Info, StreamingContext Context) : base(Info, Context) { }

        /// <summary>Reads what was attached to the exception, with its full type name and stack trace.</summary>
        public ExceptionMetaData(Exception Source)
        {
            Validations.NotNull(Source, "Source");
            this.ImportDictionary<ExceptionMetaDataType>(Source.Data);
            // Any FullTypeName that came in through Data is replaced with the runtime type of
            // Source.
            FullTypeName = Source.GetType().FullName;
            // Source.ToString() gives the type, message, stack trace and inner exceptions, so that
            // text stands in when Data held no trace.
            if (FullStackTrace == null)
                FullStackTrace = Source.ToString();
        }

        private T Get<T>(ExceptionMetaDataType Type)
        {
            IParameter P;
            // A missing key, a null parameter or a null value all give default(T): null for
            // strings and int?, and DateTime.MinValue for TimeStamp.
            if (!TryGetValue(Type.ToString(), out P) || P == null || P.Value == null)
                return default(T);
            // For int? the value is converted to int and the boxed int is then cast to int?, which
            // unboxing allows. For every non-nullable T, To is T itself.
            var To = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Parameter.ConvertTo(P.Value, To);
        }

        private void Set(ExceptionMetaDataType Type, object Value)
        {
            // The key is the enum member's name, the same text Get looks up, so a value set here
            // reads back through the matching property.
            AddAsParameter(Type.ToString(), Value);
        }

        public DateTime TimeStamp { get { return Get<DateTime>(ExceptionMetaDataType.TimeStamp); } set { Set(ExceptionMetaDataType.TimeStamp, value); } }
        public string FullStackTrace { get { return Get<string>(ExceptionMetaDataType.FullStackTrace); } set { Set(ExceptionMetaDataType.FullStackTrace, value); } }
        public string FullTypeName { get { return Get<string>(ExceptionMetaDataType.FullTypeName); } set { Set(ExceptionMetaDataType.FullTypeName, value); } }
        public ExceptionMetaDataOrigin Origin { get { return Get<ExceptionMetaDataOrigin>(ExceptionMetaDataType.Origin); } set { Set(ExceptionMetaDataType.Origin, value); } }
        public string CommandName { get { return Get<string>(ExceptionMetaDataType.CommandName); } set { Set(ExceptionMetaDataType.CommandName, value); } }
        public string ExceptionCode { get { return Get<string>(ExceptionMetaDataType.ExceptionCode); } set { Set(ExceptionMetaDataType.ExceptionCode, value); } }
        public string ProtocolName { get { return Get<string>(ExceptionMetaDataType.ProtocolName); } set { Set(ExceptionMetaDataType.ProtocolName, value); } }
        public string Script { get { return Get<string>(ExceptionMetaDataType.Script); } set { Set(ExceptionMetaDataType.Script, value); } }
        public int? FirmwareExceptionCode { get { return Get<int?>(ExceptionMetaDataType.Firmware_ExceptionCode); } set { Set(ExceptionMetaDataType.Firmware_ExceptionCode, value); } }
        public int? IOPortNumber { get { return Get<int?>(ExceptionMetaDataType.IO_PortNumber); } set { Set(ExceptionMetaDataType.IO_PortNumber, value); } }
        public int? IOPortOutputID { get { return Get<int?>(ExceptionMetaDataType.IO_PortOutputID); } set { Set(ExceptionMetaDataType.IO_PortOutputID, value); } }
        public int? MotionAxisID { get { return Get<int?>(ExceptionMetaDataType.Motion_AxisID); } set { Set(ExceptionMetaDataType.Motion_AxisID, value); } }
        public int? AuthenticationErrorCode { get { return Get<int?>(ExceptionMetaDataType.Authentication); } set { Set(ExceptionMetaDataType.Authentication, value); } }

        /// <summary>One "name: value" line per entry.</summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // P pairs a key with its parameter, and only entries with a null parameter are
            // skipped. A parameter holding a null value still prints as the name and a colon with
            // nothing after it.
            foreach (var P in this.Where(P => P.Value != null))
                sb.AppendLine(string.Format("{0}: {1}", P.Key, P.Value.Value));
            return sb.ToString();
        }
    }
}
