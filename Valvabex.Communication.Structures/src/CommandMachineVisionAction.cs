/*
 * Simulates a machine vision reader. Each subcommand gets the reply sV<index>/<result>; where the
 * result is a registry value named after the subcommand, read under the current camera side's key.
 * A fixed default is used when the key or value is missing or registry access fails. The current
 * side is static and shared by all instances; it starts at Front and flips whenever the last five
 * tray subcommands arrive as i, c, p, t, f in that order. The i subcommand combines both sides
 * into one deck-tray answer.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using Valvabex.Generics.Extensions;
using Valvabex.Communication.Structures;

namespace Valvabex.Communication.Structures {
    public class CommandMachineVisionAction {
        // Hack for testing
        static string _previosCommands = "";
        static string _side = "Front";

        public void ProcessMachineVisionCommand(MachineVisionCommand MachineVisionCommand, ref StringBuilder Results) {
            string subResult = "vision_response_error";
            // This is the sequence that flips the side. Its length, 5, is also the size of the
            // window of recent subcommands kept.
            string[] snapc = { "i", "c", "p", "t", "f" };
            switch (MachineVisionCommand.SubCommand) {
                case "ONLINE":
                case "OFFLINE":
                    subResult = GetResultFromRegisrty(MachineVisionCommand.SubCommand, "OK");
                    break;
                case "ONLINE?":
                case "l":
                case "d":
                case "s":
                case "VERSION":
                case "REBOOT":
                case "JOBBOOT":
                    subResult = GetResultFromRegisrty(MachineVisionCommand.SubCommand, "1");
                    break;
                case "i":
                case "c":
                case "p":
                case "t":
                case "f":
                    // The default is 25 characters: twelve 1s, twelve 0s and a final 1.
                    subResult = MachineVisionCommand.SubCommand == "i" ? AllOfDeckTray() : GetResultFromRegisrty(MachineVisionCommand.SubCommand, new string('1', 12) + new string('0', 12) + '1');
                    // Hack for testing
                    var newPrevious = _previosCommands + MachineVisionCommand.SubCommand;
                    // Keeps only the last five subcommand letters. Example: after p, i, c, p, t, f
                    // the window is icptf, which matches, so Front becomes Back and the window is
                    // emptied.
                    _previosCommands = newPrevious.Substring(Math.Max(0, newPrevious.Length - snapc.Length));
                    if (_previosCommands == (string.Concat(snapc))) {
                        _side = _side == "Front" ? "Back" : "Front";
                        _previosCommands = "";
                    }
                    break;
                default:
                    // The pattern is not anchored, so any subcommand containing f followed by two
                    // digits, such as f03, takes the eight-1 default. Other unknown subcommands
                    // answer vision_response_error.
                    if (Regex.Match(MachineVisionCommand.SubCommand, @"f\d{2}").Success)
                        subResult = GetResultFromRegisrty(MachineVisionCommand.SubCommand, new string('1', 8));
                    break;
            }

            Results.AppendSafe(string.Format("sV{0}/{1};", MachineVisionCommand.MachineVisionIndex, subResult));

        }
        /// <summary>
        /// All of the deck tray, from each side's answers: "&lt;front tray&gt;&lt;back tray&gt;/&lt;cartridges&gt;/&lt;plungers&gt;/&lt;tubes&gt;/&lt;foils&gt;",
        /// a tray '1' when "d" says it is seen, the others the first 24 characters of "c", "p", "t" and "f" of the
        /// front side followed by those of the back side (positions 1-24, 25-48).
        /// </summary>
        private string AllOfDeckTray() {
            string[] sides = { "Front", "Back" };
            // Each value is padded with 0 or cut to 24 characters. The 25-character default
            // therefore loses its last 1, and a value of 101 becomes 101 followed by 21 zeros.
            return string.Concat(sides.Select(side => GetResultFromRegisrty("d", "1", side)))
                + string.Concat(new[] { "c", "p", "t", "f" }.Select(name => "/" + string.Concat(sides.Select(side =>
                    GetResultFromRegisrty(name, new string('1', 12) + new string('0', 12) + '1', side).PadRight(24, '0').Substring(0, 24)))));
        }

        const string RegistryPath = "Software\\Valvabex\\Services\\MachineVision\\";
        private string GetResultFromRegisrty(string name, string defaultValue, string side = null) {
            var results = defaultValue;
            try {
                var cameraSide = side ?? _side;
                string path = RegistryPath + cameraSide;
                // Opens the 32-bit registry view of HKEY_LOCAL_MACHINE read-only. An explicit side
                // argument overrides the shared current side, and any exception leaves the default
                // in place.
                using (var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(path, false)) {
                    if (key == null)
                        return results;
                    results = key.GetValue(name, defaultValue) as string;
                }
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch (Exception) {
                //silently fail(as always)
            }
            return results;
        }
    }
}
