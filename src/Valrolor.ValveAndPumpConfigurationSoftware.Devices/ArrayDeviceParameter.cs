using System;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// A device parameter that holds a list of other device parameters.
    /// </summary>
    public class ArrayDeviceParameter : IDeviceParameter
    {
        #region Initialization
        /// <summary>
        /// Creates a new ArrayDeviceParameter object associated with the given device shell.
        /// </summary>
        public ArrayDeviceParameter(IDeviceShell deviceShell)
        {
            // Every child list is bound to the shell, so the shell is required.
            if (deviceShell == null) throw new ArgumentNullException("deviceShell");
            DeviceShell = deviceShell;
            // Starts empty. Some consumers treat the first child as the selector for the remaining
            // children.
            ChildDeviceParameterList = new DeviceParameterList(DeviceShell);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the device shell the device parameter belongs to.
        /// </summary>
        public IDeviceShell DeviceShell { get; private set; }

        /// <summary>
        /// Gets all device parameters grouped by this object.
        /// </summary>
        public IDeviceParameterList ChildDeviceParameterList { get; private set; }

        /// <summary>
        /// Only code inside this assembly can set this.
        /// </summary>
        public bool IsInternal { get; internal set; }
        #endregion
    }
}
