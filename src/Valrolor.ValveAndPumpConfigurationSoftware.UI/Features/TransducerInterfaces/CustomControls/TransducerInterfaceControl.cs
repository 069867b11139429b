/*
 * Lookless control whose look comes from a default style keyed by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TransducerInterfaces.CustomControls;

public class TransducerInterfaceControl : Control
{
    #region Constructor

    static TransducerInterfaceControl()
    {
        // Subclasses without their own override reuse this style.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TransducerInterfaceControl),
                                                 new FrameworkPropertyMetadata(typeof(TransducerInterfaceControl)));
    }

    #endregion
}
