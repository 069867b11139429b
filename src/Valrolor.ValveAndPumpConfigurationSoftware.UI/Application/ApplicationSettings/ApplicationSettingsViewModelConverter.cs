/*
 * WPF value converter that wraps a bound MainViewModel in a new ApplicationSettingsViewModel, for
 * one-way bindings only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ApplicationSettings
{
    /// <summary>
    /// Converts a MainViewModel into an ApplicationSettingsViewModel
    /// </summary>
    [ValueConversion(typeof(MainViewModel), typeof(ApplicationSettingsViewModel))]
    public class ApplicationSettingsViewModelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A new view model is built on every conversion; a value that is not a MainViewModel
            // gives one whose MainViewModel is null.
            return new ApplicationSettingsViewModel(value as MainViewModel);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
