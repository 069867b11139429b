/*
 * Groups elements by name so that hovering a trigger element marks every member of its groups.
 * GroupNames is a comma-separated list; its callback keeps a static map from each name to its
 * member elements and drops a name once its list is empty. Setting IsTriggerElement hooks a shared
 * handler to the element's IsMouseOver changes. That handler copies the trigger's IsMouseOver into
 * IsMouseOverGroup on each member of every group the trigger names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using WpfControls = System.Windows.Controls;

namespace Valrolor.Windows.Services
{
	public class MouseGroupService : DependencyObject
	{
		public static readonly DependencyProperty GroupNamesProperty = DependencyProperty.RegisterAttached("GroupNames", typeof(string), typeof(MouseGroupService), new PropertyMetadata(default(string), (s, a) =>
			{
				if (s is FrameworkElement)
				{
					// Names are split on commas without trimming, so "a, b" yields the groups "a"
					// and " b". Example: changing "a,b" to "b,c" removes the element from a and b,
					// then re-adds it to b and adds it to c.
					if (a.OldValue != null)
					foreach (var each in a.OldValue.ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					{
						if (MouseGroups.ContainsKey(each) && MouseGroups[each].Contains(s as FrameworkElement))
						{
							MouseGroups[each].Remove(s as FrameworkElement);
							if (! MouseGroups[each].Any())
							{
								MouseGroups.Remove(each);
							}
						}
					}
					if (a.NewValue != null)
					foreach (var each in a.NewValue.ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					{
						if (! MouseGroups.ContainsKey(each))
						{
							MouseGroups.Add(each, new List<FrameworkElement>());
						}
						if (! MouseGroups[each].Contains(s as FrameworkElement))
						{
							MouseGroups[each].Add(s as FrameworkElement);
						}
					}
				}
			}));
		public static string GetGroupNames(DependencyObject obj) { return (string)obj.GetValue(GroupNamesProperty); }
		public static void SetGroupNames(DependencyObject obj, string value) { obj.SetValue(GroupNamesProperty, value); }

		public static readonly DependencyProperty IsTriggerElementProperty = DependencyProperty.RegisterAttached("IsTriggerElement", typeof(bool), typeof(MouseGroupService), new PropertyMetadata(default(bool), (s, a) =>
			{
				if (s is FrameworkElement)
				{
					if (GetIsTriggerElement(s))
					{
						// A property descriptor gives value-change notification for IsMouseOver on
						// this element's type; it can be null, and then nothing is hooked.
						var mouseIsOverProperty = DependencyPropertyDescriptor.FromProperty(WpfControls.Primitives.ButtonBase.IsMouseOverProperty, s.GetType());
						if (mouseIsOverProperty != null)
						{
							mouseIsOverProperty.AddValueChanged(s, _onIsTriggerElementEventHandler);
						}
					}
					else
					{
						var mouseIsOverProperty = DependencyPropertyDescriptor.FromProperty(WpfControls.Primitives.ButtonBase.IsMouseOverProperty, s.GetType());
						if (mouseIsOverProperty != null)
						{
							// The same static handler instance is removed, so this undoes the
							// AddValueChanged above.
							mouseIsOverProperty.RemoveValueChanged(s, _onIsTriggerElementEventHandler);
						}
					}
				}
			}));
		public static bool GetIsTriggerElement(DependencyObject obj) { return (bool)obj.GetValue(IsTriggerElementProperty); }
		public static void SetIsTriggerElement(DependencyObject obj, bool value) { obj.SetValue(IsTriggerElementProperty, value); }

		public static readonly DependencyProperty IsMouseOverGroupProperty = DependencyProperty.RegisterAttached("IsMouseOverGroup", typeof(bool), typeof(MouseGroupService), new PropertyMetadata(default(bool)));
		public static bool GetIsMouseOverGroup(DependencyObject obj) { return (bool)obj.GetValue(IsMouseOverGroupProperty); }
		public static void SetIsMouseOverGroup(DependencyObject obj, bool value) { obj.SetValue(IsMouseOverGroupProperty, value); }

		/// <summary>
		/// Holds strong references to each grouped element until its GroupNames no longer names the
		/// group.
		/// </summary>
		private static Dictionary<string, List<FrameworkElement>> MouseGroups { get; } = new Dictionary<string, List<FrameworkElement>>();
		private static EventHandler _onIsTriggerElementEventHandler= new EventHandler((s,a) =>
		{
			foreach (var each in GetGroupNames(s as FrameworkElement)?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>())
			{
				if (MouseGroups.ContainsKey(each))
				{
					// Every member takes the trigger's state, the trigger included if it belongs
					// to the group; with several triggers in one group the latest change wins.
					MouseGroups[each].ForEach(x => SetIsMouseOverGroup(x, (s as FrameworkElement).IsMouseOver));
				}
			}
		});
	}
}
