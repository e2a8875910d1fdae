namespace Valvabex.Instruments.Ares.ViewModels
{
    using System;
    using Valvabex.Instruments.Ares.Services;
    using Valvabex.Protocols;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;

    public class EmailNotification { }
    public class ExtractionCheckList { }
    public class AresCheckListViewModelBase { }
    public class AresCheckListViewModel : AresCheckListViewModelBase { }
    public class AresVisionSystemViewModel : AresViewModelBase
    {
        public AresVisionSystemViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers) : base(navigationController, dialogService, managers) { }
    }
    public class MethodRunningViewModel : AresViewModelBase
    {
        public MethodRunningViewModel(Protocol protocol, IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers) : base(navigationController, dialogService, managers) { }
        protected virtual void OnRunStarted(EventArgs args) { }
        protected virtual void OnRunEnded(EventArgs args) { }
        protected virtual void OnRunProgressChanged(Valvabex.ClientCore.RunProgressEventArgs args) { }
    }
    public class ProtocolRunReportViewModel : AresViewModelBase
    {
        public ProtocolRunReportViewModel(Valvabex.ClientCore.ProtocolRunInfo runInfo, IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers) : base(navigationController, dialogService, managers) { }
    }
    public class ExtractionProtocolRunReportViewModel : ProtocolRunReportViewModel
    {
        public ExtractionProtocolRunReportViewModel(Valvabex.ClientCore.ProtocolRunInfo runInfo, IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers) : base(runInfo, navigationController, dialogService, managers) { }
    }
    public class ProtocolRunReportsViewModel : AresViewModelBase
    {
        public ProtocolRunReportsViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers) : base(navigationController, dialogService, managers) { }
    }
    public class ToolsViewModel : AresViewModelBase
    {
        public ToolsViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers) : base(navigationController, dialogService, managers) { }
    }
    public class SetupViewModel : AresSettingsDialogViewModelBase
    {
        public SetupViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers) : base(navigationController, dialogService, managers) { }
    }
    public class SystemSettingsViewModel : AresSettingsDialogViewModelBase
    {
        public SystemSettingsViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers) : base(navigationController, dialogService, managers) { }
    }
    public class AresMainViewModel : MainViewModel
    {
        public AresMainViewModel(ManagersHelper managers, IDialogService dialogService) { }
    }
    public class AresInitializationViewModel : AresViewModelBase
    {
        public AresInitializationViewModel(ManagersHelper managers, IDialogService dialogService) : base(null, dialogService, managers) { }
    }
}
