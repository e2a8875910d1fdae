/*
 * Reports whether the MFC DLL for a Visual C++ version exists in the Windows system folder,
 * returning the answer through an out flag and a status code: 0 on success, or -1 after an error
 * dialog.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Valvabex.Tools.InstallAssist.Exports
{
    public abstract class External
    {
        public static int IsVisualCPPInstalled([MarshalAs(UnmanagedType.Bool)] out bool result, [MarshalAs(UnmanagedType.BStr)] string version, [MarshalAs(UnmanagedType.Bool)] bool is64bit)
        {
            try
            {
                // Dots are stripped, so version "14.0" becomes "140" and the file checked is
                // mfc140.dll.
                string suffix = version.Replace(".", "");
                string name = string.Format("mfc{0}.dll", suffix);
                // The 64-bit case looks in System, and otherwise in SystemX86.
                var id = is64bit ? Environment.SpecialFolder.System : Environment.SpecialFolder.SystemX86;
                string path = Path.Combine(Environment.GetFolderPath(id), name);

                result = File.Exists(path);
                return 0;
            }
            catch(Exception ex)
            {
                result = false;
                MessageBox.Show(string.Format("Exception while checking for existing Visual C++ redistributable version {0}\n\n{1}", version, ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // On failure, result is false.
                return -1;
            }
        }
    }
}
