/*
 * Shows the account-creation step bound to a shared view model, and lists its country choices
 * sorted by display name.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Telmeria.Sysatia.Sync.Miscellaneous;
using Telmeria.Sysatia.Sync.WPF.ViewModel.HowTo;

namespace Telmeria.Sysatia.Sync.WPF.View.HowTo
{
    /// <summary>
    /// Interaction logic for HowToAccountCreation.xaml
    /// </summary>
    public partial class HowToAccountCreation : UserControl
    {
        HowToWindowViewModel _vm;

        public HowToAccountCreation(HowToWindowViewModel viewmodel)
        {
            this._vm = viewmodel;
            // Subscribed before InitializeComponent so the handler runs once the markup has
            // loaded.
            this.Initialized += HowToAccountCreation_Initialized;
            InitializeComponent();
        }

        private void HowToAccountCreation_Initialized(object sender, System.EventArgs e)
        {
            this.DataContext = this._vm;
            // Sorting the items view orders what the combo box shows, A to Z by DisplayName,
            // without reordering the bound source.
            Country.comboBox.Items.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
        }
    }
}
