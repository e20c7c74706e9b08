/*
 * Modal message dialog built from a message and a list of button labels, where a button's position
 * in the list sets its ButtonRole: index 0 is Validate, 1 is Cancel and later ones are user
 * buttons. The constructor creates the buttons before InitializeComponent. The Initialized handler
 * then puts the message and buttons in place, with Cancel moved to the end of the bar. A click
 * records the role and closes the window with a true dialog result, and the static Show helpers
 * turn any other way of closing into Cancel.
 */
namespace Telmeria.Sysatia.Sync.WPF.UserControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;

    public partial class SysatiaMessageBox : SysatiaWindow
    {
        public enum ButtonRole { Validate, Cancel, UserButton1, UserButton2, UserButton3 };
        public ButtonRole SelectedItem
        {
            get;
            private set;
        }

        private string _message;
        private Button[] _buttons;

        public SysatiaMessageBox(string message, params string[] buttonLabels)
        {
            //Don't display the close button
            ShowDecoration = false;
            _message = message;
            _buttons = new Button[buttonLabels.Length];
            for (int i = 0; i < buttonLabels.Length; ++i)
            {
                // Only the second button is marked IsCancel, so pressing Escape clicks it and
                // yields Cancel; a box with a single label has no cancel button.
                var btn = new Button() { Content = buttonLabels[i], IsCancel = (i == 1) };
                btn.Click += this.btn_Click;
                _buttons[i] = btn;
            }
            // Subscribed before InitializeComponent so the handler is in place when initialization
            // completes and the named MessageBlock and ButtonsBar elements exist.
            Initialized += SysatiaMessageBox_Initialized;
            InitializeComponent();
        }
        private void SysatiaMessageBox_Initialized(object sender, EventArgs e)
        {
            MessageBlock.Text = _message;
            if (_buttons.Length > 0)
            {
                ButtonsBar.Children.Add(_buttons[0]);
                // Bar order is button 0, then buttons 2 onward, then button 1; with the labels Ok,
                // Cancel, Retry the bar reads Ok, Retry, Cancel.
                for (int i = 2; i < _buttons.Length; ++i)
                {
                    ButtonsBar.Children.Add(_buttons[i]);
                }
                if (_buttons.Length > 1)
                {
                    ButtonsBar.Children.Add(_buttons[1]);
                }
            }
        }
        void btn_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's index in _buttons is cast directly to ButtonRole, so index 3
            // gives UserButton2.
            int index = Array.IndexOf<object>(_buttons, sender);
            if (index < 0)
            {
                return;
            }
            this.SelectedItem = (ButtonRole)index;
            this.DialogResult = true;
            this.Close();
        }

        public static ButtonRole Show(string message, string validateLabel, string cancelLabel)
        {
            var msgBox = new SysatiaMessageBox(message, validateLabel, cancelLabel);
            var r = msgBox.ShowDialog();
            // A null or false result means the window closed without a button click, which is
            // reported as Cancel.
            if (!r.HasValue || !r.Value)
            {
                return ButtonRole.Cancel;
            }
            return msgBox.SelectedItem;
        }

        public static ButtonRole Show(string message, string validateLabel, string cancelLabel, string user1Label)
        {
            var msgBox = new SysatiaMessageBox(message, validateLabel, cancelLabel, user1Label);
            var r = msgBox.ShowDialog();
            if (!r.HasValue || !r.Value)
            {
                return ButtonRole.Cancel;
            }
            return msgBox.SelectedItem;
        }
    }
}
