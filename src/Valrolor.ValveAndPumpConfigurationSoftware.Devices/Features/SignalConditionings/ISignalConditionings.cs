/*
 * Exposes a signal's chain of conditioning steps: whether it exists and is effective, its input,
 * effective input, effective output and signal names, and its items as a SignalConditioning
 * collection. SignalConditioningType names each kind of step, where None is the uninitialized
 * selection value, distinct from Empty.
 */
using Valrolor.Common;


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

    public enum SignalConditioningType
    {
        /// <summary>Missing initalization value for selectable objects</summary>
        None,
        Empty,
        Generic,
        Limit,
        OffsetAndScale,
        Ramp,
        Gain,
        GainCurve,
        Characteristic,
        DeadBand,
        ZeroCorrection,
        HybridCorrection,
        LeakageCompensation,
        SignDependency,
        DifferencePressure,
        PressureFilter
    }
}
