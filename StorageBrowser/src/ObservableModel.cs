/*
 * Base for view models: RaiseEvent tells bound views that the named property changed, and does
 * nothing when nobody has subscribed.
 */
using System.ComponentModel;

namespace StorageBrowser
{
    public abstract class ObservableModel : INotifyPropertyChanged
    {
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void RaiseEvent(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
