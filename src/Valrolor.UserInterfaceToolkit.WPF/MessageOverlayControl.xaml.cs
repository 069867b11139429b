using System.Windows;
using System.Windows.Controls;

namespace Valrolor.UserInterfaceToolkit.WPF
{
    /// <summary>
    /// Templated control with no logic of its own; its whole appearance comes from the default
    /// style keyed to this type.
    /// </summary>
    public class MessageOverlayControl : Control
    {
        static MessageOverlayControl()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            //This style is defined in themes\generic.xaml
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageOverlayControl), new FrameworkPropertyMetadata(typeof(MessageOverlayControl)));
        }        
    }
}
