/*
 * One confirmable checklist entry holding a message, an optional parameter, a prompt with a level
 * and a confirmed flag; each raises PropertyChanged only when it changes.
 */
namespace Valvabex.UI.ViewModels
{
    public class CheckListItemViewModel : ViewModelBase
    {
        private bool _isConfirmed;
        private string _messsage;
        private object _parameter;
        private string _prompt;
        private int _promptLevel;

        public CheckListItemViewModel()
        {
        }

        /// <summary>
        /// Writes the fields directly, so no PropertyChanged is raised during construction.
        /// </summary>
        public CheckListItemViewModel(string message, object parameter = null)
        {
            _messsage = message;
            _parameter = parameter;
        }

        public bool IsConfirmed
        {
            get { return _isConfirmed; }
            set
            {
                if (_isConfirmed != value)
                {
                    _isConfirmed = value;
                    OnPropertyChanged("IsConfirmed");
                }
            }
        }

        public string Message
        {
            get { return _messsage; }
            set
            {
                if (_messsage != value)
                {
                    _messsage = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        public object Parameter
        {
            get { return _parameter; }
            set
            {
                // Parameter compares by reference, so assigning a separately boxed copy of an
                // equal value still raises a change.
                if (_parameter != value)
                {
                    _parameter = value;
                    OnPropertyChanged("Parameter");
                }
            }
        }

        public string Prompt
        {
            get { return _prompt; }
            set
            {
                if (_prompt != value)
                {
                    _prompt = value;
                    OnPropertyChanged("Prompt");
                }
            }
        }

        public int PromptLevel
        {
            get { return _promptLevel; }
            set
            {
                if (_promptLevel != value)
                {
                    _promptLevel = value;
                    OnPropertyChanged("PromptLevel");
                }
            }
        }
    }
}
