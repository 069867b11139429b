/*
 * Draws connection lines between child elements of a Grid, using string ids attached to each
 * child's left, top, right, bottom and center sides. Each id value may hold several entries
 * separated by ';', each of the form name|number|offset|groups. Entries that share a name form one
 * group, and a filter keeps lines only between points whose numbers follow one another.
 * Property-change, Loaded and IsVisibleChanged handlers find the nearest ancestor canvas, refresh
 * its map from (element, side property) to entries, and schedule a rebuild. The rebuild runs about
 * 10 ms later and brings the canvas's ConnectionLine children in line with the computed lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;

namespace Valrolor.Windows.ConnectionLines
{

    /// <summary>
    /// The rebuild only touches children that are ConnectionLine instances. It never adds or
    /// removes any other child of the grid.
    /// </summary>
    public class ConnectionLineCanvas : Grid
    {
        /// <summary>
        /// Attached to child elements, as are the four side properties below. A value such as
        /// "flow|2|5|main;other|1" holds two entries, and all five properties share
        /// onConnectionIdChanged.
        /// </summary>
        public static readonly DependencyProperty LeftConnectionIdProperty = DependencyProperty.RegisterAttached(
            "LeftConnectionId",
            typeof(string),
            typeof(ConnectionLineCanvas),
            new PropertyMetadata(null, onConnectionIdChanged));

        public static readonly DependencyProperty TopConnectionIdProperty = DependencyProperty.RegisterAttached(
            "TopConnectionId",
            typeof(string),
            typeof(ConnectionLineCanvas),
            new PropertyMetadata(null, onConnectionIdChanged));

        public static readonly DependencyProperty RightConnectionIdProperty = DependencyProperty.RegisterAttached(
            "RightConnectionId",
            typeof(string),
            typeof(ConnectionLineCanvas),
            new PropertyMetadata(null, onConnectionIdChanged));

        public static readonly DependencyProperty BottomConnectionIdProperty = DependencyProperty.RegisterAttached(
            "BottomConnectionId",
            typeof(string),
            typeof(ConnectionLineCanvas),
            new PropertyMetadata(null, onConnectionIdChanged));

        /// <summary>
        /// The DependencyProperty object itself is part of every map key and is passed to
        /// ConnectionLine, so it records which side of the element an entry belongs to.
        /// </summary>
        public static readonly DependencyProperty CenterConnectionIdProperty = DependencyProperty.RegisterAttached(
            "CenterConnectionId",
            typeof(string),
            typeof(ConnectionLineCanvas),
            new PropertyMetadata(null, onConnectionIdChanged));

        /// <summary>
        /// Unlike the side ids, this is a plain property of the canvas. An entry matches a group
        /// name exactly, or by prefix when it ends in '*', so "tmp*" hides both "tmp" and "tmp2".
        /// Assigning a new list schedules a rebuild. Editing the same list in place does not change
        /// the property value, so it raises no callback.
        /// </summary>
        public static readonly DependencyProperty IgnoreConnectionIdsProperty =
            DependencyProperty.Register(
                nameof(IgnoreConnectionIds),
                typeof(IList<string>),
                typeof(ConnectionLineCanvas),
                new PropertyMetadata(null, onIgnoreConnectionIdsChanged));

        static ConnectionLineCanvas()
        {
            // With the DefaultStyleKey override, WPF looks up the theme style keyed by this type
            // rather than by Grid.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ConnectionLineCanvas),
                new FrameworkPropertyMetadata(typeof(ConnectionLineCanvas)));
        }

        public ConnectionLineCanvas()
        {
            // Each canvas has its own map. The static handlers reach it only through findParent
            // from a child element.
            this.ElementConnections =
                new Dictionary<KeyValuePair<FrameworkElement, DependencyProperty>, List<string>>();
        }

        public static string GetLeftConnectionId(DependencyObject obj)
        {
            return (string)obj.GetValue(LeftConnectionIdProperty);
        }

        public static void SetLeftConnectionId(DependencyObject obj, string value)
        {
            obj.SetValue(LeftConnectionIdProperty, value);
        }

        public static string GetTopConnectionId(DependencyObject obj)
        {
            return (string)obj.GetValue(TopConnectionIdProperty);
        }

        public static void SetTopConnectionId(DependencyObject obj, string value)
        {
            obj.SetValue(TopConnectionIdProperty, value);
        }

        public static string GetRightConnectionId(DependencyObject obj)
        {
            return (string)obj.GetValue(RightConnectionIdProperty);
        }

        public static void SetRightConnectionId(DependencyObject obj, string value)
        {
            obj.SetValue(RightConnectionIdProperty, value);
        }

        public static string GetBottomConnectionId(DependencyObject obj)
        {
            return (string)obj.GetValue(BottomConnectionIdProperty);
        }

        public static void SetBottomConnectionId(DependencyObject obj, string value)
        {
            obj.SetValue(BottomConnectionIdProperty, value);
        }

        public static string GetCenterConnectionId(DependencyObject obj)
        {
            return (string)obj.GetValue(CenterConnectionIdProperty);
        }

        public static void SetCenterConnectionId(DependencyObject obj, string value)
        {
            obj.SetValue(CenterConnectionIdProperty, value);
        }

        public IList<string> IgnoreConnectionIds
        {
            get { return (IList<string>)GetValue(IgnoreConnectionIdsProperty); }
            set { SetValue(IgnoreConnectionIdsProperty, value); }
        }

        /// <summary>
        /// KeyValuePair equality compares both the element and the property, so each side of an
        /// element has at most one entry list. Entries stay here while their element is hidden.
        /// updateLines leaves them out by checking IsVisible.
        /// </summary>
        private Dictionary<KeyValuePair<FrameworkElement, DependencyProperty>, List<string>> ElementConnections { get; set; }

        /// <summary>
        /// Three branches cover clearing, first setting and replacing a value. An element that is
        /// not yet loaded defers its work to frameworkElement_Loaded, because findParent walks the
        /// visual tree and may not reach the canvas before load.
        /// </summary>
        private static void onConnectionIdChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Senders that are not FrameworkElements are ignored.
            FrameworkElement frameworkElement = sender as FrameworkElement;

            if (frameworkElement != null)
            {
                // Clearing: the null new value makes updateElementConnections drop this side's
                // key, and visibility tracking is detached.
                if (args.OldValue != null && args.NewValue == null)
                {
                    if (frameworkElement.IsLoaded)
                    {
                        ConnectionLineCanvas connectionLineCanvas = findParent<ConnectionLineCanvas>(frameworkElement);

                        if (connectionLineCanvas != null)
                        {
                            connectionLineCanvas.updateElementConnections(frameworkElement, args.Property, args.NewValue as string);
                        }

                        frameworkElement.IsVisibleChanged -= FrameworkElement_IsVisibleChanged;
                    }
                    else
                    {
                        // The element is not loaded, so the Loaded handler attached by an earlier
                        // set is still pending. Detaching it cancels that deferred registration.
                        frameworkElement.Loaded -= frameworkElement_Loaded;
                    }
                }
                else if (args.OldValue == null && args.NewValue != null)
                {
                    if (frameworkElement.IsLoaded)
                    {
                        ConnectionLineCanvas connectionLineCanvas = findParent<ConnectionLineCanvas>(frameworkElement);

                        if (connectionLineCanvas != null)
                        {
                            connectionLineCanvas.updateElementConnections(frameworkElement, args.Property, args.NewValue as string);
                        }

                        frameworkElement.IsVisibleChanged += FrameworkElement_IsVisibleChanged;
                    }
                    else
                    {
                        frameworkElement.Loaded += frameworkElement_Loaded;
                    }
                }
                else if (args.OldValue != null && args.NewValue != null)
                {
                    if (frameworkElement.IsLoaded)
                    {
                        ConnectionLineCanvas connectionLineCanvas = findParent<ConnectionLineCanvas>(frameworkElement);

                        if (connectionLineCanvas != null)
                        {
                            connectionLineCanvas.updateElementConnections(frameworkElement, args.Property, args.NewValue as string);
                        }
                    }
                }
            }
        }

        private static void onIgnoreConnectionIdsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is ConnectionLineCanvas)
            {
                // DoWork only sleeps 10 ms on a pool thread and touches no data. updateLines runs
                // from RunWorkerCompleted, which a BackgroundWorker started on the UI thread
                // raises back on that thread.
                using (var backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += (s, a) =>
                    {
                        Thread.Sleep(10/*SLEEP*/);
                    };

                    backgroundWorker.RunWorkerCompleted += (s, a) =>
                    {
                        // Any exception thrown by updateLines is caught and discarded here.
                        try
                        {
                            ((ConnectionLineCanvas)sender).updateLines();
                        }
                        catch
                        {
                        }
                    };

                    backgroundWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Runs once per element: it detaches itself and then switches the element to visibility
        /// tracking.
        /// </summary>
        private static void frameworkElement_Loaded(object sender, EventArgs args)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;

            if (frameworkElement != null)
            {
                ((FrameworkElement)sender).Loaded -= frameworkElement_Loaded;
                frameworkElement.IsVisibleChanged += FrameworkElement_IsVisibleChanged;

                ConnectionLineCanvas connectionLineCanvas = findParent<ConnectionLineCanvas>(frameworkElement);

                // Reading all five getters registers every side in one pass, including sides set
                // before load. A null side with no existing key changes nothing and schedules
                // nothing.
                if (connectionLineCanvas != null)
                {
                    connectionLineCanvas.updateElementConnections(frameworkElement, ConnectionLineCanvas.LeftConnectionIdProperty, ConnectionLineCanvas.GetLeftConnectionId(frameworkElement));
                    connectionLineCanvas.updateElementConnections(frameworkElement, ConnectionLineCanvas.TopConnectionIdProperty, ConnectionLineCanvas.GetTopConnectionId(frameworkElement));
                    connectionLineCanvas.updateElementConnections(frameworkElement, ConnectionLineCanvas.RightConnectionIdProperty, ConnectionLineCanvas.GetRightConnectionId(frameworkElement));
                    connectionLineCanvas.updateElementConnections(frameworkElement, ConnectionLineCanvas.BottomConnectionIdProperty, ConnectionLineCanvas.GetBottomConnectionId(frameworkElement));
                    connectionLineCanvas.updateElementConnections(frameworkElement, ConnectionLineCanvas.CenterConnectionIdProperty, ConnectionLineCanvas.GetCenterConnectionId(frameworkElement));

                    // This rebuild is in addition to the ones updateElementConnections schedules
                    // for each changed side, so one load can queue several. Each reads the map as
                    // it is when it runs.
                    using (var backgroundWorker = new BackgroundWorker())
                    {
                        backgroundWorker.DoWork += (s, a) =>
                        {
                            Thread.Sleep(10/*SLEEP*/);
                        };

                        backgroundWorker.RunWorkerCompleted += (s, a) =>
                        {
                            try
                            {
                                connectionLineCanvas.updateLines();
                            }
                            catch
                            {
                            }
                        };

                        backgroundWorker.RunWorkerAsync();
                    }
                }
            }
        }

        private static void FrameworkElement_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;

            // Only becoming visible triggers work. When an element becomes hidden this handler
            // does nothing, and the element drops out through the IsVisible filter the next time a
            // rebuild runs.
            if (frameworkElement != null && frameworkElement.IsVisible)
            {
                ConnectionLineCanvas connectionLineCanvas = findParent<ConnectionLineCanvas>(frameworkElement);

                if (connectionLineCanvas != null)
                {
                    // All five sides are re-parsed because their values may have changed while the
                    // element was hidden.
                    connectionLineCanvas.updateElementConnections(frameworkElement, LeftConnectionIdProperty, GetLeftConnectionId(frameworkElement));
                    connectionLineCanvas.updateElementConnections(frameworkElement, TopConnectionIdProperty, GetTopConnectionId(frameworkElement));
                    connectionLineCanvas.updateElementConnections(frameworkElement, RightConnectionIdProperty, GetRightConnectionId(frameworkElement));
                    connectionLineCanvas.updateElementConnections(frameworkElement, BottomConnectionIdProperty, GetBottomConnectionId(frameworkElement));
                    connectionLineCanvas.updateElementConnections(frameworkElement, CenterConnectionIdProperty, GetCenterConnectionId(frameworkElement));

                    using (var backgroundWorker = new BackgroundWorker())
                    {
                        backgroundWorker.DoWork += (s, a) =>
                        {
                            Thread.Sleep(10/*SLEEP*/);
                        };

                        backgroundWorker.RunWorkerCompleted += (s, a) =>
                        {
                            try
                            {
                                connectionLineCanvas.updateLines();
                            }
                            catch
                            {
                            }
                        };

                        backgroundWorker.RunWorkerAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces one side's entries. Any existing key is removed first, then a non-empty value
        /// is split on ';' with empty pieces dropped, so "a|1;;b|2" becomes ["a|1", "b|2"]. A
        /// rebuild is queued only if a key was removed or added. Clearing a side that had no
        /// entries therefore costs nothing.
        /// </summary>
        private void updateElementConnections(FrameworkElement frameworkElement, DependencyProperty dependencyProperty, string connectionId)
        {
            var key = new KeyValuePair<FrameworkElement, DependencyProperty>(frameworkElement, dependencyProperty);

            bool isChanged = false;

            if (ElementConnections.ContainsKey(key))
            {
                ElementConnections.Remove(key);
                isChanged = true;
            }

            // A value made only of separators, such as ";;", still adds a key with an empty list
            // and counts as a change.
            if (!string.IsNullOrEmpty(connectionId))
            {
                ElementConnections.Add(key, new List<string>());

                connectionId.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList().ForEach(x => ElementConnections[key].Add(x));

                isChanged = true;
            }

            if (isChanged)
            {
                using (var backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += (s, a) =>
                    {
                        Thread.Sleep(10/*SLEEP*/);
                    };

                    backgroundWorker.RunWorkerCompleted += (s, a) =>
                    {
                        try
                        {
                            updateLines();
                        }
                        catch
                        {
                        }
                    };

                    backgroundWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Rebuilds the ConnectionLine children from ElementConnections. Entries from visible
        /// elements are flattened into (entry, key) pairs and grouped by the text before the first
        /// '|'. For example, "a|1" on one element and "a|2|4" on another both join group "a".
        /// </summary>
        private void updateLines()
        {
            var lineDataList = new List<LineData>();

            // A pair's position in its group follows dictionary enumeration order. That order, not
            // the numbers, decides which point becomes a line's start.
            foreach (var connectionGroup in
                ElementConnections
                    .Where(x => x.Key.Key.IsVisible)
                    .SelectMany(x => x.Value.Select(y => new KeyValuePair<string, KeyValuePair<FrameworkElement, DependencyProperty>>(y, x.Key)))
                    .GroupBy(x => x.Key.Split('|').First()))
            {
                // A null list means nothing is ignored.
                if (IgnoreConnectionIds != null)
                {
                    if (IgnoreConnectionIds.Contains(connectionGroup.Key))
                    {
                        continue;
                    }

                    // The trailing '*' is cut off and the rest is used as a prefix, so "*" on its
                    // own ignores every group.
                    if (IgnoreConnectionIds.Where(x => x.EndsWith("*")).Any(x => connectionGroup.Key.StartsWith(x.Substring(0, x.Length - 1))))
                    {
                        continue;
                    }
                }

                // Each entry is paired with every entry after it in the group. A group of n
                // entries therefore yields n(n-1)/2 candidate lines, for example 3 candidates from
                // 3 entries.
                foreach (var firstPair in connectionGroup)
                {
                    var lineDataListForGroup = 
                        connectionGroup.Skip(connectionGroup.ToList().IndexOf(firstPair) + 1)
                            .Select(
                                secondPair => new LineData(
                                    new PointData(
                                        firstPair.Value.Key, 
                                        firstPair.Value.Value,
                                        firstPair.Key),
                                    new PointData(
                                        secondPair.Value.Key,
                                        secondPair.Value.Value,
                                        secondPair.Key)))
                                .ToList();

                   var filteredLineDataListForGroup = new List<LineData>();

                   foreach (LineData groupLineData in lineDataListForGroup)
                   {
                       // This is the smallest number above the line's lower number among all
                       // points of the group, or 0 when no such number exists. For example,
                       // with a start at 1 and partners at 2 and 3, lines 1-2 and 1-3 both give 2,
                       // so only 1-2 is kept. If every point is unnumbered (0), no number is above
                       // 0, so the result is 0 and every 0-0 line is kept.
                       int highestOrder = 
                            connectionGroup.Select(x => new PointData(x.Value.Key, x.Value.Value, x.Key))
                                .Select(x => x.Number)
                                .OrderBy(x => x)
                                .Where(x => x > groupLineData.Points.Select(y => y.Number).OrderBy(y => y).First()).FirstOrDefault();

                        // A line is kept only when its higher number equals that next number. With
                        // numbers 1, 1 and 2, the 1-1 line is dropped because the next number
                        // above 1 is 2, while both 1-2 lines are kept. When the group has no
                        // number above the line's lower one, the target is 0, so a 2-2 line with
                        // nothing above it is dropped.
                        if (groupLineData.Points.Select(x => x.Number).OrderBy(x => x).Last() == highestOrder)
                        {
                            filteredLineDataListForGroup.Add(groupLineData);
                        }
                   }

                   lineDataList.AddRange(filteredLineDataListForGroup);
                }
            }

            // This list starts as a snapshot of the existing lines. Every matched line is taken
            // out of it, so whatever remains afterwards is no longer wanted.
            var connectionLineList = InternalChildren.OfType<ConnectionLine>().ToList();

            foreach (LineData lineData in lineDataList)
            {
                // Matching is directional and ignores Offset and GroupNames. A reversed pair
                // creates a new line, and an existing line with the same ends is kept as it is
                // even if those values now differ.
                var connectionLine =
                    connectionLineList.FirstOrDefault(
                        x =>
                        x.StartElement == lineData.Points.First().FrameworkElement &&
                        x.StartProperty == lineData.Points.First().DependencyProperty &&
                        x.EndElement == lineData.Points.Last().FrameworkElement &&
                        x.EndProperty == lineData.Points.Last().DependencyProperty);

                if (connectionLine != null)
                {
                    connectionLineList.Remove(connectionLine);
                }
                else
                {
                    // Each new line receives this canvas plus the element, side property, offset
                    // and group names of both endpoints.
                    InternalChildren.Add(new ConnectionLine(
                        this,
                        lineData.Points.First().FrameworkElement, 
                        lineData.Points.First().DependencyProperty,
                        lineData.Points.First().Offset,
                        lineData.Points.First().GroupNames,
                        lineData.Points.Last().FrameworkElement, 
                        lineData.Points.Last().DependencyProperty,
                        lineData.Points.Last().Offset,
                        lineData.Points.Last().GroupNames));
                }
            }

            // Lines left unmatched are removed last, after all additions.
            connectionLineList.ForEach(x => InternalChildren.Remove(x));
        }

        /// <summary>
        /// Walks up the visual tree one parent at a time and returns the nearest ancestor of type
        /// T. It returns null when the start object is null or the root is reached. The start
        /// object itself is never tested, only its ancestors.
        /// </summary>
        private static T findParent<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            var parent = dependencyObject == null ? null : VisualTreeHelper.GetParent(dependencyObject);
            return parent != null ? (parent as T) ?? findParent<T>(parent) : default(T);
        }

        #region Internal items

        /// <summary>
        /// A two-point line. updateLines relies on Points.First() being the start and Points.Last()
        /// the end, both when matching and when creating ConnectionLine children.
        /// </summary>
        internal class LineData
        {
            internal LineData(PointData startPoint, PointData endPoint)
            {
                this.Points = new List<PointData>
                {
                    startPoint,
                    endPoint,
                };
            }

            internal List<PointData> Points { get; private set; }
        }

        internal class PointData
        {
            private readonly int _hashCode;

            /// <summary>
            /// The id is split on '|'. The first segment is the group name and is not stored. The
            /// second gives Number, the third Offset and the fourth GroupNames, and any later
            /// segments are ignored. "a|2|5|x" gives Number 2, Offset 5 and GroupNames "x". For "a"
            /// or "a|z", Number stays 0 and Offset and GroupNames stay null.
            /// </summary>
            internal PointData(FrameworkElement frameworkElement, DependencyProperty dependencyProperty, string id)
            {
                this.FrameworkElement = frameworkElement;
                this.DependencyProperty = dependencyProperty;

                if (id != null)
                {
                    int offset;

                    if (id.Split(new[] { '|' }).Skip(1).FirstOrDefault() != null && int.TryParse(id.Split(new[] { '|' }).Skip(1)
                        .First(), out offset))
                    {
                        this.Number = offset;
                    }

                    int internalOffset;

                    if (id.Split(new[] { '|' }).Skip(2).FirstOrDefault() != null && int.TryParse(id.Split(new[] { '|' }).Skip(2)
                        .First(), out internalOffset))
                    {
                        this.Offset = internalOffset;
                    }

                    if (id.Split(new[] { '|' }).Skip(3).FirstOrDefault() != null)
                    {
                        this.GroupNames = id.Split(new[] { '|' }).Skip(3).FirstOrDefault();
                    }
                }

                // The hash is fixed at construction from the same two fields Equals compares.
                // frameworkElement and dependencyProperty must be non-null to reach this point
                // without an exception.
                this._hashCode = this.FrameworkElement.GetHashCode() ^ this.DependencyProperty.GetHashCode();
            }

            internal FrameworkElement FrameworkElement { get; private set; }
            internal DependencyProperty DependencyProperty { get; private set; }
            /// <summary>
            /// Nullable, so a missing or unparsable offset stays distinguishable from an explicit
            /// 0.
            /// </summary>
            internal int? Offset { get; private set; }
            /// <summary>
            /// Not nullable, so an unnumbered entry reads as 0, which the consecutive-number filter
            /// in updateLines treats as the lowest value.
            /// </summary>
            internal int Number { get; private set; }
            internal string GroupNames { get; private set; }

            /// <summary>
            /// Number, Offset and GroupNames are ignored, so any two entries on the same side of
            /// the same element compare equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as PointData;
                return other != null &&
                       this.FrameworkElement == other.FrameworkElement &&
                       this.DependencyProperty == other.DependencyProperty;
            }

            public override int GetHashCode()
            {
                return this._hashCode;
            }
        }

        #endregion
    }
}
