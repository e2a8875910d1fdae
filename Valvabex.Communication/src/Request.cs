using System;
using System.Text;

namespace Valvabex.Communication
{
    /// <summary>
    /// Base for outgoing messages; the derived Formatter decides how the transaction number and
    /// text are joined.
    /// </summary>
    public abstract class Request : ChannelMessage, Valvabex.Generics.IFormattable<string>
    {
        protected Request (string Message) : base (Message) {}

        public abstract string Formatter { get; }

        /// <summary>
        /// Formats the base class message by applying formatting specific
        /// to the derived requests
        /// </summary>
        /// <returns></returns>
        public virtual string Format()
        {
            StringBuilder result = new StringBuilder();

            // Formatter receives the transaction ID as argument 0 and the message as argument 1.
            result.AppendFormat(Formatter, TransactionID, this.Message);

            return result.ToString();
        }

        /// <summary>
        /// The arguments are ignored; the output depends only on this request.
        /// </summary>
        public string Format(object[] Arguments)
        {
            return Format();
        }
    }
}
