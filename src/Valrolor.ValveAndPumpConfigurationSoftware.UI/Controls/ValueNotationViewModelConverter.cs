/*
 * Turns a value notation model into the view model that matches its type, for use in WPF bindings.
 * The conversion runs one way only.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    [ValueConversion(typeof(IValueNotation), typeof(ValueNotationViewModel))]
    public class ValueNotationViewModelConverter : IValueConverter
    {
        #region //////// IValueConverter members ////////

        /// <summary>
        /// Convert from WPF to local environment
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // These six notation types all share the text view model. The checks run in order, so
            // a value that is an instance of more than one listed type gets the first branch that
            // matches.
            if (value is AnalogValueNotation         ||
                value is FractionPercentageValueNotation    ||
                value is HexValueNotation            ||
                value is PercentageValueNotation     ||
                value is RawValueNotation            ||
                value is ReferenceValueNotation)
            {
                // The as cast cannot give null here, because value already passed one of the type
                // tests above.
                return new TextValueNotationViewModel(value as IValueNotation);
            }
            else
                if (value is BitValueNotation)
                {
                    return new BitValueNotationViewModel(value as BitValueNotation);
                }
                else
                if (value is BooleanValueNotation)
                {
                    return new BooleanValueNotationViewModel(value as BooleanValueNotation);
                }
                else
                if (value is FaultReactionValueNotation)
                {
                    return new FaultReactionValueNotationViewModel(value as FaultReactionValueNotation);
                }
                else
                if (value is EnumerationValueNotation)
                {
                    return new EnumerationValueNotationViewModel(value as EnumerationValueNotation);
                }
                else
                if (value is FractionValueNotation)
                {
                    // Values of any type not listed, and a null value, fail every is test and fall
                    // through to return null.
                    return new FractionValueNotationViewModel(value as FractionValueNotation);
                }
            // Couldn't convert, so set to null
            return null;
        }
        #endregion

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter supports only one direction, so a two-way binding that pushes a value
            // back lands here and throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
