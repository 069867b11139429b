/*
 * Keeps a tooltip open until the mouse moves over its element, then closes it about a second
 * later. Turning StayOpenUntilMouseMove on saves the element's ShowDuration, raises it to
 * int.MaxValue and hooks MouseMove plus tooltip opening and closing handlers. While open, a
 * tooltip that is not already a ToolTip control is wrapped in one, with any binding on the
 * element's ToolTip parked on the wrapper's Tag. The original value or binding is put back when
 * the tooltip closes or the mouse-move delay ends. IsToolTipOpen tracks the open state, so only
 * the first mouse move starts the close.
 */
using Valrolor.Windows.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valrolor.Windows.Services
{
    public class ToolTipService1 : DependencyObject
    {
        public static readonly DependencyProperty StayOpenUntilMouseMoveProperty =
            DependencyProperty.RegisterAttached("StayOpenUntilMouseMove", typeof(bool), typeof(ToolTipService1), new PropertyMetadata(false, handleStayOpenUntilMouseMoveChanged));

        public static bool GetStayOpenUntilMouseMove(DependencyObject obj)
        {
            return (bool)obj.GetValue(StayOpenUntilMouseMoveProperty);
        }

        public static void SetStayOpenUntilMouseMove(DependencyObject obj, bool value)
        {
            obj.SetValue(StayOpenUntilMouseMoveProperty, value);
        }

        public static readonly DependencyProperty OriginalShowDurationProperty =
            DependencyProperty.RegisterAttached("OriginalShowDuration", typeof(int), typeof(ToolTipService1), new PropertyMetadata(6000));

        public static int GetOriginalShowDuration(DependencyObject obj)
        {
            return (int)obj.GetValue(OriginalShowDurationProperty);
        }

        public static void SetOriginalShowDuration(DependencyObject obj, int value)
        {
            obj.SetValue(OriginalShowDurationProperty, value);
        }

        /// <summary>
        /// Set on ToolTip instances created by the opening handler, so only those wrappers are
        /// unwrapped again; a ToolTip the element already had is left as it is.
        /// </summary>
        public static readonly DependencyProperty HasAddedToolTipProperty =
            DependencyProperty.RegisterAttached("HasAddedToolTip", typeof(bool), typeof(ToolTipService1), new PropertyMetadata(false));

        public static bool GetHasAddedToolTip(DependencyObject obj)
        {
            return (bool)obj.GetValue(HasAddedToolTipProperty);
        }

        public static void SetHasAddedToolTip(DependencyObject obj, bool value)
        {
            obj.SetValue(HasAddedToolTipProperty, value);
        }

        public static readonly DependencyProperty IsToolTipOpenProperty =
            DependencyProperty.RegisterAttached("IsToolTipOpen", typeof(bool), typeof(ToolTipService1), new PropertyMetadata(false));

        public static bool GetIsToolTipOpen(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsToolTipOpenProperty);
        }

        public static void SetIsToolTipOpen(DependencyObject obj, bool value)
        {
            obj.SetValue(IsToolTipOpenProperty, value);
        }

        private static void handleStayOpenUntilMouseMoveChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is FrameworkElement element)
            {
                // The callback runs only on a real change, so exactly one branch runs: true to
                // false restores the saved duration and unhooks MouseMove, while false to true
                // saves and overrides it.
                if ((bool)args.OldValue == true)
                {
                    element.MouseMove -= FrameworkElement_MouseMove;
                    ToolTipService.SetShowDuration(sender as FrameworkElement, GetOriginalShowDuration(sender));
                }
                if ((bool)args.NewValue == true)
                {
                    element.MouseMove += FrameworkElement_MouseMove;
                    SetOriginalShowDuration(sender, ToolTipService.GetShowDuration(sender as FrameworkElement));
                    // int.MaxValue milliseconds keeps the tooltip from closing on its own timer,
                    // which leaves closing to the mouse-move path.
                    ToolTipService.SetShowDuration(sender as FrameworkElement, int.MaxValue);
                    ToolTipService.AddToolTipOpeningHandler(sender, (s, a) =>
                    {
                        SetIsToolTipOpen(element, true);
                        // Assigning a local ToolTip value replaces any binding on the element's
                        // ToolTip, so the binding is first copied onto the wrapper's Tag to be
                        // restored later.
                        if (!(element.ToolTip is ToolTip))
                        {
                            var toolTip = new ToolTip();
                            SetHasAddedToolTip(toolTip, true);
                            var bindingExpression = element.GetBindingExpression(FrameworkElement.ToolTipProperty);
                            if (bindingExpression != null)
                            {
                                toolTip.SetBinding(FrameworkElement.TagProperty, bindingExpression.ParentBinding);
                                toolTip.Content = element.ToolTip;
                            }
                            else
                            {
                                toolTip.Content = element.ToolTip;
                            }
                            element.ToolTip = toolTip;
                        }
                    });
                    ToolTipService.AddToolTipClosingHandler(sender, (s, a) =>
                    {
                        SetIsToolTipOpen(element, false);
                        // Only wrappers made here are undone: the original binding is reapplied if
                        // one was parked on Tag, and otherwise the plain content is put back.
                        if (element.ToolTip is ToolTip toolTip &&
                            GetHasAddedToolTip(toolTip))
                        {
                            var bindingExpression = toolTip.GetBindingExpression(FrameworkElement.TagProperty);
                            if (bindingExpression != null)
                            {
                                element.SetBinding(FrameworkElement.ToolTipProperty, bindingExpression.ParentBinding);
                            }
                            else
                            {
                                element.ToolTip = toolTip.Content;
                            }
                        }
                    });
                }
            }
        }

        private static void FrameworkElement_MouseMove(object sender, MouseEventArgs args)
        {
            // Acts only while the tooltip is open and the flag is still set; clearing the flag at
            // once means later moves during the delay start no further threads.
            if (sender is FrameworkElement element &&
                element.ToolTip is ToolTip toolTip &&
                toolTip.IsOpen && GetIsToolTipOpen(element))
            {
                SetIsToolTipOpen(element, false);
                // A background thread waits one second, then runs the restore and close
                // synchronously on the element's dispatcher, so the tooltip stays visible for that
                // second after the first move.
                new System.Threading.Thread(() =>
                {
                    System.Threading.Thread.Sleep(1000);
                    element?.Dispatcher.Invoke(() =>
                    {
                        // The restore happens before IsOpen is set to false; a ToolTip the element
                        // owned itself is only closed.
                        if (GetHasAddedToolTip(toolTip))
                        {
                            var bindingExpression = toolTip.GetBindingExpression(FrameworkElement.TagProperty);
                            if (bindingExpression != null)
                            {
                                element.SetBinding(FrameworkElement.ToolTipProperty, bindingExpression.ParentBinding);
                            }
                            else
                            {
                                element.ToolTip = toolTip.Content;
                            }
                        }
                        toolTip.IsOpen = false;
                    });
                }).Start();
            }
        }
    }
}
