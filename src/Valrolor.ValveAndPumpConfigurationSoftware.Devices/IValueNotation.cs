/*
 * Converts values of one DeviceParameter to and from strings; Clone returns a notation for a given
 * parameter.
 */
using System;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public interface IValueNotation
    {
        DeviceParameter DeviceParameter { get; }

        string ConvertToString(object value, bool withDecoration = true, IFormatProvider formatProvider = null, bool ignoreHasNoData = false);

        object ParseString(string stringValue);

        IValueNotation Clone(DeviceParameter deviceParameter); 
    }
}
