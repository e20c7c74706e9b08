namespace Telmeria.Sysatia.Sync.WPF.UserControls
{
    using System.Collections;
    using System.Windows;
    using System.Windows.Controls;

    public partial class SysatiaComboBox : UserControl
    {
        /// <summary>
        /// Bound two-way to the inner combo's SelectedItem, so this holds the chosen item object
        /// itself rather than a value taken from it.
        /// </summary>
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(object), typeof(SysatiaComboBox));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(SysatiaComboBox));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(SysatiaComboBox), new UIPropertyMetadata(""));
        /// <summary>
        /// With the default empty path, each item is shown through its ToString.
        /// </summary>
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(SysatiaComboBox), new UIPropertyMetadata(""));

        /// <summary>
        /// Gets or sets the object selected in the combobox.
        /// </summary>
        public object SelectedValue
        {
            get { return GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the sequence that should be bound to the combobox.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the combobox's description.
        /// </summary>
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the display member path of the combobox.
        /// </summary>
        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        /// <summary>
        /// The Description label sits above the combo, and keyboard focus cross-fades the "clair"
        /// and "fonce" images over 0.2 s.
        /// </summary>
        public SysatiaComboBox()
        {
            this.InitializeComponent();
        }
    }
}
