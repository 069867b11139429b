/*
 * Lets XAML attach a PlacementTarget to a Popup so the popup is moved again when that target's
 * layout changes or when the target's window moves or resizes. Setting the property subscribes the
 * popup's Opened and Closed events. Opening records the popup in two static dictionaries, one
 * keyed by target and one by the target's window, and subscribes to that target's and window's
 * change events. Those handlers shift HorizontalOffset by a small amount and back, which makes WPF
 * recompute where the popup sits. Closing removes the entries and the subscriptions again, so the
 * dictionaries only hold open popups.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;

using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Services
{
    public class PopupPositioningService : DependencyObject
    {
        /// <summary>
        /// Holds one popup per placement target. A popup opened later for the same target replaces
        /// the earlier one. Entries are removed when the popup closes.
        /// </summary>
        private static readonly Dictionary<FrameworkElement, Popup> _popupParentCache =
            new Dictionary<FrameworkElement, Popup>();

        /// <summary>
        /// The callback does something only when the owner is a Popup; on other elements the value
        /// is stored and nothing else happens.
        /// </summary>
        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.RegisterAttached("PlacementTarget", typeof(FrameworkElement), typeof(PopupPositioningService),
            new UIPropertyMetadata(null, new PropertyChangedCallback(onPlacementTargetChanged)));

        /// <summary>
        /// Holds one popup per window; the popup opened most recently for that window replaces the
        /// earlier one.
        /// </summary>
        private static readonly Dictionary<Window, Popup> _popupParentWindowCache =
            new Dictionary<Window, Popup>();

        public static FrameworkElement GetPlacementTarget(DependencyObject obj) => (FrameworkElement)obj.GetValue(PlacementTargetProperty);

        public static void SetPlacementTarget(DependencyObject obj, FrameworkElement value) => obj.SetValue(PlacementTargetProperty, value);

        private static void onPlacementTargetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Unsubscribing before subscribing means that moving from one target to another leaves
            // a single Opened/Closed pair; clearing the target to null removes them.
            if (args.OldValue is FrameworkElement)
            {
                if (sender is Popup popup)
                {
                    popup.Opened -= popup_Opened;
                    popup.Closed -= popup_Closed;
                }
            }

            if (args.NewValue is FrameworkElement)
            {
                if (sender is Popup popup)
                {
                    popup.Opened += popup_Opened;
                    popup.Closed += popup_Closed;
                }
            }
        }

        private static void popup_Opened(object sender, System.EventArgs args)
        {
            if (sender is Popup popup)
            {
                // The target is read when the popup opens, so it reflects the value current at
                // that moment.
                FrameworkElement popupParent = GetPlacementTarget(popup);
                if (popupParent != null)
                {
                    if (!_popupParentCache.ContainsKey(popupParent))
                    {
                        _popupParentCache.Add(popupParent, popup);
                    }

                    _popupParentCache[popupParent] = popup;

                    // Each open adds one subscription and each close removes one, so two popups
                    // open on the same target leave two subscriptions in place.
                    popupParent.LayoutUpdated += PopupParent_LayoutUpdated;
                }

                if (ViewModelBase.FindParent<Window>(popupParent) is Window popupParentWindow && popupParentWindow != null)
                {
                    if (!_popupParentWindowCache.ContainsKey(popupParentWindow))
                    {
                        _popupParentWindowCache.Add(popupParentWindow, popup);
                    }

                    _popupParentWindowCache[popupParentWindow] = popup;

                    popupParentWindow.LocationChanged += PopupParentWindow_LocationOrSizeChanged;
                    popupParentWindow.SizeChanged += PopupParentWindow_LocationOrSizeChanged;
                }
            }
        }

        private static void popup_Closed(object sender, System.EventArgs args)
        {
            if (sender is Popup popup)
            {
                FrameworkElement popupParent = GetPlacementTarget(popup);
                if (popupParent != null)
                {
                    // The entry is removed only if it still maps to this popup, so closing an
                    // older popup does not evict a newer one on the same target.
                    if (_popupParentCache.TryGetValue(popupParent, out Popup cachedPopup) && cachedPopup == popup)
                    {
                        _popupParentCache.Remove(popupParent);
                    }

                    popupParent.LayoutUpdated -= PopupParent_LayoutUpdated;
                }

                if (ViewModelBase.FindParent<Window>(popupParent) is Window popupParentWindow && popupParentWindow != null)
                {
                    if (_popupParentWindowCache.TryGetValue(popupParentWindow, out Popup cachedWindowPopup) && cachedWindowPopup == popup)
                    {
                        _popupParentWindowCache.Remove(popupParentWindow);
                    }

                    popupParentWindow.LocationChanged -= PopupParentWindow_LocationOrSizeChanged;
                    popupParentWindow.SizeChanged -= PopupParentWindow_LocationOrSizeChanged;
                }
            }
        }

        private static void PopupParent_LayoutUpdated(object sender, System.EventArgs args)
        {
            // Iterates over a snapshot because setting offsets can raise layout events that change
            // the dictionary. Every cached popup is nudged, not only the popup for the target that
            // raised the event.
            foreach (Popup cachedPopup in new List<Popup>(_popupParentCache.Values))
            {
                // Changing HorizontalOffset makes WPF reposition the popup against the target's
                // current location; the second line steps back by the same amount.
                cachedPopup.HorizontalOffset += 0.1;
                cachedPopup.HorizontalOffset -= 0.1;
            }
        }

        private static void PopupParentWindow_LocationOrSizeChanged(object sender, System.EventArgs args)
        {
            // Only the popup recorded for this window is nudged; a window with no entry is
            // ignored.
            if (sender is Window && _popupParentWindowCache.ContainsKey(sender as Window))
            {
                _popupParentWindowCache[sender as Window].HorizontalOffset += 1;
                _popupParentWindowCache[sender as Window].HorizontalOffset -= 1;
            }
        }
    }
}
