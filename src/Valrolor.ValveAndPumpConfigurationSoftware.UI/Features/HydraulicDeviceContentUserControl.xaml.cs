/*
 * Keeps the bound view model's ToolsPanelHeight equal to ToolsPanel's rendered height, rounded to
 * a whole number (47.6 becomes 48). It updates that value when the data context changes, when the
 * panel's height changes, and when the panel's visibility changes while this control is visible.
 * It forwards the two shadow button clicks to InputsScrollViewer, and it asks WPF to re-check
 * command availability each time the control becomes visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;



namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features
{
    /// <summary>
    /// Interaction logic for HydraulicDeviceContentUserControl.xaml
    /// </summary>
    public partial class HydraulicDeviceContentUserControl : UserControl
    {
        public HydraulicDeviceContentUserControl()
        {
            InitializeComponent();
            // If the panel has not been laid out yet, its ActualHeight is still 0 here, so the
            // SizeChanged handler below supplies the real value after layout.
            this.DataContextChanged += (s, a) =>
                {
                    if (this.DataContext is HydraulicDeviceContentViewModel vm)
                    {
                        vm.ToolsPanelHeight = Math.Round(ToolsPanel.ActualHeight, 0);
                    }
                };

            this.IsVisibleChanged += (s, a) =>
                {
                    if (this.IsVisible)
                    {
                        // Makes WPF raise RequerySuggested, so bound commands re-run CanExecute
                        // and buttons refresh their enabled state when the control is shown.
                        CommandManager.InvalidateRequerySuggested();
                    }
                };
        }

        private void ShadowTopButton_Click(object sender, RoutedEventArgs args)
        {
            this.InputsScrollViewer.TopButton_Click(sender, args);
        }

        private void ShadowBottomButton_Click(object sender, RoutedEventArgs args)
        {
            this.InputsScrollViewer.BottomButton_Click(sender, args);
        }

        private void ToolsPanel_SizeChanged(object sender, SizeChangedEventArgs args)
        {
            // Width-only resizes are ignored because only the height is passed to the view model.
            if (args.HeightChanged)
            {
                if (this.DataContext is HydraulicDeviceContentViewModel viewModel)
                {
                    viewModel.ToolsPanelHeight = Math.Round(ToolsPanel.ActualHeight, 0);
                }
            }
        }

        private void ToolsPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // This uses the same rounding as the resize path, but it checks this control's own
            // IsVisible, not the panel's.
            if (this.IsVisible)
            {
                if (this.DataContext is HydraulicDeviceContentViewModel viewModel)
                {
                    viewModel.ToolsPanelHeight = Math.Round(ToolsPanel.ActualHeight, 0);
                }
            }
        }
    }
}
