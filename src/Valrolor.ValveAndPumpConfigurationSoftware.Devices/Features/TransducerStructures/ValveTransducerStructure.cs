/*
 * Represents the valve transducer structure, a device array parameter found through its entry
 * "vlvtrdstc[0]". Its layout version is inferred from the entry count and the entry width. One
 * interface slice is built per interface up to the "vlvtrdmax" value, and the slices are rebuilt
 * when that value changes. The structure also rewrites the two checksum entries for its parts and
 * sends interface type changes to the device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <summary>
    /// Class ValveTransducerStructure.
    /// </summary>
    public class ValveTransducerStructure : TransducerStructure
    {
        /// <summary>
        /// Holds the array that owns "vlvtrdstc[0]". It stays null while that entry is absent, so
        /// each read searches again.
        /// </summary>
        private ArrayDeviceParameter _structureParameter;
        private IntegerDeviceParameter _currentInterfaceNumberParameter;
        private IntegerDeviceParameter _maxInterfaceNumberParameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValveTransducerStructure" /> class.
        /// </summary>
        /// <param name="deviceModel">The device.</param>
        public ValveTransducerStructure(IDeviceModel deviceModel)
            : base(deviceModel)
        {
            // Created before the guard, so the list is empty rather than null when the device
            // lacks the parameters.
            Interfaces = new List<ValveTransducerInterfaceStructurePart>();
            // The layout must be readable before slices are built. Without it, no slices exist and
            // no rebuild listener is attached.
            if (MaxInterfaceNumberParameter != null && StructureParameter != null)
            {
                updateInterfaces();
                MaxInterfaceNumberParameter.PropertyChanged += delegate(object s, PropertyChangedEventArgs a)
                {
                    if (a.PropertyName == "Value")
                    {
                        updateInterfaces();
                    }
                };
            }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public ValveTransducerStructureVersion Version
        {
            get
            {
                if (StructureParameter != null)
                {
                    // A structure without integer entries has no readable layout.
                    if (!StructureParameter.ChildDeviceParameterList.OfType<IntegerDataBlockDeviceParameter>().Any() && !StructureParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().Any())
                        return ValveTransducerStructureVersion.UnknownVersion;


                    // The width comes from the first data-block child if there is one, otherwise
                    // from the first integer child.
                    var dataType =
                        StructureParameter.ChildDeviceParameterList.OfType<IntegerDataBlockDeviceParameter>().Any() ?
                            StructureParameter.ChildDeviceParameterList.OfType<IntegerDataBlockDeviceParameter>().First().DataType
                        : StructureParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().First().DataType;

                        // Only the signed and unsigned 8-bit types count as 8-bit entries; every
                        // other type is treated as 16-bit.
                        int entryBits = (dataType == IntegerDataType.Unsigned08 || dataType == IntegerDataType.Integer08) ? 8 : 16;

                    // For example, 100 integer entries of Unsigned16 give Size100Bit16Version. Any
                    // count other than 96 or 100 is unknown.
                    switch (StructureParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().Count())
                    {
                        case 96:
                            return (entryBits == 8 ? ValveTransducerStructureVersion.Size96Bit8Version : ValveTransducerStructureVersion.Size96Bit16Version);

                        case 100:
                            return (entryBits == 8 ? ValveTransducerStructureVersion.Size100Bit8Version : ValveTransducerStructureVersion.Size100Bit16Version);
                    }
                }

                return ValveTransducerStructureVersion.UnknownVersion;
            }
        }

        /// <summary>
        /// Gets the current interface number parameter.
        /// </summary>
        /// <value>The current interface number parameter.</value>
        public sealed override IntegerDeviceParameter CurrentInterfaceNumberParameter
        {
            get
            {
                // Caches "vlvtrditf" once found. IsTransducerStructureParameter uses the same name
                // to recognise structure entries.
                return _currentInterfaceNumberParameter ?? (_currentInterfaceNumberParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                    "vlvtrditf") as IntegerDeviceParameter);
            }
        }

        /// <summary>
        /// Gets the max interface number parameter.
        /// </summary>
        /// <value>The max interface number parameter.</value>
        public sealed override IntegerDeviceParameter MaxInterfaceNumberParameter
        {
            get
            {
                return _maxInterfaceNumberParameter ?? (_maxInterfaceNumberParameter = DeviceModel.DeviceShell.DeviceParameterList.Find(
                    "vlvtrdmax") as IntegerDeviceParameter);
            }
        }

        /// <summary>
        /// Gets the transducer structure parameter.
        /// </summary>
        /// <value>The transducer structure parameter.</value>
        public ArrayDeviceParameter StructureParameter
        {
            get
            {
                // If "vlvtrdstc[0]" is not found, Find returns null and this returns null.
                if (_structureParameter == null)
                {
                    var firstEntry = DeviceModel.DeviceShell.DeviceParameterList.Find("vlvtrdstc[0]");
                    if (firstEntry != null)
                        _structureParameter = firstEntry.ParentArrayDeviceParameter;
                }
                return _structureParameter;
            }
        }

        /// <summary>
        /// Gets the interfaces.
        /// </summary>
        /// <value>The interfaces.</value>
        public IList<ValveTransducerInterfaceStructurePart> Interfaces { get; private set; }

        /// <summary>
        /// Changes the input of an interface
        /// </summary>
        /// <param name="interfaceNumber">Number of the interface.</param>
        /// <param name="typeValue">The type value.</param>
        /// <param name="referenceValue">The reference value.</param>
        public override void ChangeInterfaceInput(int interfaceNumber, int typeValue, int referenceValue)
        {
            // An interface number that has no slice makes this call do nothing. That is always the
            // case when the structure was never found.
            var interfaceStructure = this.Interfaces.FirstOrDefault(x => x.InterfaceNumber == interfaceNumber);
            if (interfaceStructure != null)
            {
                var transducerStructureConfiguration =
                    interfaceStructure.GetStructurePart(typeValue);
                if (transducerStructureConfiguration != null)
                {
                    // The first child is taken only after the matching part is known.
                    var dummyParameter = StructureParameter.ChildDeviceParameterList.OfType<DeviceParameter>().First();

                    // Setting the type goes through RegisterChanges, which encodes it into the
                    // slice and refreshes the checksum before anything is written.
                    interfaceStructure.TypeParameter.Value = typeValue;
                    transducerStructureConfiguration.ReferenceParameter.Value = referenceValue;
                    // The structure's first entry and its bytes are passed to DeviceShell.Write
                    // only after both values are set.
                    DeviceModel.DeviceShell.Write(dummyParameter, dummyParameter.ToByteArray());
                }
                else
                {
                    // Type 0 and unknown types have no reference value, so only the type is
                    // changed before the write.
                    var dummyParameter = StructureParameter.ChildDeviceParameterList.OfType<DeviceParameter>().First();
                    interfaceStructure.TypeParameter.Value = typeValue;
                    DeviceModel.DeviceShell.Write(dummyParameter, dummyParameter.ToByteArray());
                }
            }
        }

        /// <summary>
        /// Entries 0 and 1 store the checksum. It is computed over the low byte of every later
        /// integer entry, because the byte cast drops higher bits.
        /// </summary>
        internal override void UpdateCheckSum()
        {
            var bytes = calculateCheckSum(StructureParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().Skip(2).Select(x => (byte)x.Value).ToArray());
            // calculateCheckSum returns the high byte first, so entry 0 gets the high byte and
            // entry 1 the low byte.
            StructureParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().Skip(0).Take(1).ToList().ForEach(x => x.Value = bytes[0]);
            StructureParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().Skip(1).Take(1).ToList().ForEach(x => x.Value = bytes[1]);
        }

        private void updateInterfaces()
        {
            // Old slices are only dropped from the list. New slices attach their own handlers
            // again.
            Interfaces.Clear();
            // A maximum of 0 or less leaves the list empty.
            for (int i = 1; i <= MaxInterfaceNumberParameter.Value; i++)
            {
                // Slices are built only for 16-bit versions, so 8-bit versions keep an empty list.
                switch (Version)
                {
                    case ValveTransducerStructureVersion.Size96Bit16Version:
                    case ValveTransducerStructureVersion.Size100Bit16Version:
                        // Four header entries come first, then 24 per interface. Interface 3 gets
                        // structure entries 52 to 75, and its type entry is entry 52.
                        Interfaces.Add(
                            new ValveTransducerInterfaceStructurePart(DeviceModel, this,
                                                                      StructureParameter.ChildDeviceParameterList
                                                                                        .OfType<IntegerDeviceParameter>()
                                                                                        .Skip(4).Skip((i - 1) * 24).Take(24).ToList(), i));
                        break;
                }
            }
        }
    }
}
