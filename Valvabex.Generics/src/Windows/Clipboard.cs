using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Valvabex.Generics.Windows
{
    /// <summary>
    /// Clipboard methods
    /// </summary>
    public static class Clipboard
    {
        /// <summary>
        /// Copy text to clipboard using any threading model
        /// </summary>
        /// <param name="Buffer">Buffer to copy to clipboard on current thread</param>
        /// <example>Clipboard.CopyThis("HelloWorld");</example>
        public static void CopyThis(string Buffer)
        {
            ThreadStart Executable = () => System.Windows.Forms.Clipboard.SetText(Buffer);

            var CurrentThread = Thread.CurrentThread;
            if (CurrentThread.GetApartmentState() != ApartmentState.STA)
            {
                Exception Error = null;
                var Handler = new Thread(() => { try { Executable(); } catch (Exception e) { Error = e; } });
                Handler.SetApartmentState(ApartmentState.STA);
                Handler.Start();
                Handler.Join();
                if (Error != null)
                    throw Error;
            }
            else
                Executable();
        }
    }
}
