/*
 * A weak event manager, one instance per thread through Current, that passes the current
 * LocalizationEnvironment's CurrentLocalizationCultureChanged event on to registered
 * IWeakEventListener objects. AddListener records the listener in the manager's own list and
 * registers it with the base class against the environment, and the base class then calls
 * StartListening to hook the event. When the culture changes, the handler delivers the event to
 * that own list. RefreshLocalizedResources sends the same notification on demand.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Valrolor.Common;

namespace Valrolor.Windows.Localization
{
    /// <summary>
    /// A custom weak event manager that allows subscribers to be notified whenever
    /// the LocalizationEnvironment.CurrentLocalizationCulture changes.
    /// </summary>
    internal class LanguageChangedEventManager : WeakEventManager
    {
        /// <summary>
        /// The list that both the culture-change handler and RefreshLocalizedResources deliver to,
        /// instead of the per-source lists the base class keeps.
        /// </summary>
        private readonly WeakEventManager.ListenerList _listeners = new WeakEventManager.ListenerList();

        /// <summary>
        /// Strong references to the registered listeners, each added at most once, so a listener
        /// stays reachable while it is registered even though listener lists are weak.
        /// RemoveListener drops it again.
        /// </summary>
        private readonly List<IWeakEventListener> _keepAliveList = new List<IWeakEventListener>();

        private LanguageChangedEventManager()
        {
        }

        /// <summary>
        /// Get the LanguageChangedEventManager for the current thread.
        /// </summary>
        internal static LanguageChangedEventManager Current
        {
            get
            {
                // GetCurrentManager and SetCurrentManager keep one manager per type in the current
                // thread's weak event table, so the instance is created on the first call and
                // reused after that.
                LanguageChangedEventManager manager = (GetCurrentManager(typeof(LanguageChangedEventManager)) as LanguageChangedEventManager);
                if ((manager == null))
                {
                    manager = new LanguageChangedEventManager();
                    SetCurrentManager(typeof(LanguageChangedEventManager), manager);
                }

                return manager;
            }
        }
        
        internal void AddListener(IWeakEventListener listener)
        {
            _listeners.Add(listener);
            if (!(_keepAliveList.Contains(listener)))
            {
               _keepAliveList.Add(listener);
            }
            // Registers against the environment that is current at call time. The base class calls
            // StartListening when the first listener for that source arrives. RemoveListener must
            // see the same environment instance for the base to match the registration.
            ProtectedAddListener(LocalizationEnvironment.CurrentEnvironment, listener);
        }
        
        internal void RemoveListener(IWeakEventListener listener)
        {
            _listeners.Remove(listener);
            if (_keepAliveList.Contains(listener))
            {
               _keepAliveList.Remove(listener);
            }
            ProtectedRemoveListener(LocalizationEnvironment.CurrentEnvironment, listener);
        }

        /// <summary>
        /// Notify any listeners that the localized resources have changed.
        /// </summary>
        internal void RefreshLocalizedResources()
        {
            // EventArgs.Empty lets listeners react exactly as they would to a real culture change.
            DeliverEventToList(this, EventArgs.Empty, _listeners);
        }

        /// <summary>
        /// Called by the base class for the first listener of a source. Sources that are not a
        /// LocalizationEnvironment are ignored.
        /// </summary>
        protected override void StartListening(object source)
        {
            LocalizationEnvironment localizationEnvironment = (source as LocalizationEnvironment);
            if ((localizationEnvironment != null))
            {
                localizationEnvironment.CurrentLocalizationCultureChanged += LocalizationEnvironment_CurrentLocalizationCultureChanged;
            }
        }
        
        protected override void StopListening(object source)
        {
            LocalizationEnvironment localizationEnvironment = (source as LocalizationEnvironment);
            if ((localizationEnvironment != null))
            {
                localizationEnvironment.CurrentLocalizationCultureChanged -= LocalizationEnvironment_CurrentLocalizationCultureChanged;
            }
        }
        
        /// <summary>
        /// This event handler will be invoked by the localization environment
        /// whenever its CurrentLocalizationCulture property changes.
        /// </summary>
        private void LocalizationEnvironment_CurrentLocalizationCultureChanged(object sender, EventArgs args)
        {
            // Null args deliver nothing.
            if ((args != null))
            {
                DeliverEventToList(this, args, _listeners);
            }
        }
    }
}
