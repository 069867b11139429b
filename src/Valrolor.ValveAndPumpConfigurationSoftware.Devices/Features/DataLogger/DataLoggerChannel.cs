/*
 * Represents one data logger channel bound to two device parameters looked up by indexed name: a
 * reference parameter that selects which device parameter is logged, and an enable flag. A change
 * to either parameter's Value runs updateChannel. When the selection changes, updateChannel
 * resolves the referenced parameter, clears the stored data and rebinds the synthetic offset and
 * division-height parameters to it. It also derives the sample type and byte width on every run.
 * ConvertSample decodes raw little-endian sample bytes by that type, and ChannelData is exposed
 * only while the channel is enabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger.Properties;
using Valrolor.ValveAndPumpConfigurationSoftware.Services;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger
{
    /// <summary>
    /// Raises property-change notifications so bound views follow the selected parameter, the
    /// enable state and the sample data.
    /// </summary>
    public class DataLoggerChannel : NotifyPropertyChangedItem
    {
        #region Fields

        private readonly IDeviceModel _deviceModel;
        private DeviceParameter _channelDeviceParameter;
        /// <summary>
        /// Null when the channel is disabled, has no parameter, or the parameter is neither integer
        /// nor double; ConvertSample then returns null.
        /// </summary>
        private DataLoggerChannelParameterType? _channelParameterType;
        /// <summary>
        /// Samples as pairs of a double key and an optional double value, set from internal code;
        /// kept even while the channel is disabled.
        /// </summary>
        private IList<KeyValuePair<double, double?>> _channelData;

        #endregion


        #region Constructors

        /// <summary>
        /// channelNumber is 1-based, and parameter names use channelNumber - 1, so channel 1 looks
        /// up "dlgpar[0]" and "dlgena[0]".
        /// </summary>
        public DataLoggerChannel(IDeviceModel deviceModel, int channelNumber)
        {
            _deviceModel = deviceModel;

            this.ChannelNumber = channelNumber;

            // Both synthetic parameters start with an empty name and get their key, default and
            // source parameter from UpdateBy once a channel parameter is referenced.
            this.OffsetParameter = new SyntheticDecimalParameter(deviceModel.DeviceShell, "");
            this.DivisionHeightParameter = new SyntheticDecimalParameter(deviceModel.DeviceShell, "");

            // The as-cast yields null if the name is missing or the parameter is not an integer;
            // the channel then never resolves a logged parameter.
            this.ReferenceDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("dlgpar[" + (channelNumber - 1) + "]") as IntegerDeviceParameter;
            if (this.ReferenceDeviceParameter != null)
            {
                this.ReferenceDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        this.updateChannel();
                    }
                };
            }

            this.EnableDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("dlgena[" + (channelNumber - 1) + "]") as IntegerDeviceParameter;
            if (this.EnableDeviceParameter != null)
            {
                this.EnableDeviceParameter.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "Value")
                    {
                        // ChannelData depends on IsEnabled, so both notifications are raised
                        // before the type and byte length are recomputed.
                        this.OnPropertyChanged<DataLoggerChannel>(x => x.IsEnabled);
                        this.OnPropertyChanged<DataLoggerChannel>(x => x.ChannelData);

                        this.updateChannel();
                    }
                };
            }

            // Initial run so the channel reflects the device values present at construction.
            this.updateChannel();
        }

        #endregion

        public int ChannelNumber { get; private set; }


        public bool IsEnabled
        {
            // Only a Value of exactly 1 counts as enabled; a missing enable parameter always reads
            // as disabled.
            get { return this.EnableDeviceParameter != null && this.EnableDeviceParameter.Value == 1; }
            set
            {
                if (this.EnableDeviceParameter != null)
                {
                    int val = value ? 1 : 0;
                    // true maps to 1 and false to 0; the write lock is set with that value before
                    // its byte form is written through the device shell, and the getter keeps
                    // reading the parameter's Value.
                    this.EnableDeviceParameter.SetWriteLock(val);
                    _deviceModel.DeviceShell.Write(this.EnableDeviceParameter, this.EnableDeviceParameter.ToByteArray(val));
                }
            }
        }


        public SyntheticDecimalParameter OffsetParameter { get; private set; }
        public SyntheticDecimalParameter DivisionHeightParameter { get; private set; }


        /// <summary>
        /// A new LocalizedString is built on each access; for channel 3 it looks up
        /// "DataLoggerChannel_Channel3Name" and falls back to "Channel 3" when the resource is
        /// missing.
        /// </summary>
        public LocalizedString LocalizedChannelName => new LocalizedString(() =>
        {
            var channelName = Resources.ResourceManager.GetString("DataLoggerChannel_Channel" + this.ChannelNumber + "Name");
            if (channelName == null)
            {
                channelName = "Channel " + this.ChannelNumber;
            }

            return channelName;
        });


        public DeviceParameter ChannelDeviceParameter
        {
            get
            {
                return _channelDeviceParameter;
            }
            private set
            {
                // Reference comparison, so the notification is raised only when a different
                // parameter instance is assigned.
                if (value != _channelDeviceParameter)
                {
                    _channelDeviceParameter = value;
                    this.OnPropertyChanged<DataLoggerChannel>(x => x.ChannelDeviceParameter);
                }
            }
        }


        public IntegerDeviceParameter ReferenceDeviceParameter { get; private set; }
        public IntegerDeviceParameter EnableDeviceParameter { get; private set; }

        /// <summary>
        /// Returns null whenever the channel is disabled, even if samples are stored; re-enabling
        /// exposes them again unless updateChannel cleared them.
        /// </summary>
        public IList<KeyValuePair<double, double?>> ChannelData
        {
            get
            {
                if (!IsEnabled)
                {
                    return null;
                }

                return _channelData;
            }
            internal set
            {
                if (value != _channelData)
                {
                    _channelData = value;
                    this.OnPropertyChanged<DataLoggerChannel>(x => x.ChannelData);
                }
            }
        }

        /// <summary>
        /// Bytes per sample as set by updateChannel; 0 when no decodable type applies.
        /// </summary>
        internal int SampleByteLength { get; private set; }
        internal Queue<byte> ChannelMemoryData { get; set; }


        /// <summary>
        /// Writes the reference value computed from the given parameter; the enable flag is then
        /// chosen from ChannelDeviceParameter as it stands here, which updateChannel refreshes when
        /// the reference parameter's Value changes.
        /// </summary>
        public void ChangeChannelDeviceParameter(DeviceParameter channelDeviceParameter)
        {
            if (this.ReferenceDeviceParameter != null)
            {
                var selection = DeviceParameter.CalcReferenceValue(channelDeviceParameter);
                this.ReferenceDeviceParameter.SetWriteLock(selection);
                _deviceModel.DeviceShell.Write(this.ReferenceDeviceParameter, this.ReferenceDeviceParameter.ToByteArray(selection));

                if (this.ChannelDeviceParameter != null)
                {
                    this.IsEnabled = true;
                }
                else
                {
                    this.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Integer types decode through ToInt with the matching width and signedness, Real32
        /// through ToFloat, and all of them little-endian; without a known type the result is null.
        /// </summary>
        internal object ConvertSample(IList<byte> byteArray)
        {
            switch (_channelParameterType)
            {
                case DataLoggerChannelParameterType.Integer8:
                    return ByteConverter.ToInt(byteArray, IntegerDataType.Integer08, ByteOrder.LittleEndian);
                case DataLoggerChannelParameterType.Integer16:
                    return ByteConverter.ToInt(byteArray, IntegerDataType.Integer16, ByteOrder.LittleEndian);
                case DataLoggerChannelParameterType.Integer32:
                    return ByteConverter.ToInt(byteArray, IntegerDataType.Integer32, ByteOrder.LittleEndian);
                case DataLoggerChannelParameterType.Integer64:
                    return ByteConverter.ToInt(byteArray, IntegerDataType.Integer64, ByteOrder.LittleEndian);
                case DataLoggerChannelParameterType.Unsigned8:
                    return ByteConverter.ToInt(byteArray, IntegerDataType.Unsigned08, ByteOrder.LittleEndian);
                case DataLoggerChannelParameterType.Unsigned16:
                    return ByteConverter.ToInt(byteArray, IntegerDataType.Unsigned16, ByteOrder.LittleEndian);
                case DataLoggerChannelParameterType.Unsigned32:
                    return ByteConverter.ToInt(byteArray, IntegerDataType.Unsigned32, ByteOrder.LittleEndian);
                case DataLoggerChannelParameterType.Unsigned64:
                    return ByteConverter.ToInt(byteArray, IntegerDataType.Unsigned64, ByteOrder.LittleEndian);
                case DataLoggerChannelParameterType.Real32:
                    return ByteConverter.ToFloat(byteArray, ByteOrder.LittleEndian);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Runs at construction and on each Value change of the reference or enable parameter.
        /// </summary>
        private void updateChannel()
        {
            if (this.ReferenceDeviceParameter != null)
            {
                var channelDeviceParameter = DeviceParameter.CalcReferencedParameter(this.ReferenceDeviceParameter.Value, _deviceModel.DeviceShell);
                // Data reset and rebinding happen only when the resolved parameter differs from
                // the current one.
                if (channelDeviceParameter != this.ChannelDeviceParameter)
                {
                    this.ChannelDeviceParameter = channelDeviceParameter;
                    this.ChannelData = null;

                    if (this.ChannelDeviceParameter != null)
                    {
                        // The key combines the zero-based index and the internal name, so channel
                        // 2 with internal name X gives "movapuco_dlgofs[1]_X"; the default offset
                        // is 0.
                        this.OffsetParameter.UpdateBy(this.ChannelDeviceParameter, $"movapuco_dlgofs[{this.ChannelNumber - 1}]_{this.ChannelDeviceParameter.InternalName}", 0,
                            typeof(RawValueNotation),
                            typeof(HexValueNotation),
                            typeof(PercentageValueNotation),
                            typeof(FractionPercentageValueNotation),
                            typeof(AnalogValueNotation));

                        // The default division height is 4096 under percentage notation, otherwise
                        // a quarter of the integer MaxValue (for example 1000 gives 250); it is
                        // null for non-integer parameters.
                        this.DivisionHeightParameter.UpdateBy(this.ChannelDeviceParameter, $"movapuco_dlgdih[{this.ChannelNumber - 1}]_{this.ChannelDeviceParameter.InternalName}",
                            this.ChannelDeviceParameter.SelectedValueNotation is PercentageValueNotation ? 4096 : (this.ChannelDeviceParameter as IntegerDeviceParameter)?.MaxValue / 4,
                            typeof(RawValueNotation),
                            typeof(HexValueNotation),
                            typeof(PercentageValueNotation),
                            typeof(FractionPercentageValueNotation),
                            typeof(AnalogValueNotation));
                    }
                }
            }

            // Type and length are recomputed on every run, not only on a selection change, so
            // toggling the enable flag alone takes effect.
            _channelParameterType = null;
            int byteLength = 0;

            if (this.IsEnabled && ChannelDeviceParameter != null)
            {
                var integerDeviceParameter = ChannelDeviceParameter as IntegerDeviceParameter;
                var doubleDeviceParameter = ChannelDeviceParameter as DoubleDeviceParameter;

                if (integerDeviceParameter != null)
                {
                    byteLength = integerDeviceParameter.DataType.GetNumberOfBytes();

                    switch (integerDeviceParameter.DataType)
                    {
                        case IntegerDataType.Integer08:
                            _channelParameterType = DataLoggerChannelParameterType.Integer8;
                            break;
                        case IntegerDataType.Integer16:
                            _channelParameterType = DataLoggerChannelParameterType.Integer16;
                            break;
                        case IntegerDataType.Integer32:
                            _channelParameterType = DataLoggerChannelParameterType.Integer32;
                            break;
                        case IntegerDataType.Integer64:
                            _channelParameterType = DataLoggerChannelParameterType.Integer64;
                            break;
                        case IntegerDataType.Unsigned08:
                            _channelParameterType = DataLoggerChannelParameterType.Unsigned8;
                            break;
                        case IntegerDataType.Unsigned16:
                            _channelParameterType = DataLoggerChannelParameterType.Unsigned16;
                            break;
                        case IntegerDataType.Unsigned32:
                            _channelParameterType = DataLoggerChannelParameterType.Unsigned32;
                            break;
                        case IntegerDataType.Unsigned64:
                            _channelParameterType = DataLoggerChannelParameterType.Unsigned64;
                            break;
                        default:
                            // An integer data type without a mapping stops the update with an
                            // exception.
                            throw new Exception("Unknown Type in updateChannel()");
                    }
                }
                else if (doubleDeviceParameter != null)
                {
                    _channelParameterType = DataLoggerChannelParameterType.Real32;
                    // Double parameters are logged as 4-byte Real32 samples.
                    byteLength = 4;
                }
            }

            this.SampleByteLength = byteLength;
        }
    }
}
