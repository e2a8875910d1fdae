/*
 * Lets the user pick one parameter from a name-keyed table, shows its current value as text, and
 * converts newly typed text into the runtime type of that parameter's value. Selecting a name
 * looks the parameter up in the table, fills CurrentValue and clears any pending new value.
 * Setting NewValue then converts the text against the selected entry and keeps the result in
 * NewValueAsObject for the caller to read. Conversion failures are reported through ShowError
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using Valvabex.Generics;
using Valvabex.UI.ViewModels.Common.Properties;
using System.Collections.ObjectModel;
using Valvabex.UI.InstrumentViewModel;
using Valvabex.UI.ViewModels.Dialogs;

namespace Valvabex.UI.ViewModels.Common
{
    public class NVSParametersViewModel : NavigationDialogViewModelBase
    {
        private string m_currentValue;
        private string m_selectedParameterName;

        /// <summary>
        /// This holds the caller's dictionary itself. Its keys are what SelectedParameterName is
        /// looked up by, while ParameterNames is filled from each parameter's Name, so the two must
        /// match for a listed name to be selectable.
        /// </summary>
        private readonly  Dictionary<string, IParameter> m_parameterTable;       
        
        public NVSParametersViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, Dictionary<string, IParameter> parameters)
            : base(navigationController, dialogService)
        {
            ParameterNames = new ObservableCollection<string>();

            m_parameterTable = parameters;
            foreach (var parameter in parameters.Values)
            {
                ParameterNames.Add(parameter.Name);
            }
        }

        public ObservableCollection<string> ParameterNames
        {
            get;
            private set;
        }

        public override bool CanExecuteAction(object parameter)
        {
            return true;
        }

        public string CurrentValue
        {
            get{
                return m_currentValue;
            }
            set
            {
                m_currentValue = value;
                OnPropertyChanged("CurrentValue");
            }
        }

        /// <summary>
        /// Gets or set parameter text only - NewValue has type of underlying parameter.
        /// </summary>
        public string SelectedParameterName
        {
            get{
                return m_selectedParameterName;
            }
            // Looking up a name that is not a key throws KeyNotFoundException from this setter.
            // Clearing NewValueAsObject before assigning NewValue matters: the NewValue setter
            // ignores null apart from raising PropertyChanged, so the view re-reads the getter and
            // shows an empty string for the newly chosen parameter.
            set
            {
                m_selectedParameterName = value;
                CurrentValue = m_parameterTable[value].Value.ToString();
                NewValueAsObject = null;
                NewValue = null;
                OnPropertyChanged("SelectedParameterName");
            }
        }

        /// <summary>
        /// Typed result of the last successful conversion, or null after a new selection; callers
        /// read this rather than the string.
        /// </summary>
        public Object NewValueAsObject
        {
            get;
            private set;
        }

        /// <summary>
        /// Get or sets new value as string.  Value is converted based on the type of the selected parameter's value.  Exceptions are display in error message.
        /// </summary>
        public string NewValue
        {
            get{ 
                if (NewValueAsObject != null)
                {
                    return NewValueAsObject.ToString();
                }
                else
                {
                    return "";
                }        
            }
            // The target type comes from the selected parameter's current value. If it holds the
            // double 1.5, the text "2.75" becomes the double 2.75, while "x" fails, ShowError is
            // called and NewValueAsObject keeps its previous value. PropertyChanged is raised in
            // both cases, so a rejected entry is replaced in the view by the last accepted value.
            set
            {
                try
                {
                    if (value != null)
                    {
                        var underlyingParameterType = m_parameterTable[SelectedParameterName].Value.GetType();
                        var newValueAsObject = Convert.ChangeType(value, underlyingParameterType);
                        NewValueAsObject = newValueAsObject;
                    }
                }catch(Exception ex)
                {
                    ShowError("Invalid Value", ex);
                }
                OnPropertyChanged("NewValue"); 
            }
        }
    }
}
