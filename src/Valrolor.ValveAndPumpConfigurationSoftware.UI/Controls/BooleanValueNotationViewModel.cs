/*
 * Binds a check box to a boolean device parameter. Setting IsChecked commits the parsed value and
 * then refreshes the checked state from the parameter, and Reload reads the parameter from the
 * device before refreshing the same way, so _isChecked only ever comes from the parameter's value.
 */
using System;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Edits a boolean-notation device parameter as a checked state and commits each change right
    /// away.
    /// </summary>
    public class BooleanValueNotationViewModel : ValueNotationViewModel
    {
        private bool _isChecked;

        public BooleanValueNotationViewModel(BooleanValueNotation valueNotation)
        {
            ValueNotation = valueNotation;
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                try
                {
                    // The notation turns true/false into the raw true or false value.
                    Commit(ValueNotation.DeviceParameter, ValueNotation.ParseString(value.ToString()));
                    // _isChecked is not taken from value; Update rereads it from the parameter
                    // after the commit.
                    Update(true);
                }
                catch (Exception ex)
                {
                    // On failure _isChecked keeps its old value; with no ErrorAction the exception
                    // is dropped.
                    ErrorAction?.Invoke(ex);
                }
            }
        }

        public BooleanValueNotation ValueNotation { get; private set; }

        internal sealed override void Update(bool raisePropertyChangedEvent)
        {
            // Only text equal to true.ToString(), "True", counts as checked; any other text gives
            // false.
            _isChecked = ValueNotation.ConvertToString(ValueNotation.DeviceParameter.ObjectValue, false, null, true) == true.ToString();
            if (raisePropertyChangedEvent)
            {
                OnPropertyChanged<BooleanValueNotationViewModel>(x => x.IsChecked);
            }
        }

        internal override void Reload()
        {
            ValueNotation.DeviceParameter.DeviceShell.Read(ValueNotation.DeviceParameter, true, true, true, x =>
            {
                Update(true);
            });
        }
    }
}
