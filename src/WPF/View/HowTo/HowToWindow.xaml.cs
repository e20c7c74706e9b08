using System.Windows;
using Telmeria.Sysatia.Sync.WPF.ViewModel.HowTo;

namespace Telmeria.Sysatia.Sync.WPF.View.HowTo
{
    /// <summary>
    /// The first-run wizard: the account screens of HowToWindowViewModel.CurrentUserControl on the
    /// first step, then the synchronized folder, the slideshow and the last step.
    /// </summary>
    public partial class HowToWindow : Window
    {
        public HowToWindow()
        {
            DataContext = new HowToWindowViewModel(this);
            InitializeComponent();
        }
    }
}
