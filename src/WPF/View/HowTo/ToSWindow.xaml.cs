using System.Windows;

namespace Telmeria.Sysatia.Sync.WPF
{
    /// <summary>
    /// Shows the terms of use; TosWindowViewModel sets the data context and fills the text.
    /// </summary>
    public partial class ToSWindow : Window
    {
        public ToSWindow()
        {
            InitializeComponent();
        }
    }
}
