/*
 * Holds, in one process-wide instance, the DeviceParameter currently being dragged, and raises
 * PropertyChanged for DraggedDeviceParameter when it is replaced. The type is marked Obsolete, so
 * the compiler warns on each use.
 */
using System;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    [Obsolete]
    public class DeviceParameterDragDropViewModel : NotifyPropertyChangedItem
    {
        /// <summary>
        /// The constructor is private, so Current is the only instance.
        /// </summary>
        private DeviceParameterDragDropViewModel()
        {

        }

        public static DeviceParameterDragDropViewModel Current
        {
            get { return _current; }
        }
        private static readonly DeviceParameterDragDropViewModel _current = new DeviceParameterDragDropViewModel();

        private DeviceParameter _draggedDeviceParameter;
        public DeviceParameter DraggedDeviceParameter
        {
            get
            {
                return _draggedDeviceParameter;
            }
            set
            {
                // Compares references rather than values, so assigning the same object again
                // raises no notification, while assigning an equal but distinct parameter does.
                if (!ReferenceEquals(value, _draggedDeviceParameter))
                {
                    _draggedDeviceParameter = value;
                    OnPropertyChanged<DeviceParameterDragDropViewModel>(x => x.DraggedDeviceParameter);
                }
            }
        }
    }
}
