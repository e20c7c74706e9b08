/*
 * A user control whose data context is the HowToWindowViewModel passed in, set before
 * InitializeComponent so the XAML's bindings find it as they load.
 */
using System.Windows.Controls;
using Telmeria.Sysatia.Sync.WPF.ViewModel.HowTo;

namespace Telmeria.Sysatia.Sync.WPF.View.HowTo
{
    /// <summary>
    /// Interaction logic for HowToRecoverPassword.xaml
    /// </summary>
    public partial class HowToRecoverPassword : UserControl
    {
        public HowToRecoverPassword(HowToWindowViewModel viewmodel)
        {
            DataContext = viewmodel;
            InitializeComponent();
        }
    }
}
