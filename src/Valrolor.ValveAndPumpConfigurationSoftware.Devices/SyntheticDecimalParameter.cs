/*
 * Exposes one decimal Value backed by either an internal 32-bit integer parameter or an internal
 * double parameter. Both are created in the constructor with a percentage notation, and the
 * integer one is active at first. UpdateBy makes the active parameter match the kind of a source
 * parameter. It copies the source's name, a filtered clone of its notations, its default and
 * selected notation and its increments, optionally writes a value, and then subscribes to the
 * source. After that, a change of the selected notation on either side is mirrored to the other by
 * notation type, while IsInUpdate keeps both handlers quiet during UpdateBy. Value changes on the
 * inner parameters are re-raised as a change of Value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Synthetic Decimal Parameter.
    /// </summary>
    public class SyntheticDecimalParameter : NotifyPropertyChangedItem
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntheticDecimalParameter"/> class.
        /// </summary>
        /// <param name="deviceShell">The device shell.</param>
        /// <param name="internalName">Name of the internal.</param>
        public SyntheticDecimalParameter(IDeviceShell deviceShell, string internalName)
        {
            // The inner parameter gets a null address argument and the given internal name;
            // Integer32 fixes its integer range.
            IntegerDeviceParameter = new IntegerDeviceParameter(deviceShell, null, IntegerDataType.Integer32) { InternalName = internalName };
            // The percentage notation is added and made the default by its full type name, so both
            // inner parameters start with the same notation.
            IntegerDeviceParameter.ValueNotations.Add(new PercentageValueNotation(IntegerDeviceParameter, false));
            IntegerDeviceParameter.DefaultValueNotationType = (typeof(PercentageValueNotation)).FullName;
            // A DecimalValue change is re-raised as Value. A notation change is pushed to the
            // source only once UpdateBy has set one, and never while UpdateBy is running.
            IntegerDeviceParameter.PropertyChanged += (s, a) =>
                                                          {
                                                              if (a.PropertyName == "DecimalValue")
                                                              {
                                                                  OnPropertyChanged<SyntheticDecimalParameter>(x => x.Value);
                                                              }
                                                              else if (a.PropertyName == "SelectedValueNotation" && UpdateByDeviceParameter != null && !IsInUpdate)
                                                              {
                                                                  // Picks the source notation of the same runtime
                                                                  // type. If there is none, or the inner selection is
                                                                  // null, the source's current selection is assigned
                                                                  // back unchanged.
                                                                  UpdateByDeviceParameter.SelectedValueNotation = UpdateByDeviceParameter.ValueNotations.FirstOrDefault(x => x.GetType() == IntegerDeviceParameter?.SelectedValueNotation?.GetType()) ?? UpdateByDeviceParameter.SelectedValueNotation;
                                                              }
                                                          };

            // The double counterpart listens for "Value", the property the Value getter reads from
            // it.
            DoubleDeviceParameter = new DoubleDeviceParameter(deviceShell, null) { InternalName = internalName };
            DoubleDeviceParameter.ValueNotations.Add(new PercentageValueNotation(DoubleDeviceParameter, false));
            DoubleDeviceParameter.DefaultValueNotationType = (typeof(PercentageValueNotation)).FullName;
            DoubleDeviceParameter.PropertyChanged += (s, a) =>
                                                         {
                                                             if (a.PropertyName == "Value")
                                                             {
                                                                 OnPropertyChanged<SyntheticDecimalParameter>(x => x.Value);
                                                             }
                                                             else if (a.PropertyName == "SelectedValueNotation" && UpdateByDeviceParameter != null && !IsInUpdate)
                                                             {
                                                                 // Same mirroring as for the integer parameter,
                                                                 // driven by the double parameter's selection.
                                                                 UpdateByDeviceParameter.SelectedValueNotation = UpdateByDeviceParameter.ValueNotations.FirstOrDefault(x => x.GetType() == DoubleDeviceParameter?.SelectedValueNotation?.GetType()) ?? UpdateByDeviceParameter.SelectedValueNotation;
                                                             }
                                                         };

            // The integer parameter stays active until UpdateBy selects by source type.
            DeviceParameter = IntegerDeviceParameter;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the decimal value.
        /// </summary>
        /// <exception cref="System.NotImplementedException">if the SyntheticDecimalParameter should contain a unsupported type.</exception>
        public decimal Value
        {
            get
            {
                // Reads from whichever inner parameter is active; the integer one provides
                // DecimalValue directly.
                IntegerDeviceParameter integerDeviceParameter = DeviceParameter as IntegerDeviceParameter;
                if (integerDeviceParameter != null)
                    return integerDeviceParameter.DecimalValue;

                DoubleDeviceParameter doubleDeviceParameter = DeviceParameter as DoubleDeviceParameter;
                // Casting a double to decimal throws OverflowException for NaN or magnitudes
                // beyond about 7.9e28.
                if (doubleDeviceParameter != null)
                    return (decimal)doubleDeviceParameter.Value;
                
                // DeviceParameter is only ever assigned one of the two inner parameters here, so
                // this throw is not reached through them.
                throw new NotImplementedException("Should never happen");
            }
            set
            {
                IntegerDeviceParameter integerDeviceParameter = DeviceParameter as IntegerDeviceParameter;
                if (integerDeviceParameter != null)
                {
                    integerDeviceParameter.DecimalValue = value;
                    return;
                }

                DoubleDeviceParameter doubleDeviceParameter = DeviceParameter as DoubleDeviceParameter;
                if (doubleDeviceParameter != null)
                {
                    // The conversion keeps the nearest double, so a decimal such as 0.1 may not
                    // come back identical.
                    doubleDeviceParameter.Value = (double)value;
                    return;
                }

                throw new NotImplementedException("Should never happen");
            }
        }

        /// <summary>
        /// Gets or sets the device parameter.
        /// </summary>
        public NumericDeviceParameter DeviceParameter { get; private set; }
        
        /// <summary>
        /// Gets the integer device parameter.
        /// </summary>
        private IntegerDeviceParameter IntegerDeviceParameter { get; }

        /// <summary>
        /// Gets the double device parameter.
        /// </summary>
        private DoubleDeviceParameter DoubleDeviceParameter { get; }
        
        /// <summary>
        /// Gets or sets the device parameter to update this synthetic parameter.
        /// </summary>
        private DeviceParameter UpdateByDeviceParameter { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether this instance is in the update process.
        /// </summary>
        private bool IsInUpdate { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// Updates the synthetic parameter by another device parameter.
        /// </summary>
        /// <param name="deviceParameter">The device parameter.</param>
        /// <param name="internalName">Name of the internal.</param>
        /// <param name="value">The value.</param>
        /// <param name="validValueNotationTypes">The valid value notation types.</param>
        public void UpdateBy(DeviceParameter deviceParameter, string internalName, decimal? value, params Type[] validValueNotationTypes)
        {
            // Set first so that the notation clearing and reselection below do not trigger the
            // mirroring handlers toward the old or new source; it is cleared at the end.
            IsInUpdate = true;
            // Any source other than an integer parameter selects the double backing.
            if (deviceParameter is IntegerDeviceParameter)
            {
                DeviceParameter = IntegerDeviceParameter;
            }
            else
            {
                DeviceParameter = DoubleDeviceParameter;
            }
            // Raised right after the switch, before the notations of the now-active parameter are
            // rebuilt.
            OnPropertyChanged<SyntheticDecimalParameter>(x => x.DeviceParameter);

            // Only the active inner parameter is renamed; the inactive one keeps its previous
            // name.
            DeviceParameter.InternalName = internalName;
            DeviceParameter.ValueNotations.Clear();
            // A null type array keeps every notation. Calling with no types passes an empty params
            // array, and Any on that is false, so no notation is copied. Each kept notation is
            // cloned and bound to the inner parameter.
            deviceParameter.ValueNotations.Where(x => validValueNotationTypes == null || validValueNotationTypes.Any(y => y == x.GetType())).ToList().ForEach(x => DeviceParameter.ValueNotations.Add(x.Clone(DeviceParameter)));

            string defaultValueNotationType = deviceParameter.DefaultValueNotationType;
            // If the source default was filtered out, the default falls back to percentage when a
            // percentage notation was copied, and otherwise to the raw notation's name, even if no
            // raw notation is present.
            if (DeviceParameter.ValueNotations.All(x => x.GetType().FullName != defaultValueNotationType))
            {
                defaultValueNotationType = DeviceParameter.ValueNotations.OfType<PercentageValueNotation>().Any() ? typeof(PercentageValueNotation).FullName : typeof(RawValueNotation).FullName;
            }
            DeviceParameter.DefaultValueNotationType = defaultValueNotationType;
            
            DeviceParameter.SelectedValueNotation = null;
            // Matched by full type name, so the source's SelectedValueNotation must not be null
            // here.
            var newValueNotation = DeviceParameter.ValueNotations.FirstOrDefault(x => x.GetType().FullName == deviceParameter.SelectedValueNotation.GetType().FullName);
            if (newValueNotation == null)
            {
                // Fallback order is first percentage, then raw; if neither was copied, the
                // selection stays null.
                var newDefaultValueNotation = DeviceParameter.ValueNotations.OfType<PercentageValueNotation>().FirstOrDefault();
                newValueNotation = (IValueNotation)newDefaultValueNotation ?? DeviceParameter.ValueNotations.OfType<RawValueNotation>().FirstOrDefault();
            }
            DeviceParameter.SelectedValueNotation = newValueNotation;
            
            // Both increments are copied from the source as they are.
            DeviceParameter.DefaultValueIncrement = deviceParameter.DefaultValueIncrement;
            DeviceParameter.SelectedValueIncrement = deviceParameter.SelectedValueIncrement;

            // A null value leaves the inner value untouched. Otherwise the Value setter writes to
            // the active parameter, and Value is also raised explicitly.
            if (value != null)
            {
                Value = value.Value;
                OnPropertyChanged<SyntheticDecimalParameter>(x => x.Value);
            }

            // Detaching from the previous source first means only the latest source drives
            // notation selection. Passing the same source again does not add a second
            // subscription.
            if (UpdateByDeviceParameter != null)
            {
                UpdateByDeviceParameter.PropertyChanged -= OnUpdateByDeviceParameterPropertyChanged;
            }
            UpdateByDeviceParameter = deviceParameter;
            if (UpdateByDeviceParameter != null)
            {
                UpdateByDeviceParameter.PropertyChanged += OnUpdateByDeviceParameterPropertyChanged;
            }
            // From here on both mirroring directions are active again.
            IsInUpdate = false;
        }

        /// <summary>
        /// Called when [update by device parameter property changed].
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">Args</param>
        private void OnUpdateByDeviceParameterPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Changes caused while UpdateBy is still running are ignored.
            if (IsInUpdate)
                return;

            // Only the selected notation is mirrored; other source property changes, including its
            // value, are ignored.
            if (args.PropertyName == "SelectedValueNotation")
            {
                if (UpdateByDeviceParameter?.SelectedValueNotation != null)
                {
                    // Selects the inner notation of the same runtime type as the source's choice.
                    // If none matches, the current selection is kept.
                    DeviceParameter.SelectedValueNotation = DeviceParameter.ValueNotations.FirstOrDefault(x => x.GetType() == UpdateByDeviceParameter.SelectedValueNotation.GetType()) ?? DeviceParameter.SelectedValueNotation;
                }
            }
        }
        #endregion
    }
}
