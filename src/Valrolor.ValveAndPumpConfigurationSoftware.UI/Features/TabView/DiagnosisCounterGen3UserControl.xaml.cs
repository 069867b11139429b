using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{

    /// <summary>
    /// View logic for diagnosis counter GEN3 control
    /// </summary>
    public partial class DiagnosisCounterGen3UserControl : UserControl
    {
        #region Public Method

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosisCounterGen3UserControl"/> class.
        /// </summary>
        public DiagnosisCounterGen3UserControl()
        {
            // Loads the XAML markup for this control; its named elements exist only after this
            // call.
            this.InitializeComponent();
        }

        #endregion
    }
}
