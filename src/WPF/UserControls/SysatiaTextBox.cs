/*
 * User control exposing two bindable strings, Text and Description, both empty by default; the
 * class adds nothing beyond loading its markup.
 */
namespace Telmeria.Sysatia.Sync.WPF.UserControls
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class SysatiaTextBox : UserControl
    {

        /// <summary>
        /// The metadata does not set two-way binding by default, so a binding that must carry edits
        /// back to its source needs Mode=TwoWay set explicitly.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SysatiaTextBox), new UIPropertyMetadata(""));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(SysatiaTextBox), new UIPropertyMetadata(""));

        /// <summary>
        /// Gets or sets the label's text.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text field's description.
        /// </summary>
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public SysatiaTextBox()
        {
            this.InitializeComponent();
        }
    }
}
