/*
 * Creates a ChangeModeIdViewModel for the given main view model and sets it as the dialog's
 * DataContext.
 */
using System.Windows;
using Valrolor.Windows;
namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ChangeModeId;

public partial class ChangeModeIdWindow : ValrolorWindow
{
    public ChangeModeIdWindow(MainViewModel mainViewModel)
    {
        InitializeComponent();
        DataContext = new ChangeModeIdViewModel(mainViewModel);
    }
}
