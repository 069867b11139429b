/*
 * Device model lifecycle: uninitialized, initializing or reinitializing, initialized,
 * reinitialization required, or failed.
 */
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public enum DeviceModelState
    {
        Uninitialized,
        Initializing,
        ReInitializing,
        Initialized,
        ReInitializeRequired,
        FailedInitialize
    }
}
