using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.TabView;

public partial class TabViewWindow : ValrolorWindow
{
    /// <summary>
    /// Restores the remembered tab of each tab group once the window has loaded, then writes every
    /// later change back to the view model so it is remembered next time.
    /// </summary>
    public TabViewWindow(MainViewModel mainViewModel)
    {
        InitializeComponent();

        // Every handler below casts DataContext to TabViewViewModel, so DataContext must stay that
        // type. Any other value makes the cast yield null and the handler throw.
        DataContext = new TabViewViewModel(mainViewModel);

        // Loaded handlers run in the order they are added, so the outer Main_TabControl is
        // restored before the nested groups. Each group repeats the same three steps, and their
        // order matters.
        Loaded += (s, a) =>
        {
            // This is set before subscribing to SelectionChanged, so restoring the index does not
            // go through the write-back handler.
            Main_TabControl.SelectedIndex = (DataContext as TabViewViewModel).Main_TabControlSelectedIndex;
            // SelectionChanged is a routed event, so changes in nested tab controls bubble up to
            // this handler too. Reading SelectedIndex from the control rather than from the event
            // arguments means a bubbled event just stores the unchanged outer index again.
            Main_TabControl.SelectionChanged += (s1, a1) =>
            {
                (DataContext as TabViewViewModel).Main_TabControlSelectedIndex = Main_TabControl.SelectedIndex;
            };
            //
            // It is possible that the selected tab is hidden, in which case we need to make sure that a tab which is
            // visible is selected.
            //
            ensureSelectedTabItemIsVisible(Main_TabControl);
        };

        Loaded += (s, a) =>
        {
            Communication_TabControl.SelectedIndex = (DataContext as TabViewViewModel).Communication_TabControlSelectedIndex;
            Communication_TabControl.SelectionChanged += (s1, a1) =>
            {
                (DataContext as TabViewViewModel).Communication_TabControlSelectedIndex = Communication_TabControl.SelectedIndex;
            };
            //
            // It is possible that the selected tab is hidden, in which case we need to make sure that a tab which is
            // visible is selected.
            //
            ensureSelectedTabItemIsVisible(Communication_TabControl);
        };

        Loaded += (s, a) =>
        {
            CommunicationCanopen_TabControl.SelectedIndex = (DataContext as TabViewViewModel).CommunicationCanopen_TabControlSelectedIndex;
            CommunicationCanopen_TabControl.SelectionChanged += (s1, a1) =>
            {
                (DataContext as TabViewViewModel).CommunicationCanopen_TabControlSelectedIndex = CommunicationCanopen_TabControl.SelectedIndex;
            };
            //
            // It is possible that the selected tab is hidden, in which case we need to make sure that a tab which is
            // visible is selected.
            //
            ensureSelectedTabItemIsVisible(CommunicationCanopen_TabControl);
        };

        Loaded += (s, a) =>
        {
            Controller_TabControl.SelectedIndex = (DataContext as TabViewViewModel).Controller_TabControlSelectedIndex;
            Controller_TabControl.SelectionChanged += (s1, a1) =>
            {
                (DataContext as TabViewViewModel).Controller_TabControlSelectedIndex = Controller_TabControl.SelectedIndex;
            };
            //
            // It is possible that the selected tab is hidden, in which case we need to make sure that a tab which is
            // visible is selected.
            //
            ensureSelectedTabItemIsVisible(Controller_TabControl);
        };

        Loaded += (s, a) =>
        {
            ControllerPilot_TabControl.SelectedIndex = (DataContext as TabViewViewModel).ControllerPilot_TabControlSelectedIndex;
            ControllerPilot_TabControl.SelectionChanged += (s1, a1) =>
            {
                (DataContext as TabViewViewModel).ControllerPilot_TabControlSelectedIndex = ControllerPilot_TabControl.SelectedIndex;
            };
            //
            // It is possible that the selected tab is hidden, in which case we need to make sure that a tab which is
            // visible is selected.
            //
            ensureSelectedTabItemIsVisible(ControllerPilot_TabControl);
        };

        Loaded += (s, a) =>
        {
            ControllerMainStage_TabControl.SelectedIndex = (DataContext as TabViewViewModel).ControllerMainStage_TabControlSelectedIndex;
            ControllerMainStage_TabControl.SelectionChanged += (s1, a1) =>
            {
                (DataContext as TabViewViewModel).ControllerMainStage_TabControlSelectedIndex = ControllerMainStage_TabControl.SelectedIndex;
            };
            //
            // It is possible that the selected tab is hidden, in which case we need to make sure that a tab which is
            // visible is selected.
            //
            ensureSelectedTabItemIsVisible(ControllerMainStage_TabControl);
        };

        Loaded += (s, a) =>
        {
            ControllerPressure_TabControl.SelectedIndex = (DataContext as TabViewViewModel).ControllerPressure_TabControlSelectedIndex;
            ControllerPressure_TabControl.SelectionChanged += (s1, a1) =>
            {
                (DataContext as TabViewViewModel).ControllerPressure_TabControlSelectedIndex = ControllerPressure_TabControl.SelectedIndex;
            };
            //
            // It is possible that the selected tab is hidden, in which case we need to make sure that a tab which is
            // visible is selected.
            //
            ensureSelectedTabItemIsVisible(ControllerPressure_TabControl);
        };

        Loaded += (s, a) =>
        {
            ControllerPflow_TabControl.SelectedIndex = (DataContext as TabViewViewModel).ControllerPflow_TabControlSelectedIndex;
            ControllerPflow_TabControl.SelectionChanged += (s1, a1) =>
            {
                (DataContext as TabViewViewModel).ControllerPflow_TabControlSelectedIndex = ControllerPflow_TabControl.SelectedIndex;
            };
            //
            // It is possible that the selected tab is hidden, in which case we need to make sure that a tab which is
            // visible is selected.
            //
            ensureSelectedTabItemIsVisible(ControllerPflow_TabControl);
        };

        Loaded += (s, a) =>
        {
            ControllerPosition_TabControl.SelectedIndex = (DataContext as TabViewViewModel).ControllerPosition_TabControlSelectedIndex;
            ControllerPosition_TabControl.SelectionChanged += (s1, a1) =>
            {
                (DataContext as TabViewViewModel).ControllerPosition_TabControlSelectedIndex = ControllerPosition_TabControl.SelectedIndex;
            };
            //
            // It is possible that the selected tab is hidden, in which case we need to make sure that a tab which is
            // visible is selected.
            //
            ensureSelectedTabItemIsVisible(ControllerPosition_TabControl);
        };

        Loaded += (s, a) =>
        {
            ControllerVelocity_TabControl.SelectedIndex = (DataContext as TabViewViewModel).ControllerVelocity_TabControlSelectedIndex;
            ControllerVelocity_TabControl.SelectionChanged += (s1, a1) =>
            {
                (DataContext as TabViewViewModel).ControllerVelocity_TabControlSelectedIndex = ControllerVelocity_TabControl.SelectedIndex;
            };
            //
            // It is possible that the selected tab is hidden, in which case we need to make sure that a tab which is
            // visible is selected.
            //
            ensureSelectedTabItemIsVisible(ControllerVelocity_TabControl);
        };

        Loaded += (s, a) =>
        {
            Interface_TabControl.SelectedIndex = (DataContext as TabViewViewModel).Interface_TabControlSelectedIndex;
            Interface_TabControl.SelectionChanged += (s1, a1) =>
            {
                (DataContext as TabViewViewModel).Interface_TabControlSelectedIndex = Interface_TabControl.SelectedIndex;
            };
            //
            // It is possible that the selected tab is hidden, in which case we need to make sure that a tab which is
            // visible is selected.
            //
            ensureSelectedTabItemIsVisible(Interface_TabControl);
        };

        Loaded += (s, a) =>
        {
            InterfaceDaughterBoard_TabControl.SelectedIndex = (DataContext as TabViewViewModel).InterfaceDaughterBoard_TabControlSelectedIndex;
            InterfaceDaughterBoard_TabControl.SelectionChanged += (s1, a1) =>
            {
                (DataContext as TabViewViewModel).InterfaceDaughterBoard_TabControlSelectedIndex = InterfaceDaughterBoard_TabControl.SelectedIndex;
            };
            //
            // It is possible that the selected tab is hidden, in which case we need to make sure that a tab which is
            // visible is selected.
            //
            ensureSelectedTabItemIsVisible(InterfaceDaughterBoard_TabControl);
        };

        Loaded += (s, a) =>
        {
            Diagnosis_TabControl.SelectedIndex = (DataContext as TabViewViewModel).Diagnosis_TabControlSelectedIndex;
            Diagnosis_TabControl.SelectionChanged += (s1, a1) =>
            {
                (DataContext as TabViewViewModel).Diagnosis_TabControlSelectedIndex = Diagnosis_TabControl.SelectedIndex;
            };
            //
            // It is possible that the selected tab is hidden, in which case we need to make sure that a tab which is
            // visible is selected.
            //
            ensureSelectedTabItemIsVisible(Diagnosis_TabControl);
        };

        Loaded += (s, a) =>
        {
            Store_TabControl.SelectedIndex = (DataContext as TabViewViewModel).Store_TabControlSelectedIndex;
            Store_TabControl.SelectionChanged += (s1, a1) =>
            {
                (DataContext as TabViewViewModel).Store_TabControlSelectedIndex = Store_TabControl.SelectedIndex;
            };
            //
            // It is possible that the selected tab is hidden, in which case we need to make sure that a tab which is
            // visible is selected.
            //
            ensureSelectedTabItemIsVisible(Store_TabControl);
        };

        Loaded += (s, a) =>
        {
            Information_TabControl.SelectedIndex = (DataContext as TabViewViewModel).Information_TabControlSelectedIndex;
            Information_TabControl.SelectionChanged += (s1, a1) =>
            {
                (DataContext as TabViewViewModel).Information_TabControlSelectedIndex = Information_TabControl.SelectedIndex;
            };
            //
            // It is possible that the selected tab is hidden, in which case we need to make sure that a tab which is
            // visible is selected.
            //
            ensureSelectedTabItemIsVisible(Information_TabControl);
        };
    }

    /// <summary>
    /// Callers subscribe to SelectionChanged before calling this. When a hidden tab is replaced,
    /// the new selection goes through the write-back handler, so the replacement, or -1, is what
    /// gets remembered.
    /// </summary>
    private void ensureSelectedTabItemIsVisible(TabControl tabControl)
    {
        // Only TabItem entries are considered and other items are ignored. An empty TabControl
        // gets no handler at all.
        foreach (var tabItem in tabControl.Items.OfType<TabItem>())
        {
            // The check waits for each TabItem's Loaded event because IsVisible only reflects the
            // real state once the item is part of the displayed tree. It can run again whenever an
            // item is loaded again.
            tabItem.Loaded += (s1, a1) =>
            {
                // Only the selected item acts, so a load changes the selection at most once.
                if ( !tabItem.IsVisible &&
                      tabItem.IsSelected )
                {
                    // This picks the first visible item in item order, not the one nearest the
                    // hidden tab. For example, if the remembered index 2 is hidden and items 0 and
                    // 1 are visible, item 0 is selected and 0 is stored.
                    TabItem visibleTabItem = tabControl.Items.OfType<TabItem>().FirstOrDefault(x => x.IsVisible);

                    // With no visible item, the selection is cleared rather than left on a hidden
                    // tab.
                    if ( visibleTabItem != null )
                        visibleTabItem.IsSelected = true;
                    else
                        tabControl.SelectedIndex = -1;
                }
            };
        }
    }
}
