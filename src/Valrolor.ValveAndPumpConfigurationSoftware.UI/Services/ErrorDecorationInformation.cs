/*
 * Carries an error text for a group of framework elements. DeviceParameterErrorDecorationService
 * fills FrameworkElements when the attached property is set; when ErrorText changes, it adorns
 * each element and then resets the text to null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Valrolor.Common;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Services
{
    public class ErrorDecorationInformation : NotifyPropertyChangedItem
    {
        #region Fields

        private string _errorText;

        #endregion Fields

        public string ErrorText
        {
            get
            {
                return _errorText;
            }
            set
            {
                // Setting an equal value raises no notification.
                if (value != _errorText)
                {
                    _errorText = value;
                    OnPropertyChanged("ErrorText");
                }
            }
        }

        internal List<FrameworkElement> FrameworkElements { get; } = new List<FrameworkElement>();
    }
}
