namespace StorageBrowser
{
    using System.Windows;

    public partial class App : Application
    {
    }
}
