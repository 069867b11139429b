using System.Windows.Controls;


namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Hardware
{
    public partial class CountersConfigurationUserControl
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="CountersConfigurationUserControl"/> Klasse.
        /// </summary>
        public CountersConfigurationUserControl()
        {
            // Loads the XAML-defined layout; named elements exist only after this call.
            this.InitializeComponent();
        }
    }
}
