/*
 * Links named integer device parameters to byte ranges of a transducer structure array, in both
 * directions. RegisterChanges subscribes to the covered entries and to the named parameter. Entry
 * changes are decoded into the parameter by UpdateFromStructure, and parameter changes are encoded
 * into the entries by UpdateStructure, which then asks the owning structure to recompute its
 * checksum. A static flag shared by every part stops the resulting events from feeding back into
 * another update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <summary>
    /// Class TransducerStructurePart.
    /// </summary>
    public abstract class TransducerStructurePart
    {
        /// <summary>
        /// The value of each member is the bit width of one structure entry. The width decides how
        /// entry bytes are ordered when a value is packed or unpacked.
        /// </summary>
        private enum TransducerStructureBase
        {
            Unknown = 0,
            Byte_8Bits = 8,
            Word_16Bits = 16
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TransducerStructurePart" /> class.
        /// </summary>
        /// <param name="deviceModel">The device.</param>
        /// <param name="transducerStructure">The transducer interface.</param>
        /// <param name="dataParameter">The data parameter.</param>
        protected TransducerStructurePart(IDeviceModel deviceModel,
                                          TransducerStructure transducerStructure,
                                          IList<IntegerDeviceParameter> dataParameter)
        {
            DeviceModel = deviceModel;
            DataParameter = dataParameter;
            TransducerStructure = transducerStructure;
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <value>The device.</value>
        protected IDeviceModel DeviceModel { get; private set; }

        /// <summary>
        /// Gets the transducer structure.
        /// </summary>
        /// <value>The transducer interface.</value>
        protected TransducerStructure TransducerStructure { get; private set; }

        /// <summary>
        /// Gets the data parameter.
        /// </summary>
        /// <value>The data parameter.</value>
        protected IList<IntegerDeviceParameter> DataParameter { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        public abstract bool IsActive { get; internal set; }

        /// <summary>
        /// This flag is static, so it is shared by all parts of all structures. While any update
        /// runs, every other UpdateFromStructure or UpdateStructure call returns at once. That is
        /// what stops the two-way handlers from bouncing.
        /// </summary>
        private static bool IsUpdateInProgress { get; set; }

        /// <summary>
        /// Gets from structure.
        /// </summary>
        /// <param name="deviceParameter">The parameter.</param>
        /// <param name="skip">The skip.</param>
        /// <param name="take">The take.</param>
        /// <param name="dataType">Type of the data.</param>
        protected void UpdateFromStructure(IntegerDeviceParameter deviceParameter, int skip, int take,
                                           IntegerDataType dataType)
        {
            // Without a named parameter there is nothing to fill, and the flag is left untouched.
            if (deviceParameter != null)
            {
                if (IsUpdateInProgress)
                    return;
                IsUpdateInProgress = true;
                try
                {

                // The covered entries' bytes are joined in entry order and then reversed. If each
                // entry yields one byte, say 01 02 03 04, this gives 04 03 02 01.
                var bytes = DataParameter.Skip(skip).Take(take).Select(y => y.ToByteArray()).SelectMany(x => x).Reverse().ToArray();

                List<byte> valueBytes;
                // 16-bit layouts undo the reversal, so the first entry holds the lowest bytes.
                // 8-bit layouts keep it, so read little-endian 04 03 02 01 becomes 0x01020304,
                // with the first entry as the most significant byte.
                if (GetTransducerStructureBase() == TransducerStructureBase.Word_16Bits)
                {
                    valueBytes = Enumerable.ToList(Enumerable.Reverse(bytes));
                }
                else
                {
                    valueBytes = Enumerable.ToList(bytes);
                }

                // If the bytes cannot be converted, the parameter is set to 0.
                deviceParameter.Value = ByteConverter.ToInt(valueBytes, dataType, ByteOrder.LittleEndian) ?? 0;
                }
                finally
                {
                    // The flag is reset even if an exception is thrown, so later updates still run.
                    IsUpdateInProgress = false;
                }
            }
        }

        /// <summary>
        /// Updates the structure.
        /// </summary>
        /// <param name="deviceParameter">The parameter.</param>
        /// <param name="skip">The skip.</param>
        /// <param name="take">The take.</param>
        /// <param name="dataType">Type of the data.</param>
        protected void UpdateStructure(IntegerDeviceParameter deviceParameter, int skip, int take,
                                       IntegerDataType dataType)
        {
            if (deviceParameter != null)
            {
                if (IsUpdateInProgress)
                    return;
                IsUpdateInProgress = true;
                try
                {
                // The value as little-endian bytes: an Integer32 of 0x11223344 gives 44 33 22 11.
                var bytes = ByteConverter.FromInt(deviceParameter.Value, dataType, ByteOrder.LittleEndian);
                var changedList = new List<IntegerDeviceParameter>();
                // One-byte types always take the byte-per-entry path, even in a 16-bit layout.
                if (GetTransducerStructureBase() == TransducerStructureBase.Word_16Bits
                    && dataType != IntegerDataType.Integer08
                    && dataType != IntegerDataType.Unsigned08)
                {
                    // Stack pushes in enumeration order, so the reversed input makes Pop return
                    // the little-endian bytes lowest first.
                    var byteStack = new Stack<byte>(Enumerable.Reverse(bytes));
                    // The loop stops at the end of the entry list even if take reaches further.
                    for (int i = skip; i < Math.Min(skip + Math.Min(bytes.Count, take), DataParameter.Count); i++)
                    {
                        // Each 16-bit entry takes two bytes, low first. 0x11223344 puts 0x3344 in
                        // entry skip and 0x1122 in entry skip+1.
                        var endianBytes = new List<byte> { byteStack.Pop(), byteStack.Pop() };

                        if (DataParameter[i].SetValueWithoutValueChangedEvent(ByteConverter.ToInt(endianBytes, DataParameter[i].DataType, ByteOrder.LittleEndian) ?? DataParameter[i].Value))
                        {
                            changedList.Add(DataParameter[i]);
                        }
                    }
                }
                else
                {
                    for (int i = skip; i < Math.Min(skip + Math.Min(bytes.Count, take), DataParameter.Count); i++)
                    {
                        // Entry skip gets the last (most significant) byte. So 0x11223344 over
                        // four entries becomes 11 22 33 44, which is the order UpdateFromStructure
                        // reads back for 8-bit layouts.
                        if (DataParameter[i].SetValueWithoutValueChangedEvent(bytes[bytes.Count - 1 - (i - skip)]))
                        {
                            changedList.Add(DataParameter[i]);
                        }
                    }
                }
                // The checksum is refreshed before any change is announced, so listeners see
                // entries and checksum that agree.
                TransducerStructure.UpdateCheckSum();
                // Events are raised while the flag is still set, so handlers that would decode
                // these entries back into the parameter return without doing anything.
                changedList.ForEach(x =>
                {
                        x.RaiseValueChangedEvent();
                });
                }
                finally
                {
                    IsUpdateInProgress = false;
                }
            }
        }

        /// <summary>
        /// Registers the changes.
        /// </summary>
        /// <param name="deviceParameter">The parameter.</param>
        /// <param name="skip">The skip.</param>
        /// <param name="take">The take.</param>
        /// <param name="dataType">Type of the data.</param>
        protected void RegisterChanges(IntegerDeviceParameter deviceParameter, int skip, int take,
                                       IntegerDataType dataType)
        {
            if (deviceParameter != null)
            {
                // These are the entries the parameter spans, e.g. skip 4 and take 4 for a 32-bit
                // value stored in 8-bit entries.
                var coveredEntries = DataParameter.Skip(skip).Take(take).ToList();
                coveredEntries.ForEach(x =>
                {
                    x.PropertyChanged += delegate(object s, System.ComponentModel.PropertyChangedEventArgs a)
                    {
                        if (a.PropertyName == "Value")
                        {
                            UpdateFromStructure(deviceParameter, skip, take, dataType);
                        }
                    };
                });
                // Any "Value" change on the named parameter is encoded back into the same range.
                deviceParameter.PropertyChanged += delegate(object s,
                                                            System.ComponentModel.PropertyChangedEventArgs a)
                {
                    if (a.PropertyName == "Value")
                    {
                        UpdateStructure(deviceParameter, skip, take, dataType);
                    }
                };
                // The initial pull makes the parameter match the structure as soon as the link
                // exists.
                UpdateFromStructure(deviceParameter, skip, take, dataType);
            }
        }

        /// <summary>
        /// Any version not listed, including unknown ones or another structure type, throws.
        /// Through the update methods, this makes them throw too.
        /// </summary>
        private TransducerStructureBase GetTransducerStructureBase()
        {
            if (TransducerStructure is ValveTransducerStructure)
            {
                switch ((TransducerStructure as ValveTransducerStructure).Version)
                {
                    case ValveTransducerStructureVersion.Size96Bit8Version:
                    case ValveTransducerStructureVersion.Size100Bit8Version:
                        return TransducerStructureBase.Byte_8Bits;
                    case ValveTransducerStructureVersion.Size96Bit16Version:
                    case ValveTransducerStructureVersion.Size100Bit16Version:
                        return TransducerStructureBase.Word_16Bits;
                }
            }
            else if (TransducerStructure is DriveTransducerStructure)
            {
                switch ((TransducerStructure as DriveTransducerStructure).Version)
                {
                    case DriveTransducerStructureVersion.Size52Version:
                    case DriveTransducerStructureVersion.Size52PWMVersion:
                    case DriveTransducerStructureVersion.Size324Version:
                        return TransducerStructureBase.Byte_8Bits;
                }
            }
            throw new Exception("Unknown transducer structure version");
        }
    }
}
