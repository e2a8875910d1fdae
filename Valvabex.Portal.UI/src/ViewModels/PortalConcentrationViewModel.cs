/*
 * Lets the user browse assays and, level by level, each assay's concentration data sets, their
 * samples and each sample's concentrations, and add assays or import concentration files.
 * Activation builds one data context that both repositories share, then loads the assay list.
 * Selecting a row at each level loads the next level's table through RunQuery, which queries on a
 * background worker and assigns the result when the worker completes. Creating an assay or
 * finishing an import re-reads the affected list. Each background job opens a busy dialog just
 * after starting its worker, and the worker's completion handler closes it.
 */
using Valvabex.Portal.Model;
using Valvabex.Portal.Repository;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Valvabex.Portal.UI.ViewModels
{
    public class PortalConcentrationViewModel : PortalViewModelBase
    {
        /// <summary>
        /// Bound tables for each level of the browse hierarchy; each is replaced whole by its
        /// property setter, so the view rebinds through the change notification.
        /// </summary>
        private DataTable m_assays;
        private DataTable m_targets;
        private DataTable m_concentrationDataSets;
        private DataTable m_samples;
        private DataTable m_concentrations;
        /// <summary>
        /// Current selections; their setters read the key column of the selected row and load the
        /// next level.
        /// </summary>
        private DataRowView m_selectedAssayRow;
        private DataRowView m_concentrationDataSetRow;
        private DataRowView m_selectedSampleRow;
        /// <summary>
        /// Both repositories are created in OnActivated over the same context and stay null until
        /// then.
        /// </summary>
        private AssayRepository m_assayRepository;
        private ConcentrationDataSetRepository m_dataSetRepository;

        public PortalConcentrationViewModel(IViewModelsNavigation navigationController, IDialogService dialogService) : 
            base(navigationController, dialogService)
        {
            this.Title = "CONCENTRATIONS";
 
            NewAssayCommand = new RelayCommand(ExecuteNewAssayCommand);
            ImportCommand = new RelayCommand(ExecuteImportCommand);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            try
            {
                // A fresh context and fresh repositories are built on every activation, so data is
                // re-read each time the view is shown.
                var dataContext = CreateContext();
                m_assayRepository = new AssayRepository(dataContext);
                m_dataSetRepository = new ConcentrationDataSetRepository(dataContext);
                ReadAssays();
            }
            catch(Exception e)
            {
                Logger.Error("Error while loading assays", e);
                ShowError("Error while loading assays", e, "LOAD ERROR");
            }
        }

        public ICommand NewAssayCommand { get; set; }

        /// <summary>
        /// Shows the new-assay dialog; if it is confirmed, builds the assay, saves it and re-reads
        /// the assay list so the new row appears.
        /// </summary>
        public void ExecuteNewAssayCommand(object parameter)
        {
            var assayViewModel = new NewAssayViewModel();
            // A false result means the dialog was cancelled, and nothing is created.
            if(!DialogService.DisplayDialogBox(DialogStatus.New, "NEW ASSAY", assayViewModel, false, this))
            {
                return;
            }
            try
            {
                // CreateAssay throws when no targets were entered; the catch below reports it and
                // nothing is saved.
                var assay = assayViewModel.CreateAssay();
                m_assayRepository.Save(assay);
                ReadAssays();
            }
            catch (Exception e)
            {
                ShowError("Failed to create assay", e);
            }
        }

        public DataTable Assays
        {
            get
            {
                return m_assays;
            }
            set
            {
                m_assays = value;
                OnPropertyChanged(nameof(Assays));
                // RunCountLabel is computed from m_assays, so it is re-announced whenever the
                // table changes.
                OnPropertyChanged(nameof(RunCountLabel));
            }
        }

        public ICommand ImportCommand { get; set; }

        /// <summary>
        /// Chooses the concentrations file (one sample a line, see Import) and imports its lines
        /// into the selected assay.
        /// </summary>
        public void ExecuteImportCommand(object parameter)
        {
            var viewModel = new FileSelectViewModel(this);
            // Only .csv files are offered, and only one can be picked, so SelectedFile names a
            // single file.
            viewModel.SelectedDirectoryFilesFilter = "*.csv";
            viewModel.IsMultiSelectionEnabled = false;
            if (!DialogService.DisplayDialogBox(DialogStatus.Success, "IMPORT CONCENTRATIONS", viewModel, false, this))
            {
                return;
            }
            try
            {
                // The whole file is read into memory here on the UI thread; parsing and saving
                // happen later on a worker in ExecuteImport.
                ExecuteImport(File.ReadAllLines(viewModel.SelectedFile.FileInfo.FullName));
            }
            catch (Exception e)
            {
                ShowError("Failed to import", e);
            }
        }

        /// <summary>
        /// Imports the given lines into the selected assay on a background worker, then reloads
        /// that assay's data sets. With no assay selected it only shows a message.
        /// </summary>
        public void ExecuteImport(string[] text)
        {
            var assay = SelectedAssay;
            if(assay == null)
            {
                ShowMessage("No assay selected", TitleName);
                return;
            }
            // The id is read here on the UI thread, so the worker only uses the Guid and never
            // touches the row view.
            var assayId = (Guid)assay.Row["AssayID"];
            var backgroundWorker = new BackgroundWorker();

            backgroundWorker.DoWork += (s, a) =>
            {
                Import(text, assayId);
            };

            // Under WPF, RunWorkerCompleted is raised on the thread that started the worker, so
            // reloading the bound tables here is allowed.
            backgroundWorker.RunWorkerCompleted += (s, a) =>
            {
                DialogService.CloseBusyIndicator();
                // An exception thrown by Import, such as a bad target count or an unparsable
                // number, arrives here as a.Error.
                if (a.Error != null)
                {
                    ShowError("Failed to import", a.Error);
                }
                else
                {
                    ReadConcentrationDataSets(assayId);
                }
            };

            backgroundWorker.RunWorkerAsync();
            // The busy dialog is opened after the worker starts; the completion handler closes it.
            DialogService.DisplayDialogBox(DialogStatus.Idle, "", "Importing", true, this);
        }

        /// <summary>
        /// Builds one new concentration data set from the lines, then saves the assay once. Any bad
        /// line throws before Save, so a failing file adds nothing.
        /// </summary>
        private void Import(IEnumerable<string> text, Guid id)
        {
            var assay = m_assayRepository.GetAssayByID(id);
            var dataSet = assay.CreateConcentrationDataSet();
            foreach(var line in text)
            {
                if(!string.IsNullOrEmpty(line))
                {
                    // Empty cells are dropped, so a line with a blank value gets one record fewer
                    // and fails the count check below.
                    var records = line.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // Each line must hold a sample id plus one value per target, in target order.
                    // For example, with two targets, "S1,1.5,2.0" gives 3 records and passes,
                    // while "S1,1.5" throws.
                    if (records.Length != assay.Targets.Count() + 1)
                    {
                        throw new InvalidOperationException("Invalid target count");
                    }

                    var sample = new SampleConcentration() { SampleID = records[0] };
                    dataSet.Add(sample);
                    var colIndex = 1;
                    foreach (var target in assay.Targets)
                    {
                        // Column 1 goes to the first target, column 2 to the second, and so on;
                        // float.Parse uses the current culture's number format.
                        sample.AddConcentration(assay.CreateConcentrationData(target, float.Parse(records[colIndex])));
                        ++colIndex;
                    }
                }
            }

            m_assayRepository.Save(assay);
        }

        public string RunCountLabel
        {
            get
            {
                // Zero is shown before any assays are loaded.
                var count = m_assays?.Rows.Count ?? 0;
                return string.Format("RUNS ({0})", count);
            }
        }

        public DataTable ConcentrationDataSets
        {
            get
            {
                return m_concentrationDataSets;
            }
            set
            {
                m_concentrationDataSets = value;
                OnPropertyChanged(nameof(ConcentrationDataSets));
            }
        }

        public DataTable Samples
        {
            get
            {
                return m_samples;
            }
            set
            {
                m_samples = value;
                OnPropertyChanged(nameof(Samples));
            }
        }

        public DataTable Concentrations
        {
            get
            {
                return m_concentrations;
            }
            set
            {
                m_concentrations = value;
                OnPropertyChanged(nameof(Concentrations));
            }
        }

        public DataTable Targets
        {
            get
            {
                return m_targets;
            }
            set
            {
                m_targets = value;
                OnPropertyChanged(nameof(Targets));
            }
        }

        public DataRowView SelectedAssay
        {
            get
            {
                return m_selectedAssayRow;
            }
            set
            {
                m_selectedAssayRow = value;
                // Clearing the selection keeps the lower-level tables as they are; a new selection
                // empties Samples and Concentrations first, so rows from the previous assay do not
                // linger.
                if (value != null)
                {
                    Samples = new DataTable();
                    Concentrations = new DataTable();
                    var assayId = (Guid)value.Row["AssayID"];
                    // Data sets and targets load as two independent background queries, each with
                    // its own busy dialog.
                    ReadConcentrationDataSets(assayId);
                    ReadTargets(assayId);
                }
            }
        }

        public DataRowView SelectedConcentrationDataSet
        {
            get
            {
                return m_concentrationDataSetRow;
            }
            set
            {
                m_concentrationDataSetRow = value;
                if (value != null)
                {
                    // Choosing a data set reloads Samples but leaves Concentrations showing the
                    // previously selected sample's rows.
                    var dataSetId = (Guid)value.Row["ConcentrationDataSetID"];
                    ReadSamples(dataSetId);
                }
            }
        }

        public DataRowView SelectedSample
        {
            get
            {
                return m_selectedSampleRow;
            }
            set
            {
                m_selectedSampleRow = value;
                if (value != null)
                {
                    var sampleId = (Guid)value.Row["SampleConcentrationID"];
                    ReadConcentrations(sampleId);
                }
            }
        }

        /// <summary>
        /// Each Read method pairs one repository query with the property that receives its result,
        /// both passed to RunQuery.
        /// </summary>
        private void ReadAssays()
        {
            RunQuery(() =>
            {
                return m_assayRepository.GetAssaysAsTable();
            }, (table) =>
            {
                Assays = table;
            });
        }

        private void ReadConcentrationDataSets(Guid assayId)
        {
            RunQuery(() =>
            {
                return m_dataSetRepository.GetConcentrationDataSetsTable(assayId);
            }, (table) =>
            {
                ConcentrationDataSets = table;
            });
        }

        /// <summary>
        /// The argument is the assay id taken from the selected assay row.
        /// </summary>
        private void ReadTargets(Guid runId)
        {
            RunQuery(() =>
            {
                return m_assayRepository.GetTargets(runId);
            }, (table) =>
            {
                Targets = table;
            });
        }

        private void ReadSamples(Guid sampleRecordId)
        {
            RunQuery(() =>
            {
                return m_dataSetRepository.GetSamples(sampleRecordId);
            }, (table) =>
            {
                Samples = table;
            });
        }

        private void ReadConcentrations(Guid sampleId)
        {
            RunQuery(() =>
            {
                return m_dataSetRepository.GetConcentrations(sampleId);
            }, (table) =>
            {
                Concentrations = table;
            });
        }

        /// <summary>
        /// Runs query on a background worker and hands its table to update once the worker
        /// completes. A failure shows only the exception message, and update is skipped, so the
        /// bound property keeps its old table.
        /// </summary>
        private void RunQuery(Func<DataTable> query, Action<DataTable> update)
        {
            // Captured by both handlers: the worker writes it and the completion handler reads it
            // after the work has finished.
            DataTable table = null;
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                table = query.Invoke();
            };

            worker.RunWorkerCompleted += (s, e) =>
            {
                DialogService.CloseBusyIndicator();
                if (e.Error != null)
                {
                    DialogService.ShowMessageBox(e.Error.Message, "ERROR", MessageBoxButton.OK, MessageBoxImage.Error, this);
                }
                else
                {
                    update(table);
                }
            };

            worker.RunWorkerAsync();
            // Opened after the worker starts and closed by the completion handler.
            DialogService.DisplayDialogBox(DialogStatus.Idle, "", "Loading...", true, this);
        }
    }
}
