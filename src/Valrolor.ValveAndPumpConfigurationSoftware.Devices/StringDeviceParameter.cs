using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using Valrolor.FieldBusCommunication.CanOpen;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// String device parameter.
    /// </summary>
    public class StringDeviceParameter : DeviceParameter
    {
        #region Member

        private string _value;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="StringDeviceParameter"/> class.
        /// </summary>
        /// <param name="deviceShell">Device shell.</param>
        /// <param name="canOpenAddress">The CANopen address.</param>
        public StringDeviceParameter(IDeviceShell deviceShell, CanOpenAddress canOpenAddress)
            : base(deviceShell, canOpenAddress)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the value. The value is case sensitive.
        /// </summary>
        public string Value
        {
            // A null backing field reads as DefaultValue. Without a SingleElement, that default is
            // the empty string.
            get { return _value ?? DefaultValue; }
            set
            {
                // While the write lock is enabled, assignments are silently ignored. SetWriteLock
                // is the way to change the value then.
                if(IsWriteLockEnabled) return;
                SetValue(value);
            }
        }

        /// <summary>
        /// Gets the object value.
        /// </summary>
        public override object ObjectValue
        {
            get { return Value; }
        }

        /// <summary>
        /// Gets the object value of the revision.
        /// </summary>
        public override object RevisionedObjectValue
        {
            get { return RevisionedValue; }
        }

        /// <summary>
        /// Gets the default value.
        /// </summary>
        public string DefaultValue
        {
            get { return SingleElement == null ? string.Empty : SingleElement.DefaultValue; }
        }

        /// <summary>
        /// Gets the value of the revision.
        /// </summary>
        public string RevisionedValue { get; private set; }

        /// <summary>
        /// Gets the maxLength attribute.
        /// </summary>
        public int? MaxLength
        {
            get
            {
                int maxLength;
                // MaxLength comes from the "num" attribute. A missing or non-numeric attribute
                // gives null, meaning no limit is stated.
                if (this.Attributes.ContainsKey("num") && int.TryParse(this.Attributes["num"], out maxLength))
                {
                    return maxLength;
                }
                return null;
            }
        }


        /// <summary>
        /// Gets a string describing the parameter data-type.
        /// </summary>
        public override string DataTypeString
        {
            get { return "Visible String"; }
        }

        /// <summary>
        /// Gets the value state.
        /// </summary>
        public override DeviceParameterValueState ValueState
        {
            get
            {
                // No revision means InitialValue. A revision equal to Value (an ordinal,
                // case-sensitive comparison) means RevisionedValue. Anything else means
                // ChangedValue.
                if (RevisionedValue == null) return DeviceParameterValueState.InitialValue;
                if (RevisionedValue == Value) return DeviceParameterValueState.RevisionedValue;
                return DeviceParameterValueState.ChangedValue;
            }
        }

        #endregion

        #region Methodes

        /// <summary>
        /// Sets the locked value, locks the parameter value against changes.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <see cref="DeviceParameter.IsWriteLockEnabled"/>
        public void SetWriteLock(String value)
        {
            // The lock is set first, and SetValue itself does not check it, so the locked value is
            // still written.
            IsWriteLockEnabled = true;
            SetValue(value);
        }

        /// <summary>
        /// Sets the parameter value from the content of a SDO transmission.
        /// </summary>
        /// <param name="transmission">The SDO transmission.</param>
        /// <param name="raisePropertyChangedEventInNewThread">If <see langword="true"/> the PropertyChanged
        /// event is called in a new thread,
        /// otherwise the PropertyChanged event is call in the calling thread.</param>
        /// <exception cref="ArgumentNullException">Is thrown when one or all method parameters
        /// are a null reference.</exception>
        public override void FromByteArray(IServiceDataObjectTransmission transmission, bool raisePropertyChangedEventInNewThread)
        {
            FromByteArray(transmission.Data, raisePropertyChangedEventInNewThread);
        }

        /// <summary>
        /// Generate value from bytes.
        /// </summary>
        public override object FromByteArray(IList<byte> bytes)
        {
            return bytes.ToVisibleString(ByteOrder.LittleEndian);
        }

        /// <summary>
        /// 	Sets the parameter value from the content of a SDO upload response.
        /// </summary>
        /// <param name="bytes">The byte array content of a SDO upload response. </param>
        /// <param name="raisePropertyChangedEventInNewThread">
        /// 	If <see langword="true"/> the PropertyChanged event is called in a new thread,
        /// otherwise the PropertyChanged event is call in the calling thread.
        /// </param>
        public override void FromByteArray(IList<byte> bytes, bool raisePropertyChangedEventInNewThread)
        {
            // If the bytes decode to null, the current Value is kept.
            string value = bytes.ToVisibleString(ByteOrder.LittleEndian) ?? Value;
            if (!raisePropertyChangedEventInNewThread)
            {
                // This path goes through the Value setter, so an enabled write lock blocks it. The
                // branch below writes _value directly.
                Value = value;
            }
            else
            {
                // The old value and state are captured before the write, so notifications fire
                // only on a real change.
                string valueOld = Value;
                DeviceParameterValueState valueStateOld = ValueState;
                _value = value;
                if (valueOld != Value)
                {
                    // The value notifications run on a separate thread. The caller waits at most
                    // 1000 ms for them, then continues even if handlers are still running.
                    AutoResetEvent resetEvent = new AutoResetEvent(false);
                    new Thread(() =>
                                 {
                                     OnPropertyChanged<StringDeviceParameter>(x => x.Value);
                                     OnPropertyChanged<StringDeviceParameter>(x => x.ObjectValue);
                                     resetEvent.Set();
                                 }).Start();
                    resetEvent.WaitOne(1000);
                }

                if (valueStateOld != ValueState)
                {
                    // The ValueState notification is started and not waited for.
                    new Thread(() =>
                    {
                        OnPropertyChanged<StringDeviceParameter>(x => x.ValueState);
                    }).Start();
                }
            }
        }

        /// <summary>
        /// Generates a byte representation of the current object value.
        /// </summary>
        /// <returns>A byte array representation of the current object value.</returns>
        public override IList<byte> ToByteArray()
        {
            return ToByteArray(Value);
        }

        /// <summary>
        /// Generates a byte representation of the given string value.
        /// </summary>
        /// <param name="value">The string value to convert.</param>
        /// <returns>The byte representation.</returns>
        public IList<byte> ToByteArray(string value)
        {
            // The byte order here must match FromByteArray, which also decodes little endian.
            return value.FromVisibleString(ByteOrder.LittleEndian);
        }

        /// <summary>
        /// 	Marks the current value as another value for the revision.
        /// </summary>
        public override void MarkAsRevision()
        {
            // The state is captured first so ValueState is raised only when marking the revision
            // changes it.
            DeviceParameterValueState valueStateOld = ValueState;

            RevisionedValue = Value;

            if (valueStateOld != ValueState)
            {
                OnPropertyChanged<StringDeviceParameter>(x => x.ValueState);
            }
        }


        /// <summary>
        /// Compares the value1 and value2 and returns true if 
        /// value1 same as value2.
        /// </summary>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <returns>false, if both values aren't the same.</returns>
        internal override bool Compare(object value1, object value2)
        {
            // Both values are compared through ToString, so neither may be null. The comparison is
            // ordinal and case-sensitive.
            return value1.ToString() == value2.ToString();
        }

        /// <summary>
        /// 		Sets the value state to <see cref="DeviceParameterValueState.InitialValue"/>.
        /// </summary>
        protected internal override void ResetValueState()
        {
            RevisionedValue = null;
            // This is raised unconditionally, even if the state was already InitialValue.
            OnPropertyChanged<StringDeviceParameter>(x => x.ValueState);
        }


        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetValue(string value)
        {
            // This compares against the backing field, not Value. With _value null and a default
            // of "abc", setting "abc" stores it but raises no Value change, because the effective
            // value stays the same.
            if (value != _value)
            {
                string valueOld = Value;
                DeviceParameterValueState valueStateOld = ValueState;

                _value = value;

                if (valueOld != Value)
                {
                    OnPropertyChanged<StringDeviceParameter>(x => x.Value);
                    OnPropertyChanged<StringDeviceParameter>(x => x.ObjectValue);
                }
                if (valueStateOld != ValueState)
                {
                    OnPropertyChanged<StringDeviceParameter>(x => x.ValueState);
                }
            }
        }

        #endregion
    }
}
