/*
 * One-way converter that maps an integer fault reaction bit field to a localized text by testing
 * bits 5, 6 and 7 with BitOperations.IsBitSet. Only the combinations with none or exactly one of
 * these bits set have a text. ConvertBack throws.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.FaultReactions.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.FaultReactions
{
    [ValueConversion(typeof(int), typeof(string))]
    public class FaultReactionNvceValueStringConverter : IValueConverter
    {
        #region Methods (2)

        // Public Methods (2) 

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                var bitField = (int)value;

                // The four branches cover none set (off), only 5 (init), only 6 (disabled) and
                // only 7 (hold). Other bits of the value are not consulted.
                if (!BitOperations.IsBitSet(bitField, 5) && !BitOperations.IsBitSet(bitField, 6) && !BitOperations.IsBitSet(bitField, 7))
                {
                    return Resources.FaultReactionUserControl_FaultReactionOffText;
                }
                else if (BitOperations.IsBitSet(bitField, 5) && !BitOperations.IsBitSet(bitField, 6) && !BitOperations.IsBitSet(bitField, 7))
                {
                    return Resources.FaultReactionUserControl_FaultReactionFaultInitText;
                }
                else if (!BitOperations.IsBitSet(bitField, 5) && BitOperations.IsBitSet(bitField, 6) && !BitOperations.IsBitSet(bitField, 7))
                {
                    return Resources.FaultReactionUserControl_FaultReactionFaultDisabledText;
                }
                else if (!BitOperations.IsBitSet(bitField, 5) && !BitOperations.IsBitSet(bitField, 6) && BitOperations.IsBitSet(bitField, 7))
                {
                    return Resources.FaultReactionUserControl_FaultReactionFaultHoldText;
                }
            }

            // Reached for non-integers and for two or more of the three bits set, for instance 5
            // and 6. The number is then shown as text, formatted without the culture argument.
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion Methods
    }
}
