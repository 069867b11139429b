/*
 * Displays a tree whose rows are laid out as grid columns, and keeps per-row state that depends on
 * the order in which rows are shown. Each generated container registers itself in
 * ChildValrolorGridTreeViewItems. Before any walk, that list is rebuilt lazily from the items
 * panel's visual order. Every walk is depth-first and descends only into expanded rows: one
 * numbers rows for alternation across levels, one picks the row whose content should be switched
 * on, and one finds the row after a given one. ExpandedDataContextList holds expansion state keyed
 * by data item, which the row containers read and write; column changes re-measure every known row
 * presenter.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Valrolor.UserInterfaceToolkit.WPF
{
    public class ValrolorGridTreeView : TreeView
    {
        #region FIELDS

        /// <summary>
        /// Cleared whenever a container is generated, so the next walk rebuilds
        /// ChildValrolorGridTreeViewItems from the panel's visual order.
        /// </summary>
        private bool _isChildValrolorGridTreeViewListSorted;

        #endregion

        static ValrolorGridTreeView()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            //This style is defined in themes\generic.xaml
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ValrolorGridTreeView), new FrameworkPropertyMetadata(typeof(ValrolorGridTreeView)));
        }

        #region DEPENDENCY PROPERTIES

        /// <summary>
        /// Column set used by the header and by every row presenter, which matches cells to these
        /// columns. Assigning a new collection runs onColumnsChanged, which subscribes to that
        /// collection.
        /// </summary>
        public GridViewColumnCollection Columns
        {
            get { return (GridViewColumnCollection)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        /// <summary>
        /// The default is null, but the constructor assigns a fresh collection, so onColumnsChanged
        /// runs once during construction and hooks that initial collection.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty =
          DependencyProperty.Register("Columns", typeof(GridViewColumnCollection),
              typeof(ValrolorGridTreeView), new UIPropertyMetadata(null,
              new PropertyChangedCallback(onColumnsChanged)));

        public bool AllowsColumnReorder
        {
            get { return (bool)GetValue(AllowsColumnReorderProperty); }
            set { SetValue(AllowsColumnReorderProperty, value); }
        }

        public static readonly DependencyProperty AllowsColumnReorderProperty =
          DependencyProperty.Register("AllowsColumnReorder", typeof(bool),
              typeof(ValrolorGridTreeView), new UIPropertyMetadata(false));

        public bool ShowColumnHeader
        {
            get { return (bool)GetValue(ShowColumnHeaderProperty); }
            set { SetValue(ShowColumnHeaderProperty, value); }
        }

        public static readonly DependencyProperty ShowColumnHeaderProperty =
            DependencyProperty.Register("ShowColumnHeader", typeof(bool),
                typeof(ValrolorGridTreeView), new UIPropertyMetadata(true));
        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Assigning Columns here already fires onColumnsChanged. The two lists start empty and are
        /// filled as containers are generated and rows load.
        /// </summary>
        public ValrolorGridTreeView()
        {
            this.Columns = new GridViewColumnCollection();
            this.ChildValrolorGridTreeViewItems = new List<ValrolorGridTreeViewItem>();
            this.ExpandedDataContextList = new Dictionary<object, bool>();
        }

        #endregion

        #region OVERRIDDEN METHODS

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Header and body live in separate scroll viewers, so horizontal scrolling of the body
            // has to be copied onto the header by hand.
            var scrollViewerHeader = Template.FindName("PART_HeaderRowScrollViewer", this) as ScrollViewer;
            var scrollViewerContent = Template.FindName("PART_MainScrollViewer", this) as ScrollViewer;
            var grid = Template.FindName("PART_MainGrid", this) as Grid;

            // All three named parts must be found; with a template that lacks any of them, no
            // scroll syncing or margin adjustment is wired up.
            if (scrollViewerHeader != null && scrollViewerContent != null && grid != null)
            {
                scrollViewerContent.ScrollChanged += (sender, args) =>
                {
                    // Keeps the header's horizontal offset equal to the body's, so column headers
                    // stay aligned with their cells while scrolling sideways.
                    scrollViewerHeader.ScrollToHorizontalOffset(scrollViewerContent.HorizontalOffset);

                    // While the vertical scroll bar is shown, the grid gets a right margin of 17
                    // and the content viewer an equal negative right margin. Both are reset to
                    // zero when the bar is not shown.
                    if (scrollViewerContent.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                    {
                        grid.Margin = new Thickness(0, 0, 17, 0);
                        scrollViewerContent.Margin = new Thickness(0, 0, -17, 0);
                    }
                    else
                    {
                        grid.Margin = new Thickness(0, 0, 0, 0);
                        scrollViewerContent.Margin = new Thickness(0, 0, 0, 0);
                    }
                };
            }
        }

        /// <summary>
        /// Containers generated here are top-level rows: they have no parent row, sit at layer 1,
        /// and hold the tree so they can reach shared state. Add follows generation order, which
        /// can differ from display order, so the sorted flag is cleared to force a re-read from the
        /// panel before the next walk.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            var retValue = new ValrolorGridTreeViewItem();

            retValue.ParentValrolorGridTreeView = this;
            retValue.ParentValrolorGridTreeViewItem = null;

            retValue.Layer = 1;

            this.ChildValrolorGridTreeViewItems.Add(retValue);
            this._isChildValrolorGridTreeViewListSorted = false;

            return retValue;
        }

        /// <summary>
        /// Items that are already containers skip GetContainerForItemOverride, so they are never
        /// registered here. Only the panel scan in EnsureChildValrolorGridTreeViewItemsListSorting
        /// picks them up.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is ValrolorGridTreeViewItem);
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Runs on every Columns assignment. Any change to the new collection re-measures each
        /// top-level row, and InvalidateRowPresenterMeasure recurses into their children, so every
        /// known row recomputes its cell margins and column list. Assigning null subscribes
        /// nothing.
        /// </summary>
        private static void onColumnsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var currentValrolorGridTreeView = sender as ValrolorGridTreeView;

            if (currentValrolorGridTreeView != null && currentValrolorGridTreeView.Columns != null)
            {
                currentValrolorGridTreeView.Columns.CollectionChanged += (s, a) =>
                {
                    foreach (var currentContainer in currentValrolorGridTreeView.ChildValrolorGridTreeViewItems)
                    {
                        currentContainer.InvalidateRowPresenterMeasure();
                    }
                };
            }
        }

        /// <summary>
        /// This method is called whenever the layer on any container changes.
        /// This will keep the layers up on the container in this tree up to date.
        /// </summary>
        internal void UpdateValrolorGridTreeViewItems()
        {
            // The counter runs across the whole walk, so indices continue through nested rows.
            // Example with AlternationCount 2: row A, A's expanded child B, then C get 0, 1, 0.
            int counter = 0;
            this.EnsureChildValrolorGridTreeViewItemsListSorting();

            //only update if the items are alternating
            if (this.AlternationCount > 0)
            {
                // The guard also keeps setTreeAlternationIndex from taking a modulo by zero.
                foreach (var currentChild in this.ChildValrolorGridTreeViewItems)
                {
                    this.setTreeAlternationIndex(currentChild, ref counter);
                }
            }
        }

        /// <summary>
        /// Walks rows in display order and stops at the first row that updateShowContentFlags
        /// settles on. That is either a row already showing content that does not ask for the next
        /// one, which changes nothing, or the first row that is not visible and not yet showing
        /// content, which is switched on. So each call turns on at most one row.
        /// </summary>
        internal void UpdateShowContentFlags()
        {
            bool showContentFlagSet = false;
            this.EnsureChildValrolorGridTreeViewItemsListSorting();
            
            foreach (var currentChild in this.ChildValrolorGridTreeViewItems)
            {
                this.updateShowContentFlags(currentChild, ref showContentFlagSet);

                if(showContentFlagSet)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Rebuilds the list only if a container was generated since the last rebuild. Rows outside
        /// this tree's visual subtree are dropped, and the parent of the first remaining row is
        /// taken as the items host. All ValrolorGridTreeViewItem children of that panel, in panel
        /// order, then replace the list, which also picks up items that are their own containers.
        /// If every tracked row was dropped, no host is found and the list ends up empty.
        /// </summary>
        internal void EnsureChildValrolorGridTreeViewItemsListSorting()
        {
            if (!this._isChildValrolorGridTreeViewListSorted)
            {
                if (this.ChildValrolorGridTreeViewItems.Count > 0)
                {
                    var items = new List<ValrolorGridTreeViewItem>();
                    Panel itemsHost = null;

                    //remove any no longer valid items
                    foreach (var child in new List<ValrolorGridTreeViewItem>(this.ChildValrolorGridTreeViewItems))
                    {
                        // IsAncestorOf follows the visual tree, so containers that are not
                        // currently under this tree, such as ones removed from it, are pruned
                        // here.
                        if (!this.IsAncestorOf(child))
                        {
                            this.ChildValrolorGridTreeViewItems.Remove(child);
                        }
                    }

                    // One connected row is enough to reach the panel that hosts all top-level
                    // rows.
                    foreach (var child in this.ChildValrolorGridTreeViewItems)
                    {
                        if (this.IsAncestorOf(child))
                        {
                            itemsHost = VisualTreeHelper.GetParent(child) as Panel;
                            break;
                        }
                    }

                    if (itemsHost != null)
                    {
                        // Panel children come in layout order, which becomes the walk order;
                        // visuals in the panel that are not rows are skipped.
                        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(itemsHost); i++)
                        {
                            var child = VisualTreeHelper.GetChild(itemsHost, i) as ValrolorGridTreeViewItem;

                            if (child != null)
                            {
                                items.Add(child);
                            }
                        }
                    }

                    this.ChildValrolorGridTreeViewItems.Clear();
                    this.ChildValrolorGridTreeViewItems.AddRange(items);
                }

                this._isChildValrolorGridTreeViewListSorted = true;
            }
        }

        /// <summary>
        /// Finds the row that follows the given one in depth-first order over expanded rows, and
        /// switches its content on. If the given row is last, or cannot be reached through expanded
        /// rows, nothing changes. Example: with A expanded holding B, followed by C, the row after
        /// A is B and the row after B is C.
        /// </summary>
        internal void ShowNextValrolorGridTreeViewItem(ValrolorGridTreeViewItem currentValrolorGridTreeViewItem)
        {
            ValrolorGridTreeViewItem nextValrolorGridTreeViewItem = null;
            bool foundCurrent = false;

            this.EnsureChildValrolorGridTreeViewItemsListSorting();
            
            foreach (var currentChild in this.ChildValrolorGridTreeViewItems)
            {
                this.findNextValrolorGridTreeViewItem(currentChild, currentValrolorGridTreeViewItem, ref nextValrolorGridTreeViewItem, ref foundCurrent);

                if (nextValrolorGridTreeViewItem != null)
                {
                    break;
                }
            }

            if(nextValrolorGridTreeViewItem != null)
            {                                
                nextValrolorGridTreeViewItem.ShowContent = true;
            }
        }

        #endregion

        #region INTERNAL PROPERTIESS

        /// <summary>
        /// Top-level row containers; they are in display order only after
        /// EnsureChildValrolorGridTreeViewItemsListSorting has run.
        /// </summary>
        internal List<ValrolorGridTreeViewItem> ChildValrolorGridTreeViewItems
        {
            get;
            private set;
        }

        /// <summary>
        /// Expansion state keyed by each row's DataContext, compared with the data item's own
        /// equality. It is written by the rows' Loaded, Expanded and Collapsed handlers, and a
        /// newly loaded container for the same data item takes its IsExpanded from here.
        /// </summary>
        internal Dictionary<object, bool> ExpandedDataContextList
        {
            get;
            private set;
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Pre-order numbering: the row takes the current counter, then its expanded children
        /// continue the sequence, while collapsed subtrees use up no numbers.
        /// </summary>
        private void setTreeAlternationIndex(ValrolorGridTreeViewItem valrolorGridTreeViewItem, ref int counter)
        {
            //set new value
            valrolorGridTreeViewItem.TreeAlternationIndex = counter++ % this.AlternationCount; 

            //append our children to the tree list
            if (valrolorGridTreeViewItem.IsExpanded)
            {
                // The child list must be in panel order before recursing, or numbering would
                // follow generation order.
                valrolorGridTreeViewItem.EnsureChildValrolorGridTreeViewItemsListSorting();

                foreach (var currentChild in valrolorGridTreeViewItem.ChildValrolorGridTreeViewItems)
                {
                    this.setTreeAlternationIndex(currentChild, ref counter);
                }
            }            
        }

        private void updateShowContentFlags(ValrolorGridTreeViewItem valrolorGridTreeViewItem, ref bool showContentFlagSet)
        {
            // A row that already shows content and does not ask for its successor ends the whole
            // walk without any change.
            if(valrolorGridTreeViewItem.ShowContent && !valrolorGridTreeViewItem.ShowNextContent)
            {
                showContentFlagSet = true;
                return;
            }

            // The first row that is not visible and not yet showing content is switched on, and
            // the walk ends.
            if(!valrolorGridTreeViewItem.IsVisible && !valrolorGridTreeViewItem.ShowContent)
            {
                valrolorGridTreeViewItem.ShowContent = true;
                showContentFlagSet = true;
                return;
            }

            // Rows that pass both checks, being either visible without content or showing content
            // while asking for the next row, hand the search on to their expanded children.
            if (valrolorGridTreeViewItem.IsExpanded)
            {
                valrolorGridTreeViewItem.EnsureChildValrolorGridTreeViewItemsListSorting();
                
                foreach (var currentChild in valrolorGridTreeViewItem.ChildValrolorGridTreeViewItems)
                {
                    this.updateShowContentFlags(currentChild, ref showContentFlagSet);
                    if (showContentFlagSet)
                    {
                        break;
                    }
                }
            }            
        }

        /// <summary>
        /// foundCurrent flips when the target row is met. The next row visited in pre-order, either
        /// its first expanded child or a later row, becomes the result.
        /// </summary>
        private void findNextValrolorGridTreeViewItem(ValrolorGridTreeViewItem valrolorGridTreeViewItem, ValrolorGridTreeViewItem currentValrolorGridTreeViewItem, ref ValrolorGridTreeViewItem nextValrolorGridTreeViewItem, ref bool foundCurrent)
        {
            // Reached only after the target was passed, so this row is its successor.
            if(foundCurrent)
            {
                nextValrolorGridTreeViewItem = valrolorGridTreeViewItem;
                return;
            }

            if(valrolorGridTreeViewItem == currentValrolorGridTreeViewItem)
            {
                foundCurrent = true;
            }

            
            // The target's own expanded children are searched as well, so its first child comes
            // before its next sibling.
            if (valrolorGridTreeViewItem.IsExpanded)
            {
                valrolorGridTreeViewItem.EnsureChildValrolorGridTreeViewItemsListSorting();

                foreach (var currentChild in valrolorGridTreeViewItem.ChildValrolorGridTreeViewItems)
                {
                    this.findNextValrolorGridTreeViewItem(currentChild, currentValrolorGridTreeViewItem, ref nextValrolorGridTreeViewItem, ref foundCurrent);
                    if (nextValrolorGridTreeViewItem != null)
                    {
                        break;
                    }
                }
            }
        }

        #endregion
    }
}
