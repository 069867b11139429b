using System.Windows.Controls;


namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Hardware
{
    public partial class ExternalLvdtInputConfigurationUserControl
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="ExternalLvdtInputConfigurationUserControl"/> Klasse.
        /// </summary>
        public ExternalLvdtInputConfigurationUserControl()
        {
            // Loads the XAML-defined layout; named elements are only available after this call.
            this.InitializeComponent();
        }
    }
}
