namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;

    using Valrolor.FieldBusCommunication.CanOpen;

    using Valrolor.ValveAndPumpConfigurationSoftware.Services;

    /// <summary>
    /// An integer device parameter.
    /// </summary>
    public class IntegerDeviceParameter : NumericDeviceParameter
    {
        /// <summary>
        /// The current integer value.
        /// </summary>
        private decimal? _value;

        /// <summary>
        /// The unit.
        /// </summary>
        private string _unit;

        /// <summary>
        /// The default device parameter.
        /// </summary>
        private IntegerDeviceParameter _defaultDeviceParameter;

        /// <summary>
        /// The minimum device parameter.
        /// </summary>
        private IntegerDeviceParameter _minDeviceParameter;

        /// <summary>
        /// The maximum device parameter.
        /// </summary>
        private IntegerDeviceParameter _maxDeviceParameter;

        /// <summary>
        /// The internal CANOpen prefix parameter.
        /// </summary>
        private IntegerDeviceParameter _prefixDeviceParameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerDeviceParameter"/> class.
        /// </summary>
        /// <param name="deviceShell">
        /// The associated <see cref="IDeviceShell"/>.
        /// </param>
        /// <param name="canOpenAddress">
        /// The associated <see cref="CanOpenAddress"/>.
        /// </param>
        /// <param name="dataType">
        /// The <see cref="IntegerDataType"/>.
        /// </param>
        public IntegerDeviceParameter(IDeviceShell deviceShell, CanOpenAddress canOpenAddress, IntegerDataType dataType)
            : base(deviceShell, canOpenAddress)
        {
            // The sign of the DataType enum value decides signedness (see IsSignedDataType), and
            // that drives how attribute strings and raw bytes are parsed.
            this.DataType = dataType;
        }

        /// <summary>
        /// Gets the data type of the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        public IntegerDataType DataType { get; private set; }

        /// <summary>
        /// Gets or sets the value of the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        /// <remarks>
        /// Only signed values are allowed.
        /// </remarks>
        public decimal DecimalValue
        {
            // An unset value falls back to DefaultValue, so the default can change whenever its
            // attribute or referenced parameter changes. Math.Round on decimal rounds half to
            // even, so a stored 2.5 reads as 2 and 3.5 reads as 4.
            get => Math.Round(this._value ?? this.DefaultValue, 0);
            set
            {
                // While the write lock is on, writes through this setter and every wrapper (Value,
                // SignedValue, UnsignedValue, NumericValue) are dropped silently. Only
                // SetWriteLock and SetValueWithoutValueChangedEvent still change the value.
                if (this.IsWriteLockEnabled)
                {
                    return;
                }

                this.SetDecimalValue(value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        /// <remarks>
        /// Only signed values are allowed.
        /// </remarks>
        public long Value
        {
            // The explicit decimal-to-long cast throws OverflowException for values outside the
            // long range, for example a large Unsigned64 value.
            get => (long)this.DecimalValue;
            set => this.DecimalValue = value;
        }

        /// <summary>
        /// Gets the value of the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        /// <value>The value.</value>
        public override decimal NumericValue
        {
            get => this.DecimalValue;

            internal set => this.DecimalValue = value;
        }

        /// <summary>
        /// Gets the minimum value of the device parameter.
        /// </summary>
        /// <value>The minimum value.</value>
        public override decimal NumericMinValue => this.DecimalMinValue;

        /// <summary>
        /// Gets the maximum value of the device parameter.
        /// </summary>
        /// <value>The maximum value.</value>
        public override decimal NumericMaxValue => this.DecimalMaxValue;

        /// <summary>
        /// Gets or sets the value of the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        /// <remarks>
        /// Only signed values are allowed.
        /// </remarks>
        public long SignedValue
        {
            get => (long)this.DecimalValue;
            set => this.DecimalValue = value;
        }

        /// <summary>
        /// Gets or sets the value of the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        /// <remarks>
        /// Only positive values are allowed.
        /// </remarks>
        public long UnsignedValue
        {
            // Non-negativity is not checked here; negative values pass through like in
            // SignedValue.
            get => (long)this.DecimalValue;
            set => this.DecimalValue = value;
        }

        /// <summary>
        /// Gets the value of the the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        public override object ObjectValue => this.DecimalValue;

        /// <summary>
        /// Gets the revisioned value of the the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        public override object RevisionedObjectValue => this.RevisionedValue;

        /// <summary>
        /// Gets the default value of the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        public decimal DefaultValue
        {
            get
            {
                // This 0 is returned when the "def" attribute is missing or does not parse.
                decimal defaultValue = 0;
                if (this.Attributes.ContainsKey("def"))
                {
                    // A leading "&" names another parameter whose current value is used as the
                    // default. The lookup is cached only once it succeeds, so an unresolved name
                    // is searched again on every read.
                    if (this.Attributes["def"].StartsWith("&"))
                    {
                        if (this._defaultDeviceParameter == null)
                        {
                            this._defaultDeviceParameter = this.DeviceShell.DeviceParameterList.Find(this.Attributes["def"].Substring(1)) as IntegerDeviceParameter;
                            // For an indexed parameter, its own bracket suffix is appended to the
                            // referenced name. For example, "&gain" on "x[2]" looks up "gain[2]".
                            if (this._defaultDeviceParameter == null && this.InternalName.Contains("["))
                            {
                                var transformedKey = this.Attributes["def"].Substring(1) + this.InternalName.Substring(this.InternalName.IndexOf("["));
                                this._defaultDeviceParameter = this.DeviceShell.DeviceParameterList.Find(transformedKey) as IntegerDeviceParameter;
                            }
                        }

                        if (this._defaultDeviceParameter != null)
                        {
                            return this._defaultDeviceParameter.DecimalValue;
                        }
                    }

                    // An unresolved "&name" does not parse as a number, so the result is 0.
                    return convert(this.Attributes["def"], defaultValue);
                }

                // A digi parameter without a "def" attribute defaults to 0.
                return this.IsDigi ? 0 : defaultValue;
            }
        }

        /// <summary>
        /// An <see cref="IntegerDeviceParameter"/> may have a revisioned value.
        /// </summary>
        public decimal? RevisionedValue { get; private set; }

        /// <summary>
        /// Gets the minimum value of the the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        public decimal DecimalMinValue
        {
            get
            {
                // The data type range is the fallback whenever "min" is missing or unparseable.
                var dataMinValue = this.DataType.GetMinValue();
                if (this.Attributes.ContainsKey("min"))
                {
                    // Same "&" reference and index-suffix resolution as for "def".
                    if (this.Attributes["min"].StartsWith("&"))
                    {
                        if (this._minDeviceParameter == null)
                        {
                            this._minDeviceParameter = this.DeviceShell.DeviceParameterList.Find(this.Attributes["min"].Substring(1)) as IntegerDeviceParameter;
                            if (this._minDeviceParameter == null && this.InternalName.Contains("["))
                            {
                                var transformedKey = this.Attributes["min"].Substring(1) + this.InternalName.Substring(this.InternalName.IndexOf("["));
                                this._minDeviceParameter = this.DeviceShell.DeviceParameterList.Find(transformedKey) as IntegerDeviceParameter;
                            }

                            if (this._minDeviceParameter != null)
                            {
                                // The handler is attached once, when the reference first resolves.
                                // It forwards only "Value" changes so bindings to every min
                                // property refresh together.
                                this._minDeviceParameter.PropertyChanged += (s, a) =>
                                {
                                    if (a.PropertyName == "Value")
                                    {
                                        this.OnPropertyChanged<IntegerDeviceParameter>(x => x.MinValue);
                                        this.OnPropertyChanged<IntegerDeviceParameter>(x => x.NumericMinValue);
                                        this.OnPropertyChanged<IntegerDeviceParameter>(x => x.DecimalMinValue);
                                        this.OnPropertyChanged<IntegerDeviceParameter>(x => x.SignedMinValue);
                                        this.OnPropertyChanged<IntegerDeviceParameter>(x => x.UnsignedMinValue);
                                    }
                                };
                            }
                        }

                        if (this._minDeviceParameter != null)
                        {
                            // A resolved reference always wins over the name-based rules below.
                            return this._minDeviceParameter.DecimalValue;
                        }
                    }

                    // Names ending in "cob", or containing "cob[", get a minimum of 1 whatever the
                    // "min" text says. This applies only when a "min" attribute exists.
                    if (this.InternalName.ToLowerInvariant().EndsWith("cob") ||
                        this.InternalName.ToLowerInvariant().Contains("cob["))
                    {
                        return 1;
                    }

                    // Names ending in "par", or containing "par[", likewise get a minimum of 0.
                    if (this.InternalName.ToLowerInvariant().EndsWith("par") ||
                        this.InternalName.ToLowerInvariant().Contains("par["))
                    {
                        return 0;
                    }

                    return convert(this.Attributes["min"], dataMinValue);
                }

                // A digi parameter has the range 0..1 when no explicit limit is given.
                return this.IsDigi ? 0 : dataMinValue;
            }
        }

        /// <summary>
        /// Gets the minimum value of the the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        public long MinValue => (long)this.DecimalMinValue;

        /// <summary>
        /// Gets the minimum value of the signed <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        public long SignedMinValue => (long)this.DecimalMinValue;

        /// <summary>
        /// Gets the minimum value of the unsigned <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        public long UnsignedMinValue => (long)this.DecimalMinValue;

        /// <summary>
        /// Gets the maximum value of the the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        public decimal DecimalMaxValue
        {
            get
            {
                var dataMaxValue = this.DataType.GetMaxValue();
                if (this.Attributes.ContainsKey("max"))
                {
                    if (this.Attributes["max"].StartsWith("&"))
                    {
                        if (this._maxDeviceParameter == null)
                        {
                            // Same "&" reference and index-suffix resolution as for "min". The
                            // change subscription below is likewise attached only once.
                            this._maxDeviceParameter = this.DeviceShell.DeviceParameterList.Find(this.Attributes["max"].Substring(1)) as IntegerDeviceParameter;
                            if (this._maxDeviceParameter == null && this.InternalName.Contains("["))
                            {
                                var transformedKey = this.Attributes["max"].Substring(1) + this.InternalName.Substring(this.InternalName.IndexOf("["));
                                this._maxDeviceParameter = this.DeviceShell.DeviceParameterList.Find(transformedKey) as IntegerDeviceParameter;
                            }

                            if (this._maxDeviceParameter != null)
                            {
                                this._maxDeviceParameter.PropertyChanged += (s, a) =>
                                {
                                    if (a.PropertyName == "Value")
                                    {
                                        this.OnPropertyChanged<IntegerDeviceParameter>(x => x.MaxValue);
                                        this.OnPropertyChanged<IntegerDeviceParameter>(x => x.NumericMaxValue);
                                        this.OnPropertyChanged<IntegerDeviceParameter>(x => x.DecimalMaxValue);
                                        this.OnPropertyChanged<IntegerDeviceParameter>(x => x.SignedMaxValue);
                                        this.OnPropertyChanged<IntegerDeviceParameter>(x => x.UnsignedMaxValue);
                                    }
                                };
                            }
                        }

                        if (this._maxDeviceParameter != null)
                        {
                            return this._maxDeviceParameter.DecimalValue;
                        }
                    }

                    // Unparseable "max" text falls back to the data type maximum.
                    return convert(this.Attributes["max"], dataMaxValue);
                }

                return this.IsDigi ? 1 : dataMaxValue;
            }
        }

        /// <summary>
        /// Gets the maximum value of the the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        public long MaxValue
        {
            get
            {
                try
                {
                    // The Unsigned64 maximum exceeds long.MaxValue, so the cast throws and
                    // long.MaxValue is returned instead. SignedMaxValue and UnsignedMaxValue have
                    // no such guard.
                    return (long)this.DecimalMaxValue;
                }
                catch
                {
                    return long.MaxValue;
                }
            }
        }

        /// <summary>
        /// Gets the maximum value of the signed <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        public long SignedMaxValue => (long)this.DecimalMaxValue;

        /// <summary>
        /// Gets the maximum value of the unsigned <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        public long UnsignedMaxValue => (long)this.DecimalMaxValue;

        /// <summary>
        /// Gets the unit of the the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        public string Unit
        {
            get
            {
                if (this.PrefixDeviceParameter != null)
                {
                    // With a prefix parameter, the unit is derived from the description of the
                    // prefix's current enumeration entry.
                    var enumerationValueNotation = this.PrefixDeviceParameter.ValueNotations.OfType<EnumerationValueNotation>().FirstOrDefault();
                    if (enumerationValueNotation != null)
                    {
                        var enumerationValue = enumerationValueNotation.Values.FirstOrDefault(x => x.Value == this.PrefixDeviceParameter.Value);
                        if (enumerationValue == null)
                        {
                            // " ?" marks a prefix value that has no enumeration entry.
                            return " ?";
                        }

                        var result = enumerationValue.LocalizedDescription.ToString();
                        // A description starting with "1" but not "10" loses the "1" and keeps its
                        // first word, for example "1mA range" gives "mA". Any other description
                        // becomes a multiplier, for example "1000 steps" gives " x 1000".
                        return result.StartsWith("1") && !result.StartsWith("10")
                                   ? result.Substring(1).Split(' ').First()
                                   : " x " + result.Split(' ').First();
                    }
                }

                var unit = this.SingleElement?.Unit;
                if (unit != null)
                {
                    if (unit.Equals("dimensionless", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return string.Empty;
                    }
                    else if (unit.Equals("1/FLLSCL", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (this._unit != null)
                        {
                            // A unit starting with "1" gets a leading space so it does not run
                            // into the number, for example "1/s" becomes " 1/s".
                            return !this._unit.StartsWith("1") ? this._unit : " " + this._unit;
                        }

                        return string.Empty;
                    }
                    else if (unit.Equals("tbd", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Can return null when no unit was set.
                        return !(this._unit?.StartsWith("1") ?? false) ? this._unit : " " + this._unit;
                    }

                    return !unit.StartsWith("1") ? unit : " " + unit;
                }

                return !(this._unit?.StartsWith("1") ?? false) ? this._unit : " " + this._unit;
            }

            internal set => this._unit = value;
        }

        /// <summary>
        /// Gets or sets the prefix <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        internal IntegerDeviceParameter PrefixDeviceParameter
        {
            get => this._prefixDeviceParameter;
            set
            {
                // The old prefix is unsubscribed before switching, so its later changes no longer
                // refresh Unit.
                if (value != this._prefixDeviceParameter)
                {
                    if (this._prefixDeviceParameter != null)
                    {
                        this._prefixDeviceParameter.PropertyChanged -= this.OnPrefixDeviceParameterPropertyChanged;
                    }

                    this._prefixDeviceParameter = value;

                    this.OnPropertyChanged<IntegerDeviceParameter>(x => x.Unit);

                    if (this._prefixDeviceParameter != null)
                    {
                        this._prefixDeviceParameter.PropertyChanged += this.OnPrefixDeviceParameterPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the data type string of the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        public override string DataTypeString
        {
            get
            {
                string result = string.Empty;

                switch (this.DataType)
                {
                    case IntegerDataType.Integer08:
                        result = "Integer 8";
                        break;
                    case IntegerDataType.Integer16:
                        result = "Integer 16";
                        break;
                    case IntegerDataType.Integer32:
                        result = "Integer 32";
                        break;
                    case IntegerDataType.Integer64:
                        result = "Integer 64";
                        break;
                    case IntegerDataType.Unsigned08:
                        result = "Unsigned 8";
                        break;
                    case IntegerDataType.Unsigned16:
                        result = "Unsigned 16";
                        break;
                    case IntegerDataType.Unsigned32:
                        result = "Unsigned 32";
                        break;
                    case IntegerDataType.Unsigned64:
                        result = "Unsigned 64";
                        break;
                    default:
                        result = this.DataType.ToString();
                        break;
                }

                if (this.IsDigi)
                {
                    result += " (digi)";
                }

                if (this.IsMappable)
                {
                    result += " (mappable)";
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the <see cref="DeviceParameterValueState"/> of the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        public override DeviceParameterValueState ValueState
        {
            get
            {
                if (this.RevisionedValue != null)
                {
                    // The comparison uses the rounded visible value, not the raw stored value.
                    return this.RevisionedValue == this.DecimalValue ? DeviceParameterValueState.RevisionedValue : DeviceParameterValueState.ChangedValue;
                }

                return DeviceParameterValueState.InitialValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the underlying <see cref="IntegerDataType"/> is a signed data type.
        /// </summary>
        public bool IsSignedDataType => this.DataType < 0;

        /// <summary>
        /// Gets a value indicating whether the <see cref="IntegerDeviceParameter"/> is a digi parameter.
        /// </summary>
        public bool IsDigi => this.Attributes.ContainsKey("typ") && new[] { "digi" }.Contains(this.Attributes["typ"]);

        /// <summary>
        /// Gets a value indicating whether the <see cref="IntegerDeviceParameter"/> is a mappable parameter.
        /// </summary>
        public bool IsMappable => this.Attributes.ContainsKey("typ") && new[] { "m16", "m16m32", "mal" }.Select(x => x.ToLowerInvariant()).Contains(this.Attributes["typ"].ToLowerInvariant());

        /// <summary>
        /// Gets the value representing 100.00 %.
        /// </summary>
        public long HundredPercentValue => 16384;

        /// <summary>
        /// Sets the write lock mode of the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        /// <param name="value">
        /// The value when write lock mode is disabled.
        /// </param>
        public void SetWriteLock(decimal value)
        {
            // The lock is set before the value, and SetDecimalValue does not check the lock, so
            // this value still goes in while later setter writes are ignored.
            this.IsWriteLockEnabled = true;
            this.SetDecimalValue(value);
        }

        /// <summary>
        /// Updates the value of the <see cref="IntegerDeviceParameter"/> from the values of the specified <see cref="IServiceDataObjectTransmission"/> transmission.
        /// </summary>
        /// <param name="transmission">
        /// The specified <see cref="IServiceDataObjectTransmission"/> transmission.
        /// </param>
        public override void FromByteArray(IServiceDataObjectTransmission transmission, bool raisePropertyChangedEventInNewThread)
        {
            this.FromByteArray(transmission.Data, raisePropertyChangedEventInNewThread);
        }

        /// <summary>
        /// Resolves the value of the <see cref="IntegerDeviceParameter"/> from the values of the specified byte array.
        /// </summary>
        /// <param name="bytes">
        /// The specified byte array.
        /// </param>
        /// <returns>
        /// The resolved value.
        /// </returns>
        public override object FromByteArray(IList<byte> bytes)
        {
            return this.getValue(bytes);
        }

        /// <summary>
        /// Updates the value of the <see cref="IntegerDeviceParameter"/> from the values of the specified byte array.
        /// </summary>
        /// <param name="bytes">
        /// The specified byte array.
        /// </param>
        public override void FromByteArray(IList<byte> bytes, bool raisePropertyChangedEventInNewThread)
        {
            // If no value can be decoded, the current value is kept.
            var value = this.getValue(bytes) ?? this.DecimalValue;
            if (raisePropertyChangedEventInNewThread)
            {
                var currentValue = this.DecimalValue;
                var valueState = this.ValueState;
                // This path writes the field directly and therefore bypasses the write lock,
                // unlike the else branch.
                this._value = value;
                if (currentValue != this.DecimalValue)
                {
                    // The value-changed event is raised on a separate thread. The caller waits at
                    // most 1 s and then continues even if handlers are still running.
                    var resetEvent = new AutoResetEvent(false);
                    new Thread(
                        () =>
                        {
                            this.RaiseValueChangedEvent();
                            resetEvent.Set();
                        }).Start();

                    resetEvent.WaitOne(1000);
                }

                if (valueState != this.ValueState)
                {
                    // The ValueState notification is not awaited, so it can arrive after this
                    // method returns.
                    new Thread(
                        () =>
                        {
                            this.OnPropertyChanged<IntegerDeviceParameter>(x => x.ValueState);
                        }).Start();
                }
            }
            else
            {
                // This goes through the setter, so a write-locked parameter ignores values read
                // from the device here.
                this.DecimalValue = value;
            }
        }

        /// <summary>
        /// Resolves the byte array from the value of the <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        /// <returns>
        /// The resolved byte array.
        /// </returns>
        public override IList<byte> ToByteArray()
        {
            return this.ToByteArray(this.DecimalValue);
        }

        /// <summary>
        /// Resolves the byte array from the specified value.
        /// </summary>
        /// <param name="value">
        /// The specified value.
        /// </param>
        /// <returns>
        /// The byte array.
        /// </returns>
        public IList<byte> ToByteArray(long value)
        {
            return this.ToByteArray((decimal)value);
        }

        /// <summary>
        /// Resolves the byte array from the specified value.
        /// </summary>
        /// <param name="value">
        /// The specified value.
        /// </param>
        /// <returns>
        /// The byte array.
        /// </returns>
        public IList<byte> ToByteArray(decimal value)
        {
            // Negative values use the signed conversion and everything else the unsigned one.
            // Fractions are truncated by the casts, for example 2.7 becomes 2.
            return value < 0 ? ByteConverter.FromInt((long)value, this.DataType, ByteOrder.LittleEndian) : ByteConverter.FromUInt((ulong)value, this.DataType, ByteOrder.LittleEndian);
        }

        /// <summary>
        /// Marks the value of the <see cref="IntegerDeviceParameter"/> as a revisioned value.
        /// </summary>
        public override void MarkAsRevision()
        {
            var valueState = this.ValueState;
            this.RevisionedValue = this.DecimalValue;
            if (valueState != this.ValueState)
            {
                this.OnPropertyChanged<IntegerDeviceParameter>(x => x.ValueState);
            }
        }

        /// <summary>
        /// Sets the value without raising a value changed event.
        /// </summary>
        /// <param name="value">
        /// The specified value.
        /// </param>
        /// <returns>
        /// Whether setting the value was successful.
        /// </returns>
        internal bool SetValueWithoutValueChangedEvent(long value)
        {
            return this.SetValueWithoutValueChangedEvent((decimal)value);
        }

        /// <summary>
        /// Sets the value without raising a value changed event.
        /// </summary>
        /// <param name="value">
        /// The specified value.
        /// </param>
        /// <returns>
        /// Whether setting the value was successful.
        /// </returns>
        internal bool SetValueWithoutValueChangedEvent(decimal value)
        {
            // The write lock is bypassed and no event is raised, including for ValueState. The
            // method always returns true.
            this._value = value;
            return true;
        }

        /// <summary>
        /// Raises the value changed event.
        /// </summary>
        internal override void RaiseValueChangedEvent()
        {
            this.OnPropertyChanged<IntegerDeviceParameter>(x => x.Value);
            this.OnPropertyChanged<IntegerDeviceParameter>(x => x.NumericValue);
            this.OnPropertyChanged<IntegerDeviceParameter>(x => x.ObjectValue);
            this.OnPropertyChanged<IntegerDeviceParameter>(x => x.DecimalValue);
            this.OnPropertyChanged<IntegerDeviceParameter>(x => x.SignedValue);
            this.OnPropertyChanged<IntegerDeviceParameter>(x => x.UnsignedValue);
        }

        /// <summary>
        /// Compares the values of the specified first and second <see cref="IntegerDeviceParameter"/>.
        /// </summary>
        /// <param name="value1">
        /// The first <see cref="object"/> to compare.
        /// </param>
        /// <param name="value2">
        /// The second <see cref="object"/> to compare.
        /// </param>
        /// <returns>
        /// Whether comparing the values was successful.
        /// </returns>
        internal override bool Compare(object value1, object value2)
        {
            // The values are compared numerically across boxed types, so int 5 and decimal 5.0 are
            // equal.
            return Convert.ToDecimal(value1) == Convert.ToDecimal(value2);
        }

        /// <summary>
        /// Resets it's value state to <see cref="DeviceParameterValueState.InitialValue"/>.
        /// </summary>
        protected internal override void ResetValueState()
        {
            this.RevisionedValue = null;
            this.OnPropertyChanged<IntegerDeviceParameter>(x => x.ValueState);
        }

        /// <summary>
        /// Sets the decimal value to the specified value.
        /// </summary>
        /// <param name="value">
        /// The specified decimal value.
        /// </param>
        private void SetDecimalValue(decimal value)
        {
            // The comparison is against the raw stored field. A null field differs from any value,
            // so the first set always stores.
            if (value != this._value)
            {
                var currentValue = this.DecimalValue;
                var valueState = this.ValueState;
                this._value = value;
                // Events fire only when the rounded visible value changes. For example, setting 3
                // when the default is already 3 stores 3 but raises no value event.
                if (currentValue != this.DecimalValue)
                {
                    this.RaiseValueChangedEvent();
                }

                if (valueState != this.ValueState)
                {
                    this.OnPropertyChanged<IntegerDeviceParameter>(x => x.ValueState);
                }
            }
        }

        /// <summary>
        /// Resolves the device parameter value off the specified byte array.
        /// </summary>
        /// <param name="bytes">
        /// The specified byte array.
        /// </param>
        /// <returns>
        /// The suggested value, or <see langword="null"/> if no such conversion is possible.
        /// </returns>
        private decimal? getValue(IList<byte> bytes)
        {
            return this.IsSignedDataType ? (decimal?)ByteConverter.ToInt(bytes, this.DataType, ByteOrder.LittleEndian) : ByteConverter.ToUInt(bytes, this.DataType, ByteOrder.LittleEndian);
        }

        /// <summary>
        /// Converts the specified string value into a decimal value.
        /// </summary>
        /// <param name="stringValue">
        /// The specified string value.
        /// </param>
        /// <param name="defaultValue">
        /// If conversion is not possible this is the return value.
        /// </param>
        /// <returns>
        /// The decimal value of the specified string value, or <paramref name="defaultValue"/> if no such conversion is possible.
        /// </returns>
        private decimal convert(string stringValue, decimal defaultValue)
        {
            // Only the lowercase "0x" prefix is recognized as hex. For signed types the hex digits
            // are read as long, so "0xFFFF" gives 65535, not -1.
            if (stringValue.StartsWith("0x"))
            {
                if (this.IsSignedDataType)
                {
                    if (long.TryParse(stringValue.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var signedValue))
                    {
                        return signedValue;
                    }
                }
                else if (ulong.TryParse(stringValue.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var unsignedValue))
                {
                    return unsignedValue;
                }
            }
            else if (this.IsSignedDataType)
            {
                // Decimal text is parsed with the current culture. Failure falls through to
                // defaultValue.
                if (long.TryParse(stringValue, out var signedValue))
                {
                    return signedValue;
                }
            }
            else if (ulong.TryParse(stringValue, out var unsignedValue))
            {
                return unsignedValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// The event handler that is called when a property of the <see cref="IntegerDeviceParameter._prefixDeviceParameter"/> changes.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="args">
        /// The event arguments.
        /// </param>
        private void OnPrefixDeviceParameterPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only "Value" changes of the prefix affect Unit.
            if (args.PropertyName == "Value")
            {
                this.OnPropertyChanged<IntegerDeviceParameter>(x => x.Unit);
            }
        }
    }
}
