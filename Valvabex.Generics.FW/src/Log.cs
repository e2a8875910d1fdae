using System.Diagnostics;
using log4net;

namespace Valvabex.Generics.FW
{
    /// <summary>
    /// Logger of the calling class, set up the way Valvabex.Generics.Log sets up every log.
    /// </summary>
    public static class Log
    {
        public static ILog Initialize()
        {
            Valvabex.Generics.Log.Initialize("Valvabex.Generics.FW");
            return LogManager.GetLogger(new StackTrace().GetFrame(1).GetMethod().DeclaringType);
        }
    }
}
