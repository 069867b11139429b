using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView;

/// <summary>
/// Interaction logic for CommunicationCanopenNetworkManagementLocalUserControl.xaml
/// </summary>
public partial class CommunicationCanopenNetworkManagementLocalUserControl : UserControl
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CommunicationCanopenNetworkManagementLocalUserControl"/> class.
    /// </summary>
    public CommunicationCanopenNetworkManagementLocalUserControl()
    {
        // Builds the content from the XAML; fields for named elements stay null until this has
        // run.
        InitializeComponent();
    }

    #endregion
}
