/*
 * Command request. The base Format writes the transaction ID as at least four digits, then "!", so
 * ID 7 with "GO" gives "0007!GO".
 */
namespace Valvabex.Communication
{
    public class RequestCommand : Request
    {
    	public RequestCommand (string Message) : base (Message) {}
            
        public override string Formatter
        {
            get
            {
                return "{0:D4}!{1}";
            }
        }
    }
}
