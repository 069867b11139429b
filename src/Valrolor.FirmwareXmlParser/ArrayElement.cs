using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FirmwareXmlParser
{
    /// <summary>
    /// Represents an array as specified in a *.xml file
    /// </summary>
    public class ArrayElement : IElement
    {
        /// <summary>
        /// Initializes a new instance of the ArrayElement class.
        /// </summary>
        /// <param name="basicElement">A main element. This must be the basic element of an array as specified in the *.xml file.</param>
        /// <param name="fieldBusElements">The field bus elements of the parameter. These must be correctly specified.</param>
        public ArrayElement(System.Xml.Linq.XElement basicElement, IEnumerable<System.Xml.Linq.XElement> fieldBusElements)
        {
            int num;

            if (basicElement == null || basicElement.Attribute("num") == null ||
                !int.TryParse(basicElement.Attribute("num").Value, out num))
            {
                throw new ArgumentException(
                    string.Format(
                        "Invalid basic element {0}. It must not be null and contain a valid 'num' attribute.",
                        basicElement != null && basicElement.Attribute("val") != null ?
                        basicElement.Attribute("val").Value :
                        basicElement != null ? "?" : "NULL"),
                    "basicElement");
            }

            // Repeats the parse so that 'num' is definitely assigned, and limits it to 1..257
            // elements.
            if (!int.TryParse(basicElement.Attribute("num").Value, out num) || num < 1 || num > 257)
            {
                throw new ArgumentException(
                    string.Format(
                        "Invalid basic element {0}. It must contain a valid 'num' attribute.", 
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
            // Collected before the nbElm expansion. These SERCOS entries have no range and are
            // later added to every array element.
            List<System.Xml.Linq.XElement> sercosFieldBusElements =
                fieldBusElementsList.Where(x => string.Equals(x.Name.LocalName, "SERCOS", StringComparison.InvariantCultureIgnoreCase)).
                Where(x => x.Attribute("fst") == null && x.Attribute("lst") == null && x.Attribute("nbElm") == null).ToList();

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

            this.BasicElement = basicElement;
            this.Elements = new List<SingleElement>();

            // The per-element default, min, max and description are sliced out of the comma- or
            // space-separated lists on the basic element. This reads 'typ' without a null check
            // whenever def, min or max is present.
            for (int i = 0; i < num; i++)
            {
                System.Xml.Linq.XElement newBasicElement = new System.Xml.Linq.XElement(basicElement);

                newBasicElement.SetAttributeValue("val", basicElement.Attribute("val").Value + "[" + i + "]");

                if (basicElement.Attribute("def") != null)
                {
                    newBasicElement.SetAttributeValue("def", extractDefaultValue(i, basicElement.Attribute("def").Value, basicElement.Attribute("typ").Value));
                }

                if (basicElement.Attribute("min") != null)
                {
                    newBasicElement.SetAttributeValue("min", extractMinValue(i, basicElement.Attribute("min").Value, basicElement.Attribute("typ").Value));                    
                }

                if (basicElement.Attribute("max") != null)
                {
                    newBasicElement.SetAttributeValue("max", extractMaxValue(i, basicElement.Attribute("max").Value, basicElement.Attribute("typ").Value));                    
                }

                if (basicElement.Attribute("dsc") != null)
                {
                    newBasicElement.SetAttributeValue("dsc", extractDescription(i, num, basicElement.Attribute("dsc").Value));
                }

                this.Elements.Add(new SingleElement(newBasicElement, new List<System.Xml.Linq.XElement>()));
            }

            // Entries without any range, including the SERCOS entries collected above, are dropped
            // from the indexed mapping here.
            fieldBusElementsList = fieldBusElementsList.Where(x => x.Attribute("fst") != null && x.Attribute("lst") != null).ToList();

            // Entries without 'elm' start at element 0 and are added first, so on each element
            // they become the primary address ahead of entries with an explicit offset.
            foreach (System.Xml.Linq.XElement fieldBusElement in fieldBusElementsList.Where(x => x.Attribute("elm") == null).ToList())
            {
                this.addFieldBusElement(fieldBusElement);
            }

            foreach (System.Xml.Linq.XElement fieldBusElement in 
                fieldBusElementsList.Where(x => x.Attribute("elm") != null).ToList())
            {
                this.addFieldBusElement(fieldBusElement);
            }

            // Every element gets each range-less SERCOS address, either as its primary address or
            // as an additional one.
            for (int i = 0; i < this.Elements.Count; i++)
            {
                foreach (System.Xml.Linq.XElement fieldBusElement in sercosFieldBusElements)
                {
                    this.addSercosAddress(i, fieldBusElement);
                }
            }

            // Remove info that contained inside the parameter elements
            foreach (System.Xml.Linq.XElement fieldBusElement in fieldBusElementsList)
            {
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
        /// Initializes a new instance of the ArrayElement class.
        /// </summary>
        /// <param name="recordElement">A record element. Its describing information is used in this array.</param>
        public ArrayElement(RecordElement recordElement)
        {
            if (recordElement == null)
            {
                throw new ArgumentNullException("recordElement");
            }

            // Copies the list, so later Add calls do not change the record's own list.
            this.Elements = new List<SingleElement>(recordElement.Elements);
            this.BasicElement = recordElement.MainBasicElement;
        }

        /// <summary>
        /// Initializes a new instance of the ArrayElement class.
        /// </summary>
        /// <param name="singleElement">A single element. Its describing information is used in this array.</param>
        public ArrayElement(SingleElement singleElement)
        {
            if (singleElement == null)
            {
                throw new ArgumentNullException("singleElement");
            }

            this.Elements = new List<SingleElement>();
            this.Elements.Add(singleElement);
            this.BasicElement = singleElement.BasicElement;
        }

        /// <summary>
        /// Gets a string that describes the array and its values.
        /// </summary>
        public string Name
        {
            get
            {
                // Throws if 'num' is missing. This happens with arrays built from a record or a
                // single element whose basic element has no 'num'.
                int num = int.Parse(this.BasicElement.Attribute("num").Value);

                string description = this.BasicElement.Attribute("dsc") != null ?
                    ArrayElement.extractDescription(-1, num, this.BasicElement.Attribute("dsc").Value) : 
                    null;

                string blockDescription = 
                    this.BasicElement.Attribute("blk") != null ? 
                    SingleElement.FormatDescription(SingleElement.RemoveFirstPart(this.BasicElement.Attribute("blk").Value)) : 
                    null;

                // Sub index 0 is excluded, so the shared description part is taken only from the
                // entries with sub index 1 and above.
                string commonPart =
                    SingleElement.
                    ExtractCommonPart(this.Elements.Where(x => x.CanOpenAddress != null && x.CanOpenAddress.SubIndex != 0).
                    Select(x => x.FormatedDescription).ToList());

                string index = this.CanOpenIndexAsString;

                if (description == null)
                {
                    if (blockDescription != null)
                    {
                        index += " " + blockDescription;
                    }
                }
                else
                {
                    if (blockDescription != null)
                    {
                        index += " " + blockDescription + " >";
                    }

                    index += " " + description;
                }

                if (commonPart != null)
                {
                    // If the text so far is only the index list, nothing precedes the common part,
                    // so no ">" is added.
                    if (index != this.CanOpenIndexAsString)
                    {
                        index += " >";
                    }

                    index += " " + commonPart;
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
                int num = int.Parse(this.BasicElement.Attribute("num").Value);

                string description = this.BasicElement.Attribute("dsc") != null ?
                    ArrayElement.extractDescription(-1, num, this.BasicElement.Attribute("dsc").Value) :
                    null;

                string blockDescription =
                    this.BasicElement.Attribute("blk") != null ?
                    SingleElement.TrimDescription(SingleElement.RemoveFirstPart(this.BasicElement.Attribute("blk").Value)) :
                    null;

                string index = this.CanOpenIndexAsString;

                if (description == null)
                {
                    if (blockDescription != null)
                    {
                        index += " " + blockDescription;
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
        /// Gets a string that lists all CAN-opem indexes that relates to this array.
        /// </summary>
        public string CanOpenIndexAsString
        {
            get
            {
                return
                    this.Elements
                    .Where(x => x.CanOpenAddress != null)
                    .Select(x => x.CanOpenAddress.Index)
                    .Distinct()
                    .Aggregate("", (current, index) => current + (current == "" ? "" : "; ") + string.Format("0x{0:X4}", index));
            }
        }

        /// <summary>
        /// Gets the xml element that contains range, default, etc. information.
        /// </summary>
        public System.Xml.Linq.XElement BasicElement { get; private set; }

        /// <summary>
        /// Gets the elements contained in the array.
        /// </summary>
        public IList<SingleElement> Elements { get; private set; }

        /// <summary>
        /// Adds a new SingleElement object to the array.
        /// </summary>
        /// <param name="singleElement">The new element to add to the array</param>
        internal void Add(SingleElement singleElement)
        {
            if (singleElement == null)
            {
                throw new ArgumentNullException("singleElement");
            }

            // Two elements with the same CANopen index and sub index are rejected. Elements
            // without a CANopen address are never treated as duplicates.
            if (singleElement.CanOpenAddress != null && 
                this.Elements.FirstOrDefault(
                x => x.CanOpenAddress != null && x.CanOpenAddress.Index == singleElement.CanOpenAddress.Index && x.CanOpenAddress.SubIndex == singleElement.CanOpenAddress.SubIndex) 
                != null)
            {
                throw new ArgumentException(string.Format(
                    "A element with the index 0x{0:X4} and sub index 0x{1:X2} is already in the array", 
                    singleElement.CanOpenAddress.Index,
                    singleElement.CanOpenAddress.SubIndex), "singleElement");
            }

            this.Elements.Add(singleElement);

            // Order elements by sub index
            this.Elements = this.Elements.OrderBy(x => x.CanOpenAddress == null ? int.MaxValue : x.CanOpenAddress.SubIndex).ToList();
        }

        /// <summary>
        /// Add the array element that referencs an element with this parameter
        /// </summary>
        /// <param name="fieldBusElement"></param>
        private void addFieldBusElement(System.Xml.Linq.XElement fieldBusElement)
        {
            int elm;
            elm = fieldBusElement.Attribute("elm") != null && int.TryParse(fieldBusElement.Attribute("elm").Value, out elm) ? elm : 0;

            int fst;
            fst = int.TryParse(fieldBusElement.Attribute("fst").Value, out fst) ? fst : 0;

            int lst;
            lst = int.TryParse(fieldBusElement.Attribute("lst").Value, out lst) ? lst : 0;

            for (int value = fst; value <= lst; value++)
            {
                int index = elm + value - fst;

                if (0 <= index && index < this.Elements.Count)
                {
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
                        tmpFieldBusElement.SetAttributeValue("nbElm", string.Format("{0}", 1));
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

        /// <summary>
        /// Extract the default value for an element in an array
        /// </summary>
        /// <param name="index">The index of the element in the array</param>
        /// <param name="defaultValues">String with the default values of all elements in the array. Seperated with comma.</param>
        /// <param name="typ">The typ of the array elements</param>
        /// <returns>The extracted default value.</returns>
        private static string extractDefaultValue(int index, string defaultValues, string typ)
        {
            List<string> defaultValueList = defaultValues.Split(new[] {','}).ToList();

            // This branch is never reached, because Split always returns at least one item. An
            // empty attribute gives a single "" that is used for every element.
            if (defaultValueList.Count == 0)
            {
                return SingleElement.getImpliciteDefaultValue(typ);
            }
            else if (defaultValueList.Count == 1)
            {
                return defaultValueList[0];
            }
            else if (0 <= index && index < defaultValueList.Count)
            {
                return defaultValueList[index];
            }
            else
            {
                // The default falls back to an empty string when the list is too short, while min
                // and max below fall back to the last listed value. For example, min "0,1" with
                // index 3 gives "1".
                return "";
            }
        }

        /// <summary>
        /// Extract the minimum value for an element in an array
        /// </summary>
        /// <param name="index">The index of the element in the array</param>
        /// <param name="minValues">String with the minimum values of all elements in the array. Seperated with comma.</param>
        /// <param name="typ">The typ of the array elements</param>
        /// <returns>The extracted minimum value.</returns>
        private static string extractMinValue(int index, string minValues, string typ)
        {
            List<string> minValueList = minValues.Split(new[] { ',' }).ToList();

            if (minValueList.Count == 0)
            {
                return SingleElement.getMinValue(typ);
            }
            else if (minValueList.Count == 1)
            {
                return minValueList[0];
            }
            else if (0 <= index && index < minValueList.Count)
            {
                return minValueList[index];
            }
            else
            {
                return minValueList.Last();
            }
        }

        /// <summary>
        /// Extract the maximum value for an element in an array
        /// </summary>
        /// <param name="index">The index of the element in the array</param>
        /// <param name="maxValues">String with the maximum values of all elements in the array. Seperated with comma.</param>
        /// <param name="typ">The typ of the array elements</param>
        /// <returns>The extracted maximum value.</returns>
        private static string extractMaxValue(int index, string maxValues, string typ)
        {
            List<string> maxValueList = maxValues.Split(new[] { ',' }).ToList();

            if (maxValueList.Count == 0)
            {
                return SingleElement.getMaxValue(typ);
            }
            else if (maxValueList.Count == 1)
            {
                return maxValueList[0];
            }
            else if (0 <= index && index < maxValueList.Count)
            {
                return maxValueList[index];
            }
            else
            {
                return maxValueList.Last();
            }
        }

        /// <summary>
        /// Extract the description for an element in an array
        /// </summary>
        /// <param name="index">The index of the element in the array. -1 if the description for the whole array should be extracted</param>
        /// <param name="descriptions">The full description parsed from the *.xml file</param>
        /// <returns>The extracted description.</returns>
        private static string extractDescription(int index, int num, string descriptions)
        {
            // Descriptions are space-separated words, and a "%d" in a word is replaced by the
            // element index. With DscOffset 1 the first word is the array-wide description, so for
            // "Gain Axis%d" element 0 gets "Axis0".
            List<string> words = descriptions.Trim().Split(new[] { ' ' }).ToList();

            // This branch is never reached, because Split always yields at least one item.
            if (words.Count == 0 && index >= 0)
            {
                return descriptions;
            }
            else if (index < 0)
            {
                if (Parser.DscOffset != 0)
                {
                    return SingleElement.TrimDescription(words[0]);
                }
                else
                {
                    return null;
                }
            }
            else if (0 <= index + Parser.DscOffset && index + Parser.DscOffset < words.Count)
            {
                return words[index + Parser.DscOffset].Replace("%d", "" + index);
            }
            else
            {
                // An index past the end of the list reuses the last word, so with "Gain Axis%d"
                // element 3 gets "Axis3".
                return words.Last().Replace("%d", "" + index);
            }
        }
    }
}
