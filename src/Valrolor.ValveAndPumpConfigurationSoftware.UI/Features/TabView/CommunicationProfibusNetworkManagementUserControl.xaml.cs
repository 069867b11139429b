using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView;

/// <summary>
/// Interaction logic for CommunicationProfibusNetworkManagementUserControl.xaml
/// </summary>
public partial class CommunicationProfibusNetworkManagementUserControl : UserControl
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CommunicationProfibusNetworkManagementUserControl"/> class.
    /// </summary>
    public CommunicationProfibusNetworkManagementUserControl()
    {
        // Creates the content from the XAML; named elements are null until this has run.
        InitializeComponent();
    }

    #endregion
}
