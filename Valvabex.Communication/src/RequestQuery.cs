/*
 * Query request. Format writes the ID as at least four digits, then "?", so ID 12 with "POS" gives
 * "0012?POS".
 */
using System.Security.Cryptography;

namespace Valvabex.Communication
{
    public class RequestQuery : Request
    {
    	public RequestQuery(string Message) : base (Message) {}

        public override string Formatter
        {
            get
            {
                return "{0:D4}?{1}";
            }
        }
    }
}
