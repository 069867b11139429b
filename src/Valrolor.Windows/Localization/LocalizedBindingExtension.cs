/*
 * Wraps a WPF Binding so that every element property it is applied to is re-read when the
 * localization culture changes. ProvideValue records each target object and property pair through
 * weak references. On the first real use it registers this extension once with the thread's
 * LanguageChangedEventManager, and it returns the inner binding's value. When the manager raises
 * its event, ReceiveWeakEvent calls UpdateTarget on each live target's binding expression, so
 * source values and converters are evaluated again. It also removes entries whose object or
 * property has been collected.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Collections.ObjectModel;

namespace Valrolor.Windows.Localization
{
    /// <summary>
    /// This markup extension wraps a standard <see cref="Binding"/>
    /// and adds support for localized resources.
    /// </summary>
    public sealed class LocalizedBindingExtension : MarkupExtension, IWeakEventListener
    {
        /// <summary>
        /// Creates a new instance of <see cref="LocalizedBindingExtension"/>.
        /// </summary>
        public LocalizedBindingExtension()
        {
          Targets = new Collection<LocalizedBindingTarget>();
        }
        
        /// <summary>
        /// Gets or sets the underlying WPF <see cref="Binding"/>.
        /// </summary>
        public Binding Binding { get; set; }

        /// <summary>
        /// One entry per distinct target object and property pair. ProvideValue adds new pairs and
        /// prunes dead ones, and ReceiveWeakEvent prunes too.
        /// </summary>
        internal Collection<LocalizedBindingTarget> Targets { get; private set; }

        /// <summary>
        /// Ensures one listener registration per extension instance, however many targets use it.
        /// </summary>
        private bool _eventListenerAdded;

        /// <summary>
        /// ProvideValue
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
          IProvideValueTarget targetProvider = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
          if ((targetProvider == null) || (targetProvider.TargetObject == null) || (targetProvider.TargetProperty == null))
          {
            // Without a target object or property there is nothing to track, so the extension
            // itself is returned.
            return this;
          }
          // Inside a template the target is WPF's internal shared placeholder. Returning the
          // extension keeps it so it is evaluated again for each element the template creates.
          if (targetProvider.TargetObject.GetType().FullName == "System.Windows.SharedDp")
          {
            return this;
          }
          if (Binding != null)
          {
            bool bindingFound = false;
            // Iterating backwards means removing entry i never shifts the indices still to be
            // visited.
            for (int i = Targets.Count - 1; i >= 0; i--)
            {
              if (!Targets[i].TargetObject.IsAlive || !Targets[i].TargetProperty.IsAlive)
              {
                Targets.Remove(Targets[i]);
              }
              else if ((Targets[i].TargetObject.Target == targetProvider.TargetObject) &&
                      (Targets[i].TargetProperty.Target == targetProvider.TargetProperty))
              {
                // The loop keeps going after a match so that later dead entries are still pruned.
                bindingFound = true;
              }
            }
            
            if (!bindingFound)
            {
              Targets.Add(new LocalizedBindingTarget(new WeakReference(targetProvider.TargetObject),
                                                     new WeakReference(targetProvider.TargetProperty)));
            }
            
            if (!_eventListenerAdded)
            {
              // The manager keeps a strong reference to this listener, so the extension stays
              // alive while registered.
              LanguageChangedEventManager.Current.AddListener(this);
              _eventListenerAdded = true;
            }
            
            // The element receives the inner binding's own value. Without a Binding, the extension
            // itself is returned below.
            return Binding.ProvideValue(serviceProvider);
          }

          return this;
        }

        #region IWeakEventListener Members

        /// <summary>
        /// Handles only LanguageChangedEventManager events and returns false for any other manager
        /// type.
        /// </summary>
        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs args)
        {
          if (managerType == typeof(LanguageChangedEventManager))
          {
            for (int i = Targets.Count - 1; i >= 0; i--)
            {
              WeakReference targetObject = Targets[i].TargetObject;
              WeakReference targetProperty = Targets[i].TargetProperty;
              if ((targetObject != null) && (targetProperty != null) && (Binding != null) && targetObject.IsAlive && targetProperty.IsAlive)
              {
                DependencyObject target = (targetObject.Target as DependencyObject);
                DependencyProperty property = (targetProperty.Target as DependencyProperty);
                
                if ((target != null) && (property != null))
                {
                  // This is null if the property is no longer bound, for example after a local
                  // value replaced the binding. Such an entry is skipped but kept.
                  BindingExpression be = BindingOperations.GetBindingExpression(target, property);
                  if (be != null)
                  {
                    // Re-reads the source through the binding, so converters and formats pick up
                    // the new culture.
                    be.UpdateTarget();
                  }
                }
              }
              else if (((targetObject != null) && !(targetObject.IsAlive)) ||
                       ((targetProperty != null) && !(targetProperty.IsAlive)))
              {
                // Target is not valid, either WeakReference has been collected, so no need to track anymore.
                Targets.Remove(Targets[i]);
              }
            }
            
            return true;
          }
          
          return false;
        }

        #endregion
    }
}
