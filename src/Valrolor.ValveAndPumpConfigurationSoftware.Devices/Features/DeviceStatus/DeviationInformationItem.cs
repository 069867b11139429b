/*
 * Groups one demand, actual and deviation numeric device parameter into a deviation entry with a
 * localized display name, and raises property-change notifications when its active flag or its
 * name changes. The name is resolved through a delegate over a resource manager and key. IsActive
 * can only be set from inside the assembly.
 */
using Valrolor.Common;
using System.Diagnostics.CodeAnalysis;
using System.Resources;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceStatus
{
    public class DeviationInformationItem : NotifyPropertyChangedItem
    {
        #region Fields

        /// <summary>
        /// Backing field for IsActive; assigning it directly raises no change notification.
        /// </summary>
        public bool _isActive;

        #endregion


        #region Constructors

        public DeviationInformationItem(NumericDeviceParameter demandValueDeviceParameter,
                                        NumericDeviceParameter actualValueDeviceParameter,
                                        NumericDeviceParameter deviationValueDeviceParameter,
                                        ResourceManager resourceManager,
                                        string nameResourceKey)
        {
            this.DemandValueDeviceParameter = demandValueDeviceParameter;
            this.ActualValueDeviceParameter = actualValueDeviceParameter;
            this.DeviationValueDeviceParameter = deviationValueDeviceParameter;
            // The lambda captures the resource manager and key, so the lookup runs when
            // LocalizedString invokes it, not here.
            this.LocalizedName = new LocalizedString(() => resourceManager.GetString(nameResourceKey));
        }

        #endregion


        #region Properties

        public bool IsActive
        {
            get => _isActive;
            // The equality check suppresses redundant notifications: setting true twice in a row
            // notifies only once.
            internal set { if (value != _isActive) { this._isActive = value; this.OnPropertyChanged<DeviationInformationItem>(x => x.IsActive); } }
        }

        public NumericDeviceParameter DemandValueDeviceParameter { get; private set; }

        public NumericDeviceParameter ActualValueDeviceParameter { get; private set; }

        public NumericDeviceParameter DeviationValueDeviceParameter { get; private set; }

        public LocalizedString LocalizedName { get; private set; }

        #endregion


        #region Methods

        public void UpdateName(ResourceManager resourceManager, string nameResourceKey)
        {
            // Builds a new LocalizedString instead of altering the old one, so listeners holding
            // the previous instance keep its lookup.
            this.LocalizedName = new LocalizedString(() => resourceManager.GetString(nameResourceKey));
            // Notifies by property name so bindings re-read LocalizedName and pick up the new
            // instance.
            this.OnPropertyChanged(nameof(LocalizedName));
        }

        #endregion
    }
}
