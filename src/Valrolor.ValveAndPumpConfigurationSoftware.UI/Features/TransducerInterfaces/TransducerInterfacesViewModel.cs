/*
 * View model for the transducer interfaces page; it wraps a hydraulic device model and provides
 * two shared commands that connect inputs to transducer interfaces. The disconnect command clears
 * an interface's input and is enabled only when that interface currently has one. The drop command
 * connects a dragged Input to the TransducerInterface it is dropped on. A value converter creates
 * a fresh view model from a HydraulicDeviceModel on every conversion, so the view model holds
 * nothing beyond the device model reference.
 */
using System;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces;
using DP = Valrolor.ValveAndPumpConfigurationSoftware.UI.Services.DeviceParameterErrorDecorationService;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TransducerInterfaces;

public class TransducerInterfacesViewModel : Windows.ViewModelBase
{
    static TransducerInterfacesViewModel()
    {
        DisconnectTransducerInterfaceCommand = new(x => x is not null && x.Input is not null, x => x.ChangeInput(null));

        // The first lambda performs the drop, and the second decides whether a drop is allowed:
        // only an Input dropped onto a TransducerInterface qualifies.
        InputTransducerInterfaceDropCommand = new(
            (s, a) =>
            {
                // The shared error-decoration context is set to the target interface's UniqueId
                // before ChangeInput runs, so that context is already in place while the input
                // changes.
                DP.CurrentContext = ((TransducerInterface)a.DropTargetParameter).UniqueId;
                ((TransducerInterface)a.DropTargetParameter).ChangeInput((Input)a.DropSourceParameter);
            },
            (s, a) => a.DropSourceParameter is Input && a.DropTargetParameter is TransducerInterface);
    }

    public TransducerInterfacesViewModel(IHydraulicDeviceModel deviceModel)
    {
        DeviceModel = deviceModel;
    }

    public static Windows.DelegateCommand<TransducerInterface> DisconnectTransducerInterfaceCommand { get; private set; }

    public static telrotia.Windows.DragDrop.DropCommand InputTransducerInterfaceDropCommand { get; private set; }

    public IHydraulicDeviceModel DeviceModel { get; private set; }
}

[System.Windows.Data.ValueConversion(typeof(HydraulicDeviceModel), typeof(TransducerInterfacesViewModel))]
public class TransducerInterfacesViewModelConverter : System.Windows.Data.IValueConverter
{
    /// <summary>
    /// A value that is not a HydraulicDeviceModel produces a view model with a null DeviceModel
    /// rather than an error.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => new TransducerInterfacesViewModel(value as HydraulicDeviceModel);

    /// <summary>
    /// Conversion is one-way, and a binding that tries to write back gets NotSupportedException.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
}
