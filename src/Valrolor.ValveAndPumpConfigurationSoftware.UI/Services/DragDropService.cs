using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;
using System.Windows.Media;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Services
{
  /// <summary>
  /// Service for drag and drop handling.
  /// </summary>
  public class DragDropService : DependencyObject
  {
    /// <summary>
    /// List of the current drop targets
    /// </summary>
    private static readonly List<FrameworkElement> _dropTargets = new List<FrameworkElement>();

    /// <summary>
    /// Gets the drag item from an <see cref="DependencyObject"/>.
    /// </summary>
    /// <param name="obj">The <see cref="DependencyObject"/> to get the item from.</param>
    /// <returns>The drag item.</returns>
    public static object GetDragItem(DependencyObject obj)
    {
      return obj.GetValue(DragItemProperty);
    }
    /// <summary>
    /// Sets the drag item of an <see cref="DependencyObject"/>.
    /// </summary>
    /// <param name="obj">The <see cref="DependencyObject"/> to set the item to.</param>
    /// <param name="value">The item.</param>
    public static void SetDragItem(DependencyObject obj, object value)
    {
      obj.SetValue(DragItemProperty, value);
    }
    /// <summary>
    /// Registers an dependency property which sets the drag item for an <see cref="FrameworkElement"/>.
    /// </summary>
    public static readonly DependencyProperty DragItemProperty = DependencyProperty.RegisterAttached("DragItem", typeof(object), typeof(DragDropService), new PropertyMetadata(null, onDragItemChanged));
    /// <summary>
    /// Gets the drop item of an <see cref="DependencyObject"/>.
    /// </summary>
    /// <param name="obj">The <see cref="DependencyObject"/> to get the drop item from.</param>
    /// <returns>The drop item.</returns>
    public static object GetDropItem(DependencyObject obj)
    {
      return obj.GetValue(DropItemProperty);
    }
    /// <summary>
    /// Sets the drop item of an <see cref="DependencyObject"/>.
    /// </summary>
    /// <param name="obj">The <see cref="DependencyObject"/> to set the item to.</param>
    /// <param name="value">The item.</param>
    public static void SetDropItem(DependencyObject obj, object value)
    {
      obj.SetValue(DropItemProperty, value);
    }
    /// <summary>
    /// Registers an dependency property which sets the drop item for an <see cref="FrameworkElement"/>.
    /// </summary>
    public static readonly DependencyProperty DropItemProperty = DependencyProperty.RegisterAttached("DropItem", typeof(object), typeof(DragDropService), new PropertyMetadata(null, onDropItemChanged));

    /// <summary>
    /// Gets the drop command of an <see cref="DependencyObject"/>.
    /// </summary>
    /// <param name="obj">The <see cref="DependencyObject"/> to get the command from.</param>
    /// <returns>The command.</returns>
    public static ICommand GetDropCommand(DependencyObject obj)
    {
      return (ICommand)obj.GetValue(DropCommandProperty);
    }
    /// <summary>
    /// Sets the drop command of an <see cref="DependencyObject"/>.
    /// </summary>
    /// <param name="obj">The <see cref="DependencyObject"/> to set the command to.</param>
    /// <param name="value">The command.</param>
    public static void SetDropCommand(DependencyObject obj, ICommand value)
    {
      obj.SetValue(DropCommandProperty, value);
    }
    /// <summary>
    /// Registers an dependency property which sets the drop command for an <see cref="FrameworkElement"/>.
    /// </summary>
    public static readonly DependencyProperty DropCommandProperty = DependencyProperty.RegisterAttached("DropCommand", typeof(ICommand), typeof(DragDropService), new PropertyMetadata(null));

    /// <summary>
    /// Gets the click point of an <see cref="DependencyObject"/>.
    /// </summary>
    /// <param name="obj">The <see cref="DependencyObject"/> to get the click point from.</param>
    /// <returns>The click point.</returns>
    private static Point? GetDragClickPoint(DependencyObject obj)
    {
      return (Point?)obj.GetValue(DragClickPointProperty);
    }
    /// <summary>
    /// Sets the click point of an <see cref="DependencyObject"/>.
    /// </summary>
    /// <param name="obj">The <see cref="DependencyObject"/> to set the click point to.</param>
    /// <param name="value">The click point.</param>
    private static void SetDragClickPoint(DependencyObject obj, Point? value)
    {
      obj.SetValue(DragClickPointProperty, value);
    }
    /// <summary>
    /// Registers an dependency property which sets the click point for an <see cref="FrameworkElement"/>.
    /// </summary>
    private static readonly DependencyProperty DragClickPointProperty = DependencyProperty.RegisterAttached("DragClickPoint", typeof(Point?), typeof(DragDropService), new PropertyMetadata(null));

    /// <summary>  
    /// Gets the is drag drop active flag of an <see cref="DependencyObject"/>. 
    /// </summary>  
    /// <param name="obj">The <see cref="DependencyObject"/> to get the value from.</param>  
    /// <returns><see langword="true" /> if a dragdrop is active.</returns>  
    public static bool GetIsDragDropActive(DependencyObject obj)
    {
      return (bool)obj.GetValue(IsDragDropActiveProperty);
    }
    /// <summary>  
    /// Sets the is drag drop active flag of an <see cref="DependencyObject"/>.  
    /// </summary>  
    /// <param name="obj">The <see cref="DependencyObject"/> to set the value to.</param>  
    /// <param name="value">The value.</param>  
    public static void SetIsDragDropActive(DependencyObject obj, bool value)
    {
      obj.SetValue(IsDragDropActiveProperty, value);
    }
    /// <summary>  
    /// Registers an dependency property which sets the is drag drop active flag for an <see cref="FrameworkElement"/>. 
    /// </summary>  
    public static readonly DependencyProperty IsDragDropActiveProperty = DependencyProperty.RegisterAttached("IsDragDropActive", typeof(bool), typeof(DragDropService), new PropertyMetadata(false));

    /// <summary>
    /// Gets the drag drop adorner which is used to visualize the drop target.
    /// </summary>
    /// <param name="obj">The <see cref="DependencyObject"/> to get the value from.</param>
    /// <returns>The <see cref="DragDropAdorner"/>.</returns>
    private static DragDropAdorner GetAdorner(DependencyObject obj)
    {
      return (DragDropAdorner)obj.GetValue(AdornerProperty);
    }
    /// <summary>
    /// Sets the drag drop adorner which is used to visualize the drop target.
    /// </summary>
    /// <param name="obj">The <see cref="DependencyObject"/> to set the value to.</param>
    /// <param name="value">The <see cref="DragDropAdorner"/>.</param>
    private static void SetAdorner(DependencyObject obj, DragDropAdorner value)
    {
      obj.SetValue(AdornerProperty, value);
    }
    /// <summary>
    /// Registers an dependency property which sets the drag drop adorner for an <see cref="FrameworkElement"/>.
    /// </summary>
    private static readonly DependencyProperty AdornerProperty = DependencyProperty.RegisterAttached("Adorner", typeof(DragDropAdorner), typeof(DragDropService), new PropertyMetadata(null));

    /// <summary>
    /// Changes the drag source.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    private static void onDragItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      if (sender is FrameworkElement frameworkElement)
      {
        // On a change between two non-null items, the handlers are detached and then reattached,
        // so each stays subscribed once.
        if (args.OldValue != null)
        {
          frameworkElement.GiveFeedback -= DragFrameworkElement_GiveFeedback;
          frameworkElement.PreviewMouseMove -= DragFrameworkElement_MouseMove;
          frameworkElement.PreviewMouseLeftButtonDown -= DragFrameworkElement_MouseLeftButtonDown;
        }

        if (args.NewValue != null)
        {
          // Preview (tunneling) events are used so the press and the move are seen even when a
          // child element handles them.
          frameworkElement.PreviewMouseLeftButtonDown += DragFrameworkElement_MouseLeftButtonDown;
          frameworkElement.PreviewMouseMove += DragFrameworkElement_MouseMove;
          frameworkElement.GiveFeedback += DragFrameworkElement_GiveFeedback;
        }
      }
    }
    /// <summary>
    /// Change the drop target.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    private static void onDropItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      if (sender is FrameworkElement frameworkElement)
      {
        if (args.OldValue != null)
        {
          _dropTargets.Remove(frameworkElement);
          removeAdorner(frameworkElement);

          frameworkElement.DragLeave -= DropFrameworkElement_DragLeave;
          frameworkElement.Drop -= DropFrameworkElement_Drop;
          frameworkElement.DragOver -= DropFrameworkElement_DragOver;
          frameworkElement.DragEnter -= DropFrameworkElement_DragEnter;
          frameworkElement.Loaded -= DropFrameworkElement_Loaded;
          frameworkElement.Unloaded -= DropFrameworkElement_Unloaded;
        }

        if (args.NewValue != null)
        {
          // WPF raises DragEnter, DragOver and Drop on this element only when AllowDrop is true.
          frameworkElement.AllowDrop = true;
          frameworkElement.DragEnter += DropFrameworkElement_DragEnter;
          frameworkElement.DragOver += DropFrameworkElement_DragOver;
          frameworkElement.Drop += DropFrameworkElement_Drop;
          frameworkElement.DragLeave += DropFrameworkElement_DragLeave;
          frameworkElement.Loaded += DropFrameworkElement_Loaded;
          frameworkElement.Unloaded += DropFrameworkElement_Unloaded;

          // The adorner may not attach here if the element has no adorner layer yet, for example
          // before it is in a visual tree. getAdorner tries again later.
          addAdorner(frameworkElement);
          // A change between two non-null items removes the element first, so it is listed only
          // once.
          _dropTargets.Add(frameworkElement);
        }
      }
    }
    /// <summary>
    /// A drop target is loaded and is listed again.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private static void DropFrameworkElement_Loaded(object sender, RoutedEventArgs args)
    {
      if (sender is FrameworkElement frameworkElement && !_dropTargets.Contains(frameworkElement))
      {
        _dropTargets.Add(frameworkElement);
      }
    }
    /// <summary>
    /// A drop target is unloaded and is no longer listed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private static void DropFrameworkElement_Unloaded(object sender, RoutedEventArgs args)
    {
      if (sender is FrameworkElement frameworkElement)
      {
        _dropTargets.Remove(frameworkElement);
      }
    }
    /// <summary>
    /// A drag source is clicked with the left mousebutton.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
    private static void DragFrameworkElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
    {
      // Stores the press position relative to the element. A drag starts only after a press has
      // been recorded on this element.
      SetDragClickPoint(sender as DependencyObject, Mouse.GetPosition(sender as IInputElement));
    }
    /// <summary>
    /// Mouse pointer is moved over a drag source.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
    private static void DragFrameworkElement_MouseMove(object sender, MouseEventArgs args)
    {
      if (args.LeftButton == MouseButtonState.Pressed)
      {
        Point? currentClickPoint = GetDragClickPoint(sender as DependencyObject);
        Point mouseCurrentPosition = Mouse.GetPosition(sender as IInputElement);

        if (currentClickPoint != null)
        {
          // The threshold is double.Epsilon, so any movement at all away from the press point
          // starts a drag. No system drag distance applies.
          if (Math.Abs(mouseCurrentPosition.X - currentClickPoint.Value.X) > double.Epsilon ||
              Math.Abs(mouseCurrentPosition.Y - currentClickPoint.Value.Y) > double.Epsilon)
          {
            DependencyObject dragDependencyObject = sender as DependencyObject;

            if (dragDependencyObject is not null)
            {
              DataObject dataObject = new();
              // The string key "DragItem" must match the GetData calls in the drop handlers.
              dataObject.SetData("DragItem", GetDragItem(dragDependencyObject));

              // Every registered target is primed before the drag starts. A target whose command
              // exists and rejects the pair gets null. All others, with no command or an accepting
              // one, get false.
              _dropTargets.ForEach((x) =>
              {
                if (getAdorner(x) is not null)
                {
                  try
                  {
                    // The conditional operator binds last, so the whole && expression is its
                    // condition. A throwing CanExecute also yields false.
                    getAdorner(x).IsActiveDropTarget = GetDropCommand(x) is not null && !GetDropCommand(x).CanExecute(new DragDropServiceDropEventArgs(GetDragItem(dragDependencyObject), GetDropItem(x))) ? null : false;
                  }
                  catch
                  {
                    getAdorner(x).IsActiveDropTarget = false;
                  }
                }

                // IsDragDropActive is set on all targets, accepting or not, for the duration of
                // the drag.
                SetIsDragDropActive(x, true);
              });

              // Start the Drag and wait for the result
              DragDrop.DoDragDrop(dragDependencyObject, dataObject, DragDropEffects.Move);
              SetDragClickPoint(dragDependencyObject, null);

              // DoDragDrop blocks until the drop completes or is cancelled. This reset therefore
              // runs after every drag, whatever the outcome: flags go off and every adorner
              // returns to null.
              _dropTargets.ForEach((x) =>
              {
                SetIsDragDropActive(x, false);

                if (getAdorner(x) is not null)
                {
                    getAdorner(x).IsActiveDropTarget = null; 
                }
              });
            }
          }
        }
      }
      else
      {
        SetDragClickPoint(sender as DependencyObject, null);
      }
    }
    /// <summary>
    /// Gives visual feedback.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="System.Windows.GiveFeedbackEventArgs"/> instance containing the event data.</param>
    private static void DragFrameworkElement_GiveFeedback(object sender, GiveFeedbackEventArgs args)
    {
      // DragOver sets Move only when the drop command accepts. So Pen marks an accepting target
      // and No marks everything else.
      if (args.Effects.HasFlag(DragDropEffects.Move))
      {
        Mouse.SetCursor(Cursors.Pen);
      }
      else
      {
        Mouse.SetCursor(Cursors.No);
      }

      // Marked handled so no later handler on the route processes this feedback event.
      args.Handled = true;
    }
    /// <summary>
    /// The mouse pointer enters a valid drop target.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="DragEventArgs"/> instance containing the event data.</param>
    private static void DropFrameworkElement_DragEnter(object sender, DragEventArgs args)
    {
      DragDropAdorner adorner = getAdorner(sender as FrameworkElement);

      if (adorner != null)
      {
        FrameworkElement frameworkElement = sender as FrameworkElement;
        // Accepting targets become true, all others null. With no data object, the drag item
        // passed to CanExecute is null.
        adorner.IsActiveDropTarget = GetDropCommand(frameworkElement) is not null
            && GetDropCommand(frameworkElement).CanExecute(new DragDropServiceDropEventArgs(args.Data is not null ? args.Data.GetData("DragItem") : null, GetDropItem(frameworkElement))) ? true : null;
      }
    }
    /// <summary>
    /// The mouse pointer is moved over a drop target.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="DragEventArgs"/> instance containing the event data.</param>
    private static void DropFrameworkElement_DragOver(object sender, DragEventArgs args)
    {
      // Effects is reset to None each time, so a target without a command, or with a rejecting
      // one, refuses the drop. Move matches the only effect the source allows.
      args.Effects = DragDropEffects.None;

      if (GetDropCommand(sender as DependencyObject) is not null)
      {
        if (GetDropCommand(sender as DependencyObject).CanExecute(new DragDropServiceDropEventArgs(args.Data is not null ? args.Data.GetData("DragItem") : null, GetDropItem(sender as DependencyObject))))
        {
          args.Effects = DragDropEffects.Move;
          args.Handled = true;
        }
      }
    }
    /// <summary>
    /// A valid drop target becomes the drop target.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="DragEventArgs"/> instance containing the event data.</param>
    private static void DropFrameworkElement_Drop(object sender, DragEventArgs args)
    {
      // Without a command the drop is ignored and the event stays unhandled, so it can bubble on
      // to an ancestor target.
      if (GetDropCommand(sender as DependencyObject) is not null)
      {
        GetDropCommand(sender as DependencyObject).Execute(new DragDropServiceDropEventArgs(args.Data is not null ? args.Data.GetData("DragItem") : null, GetDropItem(sender as DependencyObject)));
        // Handled stops ancestor drop targets on the bubbling route from executing their own
        // commands for the same drop.
        args.Handled = true;
      }
    }
    /// <summary>
    /// The mouse pointer moves out of the drop target.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="DragEventArgs"/> instance containing the event data.</param>
    private static void DropFrameworkElement_DragLeave(object sender, DragEventArgs args)
    {
      DragDropAdorner adorner = getAdorner(sender as FrameworkElement);

      if (adorner != null)
      {
        // On leave, true or false becomes false and null stays null. A target rejected at drag
        // start is therefore not re-marked.
        adorner.IsActiveDropTarget = adorner.IsActiveDropTarget != null ? false : null;
      }
    }
    /// <summary>
    /// Adds an adorner to the specific framework element.
    /// </summary>
    /// <param name="frameworkElement">The framework element.</param>
    private static void addAdorner(FrameworkElement frameworkElement)
    {
      // Removing first keeps at most one adorner from this service on the element's layer when the
      // drop item is set again.
      removeAdorner(frameworkElement);

      if (frameworkElement is not null)
      {
        AdornerLayer layer = AdornerLayer.GetAdornerLayer(frameworkElement);

        if (layer is not null)
        {
          DragDropAdorner adorner = new(frameworkElement);
          SetAdorner(frameworkElement, adorner);

          // The adorner is not hit-testable, so it never intercepts drag events meant for the
          // element underneath.
          adorner.IsHitTestVisible = false;
          layer.Add(adorner);
        }
      }
    }
    /// <summary>
    /// Removes the adorner from the specific framework element
    /// </summary>
    /// <param name="frameworkElement">The framework element.</param>
    private static void removeAdorner(FrameworkElement frameworkElement)
    {
      if (frameworkElement != null)
      {
        AdornerLayer layer = AdornerLayer.GetAdornerLayer(frameworkElement);

        if (layer != null)
        {
          DragDropAdorner adorner = GetAdorner(frameworkElement);

          if (adorner != null)
          {
            layer.Remove(adorner);
          }
        }
      }
    }
    /// <summary>
    /// Gets the adorner but ensures it exitsts before get it. 
    /// </summary>
    /// <param name="frameworkElement">The framework element.</param>
    /// <returns>The drag drop adorner.</returns>
    private static DragDropAdorner getAdorner(FrameworkElement frameworkElement)
    {
      // Creates the adorner lazily on first use. Returns null if the element still has no adorner
      // layer, and callers check for that.
      DragDropAdorner adorner = GetAdorner(frameworkElement);

      if (adorner is not null)
      {
        return adorner;
      }
      else
      {
        addAdorner(frameworkElement);
      }

      return GetAdorner(frameworkElement);
    }
  }
  /// <summary>
  /// The event arguments passed on <see cref="DragDropService"/> for drag and drop handling.
  /// </summary>
  public class DragDropServiceDropEventArgs : telrotia.Windows.DragDrop.DropCommandEventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DragDropServiceDropEventArgs"/> class.
    /// </summary>
    /// <param name="dragItem">The drag item.</param>
    /// <param name="dropItem">The drop item.</param>
    public DragDropServiceDropEventArgs(object dragItem, object dropItem)
      : base(dragItem, dropItem)
    {
      // Either value may be null. The drag item is null when the drag carried no data object.
      DragItem = dragItem;
      DropItem = dropItem;
    }
    /// <summary>
    /// Gets the drag item.
    /// </summary>
    /// <value>The drag item.</value>
    public object DragItem
    {
      get;
      private set;
    }
    /// <summary>
    /// Gets the drop item.
    /// </summary>
    /// <value>The drop item.</value>
    public object DropItem
    {
      get;
      private set;
    }
  }
}
