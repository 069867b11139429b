/*
 * Holds the selection state behind a signal conditioning configuration popup. A command toggles
 * which signal conditioning is selected, the popup flag follows the selection, and closing the
 * popup clears the selection again. Both setters compare before storing, so a repeated value
 * raises no change notification.
 */
using System;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.SignalConditionings
{
    public class SignalConditioningsViewModel : ViewModelBase
    {
        private bool _showConfigurationPopup;
        private SignalConditioning _selectedSignalConditioning;

        public SignalConditioningsViewModel(IHydraulicDeviceModel deviceModel)
        {
            this.ShowSignalConditioningsConfigurationWindowCommand = new DelegateCommand<SignalConditioning>(x => x != null, x =>
            {
            // Choosing the item already selected deselects it, and any other item replaces the
            // selection. The popup then shows only when something remains selected.
            this.SelectedSignalConditioning = (object) x == (object) this.SelectedSignalConditioning ? null : x;
            this.ShowConfigurationPopup = this.SelectedSignalConditioning != null;
            });
            this.DeviceModel = deviceModel;
        }

        public DelegateCommand<SignalConditioning> ShowSignalConditioningsConfigurationWindowCommand { get; private set; }

        public bool ShowConfigurationPopup
        {
            get => this._showConfigurationPopup;
            set
            {
                if (value == this._showConfigurationPopup)
                    return;
                this._showConfigurationPopup = value;
                this.OnPropertyChanged<SignalConditioningsViewModel>(x => x.ShowConfigurationPopup);
                // The selection is cleared after the popup change is announced, so listeners see
                // the popup close before the selection becomes null.
                if (this.ShowConfigurationPopup)
                    return;
                this.SelectedSignalConditioning = null;
            }
        }

        public IHydraulicDeviceModel DeviceModel { get; private set; }

        public SignalConditioning SelectedSignalConditioning
        {
            get => this._selectedSignalConditioning;
            set
            {
                // Compares references, not value equality.
                if ((object) value == (object) this._selectedSignalConditioning)
                    return;
                this._selectedSignalConditioning = value;
                this.OnPropertyChanged<SignalConditioningsViewModel>(x => x.SelectedSignalConditioning);
            }
        }
    }
}
