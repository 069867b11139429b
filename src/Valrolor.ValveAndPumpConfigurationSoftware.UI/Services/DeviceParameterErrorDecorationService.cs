using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Valrolor.Common;
using Valrolor.FieldBusCommunication;
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Services
{
    /// <summary>
    /// This class can be used to add an ErrorAdorner borders around Controls
    /// which framworkelement/dependencyobject has attached a DeviceParameter
    /// This decorator are currently created after a read or write complete of the corresponding device parameter
    /// </summary>
    public class DeviceParameterErrorDecorationService : DependencyObject
    {
        #region Fields

        /// <summary>
        /// Shared by every decorated element. It is set before a read or write, and a completion
        /// that passes the context check resets it to null.
        /// </summary>
        private static object _currentContext;

        private static readonly ConditionalWeakTable<DependencyObject, Dictionary<DependencyProperty, Action<DeviceParameter>[]>> _registeredActions =
            new ConditionalWeakTable<DependencyObject, Dictionary<DependencyProperty, Action<DeviceParameter>[]>>();

        #endregion Fields

        #region Properties

        /// <summary>
        /// This property can be used to add an ErrorAdorner to a DependencyObject (WPF UI Element).
        /// If the corresponding device parameter has an read or write error and a LastDownloadTransmission/LastUploadTransmission
        /// with an abort code an ErrorAdorner will be added.
        /// </summary>
        public static readonly DependencyProperty DeviceParameterProperty =
            DependencyProperty.RegisterAttached
            (
               "DeviceParameter",
                typeof(DeviceParameter),
                typeof(DeviceParameterErrorDecorationService),
                new PropertyMetadata(null, onDeviceParameterChanged)
            );

        /// <summary>
        /// This property can be used to add an ErrorAdorner to a DependencyObject (WPF UI Element).
        /// If the corresponding device parameter has an read or write error and a LastDownloadTransmission/LastUploadTransmission
        /// with an abort code an ErrorAdorner will be added.
        /// </summary>
        public static readonly DependencyProperty DeviceParameter2Property =
            DependencyProperty.RegisterAttached
            (
               "DeviceParameter2",
                typeof(DeviceParameter),
                typeof(DeviceParameterErrorDecorationService),
                new PropertyMetadata(null, onDeviceParameterChanged)
            );

        /// <summary>
        /// This property can be used to store and identify a device parameter which leads
        /// to a error.
        /// e.g.: EndlessCount: If we read or write some data in a NumericUpDown Control
        ///       an error could occour. Then we need to show an ErrorAdorner in red. On that File/Tab
        ///       we could read or write a lot of device parameters. One of this Parameters is reading Data
        ///       the other Parameter is writing data. If the reading or writing error is reading we need also
        ///       show the ErrorAdorner in a specific area in red. This property can be used to identify that device parameter.
        /// </summary>
        public static readonly DependencyProperty ContextProperty =
            DependencyProperty.RegisterAttached
           (
               "Context",
                typeof(object),
                typeof(DeviceParameterErrorDecorationService),
                new PropertyMetadata(null)
           );

        /// <summary>
        /// This property can be used to ignore the context, which is stored in the static variable CurrentContext.
        /// </summary>
        public static readonly DependencyProperty IgnoreContextProperty =
            DependencyProperty.RegisterAttached
           (
               "IgnoreContext",
                typeof(bool),
                typeof(DeviceParameterErrorDecorationService),
                new PropertyMetadata(false)
           );



        /// <summary>
        /// This property can be used to add an ErrorAdorner to a DependencyObject (WPF UI Element).
        /// during writing a complete File, e.g.: EndlessCount
        /// </summary>
        public static readonly DependencyProperty ErrorDecorationInformationProperty =
            DependencyProperty.RegisterAttached
           (
               "ErrorDecorationInformation",
                typeof(ErrorDecorationInformation),
                typeof(DeviceParameterErrorDecorationService),
                new PropertyMetadata(null, onErrorDecorationInformationChanged)
           );

        /// <summary>
        /// A completion adorns its element only if the element's Context matches this value. After
        /// the reset to null, only elements whose Context is null still match.
        /// </summary>
        public static object CurrentContext
        {
            get
            {
                return _currentContext;
            }
            set
            {
                _currentContext = value;
            }
        }

        #endregion Properties

        #region method access for property DeviceParameterProperty, ErrorDecorationInformationProperty

        public static DeviceParameter GetDeviceParameter(DependencyObject obj)
        {
            return (DeviceParameter)obj.GetValue(DeviceParameterProperty);
        }
        public static void SetDeviceParameter(DependencyObject obj, DeviceParameter value)
        {
            obj.SetValue(DeviceParameterProperty, value);
        }



        public static DeviceParameter GetDeviceParameter2(DependencyObject obj)
        {
            return (DeviceParameter)obj.GetValue(DeviceParameter2Property);
        }
        public static void SetDeviceParameter2(DependencyObject obj, DeviceParameter value)
        {
            obj.SetValue(DeviceParameter2Property, value);
        }


        public static object GetContext(DependencyObject obj)
        {
            return obj.GetValue(ContextProperty);
        }
        public static void SetContext(DependencyObject obj, object value)
        {
            obj.SetValue(ContextProperty, value);
        }

        public static bool GetIgnoreContext(DependencyObject obj)
        {
            return (bool)obj.GetValue(IgnoreContextProperty);
        }
        public static void SetIgnoreContext(DependencyObject obj, bool value)
        {
            obj.SetValue(IgnoreContextProperty, value);
        }




        public static ErrorDecorationInformation GetErrorDecorationInformation(DependencyObject obj)
        {
            return (ErrorDecorationInformation)obj.GetValue(ErrorDecorationInformationProperty);
        }
        public static void SetErrorDecorationInformation(DependencyObject obj, ErrorDecorationInformation value)
        {
            obj.SetValue(ErrorDecorationInformationProperty, value);
        }

        #endregion method access for property DeviceParameterProperty, ErrorDecorationInformationProperty

        #region method handling for property DeviceParameterProperty, ErrorDecorationInformationProperty

        /// <summary>
        /// Both DeviceParameter and DeviceParameter2 use this callback, so one element can be
        /// decorated for two parameters. Each call builds new delegates that capture this sender.
        /// </summary>
        private static void onDeviceParameterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            Action<DeviceParameter> readParameterCompleteAction = (x) =>
            {
                // A read without an upload transmission, or one that completed without abort, adds
                // no adorner and leaves CurrentContext unchanged.
                if (x.LastUploadTransmission != null)//parameter read
                {
                    if (x.LastUploadTransmission.IsComplete == false)//timeout
                    {
                        // Context and adorner layer are touched only on the element's dispatcher.
                        // The outer return runs before this work does.
                        sender.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            //could be that it is an timeout??
                            object context = null;
                            context = GetContext(sender);

                            // Without IgnoreContext, this passes only when CurrentContext and
                            // Context are the same reference or both null.
                            if (!GetIgnoreContext(sender))//if Context should NOT be ignored we need to check if sender context equals context which was written
                            {
                                if (CurrentContext != null && context != null && !CurrentContext.Equals(context))// Context and CurrentContext will not equals
                                {
                                    return;
                                }
                                else if(CurrentContext != context)//CurrentContext and Context will not equal
                                {
                                    return;
                                }
                            }

                           

                            // Clearing here means later completions on elements with a non-null
                            // Context are skipped until CurrentContext is set again.
                            CurrentContext = null;//Clean Context because Read/Write were complete

                            // A sender that is not a FrameworkElement becomes null and gets no
                            // adorner.
                            addErrorAdorner(
                                sender as FrameworkElement,
                                new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.UI.Services.Properties.Resources.DeviceParameterErrorDecorationService_TimeoutMessage));
                            return;
                        }));

                        return;
                    }
                    else if (x.LastUploadTransmission.IsAbortError)
                    {
                        sender.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            object context = null;
                            context = GetContext(sender);

                            // Without IgnoreContext, this passes only for the same reference or
                            // both null.
                            if (!GetIgnoreContext(sender))
                            {
                                if (CurrentContext != null && !CurrentContext.Equals(context))//CurrentContext and Context will not equal
                                {
                                    return;
                                }
                                else if (CurrentContext != context)//CurrentContext and Context will not equal
                                {
                                    return;
                                }
                            }

                            CurrentContext = null;//Clean Context because Read/Write were complete

                            addErrorAdorner(
                                sender as FrameworkElement,
                                new LocalizedString(() => x.LastUploadTransmission.AbortCode.ToString()));
                            return;

                        }));

                        return;
                    }
                   
                }
            };
            Action<DeviceParameter> writeParameterCompleteAction = (x) =>
            {
                // The context check runs before the result is inspected, so a successful write
                // that passes the check also clears CurrentContext.
                sender.Dispatcher.BeginInvoke((Action)(() =>
                {
                    object context = null;
                    context = GetContext(sender);

                    if (!GetIgnoreContext(sender))//if Context should NOT be ignored we need to check if sender context equals context which was written
                    {
                        // Without IgnoreContext, this passes when both are null or
                        // CurrentContext.Equals(Context) holds. Equal but distinct instances count
                        // as a match here, unlike on the read paths.
                        if (CurrentContext == null && context == null)//CurrentContext and Context will equals(CurrentContext in this case must be null. Otherwise it would not be "EQUAL")
                        {
                            //Context and CurrentContext are equals. Because CurrentContext variable was not set before. This happens when the user change some context
                            //e.g: MULTIACTUATOR -> Parameters tab is visible(CurrentContext=null) -> user change to MULTIACTUATOR ->Switch to Parameters tab(CurrentContext=null)
                        }
                        else if(CurrentContext != null && context == null || CurrentContext == null && context!=null)
                        {
                            return;//Contexts are not equal. User has a tabpage open but writed data to another tab. Skip this error because it is not relevant to current tabpage (which hasn't error)
                        }
                        else if(CurrentContext!=null)
                        {
                            if (!CurrentContext.Equals(context))//Compare context instance itself
                            {
                                return;//Contexts are not equal. User has a tabpage open but writed data to another tab. Skip this error because it is not relevant to current tabpage (which hasn't error)
                            }
                        }                       
                    }

                    CurrentContext = null;//Clean Context because Read/Write were complete

                    // A write without a download transmission only clears the context.
                    if(x.LastDownloadTransmission != null) //parameter write
                    {
                        // An incomplete transmission is treated as a timeout and shows the
                        // localized timeout text, not an abort code.
                        if (x.LastDownloadTransmission.IsComplete == false)//timeout
                        {

                            addErrorAdorner(
                                sender as FrameworkElement,
                                new LocalizedString(() => Valrolor.ValveAndPumpConfigurationSoftware.UI.Services.Properties.Resources.DeviceParameterErrorDecorationService_TimeoutMessage));
                            return;
                        }
                        else if (x.LastDownloadTransmission.IsAbortError)
                        {
                            addErrorAdorner(
                                sender as FrameworkElement,
                                new LocalizedString(() => x.LastDownloadTransmission.AbortCode.ToString()));
                        }
                    }

                    
                }));

                return;
            };

            //Unregister older Event Handler
            if (args.OldValue != null)
            {
                DeviceParameter deviceParameter = args.OldValue as DeviceParameter;
                Dictionary<DependencyProperty, Action<DeviceParameter>[]> registered = _registeredActions.GetOrCreateValue(sender);
                Action<DeviceParameter>[] oldActions;
                if (deviceParameter != null && registered.TryGetValue(args.Property, out oldActions))
                {
                    deviceParameter.DeviceShell.UnregisterWriteCompleteAction(deviceParameter, oldActions[1]);
                    deviceParameter.DeviceShell.UnregisterReadCompleteAction(deviceParameter, oldActions[0]);
                    registered.Remove(args.Property);
                }
            }

            //Register new Event Handler
            if (args.NewValue != null)
            {
                // Registration is keyed on the parameter's own DeviceShell, so the parameter must
                // have a shell when it is attached.
                DeviceParameter deviceParameter = args.NewValue as DeviceParameter;
                if (deviceParameter != null)
                {
                    deviceParameter.DeviceShell.RegisterReadCompleteAction(deviceParameter, readParameterCompleteAction);
                    deviceParameter.DeviceShell.RegisterWriteCompleteAction(deviceParameter, writeParameterCompleteAction);
                    _registeredActions.GetOrCreateValue(sender)[args.Property] = new[] { readParameterCompleteAction, writeParameterCompleteAction };
                }
            }


        }

        /// <summary>
        /// Moves the element from the old shared information to the new one. The Contains checks
        /// keep each element listed at most once.
        /// </summary>
        private static void onErrorDecorationInformationChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            //unregister old event handler
            ErrorDecorationInformation errorDecorationInformationOld = args.OldValue as ErrorDecorationInformation;
            if (errorDecorationInformationOld != null)
            {
                errorDecorationInformationOld.PropertyChanged -= onErrorDecorationInformationPropertyChanged;

                FrameworkElement currentFrameworkElement = sender as FrameworkElement;
                if (currentFrameworkElement != null && errorDecorationInformationOld.FrameworkElements.Contains(currentFrameworkElement))
                {
                    errorDecorationInformationOld.FrameworkElements.Remove(currentFrameworkElement);
                }
            }


            //register new event handler
            ErrorDecorationInformation errorDecorationInformationNew = args.NewValue as ErrorDecorationInformation;
            if (errorDecorationInformationNew != null)
            {
                // One subscription is added per attached element. A shared instance on N elements
                // therefore receives N calls for each change.
                errorDecorationInformationNew.PropertyChanged += onErrorDecorationInformationPropertyChanged;

                FrameworkElement currentFrameworkElement = sender as FrameworkElement;
                if (currentFrameworkElement != null && !errorDecorationInformationNew.FrameworkElements.Contains(currentFrameworkElement))
                {
                    errorDecorationInformationNew.FrameworkElements.Add(currentFrameworkElement);
                }
            }
        }

        private static void onErrorDecorationInformationPropertyChanged(Object sender, PropertyChangedEventArgs args)
        {
            // Only ErrorText changes produce adorners.
            if (args.PropertyName == "ErrorText")
            {
                ErrorDecorationInformation errorDecorationInformation = sender as ErrorDecorationInformation;
                if (errorDecorationInformation != null)
                {
                    // A null or empty text adds nothing. This also stops the reset below from
                    // triggering another pass.
                    if (!String.IsNullOrEmpty(errorDecorationInformation.ErrorText))
                    {
                        // Copied into a local because ErrorText is cleared below, before the
                        // adorner's lambda reads it.
                        string errorText = errorDecorationInformation.ErrorText ?? "";
                        foreach (FrameworkElement frameworkElement in errorDecorationInformation.FrameworkElements)
                        {
                            addErrorAdorner(frameworkElement, new LocalizedString(() => errorText));
                        }
                        // Resetting to null lets the same text be reported again later. With
                        // several subscriptions, the later calls read the cleared text and add
                        // nothing.
                        errorDecorationInformation.ErrorText = null;
                    }
                }
            }
        }

        /// <summary>
        /// Helper method for adding an error adorner. Represented as duplication from DeviceParameterErrorText service
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="errorMessage"></param>
        private static void addErrorAdorner(FrameworkElement frameworkElement, LocalizedString errorMessage)
        {
            // Every call adds a new adorner. Nothing happens when the element is null or has no
            // adorner layer above it in the visual tree.
            AdornerLayer adornerLayer = null;
            ErrorAdorner currentAdorner = null;
            //get framework element (which is associated with the device parameter)

            if (frameworkElement != null)
            {
                //add Error-Adorner to FrameworkElement
                adornerLayer = AdornerLayer.GetAdornerLayer(frameworkElement);
                if (adornerLayer != null)
                {
                    currentAdorner = new ErrorAdorner(frameworkElement);
                    currentAdorner.ErrorMessage = errorMessage;
                    // Clicks pass through the adorner to the control, whose PreviewMouseDown then
                    // removes it.
                    currentAdorner.IsHitTestVisible = false;

                    adornerLayer.Add(currentAdorner);
                    // A left or right click anywhere in the main window removes the adorner.
                    registerRemoveAdornerEvents(adornerLayer, currentAdorner, App.CurrentApp.MainWindow);
                    //Also register Remove-Adorner Events on next FindVisualParent<Window> && if that window is not the MainWindow
                    Window win = ViewModelBase.FindParent<Window>(frameworkElement);
                    if(win != null)
                    {
                        // The main window is skipped here so its handlers are not registered
                        // twice. Another owning window, such as a dialog, gets its own handlers.
                        if(win != App.CurrentApp.MainWindow)
                        {
                            registerRemoveAdornerEvents(adornerLayer, currentAdorner, win);
                        }
                    }

                    //register Remove-Adorner events
                    //clicking on the same framework element
                    MouseButtonEventHandler previewMouseDownEventHandler = null;
                    // Declared as null first so the lambda can unsubscribe itself. Each handler
                    // removes only its own subscription.
                    previewMouseDownEventHandler =
                        (s, a) =>
                        {
                            adornerLayer.Remove(currentAdorner);
                            frameworkElement.PreviewMouseDown -= previewMouseDownEventHandler;
                        };
                    frameworkElement.PreviewMouseDown += previewMouseDownEventHandler;
                    //clicking on the controls
                    KeyboardFocusChangedEventHandler previewLostKeyboardFocus = null;
                    previewLostKeyboardFocus =
                        (s, a) =>
                        {
                            adornerLayer.Remove(currentAdorner);
                            frameworkElement.PreviewLostKeyboardFocus -= previewLostKeyboardFocus;
                        };
                    frameworkElement.PreviewLostKeyboardFocus += previewLostKeyboardFocus;
                    //press key additionaly
                    KeyEventHandler previewKeyDown = null;
                    previewKeyDown =
                        (s, a) =>
                        {
                            adornerLayer.Remove(currentAdorner);
                            frameworkElement.PreviewKeyDown -= previewKeyDown;
                        };
                    frameworkElement.PreviewKeyDown += previewKeyDown;
                }
            }
        }

        /// <summary>
        /// Uses preview events, so the adorner is removed before child controls handle the click. A
        /// null window registers nothing.
        /// </summary>
        private static void registerRemoveAdornerEvents(AdornerLayer adornerLayer, ErrorAdorner adorner, Window window)
        {
            //Complete Window
            if (window != null)
            {
                MouseButtonEventHandler mouseClickEventHandler = null;
                mouseClickEventHandler =
                    (s, a) =>
                    {
                        adornerLayer.Remove(adorner);
                        window.PreviewMouseLeftButtonDown -= mouseClickEventHandler;
                        window.PreviewMouseRightButtonDown -= mouseClickEventHandler;
                    };
                window.PreviewMouseLeftButtonDown += mouseClickEventHandler;
                window.PreviewMouseRightButtonDown += mouseClickEventHandler;
            }
        }



        #endregion method handling for property DeviceParameterProperty, ErrorDecorationProperty
    }
}
