/*
 * Hosts the main screen layout and forces WPF commands to re-check whether they can run whenever
 * the device model presenter is shown or hidden.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI
{
    /// <summary>
    /// Interaction logic for MainScreenUserControl.xaml
    /// </summary>
    public partial class MainScreenUserControl : UserControl
    {
        #region Construction and Initialization

        public MainScreenUserControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Event handling methods

        private void DeviceModelContentPresenter_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Without this, command-bound buttons would keep their old enabled state until the
            // next input event.
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion
    }
}
