/*
 * Builds a data block from a basic XML element and its field bus entries. Elements ends up with
 * one block-level SingleElement at position 0, followed by one SingleElement per block entry, each
 * carrying the CANopen, PROFIBUS and SERCOS addresses mapped onto it. The constructor first
 * expands 'nbElm' counts into 'fst'/'lst' ranges on the caller's elements, then builds the
 * entries. It routes ranged field bus entries through addFieldBusElement to the add*Address
 * helpers and finally inserts the block-level element at the front. Name and ParameterName read
 * that first element and prefix the CANopen indexes from CanOpenIndexAsString.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FirmwareXmlParser
{
    /// <summary>
    /// Represents a block as specified in a *.xml file
    /// </summary>
    public class DataBlockElement : IElement
    {
        /// <summary>
        /// Create a new data block element
        /// </summary>
        /// <param name="basicElement">A main element. This must be the basic element of a block as specified in the *.xml file.</param>
        /// <param name="fieldBusElements">The field bus elements of the parameter. These must be correctly specified.</param>
        public DataBlockElement(System.Xml.Linq.XElement basicElement, IEnumerable<System.Xml.Linq.XElement> fieldBusElements)
        {
            // Stays 0 when 'num' is "VARLEN", so no per-entry elements are created and Elements
            // ends up holding only the block-level element.
            int num = 0;

            // Accepts either the literal "VARLEN" or any integer. No range is enforced, and a
            // negative number simply yields no entries because the loop below never runs.
            if (basicElement == null || basicElement.Attribute("num") == null ||
                (basicElement.Attribute("num").Value != "VARLEN" && !int.TryParse(basicElement.Attribute("num").Value, out num)))
            {
                throw new ArgumentException(
                    string.Format(
                        "Invalid basic element {0} (must not be null and contain a valid 'num' attribute)", 
                        basicElement != null && basicElement.Attribute("val") != null ? 
                        basicElement.Attribute("val").Value : 
                        basicElement != null ? "?" : "NULL"), 
                    "basicElement");
            }

            if (fieldBusElements == null)
            {
                throw new ArgumentNullException("fieldBusElements");
            }

            List<System.Xml.Linq.XElement> fieldBusElementsList = new List<System.Xml.Linq.XElement>(fieldBusElements);

            // Mutates the caller's elements in place: nbElm 3 becomes fst 0 and lst 2, so
            // count-based entries can be mapped like explicit ranges. An unparsable nbElm leaves
            // the element untouched.
            foreach (System.Xml.Linq.XElement fieldBusElement in fieldBusElementsList)
            {
                int nbElm; 
                if (fieldBusElement.Attribute("nbElm") != null && 
                    int.TryParse(fieldBusElement.Attribute("nbElm").Value, out nbElm))
                {
                    fieldBusElement.SetAttributeValue("fst", 0);
                    fieldBusElement.SetAttributeValue("lst", (nbElm - 1) + "");
                }
            }

            // Entries still lacking either bound are dropped here and never reach any element.
            fieldBusElementsList = fieldBusElementsList.Where(x => x.Attribute("fst") != null && x.Attribute("lst") != null).ToList();

            // Entries without 'elm' whose fst equals lst describe the block itself rather than an
            // entry. The check is a string comparison, so "1" and "01" count as different.
            SingleElement singleElementWithoutArrayInfo = new SingleElement(basicElement, fieldBusElementsList.Where(
                x => x.Attribute("elm") == null && x.Attribute("fst").Value == x.Attribute("lst").Value));

            Elements = new List<SingleElement>();

            // Each copy gets 'val' suffixed with its position, e.g. "Gain[0]", and starts with no
            // field bus entries; its addresses come later from addFieldBusElement.
            for (int i = 0; i < num; i++)
            {
                System.Xml.Linq.XElement newBasicElement = new System.Xml.Linq.XElement(basicElement);

                newBasicElement.SetAttributeValue("val", basicElement.Attribute("val").Value + "[" + i + "]");

                Elements.Add(new SingleElement(newBasicElement, new List<System.Xml.Linq.XElement>()));
            }

            // From here on, only entries with 'elm' are mapped onto block entries.
            fieldBusElementsList = fieldBusElementsList.Where(x => x.Attribute("elm") != null).ToList();

            // Entries with elm "0" go first, so for the elements they reach, their addresses take
            // the primary slots in the add*Address helpers and later entries land in the
            // Additional lists.
            foreach (System.Xml.Linq.XElement fieldBusElement in 
                fieldBusElementsList.Where(x => x.Attribute("elm").Value == "0").ToList())
            {
                this.addFieldBusElement(fieldBusElement);
            }

            foreach (System.Xml.Linq.XElement fieldBusElement in 
                fieldBusElementsList.Where(x => x.Attribute("elm").Value != "0").ToList())
            {
                this.addFieldBusElement(fieldBusElement);
            }

            // Inserted only after mapping, because addFieldBusElement counts entry positions from
            // 0 and checks them against the entry count. Afterwards, entry i sits at position i +
            // 1.
            Elements.Insert(0, singleElementWithoutArrayInfo);

            // Remove info that contained inside the parameter elements
            foreach (System.Xml.Linq.XElement fieldBusElement in fieldBusElementsList)
            {
                // Removes fst and lst again from the mapped entries that carry nbElm, returning
                // those caller elements to their count form. Entries without 'elm' are not in this
                // list and keep the bounds set earlier.
                if (fieldBusElement.Attribute("nbElm") != null)
                {
                    if (fieldBusElement.Attribute("fst") != null)
                    {
                        fieldBusElement.SetAttributeValue("fst", null);
                    }

                    if (fieldBusElement.Attribute("lst") != null)
                    {
                        fieldBusElement.SetAttributeValue("lst", null);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a string that describes the data element
        /// </summary>
        public string Name
        {
            get
            {
                // Elements[0] is the block-level element inserted by the constructor, so it always
                // exists.
                string description = this.Elements[0].FormatedDescription;

                string dataBlockDescription = 
                    this.Elements[0].BasicElement.Attribute("blk") != null ? 
                    SingleElement.FormatDescription(SingleElement.RemoveFirstPart(this.Elements[0].BasicElement.Attribute("blk").Value)) : 
                    null;

                // Example: index text "0x2000", formatted block text "Motor" and description
                // "Speed" give "0x2000 Motor > Speed"; with no description the result is "0x2000
                // Motor".
                string index = this.CanOpenIndexAsString;

                if (description == null)
                {
                    if (dataBlockDescription != null)
                    {
                        index += " " + dataBlockDescription;
                    }
                }
                else
                {
                    if (dataBlockDescription != null)
                    {
                        index += " " + dataBlockDescription + " >";
                    }

                    index += " " + description;
                }

                return index;
            }
        }

        public int FirmwareXmlIndex { get; internal set; }

        /// <summary>
        /// Gets a string that describes the parameter in the setup file
        /// </summary>
        public string ParameterName
        {
            get
            {
                // Uses the trimmed forms and, unlike Name, shows the block text only when there is
                // no description, with no " >" separator.
                string description = this.Elements[0].TrimmedDescription;

                string dataBlockDescription =
                    this.Elements[0].BasicElement.Attribute("blk") != null ?
                    SingleElement.TrimDescription(SingleElement.RemoveFirstPart(this.Elements[0].BasicElement.Attribute("blk").Value)) :
                    null;

                string index = this.CanOpenIndexAsString;

                if (description == null)
                {
                    if (dataBlockDescription != null)
                    {
                        index += " " + dataBlockDescription;
                    }
                }
                else
                {
                    index += " " + description;
                }

                return index;
            }
        }

        /// <summary>
        /// Gets a string that lists all CAN-opem indexes that relates to this data block
        /// </summary>
        public string CanOpenIndexAsString
        {
            get
            {
                // Distinct keeps first-seen order, so indexes 0x2000, 0x2000, 0x2001 give "0x2000;
                // 0x2001". Returns an empty string when no element has a CANopen address.
                return
                    this.Elements
                    .Where(x => x.CanOpenAddress != null)
                    .Select(x => x.CanOpenAddress.Index)
                    .Distinct()
                    .Aggregate("", (current, index) => current + (current == "" ? "" : "; ") + string.Format("0x{0:X4}", index));
            }
        }

        /// <summary>
        /// Gets all elements that are contained in the data block
        /// </summary>
        public IList<SingleElement> Elements { get; private set; }

        /// <summary>
        /// Add the array element that referencs an element with this parameter
        /// </summary>
        /// <param name="fieldBusElement"></param>
        private void addFieldBusElement(System.Xml.Linq.XElement fieldBusElement)
        {
            // Unparsable elm, fst or lst values fall back to 0. The constructor only passes
            // entries that have all three attributes.
            int elm; 
            elm = int.TryParse(fieldBusElement.Attribute("elm").Value, out elm) ? elm : 0;

            int fst; 
            fst = int.TryParse(fieldBusElement.Attribute("fst").Value, out fst) ? fst : 0;

            int lst; 
            lst = int.TryParse(fieldBusElement.Attribute("lst").Value, out lst) ? lst : 0;

            // Each value in fst..lst maps to entry elm + value - fst. Example: elm 2, fst 5, lst 7
            // with 4 entries fills entries 2 and 3, while value 7 maps to 4 and is skipped. If lst
            // is below fst, nothing is added.
            for (int value = fst; value <= lst; value++)
            {
                int index = elm + value - fst;

                if (0 <= index && index < this.Elements.Count)
                {
                    // Each position gets its own copy, so the shared source element is not
                    // rewritten. For CANopen and PROFIBUS, the copy is narrowed to the single
                    // value. Element names other than the three buses are skipped.
                    System.Xml.Linq.XElement tmpFieldBusElement = new System.Xml.Linq.XElement(fieldBusElement);

                    if (string.Equals(tmpFieldBusElement.Name.LocalName, "CANopen", StringComparison.InvariantCultureIgnoreCase))
                    {
                        tmpFieldBusElement.Attribute("fst").Value = string.Format("{0}", value);
                        tmpFieldBusElement.Attribute("lst").Value = string.Format("{0}", value);

                        this.addCanOpenAddress(index, tmpFieldBusElement);
                    }
                    else if (string.Equals(tmpFieldBusElement.Name.LocalName, "PROFIBUS", StringComparison.InvariantCultureIgnoreCase))
                    {
                        tmpFieldBusElement.Attribute("fst").Value = string.Format("{0}", value);
                        tmpFieldBusElement.Attribute("lst").Value = string.Format("{0}", value);

                        this.addProfibusAddress(index, tmpFieldBusElement);
                    }
                    else if (string.Equals(tmpFieldBusElement.Name.LocalName, "SERCOS", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Only SERCOS is narrowed through 'nbElm', when the entry carries it.
                        if (tmpFieldBusElement.Attribute("nbElm") != null)
                        {
                            tmpFieldBusElement.Attribute("nbElm").Value = string.Format("{0}", 1);
                        }

                        this.addSercosAddress(index, tmpFieldBusElement);
                    }
                }
            }
        }

        /// <summary>
        /// Add the CAN-open properties for the parameter at the given index.
        /// </summary>
        /// <param name="index">The index of the parameter in the array</param>
        /// <param name="canOpenElement">The xml element that contain the CAN-Open properties</param>
        private void addCanOpenAddress(int index, System.Xml.Linq.XElement canOpenElement)
        {
            // Entries without 'idx' or 'fst' are ignored. The first address for an element becomes
            // its CanOpenAddress and later ones are appended to AdditionalCanOpenAddresses, so
            // call order decides which is primary. The index is not range-checked here.
            if (canOpenElement.Attribute("idx") != null && canOpenElement.Attribute("fst") != null)
            {
                CanOpenAddress address = new CanOpenAddress(canOpenElement);

                if (this.Elements[index].CanOpenAddress == null)
                {
                    this.Elements[index].CanOpenAddress = address;
                }
                else
                {
                    this.Elements[index].AdditionalCanOpenAddresses.Add(address);
                }
            }
        }

        /// <summary>
        /// Add a profibus address to the parameter
        /// </summary>
        /// <param name="index">The index of the parameter in an array</param>
        /// <param name="profibusElement">The xml element that contains profibus properties</param>
        private void addProfibusAddress(int index, System.Xml.Linq.XElement profibusElement)
        {
            // Same primary-then-additional rule as for CANopen, but the entry must carry 'slt' and
            // 'fst'.
            if (profibusElement.Attribute("slt") != null && profibusElement.Attribute("fst") != null)
            {
                ProfibusAddress address = new ProfibusAddress(profibusElement);

                if (this.Elements[index].ProfibusAddress == null)
                {
                    this.Elements[index].ProfibusAddress = address;
                }
                else
                {
                    this.Elements[index].AdditionalProfibusAddresses.Add(address);
                }
            }
        }

        /// <summary>
        /// Add a Sercos address to the parameter
        /// </summary>
        /// <param name="index">The index of the parameter in an array</param>
        /// <param name="sercosElement">The xml element that contains Sercos address properties</param>
        private void addSercosAddress(int index, System.Xml.Linq.XElement sercosElement)
        {
            // Only 'idn' is required. The first SERCOS address becomes primary, and later ones are
            // appended to the additional list.
            if (sercosElement.Attribute("idn") != null)
            {
                SercosAddress address = new SercosAddress(sercosElement);

                if (this.Elements[index].SercosAddress == null)
                {
                    this.Elements[index].SercosAddress = address;
                }
                else
                {
                    this.Elements[index].AdditionalSercosAddresses.Add(address);
                }
            }
        }
    }
}
