/*
 * Code-behind for a window derived from ValrolorWindow; its only logic is loading the layout
 * declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI
{
    /// <summary>
    /// Interaction logic for ContentWindow.xaml
    /// </summary>
    public partial class ContentWindow : ValrolorWindow
    {
        #region Construction
        
        public ContentWindow()
        {
            // Without this call the XAML-defined content is never built and named elements stay
            // null.
            InitializeComponent();
        }

        #endregion
    }
}
