/*
 * Walks inner-exception chains, and stores or reads metadata in an exception's Data dictionary
 * keyed by the text name of an ExceptionMetaDataType value. FormatVerbose combines the message,
 * the ExceptionMetaData text built from the exception, and the stack trace.
 */
using System;
using System.Text;
using Valvabex.Generics.Exceptions;

namespace Valvabex.Generics.Extensions
{
    /// <summary>
    /// Utility extensions class for <see cref="Exception"/>
    /// </summary>
    public static class ExtensionsException
    {
        /// <summary>
        /// Returns a 'friendly' Message from the actual exception.
        /// </summary>
        public static string GetInnerMostMessage(this Exception ToExtend)
        {
            // Follows InnerException links to the last one; an exception with no inner exception
            // returns its own message.
            var lFriendlyException = ToExtend;
            while (lFriendlyException.InnerException != null)
                lFriendlyException = lFriendlyException.InnerException;

            return lFriendlyException.Message;
        }

        public static Exception GetInnerMostException(this Exception ToExtend)
        {
            var lFriendlyException = ToExtend;
            while (lFriendlyException.InnerException != null)
                lFriendlyException = lFriendlyException.InnerException;

            return lFriendlyException;
        }

        public static void AttachData(this Exception ToExtend, ExceptionMetaData MetaData)
        {
            // ExceptionMetaData writes its own entries into the exception's Data.
            MetaData.ExportIntoDictionary(ToExtend.Data);
        }

        public static void AttachData(this Exception ToExtend, ExceptionMetaDataType Type, object Value)
        {
            string lType = Type.ToString();
            // An existing key is overwritten instead of added, since Add throws on a duplicate
            // key.
            if (ToExtend.Data.Contains(lType))
                ToExtend.Data[lType] = Value;
            else
                ToExtend.Data.Add(lType, Value);
        }

        public static T TryGetData<T>(this Exception ToExtend, ExceptionMetaDataType Type)
        {
            string lType = Type.ToString();
            // Missing keys give default(T); a stored value of another type makes the cast throw
            // InvalidCastException.
            if (ToExtend.Data.Contains(lType))
                return (T)ToExtend.Data[lType];
            return default(T);
        }

        public static void AttachTimeStamp(this Exception ToExtend, DateTime TimeStamp)
        {
            AttachData(ToExtend, ExceptionMetaDataType.TimeStamp, TimeStamp);
        }

        public static DateTime TryGetTimestamp(this Exception ToExtend)
        {
            // With no timestamp attached, this is DateTime.MinValue, the default of DateTime.
            return TryGetData<DateTime>(ToExtend, ExceptionMetaDataType.TimeStamp);
        }

        /// <summary>
        /// Format stack trace verbosely.
        /// </summary>
        public static string FormatVerbose(this Exception ToExtend)
        {
            var sb = new StringBuilder();
            // Lines are the message, the metadata text, then the stack trace, which is an empty
            // line for an exception that was never thrown.
            sb.AppendLine(ToExtend.Message);

            var metaData = new ExceptionMetaData(ToExtend);
            sb.AppendLine(metaData.ToString());
            sb.AppendLine(ToExtend.StackTrace);
            return sb.ToString();
        }
    }
}
