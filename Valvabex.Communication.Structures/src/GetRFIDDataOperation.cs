/*
 * Builds an operation with go 1 and an sq0 of "sR", the index, then "D1"; index 3 gives "sR3D1".
 */
using Valvabex.Generics;
using Valvabex.Generics.Attributes;


namespace Valvabex.Communication.Structures
{
    public class GetRFIDDataOperation : Operation
    {
        public GetRFIDDataOperation(int RFIDIndex)
        {
            sq0 = "sR" + RFIDIndex + "D" + "1";
            go = 1;
        }
    }
}
