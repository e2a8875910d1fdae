/*
 * Builds the text for the about screen by appending the product version of the running assembly's
 * file to a resource string and exposing it through a property that raises change notifications.
 */
using System.Reflection;
using System.Diagnostics;
using Valvabex.Instruments.DataLogger.Properties;

using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;

namespace Valvabex.Instruments.DataLogger.ViewModels
{
    class HelpViewModel : ViewModelBase
    {
        private string _AboutInfo;

        public HelpViewModel(IViewModelsNavigation navigationController, IDialogService dialogService)
        {
            // Get assemblies version
            Assembly aboutAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Reads the version from the file on disk at the executing assembly's Location, so
            // ProductVersion is the file's product version resource, not the assembly version.
            FileVersionInfo aboutFileVersionInfo = FileVersionInfo.GetVersionInfo(aboutAssembly.Location);
            string softwareVersion = aboutFileVersionInfo.ProductVersion;
            // Combine information 
            AboutInfo = Resources.AboutInfoText + softwareVersion;
            
        }

        public string AboutInfo
        {
            get
            {
                return _AboutInfo;
            }
            set
            {
                // Raises the notification only for a different string, so repeating the same text
                // does not refresh bindings.
                if (_AboutInfo != value)
                {
                    _AboutInfo = value;
                    OnPropertyChanged("AboutInfo");
                }
            }
        }
    }
}
