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
                var Handler = new Thread(Executable);
                Handler.SetApartmentState(ApartmentState.STA);
                Handler.Start();
                Handler.Join();
            }
            else
                Executable();
        }
    }
}
