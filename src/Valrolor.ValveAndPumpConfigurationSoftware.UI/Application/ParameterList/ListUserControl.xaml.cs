/*
 * Keeps the parameter DataGrid's twenty column widths in the ParameterListViewModel and runs
 * sorting through that view model instead of the grid. The view model is captured once, in the
 * constructor or on the first DataContext change. Stored widths are applied to the columns on
 * Loaded. Current widths are written back on Unloaded or when the main window starts closing.
 * Header clicks only set the view model's sort column and direction.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList
{
    public partial class ListUserControl : System.Windows.Controls.UserControl
    {
        public ListUserControl()
        {
            InitializeComponent();

            // Widths are saved on both paths, so the view model gets the current ActualWidth
            // values however the control goes away.
            App.CurrentApp.MainWindow.Closing += (s, a) =>
            {
                saveColumnWidth();
            };
            Unloaded += (s, a) =>
            {
                saveColumnWidth();
            };

            // DataContext is usually still null in the constructor, so the view model is normally
            // picked up by the DataContextChanged handler below.
            ViewModel = DataContext as ParameterListViewModel;
            DataContextChanged += (s, a) =>
            {
                // The ?? keeps the first non-null view model, so later DataContext changes are
                // ignored. Loaded and saveColumnWidth dereference ViewModel without a check, so
                // one must be set before they run.
                ViewModel = ViewModel ?? DataContext as ParameterListViewModel;
            };

            Loaded += (s, a) => 
            {
                // must be set on the loaded event, otherwise an exception is thrown due to a 0 width column after the switch to .net 10.X
                DataGrid.Columns[0].Width = ViewModel.CanOpenAddressColumnWidth;
                // These indices assume the grid's column order matches the named columns read in
                // saveColumnWidth. Reordering the columns in XAML would restore widths onto the
                // wrong columns.
                DataGrid.Columns[1].Width = ViewModel.FirmwareXmlIndexColumnWidth;
                DataGrid.Columns[2].Width = ViewModel.ObjectCodeColumnWidth;
                DataGrid.Columns[3].Width = ViewModel.ProfibusAddressColumnWidth;
                DataGrid.Columns[4].Width = ViewModel.SercosAddressColumnWidth;
                DataGrid.Columns[5].Width = ViewModel.SercosAttrColumnWidth;
                DataGrid.Columns[6].Width = ViewModel.SercosProtocolsColumnWidth;
                DataGrid.Columns[7].Width = ViewModel.ShortNameColumnWidth;
                DataGrid.Columns[8].Width = ViewModel.DataTypeColumnWidth;
                DataGrid.Columns[9].Width = ViewModel.ParameterNameColumnWidth;
                DataGrid.Columns[10].Width = ViewModel.ValueColumnWidth;
                DataGrid.Columns[11].Width = ViewModel.UnitColumnWidth;
                DataGrid.Columns[12].Width = ViewModel.RangeColumnWidth;
                DataGrid.Columns[13].Width = ViewModel.DescriptionColumnWidth;
                DataGrid.Columns[14].Width = ViewModel.BlkColumnWidth;
                DataGrid.Columns[15].Width = ViewModel.DefColumnWidth;
                DataGrid.Columns[16].Width = ViewModel.DscColumnWidth;
                DataGrid.Columns[17].Width = ViewModel.CmtColumnWidth;
                DataGrid.Columns[18].Width = ViewModel.AccessTypeColumnWidth;
                DataGrid.Columns[19].Width = ViewModel.CanSupportedProtocolsColumnWidth;
            };
        }

        private ParameterListViewModel ViewModel { get; set; }

        /// <summary>
        /// ActualWidth is the rendered width. Storing it as a plain number means the Loaded handler
        /// restores it as a fixed pixel width.
        /// </summary>
        private void saveColumnWidth()
        {
            ViewModel.CanOpenAddressColumnWidth = CanOpenAddressColumn.ActualWidth;
            ViewModel.FirmwareXmlIndexColumnWidth = FirmwareXmlIndexColumn.ActualWidth;
            ViewModel.ObjectCodeColumnWidth = ObjectCodeColumn.ActualWidth;
            ViewModel.ProfibusAddressColumnWidth = ProfibusAddressColumn.ActualWidth;
            ViewModel.SercosAddressColumnWidth = SercosAddressColumn.ActualWidth;
            ViewModel.SercosAttrColumnWidth = SercosAttrColumn.ActualWidth;
            ViewModel.SercosProtocolsColumnWidth = SercosProtocolsColumn.ActualWidth;
            ViewModel.ShortNameColumnWidth = ShortNameColumn.ActualWidth;
            ViewModel.DataTypeColumnWidth = DataTypeColumn.ActualWidth;
            ViewModel.ParameterNameColumnWidth = ParameterNameColumn.ActualWidth;
            ViewModel.ValueColumnWidth = ValueColumn.ActualWidth;
            ViewModel.UnitColumnWidth = UnitColumn.ActualWidth;
            ViewModel.RangeColumnWidth = RangeColumn.ActualWidth;
            ViewModel.DescriptionColumnWidth = DescriptionColumn.ActualWidth;
            ViewModel.BlkColumnWidth = BlkColumn.ActualWidth;
            ViewModel.DefColumnWidth = DefColumn.ActualWidth;
            ViewModel.DscColumnWidth = DscColumn.ActualWidth;
            ViewModel.CmtColumnWidth = CmtColumn.ActualWidth;
            ViewModel.AccessTypeColumnWidth = AccessTypeColumn.ActualWidth;
            ViewModel.CanSupportedProtocolsColumnWidth = CanSupportedProtocolsColumn.ActualWidth;
        }

        private void DataGrid_Sorting(object sender, System.Windows.Controls.DataGridSortingEventArgs args)
        {
            SortColumn column;

            // Enum.TryParse maps the column's SortMemberPath to a SortColumn member by name. A
            // column whose path matches no member is not sorted, but the event is still marked
            // handled.
            if ((DataContext is ParameterListViewModel) && Enum.TryParse(args.Column.SortMemberPath, out column))
            {
                // On a click on a different column, the current SortDirection is kept as is. On a
                // second click on the same column it flips: Ascending then Descending, then
                // Ascending again.
                bool sortDirectionReset = ViewModel.SortColumn != column;

                ViewModel.SortColumn = column;
                if (!sortDirectionReset)
                {
                    ViewModel.SortDirection = ViewModel.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                }

                // Copying the direction onto the column makes the header show the matching sort
                // arrow, because the grid's own sort never runs.
                args.Column.SortDirection = ViewModel.SortDirection;
            }

            // Prevent the sorting from being performed by the DataGrid's internal mechanism
            args.Handled = true;
        }

        /// <summary>
        /// The preview event on the surrounding border flips the ToggleButton directly and marks
        /// the event handled, so the button's own click does not toggle it a second time.
        /// </summary>
        private void ToggleButtonBorder_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (args.Source is System.Windows.Controls.Primitives.ToggleButton)
            {
                ((System.Windows.Controls.Primitives.ToggleButton)args.Source).IsChecked = !((System.Windows.Controls.Primitives.ToggleButton)args.Source).IsChecked;
                args.Handled = true;
            }
        }
    }
}
