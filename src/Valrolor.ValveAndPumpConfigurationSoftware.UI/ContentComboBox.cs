using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI
{
    /// <summary>
    /// A combo box whose drop-down shows its content (e.g. a TreeView) rather than items to pick.
    /// </summary>
    public class ContentComboBox : ComboBox
    {
        public void CloseDropDown()
        {
            IsDropDownOpen = false;
        }
    }
}
