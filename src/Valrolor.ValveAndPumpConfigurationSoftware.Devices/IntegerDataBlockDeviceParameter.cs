/*
 * Stores a domain parameter as a list of long integers, one per fixed-width element. It decodes
 * SDO transmission bytes into that list and encodes the list back into bytes. Once SetWriteLock
 * has set the write-lock flag, the Value setter ignores assignments. ValueState compares the
 * current list against the snapshot taken by MarkAsRevision. For block uploads, bytes flagged
 * invalid become null. Their elements decode as 0 and are listed in InvalidIndices. The extension
 * class derives element width and numeric range from the IntegerDataType member.
 */
using Valrolor.FieldBusCommunication.CanOpen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Specific DeviceParameter for the Domain Data Type Integer
    /// Allows to set a Write-Lock for communication
    /// </summary>
    public class IntegerDataBlockDeviceParameter : DeviceParameter
    {
        #region Fields
        /// <summary>
        /// Stays null until the first assignment; until then the Value getter returns a new empty
        /// list.
        /// </summary>
        private IList<long> _value;
        #endregion

        /// <summary>
        /// Holds element positions in Value, not byte positions, whose bytes were flagged invalid.
        /// Each byte decode clears it, and only the nullable decode path fills it. Example:
        /// Integer16 data of 6 bytes with byte 3 invalid gives elements 0..2; element 1 covers
        /// bytes 2 and 3, so the list is [1] and Value[1] is 0.
        /// </summary>
        public List<int> InvalidIndices { get; } = new List<int>();

        #region Constructors

        /// <summary>
        /// Initializates a new instance of this class.
        /// </summary>
        /// <param name="deviceShell"></param>
        /// <param name="canOpenAddress"></param>
        /// <param name="dataType"></param>
        public IntegerDataBlockDeviceParameter(IDeviceShell deviceShell, CanOpenAddress canOpenAddress, IntegerDataType dataType) :
            base(deviceShell, canOpenAddress)
        {
            DataType = dataType;
        }
        #endregion

        #region Properties

        public IntegerDataType DataType { get; private set; }

        /// <summary>
        /// Gets or sets the integer value of this object.
        /// </summary>
        public IList<long> Value
        {
            get
            {
                // DefaultValue builds a new list on every read, so two reads while _value is null
                // return different objects.
                return _value ?? DefaultValue;
            }
            set
            {
                // While the lock is set, assignments are dropped without notification. This
                // includes the synchronous decode paths that assign through this setter. The
                // threaded decode paths write _value directly and do not pass through here.
                if (IsWriteLockEnabled)
                    return;
                SetValue(value);
            }
        }

        public override object ObjectValue
        {
            get { return Value; }
        }

        public override object RevisionedObjectValue
        {
            get { return RevisionedValue; }
        }

        /// <summary>
        /// Gets the default integer value of this object.
        /// </summary>
        public IList<long> DefaultValue
        {
            // A fresh list each time means no caller can change a shared default.
            get { return new List<long>(); }
        }

        /// <summary>
        /// Gets the revisioned integer value of this object.
        /// </summary>
        public IList<long> RevisionedValue
        {
            get;
            private set;
        }

        public override string DataTypeString
        {
            get
            {
                switch (DataType)
                {
                    case IntegerDataType.Integer08: return "Datablock Integer 8";
                    case IntegerDataType.Integer16: return "Datablock Integer 16";
                    case IntegerDataType.Integer32: return "Datablock Integer 32";
                    case IntegerDataType.Integer64: return "Datablock Integer 64";
                    case IntegerDataType.Unsigned08: return "Datablock Unsigned 8";
                    case IntegerDataType.Unsigned16: return "Datablock Unsigned 16";
                    case IntegerDataType.Unsigned32: return "Datablock Unsigned 32";
                    case IntegerDataType.Unsigned64: return "Datablock Unsigned 64";
                    // Any other enum member falls back to its enum name.
                    default: return DataType.ToString();
                }
            }
        }

        public override DeviceParameterValueState ValueState
        {
            get
            {
                if (RevisionedValue != null)
                {
                    // Compares element by element, so a snapshot with equal contents still counts
                    // as unchanged.
                    if (areEqual(RevisionedValue, Value))
                        return DeviceParameterValueState.RevisionedValue;
                    else
                        return DeviceParameterValueState.ChangedValue;
                }
                // With no snapshot, the value has never been marked as a revision, or
                // ResetValueState cleared it.
                return DeviceParameterValueState.InitialValue;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The flag is set before storing because SetValue skips the lock check. This value is
        /// therefore stored, and every later assignment through Value is ignored.
        /// </summary>
        public void SetWriteLock(IList<long> value)
        {
            IsWriteLockEnabled = true;
            SetValue(value);
        }

        /// <summary>
        /// Block uploads go through the nullable path so invalid bytes can be marked. Segmented
        /// upload and download data is reordered first. Any other transmission type is decoded
        /// exactly as received.
        /// </summary>
        public override void FromByteArray(IServiceDataObjectTransmission transmission, bool raisePropertyChangedEventInNewThread)
        {
            var bytes = transmission.Data;
            if (transmission is ServiceDataObjectBlockUploadTransmission)
            {
                // These are byte positions within transmission.Data; each matching byte is
                // replaced by null below.
                var invalidDataIndices = ((ServiceDataObjectBlockUploadTransmission)transmission).InvalidDataIndices.ToList();
                var invalidDataBytes = new List<byte?>();
                for (var i = 0; i < bytes.Count; i++)
                {
                    if (invalidDataIndices.Contains(i))
                    {
                        invalidDataBytes.Add(null);
                        continue;
                    }
                    invalidDataBytes.Add(bytes[i]);
                }
                // Reversal moves each null along with its block, so an invalid byte still lies
                // inside the element it belonged to.
                invalidDataBytes = EnsureByteOrderForSegmentedTransmission(invalidDataBytes);
                FromByteArray(invalidDataBytes, raisePropertyChangedEventInNewThread);
            }
            else
            {
                if (transmission is ServiceDataObjectUploadTransmission ||
                    transmission is ServiceDataObjectDownloadTransmission)
                {
                    bytes = EnsureByteOrderForSegmentedTransmission(bytes);
                }
                FromByteArray(bytes, raisePropertyChangedEventInNewThread);
            }
        }

        /// <summary>
        /// For little-endian BlockByteOrder, reverses the bytes inside each element-sized block.
        /// Example: Integer16 input [01 02 03 04] becomes [02 01 04 03]. Trailing bytes that do not
        /// fill a whole element are dropped. For any other order, the same list instance is
        /// returned unchanged.
        /// </summary>
        public List<byte> EnsureByteOrderForSegmentedTransmission(List<byte> data)
        {
            // CANopen specifies inverted byte order for domain data
            if (DeviceShell.BlockByteOrder == ByteOrder.LittleEndian)
            {
                var result = new List<byte>();
                int numberOfBytes = DataType.GetNumberOfBytes();
                for (int i = 0; (i + numberOfBytes) <= data.Count; i = i + numberOfBytes)
                {
                    var byteBlock = data.Skip(i).Take(numberOfBytes).ToList();
                    byteBlock.Reverse();
                    result.AddRange(byteBlock);
                }
                return result;
            }
            return data;
        }

        /// <summary>
        /// Same reordering for nullable bytes, so block upload data with invalid markers gets the
        /// same treatment.
        /// </summary>
        public List<byte?> EnsureByteOrderForSegmentedTransmission(List<byte?> data)
        {
            // CANopen specifies inverted byte order for domain data
            if (DeviceShell.BlockByteOrder == ByteOrder.LittleEndian)
            {
                var result = new List<byte?>();
                int numberOfBytes = DataType.GetNumberOfBytes();
                for (int i = 0; (i + numberOfBytes) <= data.Count; i = i + numberOfBytes)
                {
                    var byteBlock = data.Skip(i).Take(numberOfBytes).ToList();
                    byteBlock.Reverse();
                    result.AddRange(byteBlock);
                }
                return result;
            }
            return data;
        }

        /// <summary>
        /// Decodes without storing or raising notifications. A trailing partial block is ignored,
        /// and a conversion that yields null is stored as 0.
        /// </summary>
        public override object FromByteArray(IList<byte> bytes)
        {
            int limit = DataType.GetNumberOfBytes();
            var values = new List<long>();
            var byteOrder = DeviceShell.BlockByteOrder;
            for (int i = 0; (i + limit) <= bytes.Count; i = i + limit)
            {
                var byteBlock = bytes.Skip(i).Take(limit).ToList();
                values.Add(byteBlock.ToInt(DataType, byteOrder).GetValueOrDefault());
            }
            return values;
        }
        /// <summary>
        /// This path carries no invalid-byte information, so any earlier InvalidIndices are
        /// cleared.
        /// </summary>
        public override void FromByteArray(IList<byte> bytes, bool raisePropertyChangedEventInNewThread)
        {
            int limit = DataType.GetNumberOfBytes();
            List<long> values = new List<long>();
            var byteOrder = this.DeviceShell.BlockByteOrder;
            InvalidIndices.Clear();
            for (int i = 0; (i + limit) <= bytes.Count; i = i + limit)
            {
                var byteBlock = bytes.Skip(i).Take(limit).ToList();
                values.Add(byteBlock.ToInt(DataType, byteOrder).GetValueOrDefault());
            }
            // The synchronous path goes through the Value setter, so the write lock, the equality
            // check and the notifications all apply.
            if (!raisePropertyChangedEventInNewThread)
            {
                Value = values;
                return;
            }
            // Old value and state are captured before _value is replaced so both comparisons below
            // can detect a change.
            var oldValue = Value;
            var oldValueState = ValueState;
            _value = values;
            // This is a reference comparison. Because values is always a new list, it is true on
            // every call.
            if (oldValue != Value)
            {
                // Waits up to 1000 ms for the Value and ObjectValue notifications on the worker
                // thread. After that the method continues whether or not they have finished.
                var re = new AutoResetEvent(false);
                new Thread(() =>
                {
                    OnPropertyChanged<IntegerDataBlockDeviceParameter>(x => x.Value);
                    OnPropertyChanged<IntegerDataBlockDeviceParameter>(x => x.ObjectValue);
                    re.Set();
                }).Start();
                re.WaitOne(1000);
            }
            if (oldValueState != ValueState)
            {
                // The ValueState notification is started but not awaited.
                new Thread(() => { OnPropertyChanged<IntegerDataBlockDeviceParameter>(x => x.ValueState); }).Start();
            }
        }

        /// <summary>
        /// Mirrors the public overload but accepts null bytes. A block with any null byte becomes
        /// 0, and its element index is recorded.
        /// </summary>
        private void FromByteArray(IList<byte?> bytes, bool raisePropertyChangedEventInNewThread)
        {
            int limit = DataType.GetNumberOfBytes();
            var values = new List<long>();
            var byteOrder = DeviceShell.BlockByteOrder == ByteOrder.BigEndian ? ByteOrder.BigEndian : ByteOrder.LittleEndian; // little-endian blocks were reversed in overloaded function,
                                                    // so their bytes are already converted from 'network byte order' to 'host byte order'
            InvalidIndices.Clear();
            for (var i = 0; (i + limit) <= bytes.Count; i = i + limit)
            {
                var byteBlock = bytes.Skip(i).Take(limit).ToList();
                if (byteBlock.Any(x => !x.HasValue))
                {
                    // values.Count before the Add is the index the placeholder 0 will take.
                    InvalidIndices.Add(values.Count);
                    values.Add(0);
                    continue;
                }
                // Null bytes cannot reach here because blocks containing them were skipped above.
                values.Add(byteBlock.Select(x => x.GetValueOrDefault()).ToList().ToInt(DataType, byteOrder).GetValueOrDefault());
            }

            if (!raisePropertyChangedEventInNewThread)
            {
                Value = values;
                return;
            }
            var oldValue = Value;
            var oldValueState = ValueState;
            _value = values;
            // As in the other overload, values is a new list, so this reference check always
            // passes.
            if (oldValue != Value)
            {
                var re = new AutoResetEvent(false);
                new Thread(() =>
                {
                    OnPropertyChanged<IntegerDataBlockDeviceParameter>(x => x.Value);
                    OnPropertyChanged<IntegerDataBlockDeviceParameter>(x => x.ObjectValue);
                    re.Set();
                }).Start();
                re.WaitOne(1000);
            }
            if (oldValueState != ValueState)
            {
                new Thread(() => { OnPropertyChanged<IntegerDataBlockDeviceParameter>(x => x.ValueState); }).Start();
            }
        }

        /// <summary>
        /// Encodes the current value, which is an empty list, and so no bytes, when nothing has
        /// been set yet.
        /// </summary>
        public override IList<byte> ToByteArray()
        {
            return ToByteArray(Value);
        }

        public IList<byte> ToByteArray(IList<long> value)
        {
            var byteOrder = DeviceShell.BlockByteOrder;
            // Each element is encoded at the data type width and concatenated. Example: three
            // Integer16 values give 6 bytes.
            return value.SelectMany(x => x.FromInt(DataType, byteOrder)).ToList();
        }

        /// <summary>
        /// The snapshot holds a reference to the current list, so later in-place edits to that list
        /// also change RevisionedValue. Notification is raised only if the state actually changes.
        /// </summary>
        public override void MarkAsRevision()
        {
            var oldrevisionedValueState = ValueState;
            // When _value is null, this stores a fresh empty list, so ValueState becomes
            // RevisionedValue.
            RevisionedValue = Value;
            if (oldrevisionedValueState != ValueState)
                OnPropertyChanged<IntegerDataBlockDeviceParameter>(x => x.ValueState);
        }

        /// <summary>
        /// Both arguments are cast; a non-null object that is not an IList&lt;long&gt; throws
        /// InvalidCastException.
        /// </summary>
        internal override bool Compare(object value1, object value2)
        {
            return areEqual((IList<long>) value1, (IList<long>) value2);
        }

        /// <summary>
        /// Clearing the snapshot returns ValueState to InitialValue. Notification is raised even if
        /// the state was already InitialValue.
        /// </summary>
        protected internal override void ResetValueState()
        {
            RevisionedValue = null;
            OnPropertyChanged<IntegerDataBlockDeviceParameter>(x => x.ValueState);
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Equality is checked against _value rather than Value. Assigning an empty list while
        /// _value is null therefore still stores it and raises Value and ObjectValue notifications,
        /// because the default list is a different object.
        /// </summary>
        private void SetValue(IList<long> value)
        {
            if (!areEqual(value, _value))
            {
                var oldValue = Value;
                var oldValueState = ValueState;
                _value = value;
                if (oldValue != Value)
                {
                    OnPropertyChanged<IntegerDataBlockDeviceParameter>(x => x.Value);
                    OnPropertyChanged<IntegerDataBlockDeviceParameter>(x => x.ObjectValue);
                }
                if (oldValueState != ValueState)
                    OnPropertyChanged<IntegerDataBlockDeviceParameter>(x => x.ValueState);
            }
        }

        /// <summary>
        /// Two nulls count as equal, and null never equals a list. Otherwise the lists must match
        /// in length and in each element at the same position.
        /// </summary>
        private static bool areEqual(IList<long> list1, IList<long> list2)
        {
            if (list1 == null && list2 == null)
                return true;
            if (list1 == null || list2 == null)
                return false;
            if (list1.Count != list2.Count)
                return false;
            for (int i = 0; i < list1.Count; i++)
            {
                if (list1[i] != list2[i])
                    return false;
            }
            return true;
        }

        #endregion
    }

    /// <summary>
    /// These extensions take the bit width from the enum member's integer value.
    /// </summary>
    public static class IntegerDataTypesExtensions
    {
        public static int GetNumberOfBits(this IntegerDataType type)
        {
            // Abs makes a member's width independent of the sign of its integer value; a member
            // valued 16 or -16 gives 16 bits.
            return System.Math.Abs((int)type);
        }
        public static int GetNumberOfBytes(this IntegerDataType type)
        {
            // Integer division by 8, so a 16-bit member gives 2 bytes. The decode loops advance by
            // this width, so it must be at least 1.
            return System.Math.Abs((int)type)/8;
        }
        /// <summary>
        /// Decimal can hold the full ranges of both Int64 and UInt64. A member not listed returns
        /// 0.
        /// </summary>
        public static decimal GetMinValue(this IntegerDataType type)
        {
            decimal result = 0;
            switch (type)
            {
                case IntegerDataType.Integer08: { result = sbyte.MinValue; break; }
                case IntegerDataType.Integer16: { result = Int16.MinValue; break; }
                case IntegerDataType.Integer32: { result = Int32.MinValue; break; }
                case IntegerDataType.Integer64: { result = Int64.MinValue; break; }
                case IntegerDataType.Unsigned08: { result = byte.MinValue; break; }
                case IntegerDataType.Unsigned16: { result = UInt16.MinValue; break; }
                case IntegerDataType.Unsigned32: { result = UInt32.MinValue; break; }
                case IntegerDataType.Unsigned64: { result = UInt64.MinValue; break; }
            }
            return result;
        }

        /// <summary>
        /// Like GetMinValue, any member not listed returns 0.
        /// </summary>
        public static decimal GetMaxValue(this IntegerDataType type)
        {
            decimal result = 0;
            switch (type)
            {
                case IntegerDataType.Integer08: { result = sbyte.MaxValue; break; }
                case IntegerDataType.Integer16: { result = Int16.MaxValue; break; }
                case IntegerDataType.Integer32: { result = Int32.MaxValue; break; }
                case IntegerDataType.Integer64: { result = Int64.MaxValue; break; }
                case IntegerDataType.Unsigned08: { result = byte.MaxValue; break; }
                case IntegerDataType.Unsigned16: { result = UInt16.MaxValue; break; }
                case IntegerDataType.Unsigned32: { result = UInt32.MaxValue; break; }
                case IntegerDataType.Unsigned64: { result = UInt64.MaxValue; break; }
            }
            return result;
        }
    }
}
