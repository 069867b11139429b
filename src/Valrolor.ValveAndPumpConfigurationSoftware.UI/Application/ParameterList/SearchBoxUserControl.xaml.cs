/*
 * Copies the search box text into the ParameterListViewModel's SearchText when Enter is pressed,
 * when the box loses focus, or when the search button is clicked, and empties both when the clear
 * button is clicked. Focus goes to the text box on load and each time the control becomes visible,
 * with its text selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList
{
#nullable disable
    /// <summary>
    ///     This CS file describes the search box for the parameter list table.
    /// </summary>
    public partial class SearchBoxUserControl : UserControl
    {
        #region Constructors

        public SearchBoxUserControl()
        {
            InitializeComponent();
            Loaded += (sender, args) => SearchTextBox.Focus();
            IsVisibleChanged += (s, args) =>
            {
                // Only on becoming visible, not on hiding.
                if (IsVisible)
                {
                    SearchTextBox.Focus();      // to place focus on the text box for copy-paste the text to do the search
                    SearchTextBox.SelectAll();
                }
            };

            SearchTextBox.KeyDown += (sender, args) =>
            {
                // In WPF both names are the same key value, so either test matches.
                if (args.Key == Key.Enter || args.Key == Key.Return)
                {
                    // A DataContext of another type is skipped.
                    if (DataContext is ParameterListViewModel viewmodel)
                    {
                        viewmodel.SearchText = SearchTextBox.Text;
                    }
                    // Selecting the text lets the next typing replace the committed query.
                    SearchTextBox.SelectAll();
                }
            };

            SearchTextBox.LostFocus += (sender, args) =>
            {
                if (DataContext is ParameterListViewModel viewmodel)
                {
                    viewmodel.SearchText = SearchTextBox.Text;
                }
                SearchTextBox.SelectAll();
            };
        }


        #endregion

        private void clearButton_Click(object sender, RoutedEventArgs args)
        {
            SearchTextBox.Text = string.Empty;

            // Unlike the handlers above, this cast requires DataContext to be a
            // ParameterListViewModel.
            var viewmodel = (ParameterListViewModel)DataContext;
            viewmodel.SearchText = string.Empty;
        }


        private void searchButton_Click(object sender, RoutedEventArgs args)
        {
            var viewmodel = (ParameterListViewModel)DataContext;
            viewmodel.SearchText = SearchTextBox.Text;
        }
    }
}
