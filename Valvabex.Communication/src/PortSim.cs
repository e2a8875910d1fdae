/*
 * Extends the loopback port into a stateful instrument simulator. Written packets are parsed with
 * the same pattern, actions go to a CommandAction that tracks busy and abort state, and queries
 * return its results. A pending exception armed through SetNextException makes ordinary actions
 * return -1 and ordinary queries answer -1. It stays until an EXCP action whose parameters contain
 * code=0 clears it. Unlike the base class, replies are raised without FrameEnd characters.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

using Valvabex.Generics;
using Valvabex.Communication.Structures;

using log4net;

namespace Valvabex.Communication
{
    public class PortSim : PortLoopback
    {
        Regex m_packetInspector = new Regex(@"^.([0-9]+)([!?$]+)([A-Z]+)[ ]*(.*)$", RegexOptions.IgnoreCase);
        CommandAction cmdAction = new CommandAction();
        Random m_randGen = new Random(DateTime.Now.Millisecond);
        /// <summary>
        /// Set when a RES query finds the simulator idle and appends the success notification. The
        /// next RES then reports 1, and any action or session command clears the flag.
        /// </summary>
        bool m_wasPreviousOperationResAndReady=false;


        Structures.IOException m_NextExc;

        private string EvaluateSessionCommand(string commandType, string transactionID, string operation, string parameters)
        {
            // HSESS becomes "ISESS_s_f", so transaction 5 replies "5$ISESS_s_f". Any other
            // operation only has its first letter replaced with I.
            string responseCommand = "I" + operation.Substring(1);
            if (operation == "HSESS")
                responseCommand += "_s_f";
            m_wasPreviousOperationResAndReady = false;
            return string.Format("{0}{1}{2}", transactionID, commandType, responseCommand);
        }

        internal override void Write(Packet toWrite)
        {
            lock (m_packetInspector)
            {
                Match matches = m_packetInspector.Match(toWrite.Buffer);

                string transactionID = matches.Groups[1].Value;
                string commandType = matches.Groups[2].Value;
                string operation = matches.Groups[3].Value;
                string parameters = matches.Groups[4].Value;
                string Reply = "";
                switch (commandType)
                {
                    // Action
                    case "!":
                        if (operation == "EXCP")
                        {
                            var exceptReply = ProcessExcpCommand(parameters);
                            Reply = string.Format("{0}{1}", transactionID, exceptReply);
                        }
                        else
                        {
                            var result = ProcessCommand(parameters);
                            Reply = string.Format("{0}{1}", transactionID, result);
                        }
                        m_wasPreviousOperationResAndReady = false;
                        break;

                    // Request
                    case "?":
                        {
                            string format = "{0}{1} r={2}";
                            // The query result is computed before any branch is chosen, so a
                            // request that ends up answered with -1 has still run ProcessQuery.
                            var resultC = ProcessQuery(operation);
                            // While an exception is pending, every request except EXCP answers
                            // "-1". Any operation other than OPMODE, RES or EXCP leaves Reply
                            // empty, so an empty frame is raised.
                            if (m_NextExc != null && operation != "EXCP") //Do Clear Back Operation 
                            {
                                Reply = string.Format("{0}{1}", transactionID, "-1");

                            }
                            else if (operation == "OPMODE")
                            {
                                Reply = string.Format("{0}{1}", transactionID, resultC);
                            }
                            else if (operation == "RES")
                            {

                                string rand;
                                // Trace from idle: the first RES appends the success notification,
                                // sets the flag and answers 0, and the second RES sees the flag
                                // and answers 1. A busy action with no result yet also answers 1.
                                if ((cmdAction.IsBusy && String.IsNullOrEmpty(resultC)) || m_wasPreviousOperationResAndReady )
                                {
                                    rand = "1"; //completion and ready notification
                                }
                                else
                                {
                                    if (!cmdAction.IsBusy)
                                    {
                                        var stat = new ControlNotificationCommand();
                                        stat.Notification = ControlNotification.Success;
                                        resultC += stat.ToString() + ";";
                                        m_wasPreviousOperationResAndReady = true;
                                    }
                                    rand = "0"; //completion notification only

                                }

                                Reply = string.Format(format, transactionID, rand, resultC);
                            }
                            else if (operation == "EXCP")
                            {
                                // Reports the pending exception's code and text, or "code=0 s= "
                                // when none is pending.
                                Reply = string.Format("{0}0 {1}", transactionID, resultC);
                            }
                        }
                        
                        break;

                    // Action with Session command
                    case "$":
                        Reply = EvaluateSessionCommand(commandType, transactionID, operation, parameters);
                        break;

                    // Invalid
                    default:
                        throw new InvalidOperationException("Invalid packet format, aborting");
                }

                byte[] data = System.Text.Encoding.ASCII.GetBytes(Reply);
                OnFrameReceived(data, 0, data.Length);
            } //lock
        } //Write(ByteBuffer toWrite)

        /// <summary>
        /// Returns -1 while an exception is pending. Parameters starting with go abort the running
        /// action and return 1 without any parsing.
        /// </summary>
        public int ProcessCommand(string parameters)
        {
            if (m_NextExc != null)
                return -1;

            // Exceptional case
            if (parameters.StartsWith("go"))
            {
                 cmdAction.Abort = true;
                 cmdAction.IsBusy = false;
                 return 1;
            }
            
            CommandParser parser = new CommandParser();
          

            // Group 2 is greedy up to the last space after the =. So "c=ABC 1" yields ABC, and
            // "c=A B C" yields "A B".
            string pattern = @"(.+)=(.+) (.+)";
            Match regEx = Regex.Match(parameters, pattern, RegexOptions.IgnoreCase);
            // Text that does not match throws, and the exception leaves Write without raising any
            // frame.
            if (!regEx.Success)
                throw new ArgumentException("Not a valid command", parameters);


            string command = regEx.Groups[2].Value;  //@"ASEAA 01.10 DP017 ()";

            string modifyCommand = parser.ProcessCommand(command);

            return cmdAction.ProcessCommand(modifyCommand);
           

        }

        private int ProcessExcpCommand(string parameter)
        {
            // Parameters containing code=0 clear the pending exception and answer 1. Any other
            // parameters leave it armed and answer 0.
            if (parameter.Contains("code=0"))
            {
                m_NextExc = null;
                return 1;
            }

            return 0;
        }


        private string ProcessQuery(string operation)
        {
            if (operation == "EXCP")
            {
                if (m_NextExc == null)
                    return "code=0 s= ";

                short code = ((Structures.EXCP)m_NextExc).code;
                string s = ((Structures.EXCP)m_NextExc).s;

                return "code=" + code + " s=" + s;
            }


            return cmdAction.ProcessQuery(operation);
        }

        public override string Name
        {
            get
            {
                return "PortSim";
            }
        }

        /// <summary>
        /// Arms a simulated fault that the next commands and queries report. Passing null disarms
        /// it at once.
        /// </summary>
        public void SetNextException(Structures.IOException NextExc)
        {
            m_NextExc = NextExc;
        }

    } //PortSim class
} //Valvabex.Communication
