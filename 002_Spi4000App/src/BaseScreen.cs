/*
 * Base WPF user control for the app's screens. It raises PropertyChanged for bindings and offers
 * empty virtual hooks (time bar, test done, help, fast and temperature refresh) that each screen
 * overrides as it needs.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Spi4000App
{
	public partial class BaseScreen : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public BaseScreen() { Focusable = true;}

		private void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
			}
		}

		/// <summary>
		/// A null name tells WPF bindings that every property changed.
		/// </summary>
		public virtual void OnPropertyChanged(string propertyName = null) { PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }

		public virtual void UpdateTimeBar(double Current, double Time) { }
		public virtual void OnTestDone() { }
		public virtual void OnHelp() { }
		public virtual void FastRefresh(double I) { }
		public virtual void TemperatureRefresh() { }

		public virtual void Refresh()
        {
			// Setting DataContext to null and back makes every binding on the control read its
			// source again.
			object item = DataContext;
			DataContext = null;
			DataContext = item;
			OnPropertyChanged();
        }
		protected virtual void OnMouseLeftButtonDown(object sender, RoutedEventArgs e)  { }
	}
}
