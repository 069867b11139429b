using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView;

/// <summary>
/// Interaction logic for CommunicationCanopenNetworkManagementUserControl.xaml
/// </summary>
public partial class CommunicationCanopenNetworkManagementUserControl : UserControl
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CommunicationCanopenNetworkManagementUserControl"/> class.
    /// </summary>
    public CommunicationCanopenNetworkManagementUserControl()
    {
        // Loads the markup-defined content; named elements can only be used after this call.
        InitializeComponent();
    }

    #endregion
}
