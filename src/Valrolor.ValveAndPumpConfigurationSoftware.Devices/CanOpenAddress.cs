/*
 * Holds a CANopen object's index and subindex; Protocols and ObjectCode come from an optional
 * parser element and stay null until that internal element is set.
 */
using System;
using Valrolor.FirmwareXmlParser;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
	{
	public class CanOpenAddress
		{
		#region Constructors

		public CanOpenAddress(UInt16 index, byte subIndex)
			{
			Index = index;
			SubIndex = subIndex;
			}

		#endregion

		#region Public Properties

		public UInt16 Index { get; private set; }

		public byte SubIndex { get; private set; }

		public string Protocols => CanOpenElement?.Protocols;

		public string ObjectCode => CanOpenElement?.ObjectCode;

		#endregion

		#region Internal Properties

		internal Valrolor.FirmwareXmlParser.CanOpenAddress CanOpenElement { get; set; }

		#endregion

		#region Public Overrides

		public override string ToString()
			{
			// Pads to four and two hex digits, so index 4096 with subindex 1 gives "0x1000#01".
			return string.Format("0x{0:X4}#{1:X2}", Index, SubIndex);
			}

		#endregion
		}
	}
