/*
 * Dialog bound to a SelectiveSyncViewModel whose folder tree is sorted by Path; validating closes
 * it with DialogResult true.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Telmeria.Sysatia.Sync.WPF.View.SelectiveSync
{
	public partial class SelectiveSync : Window
	{
		public SelectiveSync(Telmeria.Sysatia.Sync.ViewModel.SelectiveSync.SelectiveSyncViewModel vm)
		{
			this.Initialized += SelectiveSync_Initialized;
			InitializeComponent();
			// Assigned after InitializeComponent, so bindings resolve once it is set.
			DataContext = vm;
		}

		private void SelectiveSync_Initialized(object sender, EventArgs e)
		{
			this.FoldersTree.Items.SortDescriptions.Add(new SortDescription("Path", ListSortDirection.Ascending));
		}

		private void ValidateDialog(object sender, RoutedEventArgs e)
		{
			// For a window opened with ShowDialog, this makes ShowDialog return true.
			DialogResult = true;
			Close();
		}
	}
}
