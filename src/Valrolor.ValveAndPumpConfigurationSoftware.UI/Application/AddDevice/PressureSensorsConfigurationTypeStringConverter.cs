/*
 * Maps each pressure sensor configuration value to its localized display text from the project
 * resources, so the UI can show a readable name. Each of the five handled enum members has its own
 * resource string, and any other input yields null. Conversion works in one direction only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.AddDevice
{
    /// <summary>
    /// Converts the PressureSensorsConfigurationType enum to a string.
    /// </summary>
    [ValueConversion(typeof(PressureSensorsConfigurationType), typeof(string))]
    public class PressureSensorsConfigurationTypeStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type check also rejects null, so a null binding value falls through and returns
            // null.
            if (value is PressureSensorsConfigurationType)
            {
                // The culture argument is not used here; each text comes from the generated
                // Resources class and its own culture lookup.
                switch ((PressureSensorsConfigurationType)value)
                {
                    case PressureSensorsConfigurationType.None:
                        return Properties.Resources.PressureSensorsConfigurationTypeStringConverter_None;
                    case PressureSensorsConfigurationType.All:
                        return Properties.Resources.PressureSensorsConfigurationTypeStringConverter_All;
                    case PressureSensorsConfigurationType.NoA:
                        return Properties.Resources.PressureSensorsConfigurationTypeStringConverter_NoA;
                    case PressureSensorsConfigurationType.NoB:
                        return Properties.Resources.PressureSensorsConfigurationTypeStringConverter_NoB;
                    case PressureSensorsConfigurationType.NoP:
                        return Properties.Resources.PressureSensorsConfigurationTypeStringConverter_NoP;
                }
            }

            // Reached for input that is not this enum, and for any other number cast to the enum
            // that has no case above.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Display text is never turned back into the enum, so bind only from source to target.
            throw new NotImplementedException();
        }

        #endregion
    }
}
