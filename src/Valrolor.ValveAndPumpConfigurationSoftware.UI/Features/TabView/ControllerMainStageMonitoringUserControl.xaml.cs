using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView;

/// <summary>
///   Interaction logic for ControllerMainStageMonitoringUserControl.xaml
/// </summary>
public partial class ControllerMainStageMonitoringUserControl : UserControl
{
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the <see cref="ControllerMainStageMonitoringUserControl" />
    ///   class.
    /// </summary>
    public ControllerMainStageMonitoringUserControl()
    {
        // Loads the markup-defined content; fields for named elements are set only by this call.
        InitializeComponent();
    }

    #endregion
}
