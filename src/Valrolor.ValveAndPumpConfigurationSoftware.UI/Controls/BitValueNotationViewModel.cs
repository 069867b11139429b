using Valrolor.ValveAndPumpConfigurationSoftware.Devices;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Edits a bit-notation device parameter as its bit string (first character is bit 0), which
    /// BitValueNotation parses and formats.
    /// </summary>
    public class BitValueNotationViewModel : TextValueNotationViewModel
    {
        public BitValueNotationViewModel(BitValueNotation valueNotation) : base(valueNotation)
        {
        }
    }
}
