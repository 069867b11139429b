using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{

    /// <summary>
    /// View logic for diagnosis errors control
    /// </summary>
    public partial class DiagnosisErrorsUserControl : UserControl
    {
        #region Public Method

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosisErrorsUserControl"/> class.
        /// </summary>
        public DiagnosisErrorsUserControl()
        {
            // Loads the XAML markup; elements named in it cannot be used before this call.
            this.InitializeComponent();
        }

        #endregion
    }
}
