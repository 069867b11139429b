/*
 * Pairs a decimal value with its localized description; both are set once in the constructor and
 * are read-only from outside.
 */
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public class EnumerationValue
    {
        public EnumerationValue(decimal value, LocalizedString localizedDescription)
        {
            Value = value;
            LocalizedDescription = localizedDescription;
        }

        public decimal Value { get; private set; }

        public LocalizedString LocalizedDescription { get; private set; }
    }
}
