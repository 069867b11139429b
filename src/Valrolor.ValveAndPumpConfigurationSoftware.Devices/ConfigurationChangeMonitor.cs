/*
 * Keeps the device shell's IsConfigurationChanged flag current by listening to ValueState changes
 * on its configuration-changing parameters. It also finds parameters whose value changed since a
 * saved snapshot. SaveLocalValues stores the snapshot in each parameter's LocalValue.
 * UpdateSynchronizationList collects the parameters whose current value now differs from that
 * snapshot, and ClearSynchronizationList discards the snapshot. SaveLocalValues must run before
 * UpdateSynchronizationList, because only parameters with HasLocalValue can qualify.
 */
using System;
using System.Linq;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public class ConfigurationChangeMonitor : NotifyPropertyChangedItem
    {
        private bool _isConfigurationChanged;
        private NotifyChangeCollection<DeviceParameter> _synchronizationList;

        /// <summary>
        /// This is an extension class for DeviceShell to update the flag IsConfigurationChanged.
        /// In this class there is the logic to determine if the devices configuration has changed.
        /// </summary>
        public ConfigurationChangeMonitor(IDeviceShell deviceShell)
        {
            if (deviceShell == null)
            {
                throw new ArgumentNullException(nameof(deviceShell));
            }
            DeviceShell = deviceShell;

            // Only parameters flagged IsConfigurationChanging get a handler. Each ValueState
            // change recomputes the flag over the whole list.
            deviceShell.DeviceParameterList.GetAll().Where(x => x.IsConfigurationChanging).ToList().ForEach(x =>
            {
                x.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(x.ValueState))
                    {
                        updateIsConfigurationChanged(deviceShell);
                    }
                };
            });
            // Sets the starting value, since no ValueState change has fired yet.
            updateIsConfigurationChanged(deviceShell);
        }

        public bool IsConfigurationChanged
        {
            get { return _isConfigurationChanged; }
            private set
            {
                if (value != _isConfigurationChanged)
                {
                    _isConfigurationChanged = value;
                    OnPropertyChanged<ConfigurationChangeMonitor>(x => x.IsConfigurationChanged);
                }
            }
        }

        public NotifyChangeCollection<DeviceParameter> SynchronizationList
        {
            // Created on first access with a callback that raises a change notice for
            // SynchronizationList.
            get { return _synchronizationList ?? (_synchronizationList = new NotifyChangeCollection<DeviceParameter>(() => OnPropertyChanged<ConfigurationChangeMonitor>(x => x.SynchronizationList))); }
        }

        private IDeviceShell DeviceShell { get; set; }
        
        public void MarkAsRevisionedState()
        {
            // Applies to every parameter, not only the configuration-changing ones.
            DeviceShell.DeviceParameterList.GetAll().ToList().ForEach(parameter =>
            {
                parameter.MarkAsRevision();
            });
        }

        public void SaveLocalValues()
        {
            // clear local values
            DeviceShell.DeviceParameterList.GetAll().ToList().ForEach(parameter =>
            {
                parameter.HasLocalValue = false;
            });
            
            // update local values
            DeviceShell.DeviceParameterList.GetAll().Where(x => x.IsConfigurationChanging).Where(x => x.ValueState == DeviceParameterValueState.ChangedValue).Where(x => SynchronizationList.Contains(x) == false).ToList().ForEach(parameter =>
            {
                parameter.LocalValue = parameter.ObjectValue;
                parameter.HasLocalValue = true;
            });
        }

        public void UpdateSynchronizationList()
        {
            SynchronizationList.Clear();

            DeviceShell.DeviceParameterList.GetAll().Where(x => x.IsConfigurationChanging)
                .Where(x =>
                {
                    // Top-level parameters pass. For an array whose first child is an
                    // IntegerDataBlockDeviceParameter, only that first child passes and stands for
                    // the whole block; children of other arrays all pass.
                    return (x.ParentArrayDeviceParameter == null) ||
                           (x.ParentArrayDeviceParameter.ChildDeviceParameterList.First() is IntegerDataBlockDeviceParameter == false) ||
                           (x.ParentArrayDeviceParameter.ChildDeviceParameterList.First() == x);
                })
                .Where(x => x.HasLocalValue && x.Compare(x.ObjectValue, x.LocalValue) == false).Where(x => SynchronizationList.Contains(x) == false).ToList().ForEach(parameter =>
            {
                // DeviceValue is set to the current ObjectValue before the parameter is listed.
                parameter.DeviceValue = parameter.ObjectValue;
                SynchronizationList.Add(parameter);
            });
        }

        public void ClearSynchronizationList()
        {
            // clear local values
            DeviceShell.DeviceParameterList.GetAll().ToList().ForEach(parameter =>
            {
                // Without a snapshot, no parameter can qualify in UpdateSynchronizationList until
                // SaveLocalValues runs again.
                parameter.HasLocalValue = false;
            });
            SynchronizationList.Clear();
        }
        
        private void updateIsConfigurationChanged(IDeviceShell deviceShell)
        {
            // True when at least one configuration-changing parameter, excluding integer data
            // blocks, is in ChangedValue state.
            IsConfigurationChanged = deviceShell.DeviceParameterList.GetAll()
                .Where(x => x.IsConfigurationChanging)
                .Where(x => x is IntegerDataBlockDeviceParameter == false)
                .Where(x => x.ValueState == DeviceParameterValueState.ChangedValue).Any();
        }
    }
}
