/*
 * Code-behind for the store calibration user control; its constructor only loads the XAML-defined
 * content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView
{
    /// <summary>
    /// Interaktionslogik für StoreStoreCalibrationUserControl.xaml
    /// </summary>
    public partial class StoreStoreCalibrationUserControl : UserControl
    {
        public StoreStoreCalibrationUserControl()
        {
            InitializeComponent();
        }
    }
}
