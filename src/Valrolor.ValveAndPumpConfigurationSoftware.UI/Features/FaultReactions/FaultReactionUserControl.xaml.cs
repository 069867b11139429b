/*
 * Code-behind for the fault reaction user control; its constructor only loads the XAML-defined
 * content.
 */
using System.Windows.Controls;


namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.FaultReactions
{
    /// <summary>
    /// Interaction logic for FaultReactionUserControl.xaml
    /// </summary>
    public partial class FaultReactionUserControl : UserControl
    {
        public FaultReactionUserControl()
        {
            // Named XAML elements stay unset until this call has run.
            InitializeComponent();
        }
    }
}
