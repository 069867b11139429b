using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Valrolor.FirmwareXmlParser
{
	/// <summary>
	/// Describes a record element as in "REC" section in firmware XML.
	/// </summary>
	public class RecordElement : IElement
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RecordElement"/> class.
		/// </summary>
		/// <param name="mainBasicElement">The main basic element.</param>
		/// <param name="mainFieldBusElements">The main field bus elements.</param>
		/// <param name="basicElements">The basic elements.</param>
		/// <param name="fieldBusElements">The field bus elements.</param>
		/// <exception cref="System.ArgumentNullException">
		/// mainFieldBusElements
		/// or
		/// basicElements
		/// or
		/// fieldBusElements
		/// </exception>
		public RecordElement(XElement mainBasicElement, IEnumerable<XElement> mainFieldBusElements, IEnumerable<XElement> basicElements, IEnumerable<XElement> fieldBusElements)
		{
			// mainBasicElement is not checked here; whether null is accepted depends on
			// SingleElement.
			if (mainFieldBusElements == null)
			{
				throw new ArgumentNullException("mainFieldBusElements");
			}

			if (basicElements == null)
			{
				throw new ArgumentNullException("basicElements");
			}

			if (fieldBusElements == null)
			{
				throw new ArgumentNullException("fieldBusElements");
			}

			MainBasicElement = mainBasicElement;

			// The main element is always the first entry, ahead of the grouped field bus elements.
			Elements = new List<SingleElement>
			{
				new SingleElement(mainBasicElement, mainFieldBusElements)
			};

			//Group all elements where "val" attribute is available
			var filteredBasicElements = basicElements.Where(x => x.Attribute("val") != null).ToList();

			//Group all elements where "ref" attribute is available and remove all elements without a valid ref value
			foreach (var group in fieldBusElements.Where(x => x.Attribute("ref") != null).GroupBy(x => x.Attribute("ref").Value))
			{
				//Take the first element in the filtered basic elements list where the val attribute value is like the key ...
				var baseElement = new XElement(filteredBasicElements.First(x => x.Attribute("val").Value == group.Key));
				//... set the dsc attribute value:
				//Use the basicElement description, if filled.
				//Or use the baseElement description, if filled.
				//Otherwise an empty string.
				baseElement.SetAttributeValue("dsc", (mainBasicElement.Attribute("dsc") != null ? mainBasicElement.Attribute("dsc").Value : (baseElement.Attribute("dsc") != null ? baseElement.Attribute("dsc").Value : "")));

				//... add a new SingleElement to the list
				Elements.Add(new SingleElement(baseElement, group));
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RecordElement"/> class.
		/// </summary>
		/// <param name="elements">The elements.</param>
		/// <exception cref="System.ArgumentNullException">elements</exception>
		public RecordElement(IEnumerable<SingleElement> elements)
		{
			if (elements == null)
			{
				throw new ArgumentNullException("elements");
			}

			// The list is copied, so later changes to the source sequence do not affect the
			// record.
			Elements = new List<SingleElement>(elements);

			// An empty list leaves MainBasicElement null; Name and ParameterName then consist only
			// of CanOpenIndexAsString, which is "".
			MainBasicElement = Elements.Count > 0 ? Elements[0].BasicElement : null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RecordElement"/> class.
		/// </summary>
		/// <param name="arrayElement">The array element.</param>
		/// <exception cref="System.ArgumentNullException">arrayElement</exception>
		public RecordElement(ArrayElement arrayElement)
		{
			if (arrayElement == null)
			{
				throw new ArgumentNullException("arrayElement");
			}

			Elements = new List<SingleElement>(arrayElement.Elements);

			MainBasicElement = arrayElement.BasicElement;
		}

		#endregion

		#region Public Properties

		public string Name
		{
			//<ELEMENT val="0" dsc="input %d" blk="YVI_INP %d %D" >
			//<ELEMENT val="0" dsc="Phase %d Mode" blk="YVI_PMD_o %d %D" >
			//<ELEMENT val="0" dsc="Result %d Up" blk="RES_UP %d %D" >
			get
			{
				// With a negative index, extractDescription returns the first dsc word only when
				// Parser.DscOffset is not 0, and null otherwise.
				var description = MainBasicElement != null && MainBasicElement.Attribute("dsc") != null ? extractDescription(-1, Elements.Count, MainBasicElement.Attribute("dsc").Value) : null;
				var blockDescription = MainBasicElement != null && MainBasicElement.Attribute("blk") != null ? SingleElement.FormatDescription(SingleElement.RemoveFirstPart(MainBasicElement.Attribute("blk").Value)) : null;
				// Sub index 0 entries are left out, so only the sub entries contribute to the
				// common part.
				var commonPart = SingleElement.ExtractCommonPart(Elements.Where(x => x.CanOpenAddress != null && x.CanOpenAddress.SubIndex != 0).Select(x => x.FormatedDescription).ToList());

				var name = CanOpenIndexAsString;

				if (description == null)
				{
					if (blockDescription != null)
					{
						name += " " + blockDescription;
					}
				}
				else
				{
					if (blockDescription != null)
					{
						name += " " + blockDescription + " >";
					}

					name += " " + description;
				}

				if (commonPart != null)
				{
					// The " >" separator is added only when something was already appended after
					// the index text.
					if (name != CanOpenIndexAsString)
					{
						name += " >";
					}

					name += " " + commonPart;
				}

				return name;
			}
		}

		/// <summary>
		/// Gets the firmware XML index.
		/// </summary>
		/// <value>
		/// The firmware XML index.
		/// </value>
		public int FirmwareXmlIndex { get; internal set; }

		public string ParameterName
		{
			get
			{
				var description = MainBasicElement != null && MainBasicElement.Attribute("dsc") != null ? extractDescription(-1, Elements.Count, MainBasicElement.Attribute("dsc").Value) : null;
				var blockDescription = MainBasicElement != null && MainBasicElement.Attribute("blk") != null ? SingleElement.TrimDescription(SingleElement.RemoveFirstPart(MainBasicElement.Attribute("blk").Value)) : null;

				var name = CanOpenIndexAsString;

				if (description == null)
				{
					if (blockDescription != null)
					{
						name += " " + blockDescription;
					}
				}
				else
				{
					name += " " + description;
				}

				return name;
			}
		}

		public string CanOpenIndexAsString
		{
			get
			{
				// Distinct indexes are joined with "; ", for example "0x2000; 0x2001". Entries
				// without a CANopen address are ignored.
				return Elements.Where(x => x.CanOpenAddress != null).Select(x => x.CanOpenAddress.Index).Distinct().Aggregate("", (current, index) => current + (current == "" ? "" : "; ") + string.Format("0x{0:X4}", index));
			}
		}

		public XElement MainBasicElement { get; private set; }

		public IList<SingleElement> Elements { get; private set; }

		#endregion

		#region Public Methods

		internal void Add(SingleElement singleElement)
		{
			if (singleElement == null)
			{
				throw new ArgumentNullException("singleElement");
			}

			// A duplicate index and sub index pair is rejected. Entries without a CANopen address
			// are never treated as duplicates.
			if (singleElement.CanOpenAddress != null && Elements.FirstOrDefault(x => x.CanOpenAddress != null && x.CanOpenAddress.Index == singleElement.CanOpenAddress.Index && x.CanOpenAddress.SubIndex == singleElement.CanOpenAddress.SubIndex) != null)
			{
				throw new ArgumentException(string.Format("A element with the index 0x{0:X4} and sub index 0x{1:X2} is already in the record", singleElement.CanOpenAddress.Index, singleElement.CanOpenAddress.SubIndex), "singleElement");
			}


			Elements.Add(singleElement);
			// Elements is re-sorted by sub index, with entries lacking an address last. Because
			// the list is replaced, references to the old Elements list become stale.
			Elements = Elements.OrderBy(x => x.CanOpenAddress != null ? x.CanOpenAddress.SubIndex : int.MaxValue).ToList();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Extracts the description for the given index from the description of the basic firmware XML element.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="num">Number of entries.</param>
		/// <param name="descriptions">Description from the basic firmware XML element.</param>
		/// <returns>The extracted description or null.</returns>
		private static string extractDescription(int index, int num, string descriptions)
		{
			//Split the description text.
			List<string> elements = descriptions.Trim().Split(' ').ToList();

			//If there are no descriptions and there is an index (i.e.) we want the description of one item only ...
			if ((elements.Count == 0) && (index >= 0))
				return descriptions; //... we will return the whole description.

			//If we just want to extract a common part (index is negative) ...
			if (index < 0)
			{
				//... if there is such a thing (DscOffset is set not to 0) ...
				if (Parser.DscOffset != 0)
				{
					//... we take the first "element" and trim it ...
					return SingleElement.TrimDescription(elements[0]);
				}
				else //No? One-by one element descriptions 
				{
					//Return null
					return null;
				}
			}

			//Return description for the given index if possible.
			if ((index + Parser.DscOffset >= 0) && (index + Parser.DscOffset < elements.Count))
			{
				// Parser.DscOffset shifts the position of the per-index word. With offset 1 and
				// index 2, word 3 is used and "%d" becomes "2".
				return elements[(index + Parser.DscOffset)].Replace("%d", index.ToString());
			}

			// Indexes beyond the word list reuse the last word, for example for descriptions that
			// have one shared pattern.
			return elements.Last().Replace("%d", index.ToString());
		}

		#endregion
	}
}
