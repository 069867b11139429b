/*
 * Holds one floating-point device parameter and moves it between a cached double and the 4-byte
 * little-endian float that is sent over CANopen. Reads from the bus enter through FromByteArray,
 * and user writes enter through Value. Both paths end in the _value field and raise change events
 * for Value, NumericValue, ObjectValue and ValueState. MinValue and MaxValue come from the "min"
 * and "max" attributes, which may name another parameter to follow. RevisionedValue, set by
 * MarkAsRevision and cleared by ResetValueState, is compared with Value to decide ValueState.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.ComponentModel;
using Valrolor.FieldBusCommunication.CanOpen;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public class DoubleDeviceParameter : NumericDeviceParameter
    {
        #region Private members

        /// <summary>
        /// Null means no value has been written or received yet, so Value falls back to
        /// DefaultValue.
        /// </summary>
        private double? _value;
        /// <summary>
        /// Fallback unit, used when the element supplies none or uses the "1/FLLSCL" or "tbd"
        /// marker.
        /// </summary>
        private string _unit;
        /// <summary>
        /// Cached parameter named by a "&amp;" min attribute. Once it is found, its change handler
        /// is attached only one time.
        /// </summary>
        private DoubleDeviceParameter _minDeviceParameter;
        private DoubleDeviceParameter _maxDeviceParameter;

        #endregion

        #region Constructor

        public DoubleDeviceParameter(IDeviceShell deviceShell, CanOpenAddress canOpenAddress)
            : base(deviceShell, canOpenAddress)
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the value of this parameter.
        /// </summary>
        public double Value
        {
            // Until a value is set, this returns the element default. When there is no element or
            // its default does not parse, that default is 0.
            get => _value ?? DefaultValue;
            set
            {
                // Once SetWriteLock has run, writes through this setter are dropped silently. No
                // code shown here turns the lock off again.
                if (IsWriteLockEnabled)
                {
                    return;
                }
                SetValue(value);
            }
        }

        public override decimal NumericValue
        {
            get
            {
                try
                {
                    // A double cast to decimal overflows outside about ±7.9e28 and for NaN or
                    // infinity.
                    return (decimal)Value;
                }
                catch (OverflowException)
                {
                    // For example, 1e30 gives decimal.MaxValue - 1. NaN fails the > 0 test and so
                    // gives decimal.MinValue + 1.
                    return Value > 0 ? decimal.MaxValue - 1 : decimal.MinValue + 1;
                }
            }
            internal set => Value = (double)value;
        }

        public override decimal NumericMinValue
        {
            get
            {
                try
                {
                    // With no usable "min" attribute, MinValue is float.MinValue (about -3.4e38),
                    // which cannot fit in a decimal, so the catch returns decimal.MinValue + 1.
                    return (decimal)MinValue;
                }
                catch
                {
                    return decimal.MinValue + 1;
                }
            }
        }

        public override decimal NumericMaxValue
        {
            get
            {
                try
                {
                    // The same applies here: the float.MaxValue default overflows and becomes
                    // decimal.MaxValue - 1.
                    return (decimal)MaxValue;
                }
                catch
                {
                    return decimal.MaxValue - 1;
                }
            }
        }

        /// <summary>
        /// Gets the value of this parameter.
        /// </summary>
        public override object ObjectValue
        {
            get
            {
                return Value;
            }
        }

        public override object RevisionedObjectValue => RevisionedValue;

        /// <summary>
        /// Get actual applicable/supported default value of this parameter.
        /// </summary>
        public double DefaultValue
        {
            // Parsed on every read, with the invariant culture.
            get { return SingleElement == null ? 0 : convert(SingleElement.DefaultValue); }
        }

        /// <summary>
        /// Gets the value of this parameter in the last revision made to it.
        /// </summary>
        public double? RevisionedValue { get; private set; }

        /// <summary>
        /// Gets the minimum value of this parameter.
        /// </summary>
        public double MinValue
        {
            get
            {
                if (Attributes.ContainsKey("min"))
                {
                    var min = 0.0f;

                    // A leading "&" means the bound is the live value of another parameter with
                    // that internal name.
                    if (Attributes["min"].StartsWith("&"))
                    {
                        // While no match is found, the lookup runs again on each read, so a
                        // parameter added later can still be picked up.
                        if (_minDeviceParameter == null)
                        {
                            _minDeviceParameter =
                                DeviceShell.DeviceParameterList.Find(Attributes["min"].Substring(1)) as
                                    DoubleDeviceParameter;
                            // For an indexed parameter, the index suffix is carried over. For
                            // example, "&Limit" read by "Speed[2]" searches for "Limit[2]".
                            if (_minDeviceParameter == null && this.InternalName.Contains("["))
                            {
                                string internalName = Attributes["min"].Substring(1) +
                                                      this.InternalName.Substring(this.InternalName.IndexOf("["));
                                _minDeviceParameter =
                                    DeviceShell.DeviceParameterList.Find(internalName) as DoubleDeviceParameter;
                            }
                            if (_minDeviceParameter != null)
                            {
                                // Re-raises MinValue whenever the referenced parameter's Value
                                // changes, so bound-dependent views refresh.
                                _minDeviceParameter.PropertyChanged += (s, a) =>
                                {
                                    if (a.PropertyName == nameof(Value))
                                    {
                                        OnPropertyChanged<DoubleDeviceParameter>(x => x.MinValue);
                                    }
                                };
                            }
                        }
                        if (_minDeviceParameter != null)
                        {
                            return _minDeviceParameter.Value;
                        }
                    }
                    else if (float.TryParse(Attributes["min"], NumberStyles.Float, CultureInfo.InvariantCulture,
                        out min))
                    {
                        return min;
                    }
                }

                // Also returned when a "&" reference cannot be resolved.
                return float.MinValue;
            }
        }

        /// <summary>
        /// Gets the maximum value for this parameter.
        /// </summary>
        public double MaxValue
        {
            get
            {
                if (Attributes.ContainsKey("max"))
                {
                    var max = 0.0f;

                    // Mirrors MinValue: a "&" reference is tried plainly and then with this
                    // parameter's index suffix, and a literal is parsed as an invariant float.
                    if (Attributes["max"].StartsWith("&"))
                    {
                        if (_maxDeviceParameter == null)
                        {
                            _maxDeviceParameter =
                                DeviceShell.DeviceParameterList.Find(Attributes["max"].Substring(1)) as
                                    DoubleDeviceParameter;
                            if (_maxDeviceParameter == null && this.InternalName.Contains("["))
                            {
                                string internalName = Attributes["max"].Substring(1) +
                                                      this.InternalName.Substring(this.InternalName.IndexOf("["));
                                _maxDeviceParameter =
                                    DeviceShell.DeviceParameterList.Find(internalName) as DoubleDeviceParameter;
                            }
                            if (_maxDeviceParameter != null)
                            {
                                _maxDeviceParameter.PropertyChanged += (s, a) =>
                                {
                                    if (a.PropertyName == nameof(Value))
                                    {
                                        OnPropertyChanged<DoubleDeviceParameter>(x => x.MaxValue);
                                    }
                                };
                            }
                        }
                        if (_maxDeviceParameter != null)
                        {
                            return _maxDeviceParameter.Value;
                        }
                    }
                    else if (float.TryParse(Attributes["max"], NumberStyles.Float, CultureInfo.InvariantCulture,
                        out max))
                    {
                        return max;
                    }
                }

                // Also returned for an unresolved reference or an unparseable literal.
                return float.MaxValue;
            }
        }

        public string Unit
        {
            get
            {
                var unit = SingleElement?.Unit;
                if (unit != null)
                {
                    // The "dimensionless" marker is case-insensitive and shows no unit at all.
                    if (unit.Equals("dimensionless", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return string.Empty;
                    }
                    // With this marker the stored _unit is shown instead, or nothing if none was
                    // set.
                    if (unit.Equals("1/FLLSCL", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (_unit != null)
                        {
                            // A unit that starts with "1" gets a leading space, so "1/s" shows as
                            // " 1/s" and stays apart from the number.
                            return _unit.StartsWith("1") ? " " + _unit : _unit;
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                    if (unit.Equals("tbd", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Unlike the "1/FLLSCL" case, this can return null when _unit was never
                        // set.
                        return _unit?.StartsWith("1") ?? false ? " " + _unit : _unit;
                    }

                    return unit.StartsWith("1") ? " " + unit : unit;
                }

                return _unit?.StartsWith("1") ?? false ? " " + _unit : _unit;
            }
            internal set => _unit = value;
        }

        public override string DataTypeString
        {
            // Matches the 4-byte float encoding used by ToByteArray and FromByteArray.
            get { return "Real 32"; }
        }

        public override DeviceParameterValueState ValueState
        {
            get
            {
                // The comparison is exact. A value that differs from the revision only by rounding
                // counts as ChangedValue.
                if (RevisionedValue != null)
                {
                    return RevisionedValue == Value
                               ? DeviceParameterValueState.RevisionedValue
                               : DeviceParameterValueState.ChangedValue;
                }
                else
                {
                    return DeviceParameterValueState.InitialValue;
                }
            }
        }

        #endregion

        #region Public methods

        public void SetWriteLock(double value)
        {
            // Sets the lock before writing and calls SetValue directly, so this value gets through
            // while later Value writes do not.
            IsWriteLockEnabled = true;
            SetValue(value);
        }

        public override void FromByteArray(IServiceDataObjectTransmission transmission,
            bool raisePropertyChangedEventInNewThread)
        {
            FromByteArray(transmission.Data, raisePropertyChangedEventInNewThread);
        }

        public override object FromByteArray(IList<byte> bytes)
        {
            // Returns null when the converter yields no float; callers then receive null instead
            // of a number.
            float? floatValue = ByteConverter.ToFloat(bytes, ByteOrder.LittleEndian);

            if (floatValue != null)
            {
                if (float.IsPositiveInfinity((float)floatValue))
                {
                    return double.PositiveInfinity;
                }
                if (float.IsNegativeInfinity((float)floatValue))
                {
                    return double.NegativeInfinity;
                }
                if (float.IsNaN((float)floatValue))
                {
                    return double.NaN;
                }

                // Widens float to double, so the result keeps only float precision. For example,
                // 0.1 comes back as about 0.100000001.
                return (double)floatValue;
            }

            return null;
        }

        public override void FromByteArray(IList<byte> bytes, bool raisePropertyChangedEventInNewThread)
        {
            float? floatValue = ByteConverter.ToFloat(bytes, ByteOrder.LittleEndian);
            // If the bytes do not decode, newValue stays the current Value and nothing changes.
            var newValue = Value;
            if (floatValue != null)
            {
                if (float.IsPositiveInfinity((float)floatValue))
                {
                    newValue = double.PositiveInfinity;
                }
                else if (float.IsNegativeInfinity((float)floatValue))
                {
                    newValue = double.NegativeInfinity;
                }
                else if (float.IsNaN((float)floatValue))
                {
                    newValue = double.NaN;
                }
                else
                {
                    newValue = (double)floatValue;
                }
            }

            if (!raisePropertyChangedEventInNewThread)
            {
                // The synchronous path goes through the setter, so it honours the write lock and
                // raises events on the caller's thread.
                Value = newValue;
                return;
            }

            //Set without raising events
            var oldValue = Value;
            var oldValueState = ValueState;
            // Writes the field directly, which skips the write lock and SetValue's event raising.
            _value = newValue;
            // Any difference triggers events. When either side is NaN, the difference is NaN, the
            // test is false, and no events are raised.
            if (Math.Abs(oldValue - Value) > 0)
            {
                var waitHandle = new AutoResetEvent(false);
                new Thread(() =>
                {
                    OnPropertyChanged<DoubleDeviceParameter>(x => x.Value);
                    OnPropertyChanged<DoubleDeviceParameter>(x => x.NumericValue);
                    OnPropertyChanged<DoubleDeviceParameter>(x => x.ObjectValue);
                    waitHandle.Set();
                }).Start();
                // Blocks for at most one second while the events are raised on the other thread,
                // then continues even if they have not finished.
                waitHandle.WaitOne(1000);
            }
            if (oldValueState != ValueState)
            {
                // This ValueState notification is started without waiting, so it may arrive after
                // the method returns.
                new Thread(() => { OnPropertyChanged<DoubleDeviceParameter>(x => x.ValueState); }).Start();
            }
        }

        public override IList<byte> ToByteArray()
        {
            return ToByteArray(Value);
        }

        public IList<byte> ToByteArray(double value)
        {
            // Narrows to float, so precision is lost, and values beyond the float range become
            // infinity when encoded.
            return ByteConverter.FromFloat((float)value, ByteOrder.LittleEndian);
        }

        public override void MarkAsRevision()
        {
            var oldState = ValueState;
            // Takes the current effective value, which may be the default if nothing was ever set.
            RevisionedValue = Value;
            if (oldState != ValueState)
            {
                OnPropertyChanged<DoubleDeviceParameter>(x => x.ValueState);
            }
        }

        #endregion

        #region Internal methods

        internal override bool Compare(object value1, object value2)
        {
            return Convert.ToDouble(value1) == Convert.ToDouble(value2);
        }

        /// <summary>
        /// Resets the revisioning information for this device parameter.
        /// But retains the value.
        /// </summary>
        protected internal override void ResetValueState()
        {
            RevisionedValue = null;
            // Raised unconditionally, even when RevisionedValue was already null.
            OnPropertyChanged<DoubleDeviceParameter>(x => x.ValueState);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sets the value of this parameter, raising the event PropertyChanged if necessary.
        /// </summary>
        /// <param name="value">New value.</param>
        private void SetValue(double value)
        {
            // The first check compares against the raw field, so the first write always gets
            // through even if it equals the default.
            if (_value == null || Math.Abs(value - _value.Value) > 0)
            {
                var oldValue = Value;
                var oldValueState = ValueState;
                _value = value;
                // The second check compares effective values. For example, with default 5 and no
                // value yet, setting 5 stores 5 but raises no Value events.
                if (Math.Abs(oldValue - Value) > 0)
                {
                    OnPropertyChanged<DoubleDeviceParameter>(x => x.Value);
                    OnPropertyChanged<DoubleDeviceParameter>(x => x.NumericValue);
                    OnPropertyChanged<DoubleDeviceParameter>(x => x.ObjectValue);
                }
                // ValueState is recalculated after the write, so a move to or from the revisioned
                // value is reported.
                if (oldValueState != ValueState)
                {
                    OnPropertyChanged<DoubleDeviceParameter>(x => x.ValueState);
                }
            }
        }

        private static double convert(string stringValue)
        {
            var value = 0.0;
            // The parse result is ignored. A failed parse leaves value at 0, so a missing or bad
            // default reads as 0.
            double.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            return value;
        }

        #endregion
    }
}
