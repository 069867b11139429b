namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Outputs
{
    using Valrolor.Windows;
    using Devices;
    using Devices.Features.Outputs;
    using System;
    using System.Windows;
    using Services;
    using System.Windows.Data;
    using System.Globalization;
    using BusConfiguration;

    /// <summary>
    /// View Model for the Outputs-Content user control.
    /// </summary>
    public class OutputsViewModel : ViewModelBase
    {
        /// <summary>
        /// Runs once for the type, so every OutputsViewModel instance shares these commands. They
        /// act only on the drag/drop arguments or the MainViewModel passed as the command
        /// parameter, never on an instance's DeviceModel.
        /// </summary>
        static OutputsViewModel()
        {
            // The drop target must be the concrete HydraulicDeviceModel, not just the interface.
            // If the test fails the command is disabled, so the casts in the execute action cannot
            // yield null.
            AddAdditionalOutputCommand = new DelegateCommand<DragDropServiceDropEventArgs>(
                value => value != null && value.DragItem is DeviceParameter && value.DropItem is HydraulicDeviceModel,
                value => { (value.DropItem as HydraulicDeviceModel).AdditionalOutputs.Add(value.DragItem as DeviceParameter); });

            // The window is built inside a factory, so it is constructed only when ShowWindow
            // invokes it. Owner is set to the main window.
            ShowCanOpenConfigurationOverlayWindowCommand = new DelegateCommand<MainViewModel>(
                value => value is not null,
                value => { ShowWindow(() => new BusConfiguration.CanOpenConfigurationWindow(value, 2) { Owner = App.CurrentApp.MainWindow }, App.CurrentApp.MainWindow, true); });

            // The remaining bus windows follow the same pattern as the CANopen one. Only the
            // window type differs, so keep their arguments in step.
            ShowLocalCanOpenConfigurationOverlayWindowCommand = new DelegateCommand<MainViewModel>(
                value => value is not null,
                value => { ShowWindow(() => new LocalCanOpenConfigurationWindow(value, 2) { Owner = App.CurrentApp.MainWindow }, App.CurrentApp.MainWindow, true); });

            ShowEtherCatConfigurationOverlayWindowCommand = new DelegateCommand<MainViewModel>(
                value => value is not null,
                value => { ShowWindow(() => new EtherCatConfigurationWindow(value, 2) { Owner = App.CurrentApp.MainWindow }, App.CurrentApp.MainWindow, true); });

            ShowProfibusConfigurationOverlayWindowCommand = new DelegateCommand<MainViewModel>(
                value => value is not null,
                value => { ShowWindow(() => new ProfibusConfigurationWindow(value, 2) { Owner = App.CurrentApp.MainWindow }, App.CurrentApp.MainWindow, true); });

            ShowPowerlinkConfigurationOverlayWindowCommand = new DelegateCommand<MainViewModel>(
                value => value is not null,
                value => { ShowWindow(() => new PowerlinkConfigurationWindow(value, 2) { Owner = App.CurrentApp.MainWindow }, App.CurrentApp.MainWindow, true); });

            // Same guard as the additional-output command, but the drop target must be an
            // AnalogOutput.
            MapToAnalogOutputCommand = new DelegateCommand<DragDropServiceDropEventArgs>(
                value => value != null && value.DragItem is DeviceParameter && value.DropItem is AnalogOutput,
                value => 
                {
                    // Set before the mapping changes so that anything the change triggers in the
                    // decoration service already sees this context. It is not reset afterwards.
                    DeviceParameterErrorDecorationService.CurrentContext = "OutputMapping";
                    (value.DropItem as AnalogOutput).ChangeMappedDeviceParameter(value.DragItem as DeviceParameter);
                });
        }

        /// <summary>
        /// The device model is stored as given. The converter passes null here whenever its input
        /// isn't a HydraulicDeviceModel.
        /// </summary>
        public OutputsViewModel(IHydraulicDeviceModel deviceModel)
        {
            this.DeviceModel = deviceModel;
        }

        /// <summary>
        /// Gets the AddAdditionalOutputCommand
        /// </summary>
        public static DelegateCommand<DragDropServiceDropEventArgs> AddAdditionalOutputCommand { get; private set; }

        /// <summary>
        /// Gets the add can open configuration command
        /// </summary>
        public static DelegateCommand<MainViewModel> ShowCanOpenConfigurationOverlayWindowCommand { get; private set; }

        /// <summary>
        /// Gets the add local can open configuration command
        /// </summary>
        public static DelegateCommand<MainViewModel> ShowLocalCanOpenConfigurationOverlayWindowCommand { get; private set; }

        /// <summary>
        /// Gets the add EtherCat configuration command
        /// </summary>
        public static DelegateCommand<MainViewModel> ShowEtherCatConfigurationOverlayWindowCommand { get; private set; }

        /// <summary>
        /// Gets the add profibus configuration command
        /// </summary>
        public static DelegateCommand<MainViewModel> ShowProfibusConfigurationOverlayWindowCommand { get; private set; }

        /// <summary>
        /// Gets the add powerlink configuration command
        /// </summary>
        public static DelegateCommand<MainViewModel> ShowPowerlinkConfigurationOverlayWindowCommand { get; private set; }

        /// <summary>
        /// Gets the map to analog output command
        /// </summary>
        public static DelegateCommand<DragDropServiceDropEventArgs> MapToAnalogOutputCommand { get; private set; }

        /// <summary>
        /// Gets the HydraulicDevice
        /// </summary>
        public IHydraulicDeviceModel DeviceModel { get; private set; }
    }

    /// <summary>
    /// Converter for the <see cref="OutputsViewModel"></see>
    /// </summary>
    [ValueConversion(typeof(HydraulicDeviceModel), typeof(OutputsViewModel))]
    public class OutputsViewModelConverter : IValueConverter
    {
        /// <summary>
        /// Converts a HydraulicDeviceModel instance into a OutputsViewModel instance.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>The converted value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A new view model is created on every conversion. For null or any other input type,
            // "as" yields null, and a view model with a null DeviceModel is still returned.
            return new OutputsViewModel(value as HydraulicDeviceModel);
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotImplementedException();
        }
    }
}
