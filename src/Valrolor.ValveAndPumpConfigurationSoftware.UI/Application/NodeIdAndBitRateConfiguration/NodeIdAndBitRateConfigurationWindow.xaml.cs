/*
 * Hosts the node ID and bit rate configuration dialog for one device and binds it to a view model
 * built from that device. While the window is visible it pauses the shared device parameter
 * monitor. When the window is hidden it puts back whatever paused state the monitor had just
 * before the window was shown, so a monitor that was already paused stays paused.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Windows;
using System.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.NodeIdAndBitRateConfiguration
{
    /// <summary>
    /// Interaction logic for NodeIdAndBitRateConfigurationWindow.xaml
    /// </summary>
    public partial class NodeIdAndBitRateConfigurationWindow : ValrolorWindow
    {
        #region [ Constructors ]

        public NodeIdAndBitRateConfigurationWindow(IDeviceShell device)
        {
            InitializeComponent();
            DataContext = new NodeIdAndBitRateConfigurationViewModel(device);

            IsVisibleChanged
                += delegate
                   {
                       if (IsVisible)
                       {
                           // The monitor's state is saved before pausing, so hiding the window
                           // restores it instead of always resuming the monitor.
                           IsDeviceMonitorPaused = DeviceParameterMonitor.Current.IsPaused;
                           DeviceParameterMonitor.Current.IsPaused = true;
                       }
                       else
                       {
                           DeviceParameterMonitor.Current.IsPaused = IsDeviceMonitorPaused;
                       }
                   };
        }

        #endregion

        #region [ Public Properties ]

        #endregion

        #region [ Protected Properties ]

        #endregion

        #region [ Private Properties ]

        /// <summary>
        /// Holds the monitor's paused state as it was when the window last became visible.
        /// </summary>
        private bool IsDeviceMonitorPaused { get; set; }

        #endregion

        #region [ Public Methods ]

        #endregion

        #region [ Protected Methods ]

        #endregion

        #region [ Private Methods ]

        #endregion
    }
}
