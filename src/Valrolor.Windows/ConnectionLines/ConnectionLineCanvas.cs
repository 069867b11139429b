using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Valrolor.Windows.ConnectionLines
{
    /// <summary>
    /// Class which acts as canvas for connection lines. 
    /// </summary>
    public class ConnectionLineCanvas : Grid
    {
        /// <summary>
        /// <see cref="DependencyProperty"/> used to get the left connection id of an element
        /// </summary>
        public static readonly DependencyProperty LeftConnectionIdProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> used to get the top connection id of an element
        /// </summary>
        public static readonly DependencyProperty TopConnectionIdProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> used to get the right connection id of an element
        /// </summary>
        public static readonly DependencyProperty RightConnectionIdProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> used to get the bottom connection id of an element
        /// </summary>
        public static readonly DependencyProperty BottomConnectionIdProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> used to get the center connection id of an element
        /// </summary>
        public static readonly DependencyProperty CenterConnectionIdProperty;

        /// <summary>
        /// <see cref="DependencyProperty"/> used to get the connections that should be ignored
        /// </summary>
        public static readonly DependencyProperty IgnoreConnectionIdsProperty;

        /// <summary>
        /// Static constructors, registers <see cref="LeftConnectionIdProperty"/>, <see cref="TopConnectionIdProperty"/>, 
        /// <see cref="RightConnectionIdProperty"/>, <see cref="BottomConnectionIdProperty"/> and <see cref="CenterConnectionIdProperty"/> with 
        /// <see cref="onConnectionIdChanged"/> as the change handler, registers <see cref="IgnoreConnectionIdsProperty"/> with 
        /// <see cref="onIgnoreConnectionIdsChanged"/> as the change handler and overrides the default style key to name it correctly
        /// </summary>
        static ConnectionLineCanvas()
        {
            // A null default means the side has no id; changing a side back to null is handled as
            // removal.
            LeftConnectionIdProperty = DependencyProperty.RegisterAttached("LeftConnectionId", typeof(String), typeof(ConnectionLineCanvas), new PropertyMetadata(null, onConnectionIdChanged));
            TopConnectionIdProperty = DependencyProperty.RegisterAttached("TopConnectionId", typeof(String), typeof(ConnectionLineCanvas), new PropertyMetadata(null, onConnectionIdChanged));
            RightConnectionIdProperty = DependencyProperty.RegisterAttached("RightConnectionId", typeof(String), typeof(ConnectionLineCanvas), new PropertyMetadata(null, onConnectionIdChanged));
            BottomConnectionIdProperty = DependencyProperty.RegisterAttached("BottomConnectionId", typeof(String), typeof(ConnectionLineCanvas), new PropertyMetadata(null, onConnectionIdChanged));
            CenterConnectionIdProperty = DependencyProperty.RegisterAttached("CenterConnectionId", typeof(String), typeof(ConnectionLineCanvas), new PropertyMetadata(null, onConnectionIdChanged));
            // This is an ordinary property on the canvas, unlike the five attached ids. The
            // callback fires only when a different list is assigned; adding to or removing from
            // the same list in place does not redraw.
            IgnoreConnectionIdsProperty = DependencyProperty.Register("IgnoreConnectionIds", typeof(IList<String>), typeof(ConnectionLineCanvas), new PropertyMetadata(null, onIgnoreConnectionIdsChanged));
            // Style lookups use this type as the key instead of Grid.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionLineCanvas), new FrameworkPropertyMetadata(typeof(ConnectionLineCanvas)));
        }

        /// <summary>
        /// Class which acts as canvas for connection lines. Initializes the dictionary which is then filled with the necessary data
        /// </summary>
        public ConnectionLineCanvas()
        {
            // Keyed by element and side, so each side of an element holds at most one entry, which
            // is replaced as a whole on every change.
            ElementConnections = new Dictionary<KeyValuePair<FrameworkElement, DependencyProperty>, List<String>>();
        }

        public static String GetLeftConnectionId(DependencyObject obj)
        {
            return (String)obj.GetValue(LeftConnectionIdProperty);
        }

        public static void SetLeftConnectionId(DependencyObject obj, String value)
        {
            obj.SetValue(LeftConnectionIdProperty, value);
        }

        public static String GetTopConnectionId(DependencyObject obj)
        {
            return (String)obj.GetValue(TopConnectionIdProperty);
        }

        public static void SetTopConnectionId(DependencyObject obj, String value)
        {
            obj.SetValue(TopConnectionIdProperty, value);
        }

        public static String GetRightConnectionId(DependencyObject obj)
        {
            return (String)obj.GetValue(RightConnectionIdProperty);
        }

        public static void SetRightConnectionId(DependencyObject obj, String value)
        {
            obj.SetValue(RightConnectionIdProperty, value);
        }

        public static String GetBottomConnectionId(DependencyObject obj)
        {
            return (String)obj.GetValue(BottomConnectionIdProperty);
        }

        public static void SetBottomConnectionId(DependencyObject obj, String value)
        {
            obj.SetValue(BottomConnectionIdProperty, value);
        }

        public static String GetCenterConnectionId(DependencyObject obj)
        {
            return (String)obj.GetValue(CenterConnectionIdProperty);
        }

        public static void SetCenterConnectionId(DependencyObject obj, String value)
        {
            obj.SetValue(CenterConnectionIdProperty, value);
        }

        /// <summary>
        /// Gets or sets the list of connection ids that should be ignored
        /// </summary>
        public IList<String> IgnoreConnectionIds
        {
            get { return (IList<String>)GetValue(IgnoreConnectionIdsProperty); }
            set { SetValue(IgnoreConnectionIdsProperty, value); }
        }

        /// <summary>
        /// Gets or sets a dictionary of elements and the connection ids added to them
        /// </summary>
        private Dictionary<KeyValuePair<FrameworkElement, DependencyProperty>, List<String>> ElementConnections { get; set; }

        /// <summary>
        /// Method for handling the changing of connection ids. Searches for a parent of the dependency object of the type <see cref="ConnectionLineCanvas"/>
        /// and updates it's element connections if that connection line canvas exists. The value null is interpreted as the removal of a connection id and
        /// anything not null is interpreted as the alteration of the connection id
        /// </summary>
        /// <param name="sender">The element to which the id was attached</param>
        /// <param name="args">The data belonging to the changed connection id</param>
        private static void onConnectionIdChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;

            if (frameworkElement != null)
            {
                ///Connection id is removed
                if (args.OldValue != null && args.NewValue == null)
                {
                    // Before loading, the element has no visual parent to search from, so the work
                    // is left to the Loaded handler, which reads all five sides at once.
                    if (frameworkElement.IsLoaded)
                    {
                        ConnectionLineCanvas connectionLineCanvas = findParent<ConnectionLineCanvas>(frameworkElement);
                        if (connectionLineCanvas != null)
                            connectionLineCanvas.updateElementConnections(frameworkElement, args.Property, args.NewValue as String);
                        // Once the id is gone, visibility changes of this element no longer
                        // trigger redraws.
                        frameworkElement.IsVisibleChanged -= FrameworkElement_IsVisibleChanged;
                    }
                    else
                    {
                        // This drops the Loaded subscription made when the id was added before
                        // loading; removing a handler that was never added does nothing.
                        frameworkElement.Loaded -= frameworkElement_Loaded;
                    }
                }

                ///Connection id is added
                else if (args.OldValue == null && args.NewValue != null)
                {
                    if (frameworkElement.IsLoaded)
                    {
                        ConnectionLineCanvas connectionLineCanvas = findParent<ConnectionLineCanvas>(frameworkElement);
                        if (connectionLineCanvas != null)
                            connectionLineCanvas.updateElementConnections(frameworkElement, args.Property, args.NewValue as String);
                        frameworkElement.IsVisibleChanged += FrameworkElement_IsVisibleChanged;
                    }
                    else
                    {
                        // The Loaded handler reads all five sides, so one subscription covers ids
                        // set on any side before loading.
                        frameworkElement.Loaded += frameworkElement_Loaded;
                    }
                }

                ///Connection id is changed
                else if (args.OldValue != null && args.NewValue != null && frameworkElement.IsLoaded)
                {
                    // Reached only for loaded elements; an element not yet loaded picks up its
                    // current value in the Loaded handler.
                    ConnectionLineCanvas connectionLineCanvas = findParent<ConnectionLineCanvas>(frameworkElement);
                    if (connectionLineCanvas != null)
                        connectionLineCanvas.updateElementConnections(frameworkElement, args.Property, args.NewValue as String);
                }
            }
        }

        /// <summary>
        /// Method for handling the changing of the list of connection ids that should be ignored. Running a background worker which on completion
        /// calls the <see cref="updateLines"/> method
        /// </summary>
        /// <param name="sender">The object the list is attached to (<see cref="ConnectionLineCanvas"/>)</param>
        /// <param name="args">The data belonging to the changed list</param>
        private static void onIgnoreConnectionIdsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is ConnectionLineCanvas)
            {
                // Same deferred updateLines as in updateElementConnections, for the canvas whose
                // ignore list changed.
                using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += (s, a) => System.Threading.Thread.Sleep(10);
                    backgroundWorker.RunWorkerCompleted += (s, a) =>
                    {
                        try
                        {
                            (sender as ConnectionLineCanvas).updateLines();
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
        /// Method for handling the loading of an element. Removes the loaded handler, adds a <see cref="UIElement.IsVisibleChanged"/>-event handler,
        /// searches for a parent of the type <see cref="ConnectionLineCanvas"/> and then updates the connections of the element. After that runs a background 
        /// worker which on completion calls the <see cref="updateLines"/> method.
        /// </summary>
        /// <param name="sender">Ths element that got loaded</param>
        /// <param name="args">The data belonging to the event</param>
        private static void frameworkElement_Loaded(object sender, System.EventArgs args)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;

            if (frameworkElement != null)
            {
                //remove the loaded event handler
                (sender as FrameworkElement).Loaded -= frameworkElement_Loaded;

                // The handler has removed itself above, so it runs once per subscription; from
                // here on, visibility changes drive updates for this element.
                frameworkElement.IsVisibleChanged += FrameworkElement_IsVisibleChanged;

                ConnectionLineCanvas connectionLineCanvas = findParent<ConnectionLineCanvas>(frameworkElement);

                if (connectionLineCanvas != null)
                {
                    connectionLineCanvas.updateElementConnections(frameworkElement, LeftConnectionIdProperty, GetLeftConnectionId(frameworkElement));
                    connectionLineCanvas.updateElementConnections(frameworkElement, TopConnectionIdProperty, GetTopConnectionId(frameworkElement));
                    connectionLineCanvas.updateElementConnections(frameworkElement, RightConnectionIdProperty, GetRightConnectionId(frameworkElement));
                    connectionLineCanvas.updateElementConnections(frameworkElement, BottomConnectionIdProperty, GetBottomConnectionId(frameworkElement));
                    connectionLineCanvas.updateElementConnections(frameworkElement, CenterConnectionIdProperty, GetCenterConnectionId(frameworkElement));

                    // The five update calls above may already have scheduled redraws; this one
                    // covers an element whose sides had no entries before.
                    using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                    {
                        backgroundWorker.DoWork += (s, a) => System.Threading.Thread.Sleep(10);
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
        /// Method for handling the visibility change of a <see cref="FrameworkElement"/>. If the element is visible it searches for a parent of the type 
        /// <see cref="ConnectionLineCanvas"/> and updates the connection of the element. After that running a background 
        /// worker which on completion calls the <see cref="updateLines"/> method.
        /// </summary>
        /// <param name="sender">The element whose visibility changed</param>
        /// <param name="args">The data belonging to the event</param>
        private static void FrameworkElement_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;

            // Only the change to visible is handled here. Re-reading the five sides replaces each
            // entry and schedules a redraw, so the lines of an element that reappears are rebuilt.
            if (frameworkElement != null && frameworkElement.IsVisible)
            {
                ConnectionLineCanvas connectionLineCanvas = findParent<ConnectionLineCanvas>(frameworkElement);

                if (connectionLineCanvas != null)
                {
                    connectionLineCanvas.updateElementConnections(frameworkElement, LeftConnectionIdProperty, GetLeftConnectionId(frameworkElement));
                    connectionLineCanvas.updateElementConnections(frameworkElement, TopConnectionIdProperty, GetTopConnectionId(frameworkElement));
                    connectionLineCanvas.updateElementConnections(frameworkElement, RightConnectionIdProperty, GetRightConnectionId(frameworkElement));
                    connectionLineCanvas.updateElementConnections(frameworkElement, BottomConnectionIdProperty, GetBottomConnectionId(frameworkElement));
                    connectionLineCanvas.updateElementConnections(frameworkElement, CenterConnectionIdProperty, GetCenterConnectionId(frameworkElement));

                    using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                    {
                        backgroundWorker.DoWork += (s, a) => System.Threading.Thread.Sleep(10);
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
        /// The new connectionId is split into subparts and reformatted back into a list. Then the dictionary entry to which the element belongs to is overwritten with that list.
        /// If the connectionId is null the dictionary entry is removed.
        /// </summary>
        /// <param name="frameworkElement">Element to which the id belongs to</param>
        /// <param name="dependencyProperty">Id type (left, top, right, bottom or center)</param>
        /// <param name="connectionId">New connectionId (can be null as well)</param>
        private void updateElementConnections(FrameworkElement frameworkElement, DependencyProperty dependencyProperty, String connectionId)
        {
            KeyValuePair<FrameworkElement, DependencyProperty> key = new KeyValuePair<FrameworkElement, DependencyProperty>(frameworkElement, dependencyProperty);
            Boolean updated = false;

            // An existing entry counts as an update even when the same ids are set again, so
            // re-reading an element's sides always schedules a redraw.
            if (ElementConnections.ContainsKey(key))
            {
                ElementConnections.Remove(key);
                updated = true;
            }
            // An empty string is treated like null, so the entry stays removed.
            if (!String.IsNullOrEmpty(connectionId))
            {
                ElementConnections.Add(key, new List<String>());
                // Ids are separated by ';' and empty parts are dropped, so "A|1;B|2" gives two ids
                // on the same side and "A|1;;" gives one.
                connectionId.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList().ForEach(x => ElementConnections[key].Add(x));
                updated = true;
            }

            if (updated)
            {
                // The worker only waits 10 ms. RunWorkerCompleted is raised through the
                // synchronization context captured when the worker started, so updateLines runs on
                // the UI thread after the current change has been handled. Several changes in a
                // row each schedule their own run. Because updateLines compares against the lines
                // already present, a repeat run adds no duplicates. Exceptions from updateLines
                // are discarded.
                using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += (s, a) => System.Threading.Thread.Sleep(10);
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
        /// Updates the lines in two steps: first all lines are calculated and stored in a list then all existing lines are questioned and if a calculated line does not exist it gets added
        /// to the canvas and all existing lines which are not in the calculated list are getting removed.
        /// </summary>
        private void updateLines()
        {
            ///Calculated lines list which will be filled with data
            List<LineData> newLineDatas = new List<LineData>();

            ///LinqExtension notation is used to fill this list: 
            ///1) The dictionary is filtered by the visibility of the connected element (if an element is collapsed or hidden it also hides all connection lines)
            ///   and then ungrouped into a list with each connection id added to a framework element
            ///2) This list is grouped by the group name (the first part of the connection id)
            ///3) For each group the line datas from each element to all following elements are computed and only the lines which connect
            ///   an element with the next higher number of the group are kept
            var connectionGroups = ElementConnections
                .Where(x => x.Key.Key.IsVisible)
                .SelectMany(x => x.Value.Select(y => new KeyValuePair<String, KeyValuePair<FrameworkElement, DependencyProperty>>(y, x.Key)))
                .GroupBy(x => x.Key.Split('|').First());

            // The group key is the text before the first '|' of each id; an id without '|' is its
            // own group name. Ignored groups add nothing here, so their existing lines are removed
            // at the end.
            foreach (var connectionGroup in connectionGroups)
            {
                if (IgnoreConnectionIds != null)
                {
                    if (IgnoreConnectionIds.Contains(connectionGroup.Key))
                        continue;

                    // Entries ending in '*' match by prefix: "Flow*" skips the groups "Flow" and
                    // "FlowA", and "*" alone skips every group. Entries without '*' are matched
                    // against the whole group name only.
                    if (IgnoreConnectionIds.Where(x => x.EndsWith("*")).Any(x => connectionGroup.Key.StartsWith(x.Substring(0, x.Length - 1))))
                        continue;
                }

                // Each point is paired only with points after it in the order the grouping yields
                // them, so every pair is considered once. The start of a line is the earlier point
                // in that order, not the lower number.
                foreach (var firstPair in connectionGroup)
                {
                    var groupLineDatas = connectionGroup
                        .Skip(connectionGroup.ToList().IndexOf(firstPair) + 1)
                        .Select(secondPair => new LineData(new PointData(firstPair.Value.Key, firstPair.Value.Value, firstPair.Key), new PointData(secondPair.Value.Key, secondPair.Value.Value, secondPair.Key)))
                        .ToList();

                    List<LineData> filteredGroupLineDatas = new List<LineData>();

                    foreach (var groupLineData in groupLineDatas)
                    {
                        ///The next number above the lower number of the current line, taken from all points of the group
                        Int32 nextNumber = connectionGroup.Select(x => new PointData(x.Value.Key, x.Value.Value, x.Key).Number).OrderBy(x => x).FirstOrDefault(x => x > groupLineData.Points.Select(y => y.Number).OrderBy(y => y).First());

                        ///Only lines ending at that next number are kept
                        if (groupLineData.Points.Select(x => x.Number).OrderBy(x => x).Last() == nextNumber)
                        {
                            filteredGroupLineDatas.Add(groupLineData);
                        }
                    }
                    newLineDatas.AddRange(filteredGroupLineDatas);
                }
            }

            ///Question all already existing lines (<see cref="ConnectionLine"/>)
            var existingLines = InternalChildren.OfType<ConnectionLine>().ToList();

            // An existing line is reused only when start element, start side, end element and end
            // side all match in that order. Offset and group names are not compared, and the same
            // pair with start and end swapped counts as a different line.
            foreach (var lineData in newLineDatas)
            {
                ///Searches an existing line with the same start and end points
                var existingConnectionLine = existingLines.FirstOrDefault(x =>
                    x.StartElement == lineData.Points.First().FrameworkElement &&
                    x.StartProperty == lineData.Points.First().DependencyProperty &&
                    x.EndElement == lineData.Points.Last().FrameworkElement &&
                    x.EndProperty == lineData.Points.Last().DependencyProperty);

                ///If a calculated pair of points exists as a line it is removed from the existing lines list
                if (existingConnectionLine != null)
                {
                    existingLines.Remove(existingConnectionLine);
                }
                ///If it does not exist as a line it instantiates a new <see cref="ConnectionLine"/> and adds it to the canvas
                else
                {
                    InternalChildren.Add(new ConnectionLine(this, lineData.Points.First().FrameworkElement, lineData.Points.First().DependencyProperty, lineData.Points.First().Offset, lineData.Points.First().GroupNames, lineData.Points.Last().FrameworkElement, lineData.Points.Last().DependencyProperty, lineData.Points.Last().Offset, lineData.Points.Last().GroupNames));
                }
            }

            ///All existing lines which were not calculated get removed from the canvas.
            existingLines.ForEach(x => InternalChildren.Remove(x));
        }

        /// <summary>
        /// Searches the visual tree upwards for the first parent of the given type
        /// </summary>
        /// <typeparam name="T">The type of the parent</typeparam>
        /// <param name="dependencyObject">The object to start the search from</param>
        /// <returns>The found parent or null</returns>
        private static T findParent<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            // The search starts at the visual parent, so the element itself is never returned.
            // With nested canvases the nearest one wins, and null comes back for an element
            // outside any canvas or not yet in the visual tree.
            DependencyObject parent = dependencyObject != null ? VisualTreeHelper.GetParent(dependencyObject) : null;

            if (parent == null)
                return null;

            return parent as T ?? findParent<T>(parent);
        }

        /// <summary>
        /// Class that takes the point data and stores all necessary values to display lines
        /// </summary>
        internal class LineData
        {
            /// <summary>
            /// Constructor taking two <see cref="PointData"/>-instances and puts them into a list
            /// </summary>
            /// <param name="startPoint">Data of the starting point</param>
            /// <param name="endPoint">Data of the ending point</param>
            internal LineData(PointData startPoint, PointData endPoint)
            {
                // Points always holds exactly two entries with the start first; updateLines relies
                // on First and Last being start and end.
                Points = new List<PointData>() { startPoint, endPoint };
            }

            /// <summary>
            /// Gets the list <see cref="PointData"/>-instances
            /// </summary>
            internal List<PointData> Points { get; private set; }
        }

        /// <summary>
        /// Class that takes one point of the connection and stores framework element, dependency property and offset. 
        /// Also calculates a hash code to ease comparisement of equality.
        /// </summary>
        internal class PointData
        {
            /// <summary>
            /// The hash code
            /// </summary>
            private readonly Int32 _hashCode;

            /// <summary>
            /// Constructor taking the framework element, the dependency property and a string id to initialize/split/parse into the right values.
            /// Also calculates the hash code of the given parameters.
            /// </summary>
            /// <param name="frameworkElement">The element the id is attached to</param>
            /// <param name="dependencyProperty">The id type (left, top, right, bottom or center)</param>
            /// <param name="id">The connection id</param>
            internal PointData(FrameworkElement frameworkElement, DependencyProperty dependencyProperty, String id)
            {
                FrameworkElement = frameworkElement;
                DependencyProperty = dependencyProperty;

                if (id != null)
                {
                    Int32 number;
                    // Ids are split on '|': part 0 is the group, part 1 the number, part 2 the
                    // offset and part 3 the group names, and later parts are ignored. For example,
                    // "Flow|3|10|x" gives Number 3, Offset 10 and GroupNames "x". A missing or
                    // non-numeric number leaves Number at 0, and a missing or non-numeric offset
                    // leaves Offset null.
                    if (id.Split('|').Skip(1).FirstOrDefault() != null && Int32.TryParse(id.Split('|').Skip(1).First(), out number))
                        Number = number;

                    Int32 offset;
                    if (id.Split('|').Skip(2).FirstOrDefault() != null && Int32.TryParse(id.Split('|').Skip(2).First(), out offset))
                        Offset = offset;

                    if (id.Split('|').Skip(3).FirstOrDefault() != null)
                        GroupNames = id.Split('|').Skip(3).FirstOrDefault();
                }

                // Hash and Equals use only element and side, so points built from different ids on
                // the same side are equal; Number and Offset are not part of identity.
                _hashCode = FrameworkElement.GetHashCode() ^ DependencyProperty.GetHashCode();
            }

            /// <summary>
            /// Gets the framework element of the point
            /// </summary>
            internal FrameworkElement FrameworkElement { get; private set; }

            /// <summary>
            /// Gets the dependency property of the point
            /// </summary>
            internal DependencyProperty DependencyProperty { get; private set; }

            /// <summary>
            /// Gets the offset of the point
            /// </summary>
            internal Int32? Offset { get; private set; }

            /// <summary>
            /// Gets the number of the point
            /// </summary>
            internal Int32 Number { get; private set; }

            /// <summary>
            /// Gets the group names of the point
            /// </summary>
            internal String GroupNames { get; private set; }

            /// <summary>
            /// Method for checking the equality of two instances of <see cref="PointData"/> by comparing the framework element and the dependency property 
            /// of both instances.
            /// </summary>
            /// <param name="obj">The object to check</param>
            /// <returns>True if both points have the same framework element and the same dependency property else false</returns>
            public override Boolean Equals(object obj)
            {
                PointData otherPointData = obj as PointData;
                return otherPointData != null && FrameworkElement == otherPointData.FrameworkElement && DependencyProperty == otherPointData.DependencyProperty;
            }

            /// <summary>
            /// Method returning the <see cref="_hashCode"/>
            /// </summary>
            /// <returns>The hash code</returns>
            public override Int32 GetHashCode()
            {
                return _hashCode;
            }
        }
    }
}
