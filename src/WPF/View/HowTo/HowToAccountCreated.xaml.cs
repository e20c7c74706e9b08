/*
 * Shows the fixed account-created step; it has no data context or logic of its own.
 */
using System.Windows.Controls;

namespace Telmeria.Sysatia.Sync.WPF.View.HowTo
{
    /// <summary>
    /// Interaction logic for HowToAccountCreated.xaml
    /// </summary>
    public partial class HowToAccountCreated : UserControl
    {
        public HowToAccountCreated()
        {
            InitializeComponent();
        }
    }
}
