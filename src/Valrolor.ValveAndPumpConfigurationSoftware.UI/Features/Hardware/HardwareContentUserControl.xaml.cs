using System.Windows.Controls;


namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Hardware
{
    public partial class HardwareContentUserControl
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="HardwareContentUserControl"/> Klasse.
        /// </summary>
        public HardwareContentUserControl()
        {
            // Loads the XAML-defined layout; it must run before named elements are used.
            this.InitializeComponent();
        }


    }
}
