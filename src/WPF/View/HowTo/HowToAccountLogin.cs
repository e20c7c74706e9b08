/*
 * Shows the login step bound to a shared view model and prefills the password box from a
 * previously entered SecureString.
 */
using System.Runtime.InteropServices;
using System.Windows.Controls;
using Telmeria.Sysatia.Sync.WPF.ViewModel.HowTo;

namespace Telmeria.Sysatia.Sync.WPF.View.HowTo
{
    /// <summary>
    /// Interaction logic for HowToAccountLogin.xaml
    /// </summary>
    public partial class HowToAccountLogin : UserControl
    {
        HowToWindowViewModel _vm;

        public HowToAccountLogin(HowToWindowViewModel viewmodel)
        {
            this._vm = viewmodel;
            this.Initialized += HowToAccountLogin_Initialized;
            InitializeComponent();
        }

        private void HowToAccountLogin_Initialized(object sender, System.EventArgs e)
        {
            this.DataContext = this._vm;

            // Nothing is prefilled when no earlier password was kept.
            if (_vm.PreviousPassword != null)
            {
                // The SecureString is copied to an unmanaged BSTR so it can be turned into the
                // plain string a password box accepts.
                var valuePtr = Marshal.SecureStringToBSTR(_vm.PreviousPassword);
                try
                {
                    Password.Password.Password = Marshal.PtrToStringBSTR(valuePtr);
                }
                finally
                {
                    // Runs in finally so the unmanaged copy is freed even if the assignment
                    // throws.
                    Marshal.FreeBSTR(valuePtr);
                }
            }
        }
    }
}
