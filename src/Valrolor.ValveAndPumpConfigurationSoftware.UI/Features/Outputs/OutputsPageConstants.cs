/*
 * Supplies values shared by the outputs views: the system control brush for expander backgrounds
 * and the localized outputs headline.
 */
using System.Windows;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Outputs
{
    /// <summary>
    /// Values the outputs views share.
    /// </summary>
    public static class OutputsPageConstants
    {
        public static Brush ControlGroupExpanderBackgroundColor => SystemColors.ControlBrush;

        public static string OutputsHeadline => Features.Properties.Resources.OutputsAreaHeadline;
    }
}
