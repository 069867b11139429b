using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ReadAllDeviceParameter;
using Valrolor.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.ReadAllDeviceParameter.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.ReadAllDeviceParameter
{
    /// <summary>
    /// Provides binding properties and command objects for the read all device parameter feature.
    /// </summary>
    public class ReadAllDeviceParameterViewModel : ViewModelBase
    {
        static ReadAllDeviceParameterViewModel()
        {
            ShowReadAllDeviceParameterOverlayWindowCommand = new DelegateCommand<DeviceShell>(
                x => x != null && x.DeviceModel != null && x.DeviceModel.State == DeviceModelState.Initialized,
                x => ViewModelBase.ShowDialogWindow(
                    new ReadAllDeviceParameterOverlayWindow(x.DeviceModel),
                    App.CurrentApp.MainWindow));
        }

        public ReadAllDeviceParameterViewModel(IDeviceModel deviceModel)
        {
            DeviceModel = deviceModel;
            ReadAllDeviceParameterCommand = new ReadAllDeviceParameterCommand(DeviceModel, false, false);

            // The busy flag is set before the read starts and cleared only in its completion
            // callback.
            ExecuteCommand = new DelegateCommand(() =>
            {
                IsExecuting = true;
                ReadAllDeviceParameterCommand.Execute(() =>
                {
                    IsExecuting = false;
                    // Forces WPF to re-evaluate CanExecute so bound buttons such as Cancel update
                    // once the read has ended.
                    CommandManager.InvalidateRequerySuggested();
                });
            });

            // Cancel is offered only while the read is neither canceled nor complete; after
            // either, the button disables.
            CancelCommand = new DelegateCommand(
                () => !ReadAllDeviceParameterCommand.IsCanceled && !ReadAllDeviceParameterCommand.IsComplete,
                () => ReadAllDeviceParameterCommand.Cancel());

            // The read is canceled before the window closes; x must be a non-null window.
            CloseCommand = new DelegateCommand<Window>(x =>
            {
                ReadAllDeviceParameterCommand.Cancel();
                x.Close();
            });
        }

        /// <summary>
        /// Gets the show read all device parameter overlay window delegate command.
        /// </summary>
        public static DelegateCommand<DeviceShell> ShowReadAllDeviceParameterOverlayWindowCommand { get; private set; }

        /// <summary>
        /// Gets the execute delegate command.
        /// </summary>
        public DelegateCommand ExecuteCommand { get; private set; }

        /// <summary>
        /// Gets the cancel delegate command.
        /// </summary>
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// Gets the close delegate command.
        /// </summary>
        public DelegateCommand<Window> CloseCommand { get; private set; }

        /// <summary>
        /// Gets or sets whether the command is executing.
        /// </summary>
        public bool IsExecuting
        {
            get => _isExecuting;
            private set
            {
                // PropertyChanged is raised only on an actual change, so setting the same value
                // twice notifies once.
                if (value != _isExecuting)
                {
                    _isExecuting = value;
                    OnPropertyChanged<ReadAllDeviceParameterViewModel>(x => x.IsExecuting);
                }
            }
        }
        private bool _isExecuting;

        /// <summary>
        /// Gets the device model.
        /// </summary>
        public IDeviceModel DeviceModel { get; }

        /// <summary>
        /// Gets the read all device parameter command.
        /// </summary>
        public ReadAllDeviceParameterCommand ReadAllDeviceParameterCommand { get; }
    }
}
