using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ParameterList
{
#nullable disable

	// Window that displays the device parameter list
    public partial class ParameterListWindow : ValrolorWindow
    {
        #region Constructors

        public ParameterListWindow(MainViewModel mainViewModel)
        {
            InitializeComponent();

            // Only the first window creates the view model; later windows reuse Current and ignore
            // their mainViewModel argument, so the search text and list state carry over between
            // openings.
            var parameterlistViewModel = ParameterListWindow.Current;
            if (parameterlistViewModel == null)
            {
                parameterlistViewModel = new ParameterListViewModel(mainViewModel);
                ParameterListWindow.Current = parameterlistViewModel;
            }
            DataContext = parameterlistViewModel;

        }

		// Provide a convenient way to access the most recently initialized ParameterListViewModel.
        internal static ParameterListViewModel Current { get; set; }

        #endregion

    }
}
