/*
 * Lets a SampleReportTemplate be edited by turning its list of settings into seven independent
 * check flags and writing them back. The loading constructor scans the settings to raise three
 * run-type flags and four parameter-kind flags, then zeroes ChangesCount. ChangesCount is bumped
 * by every flag, Name, ExportFolder and ExportType setter on a real change.
 * SetReportColumnsVisibility must be called to push edited flags into the template: each checked
 * run type gets one setting per checked parameter kind, and each unchecked run type loses all of
 * its settings. The parameter flags are shared, so every checked run type receives the same
 * parameter kinds.
 */
using System;
using System.Linq;
using Valvabex.Portal.Model;
using Valvabex.UI.ViewModels;

namespace Valvabex.Portal.UI.ViewModels
{
    public class SampleReportTemplateViewModel : ViewModelBase
    {
        /// <summary>
        /// The model being edited; the pass-through properties write into it at once, while the
        /// flag edits reach it only through SetReportColumnsVisibility.
        /// </summary>
        private SampleReportTemplate _reportTemplate;
        private bool _isExtractionRunType;
        private bool _isPostProcessingRunType;
        private bool _isPreProcessingRunType;
        private bool _isUserParameters;
        private bool _isFixedParameters;
        private bool _isSampleTrackingParameters;
        private bool _isReagentTrackingParameters;
        /// <summary>
        /// Counts value-changing edits; it rises once per change and does not track the net
        /// difference from the loaded state.
        /// </summary>
        private int _changesCount;

        /// <summary>
        /// No settings scan is done here, so all seven flags start false and ChangesCount starts at
        /// zero.
        /// </summary>
        public SampleReportTemplateViewModel()
        {
            ReportTemplate = new SampleReportTemplate();            
        }

        public SampleReportTemplateViewModel(SampleReportTemplate sampleReportTemplate)
        {
            ReportTemplate = sampleReportTemplate;
            // Must run after ReportTemplate is assigned, because it reads that template's
            // Settings.
            GetReportColumnsVisibility();
        }

        /// <summary>
        /// Each setting marks its run type and its parameter kind, and the flags are unions. A
        /// template with (Extraction, UserParameter) and (PostExtractionStation, FixedParameter)
        /// sets IsExtractionRunType, IsPostProcessingRunType, IsUserParameters and
        /// IsFixedParameters, without remembering which kind belonged to which run type.
        /// </summary>
        private void GetReportColumnsVisibility()
        {
            foreach (var reportSetting in ReportTemplate.Settings)
            {
                // Settings with any other RunType match no case and set no flag.
                switch (reportSetting.RunType)
                {
                    case RunType.PreExtractionStation:
                        GetColumnsVisibility(reportSetting.VariantVariableType);
                        IsPreProcessingRunType = true;
                        break;
                    case RunType.Extraction:
                        GetColumnsVisibility(reportSetting.VariantVariableType);
                        IsExtractionRunType = true;
                        break;
                    case RunType.PostExtractionStation:
                        GetColumnsVisibility(reportSetting.VariantVariableType);
                        IsPostProcessingRunType = true;
                        break;
                }
            }
            // The flag setters above incremented ChangesCount, up to seven for a fully populated
            // template; resetting it makes the freshly loaded state count as unchanged.
            ChangesCount = 0;
        }

        /// <summary>
        /// VariantVariableType.None and any unlisted kind set nothing here, yet the caller still
        /// sets the run-type flag. So a (Extraction, None) setting keeps Extraction checked.
        /// </summary>
        private void GetColumnsVisibility(VariantVariableType vvType)
        {
            switch (vvType)
            {
                case VariantVariableType.UserParameter:
                    IsUserParameters = true;
                    break;
                case VariantVariableType.FixedParameter:
                    IsFixedParameters = true;
                    break;
                case VariantVariableType.SampleTrackingInfo:
                    IsSampleTrackingParameters = true;
                    break;
                case VariantVariableType.ReagentTrackingInfo:
                    IsReagentTrackingParameters = true;
                    break;
            }
        }

        /// <summary>
        /// For the loaded example above with the flags unchanged, this adds (Extraction,
        /// FixedParameter) and (PostExtractionStation, UserParameter), because every checked run
        /// type gets every checked parameter kind.
        /// </summary>
        public void SetReportColumnsVisibility()
        {
            if (IsPreProcessingRunType)
            {
                SetReportTemplateSampleReportSettings(RunType.PreExtractionStation);
            }
            else
            {
                // ToList snapshots the matches before any Remove call, so the loop does not
                // enumerate Settings while it changes.
                foreach (var item in ReportTemplate.Settings.Where(s => s.RunType == RunType.PreExtractionStation).ToList())
                {
                    ReportTemplate.Remove(item);
                }
            }

            if (IsExtractionRunType)
            {
                SetReportTemplateSampleReportSettings(RunType.Extraction);
            }
            else
            {
                foreach (var item in ReportTemplate.Settings.Where(s => s.RunType == RunType.Extraction).ToList())
                {
                    ReportTemplate.Remove(item);
                }
            }

            if (IsPostProcessingRunType)
            {
                SetReportTemplateSampleReportSettings(RunType.PostExtractionStation);
            }
            else
            {
                foreach (var item in ReportTemplate.Settings.Where(s => s.RunType == RunType.PostExtractionStation).ToList())
                {
                    ReportTemplate.Remove(item);
                }
            }
        }

        /// <summary>
        /// Reconciles the settings of one run type with the four shared parameter flags. It adds
        /// missing entries and removes unwanted ones, so existing setting objects are kept where
        /// they still apply.
        /// </summary>
        private void SetReportTemplateSampleReportSettings(RunType runType)
        {
            // With no parameter kind checked, a None entry is the only setting that records this
            // run type as selected. Without it the run type would have no setting and would read
            // back as unchecked on the next load.
            if (!IsUserParameters && !IsFixedParameters && !IsSampleTrackingParameters && !IsReagentTrackingParameters)
            {
                if (ReportTemplate.Settings.FirstOrDefault(s => s.RunType == runType && s.VariantVariableType == VariantVariableType.None) == null)
                {
                    ReportTemplate.Add(new SampleReportSetting(runType, VariantVariableType.None));
                }

            }

            // Each kind is looked up once per call; if the list holds duplicates for the same run
            // type and kind, only the first match is removed when the flag is clear.
            var userParameter = ReportTemplate.Settings.FirstOrDefault(s => s.RunType == runType && s.VariantVariableType == VariantVariableType.UserParameter);
            if (IsUserParameters)
            {
                if (userParameter == null)
                {
                    ReportTemplate.Add(new SampleReportSetting(runType, VariantVariableType.UserParameter));
                }
            }
            else
            {
                if (userParameter != null)
                {
                    ReportTemplate.Remove(userParameter);
                }
            }

            var fixedParameter = ReportTemplate.Settings.FirstOrDefault(s => s.RunType == runType && s.VariantVariableType == VariantVariableType.FixedParameter);
            if (IsFixedParameters)
            {
                if (fixedParameter == null)
                {
                    ReportTemplate.Add(new SampleReportSetting(runType, VariantVariableType.FixedParameter));
                }
            }
            else
            {
                if (fixedParameter != null)
                {
                    ReportTemplate.Remove(fixedParameter);
                }
            }

            var sampleTracing = ReportTemplate.Settings.FirstOrDefault(s => s.RunType == runType && s.VariantVariableType == VariantVariableType.SampleTrackingInfo);
            if (IsSampleTrackingParameters)
            {
                if (sampleTracing == null)
                {
                    ReportTemplate.Add(new SampleReportSetting(runType, VariantVariableType.SampleTrackingInfo));
                }
            }
            else
            {
                if (sampleTracing != null)
                {
                    ReportTemplate.Remove(sampleTracing);
                }
            }
                       
            var reagentTracing = ReportTemplate.Settings.FirstOrDefault(s => s.RunType == runType && s.VariantVariableType == VariantVariableType.ReagentTrackingInfo);
            if (IsReagentTrackingParameters)
            {
                if (reagentTracing == null)
                {
                    ReportTemplate.Add(new SampleReportSetting(runType, VariantVariableType.ReagentTrackingInfo));
                }
            }
            else
            {
                if (reagentTracing != null)
                {
                    ReportTemplate.Remove(reagentTracing);
                }
            }
        }

        /// <summary>
        /// Notifies only on an actual change, so assigning zero when the count is already zero
        /// raises nothing.
        /// </summary>
        public int ChangesCount
        {
            get => _changesCount;
            set
            {
                if (_changesCount != value)
                {
                    _changesCount = value;
                    OnPropertyChanged(nameof(ChangesCount));
                }
            }
        }

        /// <summary>
        /// Replacing the template raises a notification but neither rescans the flags nor touches
        /// ChangesCount. The flags keep describing the previous template until
        /// SetReportColumnsVisibility writes them into the new one.
        /// </summary>
        public SampleReportTemplate ReportTemplate
        {
            get => _reportTemplate;
            set
            {
                _reportTemplate = value;
                OnPropertyChanged(nameof(ReportTemplate));
            }
        }

        /// <summary>
        /// Writes straight into the model and counts one change for each assignment that differs
        /// from the current value.
        /// </summary>
        public string Name
        {
            get => ReportTemplate.Name;
            set
            {
                if (ReportTemplate.Name != value)
                {
                    ReportTemplate.Name = value;
                    ChangesCount++;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Read-only pass-through from the model; this class raises no change notification for it.
        /// </summary>
        public DateTime ModifiedDate => ReportTemplate.ModifiedDate;

        public string ExportFolder
        {
            get => ReportTemplate.ExportFolder;
            set
            {
                if (ReportTemplate.ExportFolder != value)
                {
                    ReportTemplate.ExportFolder = value;
                    ChangesCount++;
                    OnPropertyChanged(nameof(ExportFolder));
                }
            }
        }

        public ExportType ExportType
        {
            get => ReportTemplate.ExportType;
            set
            {
                if (ReportTemplate.ExportType != value)
                {
                    ReportTemplate.ExportType = value;
                    ChangesCount++;
                    OnPropertyChanged(nameof(ExportType));
                }
            }
        }

        /// <summary>
        /// All seven flag setters share this pattern: a differing value bumps ChangesCount, so
        /// checking and then unchecking a box leaves ChangesCount at 2, not 0.
        /// </summary>
        public bool IsPreProcessingRunType
        {
            get => _isPreProcessingRunType;
            set
            {
                if (_isPreProcessingRunType != value)
                {
                    _isPreProcessingRunType = value;
                    ChangesCount++;
                    OnPropertyChanged(nameof(IsPreProcessingRunType));
                }
            }
        }

        public bool IsExtractionRunType
        {
            get => _isExtractionRunType;
            set
            {
                if (_isExtractionRunType != value)
                {
                    _isExtractionRunType = value;
                    ChangesCount++;
                    OnPropertyChanged(nameof(IsExtractionRunType));
                }
            }
        }

        public bool IsPostProcessingRunType
        {
            get => _isPostProcessingRunType;
            set
            {
                if (_isPostProcessingRunType != value)
                {
                    _isPostProcessingRunType = value;
                    ChangesCount++;
                    OnPropertyChanged(nameof(IsPostProcessingRunType));
                }
            }
        }

        /// <summary>
        /// When written back, this flag applies to every checked run type at once, not to a single
        /// one.
        /// </summary>
        public bool IsUserParameters
        {
            get => _isUserParameters;
            set
            {
                if (_isUserParameters != value)
                {
                    _isUserParameters = value;
                    ChangesCount++;
                    OnPropertyChanged(nameof(IsUserParameters));
                }
            }
        }

        public bool IsFixedParameters
        {
            get => _isFixedParameters;
            set
            {
                if (_isFixedParameters != value)
                {
                    _isFixedParameters = value;
                    ChangesCount++;
                    OnPropertyChanged(nameof(IsFixedParameters));
                }
            }
        }

        public bool IsSampleTrackingParameters
        {
            get => _isSampleTrackingParameters;
            set
            {
                if (_isSampleTrackingParameters != value)
                {
                    _isSampleTrackingParameters = value;
                    ChangesCount++;
                    OnPropertyChanged(nameof(IsSampleTrackingParameters));
                }
            }
        }

        public bool IsReagentTrackingParameters
        {
            get => _isReagentTrackingParameters;
            set
            {
                if (_isReagentTrackingParameters != value)
                {
                    _isReagentTrackingParameters = value;
                    ChangesCount++;
                    OnPropertyChanged(nameof(IsReagentTrackingParameters));
                }
            }
        }
    }
}
