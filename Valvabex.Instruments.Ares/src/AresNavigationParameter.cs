/*
 * Carries, along with an AresView key and navigation type, the data the controller hands to the
 * target page: reports, protocol model, sample-entry settings, Portal sample data by position,
 * tray barcodes, or a ready view model. The constructor that takes a view defaults to Child
 * navigation, the type the controller's page switch handles.
 */
using Valvabex.UI.ViewModels;

namespace Valvabex.Instruments.Ares
{
    using System.Collections.Generic;
    using Portal.Model;
    using ViewModels;

    public class AresNavigationParameter : NavigationParameterBase<AresView>
    {
        public AresNavigationParameter()
        {
        }

        public AresNavigationParameter(NavigationType navigationType)
            : base(navigationType)
        {
        }

        public AresNavigationParameter(AresView view, NavigationType navigationType = NavigationType.Child)
            : base(view, navigationType)
        {
        }

        public ExtractionProtocolModel ExtractionProtocolModel { get; set; }

        public ServiceRunReport ServiceRunReport { get; set; }

        public ExtractionRunReport ExtractionRunReport { get; set; }

        public AresViewModelBase ViewModel { get; set; }

        public bool IsSampleEditingEnabled { get; set; }

        public bool IsDataLoadedFromDatabase { get; set; }

        public List<int> LockedPositions { get; set; }

        /// <summary>
        /// Keyed by tray position, where back-tray positions are offset by 24 as built by
        /// ApolloDB.GetSamples.
        /// </summary>
        public Dictionary<int, SampleRecord> PortalData { get; set; }

        public string FrontTrayBarcode { get; set; }

        public string BackTrayBarcode { get; set; }
    }
}
