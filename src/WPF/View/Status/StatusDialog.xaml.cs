/*
 * Status window that owns a StatusViewModel, disposing it when closed; the Close button is wired
 * once the window has initialized.
 */
using Telmeria.Sysatia.Sync.WPF.ViewModel.Status;
using System;
using System.Windows;

namespace Telmeria.Sysatia.Sync.WPF.View.Status
{
	public partial class StatusDialog : Window
	{
		public StatusDialog()
		{
			var viewModel = new StatusViewModel();

			DataContext = viewModel;
			Initialized += StatusDialog_Initialized;
			Closed += (sender, e) =>
			{
				viewModel.Dispose();
			};

			InitializeComponent();
		}

		private void StatusDialog_Initialized(object sender, EventArgs e)
		{
			CloseBtn.Click += (_sender, _e) =>
			{
				Close();
			};
		}
	}
}
