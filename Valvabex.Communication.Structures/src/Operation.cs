/*
 * Defines the base operation and a family of subclasses that each encode one device request as
 * text in sq0 and mark it to run by setting go. Operation exposes the OPMODE fields through
 * FieldsCommand, which names only those of sq and sq0 that are non-empty plus go, and through
 * FieldsQuery, which names go alone. Name always reports OPMODE, whatever the subclass. Subclass
 * constructors assemble sq0 from fixed letter prefixes and caller values. OperationOrbitalShake
 * reuses the other orbital shake builders so that its sq0 joins the setting, stage and launch
 * segments in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;

namespace Valvabex.Communication.Structures
{
    public class Operation : OPMODE, ICommandStructure, IFieldsContainer, INameable
    {
        public Operation()
        {
        }

        public Operation(short Go, string SQ = null, string SQ0 = null)
            : this()
        {
            go = Go;
            sq = SQ;
            sq0 = SQ0;
        }

        /// <summary>
        /// Uses the command's ToString as sq0 with go 1; a null command throws before any field is
        /// set.
        /// </summary>
        public Operation(ICommand SQ0)
            : this(1, null, SQ0.ToString())
        {
        }

        /// <summary>
        /// Built fresh on each read. An operation with neither sequence set, such as Abort, sends
        /// only go.
        /// </summary>
        public IList FieldsCommand
        {
            get
            {
                IList fields = new List<string>();
                if (!string.IsNullOrEmpty(sq))
                    fields.Add("sq");
                if (!string.IsNullOrEmpty(sq0))
                    fields.Add("sq0");
                fields.Add("go");
                return fields;
            }
        }

        public IList FieldsQuery
        {
            get
            {
                List<string> fields = new List<string>();
                fields.Add("go");
                return fields;
            }
        }

        public string Name
        {
            get
            {
                return typeof(OPMODE).Name;
            }
        }
    }

    /// <summary>
    /// Sets go to 0 with both sequences null, so the command carries just go=0.
    /// </summary>
    public class Abort : Operation
    {
        public Abort()
        {
            go = 0;
        }
    }

    public class GetBarcodeOperation : Operation
    {
        /// <summary>
        /// readerIndex 2 with the default label gives "sS2A1D1".
        /// </summary>
        public GetBarcodeOperation(int readerIndex, int label = 1)
        {
            sq0 = "sS" + readerIndex + "A" + label + "D" + 1;
            go = 1;
        }
    }

    public class ClearStickyExceptions : Operation
    {
        public ClearStickyExceptions(){
            sq0 = "sN1I5V0C1sN1I6V0C1";
            go = 1;
        }
    }

    public class GetNonVolatileStorage : Operation
    {
        public GetNonVolatileStorage(NonVolatileStorageID ToGet)
        {
            // Section is cast to its integer value and Index is appended after "I", giving "sN" +
            // section number + "I" + index.
            sq0 = "sN" + (int)ToGet.Section + "I" + ToGet.Index;
            go = 1;
        }

        public GetNonVolatileStorage()
        {
            //Gets all the Storage data
            sq0 = "sA0";
            go = 1;
        }
    }
    
    public class GetSIDStorageOperation : Operation
    {
        /// <summary>
        /// CountSids uses chipIndex only, Payload adds label and pageNumber, and SIDCount ignores
        /// every argument. Any other section leaves sq0 null, so FieldsCommand sends go alone.
        /// </summary>
        public GetSIDStorageOperation(SIDChipSection ToGet, int chipIndex = 0, int label = 0, int pageNumber = 1)
        {
            if (ToGet == SIDChipSection.CountSids)
                sq0 = "sD" + chipIndex + "A0B0C0";
            else if (ToGet == SIDChipSection.Payload)
                sq0 = "sD" + chipIndex + "A" + label + "B" + pageNumber + "C2";
            else if (ToGet == SIDChipSection.SIDCount)
                sq0 = "sD0A0B3C3";

            go = 1;         
        }
    }

    public class SetSIDStorageOperation : Operation
    {
        public SetSIDStorageOperation(int chipIndex, int pageNumber, object value, int label = 0)
        {
            // PadRight fills with '0' up to 64 characters but never shortens, so a longer hex
            // string is sent whole; a null value throws here.
            string dataSet = value.ToString().ToHex().PadRight(64,'0');
            sq0 = "sD" + chipIndex + "A" + label + "B" + pageNumber + "C1" + dataSet;
            go = 1;
        }
    }

    public class GetMachineVisionOperation : Operation
    {
        public GetMachineVisionOperation(int cameraIndex, string subCommand)
        {
            // subCommand is placed between double quotes after the camera index and "C".
            sq0 = "sV" + cameraIndex + "C\"" + subCommand + "\"";
            go = 1;

        }
      
    }

    public class NonVolatileStorageID
    {
        public Section Section { get; set; }
        public int Index { get; set; }

        public NonVolatileStorageID(Section section, int index)
        {
            this.Section = section;
            this.Index = index;
        }

        public NonVolatileStorageID()
        { }

        /// <summary>
        /// Joins the Section enum name and Index with a dot.
        /// </summary>
        public override string ToString()
        {
            return Section.ToString() + "." + Index;
        }
    }

    public class SetNonVolatileStorageData : Operation
    {
        private string Verify(object value)
        {
            return value.ToString().Trim();
        }

        private string Encode(object value)
        {
            return Base64.Encode(value.ToString());
        }

        /// <summary>
        /// A null Value resets defaults only when the section is SettingNVSDefaults. Otherwise, and
        /// for sections the switch does not list, sq0 stays null and go stays 0.
        /// </summary>
        public SetNonVolatileStorageData(NonVolatileStorageID Identifier, object Value)
        {
            if (Value == null)
            {
                SetNonVolatileStorage(Identifier.Section);
                return;
            }
            // take into account firmware implementation of NVS, where string values need to be encoded with double quotes
            // and non string need to leave as is
            switch (Identifier.Section)
            {
                case Section.CommunicationParameters:
                    SetNonVolatileStorage(Identifier.Section, (CommunicationParameters)Identifier.Index, Value);
                    break;
                case Section.InstrumentVariables:
                    SetNonVolatileStorage(Identifier.Section, (InstrumentVariable)Identifier.Index, Value);
                    break;
                case Section.InitializationScripts:
                    SetNonVolatileStorage(Identifier.Section, (InitializationScripts)Identifier.Index, Value);
                    break;
                case Section.SoftwareStorage:
                case Section.ExternalSoftwareStorage:
                    SetNonVolatileStorage(Identifier.Section, (SoftwareStorageParams)Identifier.Index, Value);
                    break;
                default:
                    break;
            }
        }

        protected void SetNonVolatileStorage(Section section, CommunicationParameters index, object value)
        {
            switch (index)
            {
                case CommunicationParameters.TracePorts:
                    TracePortParameters trace;
                    Enum.TryParse(value.ToString(), out trace);
                    break;
                case CommunicationParameters.CommunicationChannels:
                    CommunicationChannelsParams comm;
                    Enum.TryParse(value.ToString(), out comm);
                    break;
            }
            // The value is trimmed and sent unquoted, followed by C1.
            sq0 = "sN" + (int)section + "I" + (int)index + "V" + Verify(value) + "C1";
            go = 1;
        }

        protected void SetNonVolatileStorage(Section section, InstrumentVariable index, object value)
        {
            // These three variables are sent raw inside double quotes; every other instrument
            // variable is trimmed and sent unquoted.
            if (index == InstrumentVariable.LidVersion
                || index == InstrumentVariable.NumberOfReagentChambers
                || index == InstrumentVariable.PartNumber)
            {
                sq0 = "sN" + (int)section + "I" + (int)index + "V\"" + value.ToString() + "\"C1";
            }
            else
            {
                sq0 = "sN" + (int)section + "I" + (int)index + "V" + Verify(value) + "C1";
            }
            go = 1;
        }

        protected void SetNonVolatileStorage(Section section, InitializationScripts index, object value)
        {
            // InitScriptIndex is sent raw and unquoted, and InitScriptStorage is trimmed and
            // quoted. Any other index leaves sq0 unchanged, while go still becomes 1.
            if (index == InitializationScripts.InitScriptIndex)
            {
                sq0 = "sN" + (int)section + "I" + (int)index + "V" + value.ToString() + "C1";
            }
            else if (index == InitializationScripts.InitScriptStorage)
            {
                sq0 = "sN" + (int)section + "I" + (int)index + "V\"" + Verify(value) + "\"C1";
            }
            go = 1;
        }

        protected void SetNonVolatileStorage(Section section, SoftwareStorageParams index, object value)
        {
            // Software storage values are always sent raw inside double quotes.
            sq0 = "sN" + (int)section + "I" + (int)index + "V\"" + value.ToString() + "\"C1";
            go = 1;
        }

        protected void SetNonVolatileStorage(Section section)
        {
            // Any other section leaves both sq0 and go at their defaults.
            if (section == Section.SettingNVSDefaults)
            {
                sq0 = "sN99";
                go = 1;
            }
        }
    }

    public class OperationOrbitalShakeParam : Operation
    {
        public OperationOrbitalShakeParam(OrbitalShakeSetting orbitalShake)
        {
            try
            {
                go = 1;
                sq0 = "mD0";
                // Every setting name has a letter in the map, so all seven values follow "mD0" as
                // letter-and-integer pairs, in Values order.
                foreach (Parameter param in orbitalShake.Values)
                {
                    char key;
                    if (orbitalShake.ParameterMapToFW.TryGetValue(param.Name, out key))
                    {
                        sq0 += key;
                        sq0 += param.AsInt;
                    }
                }

            }
            catch (Exception ex)
            {
                throw new ArgumentException(string.Format("Invalid orbital shake parameter collection:{0}", orbitalShake.ToString()), ex);
            }
        }

    }

    public class OperationOrbitalShakeStaging : Operation
    {
        public OperationOrbitalShakeStaging(List<OrbitalShakeStage> orbitalShakeList)
        {
            try
            {
                go = 1;

                // sq0 starts null, and C# treats null as empty in concatenation, so the first
                // stage begins the string; an empty list leaves sq0 null. Stages 1 and 2 give
                // segments like "mE1T10S20mE2T30S40" back to back.
                foreach (OrbitalShakeStage orbitalShakeStage in orbitalShakeList)
                {
                   sq0 = sq0 + "mE" + 
                       orbitalShakeStage["StageNumber"].AsInt
                       + "T" + 
                       orbitalShakeStage["ShakeTime"].AsInt
                       + "S" +
                       orbitalShakeStage["ShakeSpeed"].AsInt;
                }

            }
            catch (Exception ex)
            {
                throw new ArgumentException(string.Format("Invalid orbital shake parameter collection:{0}", orbitalShakeList.ToString()), ex);
            }
        }
    }

    public class OperationOrbitalShakeLaunch : Operation
    {
        public OperationOrbitalShakeLaunch()
        {
            go = 1;
            sq0 = "mF0";
        }
    }

    public class OperationOrbitalShake : Operation
    {
        /// <summary>
        /// Reuses the two builders only for their sq0 text and then appends "mF0", the same string
        /// OperationOrbitalShakeLaunch sends, so the whole shake goes out as one command.
        /// </summary>
        public OperationOrbitalShake(OrbitalShakeParameters orbitalShakeParams)
        {
            OrbitalShakeSetting orbitalShakeSetting =
                orbitalShakeParams["OrbitalShakeSetting"].AsTypeOf<OrbitalShakeSetting>();

            List<OrbitalShakeStage> orbitalShakeList =
                orbitalShakeParams["OrbitalShakeStages"].AsTypeOf<List<OrbitalShakeStage>>();

            go = 1;
            sq0 = new Valvabex.Communication.Structures.OperationOrbitalShakeParam(orbitalShakeSetting).sq0;
            sq0 = sq0 + new Valvabex.Communication.Structures.OperationOrbitalShakeStaging(orbitalShakeList).sq0;
            sq0 = sq0 + "mF0";

        }
    }
}
