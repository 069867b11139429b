using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView;

/// <summary>
///   Interaction logic for ControllerPflowParameterUserControl.xaml
/// </summary>
public partial class ControllerPflowParameterUserControl : UserControl
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ControllerPflowParameterUserControl"/> class.
    /// </summary>
    public ControllerPflowParameterUserControl()
    {
        // Creates the XAML content; named elements are usable only after this call.
        InitializeComponent();
    }

    #endregion
}
