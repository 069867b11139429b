using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView;

/// <summary>
///   Interaction logic for CommunicationPowerlinkNetworkManagementUserControl.xaml
/// </summary>
public partial class CommunicationPowerlinkNetworkManagementUserControl : UserControl
{
    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the <see cref="CommunicationPowerlinkNetworkManagementUserControl" />
    ///   class.
    /// </summary>
    public CommunicationPowerlinkNetworkManagementUserControl()
    {
        // Loads the XAML content; fields for named elements are assigned only by this call.
        InitializeComponent();
    }

    #endregion
}
