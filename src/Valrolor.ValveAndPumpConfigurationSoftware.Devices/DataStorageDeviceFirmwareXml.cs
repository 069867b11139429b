/*
 * Holds a firmware version's device XML, plain and as zipped byte code stored as longs, and is
 * identified for generic storage by FirmwareVersion.
 */
using telrotia.DataStorage;
using System.Collections.Generic;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public class DataStorageDeviceFirmwareXml : IGenericObject
    {
        public string FirmwareVersion { get; set; }
        public string DeviceFirmwareXml { get; set; }

        public List<long> ZippedDeviceFirmwareXmlByteCode { get; set; } 

        string IGenericObject.GenericObjectId => FirmwareVersion;
    }
}
