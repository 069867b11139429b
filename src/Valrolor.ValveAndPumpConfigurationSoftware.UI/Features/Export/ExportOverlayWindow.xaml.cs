/*
 * Shows the export view in a window whose data context is a new ExportViewModel built from the
 * given device model, and cancels every attempt to close the window while that view model reports
 * IsExecuting as true.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System.ComponentModel;
using System.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Export
{
    public partial class ExportOverlayWindow : Windows.ValrolorWindow
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ExportOverlayWindow(IHydraulicDeviceModel deviceModel)
        {
            InitializeComponent();
            DataContext = new ExportViewModel(deviceModel);
            Closing += new CancelEventHandler((s, a) =>
            {
                if ((DataContext as ExportViewModel).IsExecuting)
                {
                    // Cancelling here keeps the window open until the export finishes and
                    // IsExecuting turns false.
                    a.Cancel = true;
                }
            });
        }

        #endregion  Constructors
    }
}
