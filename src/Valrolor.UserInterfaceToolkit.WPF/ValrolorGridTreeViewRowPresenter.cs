/*
 * Lays out one row's cells, and on every measure indents the first column's cell by the owning
 * row's Indent. It also records which of the tree's columns this row actually presents. Cells are
 * matched to columns by comparing each ContentPresenter's ContentTemplate with a column's
 * CellTemplate, and each recorded column is paired with a flag that is true only for the first
 * entry.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Valrolor.UserInterfaceToolkit.WPF
{
    public class ValrolorGridTreeViewRowPresenter : GridViewRowPresenter
    {
        public ValrolorGridTreeViewRowPresenter()
        {
            this.GridViewColumnList = new ObservableCollection<KeyValuePair<bool, GridViewColumn>>();
        }

        public ObservableCollection<KeyValuePair<bool, GridViewColumn>> GridViewColumnList
        {
            get { return (ObservableCollection<KeyValuePair<bool, GridViewColumn>>)GetValue(GridViewColumnListProperty); }
            set { SetValue(GridViewColumnListProperty, value); }
        }

        public static readonly DependencyProperty GridViewColumnListProperty =
                DependencyProperty.Register("GridViewColumnList",
                typeof(ObservableCollection<KeyValuePair<bool, GridViewColumn>>), typeof(ValrolorGridTreeViewRowPresenter),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Override of the measure method used to set the indent of the content presenters in the first column
        /// of the treeview.
        /// </summary>
        /// <param name="availableSize"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Cleared first, so a row whose tree has no columns, or that has no cells yet, ends
            // with an empty list.
            this.GridViewColumnList.Clear();
            var grid = this.findParent<ValrolorGridTreeView>(this) as ValrolorGridTreeView;

            if (grid != null && grid.Columns != null && grid.Columns.Count > 0 && this.VisualChildrenCount > 0 && VisualTreeHelper.GetChildrenCount(this) > 0)
            {
                var presenters = new List<ContentPresenter>();

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(this); i++)
                {
                    var currentChild = VisualTreeHelper.GetChild(this, i) as ContentPresenter;

                    if (currentChild != null)
                    {
                        //first column is the tree view specified template
                        if (currentChild.ContentTemplate == grid.Columns[0].CellTemplate)
                        {
                            // Example: a top-level row with IndentSize 20 gives its first cell a
                            // left margin of 22; every other cell gets 2 on each side and 1 above
                            // and below.
                            var parentItem = this.findParent<ValrolorGridTreeViewItem>(this) as ValrolorGridTreeViewItem;
                            if (parentItem != null)
                            {
                                currentChild.Margin = new Thickness(parentItem.Indent + 2, 1, 2, 1);
                            }
                        }
                        else
                        {
                            currentChild.Margin = new Thickness(2, 1, 2, 1);
                        }

                        presenters.Add(currentChild);
                    }
                }

                // The outer loop runs over grid.Columns, which keeps the list in column order
                // whatever the cell order is. Columns with no matching cell are left out.
                foreach (var currentColumn in grid.Columns)
                {
                    foreach (var presenter in presenters)
                    {
                        if (presenter.ContentTemplate == currentColumn.CellTemplate)
                        {
                            this.GridViewColumnList.Add(new KeyValuePair<bool, GridViewColumn>(this.GridViewColumnList.Count == 0, currentColumn));
                            break;
                        }
                    }
                }
            }
            // Margins are set before the base measure, so they already count in this layout pass.
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Helper method to gather a parent by type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dependencyObject"></param>
        /// <returns></returns>
        private object findParent<T>(DependencyObject dependencyObject)
        {
            if (dependencyObject == null)
            {
                return null;
            }

            // Matches only the exact runtime type, so a subclass of T is not found; the walk
            // follows visual parents and returns null past the root.
            if (dependencyObject.GetType() == typeof(T))
            {
                return dependencyObject;
            }

            return this.findParent<T>(VisualTreeHelper.GetParent(dependencyObject));
        }
    }
}
