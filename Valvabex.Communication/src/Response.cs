using System;
using System.Linq;
using System.Text.RegularExpressions;
using log4net;
using Valvabex.Generics;

namespace Valvabex.Communication
{
    /// <summary>
    /// Response message structure extracted from response
    /// </summary>
    public class Response : ChannelMessage
    {
        #region members

        /// <summary>
        /// Interior Logging instance specific to this class this class
        /// </summary>
        private readonly ILog m_Logger = Log.Initialize();
        /// <summary>
        /// Groups: four-digit transaction ID, optional status such as "-1" or "$", then the
        /// remaining fields. For example, "0007-1 ERR" gives ID 7, status "-1" and fields "ERR".
        /// </summary>
        private readonly Regex m_Regex = new Regex(@"^[:]*(\d{4})([-]*[012$]*)[\s]*(.*)$", RegexOptions.Compiled);

        /// <summary>
        /// Contains the response status code
        /// </summary>
        private ResponseStatus m_Status = ResponseStatus.Unknown;

        /// <summary>
        /// Sets when the session response message is detected
        /// </summary>
        private bool m_SessionResponse;

        #endregion

        #region constructors

        /// <summary>
        /// Parsing runs in the constructor, so Owner must be set first; the "$" status reads the
        /// owner's parameters.
        /// </summary>
        public Response(Channel Owner, string Message) : base(Message)
        {
            this.Owner = Owner;
            ParseResponse(Message);
        }

        public Response (Response Other) : base (Other)
        {
        	Owner= Other.Owner;
        	ParseResponse(Message);
        }

        #endregion

        #region methods

        /// <summary>
        /// Defaults are set first, so a message that does not match leaves ID 0, Completed and
        /// empty fields rather than throwing.
        /// </summary>
        private void ParseResponse(string Message)
        {
            try
            {
                TransactionID = 0;
                m_Status = ResponseStatus.Completed;
                Fields = string.Empty;

                Match match = m_Regex.Match(Message);

                if (!match.Success)
                {
                    return;
                }

                // Exactly four digits, so the value is always between 0 and 9999.
                TransactionID = (uint)Convert.ToInt32(match.Groups[1].Value);

                // A missing status keeps the Completed default.
                if (!string.IsNullOrWhiteSpace(match.Groups[2].Value))
                {
                    m_Status = ParseStatus(match.Groups[2].Value);
                }

                if (!string.IsNullOrWhiteSpace(match.Groups[3].Value))
                {
                    Fields = match.Groups[3].Value;
                }
            }
            catch (Exception ex)
            {
                m_Logger.ErrorFormat(Message, ex);

                throw new ArgumentException("Message frame is invalid", "Message", ex);
            }
        }

        /// <summary>
        /// Parses the string which contains the responses status
        /// identifier into the proper enumerable value
        /// Override this method when needed to parse alternative values
        /// </summary>
        /// <param name="Status"></param>
        /// <returns></returns>
        protected virtual ResponseStatus ParseStatus(string Status)
        {
            // Only exact strings map; a sequence such as "-0" or "12" that the pattern allows
            // becomes Unknown.
            switch (Status)
            {
                case "-1":
                    return ResponseStatus.Aborted;
                case "0":
                    return ResponseStatus.Completed;
                case "1":
                    return ResponseStatus.InProgress;
                case "2":
                    return ResponseStatus.Rejected;
                case "$":
                    m_SessionResponse = true;
                    // any session responses concerning transaction ID's in the standard channel range are always success
                    if (TransactionID < Owner.Parameters["ChannelTransactionIDStandardRange"].AsInt)
                    {
                        return ResponseStatus.Completed;
                    }
                    break;
                default:
                    return ResponseStatus.Unknown;
            }
            return ResponseStatus.Aborted;
        }

        /// <summary>
        /// Attempts to map the response frame (Response Field) into the
        /// message structure Message.
        /// </summary>
        /// <param name="Target"></param>
        /// <returns></returns>
        protected virtual ResponseStatus ParseAs(object Target)
        {
            try
            {
                if (Status == ResponseStatus.Completed)
                {
                    MessageReader reader = new MessageReader(Fields);
                    reader.ReadFields(Target);
                }
            }
            catch (Exception ex)
            {
                m_Logger.ErrorFormat("Failure parsing '{0}':{1}", this.Message, ex.Message);

                throw;
            }

            return Status;
        }

        #endregion

        #region properties

        /// <summary>
        /// Contains the response fields extracted from the validated
        /// response instance
        /// </summary>
        public string Fields { get; private set; }

        public ResponseStatus Status
        {
            get { return m_Status; }
        }

        /// <summary>
        /// Identifies when the response is a session response
        /// </summary>
        public bool IsSession
        {
            get { return m_SessionResponse; }
        }

        /// <summary>
        /// Returns true when the current response instance indicates that a timeout exception has occurred
        /// </summary>
        public bool IsSessionTimeout
        {
            get 
            { 
                // Fields is never null after parsing, so this check cannot throw.
                return m_SessionResponse && Fields.Contains("ITIME");
            }
        }
        #endregion
    }
}
