using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Represents a converter to calculate the lookup table item list
    /// </summary>
    public class LookupTableViewModelConverter : IMultiValueConverter
    {
        /// <summary>
        /// Calculates a list of <see cref=" LookupTableItemViewModel"/> items to be shown for the given values
        /// </summary>
        /// <param name="values">
        /// Represents the list of all values which are necessary to calculate the lookup table list
        /// <list type="number">
        /// <item>
        /// <description>
        /// Represents the lookup table parameter to calculate the lookup table list
        /// </description>
        /// </item>
        /// </list>
        /// </param>
        /// <param name="targetType">Not used</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Not used</param>
        /// <returns>
        /// Represents the calculated lookup table list
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            List<LookupTableItemViewModel> lookupTableList = new List<LookupTableItemViewModel>();

            try
            {
                if (values[0] is ArrayDeviceParameter arrayParameter)
                {
                    // Skips the first integer child unless the very first child is a data block
                    // parameter.
                    List<IntegerDeviceParameter> paramList = arrayParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().Skip(arrayParameter.ChildDeviceParameterList.FirstOrDefault() is IntegerDataBlockDeviceParameter ? 0 : 1).ToList();
                    int i = 0;
                    // The integer step 0x8000 / (count - 1) spreads the entries from -16384 to
                    // 16384, so 17 entries give a step of 2048. An uneven division stops short: 4
                    // entries give a step of 10922 and a last input of 16382. With a single entry,
                    // one item is added before the step divides by zero, and the catch returns
                    // that one-item list.
                    for (int inputValue = -0x4000; inputValue <= 0x4000; inputValue += 0x8000 / (paramList.Count - 1))
                    {
                        // Null output when rounding yields more steps than entries.
                        lookupTableList.Add(new LookupTableItemViewModel(inputValue, i < paramList.Count ? paramList[i++] : null));
                    }
                }
            }
            catch
            {
            }

            return lookupTableList;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
