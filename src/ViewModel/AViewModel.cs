using System.Collections.Generic;
using System.ComponentModel;

namespace Telmeria.Sysatia.Sync.ViewModel
{
	public abstract class AViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Sets the field and notifies when the value changes, or always when forced; answers
		/// whether the value changed.
		/// </summary>
		protected bool ChangeProperty<T>(string propertyName, ref T field, T value, bool force = false)
		{
			bool changed = !EqualityComparer<T>.Default.Equals(field, value);
			field = value;
			if (changed || force)
				NotifyPropertyChanged(propertyName);
			return changed;
		}
	}
}
