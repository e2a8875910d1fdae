/*
 * A bindable name and value pair; ToString returns the name, so lists that show the item display
 * its name.
 */
namespace Valvabex.UI.ViewModels
{
    public class NamedItem : ViewModelBase
    {
        private string _name;
        private object _value;

        public NamedItem()
        {
        }

        public NamedItem(string name, object value)
        {
            _name = name;
            _value = value;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public object Value
        {
            get { return _value; }
            set
            {
                // Object comparison is by reference, so assigning an equal but separately boxed
                // value still raises PropertyChanged.
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Returns an empty string for a null value.
        /// </summary>
        public string GetValueAsString()
        {
            return Value == null ? string.Empty : Value.ToString();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
