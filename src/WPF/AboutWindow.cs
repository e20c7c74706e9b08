/*
 * Shows a window whose bindings read from a caller-supplied object, set before the markup loads.
 */
using System.Windows;

namespace Telmeria.Sysatia.Sync.WPF
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow(object dataContext)
        {
            this.DataContext = dataContext;
            InitializeComponent();
        }
    }
}
