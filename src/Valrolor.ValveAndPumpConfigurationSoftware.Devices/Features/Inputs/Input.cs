/*
 * Base class for device inputs. It tracks which objects currently use an input and raises an
 * IsInUse change only when the consumer count crosses between zero and one. It also collects the
 * device parameters a subclass wants monitored and exposes them through
 * IDeviceParameterMonitorItem.
 */
using System;
using Valrolor.Common;
using System.Collections.Generic;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs
{
    public abstract class Input : NotifyPropertyChangedItem, IDeviceParameterMonitorItem
    {
        /// <summary>
        /// Consumers are compared through Contains, so each one is held at most once.
        /// </summary>
        private readonly List<object> _inputConsumers = new List<object>();
        public virtual bool IsInUse { get { return _inputConsumers.Count > 0; } }
        public NumericDeviceParameter ValueDeviceParameter { get; protected set; }
        
        internal string SortKey { get; set; }

        /// <summary>
        /// Null and already-registered consumers are ignored; the notification fires for the first
        /// consumer only, e.g. adding a then b raises it once.
        /// </summary>
        internal void AddInputConsumer(object inputConsumer)
        {
            if (inputConsumer != null)
            {
                if (!_inputConsumers.Contains(inputConsumer))
                {
                    _inputConsumers.Add(inputConsumer);

                    if (_inputConsumers.Count == 1)
                    {
                        OnPropertyChanged<Input>(x => x.IsInUse);
                    }
                }
            }
        }

        /// <summary>
        /// Removing an unknown consumer does nothing; the notification fires when the last one
        /// leaves.
        /// </summary>
        internal void RemoveInputConsumer(object inputConsumer)
        {
            if (_inputConsumers.Contains(inputConsumer))
            {
                _inputConsumers.Remove(inputConsumer);

                if (_inputConsumers.Count == 0)
                {
                    OnPropertyChanged<Input>(x => x.IsInUse);
                }
            }
        }

        private readonly List<DeviceParameter> _deviceParameterMonitorList = new List<DeviceParameter>();
        protected void AddToDeviceParameterMonitorList(DeviceParameter deviceParameter)
        {
            if (deviceParameter != null)
            {
                if (!_deviceParameterMonitorList.Contains(deviceParameter))
                {
                    _deviceParameterMonitorList.Add(deviceParameter);
                }
            }
        }

        bool IDeviceParameterMonitorItem.IgnorePausedFlag { get { return false; } }
        IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList { get { return _deviceParameterMonitorList; } }
    }
}
