namespace Telmeria.Sysatia.Sync.WPF.ViewModel.HowTo
{
	public partial class HowToWindowViewModel
	{
		/// <summary>
		/// Accepts the information step (MiscInfo stays as typed) and moves to the last step; the
		/// index is pushed first so Previous can come back here.
		/// </summary>
		private void ActionValidateInformation(object o)
		{
			_selectedIndexStack.Push(_selectedIndex);

			SelectedIndex++;

			InformationLabel = "";
			ErrorVisibility = System.Windows.Visibility.Hidden;
			ErrorLabel = "";
		}
	}
}
