namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading;
    using Valrolor.FieldBusCommunication.CanOpen;

    /// <summary>
    /// Class representing a device parameter with a string value.
    /// </summary>
    public class StringDeviceParameter : DeviceParameter
    {
        private string _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="StringDeviceParameter"/> class.
        /// </summary>
        /// <param name="deviceShell">IDeviceShell instance of the device to which this parameter belongs.</param>
        /// <param name="canOpenAddress">CAN-Open address of the device parameter.</param>
        public StringDeviceParameter(IDeviceShell deviceShell, CanOpenAddress canOpenAddress)
            : base(deviceShell, canOpenAddress)
        {
        }

        /// <summary>
        /// Gets or sets a value of the device parameter.
        /// </summary>
        public string Value
        {
            get
            {
                // A null field means "use the default", so assigning null restores the default
                // rather than storing null.
                return this._value ?? this.DefaultValue;
            }

            set
            {
                // Writes are silently ignored while locked. Only SetWriteLock and the threaded
                // byte path still change the value.
                if (this.IsWriteLockEnabled)
                {
                    return;
                }

                this.SetValue(value);
            }
        }

        /// <summary>
        /// Gets a generic value of the device parameter.
        /// </summary>
        public override object ObjectValue
        {
            get
            {
                return this.Value;
            }
        }

        /// <summary>
        /// Gets a generic revisioned value of the device parameter.
        /// </summary>
        public override object RevisionedObjectValue
        {
            get
            {
                return this.RevisionedValue;
            }
        }

        /// <summary>
        /// Gets the default value of the device parameter.
        /// </summary>
        public string DefaultValue
        {
            get
            {
                // Without a SingleElement the default is the empty string, so Value is never null.
                return this.SingleElement != null ? this.SingleElement.DefaultValue : string.Empty;
            }
        }

        /// <summary>
        /// Gets a last revisioned value of the device parameter.
        /// </summary>
        public string RevisionedValue { get; private set; }

        /// <summary>
        /// Gets the maximum length of the string in visible characters.
        /// </summary>
        public int? MaxLength
        {
            get
            {
                int maxLength;
                // A missing or non-numeric "num" attribute means no length limit is known.
                if (this.Attributes.ContainsKey("num") && int.TryParse(this.Attributes["num"], out maxLength))
                {
                    return maxLength;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the data type string (bool, sint8, uint32, Q18.13, Time Difference etc.) of the parameter.
        /// </summary>
        public override string DataTypeString
        {
            get
            {
                return "Visible String";
            }
        }

        /// <summary>
        /// Gets the state of the parameter value change.
        /// </summary>
        public override DeviceParameterValueState ValueState
        {
            get
            {
                if (this.RevisionedValue != null)
                {
                    // The comparison uses the effective value, so a default that equals the
                    // revision counts as unchanged.
                    return this.RevisionedValue == this.Value ? DeviceParameterValueState.RevisionedValue : DeviceParameterValueState.ChangedValue;
                }

                // No revision stored yet, either never marked or reset.
                return DeviceParameterValueState.InitialValue;
            }
        }

        /// <summary>
        /// Sets write lock of the parameter.
        /// It does not react upon IsWriteLockEnabled property value.
        /// </summary>
        /// <param name="value">The new value of the parameter.</param>
        public void SetWriteLock(string value)
        {
            // The lock is set first; SetValue itself ignores the lock, so the given value is still
            // applied.
            this.IsWriteLockEnabled = true;
            this.SetValue(value);
        }

        /// <summary>
        /// Sets a new value of the device parameter from a <see cref="IServiceDataObjectTransmission" />.
        /// </summary>
        /// <param name="transmission"><see cref="IServiceDataObjectTransmission" /> containing new parameter value.</param>
        /// <param name="raisePropertyChangedEventInNewThread">
        /// InvokeOnUiThread parameter of the OnPropertyChanged method when the new Value is different from the
        /// old Value.
        /// </param>
        public override void FromByteArray(IServiceDataObjectTransmission transmission, bool raisePropertyChangedEventInNewThread)
        {
            this.FromByteArray((IList<byte>)transmission.Data, raisePropertyChangedEventInNewThread);
        }

        /// <summary>
        /// Converts bytes to value representation.
        /// </summary>
        /// <param name="bytes">Bytes with value.</param>
        /// <returns>String value.</returns>
        public override object FromByteArray(IList<byte> bytes)
        {
            return ByteConverter.ToVisibleString(bytes, ByteOrder.LittleEndian);
        }

        /// <summary>
        /// Sets a new value of the device parameter.
        /// </summary>
        /// <param name="bytes">Bytes containing new parameter value.</param>
        /// <param name="raisePropertyChangedEventInNewThread">
        /// InvokeOnUiThread parameter of the OnPropertyChanged method when the new Value is different from the
        /// old Value.
        /// </param>
        public override void FromByteArray(IList<byte> bytes, bool raisePropertyChangedEventInNewThread)
        {
            // If the converter yields null, the current effective value is kept, so no change is
            // reported.
            var tmpValue = ByteConverter.ToVisibleString(bytes, ByteOrder.LittleEndian) ?? this.Value;
            if (!raisePropertyChangedEventInNewThread)
            {
                this.Value = tmpValue;
                return;
            }

            var valueBak = this.Value;
            var valueStateBak = this.ValueState;
            // This path writes the field directly, so it applies even while the write lock is on.
            // The path above goes through the Value setter and is dropped when locked.
            this._value = tmpValue;
            if (valueBak != this.Value)
            {
                // Value and ObjectValue change events run on a separate thread, and the caller
                // waits at most 1000 ms for them before going on, so a slow handler can still be
                // running after this method returns.
                var resetEvent = new AutoResetEvent(false);
                new Thread(() =>
                {
                    this.OnPropertyChanged<StringDeviceParameter>(x => x.Value);
                    this.OnPropertyChanged<StringDeviceParameter>(x => x.ObjectValue);
                    resetEvent.Set();
                }).Start();

                resetEvent.WaitOne(1000);
            }

            if (valueStateBak != this.ValueState)
            {
                // This event is not awaited, so it may arrive before or after the Value events
                // above.
                new Thread(() =>
                {
                    this.OnPropertyChanged<StringDeviceParameter>(x => x.ValueState);
                }).Start();
            }
        }

        /// <summary>
        /// Converts the parameter value to bytes.
        /// </summary>
        /// <returns>Bytes containing parameter value.</returns>
        public override IList<byte> ToByteArray()
        {
            return this.ToByteArray(this.Value);
        }

        /// <summary>
        /// Converts the specified value to bytes.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Bytes containing parameter value.</returns>
        public IList<byte> ToByteArray(string value)
        {
            return ByteConverter.FromVisibleString(value, ByteOrder.LittleEndian);
        }

        /// <summary>
        /// Stores last revisioned value.
        /// </summary>
        public override void MarkAsRevision()
        {
            // The state is captured before the revision is stored, so a move from Initial or
            // Changed to Revisioned is reported.
            var valueBak = this.ValueState;
            this.RevisionedValue = this.Value;
            if (valueBak != this.ValueState)
            {
                this.OnPropertyChanged<StringDeviceParameter>(x => x.ValueState);
            }
        }

        /// <summary>
        /// Compares the specified values.
        /// </summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <returns>True if values are equal, otherwise false.</returns>
        internal override bool Compare(object value1, object value2)
        {
            // Both arguments must be non-null. Equality is by text, so 5 and "5" compare equal.
            return value1.ToString() == value2.ToString();
        }

        /// <summary>
        /// Resets the value state.
        /// </summary>
        protected internal override void ResetValueState()
        {
            this.RevisionedValue = null;
            // This is raised even if the state was already Initial.
            this.OnPropertyChanged<StringDeviceParameter>(x => x.ValueState);
        }

        private void SetValue(string value)
        {
            if (value != this._value)
            {
                var valueBak = this.Value;
                var valueStateBak = this.ValueState;
                this._value = value;
                // Effective values are compared, not fields. Example: with default "A" and stored
                // "A", setting null clears the field but Value stays "A", so no Value event is
                // raised.
                if (valueBak != this.Value)
                {
                    this.OnPropertyChanged<StringDeviceParameter>(x => x.Value);
                    this.OnPropertyChanged<StringDeviceParameter>(x => x.ObjectValue);
                }

                if (valueStateBak != this.ValueState)
                {
                    this.OnPropertyChanged<StringDeviceParameter>(x => x.ValueState);
                }
            }
        }
    }
}
