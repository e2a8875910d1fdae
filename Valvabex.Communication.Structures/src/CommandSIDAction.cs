using System;
using System.Collections.Generic;
using System.Text;
using Valvabex.Generics.Extensions;

namespace Valvabex.Communication.Structures
{
    public static class CommandSIDAction
    {
        /// <summary>
        /// Static state shared by every caller for the process lifetime. Chips 0 and 1 exist from
        /// the start.
        /// </summary>
        static Dictionary<int, Chip> sidChips;
        static CommandSIDAction()
        {
            // Add a couple of default SID chip to the dictionary
            sidChips = new Dictionary<int, Chip>();

            Chip s0 = new Chip();
            s0.ROM = "ROM143";
            s0.index = 0;
            // Pages 0 to 79. Page 0 is preloaded here.
            s0.Payload = new string[80]; //max num pages
            s0.Payload[0] = "20000,143279,2".ToHex();

            Chip s1 = new Chip();
            s1.ROM = "ROM243";
            s1.index = 1;
            s1.Payload = new string[80];
            s1.Payload[0] = "20000,143279,2".ToHex();

            sidChips.Add(0, s0);
            sidChips.Add(1, s1);
        }


        public static void ProcessSIDCommand(SIDCommand sidCommand, ref StringBuilder Results)
        {
            int fwCode = sidCommand.FWCode;

            // FW codes other than 0 to 3, and every write, produce no reply.
            switch (fwCode)
            {

                case 0:
                    // SID Read ROM
                    if (sidChips.ContainsKey(sidCommand.ChipIndex))
                    {
                        string strRet = sidChips[sidCommand.ChipIndex].ROM;
                        BuildResultString(sidCommand, strRet, ref Results);
                    }
                    else
                    {
                        // An unknown chip gets a reply with empty data rather than an exception.
                        BuildResultString(sidCommand, string.Empty, ref Results);
                    }
                    break;
                case 1:
                    // SID Write
                    Chip chp;
                    if (sidChips.ContainsKey(sidCommand.ChipIndex))
                    {
                        chp = sidChips[sidCommand.ChipIndex];
                        // Writes to an existing chip only reach pages 1 to 79, so page 0 keeps its
                        // content.
                        if(sidCommand.PageNumber >= 1 && sidCommand.PageNumber < chp.Payload.Length) 
                        {
                            // pageNumber == 0 for writing rom
                            chp.Payload[sidCommand.PageNumber] = sidCommand.NVSContent;
                        }
                        chp.ROM = sidChips[sidCommand.ChipIndex].ROM;
                        chp.index = sidCommand.ChipIndex;
                        sidChips[sidCommand.ChipIndex] = chp;
                    }
                    else
                    {
                        // if not on Simulator protocol we may need to create that chip
                        // we can't create the ROM, but we can write the other stuff
                        // This occurs in Capsule where we write to a chip not yet detected in Simulator

                        chp = new Chip();
                        // A chip created by a write gets a fixed ROM name, since the ROM itself
                        // cannot be written. On this path page 0 can be written.
                        chp.ROM = "SimulatorROM43";
                        chp.index = sidCommand.ChipIndex;
                        chp.Payload = new string[80];
                        if (sidCommand.PageNumber >= 0 && sidCommand.PageNumber < chp.Payload.Length)
                        {
                            chp.Payload[sidCommand.PageNumber] = sidCommand.NVSContent;
                        }
                        sidChips.Add(sidCommand.ChipIndex,chp);

                    }
                    break;
                case 2:
                    // SID Read Page
                    if (sidChips.ContainsKey(sidCommand.ChipIndex))
                    {
                        string[] payload = sidChips[sidCommand.ChipIndex].Payload;
                        // A page number out of range gives empty data. A page never written is
                        // null, which also concatenates as empty.
                        string strRet = (sidCommand.PageNumber >= 0 && sidCommand.PageNumber < payload.Length)
                            ? payload[sidCommand.PageNumber]
                            : string.Empty;
                        BuildResultString(sidCommand, strRet, ref Results);
                    }
                    else
                    {
                        BuildResultString(sidCommand, string.Empty, ref Results);
                    }
                    break;
                case 3:
                    // SID Status
                    // stubbed implementation, we just return back ready always now:
                    BuildResultString(sidCommand, (int)1, ref Results);
                    break;
            
            }
     
        }

        /// <summary>
        /// Builds the result string(s) depending on the command and their labels.
        /// </summary>
        private static void BuildResultString(SIDCommand command, Object sidData, ref StringBuilder Results)
        {
            // logical label required, other parameters just echoed
            // sD[Chip Index]A[Label]B[Page Number]C[FW Code]/[Data];
            string resultStr = "sD" + command.ChipIndex + "A" + command.Label + "B" + command.PageNumber + "C" + command.FWCode + "/" + sidData + ";";
            // Chip 0, label 5, page 2, code 2 and data "x" give "sD0A5B2C2/x;".
            Results.AppendSafe(resultStr);
        }
    }
}
