/*
 * Code-behind for the communication overview control. Its view model is held in a static property,
 * so every instance of the control binds to the same overview and the same entries.
 */
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.GlobalCommunicationOverview
{
    /// <summary>
    /// Interaction logic for GlobalCommunicationOverviewUserControl.xaml
    /// </summary>
    public partial class GlobalCommunicationOverviewUserControl : UserControl
    {
        #region Constructors (1)

        public GlobalCommunicationOverviewUserControl()
        {
            InitializeComponent();
            // Only the first constructed control creates the view model. Later instances reuse it,
            // keeping the collected entries and subscriptions.
            CurrentViewModel ??= new GlobalCommunicationOverviewViewModel();
            DataContext = CurrentViewModel;
        }

        #endregion Constructors

        #region Properties (1)

        // Public Properties (1) 

        public static GlobalCommunicationOverviewViewModel CurrentViewModel { get; private set; }

        #endregion Properties
    }
}
