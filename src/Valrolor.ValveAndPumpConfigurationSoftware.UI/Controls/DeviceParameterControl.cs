/*
 * A WPF control that shows the DeviceParameter found in its DataContext and exposes dependency
 * properties that tell its template how to present it. The control subscribes to the parameter's
 * PropertyChanged event and keeps ValueNotationToUse in step with the parameter's
 * SelectedValueNotation. ForceValueNotationType can override that choice with a notation picked by
 * runtime type name. UpdateValueNotationToUse runs after a DataContext change, a
 * SelectedValueNotation change or a ForceValueNotationType change. A static drag-and-drop command
 * writes a dragged parameter as a reference into a ReferenceValueNotation's integer parameter on
 * the device.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Services;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class DeviceParameterControl : Control
    {
        #region Dependency Properties

        public static readonly DependencyProperty ContinuousUpdateWhileVisibleProperty = DependencyProperty.Register("ContinuousUpdateWhileVisible", typeof(bool), typeof(DeviceParameterControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowInEditModeProperty = DependencyProperty.Register("ShowInEditMode", typeof(bool), typeof(DeviceParameterControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowAsFlagProperty = DependencyProperty.Register("ShowAsFlag", typeof(bool), typeof(DeviceParameterControl), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowInfoToggleButtonProperty = DependencyProperty.Register("ShowInfoToggleButton", typeof(bool), typeof(DeviceParameterControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowUnitProperty = DependencyProperty.Register("ShowUnit", typeof(bool), typeof(DeviceParameterControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowCheckBoxDescriptionProperty = DependencyProperty.Register("ShowCheckBoxDescription", typeof(bool), typeof(DeviceParameterControl), new PropertyMetadata(true));

        public static readonly DependencyProperty IsContextMenuOpenProperty = DependencyProperty.Register("IsContextMenuOpen", typeof(bool), typeof(DeviceParameterControl), new PropertyMetadata(false));

        public static readonly DependencyProperty InvisibilityProperty = DependencyProperty.Register("Invisibility", typeof(Visibility), typeof(DeviceParameterControl), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty ForceValueNotationTypeProperty = DependencyProperty.Register
        (
            "ForceValueNotationType",
            typeof(string),
            typeof(DeviceParameterControl),
            new PropertyMetadata
            (
                null,
                (DependencyObject s, DependencyPropertyChangedEventArgs a) =>
                {
                    // WPF calls this on every value change, including a reset to null, so clearing
                    // the forced type falls back to the selected notation.
                    if (s is DeviceParameterControl @this)
                        @this.UpdateValueNotationToUse();
                }
            )
        );

        /// <summary>
        /// Filled in by UpdateValueNotationToUse from either the forced or the selected notation;
        /// stays null while no DeviceParameter is attached.
        /// </summary>
        public static readonly DependencyProperty ValueNotationToUseProperty = DependencyProperty.Register("ValueNotationToUse", typeof(IValueNotation), typeof(DeviceParameterControl), new PropertyMetadata(null));

        /// <summary>
        /// The default of true matches the default null ForceValueNotationType, where no forced
        /// notation is in effect.
        /// </summary>
        public static readonly DependencyProperty IsForceValueNotationNotInUseProperty = DependencyProperty.Register("IsForceValueNotationNotInUse", typeof(bool), typeof(DeviceParameterControl), new PropertyMetadata(true));

        public static readonly DependencyProperty LayoutProperty = DependencyProperty.Register("Layout", typeof(DeviceParameterControlLayout), typeof(DeviceParameterControl), new PropertyMetadata(DeviceParameterControlLayout.Standard));

        public static readonly DependencyProperty AutoUpdateMinWidthProperty = DependencyProperty.Register("AutoUpdateMinWidth", typeof(bool), typeof(DeviceParameterControl), new PropertyMetadata(false));

        #endregion

        static DeviceParameterControl()
        {
            // Makes the control look up its default style under its own type, so its template
            // comes from the theme resources.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DeviceParameterControl), new FrameworkPropertyMetadata(typeof(DeviceParameterControl)));
        }

        public DeviceParameterControl()
        {
            // CanExecute only checks the dragged item, so a drop on any target is accepted; the
            // target's shape is checked inside the handler.
            MapReferenceDeviceParameterCommand = new DelegateCommand<DragDropServiceDropEventArgs>(x => x.DragItem is DeviceParameter, x =>
               {
                   // The drop does nothing unless the dragged item is a DeviceParameter and the
                   // drop target presents a ReferenceValueNotation.
                   if (x.DragItem is DeviceParameter draggedDeviceParameter &&
                       x.DropItem is ContentPresenter dropItem &&
                       dropItem.Content is ReferenceValueNotation valueNotation)
                   {
                       // Builds the reference text as an ampersand followed by the dragged
                       // parameter's InternalName, for example "&Speed", and lets the notation
                       // turn it into a numeric value.
                       decimal value = (decimal)valueNotation.ParseString($"&{draggedDeviceParameter.InternalName}");

                       // Only a notation backed by an IntegerDeviceParameter is written; for any
                       // other parameter type the drop has no effect.
                       if (valueNotation.DeviceParameter is IntegerDeviceParameter integerDeviceParameter)
                       {
                           // The drop target is stored on the service before the write, so the
                           // service holds this context while the write runs.
                           DeviceParameterErrorDecorationService.CurrentContext = dropItem;
                           // The write lock is set to the new value before the write is sent.
                           integerDeviceParameter.SetWriteLock(value);
                           integerDeviceParameter.DeviceShell.Write(integerDeviceParameter, integerDeviceParameter.ToByteArray(value), true, true, true, true, true);
                       }
                   }
               });

            // The DeviceParameter is resolved from DataContext rather than from a dependency
            // property, so it changes whenever this event fires.
            DataContextChanged += DeviceParameterControl_DataContextChanged;
        }

        private void DeviceParameterControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Unhooking the old parameter first stops its SelectedValueNotation changes from
            // updating this control after it has moved to a new DataContext.
            if (DeviceParameter != null)
            {
                // release event handler
                DeviceParameter.PropertyChanged -= DeviceParameter_PropertyChanged;
            }

            // A DataContext that is not a DeviceParameter leaves this null, and the notation
            // properties are then cleared by the call below.
            DeviceParameter = DataContext as DeviceParameter;

            if (DeviceParameter != null)
            {
                // register event handler
                DeviceParameter.PropertyChanged += DeviceParameter_PropertyChanged;
            }

            UpdateValueNotationToUse();
        }

        private void DeviceParameter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Only a change of SelectedValueNotation matters; other property changes on the
            // parameter are ignored.
            if (args.PropertyName == nameof(DeviceParameter.SelectedValueNotation))
                UpdateValueNotationToUse();
        }

        private void UpdateValueNotationToUse()
        {
            // PropertyChanged may be raised on a worker thread, and dependency properties can only
            // be set on the dispatcher thread, so the call is re-run there synchronously.
            if (!Dispatcher.CheckAccess())
                Dispatcher.Invoke(() => UpdateValueNotationToUse());
            else
            {
                if (ForceValueNotationType == null)
                {
                    ValueNotationToUse = DeviceParameter?.SelectedValueNotation;
                    IsForceValueNotationNotInUse = true;
                }
                else
                {
                    // Matches the simple class name without its namespace, and the first match
                    // wins. For example, "ReferenceValueNotation" picks the parameter's
                    // ReferenceValueNotation instance if it has one.
                    IValueNotation forcedValueNotation = DeviceParameter?.ValueNotations.FirstOrDefault(x => x.GetType().Name == ForceValueNotationType);

                    // With no match, the selected notation is shown, and the flag below stays true
                    // to signal that the forced type was not applied.
                    ValueNotationToUse = forcedValueNotation ?? DeviceParameter?.SelectedValueNotation;

                    IsForceValueNotationNotInUse = forcedValueNotation == null;
                }
            }
        }

        public bool ContinuousUpdateWhileVisible
        {
            get => (bool)GetValue(ContinuousUpdateWhileVisibleProperty);
            set => SetValue(ContinuousUpdateWhileVisibleProperty, value);
        }

        public bool ShowInEditMode
        {
            get => (bool)GetValue(ShowInEditModeProperty);
            set => SetValue(ShowInEditModeProperty, value);
        }

        public bool ShowAsFlag
        {
            get => (bool)GetValue(ShowAsFlagProperty);
            set => SetValue(ShowAsFlagProperty, value);
        }

        public bool ShowInfoToggleButton
        {
            get => (bool)GetValue(ShowInfoToggleButtonProperty);
            set => SetValue(ShowInfoToggleButtonProperty, value);
        }

        public bool ShowUnit
        {
            get => (bool)GetValue(ShowUnitProperty);
            set => SetValue(ShowUnitProperty, value);
        }

        public bool ShowCheckBoxDescription
        {
            get => (bool)GetValue(ShowCheckBoxDescriptionProperty);
            set => SetValue(ShowCheckBoxDescriptionProperty, value);
        }

        public bool IsContextMenuOpen
        {
            get => (bool)GetValue(IsContextMenuOpenProperty);
            set
            {
                SetValue(IsContextMenuOpenProperty, value);
            }
        }

        public Visibility Invisibility
        {
            get => (Visibility)GetValue(InvisibilityProperty);
            set => SetValue(InvisibilityProperty, value);
        }

        public string ForceValueNotationType
        {
            get => (string)GetValue(ForceValueNotationTypeProperty);
            set => SetValue(ForceValueNotationTypeProperty, value);
        }

        public IValueNotation ValueNotationToUse
        {
            get => (IValueNotation)GetValue(ValueNotationToUseProperty);
            set => SetValue(ValueNotationToUseProperty, value);
        }

        public bool IsForceValueNotationNotInUse
        {
            get => (bool)GetValue(IsForceValueNotationNotInUseProperty);
            set => SetValue(IsForceValueNotationNotInUseProperty, value);
        }

        public DeviceParameterControlLayout Layout
        {
            get => (DeviceParameterControlLayout)GetValue(LayoutProperty);
            set => SetValue(LayoutProperty, value);
        }

        public bool AutoUpdateMinWidth
        {
            get => (bool)GetValue(AutoUpdateMinWidthProperty);
            set => SetValue(AutoUpdateMinWidthProperty, value);
        }

        /// <summary>
        /// Static, yet reassigned by every constructor call, so all controls share whichever
        /// instance the most recent constructor created.
        /// </summary>
        public static DelegateCommand<DragDropServiceDropEventArgs> MapReferenceDeviceParameterCommand { get; private set; }

        #region Private Property

        /// <summary>
        /// Holds the parameter that currently has this control's PropertyChanged handler attached.
        /// </summary>
        private DeviceParameter DeviceParameter { get; set; }

        #endregion
    }
}
