/*
 * One-way converter that wraps a field bus interface in a configuration view model for binding.
 * ConvertBack throws.
 */
using Valrolor.FieldBusCommunication;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.GlobalCommunicationOverview
{
    [ValueConversion(typeof(IFieldBusInterface), typeof(FieldBusConfigurationViewModel))]
    public class FieldBusConfigurationViewModelConverter : IValueConverter
    {
        #region Methods (2)

        // Public Methods (2) 

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Every call builds a new view model, so no instance is shared between bindings. A
            // value that is not an IFieldBusInterface becomes null through "as" and is passed to
            // the constructor as null.
            return new FieldBusConfigurationViewModel(value as IFieldBusInterface);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion Methods
    }
}
