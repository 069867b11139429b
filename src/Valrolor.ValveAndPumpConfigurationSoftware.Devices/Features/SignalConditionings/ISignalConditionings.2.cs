/*
 * Read-only view of a signal's conditioning blocks: whether they exist and are effective, the
 * names of the signal and of its input, effective input and effective output, and the
 * SignalConditioning items.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Services.Logging;
using Valrolor.ValveAndPumpConfigurationSoftware.Types;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    public interface ISignalConditionings
    {
        bool IsExisting { get; }
        bool IsEffective { get; }

        string InputSignalName { get; }
        string EffectiveInputSignalName { get; }
        string EffectiveOutputSignalName { get; }
        string SignalName { get; }
        IDataCollection<SignalConditioning> Items { get; }
    }
}
