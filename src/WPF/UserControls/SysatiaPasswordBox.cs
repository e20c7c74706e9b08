/*
 * User control exposing one bindable Description string, empty by default; the class adds nothing
 * beyond loading its markup.
 */
namespace Telmeria.Sysatia.Sync.WPF.UserControls
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class SysatiaPasswordBox : UserControl
    {
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(SysatiaPasswordBox), new UIPropertyMetadata(""));

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public SysatiaPasswordBox()
        {
            this.InitializeComponent();
        }
    }
}
