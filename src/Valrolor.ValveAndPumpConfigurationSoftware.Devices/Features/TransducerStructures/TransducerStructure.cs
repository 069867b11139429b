using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures
{
    /// <summary>
    /// Class TransducerStructure.
    /// </summary>
    public abstract class TransducerStructure
    {
        /// <summary>
        /// Gets the current interface number parameter.
        /// </summary>
        /// <value>The current interface number parameter.</value>
        public abstract IntegerDeviceParameter CurrentInterfaceNumberParameter { get; }

        /// <summary>
        /// Gets the max interface number parameter.
        /// </summary>
        /// <value>The max interface number parameter.</value>
        public abstract IntegerDeviceParameter MaxInterfaceNumberParameter { get; }


        /// <summary>
        /// Initializes a new instance of the <see cref="TransducerStructure" /> class.
        /// </summary>
        /// <param name="deviceModel">The device.</param>
        protected TransducerStructure(IDeviceModel deviceModel)
        {
            DeviceModel = deviceModel;
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <value>The device.</value>
        protected IDeviceModel DeviceModel { get; private set; }

        /// <summary>
        /// Gets the transducer structure parameter.
        /// </summary>
        /// <param name="deviceModel">The device.</param>
        /// <returns>DeviceParameter.</returns>
        public static DeviceParameter GetTransducerStructureParameter(IHydraulicDeviceModel deviceModel)
        {
            // A valve structure is preferred; the drive structure is used only when the device has
            // no valve structure parameter.
            var baseArrayDeviceParameter = deviceModel?.ValveTransducerStructure?.StructureParameter ??
                                    deviceModel?.DriveTransducerStructure?.StructureParameter;

            // First() throws if the array has no children; a null device or a missing structure
            // gives null instead.
            return baseArrayDeviceParameter?.ChildDeviceParameterList.First() as DeviceParameter;
        }

        /// <summary>
        /// Determines whether the specified device parameter is transducer structure parameter.
        /// </summary>
        /// <param name="deviceParameter">The device parameter.</param>
        /// <returns><c>true</c> if the device parameter is transducer structure parameter; otherwise, <c>false</c>.</returns>
        public static bool IsTransducerStructureParameter(DeviceParameter deviceParameter)
        {
            // A parameter counts as part of a structure when its precondition is the drive
            // interface number or the valve interface selector.
            return deviceParameter.PreConditionDeviceParameter?.InternalName == "drvtrdnum" ||
                   deviceParameter.PreConditionDeviceParameter?.InternalName == "vlvtrditf";
        }

        /// <summary>
        /// Changes the input of an interface
        /// </summary>
        /// <param name="interfaceNumber">Number of the interface.</param>
        /// <param name="typeValue">The type value.</param>
        /// <param name="referenceValue">The reference value.</param>
        public abstract void ChangeInterfaceInput(int interfaceNumber, int typeValue, int referenceValue);

        /// <summary>
        /// Calculates the check sum.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns>IList&lt;System.Byte&gt;.</returns>
        protected IList<byte> calculateCheckSum(byte[] bytes)
        {
            ushort checkSum = 0;
            for (var index = 0; index < bytes.Length; index++)
            {
                checkSum = updateCrc16CheckSum(checkSum, bytes[index]);
            }
            // The 16-bit sum is split little-endian and then reversed, so the high byte comes
            // first. Example: a sum of 0x1234 gives the bytes 0x12, 0x34.
            return ByteConverter.FromInt(checkSum, IntegerDataType.Unsigned16, ByteOrder.LittleEndian).Take(2).Reverse().ToList();
        }

        /// <summary>
        /// Folds one byte into the running sum, low bit first, shifting the sum left one bit per
        /// data bit. The four branches depend on the data bit and the sum's top bit, so the
        /// constants and branch order must stay exactly as they are or checksums will no longer
        /// match the device.
        /// </summary>
        private ushort updateCrc16CheckSum(ushort checkSum, byte value)
        {
            for (int index = 0; index < 8; index++)
            {
                if (((value & 1) != 0))
                {
                    if (((checkSum & 0x8000) != 0))
                    {
                        checkSum = ((ushort)(((ushort)((checkSum << 1))) + 1));
                    }
                    else
                    {
                        checkSum = ((ushort)((((ushort)((checkSum << 1))) ^ 4128)));
                    }
                }
                else
                {
                    if (((checkSum & 0x8000) != 0))
                    {
                        checkSum = ((ushort)((checkSum << 1)));
                    }
                    else
                    {
                        checkSum = ((ushort)((((ushort)((checkSum << 1))) ^ 4129)));
                    }
                }
                // Shift right so the next loop pass handles the next higher bit of the byte.
                value = ((byte)((value >> 1)));
            }
            return checkSum;
        }

        internal abstract void UpdateCheckSum();
    }
}
