using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Converter
{
    /// <summary>
    /// Gives a new list of the collection's items each time the binding updates. A NotifyChangeCollection only
    /// raises PropertyChanged for the property that holds it, so an ItemsSource bound to it directly would keep
    /// the same instance and never show the change.
    /// </summary>
    public class CollectionCopyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as IEnumerable)?.Cast<object>().ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
