/*
 * Collects the inputs of an RFID tag request as named parameters, all declared optional, either
 * through the constructors or through the ReadMemory factory.
 */
using System;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;

namespace Valvabex.Communication.Structures
{
    [Contains(Key = "RFIDIndex", Type = typeof(int), Optional = true)]
    [Contains(Key = "RFIDCommandType", Type = typeof(RFIDCommandType), Optional = true)]
    [Contains(Key = "StartIndex", Type = typeof(int), Optional = true)]
    [Contains(Key = "NumberOfBlocks", Type = typeof(int), Optional = true)]
    [Contains(Key = "ValueToWrite", Type = typeof(string), Optional = true)]
    public class RFIDOperationParameters : ParameterList
    {
        /// <summary>
        /// Leaves the list empty so entries can be added one by one, as ReadMemory does.
        /// </summary>
        public RFIDOperationParameters()
            : base() { }

        /// <summary>
        /// Stores all five values; the four-argument overload below is the same except that it
        /// leaves ValueToWrite out.
        /// </summary>
        public RFIDOperationParameters(int RFIDIndex, RFIDCommandType RFIDCommandType, 
            int StartIndex, int NumberOfBlocks, string ValueToWrite)
        {
            AddOrReplace(new Parameter { Name = "RFIDIndex", Value = RFIDIndex });
            AddOrReplace(new Parameter { Name = "RFIDCommandType", Value = RFIDCommandType });
            AddOrReplace(new Parameter { Name = "StartIndex", Value = StartIndex });
            AddOrReplace(new Parameter { Name = "NumberOfBlocks", Value = NumberOfBlocks });
            AddOrReplace(new Parameter { Name = "ValueToWrite", Value = ValueToWrite });
        }

        //Overload
        public RFIDOperationParameters(int RFIDIndex, RFIDCommandType RFIDCommandType,
          int StartIndex, int NumberOfBlocks)
        {
            AddOrReplace(new Parameter { Name = "RFIDIndex", Value = RFIDIndex });
            AddOrReplace(new Parameter { Name = "RFIDCommandType", Value = RFIDCommandType });
            AddOrReplace(new Parameter { Name = "StartIndex", Value = StartIndex });
            AddOrReplace(new Parameter { Name = "NumberOfBlocks", Value = NumberOfBlocks });            
        }

        /// <summary>
        /// Fixes the command type to ReadTagMem and adds its entries with AddAsParameter rather
        /// than AddOrReplace. It also stores the terminator under Terminator, a key not listed in
        /// the class's Contains attributes.
        /// </summary>
        public static RFIDOperationParameters ReadMemory(int rfidIndex, int startIndex,
            int numberOfBlocks, string terminator)
        {
            RFIDOperationParameters parms = new RFIDOperationParameters();
            parms.AddAsParameter( "RFIDIndex", rfidIndex );
            parms.AddAsParameter( "RFIDCommandType", RFIDCommandType.ReadTagMem);
            parms.AddAsParameter("StartIndex", startIndex);
            parms.AddAsParameter( "NumberOfBlocks", numberOfBlocks );
            parms.AddAsParameter("Terminator", terminator);
            return parms;
        }
    }
}
