using System.Reflection;

namespace Valvabex.ClientCore
{
    /// <summary>
    /// The running application, as named in the system information of a connection
    /// </summary>
    public static class Application
    {
        /// <summary>
        /// Name of the application (the entry assembly unless the application sets its branded name)
        /// </summary>
        public static string AppName { get; set; } = (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName().Name;
    }
}
