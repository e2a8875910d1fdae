/*
 * Collects version, instrument and calibration details into a list of label/value pairs for a
 * help/about screen, and sets that screen's title. The constructor calls GetSystemInfo once.
 * GetSystemInfo reads the managers' system and calibration info and the file version of a client
 * DLL that sits beside the executing assembly. It then appends entries to AresInfoList, whose lazy
 * getter creates the collection on first use.
 */
namespace Valvabex.Instruments.Ares.ViewModels
{
    using System.Collections.ObjectModel;
    using Valvabex.Generics.Business;
    using Valvabex.Instruments.Ares.Properties;
    using Valvabex.Instruments.Ares.Services;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;

    /// <summary>
    /// Provides the functionality required to support the HelpAboutView.
    /// </summary>
    public class HelpAboutViewModel : AresViewModelBase
    {
        /// <summary>
        /// Backing store for AresInfoList; it stays null until the property is first read.
        /// </summary>
        private ObservableCollection<NamedItem> _aresInfoList;

        /// <summary>
        /// Initializes a new instance of the HelpAboutViewModel class.
        /// </summary>
        /// <param name="navigationController"></param>
        /// <param name="dialogService"></param>
        /// <param name="managers"></param>
        public HelpAboutViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
            // Runs once per instance. Nothing clears the list, so a second call would append a
            // duplicate set of entries.
            GetSystemInfo();
        }

        /// <summary>
        /// Returns Ares System Information for display.
        /// </summary>
        public ObservableCollection<NamedItem> AresInfoList
        {
            get
            {
                // Lazy creation lets GetSystemInfo add through the property without the
                // constructor creating the collection first.
                if (_aresInfoList == null)
                {
                    _aresInfoList = new ObservableCollection<NamedItem>();
                }

                return _aresInfoList;
            }
        }

        /// <summary>
        /// Retrieves the SystemInfo that is displayed on the Help/About screen
        /// </summary>
        private void GetSystemInfo()
        {
            // Every value shown comes from the managers' info objects, apart from the platform
            // DLL's file version read below.
            SystemInfo sysinfo = Managers.SystemInfo;

            // Joins three parts with dots, so major 2, minor 1 and revision 7 give "2.1.7". The
            // build number is listed as its own entry.
            string softwareversion = string.Format(
                "{0}.{1}.{2}",
                sysinfo.SoftwareMajorVersion,
                sysinfo.SoftwareMinorVersion,
                sysinfo.SoftwareRevision);

            // Get info from the Valvabex-generated Platform dll
            System.Diagnostics.FileVersionInfo platformFile = System.Diagnostics.FileVersionInfo.GetVersionInfo(
                System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(
                        System.Reflection.Assembly.GetExecutingAssembly().Location),
                    "Valvabex.ProtocolManager.Client.dll"));

            // Uses the file's major, minor and build parts. The private part is shown separately
            // as the platform revision.
            string platformversion = string.Format(
                "{0}.{1}.{2}",
                platformFile.FileMajorPart,
                platformFile.FileMinorPart,
                platformFile.FileBuildPart);

            // Labels come from localized resources, and the order of these Add calls is the order
            // the pairs appear in the list.
            this.AresInfoList.Add(new NamedItem(Resources.HelpAboutSoftwareVersionLabel, softwareversion));
            this.AresInfoList.Add(new NamedItem(Resources.SoftwareRevision, sysinfo.SoftwareBuildNumber));

            this.AresInfoList.Add(new NamedItem(Resources.PlatformVersion, platformversion));
            this.AresInfoList.Add(new NamedItem(Resources.PlatformRevision, platformFile.FilePrivatePart));

            this.AresInfoList.Add(new NamedItem(Resources.HelpAboutInstrumentNameLabel, sysinfo.InstrumentName));
            this.AresInfoList.Add(new NamedItem(Resources.HelpAboutSerialNumberLabel, sysinfo.InstrumentSerialNo));
            this.AresInfoList.Add(new NamedItem(Resources.HelpAboutFirmwareIdLabel, sysinfo.FirmwareID));
            this.AresInfoList.Add(new NamedItem(Resources.HelpAboutFirmwareRevisionLabel, sysinfo.FirmwareRevision));
            this.AresInfoList.Add(new NamedItem(Resources.HelpAboutFPGAIdLabel, sysinfo.FpgaID));
            this.AresInfoList.Add(new NamedItem(Resources.HelpAboutFPGARevisionLabel, sysinfo.FpgaRevision));

            // Calibration positions are appended after all system entries, so they come last in
            // the list.
            CalibrationInfo calibrationInfo = Managers.CalibrationInfo;
            
            AresInfoList.Add(new NamedItem(Resources.HelpAboutTrayCalibrationValueLabel, calibrationInfo.TrayLocation));
            AresInfoList.Add(new NamedItem(Resources.HelpAboutPlungerCalibrationValueLabel, calibrationInfo.PlungerLocation));
            AresInfoList.Add(new NamedItem(Resources.HelpAboutMagnetCalibrationValueLabel, calibrationInfo.MagnetLocation));

            // The resource title is a format string that takes the application name as its only
            // argument.
            this.Title = string.Format(Resources.HelpAboutTitle, sysinfo.AppName);
        }
    }
}
