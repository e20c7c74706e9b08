/*
 * User control that stores command-source properties and two image sources, and shows one of two
 * named child elements, Enabled or Disabled, depending on whether the control is enabled. The
 * constructor sets the first visibility after the markup is loaded, and the IsEnabledChanged
 * handler updates it on each change, so exactly one of the two is visible at a time. Hidden rather
 * than Collapsed keeps the layout space of the element that is not shown.
 */
namespace Telmeria.Sysatia.Sync.WPF.UserControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class SysatiaArrowButton : UserControl
    {
        /// <summary>
        /// These are registered with no metadata, so they default to null; the class itself never
        /// invokes the command and only holds the values for bindings to use.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(SysatiaArrowButton));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(SysatiaArrowButton));
        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(SysatiaArrowButton));
        /// <summary>
        /// Image sources for the two states, null by default and not read anywhere in this class.
        /// </summary>
        public static readonly DependencyProperty ImageEnabledProperty = DependencyProperty.Register("ImageEnabled", typeof(ImageSource), typeof(SysatiaArrowButton));
        public static readonly DependencyProperty ImageDisabledProperty = DependencyProperty.Register("ImageDisabled", typeof(ImageSource), typeof(SysatiaArrowButton));

        public SysatiaArrowButton()
        {
            InitializeComponent();
            // Must come after InitializeComponent, which creates the Enabled and Disabled
            // elements; a control created disabled starts with Disabled visible.
            Enabled.Visibility = this.IsEnabled ? Visibility.Visible : Visibility.Hidden;
            Disabled.Visibility = this.IsEnabled ? Visibility.Hidden : Visibility.Visible;
        }

        private void SysatiaArrowButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
                // e.NewValue is the new IsEnabled value boxed as a bool, mapped the same way as in
                // the constructor.
                Enabled.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Hidden;
                Disabled.Visibility = (bool)e.NewValue ? Visibility.Hidden : Visibility.Visible;
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        public ImageSource ImageEnabled
        {
            get { return (ImageSource)GetValue(ImageEnabledProperty); }
            set { SetValue(ImageEnabledProperty, value); }
        }

        public ImageSource ImageDisabled
        {
            get { return (ImageSource)GetValue(ImageDisabledProperty); }
            set { SetValue(ImageDisabledProperty, value); }
        }
    }
}
