/*
 * Multi-binding converter that takes a path or URL and a WebBrowser control, navigates the browser
 * as a side effect, and returns the Visibility the browser should take. Strings that start with
 * "http" are navigated as URLs. Any other string is rewritten into a loopback file URI and probed
 * with a short web request, and if the probe fails the raw path is used instead. A null path
 * blanks the browser and collapses it.
 */
using System;
using System.Globalization;

using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.HelpVideos.Converter
{
    class WebBrowserUriConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns true only when a response arrives within the 500 ms timeout; any exception, a
        /// timeout included, gives false.
        /// </summary>
        static bool isValidURL(string url)
        {
        System.Net.WebRequest webRequest= System.Net.WebRequest.Create(url);
            try
            {
                webRequest.Timeout = 500; /* Timeout  */
                var response= webRequest.GetResponse();
            }
            catch
            {
                return false;
            }
            return true;
        }

        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Fewer than two values, or an empty string, fall through to Collapsed without
            // navigating. A null or non-WebBrowser second value skips navigation but still returns
            // a visibility.
            if (values != null && values.Length >= 2)
            {
                string fullLocalPathFileName = values[0] as string;
                var browser = values[1] as System.Windows.Controls.WebBrowser;
                if (!string.IsNullOrEmpty(fullLocalPathFileName))
                {
                    if (fullLocalPathFileName.StartsWith("http"))
                    {
                        string uriString = fullLocalPathFileName.Replace(@"\", "/");
                        browser?.Navigate(uriString);
                    }
                    else
                    {
                        string uriString = "file://127.0.0.1/" + fullLocalPathFileName.Replace(@"\", "/").Replace(":", "$");
                        if (isValidURL(uriString))
                        {
                            browser?.Navigate(new Uri(uriString));
                        }
                        else
                        {
                            browser?.Navigate(new Uri(fullLocalPathFileName));
                        }
                    }
                    return System.Windows.Visibility.Visible;
                }
                else if(fullLocalPathFileName==null)
                {
                    browser?.Navigate(new Uri("about:blank"));
                    return System.Windows.Visibility.Collapsed;
                }
            }
            return System.Windows.Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

    }
}
