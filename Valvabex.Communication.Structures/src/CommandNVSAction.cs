/*
 * Simulates non-volatile storage as a dictionary keyed by the string form of a section and index
 * pair. The constructor seeds three entries. ProcessNVSSetDataCommand then does one of three
 * things depending on the command: it resets the store, answers a read with
 * sN<section>I<index>/<data>;, or stores a written value without any reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valvabex.Generics.Extensions;

namespace Valvabex.Communication.Structures
{
    public class CommandNVSAction
    {

        // Key => NVSID.ToString(), Value => NVS-Data
        private Dictionary<string, object> NVSDataDictionary = new Dictionary<string, object>();

        public CommandNVSAction()
        {
            // Initial NVS data(wash code)
            NonVolatileStorageID tempNVSID = new NonVolatileStorageID();
            tempNVSID.Section = Section.InstrumentVariables;
            tempNVSID.Index = 0;
            // "SimulatorSN?"
            this.NVSDataDictionary.Add(tempNVSID.ToString(), "U2ltdWxhdG9yU04_");

            // Initial NVS data(short wash code)
            NonVolatileStorageID tempNVSID1 = new NonVolatileStorageID();
            tempNVSID1.Section = Section.InstrumentVariables;
            tempNVSID1.Index = 1;
            //"Simulator"
            this.NVSDataDictionary.Add(tempNVSID1.ToString(), "U2ltdWxhdG9y");

            // Initial NVS data(firmware version)
            NonVolatileStorageID tempNVSID2 = new NonVolatileStorageID();
            tempNVSID2.Section = Section.ExternalSoftwareStorage;
            tempNVSID2.Index = 0;
            //"131-0-1435-0"
            this.NVSDataDictionary.Add(tempNVSID2.ToString(), "MTMxLTAtMTQzNS0w");
        }

        public void ProcessNVSSetDataCommand(NVSSetDataCommand NVSSetDataCommand, ref StringBuilder Results)
        {
            // sN99 restores the initial data
            if (NVSSetDataCommand.FirmwareSection == (int)Section.SettingNVSDefaults)
            {
                // A fresh instance's seeded dictionary replaces the current one, dropping every
                // written value. No reply is produced.
                this.NVSDataDictionary = new CommandNVSAction().NVSDataDictionary;
                return;
            }

            // Compose NVSID from section and index
            NonVolatileStorageID tempID = new NonVolatileStorageID();
            tempID.Section = (Section)NVSSetDataCommand.FirmwareSection;
            tempID.Index = (int)NVSSetDataCommand.Index;

            // A command without a V parameter has a null Value and is treated as a read.
            if (null == NVSSetDataCommand.Value)
            {
                // sN?
                if (this.NVSDataDictionary.ContainsKey(tempID.ToString()))
                {
                    this.BuildResultString(tempID, this.NVSDataDictionary[tempID.ToString()], ref Results);
                }
                else
                {
                    // Unknown entries still answer, with empty data, so index 5 gives
                    // sN<section>I5/;.
                    this.BuildResultString(tempID, string.Empty, ref Results);
                }
            }
            else
            {
                // sN...V...S
                if (this.NVSDataDictionary.ContainsKey(tempID.ToString()))
                {
                    // Update NVS data
                    this.NVSDataDictionary[tempID.ToString()] = NVSSetDataCommand.Value;
                }
                else
                {
                    // Add new NVS data
                    this.NVSDataDictionary.Add(tempID.ToString(), NVSSetDataCommand.Value);
                }
            }
        }

        private void BuildResultString(NonVolatileStorageID NVSID, object NVSData, ref StringBuilder Results)
        {
            // The section is written as its enum number, and the data through its default string
            // conversion, so a stored string appears as it is.
            string resultStr = "sN" + (int)NVSID.Section + "I" + NVSID.Index + "/" + NVSData + ";";
            Results.AppendSafe(resultStr);
        }
    }
}
