namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.EtherCatConfiguration
{
    /// <summary>
    /// A window that lets configure EtherCat
    /// </summary>
    public partial class EtherCatConfigurationWindow
    {
        /// <summary>
        /// Initializes a new instanze of the EtherCatConfigurationWindow-class
        /// </summary>
        public EtherCatConfigurationWindow()
        {
            InitializeComponent();
            // Each window gets its own view model, whose constructor resets the session inputs.
            DataContext = new EtherCatConfigurationViewModel();
        }
    }
}
