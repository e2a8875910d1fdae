/*
 * Operation whose constructor sets sq0 to "sF2" and go to 1.
 */
namespace Valvabex.Communication.Structures
{
    public class RequestReboot : Operation
    {
        public RequestReboot()
        {
            sq0 = "sF2";
            go = 1;
        }
    }
}
