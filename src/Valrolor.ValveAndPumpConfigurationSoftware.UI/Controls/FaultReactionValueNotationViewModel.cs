/*
 * Exposes one integer fault-reaction device parameter to the view in two forms: bit 0 drives
 * IsActive, and the whole value is mapped to an EnumerationValue for SelectedValue. Both setters
 * write through Commit and then call Update(true). Any exception goes to ErrorAction when it is
 * set. Update re-reads the selection from the parameter; Reload reads the parameter from the
 * device and calls Update in the completion callback.
 */
using System;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// ViewModel handling a fault reaction related value notation.
    /// </summary>
    public class FaultReactionValueNotationViewModel : ValueNotationViewModel
    {
        #region Fields

        private EnumerationValue _selectedValue;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FaultReactionValueNotationViewModel" /> class.
        /// </summary>
        /// <param name="valueNotation">The value notation.</param>
        public FaultReactionValueNotationViewModel(FaultReactionValueNotation valueNotation)
        {
            ValueNotation = valueNotation;

            // Re-raises IsActive whenever the parameter's Value changes, so the flag follows
            // values written by Commit or read from the device.
            ValueNotation.DeviceParameter.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == "Value")
                {
                    OnPropertyChanged<FaultReactionValueNotationViewModel>(x => x.IsActive);
                }
            };
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether this FaultReactionValueNotation is active.
        /// </summary>
        public bool IsActive
        {
            // Both getter and setter cast DeviceParameter to IntegerDeviceParameter with as; any
            // other parameter type yields null and a NullReferenceException.
            get { return BitOperations.IsBitSet((ValueNotation.DeviceParameter as IntegerDeviceParameter).Value, 0); }
            set
            {
                if (value != IsActive)
                {
                    try
                    {
                        long newValue = (ValueNotation.DeviceParameter as IntegerDeviceParameter).Value;
                        // Only bit 0 is changed; the other bits of the value, which carry the
                        // enumeration selection, are kept before committing.
                        BitOperations.SetBit(ref newValue, 0, value);

                        Commit(ValueNotation.DeviceParameter, newValue);
                        Update(true);
                    }
                    catch (Exception ex)
                    {
                        ErrorAction?.Invoke(ex);
                    }

                    // Raised even when the commit failed, so the view reads IsActive again and
                    // shows the parameter's actual bit rather than the rejected choice.
                    OnPropertyChanged<FaultReactionValueNotationViewModel>(x => x.IsActive);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected value.
        /// </summary>
        public EnumerationValue SelectedValue
        {
            get { return _selectedValue; }
            set
            {
                // The field is assigned before the commit. If Commit throws, the field keeps the
                // new choice, and Update, which would re-read it from the parameter, is not
                // reached.
                _selectedValue = value;

                try
                {
                    Commit(ValueNotation.DeviceParameter, ValueNotation.GetDeviceParameterValue(_selectedValue));
                    Update(true);
                }
                catch (Exception ex)
                {
                    ErrorAction?.Invoke(ex);
                }
            }
        }

        /// <summary>
        /// Gets a value notation.
        /// </summary>
        public FaultReactionValueNotation ValueNotation { get; private set; }

        #endregion Properties

        #region Methods

        internal sealed override void Update(bool raisePropertyChangedEvent)
        {
            // Overwrites the field from the parameter's current value, so after a commit
            // SelectedValue shows what the parameter holds, not simply what was assigned.
            _selectedValue = ValueNotation.GetEnumerationValue(((IntegerDeviceParameter)ValueNotation.DeviceParameter).Value);

            if (raisePropertyChangedEvent)
            {
                OnPropertyChanged<EnumerationValueNotationViewModel>(x => x.SelectedValue);
            }
        }

        internal override void Reload()
        {
            // The parameter is read from the device, and Update(true) runs in the callback, so the
            // selection refreshes only after the read completes.
            ValueNotation.DeviceParameter.DeviceShell.Read(ValueNotation.DeviceParameter, true, true, true, x => { Update(true); });
        }

        #endregion Methods
    }
}
