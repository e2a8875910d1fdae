/*
 * Simulates an instrument in-process by answering each written packet at once with a canned reply,
 * which it raises as a received frame. The port is flagged Virtual, so PortFactory creates a fresh
 * instance for each lookup. Its lifecycle methods only toggle status flags and touch no hardware.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

using Valvabex.Generics;
using Valvabex.Communication;

namespace Valvabex.Communication
{
    public class PortLoopback : Port
    {
        /// <summary>
        /// After one leading character, the pattern captures the transaction digits, the command
        /// type characters, the operation letters and the remaining parameters. For example,
        /// "x12$ABC" yields 12, $, ABC and an empty remainder.
        /// </summary>
        Regex PacketInspector = new Regex(@"^.([0-9]+)([!?$]+)([A-Z]+)[ ]*(.*)$", RegexOptions.IgnoreCase);
        private const string FormatReplySuccess = "{0}0";
        private const string FormatReplyComplete = "{0}0 go=0";

        public PortLoopback()
            : base(new PortParameters())
        {
            // The Virtual flag is what makes PortFactory.TryGetValue call Activator.CreateInstance
            // for this type instead of sharing the registered object.
            this.Attributes |= PortAttributes.Virtual;
            this.Name = "NULL";
        }

        #region IPort Members

        public override PortParameters Parameters
        {
            get { return InitParameters; }
        }

        public override PortStatusIO StatusIO
        {
            get
            {
               return  PortStatusIO.Idle;
            }
        }

        public override void Initialize()
        {
            Status |= PortStatus.Initialized;
        }

        public override void Configure()
        {
        }

        public override void Open()
        {
            Status |= PortStatus.Opened;
        }

        public override void Close()
        {
            // Assigning Unset clears every flag, Initialized included, so the next GetByName runs
            // Initialize again before Open.
            Status = PortStatus.Unset;
        }

        internal override void Write(Packet ToWrite)
        {
            // The lock on the pattern object serializes writes on one instance.
            lock
            (PacketInspector)
            {
                // A packet that does not match leaves every group empty, so CommandType is empty
                // and the default case throws. A type such as "!!" also reaches default, because
                // group 2 can capture several characters.
                Match matches = PacketInspector.Match(ToWrite.Buffer);

                string TransactionID = matches.Groups[1].Value;
                string CommandType = matches.Groups[2].Value;
                string Operation = matches.Groups[3].Value;
                string Parameters = matches.Groups[4].Value;


                string Reply = ToWrite.Buffer;
                switch (CommandType)
                {
                    // Action
                    case "!":
                        Reply = string.Format(FormatReplySuccess, TransactionID);
                        break;

                    // Request
                    case "?":
                        Reply = string.Format(FormatReplyComplete, TransactionID);
                        break;

                    // Action with Session command
                    case "$":
                        // The first operation letter is replaced with I, so transaction 12 with
                        // operation ABC replies "12$IBC".
                        string responseCommand = "I" + Operation.Substring(1);
                        Reply = string.Format("{0}{1}{2}", TransactionID, CommandType, responseCommand);
                        break;

                    // Invalid
                    default:
                        throw new InvalidOperationException("Invalid packet format, aborting");
                }

                // FrameEnd is appended so the reply reaches the receive path as a complete frame.
                byte[] data = System.Text.Encoding.ASCII.GetBytes(Reply + new string(FrameEnd));
                OnFrameReceived(data, 0, data.Length);
            } //lock
        } //Write(Packet ToWrite)

        public override string Name
        {
            get;
            protected set;
        }

        public override string ClassName
        {
            get
            {
                return "Virtual";
            }
        }
        #endregion
        public override void Flush()
        {
        }
    }

}
