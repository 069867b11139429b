/*
 * Models a drive transducer structure that the device holds as one array parameter, and splits
 * that array into per-interface parts for editing. The constructor builds the Interfaces list and
 * rebuilds it whenever the maximum interface number's Value changes. Each rebuild reads Version,
 * which comes from how many integer elements the array has. ChangeInterfaceInput edits one
 * interface's type and, when possible, its reference value, then passes the array's first element
 * to DeviceShell.Write. UpdateCheckSum recomputes the two leading elements from all the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <inheritdoc />
    public class DriveTransducerStructure : TransducerStructure
    {
        /// <summary>
        /// These three fields cache the lookups made by the properties below. A failed lookup
        /// leaves a field null, so the search repeats on every access until the parameter exists.
        /// </summary>
        private ArrayDeviceParameter _structureParameter;
        private IntegerDeviceParameter _currentInterfaceNumberParameter;
        private IntegerDeviceParameter _maxInterfaceNumberParameter;

        /// <inheritdoc />
        public DriveTransducerStructure(IDeviceModel deviceModel) : base(deviceModel)
        {
            // The list is created before the null checks, so Interfaces is never null; it stays
            // empty when either parameter is missing.
            Interfaces = new List<DriveTransducerInterfaceStructurePart>();

            if (MaxInterfaceNumberParameter != null && StructureParameter != null)
            {
                updateInterfaces();
                // Other property changes of the maximum are ignored; only a change of Value
                // triggers a rebuild.
                MaxInterfaceNumberParameter.PropertyChanged +=
                    (s, a) => { if (a.PropertyName == "Value") updateInterfaces(); };
            }
        }

        /// <summary>
        /// Gets the Version of the structure
        /// </summary>
        public DriveTransducerStructureVersion Version
        {
            get
            {
                if (StructureParameter != null)
                {
                    // The count is taken again on every read rather than cached, so it follows the
                    // array's current contents; only integer elements are counted.
                    var count = StructureParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().Count();
                    
                    // Only these three exact counts are recognised. A count of 255 or 261, for
                    // example, falls through to UnknownVersion, and so does a missing array.
                    switch (count)
                    {
                        case 256:
                            return DriveTransducerStructureVersion.Size256Version;
                        case 260:
                            return DriveTransducerStructureVersion.Size260Version;
                        case 324:
                            return DriveTransducerStructureVersion.Size324Version;
                    }
                }

                return DriveTransducerStructureVersion.UnknownVersion;
            }
        }

        /// <inheritdoc />
        public sealed override IntegerDeviceParameter CurrentInterfaceNumberParameter
        {
            get
            {
                return _currentInterfaceNumberParameter ?? (_currentInterfaceNumberParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("drvtrdnum") as IntegerDeviceParameter);
            }
        }

        /// <inheritdoc />
        public sealed override IntegerDeviceParameter MaxInterfaceNumberParameter
        {
            get
            {
                return _maxInterfaceNumberParameter ?? (_maxInterfaceNumberParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("drvtrdmax") as IntegerDeviceParameter);
            }
        }

        /// <inheritdoc />
        public ArrayDeviceParameter StructureParameter
        {
            // The structure is reached through the parent array of its first element, so this
            // returns null if no parameter named "drvtrdstc[0]" exists.
            get { return _structureParameter ?? (_structureParameter = DeviceModel.DeviceShell.DeviceParameterList.Find("drvtrdstc[0]")?.ParentArrayDeviceParameter); }
        }

        /// <summary>
        /// Gets the interfaces
        /// </summary>
        public IList<DriveTransducerInterfaceStructurePart> Interfaces { get; private set; }

        /// <summary>
        /// Changes the interface input.
        /// </summary>
        /// <param name="interfaceNumber">The interface number.</param>
        /// <param name="typeValue">The type value.</param>
        /// <param name="referenceValue">The reference value.</param>
        public override void ChangeInterfaceInput(int interfaceNumber, int typeValue, int referenceValue)
        {
            // If no part has this interface number, the call returns without changing or writing
            // anything.
            var matchingInterface = Interfaces.FirstOrDefault(x => x.InterfaceNumber == interfaceNumber);
            if (matchingInterface != null)
            {
                // When the part yields a sub-part for this type, its reference value is set too;
                // otherwise only the type is changed.
                var interfaceStructurePart = matchingInterface.GetStructurePart(typeValue);
                if (interfaceStructurePart != null)
                {
                    // Only the first element of the structure array goes to Write, together with
                    // its own byte form. First throws if the array has no DeviceParameter child.
                    var parameters = StructureParameter.ChildDeviceParameterList.OfType<DeviceParameter>().First();
                    matchingInterface.TypeParameter.Value = typeValue;
                    interfaceStructurePart.ReferenceParameter.Value = referenceValue;
                    DeviceModel.DeviceShell.Write(parameters, parameters.ToByteArray(), true, true, true, true, true, null, null, null, null, false, true);
                }
                else
                {
                    var parameters = StructureParameter.ChildDeviceParameterList.OfType<DeviceParameter>().First();
                    matchingInterface.TypeParameter.Value = typeValue;
                    DeviceModel.DeviceShell.Write(parameters, parameters.ToByteArray(), true, true, true, true, true, null, null, null, null, false, true);
                }
            }
        }

        /// <summary>
        /// Recalculates the ChkA/ChkB values
        /// and writes it back to the device
        /// </summary>
        internal override void UpdateCheckSum()
        {
            // The bytes come from every integer element after the first two. Each value is cast to
            // byte, which in an unchecked context keeps the low 8 bits, so 300 becomes 44.
            var checksum = calculateCheckSum(StructureParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().Skip(2).Select(x => (byte)x.Value).ToArray());
            // The two results are stored in swapped order: element 0 receives checksum[1] and
            // element 1 receives checksum[0]. If those elements are missing, the ForEach does
            // nothing.
            StructureParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().Skip(0).Take(1).ToList().ForEach(x => x.Value = checksum[1]);
            StructureParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().Skip(1).Take(1).ToList().ForEach(x => x.Value = checksum[0]);
        }

        private void updateInterfaces()
        {
            // Old parts are dropped before the rebuild, so repeated changes of the maximum do not
            // pile up entries.
            Interfaces.Clear();

            // Interface numbers start at 1, so a maximum of 0 or below leaves the list empty.
            for (int i = 1; i <= MaxInterfaceNumberParameter.Value; i++)
            {
                // Only the 324-element layout produces parts; any other version leaves the list
                // empty. Four leading elements are skipped and each interface takes 40: interface
                // 1 gets elements 4 to 43 and interface 2 gets 44 to 83. Since 4 + 8 × 40 = 324,
                // eight interfaces fill the array, and a ninth would receive an empty list.
                if (Version == DriveTransducerStructureVersion.Size324Version)
                    Interfaces.Add(new DriveTransducerInterfaceStructurePart(DeviceModel, this,
                        StructureParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().Skip(4)
                            .Skip((i - 1) * 40)
                            .Take(40).ToList(), i));
            }
        }
    }
}
