using System.Windows.Controls;


namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Hardware
{
    public partial class ExternalLvdtInputTabUserControl
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="ExternalLvdtInputTabUserControl"/> Klasse.
        /// </summary>
        public ExternalLvdtInputTabUserControl()
        {
            // Loads the XAML-defined layout; named elements exist only after this call.
            this.InitializeComponent();
        }
    }
}
