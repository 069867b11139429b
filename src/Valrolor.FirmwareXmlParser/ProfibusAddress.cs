using System;
using System.Xml.Linq;

namespace Valrolor.FirmwareXmlParser
{
	/// <summary>
	/// Descibes a profibus address.
	/// </summary>
	public class ProfibusAddress
	{
		#region Public Properties

		/// <summary>
		/// Gets the slot.
		/// </summary>
		/// <value>
		/// The slot.
		/// </value>
		public int Slot { get; private set; }

		/// <summary>
		/// Gets the index.
		/// </summary>
		/// <value>
		/// The index.
		/// </value>
		public int Index { get; private set; }

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		public string Description { get { return ProfibusElement.Attribute("dsc") != null ? ProfibusElement.Attribute("dsc").Value : ""; } }

		/// <summary>
		/// Gets the protocols.
		/// </summary>
		/// <value>
		/// The protocols.
		/// </value>
		public string Protocols { get { return ProfibusElement.Attribute("pcl") != null ? ProfibusElement.Attribute("pcl").Value : ""; } }

		/// <summary>
		/// Gets the profibus element this profibus address should describe.
		/// </summary>
		/// <value>
		/// The profibus element.
		/// </value>
		public XElement ProfibusElement { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ProfibusAddress"/> class.
		/// </summary>
		/// <param name="profibusElement">The profibus element.</param>
		/// <exception cref="System.ArgumentException"></exception>
		public ProfibusAddress(XElement profibusElement)
		{
			// Slt is parsed as decimal, with the current culture's integer rules.
			int slot, index;

			// The element is rejected when it is null, when either attribute is missing, or when
			// either value is not a decimal int, for example slt="0x10".
			if (profibusElement == null || profibusElement.Attribute("slt") == null || profibusElement.Attribute("fst") == null ||
				!int.TryParse(profibusElement.Attribute("slt").Value, out slot) || !int.TryParse(profibusElement.Attribute("fst").Value, out index))
			{
				// The message names the element by its ref attribute. It shows "?" when ref is
				// missing and "NULL" when there is no element at all.
				throw new ArgumentException(string.Format("Invalid profibus element {0} (must not be null and contain a valid 'slt' and 'fst' attribute)",
					profibusElement != null && profibusElement.Attribute("ref") != null ? profibusElement.Attribute("ref").Value : (profibusElement != null ? "?" : "NULL")), "profibusElement");
			}

			// The element is kept because Description and Protocols read it on every access, so
			// later changes to the XML show up there.
			ProfibusElement = profibusElement;

			Slot = slot;
			Index = index;
		}

		#endregion

		#region System.Object override

		public override string ToString()
		{
			return string.Format("ProfibusAddress ({0} / {1})", Slot, Index);
		}

		#endregion
	}
}
