/*
 * Supplies the row containers for the grid tree: each one links itself to the owning tree and its
 * parent row, tracks its depth and indent, and lists the containers it generates for its own
 * children. On load it restores or records its expanded state in the tree's map keyed by
 * DataContext. On load, expand and collapse it asks the tree to renumber alternation indexes and
 * re-run the show-content walk. Setting ShowNextContent to true asks the tree to reveal the
 * following row, and child lists are re-sorted to panel order on demand, the same way as the
 * tree's top-level list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media;

namespace Valrolor.UserInterfaceToolkit.WPF
{
    public class ValrolorGridTreeViewItem:TreeViewItem
    {
        #region Variables

        /// <summary>
        /// Cleared each time a child container is generated;
        /// EnsureChildValrolorGridTreeViewItemsListSorting re-sorts and sets it again.
        /// </summary>
        bool _isChildValrolorGridTreeViewListSorted;

        ValrolorGridTreeView _parentValrolorGridTreeView;

        /// <summary>
        /// Set on Loaded; until then Expanded and Collapsed don't write to the expanded-state map,
        /// so an initial IsExpanded can't overwrite a stored value before Loaded restores it.
        /// </summary>
        bool _isLoaded;

        /// <summary>
        /// Written by the tree's preorder numbering, modulo its AlternationCount, counting only
        /// rows reachable through expanded rows.
        /// </summary>
        public static readonly DependencyProperty TreeAlternationIndexProperty = DependencyProperty.Register("TreeAlternationIndex", typeof(int), typeof(ValrolorGridTreeViewItem), new UIPropertyMetadata(0));

        /// <summary>
        /// Depth of the row: generated top-level rows get 1 and each generated child its parent's
        /// Layer plus 1; containers supplied directly as items keep 0.
        /// </summary>
        public static readonly DependencyProperty LayerProperty = DependencyProperty.Register("Layer", typeof(int), typeof(ValrolorGridTreeViewItem), new UIPropertyMetadata(0));

        public static readonly DependencyProperty ShowColumnsProperty = DependencyProperty.Register("ShowColumns", typeof(bool), typeof(ValrolorGridTreeViewItem), new UIPropertyMetadata(true));

        /// <summary>
        /// Per-level amount that Indent adds up along the parent chain.
        /// </summary>
        public static readonly DependencyProperty IndentSizeProperty = DependencyProperty.Register("IndentSize", typeof(double), typeof(ValrolorGridTreeViewItem), new UIPropertyMetadata(20.0));

        /// <summary>
        /// Set to true by the tree's show-content walk or by the previous row's ShowNextContent
        /// request; this class never sets it back to false.
        /// </summary>
        internal static readonly DependencyProperty ShowContentProperty = DependencyProperty.Register("ShowContent", typeof(bool), typeof(ValrolorGridTreeViewItem), new UIPropertyMetadata(false));

        /// <summary>
        /// Changing it to true runs onShowNextContentChanged, which reveals the next row; changing
        /// it back to false has no effect.
        /// </summary>
        internal static readonly DependencyProperty ShowNextContentProperty = DependencyProperty.Register("ShowNextContent", typeof(bool), typeof(ValrolorGridTreeViewItem), new UIPropertyMetadata(false, onShowNextContentChanged));

        internal static readonly DependencyProperty ContentVisibilityProperty = DependencyProperty.Register("ContentVisibility", typeof(Visibility), typeof(ValrolorGridTreeViewItem), new UIPropertyMetadata(Visibility.Collapsed));

        #endregion

        #region Constructors

        static ValrolorGridTreeViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ValrolorGridTreeViewItem), new FrameworkPropertyMetadata(typeof(ValrolorGridTreeViewItem)));
        }

        public ValrolorGridTreeViewItem()
        {
            ChildValrolorGridTreeViewItems = new List<ValrolorGridTreeViewItem>();

            // A newly loaded row changes display order, so after restoring or recording its
            // expanded state the row has the tree renumber the rows and re-run the show-content
            // walk.
            Loaded += new RoutedEventHandler((sender, args) => {
                _isLoaded = true;

                if (ParentValrolorGridTreeView != null)
                {
                    // Rows with a null DataContext are neither restored nor recorded, since a
                    // Dictionary can't take a null key.
                    if (this.DataContext != null)
                    {
                        if (ParentValrolorGridTreeView.ExpandedDataContextList.ContainsKey(this.DataContext))
                        {
                            IsExpanded = ParentValrolorGridTreeView.ExpandedDataContextList[this.DataContext];
                        }
                        else
                        {
                            ParentValrolorGridTreeView.ExpandedDataContextList.Add(this.DataContext, IsExpanded);
                        }
                    }
                    ParentValrolorGridTreeView.UpdateValrolorGridTreeViewItems();
                    ParentValrolorGridTreeView.UpdateShowContentFlags();
                }            
            });

            Collapsed += new RoutedEventHandler((sender, args) => {

                if (ParentValrolorGridTreeView != null)
                {
                    if (this.DataContext != null && _isLoaded)
                    {
                        if (ParentValrolorGridTreeView.ExpandedDataContextList.ContainsKey(this.DataContext))
                        {
                            ParentValrolorGridTreeView.ExpandedDataContextList[this.DataContext] = false;
                        }
                        else
                        {
                            ParentValrolorGridTreeView.ExpandedDataContextList.Add(this.DataContext, false);
                        }
                    }

                    ParentValrolorGridTreeView.UpdateValrolorGridTreeViewItems();
                    ParentValrolorGridTreeView.UpdateShowContentFlags();
                    // Expanded and Collapsed bubble through ancestor rows; marking them handled
                    // keeps each ancestor's own handler from recording its DataContext as
                    // collapsed or expanded because of a child's change. This only happens for
                    // rows attached to a tree.
                    args.Handled = true;
                }
            });

            Expanded += new RoutedEventHandler((sender, args) => {

                if (ParentValrolorGridTreeView != null)
                {
                    if (this.DataContext != null && _isLoaded)
                    {
                        if (ParentValrolorGridTreeView.ExpandedDataContextList.ContainsKey(this.DataContext))
                        {
                            ParentValrolorGridTreeView.ExpandedDataContextList[this.DataContext] = true;
                        }
                        else
                        {
                            ParentValrolorGridTreeView.ExpandedDataContextList.Add(this.DataContext, true);
                        }
                    }

                    ParentValrolorGridTreeView.UpdateValrolorGridTreeViewItems();
                    ParentValrolorGridTreeView.UpdateShowContentFlags();
                    args.Handled = true;
                }
            });
        }

        #endregion

        #region Properties

        public int TreeAlternationIndex
        {
            get { return (int)GetValue(TreeAlternationIndexProperty); }
            set { SetValue(TreeAlternationIndexProperty, value); }
        }       

        public int Layer
        {
            get { return (int)GetValue(LayerProperty); }
            set { SetValue(LayerProperty, value); }
        }

        public bool ShowColumns
        {
            get { return (bool)GetValue(ShowColumnsProperty); }
            set { SetValue(ShowColumnsProperty, value); }
        }

        public double IndentSize
        {
            get { return (double)GetValue(IndentSizeProperty); }
            set { SetValue(IndentSizeProperty, value); }
        }

        internal bool ShowContent
        {
            get { return (bool)GetValue(ShowContentProperty); }
            set { SetValue(ShowContentProperty, value); }
        }

        internal bool ShowNextContent
        {
            get { return (bool)GetValue(ShowNextContentProperty); }
            set { SetValue(ShowNextContentProperty, value); }
        }

        internal Visibility ContentVisibility
        {
            get { return (Visibility)GetValue(ContentVisibilityProperty); }
            set { SetValue(ContentVisibilityProperty, value); }
        }

        /// <summary>
        /// Stays null for containers supplied directly as items rather than generated, and those
        /// rows then skip every tree callback in the constructor.
        /// </summary>
        public ValrolorGridTreeView ParentValrolorGridTreeView
        {
            get
            {
                return _parentValrolorGridTreeView;
            }
            set
            {
                if (value != _parentValrolorGridTreeView)
                {
                    _parentValrolorGridTreeView = value;
                }
            }
        }

        public ValrolorGridTreeViewItem ParentValrolorGridTreeViewItem { get; set; }

        /// <summary>
        /// Sums IndentSize up the parent chain: with the default 20 at every level, a top-level row
        /// gives 20, its child 40 and a grandchild 60.
        /// </summary>
        public double Indent
        {
            get
            {
                double indent = IndentSize;

                if (ParentValrolorGridTreeViewItem != null)
                {
                    indent += ParentValrolorGridTreeViewItem.Indent;
                }

                return indent;
            }
        }

        internal List<ValrolorGridTreeViewItem> ChildValrolorGridTreeViewItems
        {
            get; private set;
        }        

        #endregion

        #region Methods

        /// <summary>
        /// Child containers take the owning tree, point back to this row and sit one Layer deeper;
        /// as in the tree, every new container marks the list unsorted.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            ValrolorGridTreeViewItem valrolorGridTreeViewItem = new ValrolorGridTreeViewItem();

            valrolorGridTreeViewItem.ParentValrolorGridTreeView = this.ParentValrolorGridTreeView;
            valrolorGridTreeViewItem.ParentValrolorGridTreeViewItem = this;
            valrolorGridTreeViewItem.Layer = this.Layer + 1;
            ChildValrolorGridTreeViewItems.Add(valrolorGridTreeViewItem);
            _isChildValrolorGridTreeViewListSorted = false;

            return valrolorGridTreeViewItem;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is ValrolorGridTreeViewItem);
        }

        /// <summary>
        /// Re-measures this row's PART_RowPresenter when the template has one, then recurses
        /// through the generated children, so a single call from the tree reaches every row in
        /// these lists, collapsed ones included.
        /// </summary>
        internal void InvalidateRowPresenterMeasure()
        {
            if (Template != null)
            {
                ValrolorGridTreeViewRowPresenter valrolorGridTreeViewRowPresenter = Template.FindName("PART_RowPresenter", this) as ValrolorGridTreeViewRowPresenter;

                if (valrolorGridTreeViewRowPresenter != null)
                {
                    valrolorGridTreeViewRowPresenter.InvalidateMeasure();
                }
            }

            foreach (ValrolorGridTreeViewItem valrolorGridTreeViewItem in ChildValrolorGridTreeViewItems)
            {
                valrolorGridTreeViewItem.InvalidateRowPresenterMeasure();
            }
        }

        /// <summary>
        /// Same rebuild as the tree's: rows that are no longer descendants are dropped, the panel
        /// is found from the first row left, and the list is refilled in panel order. There is no
        /// empty-list shortcut here, but an empty list stays empty either way.
        /// </summary>
        internal void EnsureChildValrolorGridTreeViewItemsListSorting()
        {
            if (!_isChildValrolorGridTreeViewListSorted)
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
                _isChildValrolorGridTreeViewListSorted = true;
            }
        }

        /// <summary>
        /// Reacts only to a change to true and only for rows attached to a tree; the tree walks
        /// display order from this row and sets ShowContent on the row after it.
        /// </summary>
        static void onShowNextContentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ValrolorGridTreeViewItem valrolorGridTreeViewItem = sender as ValrolorGridTreeViewItem;

            if (valrolorGridTreeViewItem != null)
            {
                if (valrolorGridTreeViewItem.ShowNextContent)
                {
                    if (valrolorGridTreeViewItem.ParentValrolorGridTreeView != null)
                    {
                        valrolorGridTreeViewItem.ParentValrolorGridTreeView.ShowNextValrolorGridTreeViewItem(valrolorGridTreeViewItem);
                    }  
                }
            }
        }

        #endregion
    }
}
