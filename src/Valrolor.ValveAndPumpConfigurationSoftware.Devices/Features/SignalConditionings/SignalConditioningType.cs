/*
 * Names the kinds of signal conditioning block, from limits, offsets, ramps and gains to curves,
 * dead band, several corrections and pressure-specific ones. None and Empty are separate members,
 * with None as the zero default.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using Valrolor.ValveAndPumpConfigurationSoftware.Services.Logging;
using Valrolor.ValveAndPumpConfigurationSoftware.Tooltips.Text;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings
{
    public enum SignalConditioningType
    {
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
