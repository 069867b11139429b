/*
 * Code-behind for the filter area: when a node in the parameter-group tree is selected, that group
 * is pushed into the ParameterListViewModel held in DataContext and the combo box dropdown hosting
 * the tree is closed.
 */
using System.Windows;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices;


namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList
{
    public partial class FilterAreaUserControl : System.Windows.Controls.UserControl
    {
        public FilterAreaUserControl()
        {
            InitializeComponent();
        }

        private void DeviceParameterGroupTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> args)
        {
            // A null selection, as when the tree's items are cleared, returns early so the view
            // model keeps its current group and the dropdown stays open.
            if (this.DeviceParameterGroupTreeView.SelectedItem == null)
            {
                return;
            }

            var viewModel = (ParameterListViewModel)this.DataContext;
            // The 'as' cast gives null for any item that is not a DeviceParameterGroup, which
            // clears the view model's selected group.
            viewModel.SelectedDeviceParameterGroup = this.DeviceParameterGroupTreeView.SelectedItem as DeviceParameterGroup;

            this.DeviceParameterGroupComboBox.CloseDropDown();
        }
    }
}
