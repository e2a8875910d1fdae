/*
 * Holds one editor page's title and script text, raising a change notification only when a new
 * value differs from the stored one, so views bound to the page refresh without redundant updates.
 */
using Valvabex.UI.ViewModels.Common;

namespace Valvabex.UI.ViewModels.Common
{
    public class ScriptPage : ViewModelBase
    {
        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        private string _code;

        public string Code
        {
            get => _code;
            set
            {
                if (_code != value)
                {
                    _code = value;
                    OnPropertyChanged("Code");
                }
            }
        }
    }
}
