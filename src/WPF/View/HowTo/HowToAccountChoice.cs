/*
 * Shows the account-choice step, bound to a shared view model that becomes its DataContext once
 * the control has finished initializing.
 */
using System.Windows.Controls;
using Telmeria.Sysatia.Sync.WPF.ViewModel.HowTo;

namespace Telmeria.Sysatia.Sync.WPF.View.HowTo
{
    /// <summary>
    /// Interaction logic for HowToAccountChoice.xaml
    /// </summary>
    public partial class HowToAccountChoice : UserControl
    {
        HowToWindowViewModel _vm;

        public HowToAccountChoice(HowToWindowViewModel viewmodel)
        {
            this._vm = viewmodel;
            // The handler is attached before InitializeComponent so it is already in place when
            // Initialized is raised.
            this.Initialized += HowToAccountChoice_Initialized;
            InitializeComponent();
        }

        private void HowToAccountChoice_Initialized(object sender, System.EventArgs e)
        {
            this.DataContext = this._vm;
        }
    }
}
