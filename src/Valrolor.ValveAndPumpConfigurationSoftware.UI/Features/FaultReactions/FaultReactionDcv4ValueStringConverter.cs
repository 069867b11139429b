/*
 * One-way converter that turns an integer fault reaction code into a localized display text from
 * the feature's resources. Codes it does not recognize come back as their plain ToString(), and
 * non-integers pass through the same way. ConvertBack throws.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.FaultReactions.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.FaultReactions
{
    [ValueConversion(typeof(int), typeof(string))]
    public class FaultReactionDcv4ValueStringConverter : IValueConverter
    {
        #region Methods (2)

        // Public Methods (2) 

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                var bitField = (int)value;
                // Only the low three bits are examined, giving 0 to 7, and higher bits are
                // ignored. For example, 10 & 0x07 = 2 gives the emergency-and-disabled text. For
                // 13, 13 & 0x07 = 5 matches no case and falls through to return "13".
                switch (bitField & 0x07)
                {
                    case 0:
                        { return Resources.FaultReactionUserControl_FaultReactionOffText; }
                    case 1:
                        { return Resources.FaultReactionUserControl_FaultReactionEmcyOnly; }
                    case 2:
                        { return Resources.FaultReactionUserControl_FaultReactionEmcyAndDisabled; }
                    case 3:
                        { return Resources.FaultReactionUserControl_FaultReactionEmcyAndHold; }
                    case 4:
                        { return Resources.FaultReactionUserControl_FaultReactionEmcyAndInit; }
                }
            }

            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion Methods
    }
}
