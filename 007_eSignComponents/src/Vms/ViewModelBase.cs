/*
 * Implements INotifyPropertyChanged so view models can raise change events by property name for
 * WPF bindings.
 */
using System.ComponentModel;

namespace eSign.Components.Vms
{
	public class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}
	}
}
