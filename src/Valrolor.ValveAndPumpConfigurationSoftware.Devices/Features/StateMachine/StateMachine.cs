/*
 * Presents the device's state machine as properties built on five integer parameters looked up by
 * key. The status word is decoded into a StateMachineState, the device mode selects the set-point
 * source, and a local-mode flag chooses between the bus and local control words. The constructor
 * wires Value changes on those parameters to change notifications for the derived properties.
 * Setting CurrentState encodes the target into whichever control word is current, writes it, and
 * passes callbacks that poll the status word on a background thread. With no fieldbus device
 * present, a second thread writes a matching status word after 250 ms.
 */
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine
{
    public class StateMachine : NotifyPropertyChangedItem, IDeviceParameterMonitorItem
    {
        #region Fields

        private readonly IDeviceModel _deviceModel;
        /// <summary>
        /// Holds the parameters reported through IDeviceParameterMonitorItem. It is filled only in
        /// the constructor, with the status word and the local control word when each was found.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        #region Constructor / Destructor

        public StateMachine(IDeviceModel deviceModel)
        {
            _deviceModel = deviceModel;

            StatusWordParameter = deviceModel.DeviceShell.DeviceParameterList.Find("stswrd") as IntegerDeviceParameter;
            DeviceModeParameter = deviceModel.DeviceShell.DeviceParameterList.Find("devmod") as IntegerDeviceParameter;
            LocalModeParameter = deviceModel.DeviceShell.DeviceParameterList.Find("locmod") as IntegerDeviceParameter;
            ControlWordDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("ctlwrd") as IntegerDeviceParameter;
            LocalControlWordDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("ctlloc") as IntegerDeviceParameter;

            if (StatusWordParameter != null)
            {
                // A status-word change alters both the decoded state and, through the hold states,
                // the active set-point source, so both are announced.
                StatusWordParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        OnPropertyChanged<StateMachine>(x => CurrentState);
                        OnPropertyChanged<StateMachine>(x => ActiveSetPointsSource);
                    }
                };
                _deviceParameterMonitorList.Add(StatusWordParameter);
            }

            // The local control word is listed for monitoring but gets no handler; the bus control
            // word and the two mode parameters are not listed.
            if (LocalControlWordDeviceParameter != null)
            {
                _deviceParameterMonitorList.Add(LocalControlWordDeviceParameter);
            }

            // Device mode feeds CurrentSetPointsSource and, when not in a hold state,
            // ActiveSetPointsSource.
            if (DeviceModeParameter != null)
            {
                DeviceModeParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        OnPropertyChanged<StateMachine>(x => CurrentSetPointsSource);
                        OnPropertyChanged<StateMachine>(x => ActiveSetPointsSource);
                    }
                };
            }

            // Local mode decides both the control-word source and which control-word parameter the
            // CurrentState setter writes to.
            if (LocalModeParameter != null)
            {
                LocalModeParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        OnPropertyChanged<StateMachine>(x => CurrentControlWordSource);
                        OnPropertyChanged<StateMachine>(x => x.CurrentControlWordDeviceParameter);
                    }
                };
            }
        }

        #endregion

        #endregion

        #region Properties

        public IntegerDeviceParameter LocalModeParameter { get; private set; }
        public IntegerDeviceParameter LocalControlWordDeviceParameter { get; private set; }
        public IntegerDeviceParameter ControlWordDeviceParameter { get; private set; }
        /// <summary>
        /// Selects the local word whenever LocalModeParameter holds a non-zero value, and the bus
        /// word when it is zero or the parameter was not found; the result is null if the selected
        /// word was not found.
        /// </summary>
        public IntegerDeviceParameter CurrentControlWordDeviceParameter =>
            CurrentControlWordSource == StateMachineControlWordSource.Bus ? ControlWordDeviceParameter : LocalControlWordDeviceParameter;
        public IntegerDeviceParameter StatusWordParameter { get; private set; }
        public IntegerDeviceParameter DeviceModeParameter { get; private set; }

        public StateMachineState CurrentState
        {
            get
            {
                return GetCurrentState(StatusWordParameter);
            }

            set
            {
                // With no control word found, nothing is written, but the notification and
                // simulated status below still run.
                if (CurrentControlWordDeviceParameter != null)
                {
                    long controlWord = CurrentControlWordDeviceParameter.Value;

                    // Encodes the target in bits 0 to 2 of the current word and leaves bits 3 and
                    // up as read: Init 000, Disabled 001, Hold 011, Active 111. For example, a
                    // word of 0x10 set to Hold becomes 0x13 before bit 3 is handled.
                    switch (value)
                    {
                        case StateMachineState.Init:
                            BitOperations.SetBit(ref controlWord, 0, false);
                            BitOperations.SetBit(ref controlWord, 1, false);
                            BitOperations.SetBit(ref controlWord, 2, false);
                            break;

                        case StateMachineState.Disabled:
                            BitOperations.SetBit(ref controlWord, 0, true);
                            BitOperations.SetBit(ref controlWord, 1, false);
                            BitOperations.SetBit(ref controlWord, 2, false);
                            break;

                        case StateMachineState.Hold:
                            BitOperations.SetBit(ref controlWord, 0, true);
                            BitOperations.SetBit(ref controlWord, 1, true);
                            BitOperations.SetBit(ref controlWord, 2, false);
                            break;

                        case StateMachineState.Active:
                            BitOperations.SetBit(ref controlWord, 0, true);
                            BitOperations.SetBit(ref controlWord, 1, true);
                            BitOperations.SetBit(ref controlWord, 2, true);
                            break;

                        // NotReady and the three fault states cannot be requested; the setter
                        // returns at once, with no write, notification or simulated status.
                        default:
                            return;
                    }

                    // Decided from the status word as it was before any write in this setter.
                    if (CurrentState == StateMachineState.NotReady ||
                        CurrentState == StateMachineState.Fault ||
                        CurrentState == StateMachineState.FaultHold ||
                        CurrentState == StateMachineState.FaultReaction)
                    {
                        // From NotReady or a fault state, bit 3 is pulsed. If the word already has
                        // bit 3 set, it is first written cleared; it is then written set with the
                        // new state bits, and finally left clear for the last write below. The
                        // device therefore receives a 0-to-1 transition followed by a return to 0.
                        // Example: requesting Disabled from Fault with a word of 0x08 writes 0x01,
                        // then 0x09, then 0x01.
                        if (BitOperations.IsBitSet(CurrentControlWordDeviceParameter.Value, 3))
                        {
                            BitOperations.SetBit(ref controlWord, 3, false);
                            CurrentControlWordDeviceParameter.SetWriteLock(new decimal(controlWord));
                            _deviceModel.DeviceShell.Write(CurrentControlWordDeviceParameter, CurrentControlWordDeviceParameter.ToByteArray(controlWord), true, true, true, true, true, null, null, null, null, false, true);
                        }

                        BitOperations.SetBit(ref controlWord, 3, true);
                        CurrentControlWordDeviceParameter.SetWriteLock(new decimal(controlWord));
                        _deviceModel.DeviceShell.Write(CurrentControlWordDeviceParameter, CurrentControlWordDeviceParameter.ToByteArray(controlWord), true, true, true, true, true, null, null, null, null, false, true);
                        BitOperations.SetBit(ref controlWord, 3, false);
                    }
                    else
                    {
                        // In every other state bit 3 is forced clear, so the final word always has
                        // bit 3 clear.
                        BitOperations.SetBit(ref controlWord, 3, false);
                    }

                    CurrentControlWordDeviceParameter.SetWriteLock(new decimal(controlWord));
                    // Only this final write carries callbacks, and both callback slots start the
                    // same status-word poll for the requested state.
                    _deviceModel.DeviceShell.Write(CurrentControlWordDeviceParameter, CurrentControlWordDeviceParameter.ToByteArray(controlWord), true, true, true, true, true, null, new Action<DeviceParameter>(x => readStatusWordDeviceParameter(value)), new Action<DeviceParameter>(x => readStatusWordDeviceParameter(value)), null, false, true);
                }

                // Raised right away, so listeners re-read CurrentState from the status word, which
                // may still show the old state until the poll or the simulation updates it.
                OnPropertyChanged<StateMachine>(x => CurrentState);

                // With no fieldbus device, the status word is set locally to the pattern that
                // GetCurrentState decodes back to the requested state: Init 8 (bit 3), Disabled 9
                // (bits 0 and 3), Hold 11, Active 15. This runs on a new thread after a 250 ms
                // pause, so the property returns before the value changes.
                if (_deviceModel.DeviceShell.CurrentFieldBusDevice == null)
                {
                    new Thread(() =>
                    {
                        Thread.Sleep(250);

                        if (StatusWordParameter != null)
                        {
                            switch (value)
                            {
                                case StateMachineState.NotReady:
                                    StatusWordParameter.Value = 0;
                                    break;

                                case StateMachineState.Init:
                                    StatusWordParameter.Value = 8;
                                    break;

                                case StateMachineState.Disabled:
                                    StatusWordParameter.Value = 9;
                                    break;

                                case StateMachineState.Hold:
                                    StatusWordParameter.Value = 11;
                                    break;

                                case StateMachineState.Active:
                                    StatusWordParameter.Value = 15;
                                    break;

                                case StateMachineState.Fault:
                                    StatusWordParameter.Value = 1;
                                    break;

                                case StateMachineState.FaultHold:
                                    StatusWordParameter.Value = 3;
                                    break;

                                case StateMachineState.FaultReaction:
                                    StatusWordParameter.Value = 7;
                                    break;
                            }
                        }
                    }).Start();
                }
            }
        }

        public StateMachineSetPointsSource CurrentSetPointsSource
        {
            get
            {
                if (DeviceModeParameter != null)
                {
                    // A value of 1 selects fieldbus set points and 2 selects local ones; any other
                    // value, or a missing parameter, gives Unknown.
                    if (DeviceModeParameter.Value == 1)
                    {
                        return StateMachineSetPointsSource.FieldBus;
                    }

                    if (DeviceModeParameter.Value == 2)
                    {
                        return StateMachineSetPointsSource.Local;
                    }
                }
                return StateMachineSetPointsSource.Unknown;
            }

            set
            {
                // Only Local (2) and FieldBus (1) are written; Unknown and HoldConfiguration are
                // ignored. No notification is raised here; it relies on the device-mode handler
                // registered in the constructor.
                if (DeviceModeParameter != null)
                {
                    if (value == StateMachineSetPointsSource.Local)
                    {
                        DeviceModeParameter.SetWriteLock(new decimal(2));
                        _deviceModel.DeviceShell.Write(DeviceModeParameter, DeviceModeParameter.ToByteArray(2), true, true, true, true, true, null, null, null, null, false, true);
                    }
                    else if (value == StateMachineSetPointsSource.FieldBus)
                    {
                        DeviceModeParameter.SetWriteLock(decimal.One);
                        _deviceModel.DeviceShell.Write(DeviceModeParameter, DeviceModeParameter.ToByteArray(1), true, true, true, true, true, null, null, null, null, false, true);
                    }
                }
            }
        }

        public StateMachineSetPointsSource ActiveSetPointsSource
        {
            get
            {
                // Hold and FaultHold override the configured source; otherwise this mirrors
                // CurrentSetPointsSource, so a device mode of 2 outside a hold state yields Local.
                if (CurrentState == StateMachineState.Hold || CurrentState == StateMachineState.FaultHold)
                {
                    return StateMachineSetPointsSource.HoldConfiguration;
                }

                if (CurrentSetPointsSource == StateMachineSetPointsSource.FieldBus)
                {
                    return StateMachineSetPointsSource.FieldBus;
                }

                if (CurrentSetPointsSource == StateMachineSetPointsSource.Local)
                {
                    return StateMachineSetPointsSource.Local;
                }
                return StateMachineSetPointsSource.Unknown;
            }
        }

        public StateMachineControlWordSource CurrentControlWordSource
        {
            get
            {
                if (LocalModeParameter != null)
                {
                    // Zero means bus; any non-zero value, such as 1 or 2, means local.
                    return LocalModeParameter.Value == 0 ? StateMachineControlWordSource.Bus : StateMachineControlWordSource.Local;
                }
                return StateMachineControlWordSource.Bus;
            }

            set
            {
                if (LocalModeParameter != null)
                {
                    // Bus writes 0 and any other value writes 1; the double is cast to long for
                    // ToByteArray. Unlike the other setters, this one raises its own notification
                    // after the write.
                    var localMode = value == StateMachineControlWordSource.Bus ? 0d : 1d;
                    LocalModeParameter.SetWriteLock(new decimal(localMode));
                    _deviceModel.DeviceShell.Write(LocalModeParameter, LocalModeParameter.ToByteArray((long)localMode), true, true, true, true, true, null, null, null, null, false, true);
                    OnPropertyChanged<StateMachine>(x => CurrentControlWordSource);
                }
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Decodes bits 0 to 3 of a status word. With bit 3 set: 8 is Init, 9 Disabled, 11 Hold and
        /// 15 Active. With bit 3 clear: 0 is NotReady, 1 Fault, 3 FaultHold and 7 FaultReaction.
        /// Bits above 3 are ignored, so 0x1B decodes as Hold.
        /// </summary>
        public static StateMachineState GetCurrentState(IntegerDeviceParameter statusWordParameter)
        {
            if (statusWordParameter != null)
            {
                bool STO = BitOperations.IsBitSet(statusWordParameter.Value, 0);
                bool SS1 = BitOperations.IsBitSet(statusWordParameter.Value, 1);
                bool SS2 = BitOperations.IsBitSet(statusWordParameter.Value, 2);
                bool SON = BitOperations.IsBitSet(statusWordParameter.Value, 3);

                if (!STO && !SS1 && !SS2 && !SON)
                {
                    return StateMachineState.NotReady;
                }

                if (!STO && !SS1 && !SS2 && SON)
                {
                    return StateMachineState.Init;
                }

                if (STO && !SS1 && !SS2 && SON)
                {
                    return StateMachineState.Disabled;
                }

                if (STO && SS1 && !SS2 && SON)
                {
                    return StateMachineState.Hold;
                }

                if (STO && SS1 && SS2 && SON)
                {
                    return StateMachineState.Active;
                }

                if (STO && !SS1 && !SS2 && !SON)
                {
                    return StateMachineState.Fault;
                }

                if (STO && SS1 && !SS2 && !SON)
                {
                    return StateMachineState.FaultHold;
                }

                if (STO && SS1 && SS2 && !SON)
                {
                    return StateMachineState.FaultReaction;
                }
            }

            // Every other low-nibble pattern, such as 2 or 12, and a null parameter fall through
            // to Active.
            return StateMachineState.Active;
        }

        /// <summary>
        /// Polls on a new thread with up to 20 reads of the status word, 100 ms apart and about 2 s
        /// in all, stopping early once the decoded state equals the requested one. The check runs
        /// after each pause, so the read has had 100 ms to deliver its value.
        /// </summary>
        private void readStatusWordDeviceParameter(StateMachineState expectedState)
        {
            new Thread(() =>
            {
                for (int i = 1; i <= 20; i++)
                {
                    _deviceModel.DeviceShell.Read(StatusWordParameter, true, true, true, null, null, null, null);
                    Thread.Sleep(100);
                    if (CurrentState == expectedState)
                    {
                        break;
                    }
                }
            }).Start();
        }

        #endregion

        #region IDeviceParameterMonitorItem Members
        /// <summary>
        /// Exposes the list built in the constructor directly, not a copy.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;

        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;
        #endregion
    }
}
