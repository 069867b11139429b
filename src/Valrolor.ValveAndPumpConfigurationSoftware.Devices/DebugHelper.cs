using System.Diagnostics;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Marks code paths that should never be reached; checked in debug builds only.
    /// </summary>
    public static class DebugHelper
    {
        [Conditional("DEBUG")]
        public static void Assert(bool condition)
        {
            Debug.Assert(condition);
        }
    }
}
