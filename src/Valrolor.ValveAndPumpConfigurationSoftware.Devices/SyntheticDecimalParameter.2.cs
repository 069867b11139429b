/*
 * Puts one integer and one double device parameter behind a single decimal Value, so an entry
 * control can edit either kind of parameter. The constructor builds both backing parameters with a
 * percentage notation and forwards their value changes as changes of Value. DeviceParameter points
 * at one of them at a time, starting with the integer one. UpdateBy switches it to match the type
 * of a source parameter, then copies that source's name, allowed notations, selected notation and
 * increments, and can set a value. Reads and writes of Value go to whichever parameter is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// This class is used as a synthetic decimal parameter, which covers an integer device parameter and a double device parameter.
    /// This parameter can be used as data stored in an enterable control in the view.
    /// </summary>
    public class SyntheticDecimalParameter : NotifyPropertyChangedItem
    {
        #region Constructor

        public SyntheticDecimalParameter(IDeviceShell deviceShell, string internalName)
        {
            IntegerDeviceParameter = new IntegerDeviceParameter(deviceShell, null, IntegerDataType.Integer32)
            {
                InternalName = internalName
            };
            IntegerDeviceParameter.ValueNotations.Add(new PercentageValueNotation(IntegerDeviceParameter, false));
            IntegerDeviceParameter.DefaultValueNotationType = typeof(PercentageValueNotation).FullName;
            // Each handler listens to the property that the Value getter reads for its type. Both
            // stay attached, so a change on the inactive parameter also raises Value.
            IntegerDeviceParameter.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(IntegerDeviceParameter.DecimalValue))
                {
                    OnPropertyChanged(x => x.Value);
                }
            };

            DoubleDeviceParameter = new DoubleDeviceParameter(deviceShell, null)
            {
                InternalName = internalName
            };
            DoubleDeviceParameter.ValueNotations.Add(new PercentageValueNotation(DoubleDeviceParameter, false));
            DoubleDeviceParameter.DefaultValueNotationType = typeof(PercentageValueNotation).FullName;
            DoubleDeviceParameter.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(DoubleDeviceParameter.Value))
                {
                    OnPropertyChanged(x => x.Value);
                }
            };

            // The integer parameter stays active until UpdateBy picks the double one.
            DeviceParameter = IntegerDeviceParameter;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the value of the decimal device parameter
        /// </summary>
        public decimal Value
        {
            get
            {
                // DeviceParameter is only ever set to one of the two backing parameters, so the
                // throw is not reached through this class's own code.
                switch (DeviceParameter)
                {
                    case IntegerDeviceParameter x:
                        return x.DecimalValue;
                    case DoubleDeviceParameter x:
                        // The decimal cast throws OverflowException for NaN, infinity or
                        // magnitudes beyond the decimal range.
                        return (decimal)x.Value;
                }
                throw new NotImplementedException("Should never happen");
            }
            set
            {
                switch (DeviceParameter)
                {
                    case IntegerDeviceParameter x:
                        x.DecimalValue = value;
                        break;
                    case DoubleDeviceParameter x:
                        x.Value = (double)value;
                        break;
                    default:
                        throw new NotImplementedException("Should never happen");
                }
            }
        }

        /// <summary>
        /// Gets the numeric device parameter
        /// </summary>
        public NumericDeviceParameter DeviceParameter { get; private set; }

        /// <summary>
        /// Gets the integer device parameter
        /// </summary>
        private IntegerDeviceParameter IntegerDeviceParameter { get; }

        /// <summary>
        /// Gets the double device parameter
        /// </summary>
        private DoubleDeviceParameter DoubleDeviceParameter { get; }

        #endregion

        #region Methods

        /// <summary>
        /// This method updates the synthetic parameter based on another device parameter
        /// </summary>
        /// <param name="deviceParameter">The device parameter</param>
        /// <param name="internalName">The internal name</param>
        /// <param name="value">The value</param>
        /// <param name="validValueNotationTypes">The valid value notation types</param>
        public void UpdateBy(DeviceParameter deviceParameter, string internalName, decimal? value, IList<Type> validValueNotationTypes)
        {
            // Any source that is not an IntegerDeviceParameter selects the double parameter.
            DeviceParameter = deviceParameter is IntegerDeviceParameter ? IntegerDeviceParameter : DoubleDeviceParameter;
            OnPropertyChanged(x => x.DeviceParameter);

            DeviceParameter.InternalName = internalName;
            DeviceParameter.ValueNotations.Clear();
            // Each copied notation is a clone bound to the active parameter. Types must match
            // exactly, so subclasses of a listed type are dropped; a null list keeps all of them.
            // Example: a source with Raw and Percentage notations and a list holding only
            // PercentageValueNotation gets just a percentage clone.
            deviceParameter.ValueNotations.Where(x => validValueNotationTypes == null || validValueNotationTypes.Any(y => y == x.GetType())).ToList().ForEach(x => DeviceParameter.ValueNotations.Add(x.Clone(DeviceParameter)));
            var defaultValueNotationType = deviceParameter.DefaultValueNotationType;
            if (DeviceParameter.ValueNotations.All(x => x.GetType().FullName != defaultValueNotationType))
            {
                // This falls back to the raw notation's name even when no raw notation was copied.
                defaultValueNotationType = DeviceParameter.ValueNotations.OfType<PercentageValueNotation>().Any() ? typeof(PercentageValueNotation).FullName : typeof(RawValueNotation).FullName;
            }
            DeviceParameter.DefaultValueNotationType = defaultValueNotationType;
            DeviceParameter.SelectedValueNotation = null;
            // Matching is done by full type name, so the source must have a selected notation
            // here.
            var selectedIntegerRangeLimitValueNotation = DeviceParameter.ValueNotations.FirstOrDefault(x => x.GetType().FullName == deviceParameter.SelectedValueNotation.GetType().FullName);
            if (selectedIntegerRangeLimitValueNotation == null)
            {
                var validPercentageValueNotation = DeviceParameter.ValueNotations.OfType<PercentageValueNotation>().FirstOrDefault();
                // Percentage is preferred over raw; if neither was copied, the selection stays
                // null.
                selectedIntegerRangeLimitValueNotation = validPercentageValueNotation ?? DeviceParameter.ValueNotations.OfType<RawValueNotation>().FirstOrDefault();
            }
            DeviceParameter.SelectedValueNotation = selectedIntegerRangeLimitValueNotation;
            DeviceParameter.DefaultValueIncrement = deviceParameter.DefaultValueIncrement;
            DeviceParameter.SelectedValueIncrement = deviceParameter.SelectedValueIncrement;
            // A null value keeps the current value. Otherwise the value goes through the Value
            // setter, which converts it to double when the double parameter is active.
            if (value != null)
            {
                Value = value.Value;
                OnPropertyChanged(x => x.Value);
            }
        }

        #endregion
    }
}
