/*
 * Row container for the grid tree. Each row knows its tree, its parent row, its depth in Layer,
 * and the child rows it generated; child rows inherit the tree reference and sit one layer deeper.
 * On Loaded, Expanded and Collapsed a row records its expansion state in the tree's
 * ExpandedDataContextList under its DataContext. It then asks the tree to renumber alternation and
 * to update which row shows content. Setting ShowNextContent to true asks the tree to show the row
 * after this one, and the child list is re-sorted lazily by panel order in the same way as the
 * tree's.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Valrolor.UserInterfaceToolkit.WPF
{
    public class ValrolorGridTreeViewItem : TreeViewItem
    {
        #region FIELDS

        /// <summary>
        /// Cleared when a child container is generated; the next walk then rebuilds
        /// ChildValrolorGridTreeViewItems from the panel.
        /// </summary>
        private bool _isChildValrolorGridTreeViewListSorted;
        private ValrolorGridTreeView _parentValrolorGridTreeView;
        /// <summary>
        /// Until the first Loaded, Expanded and Collapsed do not write to the tree's expansion map.
        /// </summary>
        private bool _isLoaded = false;

        #endregion

        static ValrolorGridTreeViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ValrolorGridTreeViewItem), new FrameworkPropertyMetadata(typeof(ValrolorGridTreeViewItem)));
        }

        #region DEPENDENCY PROPERTIES

        /// <summary>
        /// Set by the tree's walk to the row's position among expanded rows modulo
        /// AlternationCount; it stays 0 when the tree has no alternation.
        /// </summary>
        public static readonly DependencyProperty TreeAlternationIndexProperty =
            DependencyProperty.Register("TreeAlternationIndex", typeof(int),
                typeof(ValrolorGridTreeViewItem), new UIPropertyMetadata(default(int)));

        public int TreeAlternationIndex
        {
            get { return (int)GetValue(TreeAlternationIndexProperty); }
            set { SetValue(TreeAlternationIndexProperty, value); }
        }

        /// <summary>
        /// Depth of the row: 1 for top-level rows, and the parent's Layer plus 1 for nested rows,
        /// assigned when the container is generated.
        /// </summary>
        public static readonly DependencyProperty LayerProperty =
            DependencyProperty.Register("Layer", typeof(int),
                typeof(ValrolorGridTreeViewItem), new UIPropertyMetadata(default(int)));

        public int Layer
        {
            get { return (int)GetValue(LayerProperty); }
            set { SetValue(LayerProperty, value); }
        }

        public static readonly DependencyProperty ShowColumnsProperty =
            DependencyProperty.Register("ShowColumns", typeof(bool),
                typeof(ValrolorGridTreeViewItem), new UIPropertyMetadata(true));

        public bool ShowColumns
        {
            get { return (bool)GetValue(ShowColumnsProperty); }
            set { SetValue(ShowColumnsProperty, value); }
        }

        /// <summary>
        /// Indent added per level, 20 by default; Indent sums it over this row and its parent rows.
        /// </summary>
        public static readonly DependencyProperty IndentSizeProperty =
            DependencyProperty.Register("IndentSize", typeof(double),
                typeof(ValrolorGridTreeViewItem), new UIPropertyMetadata(20d));

        public double IndentSize
        {
            get { return (double)GetValue(IndentSizeProperty); }
            set { SetValue(IndentSizeProperty, value); }
        }

        /// <summary>
        /// Switched on by the tree's UpdateShowContentFlags and ShowNextValrolorGridTreeViewItem;
        /// the tree only ever sets it to true.
        /// </summary>
        internal static readonly DependencyProperty ShowContentProperty =
            DependencyProperty.Register("ShowContent", typeof(bool),
                typeof(ValrolorGridTreeViewItem), new UIPropertyMetadata(false));

        internal bool ShowContent
        {
            get { return (bool)GetValue(ShowContentProperty); }
            set { SetValue(ShowContentProperty, value); }
        }

        /// <summary>
        /// A change to true makes the tree show the next row. While this and ShowContent are both
        /// true, UpdateShowContentFlags searches past this row.
        /// </summary>
        internal static readonly DependencyProperty ShowNextContentProperty =
            DependencyProperty.Register("ShowNextContent", typeof(bool),
                typeof(ValrolorGridTreeViewItem), new UIPropertyMetadata(false, new PropertyChangedCallback(onShowNextContentChanged)));

        internal bool ShowNextContent
        {
            get { return (bool)GetValue(ShowNextContentProperty); }
            set { SetValue(ShowNextContentProperty, value); }
        }

        internal static readonly DependencyProperty ContentVisibilityProperty =
            DependencyProperty.Register("ContentVisibility", typeof(Visibility),
                typeof(ValrolorGridTreeViewItem), new UIPropertyMetadata(Visibility.Hidden));

        internal Visibility ContentVisibility
        {
            get { return (Visibility)GetValue(ContentVisibilityProperty); }
            set { SetValue(ContentVisibilityProperty, value); }
        }
        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// All three handlers act only once the row has a parent tree; a row without one gets no
        /// state tracking and triggers no tree updates.
        /// </summary>
        public ValrolorGridTreeViewItem()
        {
            this.ChildValrolorGridTreeViewItems = new List<ValrolorGridTreeViewItem>();
            

            this.Loaded += (sender, args) =>
            {
                _isLoaded = true;
                // Sync IsExpanded with stored state
                if (ParentValrolorGridTreeView != null)
                {
                    // Rows without a DataContext are not stored in the map but still trigger the
                    // tree updates.
                    if (this.DataContext != null)
                    {
                        // A stored state overrides the container's current IsExpanded; otherwise
                        // the current state is stored. If the value changes, setting IsExpanded
                        // raises Expanded or Collapsed, and because _isLoaded is already true
                        // those handlers write the same value back.
                        if (ParentValrolorGridTreeView.ExpandedDataContextList.ContainsKey(this.DataContext))
                        {
                            IsExpanded = ParentValrolorGridTreeView.ExpandedDataContextList[this.DataContext];
                        }
                        else
                        {
                            ParentValrolorGridTreeView.ExpandedDataContextList.Add(this.DataContext, this.IsExpanded);
                        }
                    }
                    // Runs after every load, since a new row shifts alternation indices and may be
                    // the row whose content should be shown.
                    ParentValrolorGridTreeView.UpdateValrolorGridTreeViewItems();
                    ParentValrolorGridTreeView.UpdateShowContentFlags();
                }
            };

            this.Collapsed += (sender, args) =>
            {
                if (ParentValrolorGridTreeView != null)
                {
                    // The _isLoaded check keeps expansion changes made before the first load out
                    // of the map.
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
                    // Expanded and Collapsed bubble, so marking them handled keeps a nested row's
                    // change from reaching its ancestor rows' handlers and starting the same tree
                    // updates again.
                    args.Handled = true;
                }
            };

            this.Expanded += (sender, args) =>
            {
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
                    // Handled for the same reason as in the Collapsed handler.
                    args.Handled = true;
                }
            };
        }        

        #endregion

        #region PUBLIC PROPERTIES

        public ValrolorGridTreeView ParentValrolorGridTreeView
        {
            get { return _parentValrolorGridTreeView; }
            set
            {
                //set our parent treeview
                if (value != _parentValrolorGridTreeView)
                {
                    _parentValrolorGridTreeView = value;
                }
            }
        }

        public ValrolorGridTreeViewItem ParentValrolorGridTreeViewItem
        {
            get;
            set;
        }

        /// <summary>
        /// Recursive sum over the parent chain. Example: a row at layer 3 with the default
        /// IndentSize on every level gets 20 + 20 + 20 = 60; a top-level row gets 20.
        /// </summary>
        public double Indent
        {
            get
            {
                var retValue = this.IndentSize;

                if (this.ParentValrolorGridTreeViewItem != null)
                {
                    retValue = retValue + this.ParentValrolorGridTreeViewItem.Indent;
                }

                return retValue;
            }
        }

        #endregion

        #region INTERNAL PROPERTIES

        internal List<ValrolorGridTreeViewItem> ChildValrolorGridTreeViewItems
        {
            get;
            private set;
        }

        #endregion

        #region OVERRIDDEN METHODS

        /// <summary>
        /// Nested rows share this row's tree, point to this row as parent and sit one layer deeper.
        /// The new container is recorded, and the sorted flag is cleared so that display order is
        /// re-read later.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            var retValue = new ValrolorGridTreeViewItem();

            retValue.ParentValrolorGridTreeView = this.ParentValrolorGridTreeView;
            retValue.ParentValrolorGridTreeViewItem = this;

            retValue.Layer = this.Layer + 1;

            this.ChildValrolorGridTreeViewItems.Add(retValue);
            this._isChildValrolorGridTreeViewListSorted = false;

            return retValue;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is ValrolorGridTreeViewItem);
        }

        #endregion

        #region METHODS        

        /// <summary>
        /// Re-measures this row's presenter, which rebuilds its margins and column list, then
        /// recurses into every generated child row, so one call reaches the whole subtree of known
        /// rows. A row with no template or no presenter part is skipped, but its children are still
        /// visited.
        /// </summary>
        internal void InvalidateRowPresenterMeasure()
        {
            if (this.Template != null)
            {
                var rowPresenter = this.Template.FindName("PART_RowPresenter", this) as ValrolorGridTreeViewRowPresenter;
                if (rowPresenter != null)
                {
                    rowPresenter.InvalidateMeasure();
                }
            }

            foreach (var currentChild in this.ChildValrolorGridTreeViewItems)
            {
                currentChild.InvalidateRowPresenterMeasure();
            }
        }

        /// <summary>
        /// Same rebuild as the tree's: prune rows that are no longer in this row's visual subtree,
        /// find the panel through the first remaining row, and take its ValrolorGridTreeViewItem
        /// children in panel order. An empty list stays empty because no host is found.
        /// </summary>
        internal void EnsureChildValrolorGridTreeViewItemsListSorting()
        {
            if (!this._isChildValrolorGridTreeViewListSorted)
            {
                var items = new List<ValrolorGridTreeViewItem>();
                Panel itemsHost = null;

                //remove any no longer valid items
                foreach (var child in new List<ValrolorGridTreeViewItem>(this.ChildValrolorGridTreeViewItems))
                {
                    if (!this.IsAncestorOf(child))
                    {
                        this.ChildValrolorGridTreeViewItems.Remove(child);
                    }
                }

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

                this._isChildValrolorGridTreeViewListSorted = true;
            }
        }

        /// <summary>
        /// Only a change to true on a row that has a parent tree acts; setting the flag back to
        /// false does nothing.
        /// </summary>
        private static void onShowNextContentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var valrolorGridTreeViewItem = sender as ValrolorGridTreeViewItem;

            if(valrolorGridTreeViewItem != null && valrolorGridTreeViewItem.ShowNextContent && valrolorGridTreeViewItem.ParentValrolorGridTreeView != null)
            {
                valrolorGridTreeViewItem.ParentValrolorGridTreeView.ShowNextValrolorGridTreeViewItem(valrolorGridTreeViewItem);
            }
        }
        #endregion
    }
}
