/*
 * Chooses which of several tagged child elements to present as DeviceContent for the current
 * DeviceModel. Elements mark themselves with the ModelContentType and GenerationContentType
 * attached properties. The change callback waits until the element is loaded, finds the enclosing
 * canvas, detaches the element from its panel and adds it to the canvas's private list. Every
 * registration and every DeviceModel change then reruns the selection. The selection compares the
 * model's category and hardware generation against each element's tags, preferring an exact pair,
 * then a half match, then an untagged fallback.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.Windows;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    public class DeviceSpecificContentCanvas : ContentControl
    {
        public static readonly DependencyProperty DeviceModelProperty;
        public static readonly DependencyProperty DeviceContentProperty;
        /// <summary>
        /// Attached property identifiers. Both default to None and share one change callback, so
        /// setting either on an element registers that element with its enclosing canvas.
        /// </summary>
        public static readonly DependencyProperty ModelContentTypeProperty;
        public static readonly DependencyProperty GenerationContentTypeProperty;

        static DeviceSpecificContentCanvas()
        {
            // Any new DeviceModel, null included, triggers a fresh selection. Only instances of
            // this control carry this property, so the cast in the callback finds one.
            DeviceModelProperty = DependencyProperty.Register(
                name: nameof(DeviceModel),
                propertyType: typeof(HydraulicDeviceModel),
                ownerType: typeof(DeviceSpecificContentCanvas),
                typeMetadata: new PropertyMetadata(
                    defaultValue: null,
                    propertyChangedCallback:
                        (s, a) =>
                            (s as DeviceSpecificContentCanvas)
                                .updateDeviceContent()));

            // Holds the selected element, or null. It has no callback and is written in this class
            // by updateDeviceContent.
            DeviceContentProperty = DependencyProperty.Register(
                name: nameof(DeviceContent),
                propertyType: typeof(object),
                ownerType: typeof(DeviceSpecificContentCanvas),
                typeMetadata: new PropertyMetadata(
                    defaultValue: null,
                    propertyChangedCallback:
                        null));

            ModelContentTypeProperty = DependencyProperty.RegisterAttached(
                name: "ModelContentType",
                propertyType: typeof(DeviceSpecificModelContentType),
                ownerType: typeof(DeviceSpecificContentCanvas),
                defaultMetadata: new PropertyMetadata(
                    defaultValue: DeviceSpecificModelContentType.None,
                    propertyChangedCallback: onContentTypeChanged));

            GenerationContentTypeProperty = DependencyProperty.RegisterAttached(
                name: "GenerationContentType",
                propertyType: typeof(DeviceSpecificGenerationContentType),
                ownerType: typeof(DeviceSpecificContentCanvas),
                defaultMetadata: new PropertyMetadata(
                    defaultValue: DeviceSpecificGenerationContentType.None,
                    propertyChangedCallback: onContentTypeChanged));

            // Makes WPF look up the theme style keyed to this type instead of the ContentControl
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(
                forType: typeof(DeviceSpecificContentCanvas),
                typeMetadata: new FrameworkPropertyMetadata(typeof(DeviceSpecificContentCanvas)));
        }

        #region Public Properties

        public HydraulicDeviceModel DeviceModel
        {
            get => (HydraulicDeviceModel)GetValue(DeviceModelProperty);
            set => SetValue(DeviceModelProperty, value);
        }

        public object DeviceContent
        {
            get => GetValue(DeviceContentProperty);
            set => SetValue(DeviceContentProperty, value);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Static accessor pair that XAML uses for the attached ModelContentType. The getter
        /// returns None for objects that were never tagged.
        /// </summary>
        public static DeviceSpecificModelContentType GetModelContentType(DependencyObject obj)
        {
            return (DeviceSpecificModelContentType)obj.GetValue(ModelContentTypeProperty);
        }

        public static void SetModelContentType(DependencyObject obj, DeviceSpecificModelContentType value)
        {
            obj.SetValue(ModelContentTypeProperty, value);
        }

        public static DeviceSpecificGenerationContentType GetGenerationContentType(DependencyObject obj)
        {
            return (DeviceSpecificGenerationContentType)obj.GetValue(GenerationContentTypeProperty);
        }

        public static void SetGenerationContentType(DependencyObject obj, DeviceSpecificGenerationContentType value)
        {
            obj.SetValue(GenerationContentTypeProperty, value);
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Elements registered through addToParent, in registration order. The order decides ties,
        /// because every tier of the selection takes the first match; a Contains check keeps
        /// duplicates out.
        /// </summary>
        private List<DependencyObject> DeviceContentObjects { get; } = new List<DependencyObject>();

        #endregion

        #region Private Methods

        /// <summary>
        /// Picks DeviceContent in three tiers. Example: for an axis control valve model of
        /// generation X15, an element tagged (AxisControlValve, X15) wins. Failing that, the first
        /// element tagged (AxisControlValve, None) or (None, X15) wins. Failing that, the first
        /// element tagged (None, None) wins, or the result is null when there is none.
        /// </summary>
        private void updateDeviceContent()
        {
            // A null model clears the content. This check must come first, because the generation
            // lookup below dereferences DeviceModel.
            if (DeviceModel is null)
            {
                DeviceContent = null;
                return;
            }

            // Any followed by First scans the list twice with the same predicate. First cannot
            // throw here because Any has just found a match.
            if (DeviceContentObjects
                    .Any(x =>
                        GetModelContentType(x) == getModelContentType() &&
                        GetGenerationContentType(x) == getGenerationContentType()))
            {
                DeviceContent = DeviceContentObjects
                    .First(x =>
                        GetModelContentType(x) == getModelContentType() &&
                        GetGenerationContentType(x) == getGenerationContentType());
            }
            else if (DeviceContentObjects
                    .Any(x =>
                        (GetModelContentType(x) == getModelContentType() &&
                         GetGenerationContentType(x) == DeviceSpecificGenerationContentType.None) ||
                        (GetGenerationContentType(x) == getGenerationContentType() &&
                         GetModelContentType(x) == DeviceSpecificModelContentType.None)))
            {
                DeviceContent = DeviceContentObjects
                    .First(x =>
                        (GetModelContentType(x) == getModelContentType() &&
                         GetGenerationContentType(x) == DeviceSpecificGenerationContentType.None) ||
                        (GetGenerationContentType(x) == getGenerationContentType() &&
                         GetModelContentType(x) == DeviceSpecificModelContentType.None));
            }
            else
            {
                DeviceContent = DeviceContentObjects
                    .FirstOrDefault(x =>
                        GetModelContentType(x) == DeviceSpecificModelContentType.None &&
                        GetGenerationContentType(x) == DeviceSpecificGenerationContentType.None);
            }
        }

        /// <summary>
        /// Maps the model's interfaces to a model tag, testing them in the order shown, so a model
        /// implementing several gets the first one listed. Anything else maps to None, which then
        /// matches only elements whose model tag is None.
        /// </summary>
        private DeviceSpecificModelContentType getModelContentType()
        {
            if (DeviceModel is IAxisControlValveDeviceModel)

                return DeviceSpecificModelContentType.AxisControlValve;

            else if (DeviceModel is IDigitalControlValveDeviceModel)

                return DeviceSpecificModelContentType.DigitalControlValve;

            else if (DeviceModel is IRadialPistonPumpDeviceModel)

                return DeviceSpecificModelContentType.RadialPistonPump;

            else

                return DeviceSpecificModelContentType.None;
        }

        /// <summary>
        /// Maps HardwareGeneration to the matching tag, and to None for any other generation. It
        /// reads DeviceModel without a null check, so callers must rule out null first, as
        /// updateDeviceContent does.
        /// </summary>
        private DeviceSpecificGenerationContentType getGenerationContentType()
        {
            if (DeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div)

                return DeviceSpecificGenerationContentType.Div;

            else if (DeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce)

                return DeviceSpecificGenerationContentType.Nvce;

            else if (DeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.X15)

                return DeviceSpecificGenerationContentType.X15;

            else if (DeviceModel.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4)

                return DeviceSpecificGenerationContentType.DCV4;

            else return DeviceSpecificGenerationContentType.None;
        }

        /// <summary>
        /// WPF calls this only when an element's attached value actually changes. An unloaded
        /// framework element is registered on its Loaded event, so the ancestor lookup in
        /// addToParent runs once the element is loaded. Other objects, and elements already loaded,
        /// are registered at once.
        /// </summary>
        private static void onContentTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is FrameworkElement && !(sender as FrameworkElement).IsLoaded)
            {
                (sender as FrameworkElement).Loaded += onFrameworkElementLoaded;
            }
            else
            {
                addToParent(sender);
            }
        }

        /// <summary>
        /// Does nothing when no enclosing canvas is found. Otherwise, under the list's SyncRoot, it
        /// adds the element once and reruns the selection every time, so a later tag change on an
        /// element already registered still refreshes DeviceContent.
        /// </summary>
        private static void addToParent(DependencyObject sender)
        {
            if (ViewModelBase.FindParent<DeviceSpecificContentCanvas>(sender) is DeviceSpecificContentCanvas canvas)
            {
                lock (((ICollection)canvas.DeviceContentObjects).SyncRoot)
                {
                    if (!canvas.DeviceContentObjects.Contains(sender))
                    {
                        // Remove from visual parent if there is one.

                        if (System.Windows.Media.VisualTreeHelper.GetParent(sender) is Panel parent)
                        {
                            parent.Children.Remove(sender as FrameworkElement);
                        }

                        // Add to list of device content.

                        canvas.DeviceContentObjects.Add(sender);
                    }

                    canvas.updateDeviceContent();
                }
            }
        }

        /// <summary>
        /// Unsubscribes first so that each Loaded subscription registers the element only once. It
        /// then does the same registration as an immediate change.
        /// </summary>
        private static void onFrameworkElementLoaded(object sender, RoutedEventArgs args)
        {
            (sender as FrameworkElement).Loaded -= onFrameworkElementLoaded;
            addToParent(sender as FrameworkElement);
        }

        #endregion
    }
}
