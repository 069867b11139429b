using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{

    /// <summary>
    /// View logic for diagnosis counter GEN2 control
    /// </summary>
    public partial class DiagnosisCounterGen2UserControl : UserControl
    {
        #region Public Method

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosisCounterGen2UserControl"/> class.
        /// </summary>
        public DiagnosisCounterGen2UserControl()
        {
            // Loads the XAML markup; named elements from the markup are null until this call
            // returns.
            this.InitializeComponent();
        }

        #endregion
    }
}
