/*
 * Snapshots a data logger's configuration and sampled memory into a record that can be stored and
 * reloaded. The logger-based constructor takes the next number from the logger's shared counter
 * and the current time. It then reads the firmware version, the device model's type, the timing,
 * the trigger and channel parameter values, and the memory, cutting the memory to what the
 * configured sample count fills. The parameterless constructor leaves every property at its
 * default for filling through the setters. The identifier comes from the record time.
 */
using telrotia.DataStorage;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger
{
    [FullNameProvidingGenericObject(FullName = "Valrolor.ValveAndPumpConfigurationSoftware.Devices.HydraulicDevices.DataLoggerRecord")]
    public class DataLoggerRecord : IGenericObject
    {
        public DataLoggerRecord(DataLogger dataLogger)
        {
            // Prefix increment changes the logger's own counter, so a counter at 0 gives this
            // record number 1 and leaves the logger at 1 for the next record.
            RecordNumber = ++dataLogger.RecordCounter;
            RecordTime = DateTime.Now;

            // A missing parameter, or one that is not a StringDeviceParameter, gives an empty
            // version instead of null.
            var strPara = dataLogger.DeviceModel.DeviceShell.DeviceParameterList.Find(0x100a, 0) as StringDeviceParameter;
            FirmwareVersion = strPara != null ? strPara.Value : string.Empty;
            // This is the runtime type name of the model instance, so a derived model class is
            // recorded under its own name.
            DeviceType = dataLogger.DeviceModel.GetType().Name;

            MaximumSampleFrequency = dataLogger.MaximumSampleFrequency;
            TriggerPositionInMilliseconds = dataLogger.TriggerConfiguration.TriggerPositionInMilliseconds;
            DivisionLengthInMilliseconds = dataLogger.DivisionLengthInMilliseconds;
            // Disabled channels are stored as None, which CalcByteLength counts as zero bytes, so
            // they add nothing to the memory length below; list order follows dataLogger.Channels.
            ChannelParameterTypes = dataLogger.Channels.Select(x => x.IsEnabled ? getChannelParameterType(x.ChannelDeviceParameter) : DataLoggerChannelParameterType.None).ToList();
            DataLoggerMemoryDataType = dataLogger.FirstMemoryDeviceParameter.DataType;
            // The cast truncates any fractional part of the numeric value.
            SampleStartOffset = (int)dataLogger.SampleStartOffsetDeviceParameter.NumericValue;

            // Keeps the entries that number-of-samples times bytes-per-sample fill (an Unsigned16
            // memory entry holds two bytes), capped at the values available. Example: 100 samples,
            // an Integer16 channel and an Unsigned8 channel with non-Unsigned16 memory gives
            // 2 + 1 = 3, so 300 entries. Channels must not be empty,
            // because Aggregate without a seed throws on an empty sequence.
            var entryByteLength = DataLoggerMemoryDataType == IntegerDataType.Unsigned16 ? 2 : 1;
            // Adding entryByteLength - 1 before dividing rounds up, so 5 bytes with two-byte
            // entries give 3 entries, not 2.
            DataLoggerMemory = new List<long?>(dataLogger.ValuesWithInvalidIndices.Take(Math.Min(dataLogger.ValuesWithInvalidIndices.Count,
                ((int)dataLogger.NumberOfSamplesDeviceParameter.NumericValue *
                ChannelParameterTypes.Select(x => CalcByteLength(DataLoggerMemoryDataType, x)).Aggregate((a, b) => a + b) + entryByteLength - 1) / entryByteLength)));

            // Each missing trigger parameter is stored as null rather than causing a failure.
            TriggerReferenceParameterValue = dataLogger.TriggerConfiguration.ReferenceDeviceParameter?.Value;
            TriggerTypeParameterValue = dataLogger.TriggerConfiguration.TypeDeviceParameter?.Value;
            TriggerLevelParameterValue = dataLogger.TriggerConfiguration.LevelDeviceParameter?.Value;
            TriggerCouplingParameterValue = dataLogger.TriggerConfiguration.CouplingDeviceParameter?.Value;
            TriggerSlopeParameterValue = dataLogger.TriggerConfiguration.SlopeDeviceParameter?.Value;
            // Gives one value per channel, in channel order, with null where a channel has no such
            // parameter.
            ChannelReferenceParameterValues = dataLogger.Channels.Select(x => x.ReferenceDeviceParameter?.Value).ToList();
            ChannelEnableParameterValues = dataLogger.Channels.Select(x => x.EnableDeviceParameter?.Value).ToList();
        }

        public DataLoggerRecord()
        {
        }

        public int RecordNumber { get; set; }

        public DateTime RecordTime { get; set; }

        /// <summary>
        /// The "T" and "d" formats follow the current culture, so these strings can differ between
        /// machines for the same RecordTime.
        /// </summary>
        public string RecordTimeAsString => string.Format("{0:T}", RecordTime);

        public string RecordDateAsString => string.Format("{0:d}", RecordTime);

        public string FirmwareVersion { get; set; }

        public string DeviceType { get; set; }

        public double MaximumSampleFrequency { get; set; }

        public int TriggerPositionInMilliseconds { get; set; }

        public int DivisionLengthInMilliseconds { get; set; }

        public List<DataLoggerChannelParameterType> ChannelParameterTypes { get; set; }

        public IntegerDataType DataLoggerMemoryDataType { get; set; }

        public int SampleStartOffset { get; set; }

        public List<long?> DataLoggerMemory { get; set; }

        public long? TriggerReferenceParameterValue { get; set; }

        public long? TriggerTypeParameterValue { get; set; }

        public long? TriggerLevelParameterValue { get; set; }

        public long? TriggerCouplingParameterValue { get; set; }

        public long? TriggerSlopeParameterValue { get; set; }

        public List<long?> ChannelReferenceParameterValues { get; set; }

        public List<long?> ChannelEnableParameterValues { get; set; }

        /// <summary>
        /// Returns the bytes one sample of a channel takes. For example, Real32 gives 4, while an
        /// 8-bit channel gives 2 when the memory type is Unsigned16 and 1 otherwise. None, or any
        /// unlisted type, gives 0.
        /// </summary>
        internal static int CalcByteLength(IntegerDataType dataType, DataLoggerChannelParameterType type)
        {
            switch (type)
            {
                case DataLoggerChannelParameterType.Integer8:
                case DataLoggerChannelParameterType.Unsigned8:
                    if (dataType == IntegerDataType.Unsigned16)
                    {
                        return 2;
                    }

                    return 1;
                case DataLoggerChannelParameterType.Integer16:
                case DataLoggerChannelParameterType.Unsigned16:
                    return 2;
                case DataLoggerChannelParameterType.Integer24:
                case DataLoggerChannelParameterType.Unsigned24:
                    return 3;
                case DataLoggerChannelParameterType.Integer32:
                case DataLoggerChannelParameterType.Unsigned32:
                case DataLoggerChannelParameterType.Real32:
                    return 4;
                case DataLoggerChannelParameterType.Integer64:
                case DataLoggerChannelParameterType.Unsigned64:
                case DataLoggerChannelParameterType.Real64:
                    return 8;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Only the eight integer data types listed here are mapped. Any other integer data type
        /// gives None, and any DoubleDeviceParameter is taken as Real32. 24-bit and Real64 types
        /// are never produced here, though CalcByteLength sizes them.
        /// </summary>
        private DataLoggerChannelParameterType getChannelParameterType(DeviceParameter deviceParameter)
        {
            var intPara = deviceParameter as IntegerDeviceParameter;
            if (intPara != null)
            {
                switch (intPara.DataType)
                {
                    case IntegerDataType.Integer08: return DataLoggerChannelParameterType.Integer8;
                    case IntegerDataType.Integer16: return DataLoggerChannelParameterType.Integer16;
                    case IntegerDataType.Integer32: return DataLoggerChannelParameterType.Integer32;
                    case IntegerDataType.Integer64: return DataLoggerChannelParameterType.Integer64;
                    case IntegerDataType.Unsigned08: return DataLoggerChannelParameterType.Unsigned8;
                    case IntegerDataType.Unsigned16: return DataLoggerChannelParameterType.Unsigned16;
                    case IntegerDataType.Unsigned32: return DataLoggerChannelParameterType.Unsigned32;
                    case IntegerDataType.Unsigned64: return DataLoggerChannelParameterType.Unsigned64;
                }

                return DataLoggerChannelParameterType.None;
            }

            // Reached only when the parameter is not an IntegerDeviceParameter; other parameter
            // kinds fall through to None.
            if (deviceParameter is DoubleDeviceParameter)
            {
                return DataLoggerChannelParameterType.Real32;
            }

            return DataLoggerChannelParameterType.None;
        }

        /// <summary>
        /// The identifier is the RecordTime tick count as invariant-culture digits, so records
        /// stamped within the same tick get the same identifier.
        /// </summary>
        string IGenericObject.GenericObjectId => RecordTime.Ticks.ToString(CultureInfo.InvariantCulture);
    }
}
