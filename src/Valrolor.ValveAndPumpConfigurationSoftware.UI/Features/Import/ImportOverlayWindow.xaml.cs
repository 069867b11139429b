using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Import
{
    public partial class ImportOverlayWindow
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="ImportOverlayWindow"/> Klasse.
        /// </summary>
        /// <param name="deviceModel">Das Geraetemodell, auf das der Content angewendet wird.</param>
        public ImportOverlayWindow(IHydraulicDeviceModel deviceModel)
        {
            // Loads the XAML layout; it must run before the DataContext is set and before any
            // named element is used.
            this.InitializeComponent();
            this.DataContext = new ImportViewModel(deviceModel);
            this.Closing += (s, a) =>
            {
                // Closing is refused while an import runs, so the dialog cannot vanish mid-write.
                // CloseCommand cancels first for that reason.
                if ((this.DataContext as ImportViewModel).IsExecuting)
                {
                    a.Cancel = true;
                }
            };
        }
    }
}
