/*
 * Wraps one device parameter of a custom list and carries two flags: keep up to date and single
 * update requested. Each flag setter ignores unchanged values. Otherwise it raises the item's own
 * change notification and then asks the owning list to raise its aggregate notification, so
 * bindings on both the item and the list refresh.
 */
using Valrolor.Common;


namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CustomDeviceParameterList
{
    public class CustomDeviceParameterListItem : NotifyPropertyChangedItem
    {
        private bool _keepUpToDate = false;
        private bool _isSingleUpdateRequested = false;

        public CustomDeviceParameterListItem(CustomDeviceParameterList customDeviceParameterList, DeviceParameter deviceParameter)
            : base()
        {
            CustomDeviceParameterList = customDeviceParameterList;
            DeviceParameter = deviceParameter;
        }

        public bool KeepUpToDate
        {
            get
            {
                return _keepUpToDate;
            }
            set
            {
                if (value != _keepUpToDate)
                {
                    _keepUpToDate = value;

                    OnPropertyChanged<CustomDeviceParameterListItem>(x => x.KeepUpToDate);
                    // This is raised after the field is assigned, so the list's KeepAllUpToDate
                    // getter already sees this item's new value.
                    CustomDeviceParameterList.RaiseKeepAllUpToDatePropertyChangedEvent();
                }
            }
        }

        public bool IsSingleUpdateRequested
        {
            get
            {
                return _isSingleUpdateRequested;
            }
            set
            {
                if (value != _isSingleUpdateRequested)
                {
                    _isSingleUpdateRequested = value;

                    OnPropertyChanged<CustomDeviceParameterListItem>(x => x.IsSingleUpdateRequested);
                    // AllIsSingleUpdateRequested is true only when every item's flag is set, so
                    // one item changing can flip it.
                    CustomDeviceParameterList.RaiseAllIsSingleUpdateRequestedPropertyChangedEvent();
                }
            }
        }

        /// <summary>
        /// This back reference is set in the constructor. If it is null, any real flag change
        /// throws when the setter calls into it.
        /// </summary>
        private CustomDeviceParameterList CustomDeviceParameterList { get; set; }
        public DeviceParameter DeviceParameter { get; private set; }

        /// <summary>
        /// Has the same effect as assigning true to the flag; if a single update is already
        /// requested, no notification is raised.
        /// </summary>
        public void RaiseSingleUpdate()
        {
            IsSingleUpdateRequested = true;
        }
    }
}
