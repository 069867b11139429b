using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView;

/// <summary>
///   Interaction logic for CommunicationEtherCatNetworkManagementUserControl.xaml
/// </summary>
public partial class CommunicationEtherCatNetworkManagementUserControl : UserControl
{
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the <see cref="CommunicationEtherCatNetworkManagementUserControl" />
    ///   class.
    /// </summary>
    public CommunicationEtherCatNetworkManagementUserControl()
    {
        // Creates the visual tree from the XAML; named elements are not set before this call.
        InitializeComponent();
    }

    #endregion
}
