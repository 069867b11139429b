/*
 * View model for a dialog that writes all of a device's parameters; it wraps a
 * WriteAllDeviceParameterCommand and exposes execute, cancel and close commands to the view. A
 * static command opens the overlay window over the main window and is enabled only for a shell
 * whose device model is Initialized. Executing sets IsExecuting to true and passes a completion
 * callback. That callback clears the flag and asks WPF to re-query command states, so buttons such
 * as Cancel refresh once the write ends.
 */
using Valrolor.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.WriteAllDeviceParameter;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.WriteAllDeviceParameter;

public class WriteAllDeviceParameterViewModel : ViewModelBase
{
    static WriteAllDeviceParameterViewModel()
    {
        ShowWriteAllDeviceParameterOverlayWindowCommand = new DelegateCommand<DeviceShell>(
            deviceShell => deviceShell is not null && deviceShell.DeviceModel is not null && deviceShell.DeviceModel.State == DeviceModelState.Initialized,
            deviceShell =>
            {
                ShowDialogWindow(new WriteAllDeviceParameterOverlayWindow(deviceShell.DeviceModel), App.CurrentApp.MainWindow);
            });
    }

    public WriteAllDeviceParameterViewModel(IDeviceModel deviceModel)
    {
        DeviceModel = deviceModel;
        WriteAllDeviceParameterCommand = new(DeviceModel);
        ExecuteCommand = new(() =>
        {
            IsExecuting = true;
            WriteAllDeviceParameterCommand.Execute(() =>
            {
                IsExecuting = false;
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            });
        });
        // Cancel stays available only while the write is running, meaning it is neither canceled
        // nor complete.
        CancelCommand = new(() => !WriteAllDeviceParameterCommand.IsCanceled && !WriteAllDeviceParameterCommand.IsComplete, () => WriteAllDeviceParameterCommand.Cancel());
        // Closing cancels the write first and then closes the window passed as the command
        // parameter.
        CloseCommand = new(x =>
        {
            WriteAllDeviceParameterCommand.Cancel();
            x.Close();
        });
    }

    public static DelegateCommand<DeviceShell> ShowWriteAllDeviceParameterOverlayWindowCommand { get; private set; }

    public DelegateCommand ExecuteCommand { get; private set; }

    public DelegateCommand CancelCommand { get; private set; }

    public DelegateCommand<System.Windows.Window> CloseCommand { get; private set; }

    public bool IsExecuting
    {
        get => _isExecuting;
        private set
        {
            // The equality guard makes PropertyChanged fire only on a real change.
            if (value != _isExecuting)
            {
                _isExecuting = value;
                OnPropertyChanged<WriteAllDeviceParameterViewModel>(x => x.IsExecuting);
            }
        }
    }

    public IDeviceModel DeviceModel { get; }

    public WriteAllDeviceParameterCommand WriteAllDeviceParameterCommand { get; }

    private bool _isExecuting;
}
