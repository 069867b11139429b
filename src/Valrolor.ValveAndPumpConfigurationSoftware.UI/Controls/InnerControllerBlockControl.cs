using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Extended control with a border to indicate the current state of an element.
    /// </summary>
    public class InnerControllerBlockControl : HeaderedContentControl
    {
        static InnerControllerBlockControl()
        {
            // Makes the theme style keyed to this type apply instead of the HeaderedContentControl
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InnerControllerBlockControl), new FrameworkPropertyMetadata(typeof(InnerControllerBlockControl)));
        }
    }
}
