using System;
using System.Text;
using System.Text.RegularExpressions;
using Valvabex.Generics.Extensions;

namespace Valvabex.Communication.Structures
{
    public class CommandPeripheralAction
    {
        /// <summary>
        /// The pump position persists across commands for the life of this instance.
        /// </summary>
        private int currentLoc;

        public void ProcessPeripheralCommand(PeripheralSendCommand cmd, ref StringBuilder Results)
        {
            //match a pump command such as "1A100R"
            string pattern = @"^""(\d)([A-Za-z?][\d+]*)*R""$";

            // The command text must include its surrounding double quotes. The pump form is tried
            // first. Text matching neither form throws.
            Match tecanMatch = Regex.Match(cmd.FWCommand, pattern);
            if (Regex.Match(cmd.FWCommand, pattern).Success)
            {
                ProcessTecanCommand(tecanMatch, cmd, Results);
                return;
            }
            // slider match "0ho"
            pattern = @"^""(\d)([a-z0-9]{2})([0-9a-fA-F]*)""$";
            // Slider form: port digit, two-character code, then optional hex parameters.
            Match ell9Match = Regex.Match(cmd.FWCommand, pattern);
            if (Regex.Match(cmd.FWCommand, pattern).Success)
            {
                ProcessEll9Slider(ell9Match, cmd, Results);
                return;
            }
            throw new Exception("regular expression doesn't match");
        }

        private void ProcessEll9Slider(Match match, PeripheralSendCommand cmd, StringBuilder results)
        {
            /*
             * Need :
             * ho - home
             * ma - move absolute (XXX)
             * i1 - set minimum pos (esd), max pos (motor steps), home offset (offset from hardware detect), pos per 10 mm, ramp dampening, switch action(00 halt 01 latch),recovery steps,checksum
             * */

            string portNum = match.Groups[1].Value;
            string ell9Code = match.Groups[2].Value;
            string ell9Param = match.Groups[3].Value;
            string result;

            switch (ell9Code)
            {
                case "ho":
                   // Homing reports position zero as eight hex digits.
                   result  = "/" + portNum + "PO00000000";
                    break;

                case "ma":
                    // Move absolute echoes the requested position as the reported one.
                    result = "/" + portNum + "PO" + ell9Param;
                    break;

                case "i1": // Set all params for sliders (not told which is which)
                    //Is an arbitrary return of OK so should be safe. Useful if it's blocking the simulator for too long - no problems yet with initialzation or within pipetter protocol.
                    result = "/" + portNum + "I110080" + "EFFFFFFFF" + "00" + "AF" + "0092";
                    break;


                default:
                    // Unknown slider codes still reply, with an empty body: "dS<port>/<portNum>"
                    // is not sent, only "dS<port>;".
                    result = "";
                    break;
            }
            BuildResultString(cmd.SerialPortNo, result, ref results);
        }

        private void ProcessTecanCommand(Match match, PeripheralSendCommand cmd, StringBuilder Results)
        {
            // Each capture is one letter or '?' followed by digits or '+', such as "A100" or "?".
            foreach (Capture capture in match.Groups[2].Captures)
            {
                string code = capture.Value.Substring(0, 1);
                int data = 0;
                // Without digits, as in "?", data stays 0.
                if (capture.Value.Length > 1) data = int.Parse(capture.Value.Substring(1));

                // Results is cleared for every capture, so only the reply to the last one remains.
                // "1A100D20?R" leaves "dS<port>/`80;".
                Results.ClearSafe();
                switch (code)
                {
                    case "A":
                        this.currentLoc = data;
                        BuildResultString(cmd.SerialPortNo, "/`", ref Results);
                        break;
                    case "P":
                        this.currentLoc += data;
                        BuildResultString(cmd.SerialPortNo, "/`", ref Results);
                        break;
                    case "D":
                        this.currentLoc -= data;
                        BuildResultString(cmd.SerialPortNo, "/`", ref Results);
                        break;
                    case "?":
                        BuildResultString(cmd.SerialPortNo, "/`" + currentLoc, ref Results);
                        break;
                    default:
                        BuildResultString(cmd.SerialPortNo, "/`", ref Results);
                        break;
                }
            }
        }

       
        private void BuildResultString(int serialPortNumber, String result, ref StringBuilder Results)
        {
            // Reply layout: "dS", serial port number, result, then ';'.
            Results.AppendSafe("dS" + serialPortNumber + result + ";");
        }
    }
}
