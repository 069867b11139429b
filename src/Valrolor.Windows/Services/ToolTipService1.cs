using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Threading;

namespace Valrolor.Windows.Services
{
    /// <summary>
    /// Service for keeping the tooltip open until the mouse moves, then closing it a second later
    /// </summary>
    public class ToolTipService1 : DependencyObject
    {
        /// <summary>
        /// When true, ShowDuration is raised to int.MaxValue so the tooltip does not time out. The
        /// first mouse move while it is open closes it one second later. Setting it back to false
        /// restores the saved ShowDuration.
        /// </summary>
        public static readonly DependencyProperty StayOpenUntilMouseMoveProperty = DependencyProperty.RegisterAttached
                                                                                 (
                                                                                   "StayOpenUntilMouseMove",
                                                                                   typeof(bool), 
                                                                                   typeof(ToolTipService1),
                                                                                   new PropertyMetadata(false, handleStayOpenUntilMouseMoveChanged)
                                                                                 );

        /// <summary>
        /// The ShowDuration saved when StayOpenUntilMouseMove becomes true. The default of 6000 ms
        /// applies only if nothing was saved.
        /// </summary>
        public static readonly DependencyProperty OriginalShowDurationProperty = DependencyProperty.RegisterAttached
                                                                                 (
                                                                                   "OriginalShowDuration",
                                                                                   typeof(int),
                                                                                   typeof(ToolTipService1),
                                                                                   new PropertyMetadata(6000)
                                                                                 );

        /// <summary>
        /// Marks a ToolTip created by this service to wrap a plain tooltip value. Only such
        /// wrappers are unwrapped on closing or after a mouse move.
        /// </summary>
        public static readonly DependencyProperty HasAddedToolTipProperty = DependencyProperty.RegisterAttached
                                                                            (
                                                                              "HasAddedToolTip", 
                                                                              typeof(bool), 
                                                                              typeof(ToolTipService1), 
                                                                              new PropertyMetadata(false)
                                                                            );

                // Needed to breathe more life into the ToolTipService' ShowDuration manipulation, because it doesn't
        // handle reassigning of the ShowDuration. When hovering the second time, the tooltipService uses the new
        // ShowDuration only in the first case, and subsequent times it uses the old ShowDuration.
        public static readonly DependencyProperty IsToolTipOpenProperty = DependencyProperty.RegisterAttached
                                                                          (
                                                                            "IsToolTipOpen",
                                                                            typeof(bool),
                                                                            typeof(ToolTipService1),
                                                                            new PropertyMetadata(false)
                                                                          );

        public static bool GetStayOpenUntilMouseMove(DependencyObject obj)
        {
            return ((bool )(obj.GetValue(StayOpenUntilMouseMoveProperty)));
        }

        public static void SetStayOpenUntilMouseMove(DependencyObject obj, bool value)
        {
            obj.SetValue(StayOpenUntilMouseMoveProperty, value);
        }

        public static int GetOriginalShowDuration(DependencyObject obj)
        {
            return ((int )(obj.GetValue(OriginalShowDurationProperty)));
        }

        public static void SetOriginalShowDuration(DependencyObject obj, int value)
        {
            obj.SetValue(OriginalShowDurationProperty, value);
        }

        public static bool GetHasAddedToolTip(DependencyObject obj)
        {
            return ((bool )(obj.GetValue(HasAddedToolTipProperty)));
        }

        public static void SetHasAddedToolTip(DependencyObject obj, bool value)
        {
            obj.SetValue(HasAddedToolTipProperty, value);
        }

        public static bool GetIsToolTipOpen(DependencyObject obj)
        {
            return ((bool )(obj.GetValue(IsToolTipOpenProperty)));
        }

        public static void SetIsToolTipOpen(DependencyObject obj, bool value)
        {
            obj.SetValue(IsToolTipOpenProperty, value);
        }

        /// <summary>
        /// An old value of true detaches the mouse handler and restores the duration first.
        /// Toggling off and on therefore leaves one MouseMove handler. The opening and closing
        /// handlers are added each time the value becomes true.
        /// </summary>
        private static void handleStayOpenUntilMouseMoveChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            FrameworkElement element = (sender as FrameworkElement);
            if ((element != null))
            {
                if ((bool )(args.OldValue))
                {
                    // If we don't remove the handler, this method will get called multiple times.
                    element.MouseMove -= FrameworkElement_MouseMove;
                    ToolTipService.SetShowDuration((sender as FrameworkElement), GetOriginalShowDuration(sender));
                }
                
                if ((bool )(args.NewValue))
                {
                    element.MouseMove += FrameworkElement_MouseMove;
                    // Save the original show duration, so we can put it back later
                    SetOriginalShowDuration(sender, ToolTipService.GetShowDuration((sender as FrameworkElement)));
                    // int.MaxValue milliseconds is about 24.8 days, so the tooltip does not close
                    // on its own.
                    ToolTipService.SetShowDuration((sender as FrameworkElement), int.MaxValue);
                    // The opening handler wraps a non-ToolTip value in a new ToolTip. The wrapper
                    // keeps a copy of the binding on Tag so the closing handler or mouse move can
                    // restore it.
                    ToolTipService.AddToolTipOpeningHandler(sender, delegate (object s, ToolTipEventArgs a)
                                                                    {
                                                                      // Set on open and cleared by the first mouse move,
                                                                      // so only one delayed close is started per opening.
                                                                      SetIsToolTipOpen(element, true);
                                                                      // This is a bit of a brute force solution, but I don't see another way to do it reliably.
                                                                      // Basically, when we choose to hook into the tooltip event, we destroy the ability to
                                                                      // bind the property to the tooltip, and it just clears.  To work around this, we
                                                                      // wrap the tooltip in a new tooltip, and take its content.  Ugly, but it works.
                                                                      if (!(element.ToolTip is ToolTip ))
                                                                      {
                                                                        // We keep track of whether the original tooltip was wrapped just for peace of
                                                                        // mind, I don't think there's any other way that this would be called.
                                                                        ToolTip newTT = new ToolTip();
                                                                        // Flagged so later code unwraps only tooltips
                                                                        // created here and never a ToolTip the element was
                                                                        // given directly.
                                                                        SetHasAddedToolTip(newTT, true);
                                                                        BindingExpression be = element.GetBindingExpression(FrameworkElement.ToolTipProperty);
                                                                        
                                                                        // This is a bit of a hack to deal with the various types of items that might be in the
                                                                        // tooltip.  In my mind, I want to bind it, like the old one, so the value in the tooltip
                                                                        // changes without reapplying the tooltip. But if I don't use the tag, then it sets the
                                                                        // content marginally different -- it wraps it in a ContentPresenter -- and the tooltip
                                                                        // stylings are lost (such as customized background colors, ect).
                                                                        if ((be != null))
                                                                        {
                                                                          // Tag carries the same Binding so it can be put back
                                                                          // on the element afterwards. Content gets the
                                                                          // current value directly, keeping the tooltip's
                                                                          // styling.
                                                                          newTT.SetBinding(FrameworkElement.TagProperty, be.ParentBinding);
                                                                          newTT.Content = element.ToolTip;
                                                                        }
                                                                        else
                                                                        {
                                                                          newTT.Content = element.ToolTip;
                                                                        }
                                                                        
                                                                        element.ToolTip = newTT;
                                                                      }
                                                                    });
                    
                    ToolTipService.AddToolTipClosingHandler(sender, delegate (object s, ToolTipEventArgs a)
                                                                    {
                                                                      SetIsToolTipOpen(element, false);
                                                                      // Undo the stuff from above, set the original tooltip back
                                                                      ToolTip tt = (element.ToolTip as ToolTip);
                                                                      // A ToolTip supplied directly by the element is left
                                                                      // as it is.
                                                                      if ((tt != null) && GetHasAddedToolTip(tt))
                                                                      {
                                                                        BindingExpression be = tt.GetBindingExpression(FrameworkElement.TagProperty);
                                                                        
                                                                        // This is the rest of the hack, to set it back
                                                                        if ((be != null))
                                                                        {
                                                                          // Restoring the binding rather than the current
                                                                          // value keeps the tooltip following its source after
                                                                          // closing.
                                                                          element.SetBinding(FrameworkElement.ToolTipProperty, be.ParentBinding);
                                                                        }
                                                                        else
                                                                        {
                                                                          element.ToolTip = tt.Content;
                                                                        }
                                                                      }
                                                                    });
                }
            }
        }
        
        /// <summary>
        /// Acts only while the tooltip is open and no move has been seen since it opened.
        /// IsToolTipOpen is cleared at once, so further moves in the same second start no more
        /// threads.
        /// </summary>
        private static void FrameworkElement_MouseMove(object sender, MouseEventArgs args)
        {
            FrameworkElement element = (sender as FrameworkElement);
            ToolTip tt = (element?.ToolTip as ToolTip);
            if ((tt != null) && tt.IsOpen && GetIsToolTipOpen(element))
            {
                SetIsToolTipOpen(element, false);
                // Mouse move event comes before tooltip closing event, so we want to wait to close the tooltip and
                // instead just simulate us moving the mouse away from the control and waiting a second
                Thread closeThread = new Thread((ThreadStart)(() =>
                                                       {
                                                         // The one-second wait runs on its own thread so the
                                                         // UI thread is not blocked. Unwrapping and closing
                                                         // go back through Dispatcher.Invoke because the
                                                         // element and tooltip belong to the UI thread.
                                                         Thread.Sleep(1000);
                                                         (element?.Dispatcher)?.Invoke((Action)(() =>
                                                                                                {
                                                                                                  if (GetHasAddedToolTip(tt))
                                                                                                  {
                                                                                                    BindingExpression be = tt.GetBindingExpression(FrameworkElement.TagProperty);
                                                                                                    if ((be != null))
                                                                                                    {
                                                                                                      element.SetBinding(FrameworkElement.ToolTipProperty, be.ParentBinding);
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                      element.ToolTip = tt.Content;
                                                                                                    }
                                                                                                  }
                                                                                                  
                                                                                                  // The element's original tooltip is restored before
                                                                                                  // the wrapper is closed.
                                                                                                  tt.IsOpen = false;
                                                                                                }));
                                                       }));
                
                closeThread.Start();
            }
        }
    }
}
