/*
 * Lets elements share a hover state by group name: every element whose GroupNames lists a group
 * gets IsMouseOverGroup set whenever a trigger element in that group changes its IsMouseOver.
 * Group membership is kept in a static name-to-elements dictionary, which the GroupNames change
 * callback updates. IsTriggerElement subscribes the element's IsMouseOver changes to one shared
 * handler. That handler reads the trigger's own group names at event time and pushes its hover
 * value to every member of those groups, including the trigger when it is listed.
 */
using Valrolor.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using static System.Windows.DependencyProperty;

namespace Valrolor.Windows.Services
{
    public class MouseGroupService : DependencyObject
    {
        public static readonly DependencyProperty GroupNamesProperty =
            RegisterAttached("GroupNames", typeof(string), typeof(MouseGroupService), new PropertyMetadata(null,
                (s, a) =>
                {
                    if (s is FrameworkElement)
                    {
                        if (a.OldValue != null)
                        {
                            // Names are split on commas with empty parts dropped and no trimming,
                            // so "a,,b" gives a and b while "a, b" gives a and " b". Example:
                            // changing "a,b" to "b,c" removes the element from a and b, then adds
                            // it to b and c.
                            foreach (var n in (a.OldValue.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)))
                            {
                                if (MouseGroups.ContainsKey(n) && MouseGroups[n].Contains(s as FrameworkElement))
                                {
                                    MouseGroups[n].Remove(s as FrameworkElement);
                                    // A group left with no members is removed from the dictionary.
                                    if (!MouseGroups[n].Any())
                                    {
                                        MouseGroups.Remove(n);
                                    }
                                }
                            }
                        }
                        if (a.NewValue != null)
                        {
                            foreach (var n in (a.NewValue.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)))
                            {
                                if (!MouseGroups.ContainsKey(n))
                                {
                                    MouseGroups.Add(n, new List<FrameworkElement>());
                                }
                                // The element is added only once per group, even when a name
                                // repeats as in "a,a".
                                if (!MouseGroups[n].Contains(s as FrameworkElement))
                                {
                                    MouseGroups[n].Add(s as FrameworkElement);
                                }
                            }
                        }
                    }
                })
            );

        private static EventHandler _onIsTriggerElementEventHandler = (s, a) =>
        {
            // Group names are read when the event fires; an element without GroupNames yields an
            // empty array and nothing is set.
            foreach (var g in GetGroupNames(s as FrameworkElement)?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0])
            {
                if (MouseGroups.ContainsKey(g))
                {
                    // Every member, including the trigger if it is listed, takes the trigger's
                    // current IsMouseOver; with two triggers in one group, the last change wins.
                    MouseGroups[g].ForEach(x => SetIsMouseOverGroup(x, (s as FrameworkElement).IsMouseOver));
                }
            }
        };

        public static readonly DependencyProperty IsTriggerElementProperty =
            RegisterAttached("IsTriggerElement", typeof(bool), typeof(MouseGroupService), new PropertyMetadata(false,
                (s, a) =>
                {
                    if (s is FrameworkElement)
                    {
                        // The callback runs only when the value changes, so true adds the shared
                        // handler once and false removes it; using one static delegate is what
                        // lets RemoveValueChanged find it.
                        if (GetIsTriggerElement(s))
                        {
                            var d = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(UIElement.IsMouseOverProperty, typeof(UIElement));
                            if (d != null)
                            {
                                d.AddValueChanged(s, _onIsTriggerElementEventHandler);
                            }
                        }
                        else
                        {
                            var d = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(UIElement.IsMouseOverProperty, typeof(UIElement));
                            if (d != null)
                            {
                                d.RemoveValueChanged(s, _onIsTriggerElementEventHandler);
                            }
                        }
                    }
                })
            );

        public static readonly DependencyProperty IsMouseOverGroupProperty =
            RegisterAttached("IsMouseOverGroup", typeof(bool), typeof(MouseGroupService), new PropertyMetadata(false));

        /// <summary>
        /// An element stays in a group's list until its GroupNames changes to drop that group.
        /// </summary>
        private static Dictionary<string, List<FrameworkElement>> MouseGroups { get; } = new Dictionary<string, List<FrameworkElement>>();

        public static string GetGroupNames(DependencyObject obj)
        {
            return (string)obj.GetValue(GroupNamesProperty);
        }

        public static void SetGroupNames(DependencyObject obj, string value)
        {
            obj.SetValue(GroupNamesProperty, value);
        }

        public static bool GetIsTriggerElement(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsTriggerElementProperty);
        }

        public static void SetIsTriggerElement(DependencyObject obj, bool value)
        {
            obj.SetValue(IsTriggerElementProperty, value);
        }

        public static bool GetIsMouseOverGroup(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsMouseOverGroupProperty);
        }

        public static void SetIsMouseOverGroup(DependencyObject obj, bool value)
        {
            obj.SetValue(IsMouseOverGroupProperty, value);
        }
    }
}
