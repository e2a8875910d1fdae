/*
 * Wraps a parameter from a stored item. The constructor loads nothing, so Parameter must be
 * assigned before Name or Value are read. Writing Value changes the parameter and stores it back
 * into the item's data.
 */
namespace StorageBrowser
{
    using Valvabex.Generics;
    using Valvabex.StorageManager.Contracts;

    public class ParameterViewModel : ItemViewModel
    {
        private Parameter m_parameter;

        public ParameterViewModel(StoredItem item) : base(item)
        {
        }

        public string Name
        {
            get
            {
                return m_parameter.Name;
            }

            set
            {
                // Not supported.
            }
        }

        public object Value
        {
            get
            {
                return m_parameter.Value;
            }

            set
            {
                m_parameter.Value = value;

                // Writes the whole parameter object into the stored item, not just the new value.
                StoredItem.UpdateData(Parameter);
            }
        }

        public Parameter Parameter
        {
            get
            {
                return m_parameter;
            }

            set
            {
                m_parameter = value;
            }
        }
    }
}
