/*
 * WPF one-way converter that picks, from a hydraulic device model, the fault reaction named by the
 * converter parameter. Anything that is not such a model yields null, and ConvertBack throws, so
 * bindings cannot write back.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.FaultReactions;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.FaultReactions
{
    [ValueConversion(typeof(HydraulicDeviceModel), typeof(FaultReaction))]
    public class FaultReactionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FaultReaction faultReaction = null;
            if (value is HydraulicDeviceModel)
            {
                // Returns the first reaction whose device parameter's InternalName equals
                // parameter.ToString(), or null when FaultReactions is null or nothing matches.
                // With a null parameter, the right side is null, so a reaction with a null device
                // parameter or InternalName would match.
                faultReaction = (value as HydraulicDeviceModel).FaultReactions?.FirstOrDefault(x => x.FaultReactionDeviceParameter?.InternalName == parameter?.ToString());
            }
            return faultReaction;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
