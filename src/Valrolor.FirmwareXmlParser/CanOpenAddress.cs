using System;
using System.Globalization;
using System.Xml.Linq;

namespace Valrolor.FirmwareXmlParser
{
	/// <summary>
	/// Descibes a can open address.
	/// </summary>
	public class CanOpenAddress
	{
		#region Public Properties

		/// <summary>
		/// Gets the index.
		/// </summary>
		/// <value>
		/// The index.
		/// </value>
		public int Index { get; private set; }

		/// <summary>
		/// Gets the sub index.
		/// </summary>
		/// <value>
		/// The sub index.
		/// </value>
		public int SubIndex { get; private set; }

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		public string Description { get { return CanOpenElement.Attribute("dsc") != null ? CanOpenElement.Attribute("dsc").Value : ""; } }

		/// <summary>
		/// Gets the protocols.
		/// </summary>
		/// <value>
		/// The protocols.
		/// </value>
		public string Protocols { get { return CanOpenElement.Attribute("pcl") != null ? CanOpenElement.Attribute("pcl").Value : ""; } }

		/// <summary>
		/// Gets the can open element this can open address should describe.
		/// </summary>
		/// <value>
		/// The canopen element.
		/// </value>
		public XElement CanOpenElement { get; private set; }

		/// <summary>
		/// Gets the object code.
		/// </summary>
		/// <value>
		/// Appears in #ST:OBC of a CAN-Konfigurationsdatei parameter section
		/// </value>
		public string ObjectCode { get { return CanOpenElement.Attribute("obc") != null ? CanOpenElement.Attribute("obc").Value : ""; } }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CanOpenAddress"/> class.
		/// </summary>
		/// <param name="canOpenElement">The can open element.</param>
		/// <exception cref="System.ArgumentException"></exception>
		public CanOpenAddress(XElement canOpenElement)
		{
			// Idx is read as hex and fst as a decimal integer.
			int index, subIndex;

			// 32767 => 0x7FFF /  65535 => 0xFFFF
			if (canOpenElement == null || canOpenElement.Attribute("idx") == null || canOpenElement.Attribute("fst") == null ||
				!int.TryParse(canOpenElement.Attribute("idx").Value.Replace("0x", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out index) || !int.TryParse(canOpenElement.Attribute("fst").Value, out subIndex))
			{
				// The ref attribute identifies the element in the message; "?" means ref is
				// missing and "NULL" means no element.
				throw new ArgumentException(string.Format("Invalid can open element {0} (must not be null and contain a valid 'idx' and 'fst' attribute)",
					canOpenElement != null && canOpenElement.Attribute("ref") != null ? canOpenElement.Attribute("ref").Value : (canOpenElement != null ? "?" : "NULL")), "canOpenElement");
			}

			CanOpenElement = canOpenElement;

			Index = index;
			SubIndex = subIndex;
		}

		#endregion

		#region System.Object overwrite

		public override string ToString()
		{
			// The output is formatted as hex, for example index 8192 and sub index 10 give
			// "CanOpenAddress (0x2000#0A)".
			return string.Format("CanOpenAddress (0x{0:X4}#{1:X2})", Index, SubIndex);
		}

		#endregion
	}
}
