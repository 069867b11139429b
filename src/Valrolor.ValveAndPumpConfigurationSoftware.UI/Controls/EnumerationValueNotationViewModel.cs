/*
 * Exposes an enumeration-valued device parameter as a selectable EnumerationValue. Choosing a
 * value commits it to the device and then re-reads the selection from the parameter. Reload reads
 * the parameter from the device and then refreshes the selection.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using System;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class EnumerationValueNotationViewModel : ValueNotationViewModel
    {
        private EnumerationValue _selectedValue;

        public EnumerationValueNotationViewModel(EnumerationValueNotation valueNotation)
        {
            ValueNotation = valueNotation;
        }

        public EnumerationValue SelectedValue
        {
            get => _selectedValue;

            set
            {
                // The field is set before the commit, so if parsing or Commit throws, the
                // selection keeps the attempted value. The error goes to ErrorAction, or is
                // dropped when none is set.
                _selectedValue = value;
                try
                {
                    Commit(
                        deviceParameter: ValueNotation.DeviceParameter,
                        objectValue: ValueNotation.ParseString(
                            stringValue: _selectedValue.LocalizedDescription.ToString()));

                    Update(true);
                }
                catch (Exception error)
                {
                    ErrorAction?.Invoke(error);
                }
            }
        }

        internal sealed override void Update(bool raisePropertyChangedEvent)
        {
            // Picks the first listed value equal to the parameter's integer value, or null when
            // none matches. The cast requires the parameter to be an IntegerDeviceParameter.
            _selectedValue = ValueNotation.Values.FirstOrDefault(x => x.Value == ((IntegerDeviceParameter)ValueNotation.DeviceParameter).Value);

            if (raisePropertyChangedEvent)
            {
                OnPropertyChanged<EnumerationValueNotationViewModel>(x => x.SelectedValue);
            }
        }

        internal override void Reload()
        {
            ValueNotation
                .DeviceParameter
                .DeviceShell
                .Read(
                    deviceParameter: ValueNotation.DeviceParameter,
                    readShadowParameter: true,
                    handlePreConditions: true,
                    addCommunicationLogEntry: false,
                    successCompleteAction: (x, y) => Update(true));
        }

        public EnumerationValueNotation ValueNotation { get; private set; }
    }
}
