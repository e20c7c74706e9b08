/*
 * Preferences window: its view model is created before InitializeComponent, so XAML bindings find
 * a DataContext when the markup loads, and it is disposed when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telmeria.Sysatia.Sync
{
	public partial class PreferencesV2 : Window
	{
		public PreferencesV2(WPF.ViewModel.MainWindowViewModel mainWindowVM)
		{
			this.DataContext = new WPF.ViewModel.Preferences.PreferencesViewModel(this);
			this.Initialized += PreferencesV2_Initialized;
			this.Closed += PreferencesV2_Closed;
			InitializeComponent();
		}

		private void PreferencesV2_Closed(object sender, EventArgs e)
		{
			var d = this.DataContext as IDisposable;
			if (d != null) d.Dispose();
		}

		public enum Tab
		{
			General = 0,
			SyncDirs = 1,
			Network = 2,
		}

		/// <summary>
		/// Both directions are plain casts with no range check, so the enum values must match the
		/// tab order; SelectedIndex 1 reads as SyncDirs.
		/// </summary>
		public Tab ActiveTab {
			get {
				return (Tab) MainTabControl.SelectedIndex;
			}
			set {
				MainTabControl.SelectedIndex = (int) value;
			}
		}

		private void PreferencesV2_Initialized(object sender, EventArgs e)
		{
		}
	}
}
