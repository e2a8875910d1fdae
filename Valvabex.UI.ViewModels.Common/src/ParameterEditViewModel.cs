/*
 * Wraps a single IParameter for editing in a dialog, exposing a display name, a maximum input
 * length and the value as text. Text written back is converted to the runtime type of the
 * parameter's current value before it is stored. Conversion errors are shown as a message box
 * instead of propagating.
 */
using System;
using System.ComponentModel;
using Valvabex.Generics;
using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.UI.ViewModels.Common.Properties;
using System.Windows;
using Valvabex.UI.InstrumentViewModel;

namespace Valvabex.UI.ViewModels.Common
{
    public class ParameterEditViewModel
    {
        public ParameterEditViewModel(IParameter parameter, IDialogService dialogService, int maxLength = 50)
        {
            Parameter = parameter;
            DialogService = dialogService;
            MaxLength = maxLength;
        }

        #region Non-Public Properties

        protected IParameter Parameter
        {
            get;
            private set;
        }

        protected IDialogService DialogService
        {
            get;
            private set;
        }
        #endregion

        #region Public Properties

        public int MaxLength
        {
            get;
            private set;
        }

        public string Name
        {
            get 
            {
                // Falls back to Name when DisplayName is null or empty.
                return string.IsNullOrEmpty(Parameter.DisplayName) ? Parameter.Name : Parameter.DisplayName;
            }
        }

        public string Value
        {
            get
            {
                return Parameter.Value.ToString();
            }
            // For a parameter currently holding the int 5, "12" stores 12. "abc" throws a
            // FormatException, the message is shown if a DialogService was supplied, and the
            // parameter keeps 5.
            set
            {
                try
                {
                    var objectValue = Convert.ChangeType(value, Parameter.Value.GetType());
                    Parameter.Value = objectValue;
                }
                catch (Exception e)
                {
                    string message = e.Message;
                    string messageCaption = Resources.InvalidValueTilte;
                    if (DialogService != null)
                    {
                        DialogService.ShowMessageBox(message, messageCaption, MessageBoxButton.OK, MessageBoxImage.Error, null);
                    }
                }
            }
        }
        #endregion

    }
}
