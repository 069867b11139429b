/*
 * Abstract base for the output lists. Each output exposes a value parameter and the parameter to
 * display, plus an internal SortKey that ExternalOutputs orders by. Its ShowOutputValue flag
 * starts true and notifies only on an actual change.
 */
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Outputs
{
    public abstract class Output : NotifyPropertyChangedItem
    {
        public abstract DeviceParameter DisplayDeviceParameter { get; }

        public DeviceParameter ValueDeviceParameter { get; protected set; }

        internal string SortKey { get; set; }

        private bool _showOutputValue = true;
        public bool ShowOutputValue
        {
            get { return _showOutputValue; }
            set
            {
                if (_showOutputValue != value)
                {
                    _showOutputValue = value;
                    OnPropertyChanged(nameof(ShowOutputValue));
                }
            }
        }
    }
}
