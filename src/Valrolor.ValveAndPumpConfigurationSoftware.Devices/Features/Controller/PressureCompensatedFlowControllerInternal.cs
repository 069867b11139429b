using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller
{
    /// <summary>
    /// Internal Monitoring class for Pressure Compensated Flow Controller - SOV 1,
    /// 2 and Pressure Compensator Spool Position
    /// </summary>
    public class PressureCompensatedFlowControllerInternal : NotifyPropertyChangedItem,
        IDeviceParameterMonitorItem
    {
        /// <summary>
        /// Backing for <see cref="IsABelowMinimum"/>.
        /// </summary>
        private bool _isABelowMinimum;

        /// <summary>
        /// Backing for <see cref="IsBBelowMinimum"/>.
        /// </summary>
        private bool _isBBelowMinimum;

        /// <summary>
        /// Backing for <see cref="IsASideOfSwitch1Active"/>.
        /// </summary>
        private bool _isASideOfSwitch1Active;

        /// <summary>
        /// Backing for <see cref="IsASideOfSwitch2Active"/>.
        /// </summary>
        private bool? _isASideOfSwitch2Active;

        /// <summary>
        /// Backing field for <see cref="IDeviceParameterMonitorItem.DeviceParameterMonitorList"/>.
        /// </summary>
        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PressureCompensatedFlowControllerInternal" /> class.
        /// </summary>
        /// <param name="pressureCompensatedFlowController">The <see cref="PressureCompensatedFlowController" />.</param>
        public PressureCompensatedFlowControllerInternal(PressureCompensatedFlowController pressureCompensatedFlowController)
        {
            // The controller is stored first because every parameter lookup below reads its device
            // parameter list through this property.
            PressureCompensatedFlowController = pressureCompensatedFlowController;

            // Assign Device Parameters to Property
            prsvalaDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "prsvala");
            // Each lookup takes the first parameter whose internal name matches exactly and yields
            // null when the device shell has none, so every property here may be null.
            prsvalbDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "prsvalb");
            prssupDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "prssup");
            prsdrpaDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "prsdrpa");
            prsdrpbDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "prsdrpb");
            flwvalDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "flwval");
            vlvqanDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "vlvqan");
            vlvqbnDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "vlvqbn");
            vlvdpnDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "vlvdpn");
            prssensmaxDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "prssensmax");
            prsdrpminDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "prsdrpmin");
            prssenrefDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "prssenref");
            prsdrpminaDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "prsdrpmina");
            prsdrpminbDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "prsdrpminb");
            prschmmodDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "prschmmod");
            flwdemDeviceParameter = PressureCompensatedFlowController.DeviceModel.DeviceShell.DeviceParameterList
                .GetAll().FirstOrDefault(x => x.InternalName == "flwdem");

            // Device Parameters to be monitored
            lock (((ICollection)_deviceParameterMonitorList).SyncRoot)
            {
                // The list keeps insertion order and may hold nulls for parameters the device
                // lacks; consumers of the monitor list must tolerate null entries.
                _deviceParameterMonitorList.Add(prsvalaDeviceParameter);
                _deviceParameterMonitorList.Add(prsvalbDeviceParameter);
                _deviceParameterMonitorList.Add(prssupDeviceParameter);
                _deviceParameterMonitorList.Add(prsdrpaDeviceParameter);
                _deviceParameterMonitorList.Add(prsdrpbDeviceParameter);
                _deviceParameterMonitorList.Add(flwvalDeviceParameter);
                _deviceParameterMonitorList.Add(flwdemDeviceParameter);
                // Only these eight parameters are polled; the vlvqan, vlvqbn, vlvdpn, prssensmax,
                // prssenref, prsdrpmina, prsdrpminb and prschmmod values are exposed but not
                // refreshed through this monitor list.
                _deviceParameterMonitorList.Add(prsdrpminDeviceParameter);
            }

            // Values below minimum displayed in labels
            new[] { prsdrpaDeviceParameter, prsdrpbDeviceParameter, prsdrpminDeviceParameter }
                .Where(x => x != null)
                .ToList()
                .ForEach(x => x.PropertyChanged += (s, a) =>
                {
                    // Both flags are recomputed from all three parameters on any one change, so a
                    // change to the minimum updates A and B together.
                    if (a.PropertyName == "Value")
                    {
                        // A missing or non-numeric parameter counts as 0, so with no minimum
                        // present the comparison is 0 < 0 or value < 0 and the flag stays false
                        // for non-negative readings; for example a drop of 3 against a minimum of
                        // 5 sets the flag to true.
                        IsABelowMinimum = ((prsdrpaDeviceParameter as NumericDeviceParameter)?.NumericValue ?? 0) <
                                          ((prsdrpminDeviceParameter as NumericDeviceParameter)?.NumericValue ?? 0);

                        // Same rule as the A side, compared against the shared minimum rather than
                        // a per-side one.
                        IsBBelowMinimum = ((prsdrpbDeviceParameter as NumericDeviceParameter)?.NumericValue ?? 0) <
                                          ((prsdrpminDeviceParameter as NumericDeviceParameter)?.NumericValue ?? 0);

                    }
                });

            // Controller SOV 1 active or not active
            if (flwdemDeviceParameter is NumericDeviceParameter numeric)
            {
                // The flag is seeded from the current value so it is correct before the first
                // change notification; any value above 0 counts as active, 0 or negative as not
                // active.
                IsASideOfSwitch1Active = numeric.NumericValue > 0;
                // The handler is attached only when the parameter exists and is numeric, so a
                // missing parameter leaves the flag at its default false.
                flwdemDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        // The cast cannot fail here because the handler is attached only after the
                        // type check above succeeded on the same get-only property.
                        IsASideOfSwitch1Active =
                            (flwdemDeviceParameter as NumericDeviceParameter).NumericValue > 0;
                    }
                };
            }

            // Controller SOV 2 active or not active
            if (prschmmodDeviceParameter is NumericDeviceParameter prschmmodDeviceParameterNumeric)
            {
                // 0 -> SOV 2 Not Active, 1 -> SOV 2 Active, otherwise -> SOV 2 Neutral
                if (prschmmodDeviceParameterNumeric.NumericValue == 1)
                {
                    // Exactly 1 maps to true; any other non-zero value falls through to the
                    // neutral state.
                    IsASideOfSwitch2Active = true;
                }
                else if (prschmmodDeviceParameterNumeric.NumericValue == 0)
                {
                    IsASideOfSwitch2Active = false;
                }
                else
                {
                    // Values other than 0 and 1 give null, which the property exposes as the
                    // neutral state; if the parameter is missing or not numeric the property keeps
                    // its default null.
                    IsASideOfSwitch2Active = null;
                }

                // The handler repeats the initial mapping so later changes follow the same 1, 0,
                // otherwise rule.
                prschmmodDeviceParameter.PropertyChanged += (s, a) =>
                {
                    // Notifications for properties other than "Value" are ignored so unrelated
                    // changes do not recompute the state.
                    if (a.PropertyName == "Value")
                    {
                        if (prschmmodDeviceParameterNumeric.NumericValue == 1)
                        {
                            IsASideOfSwitch2Active = true;
                        }
                        else if (prschmmodDeviceParameterNumeric.NumericValue == 0)
                        {
                            IsASideOfSwitch2Active = false;
                        }
                        else
                        {
                            IsASideOfSwitch2Active = null;
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Gets a value indicating whether the pressure is below the minimum for valve A.
        /// </summary>
        public bool IsABelowMinimum
        {
            get => _isABelowMinimum;
            private set
            {
                // Raising the notification only on an actual change avoids redundant UI updates
                // from the frequent monitor refreshes.
                if (value != _isABelowMinimum)
                {
                    _isABelowMinimum = value;
                    OnPropertyChanged<PressureCompensatedFlowControllerInternal>(x => x.IsABelowMinimum);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the pressure is below the minimum for valve B.
        /// </summary>
        public bool IsBBelowMinimum
        {
            get => _isBBelowMinimum;
            private set
            {
                if (value != _isBBelowMinimum)
                {
                    _isBBelowMinimum = value;
                    OnPropertyChanged<PressureCompensatedFlowControllerInternal>(x => x.IsBBelowMinimum);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Pressure Compensated Flow Controller SOV 1 is active.
        /// </summary>
        public bool IsASideOfSwitch1Active
        {
            get => _isASideOfSwitch1Active;
            private set
            {
                if (value != _isASideOfSwitch1Active)
                {
                    _isASideOfSwitch1Active = value;
                    OnPropertyChanged<PressureCompensatedFlowControllerInternal>(x => x.IsASideOfSwitch1Active);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Pressure Compensated Flow Controller SOV 2 is active,
        /// not active (false) or neutral (null).
        /// </summary>
        public bool? IsASideOfSwitch2Active
        {
            get => _isASideOfSwitch2Active;
            private set
            {
                // Nullable comparison treats null as distinct from false, so switching between not
                // active and neutral raises a notification.
                if (value != _isASideOfSwitch2Active)
                {
                    _isASideOfSwitch2Active = value;
                    OnPropertyChanged<PressureCompensatedFlowControllerInternal>(x => x.IsASideOfSwitch2Active);
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="PressureCompensatedFlowController"/>.
        /// </summary>
        public PressureCompensatedFlowController PressureCompensatedFlowController { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "prsvala".
        /// </summary>
        public DeviceParameter prsvalaDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "prsvalb".
        /// </summary>
        public DeviceParameter prsvalbDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "prssup".
        /// </summary>
        public DeviceParameter prssupDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "prsdrpa".
        /// </summary>
        public DeviceParameter prsdrpaDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "prsdrpb".
        /// </summary>
        public DeviceParameter prsdrpbDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "flwval".
        /// </summary>
        public DeviceParameter flwvalDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "vlvqan".
        /// </summary>
        public DeviceParameter vlvqanDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "vlvqbn".
        /// </summary>
        public DeviceParameter vlvqbnDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "vlvdpn".
        /// </summary>
        public DeviceParameter vlvdpnDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "prssensmax".
        /// </summary>
        public DeviceParameter prssensmaxDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "prsdrpmin".
        /// </summary>
        public DeviceParameter prsdrpminDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "prssenref".
        /// </summary>
        public DeviceParameter prssenrefDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "prsdrpmina".
        /// </summary>
        public DeviceParameter prsdrpminaDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "prsdrpminb".
        /// </summary>
        public DeviceParameter prsdrpminbDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "prschmmod".
        /// </summary>
        public DeviceParameter prschmmodDeviceParameter { get; }
        /// <summary>
        /// Gets the <see cref="DeviceParameter"/> matching the internal name "flwdem".
        /// </summary>
        public DeviceParameter flwdemDeviceParameter { get; }

        /// <summary>
        /// Gets a value indicating whether pausing device monitoring should be ignored.
        /// </summary>
        bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

        /// <summary>
        /// Gets the list of <see cref="DeviceParameter"/> which are being monitored.
        /// </summary>
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;
    }
}
