/*
 * Binds a fraction-valued device parameter to two editable text fields, a numerator and a
 * denominator. Each edit joins both texts as "numerator/denominator", parses the result with the
 * fraction notation and commits it to the device parameter. It then rewrites both fields from the
 * parameter's formatted value, so the fields show the value the parameter holds rather than the
 * raw input. Reload reads the parameter from the device and refreshes both fields with change
 * notifications.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class FractionValueNotationViewModel : ValueNotationViewModel
    {
        /// <summary>
        /// Cached texts stay null until the first Update or edit, and the getters report null as an
        /// empty string.
        /// </summary>
        private string _numeratorText = null;
        private string _denominatorText = null;

        public FractionValueNotationViewModel(FractionValueNotation valueNotation)
        {
            ValueNotation = valueNotation;
        }

        public string NumeratorText
        {
            get
            {
                return _numeratorText ?? string.Empty;
            }
            set
            {
                try
                {
                    _numeratorText = value;
                    // A null denominator joins as empty text. If parsing or committing throws, the
                    // new text stays stored and the exception goes to ErrorAction.
                    Commit(ValueNotation.DeviceParameter, ValueNotation.ParseString(_numeratorText + "/" + _denominatorText));
                    // Passing false refreshes both cached texts from the committed value without
                    // raising PropertyChanged.
                    Update(false);
                }
                catch (System.Exception ex)
                {
                    ErrorAction?.Invoke(ex);
                }
            }
        }

        public string DenominatorText
        {
            get
            {
                return _denominatorText ?? string.Empty;
            }
            set
            {
                try
                {
                    _denominatorText = value;
                    Commit(ValueNotation.DeviceParameter, ValueNotation.ParseString(_numeratorText + "/" + _denominatorText));
                    Update(false);
                }
                catch (System.Exception ex)
                {
                    ErrorAction?.Invoke(ex);
                }
            }
        }

        public FractionValueNotation ValueNotation { get; private set; }

        internal sealed override void Update(bool raisePropertyChangedEvent)
        {
            // The formatted value is split on the slash and each side is trimmed, so a value
            // formatted as 3/4 gives numerator 3 and denominator 4.
            var t = ValueNotation.ConvertToString(ValueNotation.DeviceParameter.ObjectValue, false, null, false);
            _numeratorText = t.Split('/')[0].Trim();
            if (raisePropertyChangedEvent)
            {
                OnPropertyChanged<FractionValueNotationViewModel>(x => x.NumeratorText);
            }
            _denominatorText = t.Split('/')[1].Trim();
            if (raisePropertyChangedEvent)
            {
                OnPropertyChanged<FractionValueNotationViewModel>(x => x.DenominatorText);
            }
        }

        internal override void Reload()
        {
            // Update(true) runs in the read's callback, so both fields and their change
            // notifications follow the value read from the device.
            ValueNotation.DeviceParameter.DeviceShell.Read(ValueNotation.DeviceParameter, true, true, true, x =>
            {
                Update(true);
            });
        }
    }
}
