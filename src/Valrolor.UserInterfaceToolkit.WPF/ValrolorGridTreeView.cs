/*
 * Hosts a tree whose rows line up with a shared column collection, and runs the display-order
 * walks those rows depend on. Generated top-level containers are recorded in a list that is
 * rebuilt from the items panel on demand. Each walk (alternation numbering, show-content
 * propagation and finding the next row) rebuilds that list first, then descends only into expanded
 * rows, re-sorting each row's own child list on the way. Rows call back into the tree when they
 * load, expand or collapse, and when one asks for the next row to be shown; the tree also keeps
 * the header row scrolled in step with the body.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Valrolor.UserInterfaceToolkit.WPF
{
    /// <summary>
    /// Tree control whose rows are ValrolorGridTreeViewItem containers laid out against a shared
    /// GridViewColumnCollection; it tracks its top-level containers in display order and keeps an
    /// expanded-state map keyed by data item.
    /// </summary>
    public class ValrolorGridTreeView: TreeView
    {
        #region Variables

        /// <summary>
        /// False whenever a new top-level container is generated;
        /// EnsureChildValrolorGridTreeViewItemsListSorting rebuilds the list from the panel before
        /// any walk that depends on display order.
        /// </summary>
        bool _isChildValrolorGridTreeViewListSorted;

        /// <summary>
        /// Each newly assigned collection is watched by onColumnsChanged so that column changes
        /// re-measure the rows; the constructor assigns an empty collection, so this is non-null
        /// unless later set to null.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns", typeof(GridViewColumnCollection), typeof(ValrolorGridTreeView), new UIPropertyMetadata(null, onColumnsChanged));

        /// <summary>
        /// Defaults to false, so the header columns can't be reordered unless this is set.
        /// </summary>
        public static readonly DependencyProperty AllowsColumnReorderProperty = DependencyProperty.Register("AllowsColumnReorder", typeof(bool), typeof(ValrolorGridTreeView), new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowColumnHeaderProperty = DependencyProperty.Register("ShowColumnHeader", typeof(bool), typeof(ValrolorGridTreeView), new UIPropertyMetadata(true));

        #endregion

        #region Constructors

        static ValrolorGridTreeView()
        {
            // Points the default style lookup at this type, so the control takes its own theme
            // style, which is where the PART_ elements read in OnApplyTemplate come from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ValrolorGridTreeView), new FrameworkPropertyMetadata(typeof(ValrolorGridTreeView)));
        }

        /// <summary>
        /// Assigning Columns here raises onColumnsChanged, so the initial collection is watched
        /// from the start.
        /// </summary>
        public ValrolorGridTreeView()
        {
            Columns = new GridViewColumnCollection();
            ChildValrolorGridTreeViewItems = new List<ValrolorGridTreeViewItem>();
            ExpandedDataContextList = new Dictionary<object, bool>();
        }

        #endregion

        #region Properties

        public GridViewColumnCollection Columns
        {
            get { return (GridViewColumnCollection)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public bool AllowsColumnReorder
        {
            get { return (bool)GetValue(AllowsColumnReorderProperty); }
            set { SetValue(AllowsColumnReorderProperty, value); }
        }

        public bool ShowColumnHeader
        {
            get { return (bool)GetValue(ShowColumnHeaderProperty); }
            set { SetValue(ShowColumnHeaderProperty, value); }
        }

        /// <summary>
        /// Top-level containers in creation order until
        /// EnsureChildValrolorGridTreeViewItemsListSorting reorders them by their position in the
        /// items panel.
        /// </summary>
        internal List<ValrolorGridTreeViewItem> ChildValrolorGridTreeViewItems
        {
            get; private set;
        }

        /// <summary>
        /// Maps each row's DataContext to its last expanded state, so a row created again for the
        /// same data item restores that state when it loads; keys compare with the data item's own
        /// equality.
        /// </summary>
        internal Dictionary<object, bool> ExpandedDataContextList
        {
            get; private set;
        }

        #endregion        

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // All three parts must be found; if any is missing, no scroll syncing is wired up.
            ScrollViewer headerRowScrollViewer = Template.FindName("PART_HeaderRowScrollViewer", this) as ScrollViewer;
            ScrollViewer mainScrollViewer = Template.FindName("PART_MainScrollViewer", this) as ScrollViewer;
            Grid mainGrid = Template.FindName("PART_MainGrid", this) as Grid;

            if (headerRowScrollViewer != null && mainScrollViewer != null && mainGrid != null)
            {
                mainScrollViewer.ScrollChanged += new ScrollChangedEventHandler((sender, args) => {
                    // Keeps the header row at the same horizontal offset as the body, so column
                    // headers stay over their cells.
                    headerRowScrollViewer.ScrollToHorizontalOffset(mainScrollViewer.HorizontalOffset);

                    // While the vertical scroll bar shows, the grid gets a right margin of 17 and
                    // the scroll viewer a matching negative one; both return to zero when it is
                    // hidden. This only runs when a scroll change is raised.
                    if (mainScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                    {
                        mainGrid.Margin = new Thickness(0, 0, 17, 0);
                        mainScrollViewer.Margin = new Thickness(0, 0, -17, 0);
                    }
                    else
                    {
                        mainGrid.Margin = new Thickness(0, 0, 0, 0);
                        mainScrollViewer.Margin = new Thickness(0, 0, 0, 0);
                    }
                });
            }
        }

        /// <summary>
        /// Each generated top-level container is linked to this tree, has no parent row and sits at
        /// Layer 1. It is appended and the list marked unsorted, because creation order need not
        /// match display order.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            ValrolorGridTreeViewItem valrolorGridTreeViewItem = new ValrolorGridTreeViewItem();

            valrolorGridTreeViewItem.ParentValrolorGridTreeView = this;
            valrolorGridTreeViewItem.ParentValrolorGridTreeViewItem = null;
            valrolorGridTreeViewItem.Layer = 1;
            ChildValrolorGridTreeViewItems.Add(valrolorGridTreeViewItem);
            _isChildValrolorGridTreeViewListSorted = false;

            return valrolorGridTreeViewItem;
        }

        /// <summary>
        /// Items that are already ValrolorGridTreeViewItem are used directly, which means they skip
        /// the parent wiring in GetContainerForItemOverride.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is ValrolorGridTreeViewItem);
        }

        /// <summary>
        /// Adding, removing or moving columns re-measures the row presenters; only top-level rows
        /// are visited here, and each one forwards the call to its own children.
        /// </summary>
        static void onColumnsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ValrolorGridTreeView valrolorGridTreeView = sender as ValrolorGridTreeView;

            if (valrolorGridTreeView != null && valrolorGridTreeView.Columns != null)
            {
                valrolorGridTreeView.Columns.CollectionChanged += new NotifyCollectionChangedEventHandler((s, a) => {
                    foreach (ValrolorGridTreeViewItem valrolorGridTreeViewItem in valrolorGridTreeView.ChildValrolorGridTreeViewItems)
                    {
                        valrolorGridTreeViewItem.InvalidateRowPresenterMeasure();
                    }
                });
            }
        }

        /// <summary>
        /// Numbers every row reachable through expanded rows in display order, so alternating
        /// styles follow the visible rows rather than each level's item positions. With
        /// AlternationCount 0 nothing is numbered, although the list is still sorted.
        /// </summary>
        internal void UpdateValrolorGridTreeViewItems()
        {
            int counter = 0;

            EnsureChildValrolorGridTreeViewItemsListSorting();

            if (AlternationCount > 0)
            {
                foreach (ValrolorGridTreeViewItem valrolorGridTreeViewItem in ChildValrolorGridTreeViewItems)
                {
                    setTreeAlternationIndex(valrolorGridTreeViewItem, ref counter);
                }
            }
        }

        /// <summary>
        /// Walks rows in display order until updateShowContentFlags stops at a row, so at most one
        /// row gets ShowContent set per call.
        /// </summary>
        internal void UpdateShowContentFlags()
        {
            bool showContentFlagSet = false;

            EnsureChildValrolorGridTreeViewItemsListSorting();

            foreach (ValrolorGridTreeViewItem valrolorGridTreeViewItem in ChildValrolorGridTreeViewItems)
            {
                updateShowContentFlags(valrolorGridTreeViewItem, ref showContentFlagSet);

                if (showContentFlagSet)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from the live visual children of the items host panel so that it ends
        /// up in on-screen order. Containers that are no longer descendants of this tree are
        /// dropped first, and the first one left is used to find the panel. If none is left, or its
        /// parent isn't a Panel, the list ends up empty. Panel children that aren't
        /// ValrolorGridTreeViewItem are skipped.
        /// </summary>
        internal void EnsureChildValrolorGridTreeViewItemsListSorting()
        {
            if (!_isChildValrolorGridTreeViewListSorted)
            {
                if (ChildValrolorGridTreeViewItems.Count > 0)
                {
                    List<ValrolorGridTreeViewItem> sortedChildItems = new List<ValrolorGridTreeViewItem>();

                    Panel itemsHostPanel = null;

                    //
                    // Remove any ValrolorGridTreeViewItems that are no longer rooted in ValrolorGridTreeView
                    //
                    foreach (ValrolorGridTreeViewItem childItem in new List<ValrolorGridTreeViewItem>(ChildValrolorGridTreeViewItems))
                    {
                        if (!IsAncestorOf(childItem))
                        {
                            ChildValrolorGridTreeViewItems.Remove(childItem);
                        }
                    }

                    foreach (ValrolorGridTreeViewItem valrolorGridTreeViewItem in ChildValrolorGridTreeViewItems)
                    {
                        if (IsAncestorOf(valrolorGridTreeViewItem))
                        {
                            itemsHostPanel = VisualTreeHelper.GetParent(valrolorGridTreeViewItem) as Panel;
                            break;
                        }
                    }

                    if (itemsHostPanel != null)
                    {

                        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(itemsHostPanel); i++)
                        {
                            ValrolorGridTreeViewItem childItem = VisualTreeHelper.GetChild(itemsHostPanel, i) as ValrolorGridTreeViewItem;

                            if (childItem != null)
                            {
                                sortedChildItems.Add(childItem);
                            }
                        }
                    }

                    ChildValrolorGridTreeViewItems.Clear();
                    ChildValrolorGridTreeViewItems.AddRange(sortedChildItems);
                }

                // Marked sorted even when the list was empty, so the rebuild is not repeated until
                // a new container is generated.
                _isChildValrolorGridTreeViewListSorted = true;
            }
        }

        /// <summary>
        /// Sets ShowContent on the row that follows the given one in display order, counting only
        /// rows reachable through expanded rows; when the given row is last or isn't found, nothing
        /// changes.
        /// </summary>
        internal void ShowNextValrolorGridTreeViewItem(ValrolorGridTreeViewItem currentValrolorGridTreeViewItem)
        {
            ValrolorGridTreeViewItem nextValrolorGridTreeViewItem = null;
            bool foundCurrent = false;

            EnsureChildValrolorGridTreeViewItemsListSorting();

            foreach (ValrolorGridTreeViewItem valrolorGridTreeViewItem in ChildValrolorGridTreeViewItems)
            {
                findNextValrolorGridTreeViewItem(valrolorGridTreeViewItem, currentValrolorGridTreeViewItem, ref nextValrolorGridTreeViewItem, ref foundCurrent);

                if (nextValrolorGridTreeViewItem != null)
                {
                    break;
                }
            }

            if (nextValrolorGridTreeViewItem != null)
            {
                nextValrolorGridTreeViewItem.ShowContent = true;
            }
        }

        /// <summary>
        /// Preorder numbering with one shared counter: with AlternationCount 2 and top rows A
        /// (expanded, children A1, A2) and B, the rows get A=0, A1=1, A2=0, B=1. Children of
        /// collapsed rows keep whatever index they had before.
        /// </summary>
        void setTreeAlternationIndex(ValrolorGridTreeViewItem valrolorGridTreeViewItem, ref int counter)
        {
            valrolorGridTreeViewItem.TreeAlternationIndex = counter++ % AlternationCount;

            if (valrolorGridTreeViewItem.IsExpanded)
            {
                valrolorGridTreeViewItem.EnsureChildValrolorGridTreeViewItemsListSorting();

                foreach (ValrolorGridTreeViewItem childValrolorGridTreeViewItem in valrolorGridTreeViewItem.ChildValrolorGridTreeViewItems)
                {
                    setTreeAlternationIndex(childValrolorGridTreeViewItem, ref counter);
                }
            }
        }

        /// <summary>
        /// Stops at the first row that has ShowContent without having set ShowNextContent, or at
        /// the first row that is not visible and not yet showing content, which is switched on.
        /// Otherwise it descends into expanded rows only; showContentFlagSet tells every level
        /// above it to stop too.
        /// </summary>
        void updateShowContentFlags(ValrolorGridTreeViewItem valrolorGridTreeViewItem, ref bool showContentFlagSet)
        {
            if (valrolorGridTreeViewItem.ShowContent && !valrolorGridTreeViewItem.ShowNextContent)
            {
                showContentFlagSet = true;
                return;
            }

            else if (!valrolorGridTreeViewItem.IsVisible && !valrolorGridTreeViewItem.ShowContent)
            {
                valrolorGridTreeViewItem.ShowContent = true;
                showContentFlagSet = true;
                return;
            }

            else if (valrolorGridTreeViewItem.IsExpanded)
            {
                valrolorGridTreeViewItem.EnsureChildValrolorGridTreeViewItemsListSorting();

                foreach (ValrolorGridTreeViewItem childValrolorGridTreeViewItem in valrolorGridTreeViewItem.ChildValrolorGridTreeViewItems)
                {
                    updateShowContentFlags(childValrolorGridTreeViewItem, ref showContentFlagSet);

                    if (showContentFlagSet)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Preorder walk in which the row visited right after the current one becomes the result.
        /// With top rows A (expanded, children A1, A2) and B, current A1 gives A2, and current A2
        /// gives B once A's loop ends and the top-level loop moves on.
        /// </summary>
        void findNextValrolorGridTreeViewItem(ValrolorGridTreeViewItem valrolorGridTreeViewItem, ValrolorGridTreeViewItem currentValrolorGridTreeViewItem, ref ValrolorGridTreeViewItem nextValrolorGridTreeViewItem, ref bool foundCurrent)
        {
            if (foundCurrent)
            {
                nextValrolorGridTreeViewItem = valrolorGridTreeViewItem;
                return;
            }

            else if (valrolorGridTreeViewItem == currentValrolorGridTreeViewItem)
            {
                // The current row's children are still walked below, so if it is expanded its
                // first child is the next row.
                foundCurrent = true;
            }

            if (valrolorGridTreeViewItem.IsExpanded)
            {
                valrolorGridTreeViewItem.EnsureChildValrolorGridTreeViewItemsListSorting();

                foreach (ValrolorGridTreeViewItem childValrolorGridTreeViewItem in valrolorGridTreeViewItem.ChildValrolorGridTreeViewItems)
                {
                    findNextValrolorGridTreeViewItem(childValrolorGridTreeViewItem, currentValrolorGridTreeViewItem, ref nextValrolorGridTreeViewItem, ref foundCurrent);

                    if (nextValrolorGridTreeViewItem != null)
                    {
                        return;
                    }
                }
            }
        }

        #endregion
    }
}
