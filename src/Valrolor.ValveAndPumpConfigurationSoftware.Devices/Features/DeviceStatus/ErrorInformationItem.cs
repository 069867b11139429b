/*
 * Holds one reported fault: where it came from, its position, its fault and error codes, an
 * optional device message, and two descriptions. Only IsActive changes after construction, and it
 * raises a change notification only when its value actually differs.
 */
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.Text;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceStatus
{
    public class ErrorInformationItem : NotifyPropertyChangedItem
    {
        private Boolean _isActive;

        public ErrorInformationItem(IntegerDeviceParameter deviceParameter, Int32 number, Int32 faultCode, Int32 errorCode, String deviceErrorMessage, SortedDictionary<Int32, String> faultReactionDescriptions)
        {
            DeviceParameter = deviceParameter;
            Number = number;
            FaultCode = faultCode;
            ErrorCode = errorCode;
            DeviceErrorMessage = deviceErrorMessage;
            // Takes the reaction text for the fault code if one is given; otherwise it builds hex
            // text, so fault code 18 becomes "fault code 0x12".
            FirmwareXmlDescription = (faultReactionDescriptions is not null && faultReactionDescriptions.ContainsKey(FaultCode)) ? faultReactionDescriptions[FaultCode] : $"fault code 0x{FaultCode:X2}";
            // The resource lookup runs whenever the string is evaluated, using a key such as
            // "FaultCode0x12". It falls back to FirmwareXmlDescription when the resource is
            // absent.
            LocalizedDescription = new LocalizedString(() =>
            {
                return Properties.Resources.ResourceManager.GetString($"FaultCode0x{FaultCode:X2}") ?? FirmwareXmlDescription;
            });
        }

        public Boolean IsActive
        {
            get
            {
                return _isActive;
            }
            // Internal, so only code in this assembly, such as DeviceStatus, sets the flag.
            internal set
            {
                if (value != _isActive)
                {
                    _isActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }

        public Int32 Number { get; }

        public Int32 FaultCode { get; }

        public Int32 ErrorCode { get; }

        public String DeviceErrorMessage { get; }

        public String FirmwareXmlDescription { get; }

        public LocalizedString LocalizedDescription { get; }

        public IntegerDeviceParameter DeviceParameter { get; }
    }
}
