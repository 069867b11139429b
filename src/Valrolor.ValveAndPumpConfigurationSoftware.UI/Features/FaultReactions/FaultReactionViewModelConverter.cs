/*
 * WPF binding converter that wraps a FaultReaction in a new FaultReactionViewModel on each
 * conversion; it supports one-way conversion only.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.FaultReactions;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.FaultReactions
{
    [ValueConversion(typeof(FaultReaction), typeof(FaultReactionViewModel))]
    public class FaultReactionViewModelConverter : IValueConverter
    {
        #region IValueConverter Methods

        /// <summary>
        /// Converts a fault reaction to a fault reaction view model.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other input, including null, converts to null, so the target gets no view model.
            return value is FaultReaction faultReaction ? new FaultReactionViewModel(faultReaction) : default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back is not supported, so a two-way binding through this converter throws
            // when it pushes a value back.
            throw new NotSupportedException();
        }

        #endregion IValueConverter Methods
    }
}
