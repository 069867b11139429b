using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Frames one controller block (header and content) in the controller and signal conditioning
    /// views.
    /// </summary>
    public class ControllerBlockControl : HeaderedContentControl
    {
    }
}
