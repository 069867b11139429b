/*
 * Backs the state machine view with static commands that switch a device's control word source,
 * set point source and state, and that link an input to a local set point by drag and drop. Every
 * state machine command receives the StateMachine as its parameter and refuses a null target or
 * the value already in effect. When it runs, it records the chosen value in
 * DeviceParameterErrorDecorationService.CurrentContext before assigning it. Each instance only
 * holds its device model and the hold popup flag, which raises a change notification when it
 * flips.
 */
using System.Windows;
using System.Linq.Expressions;
using telrotia.Windows.DragDrop;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SetPoints;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Services;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.StateMachine
{
    public class StateMachineViewModel : ViewModelBase
    {
        #region Constructors

        /// <summary>
        /// Runs once before the type is first used; because the commands are static, every view
        /// bound to them shares one instance of each, and the object to act on arrives as the
        /// command parameter.
        /// </summary>
        static StateMachineViewModel()
        {
            // Enabled only for a non-null state machine whose control word source is not yet Bus.
            ControlWordSourceBusClickCommand = new DelegateCommand<Devices.Features.StateMachine.StateMachine>(x => x != null && x.CurrentControlWordSource != StateMachineControlWordSource.Bus,
                                                                                                              x =>
                                                                                                              {
                                                                                                                  // The decoration context is set before the property
                                                                                                                  // assignment, so it is already in place when the
                                                                                                                  // assignment happens; every command in this
                                                                                                                  // constructor keeps this order.
                                                                                                                  DeviceParameterErrorDecorationService.CurrentContext = StateMachineControlWordSource.Bus;
                                                                                                                  x.CurrentControlWordSource = StateMachineControlWordSource.Bus;
                                                                                                              });

            // Mirror of the Bus command: disabled for null or when the control word source is
            // already Local.
            ControlWordSourceLocalClickCommand = new DelegateCommand<Devices.Features.StateMachine.StateMachine>(x => x != null && x.CurrentControlWordSource != StateMachineControlWordSource.Local,
                                                                                                                 x =>
                                                                                                                 {
                                                                                                                     DeviceParameterErrorDecorationService.CurrentContext = StateMachineControlWordSource.Local;
                                                                                                                     x.CurrentControlWordSource = StateMachineControlWordSource.Local;
                                                                                                                 });

            // Init is not offered from FaultReaction, Fault or FaultHold, nor when the state is already Init.
            InitClickCommand = new DelegateCommand<Devices.Features.StateMachine.StateMachine>(x => x != null && x.CurrentState != StateMachineState.Init && x.CurrentState != StateMachineState.FaultReaction && x.CurrentState != StateMachineState.Fault && x.CurrentState != StateMachineState.FaultHold,
                                                                                               x =>
                                                                                               {
                                                                                                   // Here, as in the source commands, the context is
                                                                                                   // the target enum value itself; the drop command
                                                                                                   // below uses a set point id instead.
                                                                                                   DeviceParameterErrorDecorationService.CurrentContext = StateMachineState.Init;
                                                                                                   x.CurrentState = StateMachineState.Init;
                                                                                               });

            // Disabled is not offered from NotReady, Fault or FaultHold, nor when already Disabled.
            DisabledClickCommand = new DelegateCommand<Devices.Features.StateMachine.StateMachine>(x => x != null && x.CurrentState != StateMachineState.Disabled && x.CurrentState != StateMachineState.NotReady && x.CurrentState != StateMachineState.Fault && x.CurrentState != StateMachineState.FaultHold,
                                                                                               x =>
                                                                                               {
                                                                                                   DeviceParameterErrorDecorationService.CurrentContext = StateMachineState.Disabled;
                                                                                                   x.CurrentState = StateMachineState.Disabled;
                                                                                               });

            // Hold is not offered from NotReady, FaultReaction or FaultHold; unlike Init and Disabled it stays
            // available from Fault.
            HoldClickCommand = new DelegateCommand<Devices.Features.StateMachine.StateMachine>(x => x != null && x.CurrentState != StateMachineState.Hold && x.CurrentState != StateMachineState.NotReady && x.CurrentState != StateMachineState.FaultReaction && x.CurrentState != StateMachineState.FaultHold,
                                                                                               x =>
                                                                                               {
                                                                                                   // Taken together, the four state predicates leave
                                                                                                   // one state command per starting state, for example:
                                                                                                   // from NotReady only Init, from FaultReaction only
                                                                                                   // Disabled, from Fault only Hold, and from FaultHold
                                                                                                   // only Active.
                                                                                                   DeviceParameterErrorDecorationService.CurrentContext = StateMachineState.Hold;
                                                                                                   x.CurrentState = StateMachineState.Hold;
                                                                                               });

            // Active is not offered from NotReady, FaultReaction or Fault; unlike the other state commands it
            // stays available from FaultHold.
            ActiveClickCommand = new DelegateCommand<Devices.Features.StateMachine.StateMachine>(x => x != null && x.CurrentState != StateMachineState.Active && x.CurrentState != StateMachineState.NotReady && x.CurrentState != StateMachineState.FaultReaction && x.CurrentState != StateMachineState.Fault,
                                                                                                 x =>
                                                                                                 {
                                                                                                     DeviceParameterErrorDecorationService.CurrentContext = StateMachineState.Active;
                                                                                                     x.CurrentState = StateMachineState.Active;
                                                                                                 });

            // When the set point source is Local only the bus command below is enabled, and when
            // it is FieldBus only this one is.
            SetPointsSourceLocalClickCommand = new DelegateCommand<Devices.Features.StateMachine.StateMachine>(x => x != null && x.CurrentSetPointsSource != StateMachineSetPointsSource.Local,
                                                                                                              x =>
                                                                                                              {
                                                                                                                  DeviceParameterErrorDecorationService.CurrentContext = StateMachineSetPointsSource.Local;
                                                                                                                  x.CurrentSetPointsSource = StateMachineSetPointsSource.Local;
                                                                                                              });

            // The bus value is named FieldBus in the set point source enum, unlike Bus for the
            // control word source.
            SetPointsSourceBusClickCommand = new DelegateCommand<Devices.Features.StateMachine.StateMachine>(x => x != null && x.CurrentSetPointsSource != StateMachineSetPointsSource.FieldBus,
                                                                                                             x =>
                                                                                                             {
                                                                                                                 DeviceParameterErrorDecorationService.CurrentContext = StateMachineSetPointsSource.FieldBus;
                                                                                                                 x.CurrentSetPointsSource = StateMachineSetPointsSource.FieldBus;
                                                                                                             });

            // No predicate is given, and the view model is passed as the parameter because the
            // static command has no instance of its own; setting the flag raises the change
            // notification that a bound popup can react to.
            ShowHoldConfigurationPopupCommand = new DelegateCommand<StateMachineViewModel>(x => { x.ShowHoldConfigurationPopup = true; });

            // The first delegate performs the drop and the second returns whether it is allowed:
            // only an Input dropped on a LocalSetPoint whose IsInputChangeable is true qualifies,
            // and the casts in the first delegate assume exactly the types this check tests.
            InputSetPointDropCommand = new DropCommand(
                (s, a) =>
                {
                    // For drops the context is the target set point's UniqueId rather than an enum
                    // value, and it is set before ChangeInput is called.
                    DeviceParameterErrorDecorationService.CurrentContext = ((LocalSetPoint)a.DropTargetParameter).UniqueId;
                    ((LocalSetPoint)a.DropTargetParameter).ChangeInput((Input)a.DropSourceParameter);
                },
                (s, a) => a.DropSourceParameter is Input && a.DropTargetParameter is LocalSetPoint && ((LocalSetPoint)a.DropTargetParameter).IsInputChangeable);

        }

        public StateMachineViewModel(IHydraulicDeviceModel deviceModel)
        {
            // This is the only place the device model is assigned, since the setter is private and
            // nothing else in the class writes it.
            this.DeviceModel = deviceModel;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Each static command property is written only by the static constructor and can be read
        /// through the type without any instance.
        /// </summary>
        public static DelegateCommand<Devices.Features.StateMachine.StateMachine> ControlWordSourceBusClickCommand { get; private set; }

        public static DelegateCommand<Devices.Features.StateMachine.StateMachine> ControlWordSourceLocalClickCommand { get; private set; }

        public static DelegateCommand<Devices.Features.StateMachine.StateMachine> InitClickCommand { get; private set; }

        public static DelegateCommand<Devices.Features.StateMachine.StateMachine> DisabledClickCommand { get; private set; }

        public static DelegateCommand<Devices.Features.StateMachine.StateMachine> HoldClickCommand { get; private set; }

        public static DelegateCommand<Devices.Features.StateMachine.StateMachine> ActiveClickCommand { get; private set; }

        public static DelegateCommand<Devices.Features.StateMachine.StateMachine> SetPointsSourceLocalClickCommand { get; private set; }

        public static DelegateCommand<Devices.Features.StateMachine.StateMachine> SetPointsSourceBusClickCommand { get; private set; }

        public static DelegateCommand<StateMachineViewModel> ShowHoldConfigurationPopupCommand { get; private set; }

        /// <summary>
        /// Gets the relevant <see cref="DropCommand"/> to change a setpoint signal input by drag'n drop.
        /// </summary>
        public static DropCommand InputSetPointDropCommand { get; private set; }


        public IHydraulicDeviceModel DeviceModel { get; private set; }

        /// <summary>
        /// Backing field for ShowHoldConfigurationPopup; it starts false, so the flag is off for a
        /// new view model.
        /// </summary>
        private bool _showHoldConfigurationPopup;

        /// <summary>
        /// Gets or sets whether the popup is shown or not.
        /// </summary>
        public bool ShowHoldConfigurationPopup
        {
            get { return this._showHoldConfigurationPopup; }

            set
            {
                // Assigning the value already held does nothing, so for example running
                // ShowHoldConfigurationPopupCommand while the flag is already true raises no
                // notification.
                if (value != this._showHoldConfigurationPopup)
                {
                    this._showHoldConfigurationPopup = value;
                    // The property is named by a lambda expression rather than a string, so
                    // renaming it keeps the notification in step.
                    this.OnPropertyChanged<StateMachineViewModel>(x => x.ShowHoldConfigurationPopup);
                }
            }
        }

        #endregion Properties
    }
}
