/*
 * Supplies the commands a controller view binds to for stepping through and activating pressure
 * parameter sets, linking transducer interfaces to pressure and axis inputs by drag and drop, and
 * choosing device parameters for a valve pressure parameter set. The static constructor builds all
 * commands once, so every view model instance shares them. The view passes the device model,
 * parameter set, controller or drop arguments as the command parameter. The disconnect and drop
 * commands set DeviceParameterErrorDecorationService.CurrentContext, call SetWriteLock with the
 * new value, then write it through the parameter's DeviceShell. ControllerViewModelConverter wraps
 * a bound HydraulicDeviceModel in a new view model.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using telrotia.Windows.DragDrop;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Services;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Controller
{
    /// <summary>
    /// Instances carry only the device model; all behaviour lives in the shared static commands.
    /// </summary>
    public class ControllerViewModel : ViewModelBase
    {
        /// <summary>
        /// The model is stored as given without a null check, and the converter passes null when
        /// the bound value is not a HydraulicDeviceModel.
        /// </summary>
        public ControllerViewModel(IHydraulicDeviceModel deviceModel)
	    {
            this.DeviceModel = deviceModel;
        }

        /// <summary>
        /// Runs once before the type is first used, so the static command properties are filled
        /// before any binding reads them.
        /// </summary>
        static ControllerViewModel()
        {
            // Copies the selected set into the active set on the controller; it runs only when
            // both the model and its controller are present.
            ControllerViewModel.ActivateSelectedPressureParameterSetCommand = new DelegateCommand<HydraulicDeviceModel>(x => x != null && x.Controller != null, x =>
            {
                x.Controller.ActivePressureParameterSet = x.Controller.SelectedPressureParameterSet;
            });

            // Steps backwards with wrap-around. With three sets and index 2 selected it selects
            // index 1; with index 0 selected, or a selection not in the list (IndexOf gives -1),
            // it selects the last set.
            ControllerViewModel.SelectPreviousPressureParameterSetCommand = new DelegateCommand<HydraulicDeviceModel>(x => x != null && x.Controller != null && x.Controller.PressureParameterSets.Any(), x =>
            {
                if (x.Controller.PressureParameterSets.IndexOf(x.Controller.SelectedPressureParameterSet) <= 0)
                {
                    x.Controller.SelectedPressureParameterSet = x.Controller.PressureParameterSets.Last();
                }
                else
                {
                    x.Controller.SelectedPressureParameterSet = x.Controller.PressureParameterSets[x.Controller.PressureParameterSets.IndexOf(x.Controller.SelectedPressureParameterSet) - 1];
                }
            });

            // Steps forwards with wrap-around. With the last set selected it selects the first; a
            // selection missing from the list gives IndexOf -1, so +1 also selects the first set.
            // The Any() check keeps Last() and First() from throwing on an empty list.
            ControllerViewModel.SelectNextPressureParameterSetCommand = new DelegateCommand<HydraulicDeviceModel>(x => x != null && x.Controller != null && x.Controller.PressureParameterSets.Any(), x =>
            {
                if (x.Controller.SelectedPressureParameterSet == x.Controller.PressureParameterSets.Last())
                {
                    x.Controller.SelectedPressureParameterSet = x.Controller.PressureParameterSets.First();
                }
                else
                {
                    x.Controller.SelectedPressureParameterSet = x.Controller.PressureParameterSets[x.Controller.PressureParameterSets.IndexOf(x.Controller.SelectedPressureParameterSet) + 1];
                }
            });

            // Writes interface number 0 to input B of the given parameter set; the
            // null-conditional calls do nothing when the set has no input B parameter.
            ControllerViewModel.DisconnectPressureInputBCommand = new DelegateCommand<PressureParameterSet>(x => x != null, x =>
            {
                // The context is set before the write, so it is already in place while the write
                // runs.
                DeviceParameterErrorDecorationService.CurrentContext = "PressureInputB";

                // The write lock is given the same value that the following write sends.
                x.InputBInterfaceNumberDeviceParameter?.SetWriteLock(0);
                // ToByteArray encodes the value for this parameter; every write in this file
                // passes the same flag and null arguments.
                x.InputBInterfaceNumberDeviceParameter?.DeviceShell.Write(x.InputBInterfaceNumberDeviceParameter, x.InputBInterfaceNumberDeviceParameter.ToByteArray(0L), true, true, true, true, true, null, null, null, null, false, true);
            });

            // Same as the input B disconnect, but for input C, which belongs to a pressure
            // compensated flow controller rather than a parameter set.
            ControllerViewModel.DisconnectPressureInputCCommand = new DelegateCommand<PressureCompensatedFlowController>(x => x != null, x =>
            {
                DeviceParameterErrorDecorationService.CurrentContext = "PressureInputC";

                x.InputCInterfaceNumberDeviceParameter?.SetWriteLock(0);
                x.InputCInterfaceNumberDeviceParameter?.DeviceShell.Write(x.InputCInterfaceNumberDeviceParameter, x.InputCInterfaceNumberDeviceParameter.ToByteArray(0L), true, true, true, true, true, null, null, null, null, false, true);
            });

            // The last lambda is the can-drop check; the handler repeats the type test, so any
            // other source or target pair is ignored. Dropping interface number 2 onto a set
            // writes 2 to its input A.
            ControllerViewModel.PressureInputADropCommand = new DropCommand((s, a) =>
            {
                if (a.DropSourceParameter is TransducerInterface && a.DropTargetParameter is PressureParameterSet)
                {
                    DeviceParameterErrorDecorationService.CurrentContext = "PressureInputA";

                    // The dragged interface's number is the value locked and written.
                    int number = (a.DropSourceParameter as TransducerInterface).Number;

                    (a.DropTargetParameter as PressureParameterSet).InputAInterfaceNumberDeviceParameter?.SetWriteLock(number);
                    (a.DropTargetParameter as PressureParameterSet).InputAInterfaceNumberDeviceParameter?.DeviceShell.Write((a.DropTargetParameter as PressureParameterSet).InputAInterfaceNumberDeviceParameter, (a.DropTargetParameter as PressureParameterSet).InputAInterfaceNumberDeviceParameter.ToByteArray(number), true, true, true, true, true, null, null, null, null, false, true);
                }
            }, (s, a) => a.DropSourceParameter is TransducerInterface && a.DropTargetParameter is PressureParameterSet);

            // Same as input A, but targets input B of the parameter set.
            ControllerViewModel.PressureInputBDropCommand = new DropCommand((s, a) =>
            {
                if (a.DropSourceParameter is TransducerInterface && a.DropTargetParameter is PressureParameterSet)
                {
                    DeviceParameterErrorDecorationService.CurrentContext = "PressureInputB";

                    int number = (a.DropSourceParameter as TransducerInterface).Number;

                    (a.DropTargetParameter as PressureParameterSet).InputBInterfaceNumberDeviceParameter?.SetWriteLock(number);
                    (a.DropTargetParameter as PressureParameterSet).InputBInterfaceNumberDeviceParameter?.DeviceShell.Write((a.DropTargetParameter as PressureParameterSet).InputBInterfaceNumberDeviceParameter, (a.DropTargetParameter as PressureParameterSet).InputBInterfaceNumberDeviceParameter.ToByteArray(number), true, true, true, true, true, null, null, null, null, false, true);
                }
            }, (s, a) => a.DropSourceParameter is TransducerInterface && a.DropTargetParameter is PressureParameterSet);

            // Same pattern for input C, but the drop target must be a pressure compensated flow
            // controller.
            ControllerViewModel.PressureInputCDropCommand = new DropCommand((s, a) =>
            {
                if (a.DropSourceParameter is TransducerInterface && a.DropTargetParameter is PressureCompensatedFlowController)
                {
                    DeviceParameterErrorDecorationService.CurrentContext = "PressureInputC";

                    int number = (a.DropSourceParameter as TransducerInterface).Number;

                    (a.DropTargetParameter as PressureCompensatedFlowController).InputCInterfaceNumberDeviceParameter?.SetWriteLock(number);
                    (a.DropTargetParameter as PressureCompensatedFlowController).InputCInterfaceNumberDeviceParameter?.DeviceShell.Write((a.DropTargetParameter as PressureCompensatedFlowController).InputCInterfaceNumberDeviceParameter, (a.DropTargetParameter as PressureCompensatedFlowController).InputCInterfaceNumberDeviceParameter.ToByteArray(number), true, true, true, true, true, null, null, null, null, false, true);
                }
            }, (s, a) => a.DropSourceParameter is TransducerInterface && a.DropTargetParameter is PressureCompensatedFlowController);

            // Here the drop target is the integer parameter itself, so there is no
            // null-conditional and the error context is the parameter's InternalName. The can-drop
            // check only tests for non-null arguments, so the type filtering happens in the
            // handler alone.
            ControllerViewModel.AxisInputDropCommand = new DropCommand((s, a) =>
            {
                if (a.DropSourceParameter is TransducerInterface && a.DropTargetParameter is IntegerDeviceParameter)
                {
                    DeviceParameterErrorDecorationService.CurrentContext = (a.DropTargetParameter as IntegerDeviceParameter).InternalName;

                    int number = (a.DropSourceParameter as TransducerInterface).Number;

                    (a.DropTargetParameter as IntegerDeviceParameter).SetWriteLock(number);
                    (a.DropTargetParameter as IntegerDeviceParameter).DeviceShell.Write((a.DropTargetParameter as IntegerDeviceParameter), (a.DropTargetParameter as IntegerDeviceParameter).ToByteArray(number), true, true, true, true, true, null, null, null, null, false, true);
                }
            }, (s, a) => a != null);

            #region Pressure Parameter Set

            // Enabled only when the dragged item is a DeviceParameter and the drop target is a
            // ValvePressureParameterSet. The handler rechecks with pattern variables and passes
            // the dragged parameter to the set to become its integrator preload parameter.
            ControllerViewModel.SetAsIntegratorPreloadParameterCommand = new DelegateCommand<DragDropServiceDropEventArgs>(x => x.DragItem is DeviceParameter && x.DropItem is ValvePressureParameterSet, x =>
            {
                if (x.DragItem is DeviceParameter deviceParameter && x.DropItem is ValvePressureParameterSet valvePressureParameterSet)
                {
                    DeviceParameterErrorDecorationService.CurrentContext = "IntegratorPreloadParameter";
                    valvePressureParameterSet.ChangeIntegratorPreloadParameterDeviceParameter(deviceParameter);
                }
            });

            // Same pattern as the integrator preload command, but the dragged parameter becomes
            // the set's position feedback parameter.
            ControllerViewModel.SetAsPositionFeedbackParameterCommand = new DelegateCommand<DragDropServiceDropEventArgs>(x => x.DragItem is DeviceParameter && x.DropItem is ValvePressureParameterSet, x =>
            {
                if (x.DragItem is DeviceParameter deviceParameter && x.DropItem is ValvePressureParameterSet valvePressureParameterSet)
                {
                    DeviceParameterErrorDecorationService.CurrentContext = "PositionFeedbackParameter";
                    valvePressureParameterSet.ChangePositionFeedbackParameterDeviceParameter(deviceParameter);
                }
            });

            #endregion
        }

        #region Command

        /// <summary>
        /// All command setters are private and are assigned only in the static constructor.
        /// </summary>
        public static DelegateCommand<HydraulicDeviceModel> ActivateSelectedPressureParameterSetCommand { get; private set; }

        public static DelegateCommand<HydraulicDeviceModel> SelectPreviousPressureParameterSetCommand { get; private set; }

        public static DelegateCommand<HydraulicDeviceModel> SelectNextPressureParameterSetCommand { get; private set; }

        public static DelegateCommand<PressureParameterSet> DisconnectPressureInputBCommand { get; private set; }

        public static DelegateCommand<PressureCompensatedFlowController> DisconnectPressureInputCCommand { get; private set; }

        public static DropCommand PressureInputADropCommand { get; private set; }

        public static DropCommand PressureInputBDropCommand { get; private set; }

        public static DropCommand PressureInputCDropCommand { get; private set; }

        public static DropCommand AxisInputDropCommand { get; private set; }

        #region Pressure Parameter Set

        public static DelegateCommand<DragDropServiceDropEventArgs> SetAsIntegratorPreloadParameterCommand { get; private set; }

        public static DelegateCommand<DragDropServiceDropEventArgs> SetAsPositionFeedbackParameterCommand { get; private set; }

        #endregion

        #endregion

        #region DeviceModel

        /// <summary>
        /// Holds the model passed to the constructor, which may be null.
        /// </summary>
        public IHydraulicDeviceModel DeviceModel { get; private set; }

        #endregion
    }

    /// <summary>
    /// One-way converter: each Convert call builds a new view model, and ConvertBack throws, so
    /// bindings that use it must not write back.
    /// </summary>
    [ValueConversion(sourceType: typeof(HydraulicDeviceModel), targetType: typeof(ControllerViewModel))]
    public class ControllerViewModelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => new ControllerViewModel(value as HydraulicDeviceModel);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
