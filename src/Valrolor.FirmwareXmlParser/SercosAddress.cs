using System;
using System.Xml.Linq;

namespace Valrolor.FirmwareXmlParser
{
	/// <summary>
	/// Descibes a sercos address.
	/// </summary>
	public class SercosAddress
	{
		#region Public Properties

		/// <summary>
		/// Gets the IDN.
		/// </summary>
		/// <value>
		/// The IDN.
		/// </value>
		public string Idn { get; private set; }

		/// <summary>
		/// Gets the attr.
		/// </summary>
		/// <value>
		/// The attr.
		/// </value>
		public string Attr { get { return SercosElement.Attribute("attr") != null ? SercosElement.Attribute("attr").Value : ""; } }

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		public string Description { get { return SercosElement.Attribute("dsc") != null ? SercosElement.Attribute("dsc").Value : ""; } }

		/// <summary>
		/// Gets the protocols.
		/// </summary>
		/// <value>
		/// The protocols.
		/// </value>
		public string Protocols { get { return SercosElement.Attribute("pcl") != null ? SercosElement.Attribute("pcl").Value : ""; } }

		/// <summary>
		/// Gets the sercos element this sercos address should describe.
		/// </summary>
		/// <value>
		/// The sercos element.
		/// </value>
		public XElement SercosElement { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SercosAddress"/> class.
		/// </summary>
		/// <param name="sercosElement">The sercos element.</param>
		/// <exception cref="System.ArgumentException"></exception>
		public SercosAddress(XElement sercosElement)
		{
			// Only idn is required, and it must be non-empty. Its text is kept as it is, without
			// parsing.
			if (sercosElement == null || sercosElement.Attribute("idn") == null || string.IsNullOrEmpty(sercosElement.Attribute("idn").Value))
			{
				// The element is named by ref, "?" or "NULL", the same as in the other address
				// types.
				throw new ArgumentException(string.Format("Invalid sercos element {0} (must not be null and contain a valid 'idn' attribute)",
					sercosElement != null && sercosElement.Attribute("ref") != null ? sercosElement.Attribute("ref").Value : (sercosElement != null ? "?" : "NULL")), "sercosElement");
			}

			// Attr, Description and Protocols read this element each time, so they return "" when
			// an attribute is absent.
			SercosElement = sercosElement;

			Idn = sercosElement.Attribute("idn").Value;
		}

		#endregion

		#region System.Object override

		public override string ToString()
		{
			// Attr is "" when the element has no attr attribute, for example "SercosAddress
			// (S-0-0001 / )".
			return string.Format("SercosAddress ({0} / {1})", Idn, Attr);
		}

		#endregion
	}
}
