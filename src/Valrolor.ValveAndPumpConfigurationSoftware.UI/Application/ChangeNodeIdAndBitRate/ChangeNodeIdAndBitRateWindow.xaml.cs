/*
 * Code-behind for the node ID and bit rate window: it loads the XAML, then binds it to a new
 * ChangeNodeIdAndBitRateViewModel built from the supplied MainViewModel.
 */
using System.Windows;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ChangeNodeIdAndBitRate
{
    /// <summary>
    /// Interaction logic for ChangeNodeIdAndBitRateWindow.xaml
    /// </summary>
    public partial class ChangeNodeIdAndBitRateWindow : ValrolorWindow
    {   
        public ChangeNodeIdAndBitRateWindow(MainViewModel mainViewModel)
        {
            InitializeComponent();

            // This runs after InitializeComponent so the bindings declared in XAML resolve against
            // this view model, and each window gets its own instance.
            DataContext = new ChangeNodeIdAndBitRateViewModel(mainViewModel);
        }
    }
}
