using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView;

/// <summary>
///   Interaction logic for ControllerMainStageParameterUserControl.xaml
/// </summary>
public partial class ControllerMainStageParameterUserControl : UserControl
{
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the <see cref="ControllerMainStageParameterUserControl" />
    ///   class.
    /// </summary>
    public ControllerMainStageParameterUserControl()
    {
        // Builds the visual tree from the XAML; named elements stay null until this call.
        InitializeComponent();
    }

    #endregion
}
