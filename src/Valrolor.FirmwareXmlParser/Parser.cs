/*
 * Turns a firmware XML description, read from a seekable stream, into a sorted list of IElement
 * objects: single, record, array and data-block elements plus Powerlink info. Parse drives a fixed
 * pipeline: ExtractAllElements reloads the document for each element kind and classifies every
 * Basic node by its attributes and the ref links of its sibling nodes. A chain of passes then
 * takes the list by ref to regroup members under containers, fill in missing sub-index 0 entries,
 * switch arrays and records by object code or an exception list, link shared addresses and fill
 * def, min and max. Several later passes change the XElements behind the elements in place, and
 * Sort replaces the list instance, which is why the list travels by ref. The thread-static
 * DscOffset is set as a side effect of extraction and is read afterwards on the same thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Valrolor.FirmwareXmlParser
{
    /// <summary>
    /// This class imports elements from a given firmwareXml file stream,
    /// what can be either directly on a physical drive or a file inside
    /// a custom .xcf file. Elements are typically defined within <Basic> 
    /// and <Data> tags. Array objects and (still experimental) record 
    /// and list objects are not so easy to handle and therefore 
    /// needs some extra parsing after the first regular pass.
    /// </summary>
    public static class Parser
    {
        /// <summary>
        /// ThreadStatic gives each thread its own copy, so Parse calls on different threads do not
        /// overwrite each other's value; a thread that has never parsed reads 0.
        /// </summary>
        [ThreadStatic] private static int _dscOffset;

        /// <summary>
        /// Set at the start of each extraction: 0 or 1 is the position of the word VendorId in the
        /// dsc text of the Basic whose val is ideobj, and -1 when that Basic is absent or the word
        /// is in neither position. Read it on the thread that ran Parse, after the call.
        /// </summary>
        public static int DscOffset
        {
            get
            {
                return _dscOffset;
            }
            private set
            {
                _dscOffset = value;
            }
        }

        /// <summary>
        /// The order of the passes matters. CorrectAttributes must precede AddMissingMinElements,
        /// because its corrections only set min while it is still absent, and the min pass would
        /// otherwise fill it with the type default first. AddNodeIdParameter runs before
        /// AddMissingDefElements, so only elements whose def was written in the XML can receive
        /// dfx. CorrectMappableElements runs last, after min and max were derived from the original
        /// typ it overwrites. With addMissingMinMaxElements false, min and max stay as given apart
        /// from the corrections.
        /// </summary>
        public static IList<IElement> Parse(Stream firmwareXmlFileStream, bool addMissingMinMaxElements = true)
        {                        
            // Classifies every Basic node and numbers the members in document order before any
            // regrouping happens.
            var elements = ExtractAllElements(firmwareXmlFileStream);
            RegroupElements(ref elements);
            AddMissingFirstElements(ref elements);
            // Needs the stream again, because the array/record exception list is read from the
            // document when no object code attributes are present.
            ConvertWrongParsedElements(ref elements, firmwareXmlFileStream);
            AddAdditionalAddresses(ref elements);
            AddNodeIdParameter(ref elements);
            // Fills def from the typ before AddRemoveQuotesInString, which only touches chr
            // elements that have a def.
            AddMissingDefElements(ref elements);
            CorrectAttributes(ref elements);
            if (addMissingMinMaxElements)
            {
                AddMissingMinElements(ref elements);
                AddMissingMaxElements(ref elements);
            }
            AddRemoveQuotesInString(ref elements);
            CorrectMappableElements(ref elements);
            return elements;
        }

        /// <summary>
        /// Each Extract method reloads the document, and the four Basic filters exclude each other,
        /// so a Basic becomes at most one single, record, array or data-block element. A Basic
        /// without val or typ, or with num 0 and foreign refs, becomes none. The result is sorted
        /// by CanOpen index.
        /// </summary>
        internal static IList<IElement> ExtractAllElements(Stream firmwareXmlFileStream)
        {
            if (firmwareXmlFileStream == null)
            {
                throw new ArgumentNullException("firmwareXmlFileStream");
            }
            // Leaves the stream at position 0 and sets the thread-static DscOffset for this
            // document.
            InitDscOffset(firmwareXmlFileStream);
            var allElements = new List<IElement>();
            // Powerlink entries come first in the raw list, but Sort gives them the key
            // int.MaxValue, so they end up behind the entries keyed by a CanOpen index, in their
            // original order.
            allElements.AddRange(ExtractPowerLinkInfoElements(firmwareXmlFileStream));
            allElements.AddRange(ExtractSingleElements(firmwareXmlFileStream));
            allElements.AddRange(ExtractRecordElements(firmwareXmlFileStream));
            allElements.AddRange(ExtractArrayElements(firmwareXmlFileStream));
            allElements.AddRange(ExtractDataBlockElements(firmwareXmlFileStream));

            // AddFirmwareXmlIndex loads without rewinding, and the preceding extraction moved the
            // position, so this reset is required.
            firmwareXmlFileStream.Position = 0;
            AddFirmwareXmlIndex(firmwareXmlFileStream, ref allElements);

            IList<IElement> allElementList = allElements;
            // Sort assigns a new list to its ref argument, hence the IList local; the
            // List<IElement> filled above stays unsorted and is not returned.
            Sort(ref allElementList);

            return allElementList;
        }

        /// <summary>
        /// Find all element name strings used inside Basic tags.
        /// </summary>
        /// <param name="firmwareXmlFileStream">The firmwareXml file stream.</param>
        /// <returns>A list of all Basic element names</returns>
        internal static IList<string> FindAllElementNames(Stream firmwareXmlFileStream)
        {
            // Rewinds first because an earlier call may have moved the position; duplicate val
            // strings collapse into one entry through Distinct.
            firmwareXmlFileStream.Position = 0;
            var xml = XDocument.Load(firmwareXmlFileStream);
            return xml.Descendants("Objects").Descendants("Object").Descendants("Basic")
                                                         .Where(c => c.Attribute("val") != null)
                                                         .Select(c => c.Attribute("val").Value)
                                                         .Distinct()
                                                         .ToList();
        }

        /// <summary>
        /// Collect all single elements.
        /// Criterias:
        /// (optional) attributes:
        ///   num  — Number of Array/Record elements (1 = non-regrouped, 0 = unknown)
        ///   lst  — Last Array/Record element index (single element, if equal "fst")
        ///   fst  — First Array/Record element index
        ///   elm  — Array element or record element index (regrouped)
        ///  dim?  — Scope for dec and hex value attributes
        /// Subcriterias:
        /// 1. Basic has type attribute
        /// 2. Basic has val attribute
        /// 3. @num="1" (non array/record) or @num="0" (unknown, e.g. in FirmwareXml-2.xcf)
        /// 4. one cross-link (ref) vs. no cross-link
        /// </summary>
        internal static IList<SingleElement> ExtractSingleElements(Stream firmwareXmlFileStream)
        {
            // Every Extract method rewinds and loads a fresh XDocument, so the XElements of
            // different element kinds belong to different document trees.
            firmwareXmlFileStream.Position = 0;
            var xml = XDocument.Load(firmwareXmlFileStream);
			// Keeps a Basic when it has val and typ; num is absent, 1 or 0, or typ is chr; no
			// non-Basic node under its Object has a ref naming another val; and either its Object
			// carries a ref at all, or no Object under the surrounding node refers to its val.
			// Example: a Basic val=abc whose Object holds one CANopen ref=abc is kept, as is an
			// unreferenced Basic, while one whose Object also holds ref=xyz goes to
			// ExtractRecordElements. The ref-bearing siblings are passed to SingleElement.
			return xml.Descendants("Objects").Descendants("Object").Descendants("Basic")
				// regular, non regrouped, non array or record!!
				.Where(c => c.Attribute("val") != null && c.Attribute("typ") != null)
                // Criteria 1 and 2
                // Criteria 3
                .Where(c => c.Attribute("num") == null || c.Attribute("num").Value == "1" || c.Attribute("num").Value == "0" || c.Attribute("typ").Value == "chr")
                                          // single refs or no own refs
                .Where(c => c.Parent != null && c.Parent.Descendants().Count(
                                                                  x => x.Name != "Basic" &&
                                                                       x.Attribute("ref") != null &&
                                                                       x.Attribute("ref").Value != c.Attribute("val").Value) == 0)
                    // Criteria 4
                .Where(c => c.Parent.Descendants().Count(
                    x => x.Name != "Basic" && x.Attribute("ref") != null) > 0 || (c.Parent != null && c.Parent.Parent != null &&
                   c.Parent.Parent.Descendants("Object").Descendants().Count(
                                                x => x.Name != "Basic" && x.Attribute("ref") != null && x.Attribute("ref").Value == c.Attribute("val").Value) == 0))
                .Select(c => new SingleElement(c, c.Parent.Descendants().Where(
                                                                   x => x.Name != "Basic" && x.Attribute("ref") != null)))
                .ToList();
        }

        /// <summary>
        /// Collect regrouped records.
        /// Criterias
        /// (optional) attributes:
        ///   lst  — Last Array/Record element index (single element, if equal "fst")
        /// Subcriterias:
        /// 1. single refs
        /// </summary>
        internal static IList<RecordElement> ExtractRecordElements(Stream firmwareXmlFileStream)
        {
            // Takes the Basic nodes that ExtractSingleElements rejects for foreign refs: the same
            // val/typ test, with num absent or 1 (not 0) or typ chr, but at least one non-Basic
            // sibling whose ref names a different val.
            firmwareXmlFileStream.Position = 0;
            var xml = XDocument.Load(firmwareXmlFileStream);
            return xml.Descendants("Objects").Descendants("Object").Descendants("Basic")
                .Where(c => c.Attribute("val") != null && c.Attribute("typ") != null)
                .Where(c => c.Attribute("num") == null || c.Attribute("num").Value == "1" || c.Attribute("typ").Value == "chr")
                // single refs or some/many refs
                .Where(c => c.Parent != null && c.Parent.Descendants().Count( x => x.Name != "Basic" && x.Attribute("ref") != null && x.Attribute("ref").Value != c.Attribute("val").Value) > 0)
                .Select(c =>
                {
                    // References to this Basic itself, such as its own address node.
                    var childElements = c.Parent.Descendants().Where(x => x.Name != "Basic" && x.Attribute("ref") != null && x.Attribute("ref").Value == c.Attribute("val").Value);
                    // Basic nodes in any Object under the grandparent whose val is named by one of
                    // the foreign refs; because of the null-conditional, parentElements is null
                    // when the Object has no parent.
                    var parentElements = c.Parent.Parent?.Descendants("Object").Descendants("Basic").Where(x => x.Attribute("val") != null
                            && c.Parent.Descendants().Where(y => y.Name != "Basic" && y.Attribute("ref") != null && y.Attribute("ref").Value != c.Attribute("val").Value)
                                                     .Select(y => y.Attribute("ref").Value).Contains(x.Attribute("val").Value));

                    // The fourth argument repeats the foreign-ref query, giving the record the
                    // sibling nodes that point at other Basic nodes.
                    return new RecordElement(c, childElements, parentElements,
                           c.Parent.Descendants().Where(x => x.Name != "Basic" && x.Attribute("ref") != null &&
                           x.Attribute("ref").Value != c.Attribute("val").Value));
                })
                .ToList();
        }

        /// <summary>
        /// Collect regrouped arrays
        /// Criterias:
        /// (optional) attributes:
        ///   num  — Number of Array elements (0 means unknown)
        ///   lst  — Last Array element index (single element, if equal "fst")
        ///   fst  — First Array element index
        ///   elm  — Array element index (regrouped)
        ///  dim?  — Scope for dec and hex value attributes
        /// Subcriterias:
        /// 1. Basic has type attribute
        /// 2. Basic has val attribute
        /// 3. @num=0 or @num>1 (Array or record with unknown count or more than one element)
        /// 4. multiple refs or some/many refs
        /// </summary>
        internal static IList<ArrayElement> ExtractArrayElements(Stream firmwareXmlFileStream)
        {
            // Array candidates have val and typ, a num that is present and neither 0 nor 1, and a
            // typ other than chr. Example: num=4 typ=u16 qualifies; num=1 or typ=chr does not.
            firmwareXmlFileStream.Position = 0;
            var xml = XDocument.Load(firmwareXmlFileStream);

            // Rejects the Basic if any non-Basic sibling lacks elm and has fst equal to lst, since
            // those shapes go to ExtractDataBlockElements. Unlike singles and records, foreign
            // refs do not matter here.
            return xml.Descendants("Objects").Descendants("Object").Descendants("Basic")
                .Where(c => c.Attribute("val") != null && c.Attribute("typ") != null)
                .Where(c => c.Attribute("num") != null && c.Attribute("num").Value != "0" && c.Attribute("num").Value != "1" && c.Attribute("typ").Value != "chr")
                // multiple refs or some/many refs 
                .Where(c => c.Parent != null && c.Parent.Descendants().Count(
                    x => x.Name != "Basic" && x.Attribute("elm") == null && x.Attribute("fst") != null &&
                    x.Attribute("lst") != null && x.Attribute("fst").Value == x.Attribute("lst").Value) == 0)
                .Select(c => new ArrayElement(c, c.Parent.Descendants().Where(
                                                                   x => x.Name != "Basic" && x.Attribute("ref") != null)))
                .ToList();
        }

        /// <summary>
        /// Collects the Basic nodes that pass the array num/typ test but have no foreign refs and
        /// at least one non-Basic sibling without elm whose fst equals lst, e.g. fst=0 lst=0; the
        /// same shape with no such sibling becomes an array instead.
        /// </summary>
        internal static IList<DataBlockElement> ExtractDataBlockElements(Stream firmwareXmlFileStream)
        {
            firmwareXmlFileStream.Position = 0;
            var xml = XDocument.Load(firmwareXmlFileStream);

            return xml.Descendants("Objects").Descendants("Object").Descendants("Basic")
                      .Where(c => c.Attribute("val") != null && c.Attribute("typ") != null)
                      .Where(c => c.Attribute("num") != null && c.Attribute("num").Value != "0" && c.Attribute("num").Value != "1" && c.Attribute("typ").Value != "chr")
                    // single refs or no own refs
                      .Where(c => c.Parent != null && c.Parent.Descendants().Count(x => x.Name != "Basic" && x.Attribute("ref") != null && x.Attribute("ref").Value != c.Attribute("val").Value) == 0)
                      .Where(c => c.Parent != null && c.Parent.Descendants().Count(
                                                                x => x.Name != "Basic" && x.Attribute("elm") == null &&
                                                                     x.Attribute("fst") != null && x.Attribute("lst") != null &&
                                                                     x.Attribute("fst").Value == x.Attribute("lst").Value) > 0)
                      .Select(c => new DataBlockElement(c, c.Parent.Descendants().Where(
                                                                   x => x.Name != "Basic" && x.Attribute("ref") != null)))
                      .ToList();
        }

        /// <summary>
        /// Wraps every Powerlink node found below a Div node, in document order.
        /// </summary>
        internal static IList<PowerlinkInfo> ExtractPowerLinkInfoElements(Stream firmwareXmlFileStream)
        {
            firmwareXmlFileStream.Position = 0;
            var xml = XDocument.Load(firmwareXmlFileStream);
            return xml.Descendants("Div").Descendants("Powerlink").Select(c => new PowerlinkInfo(c)).ToList();
        }

        /// <summary>
        /// The InitObj list are not regrouped, so we need an additional
        /// parsing pass for Array and Record objects.
        /// </summary>
        /// <param name="elements">All CompactElements</param>
        internal static void RegroupElements(ref IList<IElement> elements)
        {
            // Reshapes the raw list in five steps: splits arrays whose members span several
            // CanOpen indices into one record per index, moves top-level singles into the array or
            // record that already holds their index, groups the remaining singles with sub-index
            // above 0 into records per index, flags the singles still at top level, and re-sorts.
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }

            // Collect incorrectly parsed arrays
            var wrongArrayElements = elements.OfType<ArrayElement>().Where(x =>
                x.Elements.Select(y => y.CanOpenAddress).Where(y => y != null).Select(y => y.Index).Distinct().Count() > 1).ToList();

            // group sub indices together
            foreach (var wrongCanOpenAddressIndexGroup in wrongArrayElements.SelectMany(x => x.Elements)
                                                             .Where(x => x.CanOpenAddress != null)
                                                             .GroupBy(x => x.CanOpenAddress.Index))
            {
                // A wrong array is one whose addressed members span more than one distinct index;
                // every addressed member of all such arrays is grouped by index and ordered by
                // sub-index. Example, written as index/sub-index: members 0x2000/2, 0x2000/1 and
                // 0x2001/1 yield a record with 0x2000/1 and 0x2000/2 and another with 0x2001/1.
                var correctRecord = wrongCanOpenAddressIndexGroup.ToList().OrderBy(x => x.CanOpenAddress.SubIndex).ToList();
                elements.Add(new RecordElement(correctRecord));
                // Delete wrong array elements elements
                foreach (var wrongArraySingleElement in correctRecord)
                {
                    // Detaches the member from the wrong array it came from, which First always
                    // finds because each grouped member was taken from one of these arrays.
                    // Members without an address stay, so an array holding them keeps existing.
                    wrongArrayElements.First(x => x.Elements.Contains(wrongArraySingleElement)).Elements.Remove(wrongArraySingleElement);
                }
            }

            // Remove wrong arrays
            foreach (var wrongArray in wrongArrayElements.Where(x => x.Elements.Count == 0))
            {
                // Only arrays emptied above are dropped; the query runs over wrongArrayElements, a
                // separate list, so removing from elements inside the loop does not disturb it.
                elements.Remove(wrongArray);
            }

            // merge Arrays and Single parts
            var allElements = elements;

            // allElements is the same list object as elements, not a copy, so the records added
            // above also count in the record step below. A single qualifies when any array member
            // shares its CanOpen index, and ToList takes the matches before the loop removes them.
            var singleArrayElements = elements.OfType<SingleElement>().Where(x => x.CanOpenAddress != null)
                .Where(x => allElements.OfType<ArrayElement>().SelectMany(y => y.Elements).Where(y => y.CanOpenAddress != null).Select(y => y.CanOpenAddress.Index).Contains(x.CanOpenAddress.Index)).ToList();

            // merge arrays from parts
            foreach (var arraySingleElement in singleArrayElements)
            {
                // If several arrays contain the index, the first one in list order receives the
                // single.
                var parent = elements.OfType<ArrayElement>().First(x => x.Elements.Where(y => y.CanOpenAddress != null).Select(y => y.CanOpenAddress.Index).Contains(arraySingleElement.CanOpenAddress.Index));
                parent.Add(arraySingleElement);
                elements.Remove(arraySingleElement);
            }

            // merge records from parts
            singleArrayElements = elements.OfType<SingleElement>().Where(x => x.CanOpenAddress != null).Where(x =>
                allElements.OfType<RecordElement>().SelectMany(y => y.Elements).Where(y => y.CanOpenAddress != null).Select(y => y.CanOpenAddress.Index).Contains(x.CanOpenAddress.Index)).ToList();
            // Same merge for records, queried after the array step, so singles already moved into
            // arrays are no longer candidates.
            foreach (var recordSingleElement in singleArrayElements)
            {
                var parent = elements.OfType<RecordElement>().First(x => x.Elements.Where(y => y.CanOpenAddress != null).Select(y => y.CanOpenAddress.Index).Contains(recordSingleElement.CanOpenAddress.Index));
                parent.Add(recordSingleElement);
                elements.Remove(recordSingleElement);
            }

            // regroup record, parse result might contains several records instead of regrouping them
            foreach (var wrongCanOpenAddressIndexGroup in elements.OfType<SingleElement>().Where(x => x.CanOpenAddress != null && x.CanOpenAddress.SubIndex > 0)
                                                                  .GroupBy(x => x.CanOpenAddress.Index))
            {
                // Top-level singles with sub-index above 0 that share an index become one record
                // ordered by sub-index, and a lone one becomes a one-element record. Sub-index 0
                // singles stay at top level so AddMissingFirstElements can insert them as a first
                // member. Example: singles 0x3000/2, 0x3000/1 and 0x3000/0 give a record with
                // sub-indices 1 and 2 plus the single 0x3000/0.
                var correctRecord = wrongCanOpenAddressIndexGroup.ToList().OrderBy(x => x.CanOpenAddress.SubIndex).ToList();
                // GroupBy reads its whole source on the first step of the loop, so adding to and
                // removing from elements inside the loop does not disturb the iteration.
                elements.Add(new RecordElement(correctRecord));

                // Delete wrong array elements elements
                foreach (var singleElement in correctRecord)
                {
                    elements.Remove(singleElement);
                }
            }

            // Only singles left at top level after regrouping get the flag; members of arrays and
            // records are not touched here.
            foreach (var singleElement in elements.OfType<SingleElement>())
            {
                singleElement.UseExtendedDescription = true;
            }

            // Re-sorts by the index of the first member, since new records were appended at the
            // end of the list.
            Sort(ref elements);
        }

        /// <summary>
        /// Adds missing first elements.
        /// </summary>
        /// <param name="elements">All elements.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if elements are null</exception>
        internal static void AddMissingFirstElements(ref IList<IElement> elements)
        {
            // Gives every array and record that lacks a sub-index 0 member such a member, moved
            // from a top-level single at that index or built as a u08 Basic; containers that are
            // empty or whose first member has no address are skipped. It then creates top-level
            // sub-index 0 singles for indices known only from additional addresses, and finally
            // renumbers FirmwareXmlIndex over all singles.
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }

            // --------------------------------------------------------------------
            // Define missing Array firsl entry

            // find arrays with invalid first element
            foreach (var uncompleteArrayElement in elements.OfType<ArrayElement>().Where(x => x.Elements.Count(y => y.CanOpenAddress?.SubIndex == 0) == 0).Where(x => x.Elements.Count > 0 && x.Elements[0].CanOpenAddress != null).ToList())
            {
                // find start element
                var startElement = elements.OfType<SingleElement>().FirstOrDefault(x => x.CanOpenAddress != null && x.CanOpenAddress.Index == uncompleteArrayElement.Elements[0].CanOpenAddress.Index && x.CanOpenAddress.SubIndex == 0);
                // A top-level single at the same index with sub-index 0 is moved in at position 0
                // instead of building a new one.
                if (startElement != null)
                {
                    // found start element
                    uncompleteArrayElement.Elements.Insert(0, startElement);
                    elements.Remove(startElement);
                }
                else
                {
                    // create new start element
                    var indexElement = new XElement("Basic");
                    // The key is built from the index, e.g. index 0x2010 gives val 0x2010#00, and
                    // the same string becomes the ref of every attached address node so they
                    // resolve to this Basic.
                    indexElement.SetAttributeValue("val", string.Format("0x{0:X4}#00", uncompleteArrayElement.Elements[0].CanOpenAddress.Index));
                    indexElement.SetAttributeValue("typ", "u08");
                    indexElement.SetAttributeValue("dsc", "largest Sub-Index supported");
                    // def is the sub-index of the last member: a last sub-index of 5 gives 0x05,
                    // and a last member without an address gives an empty def.
                    indexElement.SetAttributeValue("def", uncompleteArrayElement.Elements.Last().CanOpenAddress == null ? "" : string.Format("0x{0:X2}", uncompleteArrayElement.Elements.Last().CanOpenAddress.SubIndex) ?? "");
                    indexElement.SetAttributeValue("min", SingleElement.getMinValue("u08"));
                    indexElement.SetAttributeValue("max", SingleElement.getMaxValue("u08"));
                    // Access level and block are copied from the current first member; array
                    // entries get accwri f, while record entries get an empty accwri.
                    indexElement.SetAttributeValue("accrea", uncompleteArrayElement.Elements[0].ReadAccessLevel);
                    indexElement.SetAttributeValue("accwri", "f");
                    indexElement.SetAttributeValue("blk", uncompleteArrayElement.Elements[0].Block);

                    var canOpen1Element = new XElement("CANopen");
                    canOpen1Element.SetAttributeValue("ref", indexElement.Attribute("val").Value);
                    canOpen1Element.SetAttributeValue("idx", string.Format("0x{0:X4}", uncompleteArrayElement.Elements[0].CanOpenAddress.Index));
                    canOpen1Element.SetAttributeValue("fst", "0");
                    canOpen1Element.SetAttributeValue("lst", "0");
                    canOpen1Element.SetAttributeValue("pcl", "SDO");
                    // obc is added only when the first member's address carries an object code, so
                    // documents without object codes get none on the built entry either.
                    if (!string.IsNullOrEmpty(uncompleteArrayElement.Elements[0].CanOpenAddress.ObjectCode))
                    {
                        canOpen1Element.SetAttributeValue("obc", "VAR");
                    }

                    var elementList = new List<XElement>() { canOpen1Element };
                    // The CANopen node stays first in elementList and the first member's Sercos
                    // nodes follow; Skip(1) rewrites only their ref to the new val, since the
                    // CANopen node already has it.
                    if (uncompleteArrayElement.Elements.First().SercosAddress != null)
                    {
                        elementList.Add(uncompleteArrayElement.Elements.First().SercosAddress.SercosElement);
                    }
                    elementList.AddRange(uncompleteArrayElement.Elements.First().AdditionalSercosAddresses.Select(x => x.SercosElement));
                    foreach (var xElement in elementList.Skip(1))
                    {
                        xElement.SetAttributeValue("ref", indexElement.Attribute("val").Value);
                    }

                    uncompleteArrayElement.Elements.Insert(0, new SingleElement(indexElement, elementList));
                    // The built entry takes the FirmwareXmlIndex of the former first member, now
                    // second, so the renumbering at the end places it just before that member,
                    // because sub-index 0 sorts first.
                    uncompleteArrayElement.Elements.First().FirmwareXmlIndex = uncompleteArrayElement.Elements.Skip(1).First().FirmwareXmlIndex;
                }
            }

            // --------------------------------------------------------------------
            // Define missing Record firsl entry

            // find records with invalid first element
            foreach (var uncompleteRecordElement in elements.OfType<RecordElement>().Where(x => x.Elements.Count(y => y.CanOpenAddress?.SubIndex == 0) == 0).Where(x => x.Elements.Count > 0 && x.Elements[0].CanOpenAddress != null).ToList())
            {
                // find start element
                var startElement = elements.OfType<SingleElement>().FirstOrDefault(x => x.CanOpenAddress != null && x.CanOpenAddress.Index == uncompleteRecordElement.Elements[0].CanOpenAddress.Index && x.CanOpenAddress.SubIndex == 0);
                // Same search and build as for arrays; the built Basic differs only in accwri,
                // which is left empty.
                if (startElement != null)
                {
                    // found start element
                    uncompleteRecordElement.Elements.Insert(0, startElement);
                    elements.Remove(startElement);
                }
                else
                {
                    // create new start element
                    var indexElement = new XElement("Basic");
                    indexElement.SetAttributeValue("val", string.Format("0x{0:X4}#00", uncompleteRecordElement.Elements[0].CanOpenAddress.Index));
                    indexElement.SetAttributeValue("typ", "u08");
                    indexElement.SetAttributeValue("dsc", "largest Sub-Index supported");
                    indexElement.SetAttributeValue("def", uncompleteRecordElement.Elements.Last().CanOpenAddress == null ? "" : string.Format("0x{0:X2}", uncompleteRecordElement.Elements.Last().CanOpenAddress.SubIndex) ?? "");
                    indexElement.SetAttributeValue("min", SingleElement.getMinValue("u08"));
                    indexElement.SetAttributeValue("max", SingleElement.getMaxValue("u08"));
                    indexElement.SetAttributeValue("accrea", uncompleteRecordElement.Elements[0].ReadAccessLevel);
                    indexElement.SetAttributeValue("accwri", "");
                    indexElement.SetAttributeValue("blk", uncompleteRecordElement.Elements[0].Block);

                    var canOpen1Element = new XElement("CANopen");
                    canOpen1Element.SetAttributeValue("ref", indexElement.Attribute("val").Value);
                    canOpen1Element.SetAttributeValue("idx", string.Format("0x{0:X4}", uncompleteRecordElement.Elements[0].CanOpenAddress.Index));
                    canOpen1Element.SetAttributeValue("fst", "0");
                    canOpen1Element.SetAttributeValue("lst", "0");
                    canOpen1Element.SetAttributeValue("pcl", "SDO");
                    if (!string.IsNullOrEmpty(uncompleteRecordElement.Elements[0].CanOpenAddress.ObjectCode))
                    {
                        canOpen1Element.SetAttributeValue("obc", "VAR");
                    }

                    var elementList = new List<XElement>() { canOpen1Element };
                    if (uncompleteRecordElement.Elements.First().SercosAddress != null)
                    {
                        elementList.Add(uncompleteRecordElement.Elements.First().SercosAddress.SercosElement);
                    }
                    elementList.AddRange(uncompleteRecordElement.Elements.First().AdditionalSercosAddresses.Select(x => x.SercosElement));
                    foreach (var xElement in elementList.Skip(1))
                    {
                        xElement.SetAttributeValue("ref", indexElement.Attribute("val").Value);
                    }

                    uncompleteRecordElement.Elements.Insert(0, new SingleElement(indexElement, elementList));
                    uncompleteRecordElement.Elements.First().FirmwareXmlIndex = uncompleteRecordElement.Elements.Skip(1).First().FirmwareXmlIndex;
                }
            }
            // --------------------------------------------------------------------
            // Define missing single sub element

            var allSingleElements = GetAllSingleElements(elements);
            // Pairs each flattened single with its additional addresses of sub-index above 0,
            // drops indices where some single already sits at sub-index 0, and groups the rest by
            // index. allSingleElements was flattened before the loop, so singles added here are
            // not counted.
            foreach (var indexGroup in allSingleElements.Where(x => x.AdditionalCanOpenAddresses.Count > 0).SelectMany(x => x.AdditionalCanOpenAddresses.Where(y => y.SubIndex != 0).Select(y => new KeyValuePair<SingleElement, CanOpenAddress>(x, y))).Where(x => allSingleElements.Count(y => y.CanOpenAddress != null && y.CanOpenAddress.Index == x.Value.Index && y.CanOpenAddress.SubIndex == 0) == 0).GroupBy(x => x.Value.Index).ToList())
            {
                // Access level, block and FirmwareXmlIndex come from the single behind the last
                // pair in group order.
                var canOpenElement = indexGroup.Last().Key;
                // def uses the highest additional sub-index in the group: additional addresses
                // 0x2100/1 and 0x2100/3 give def 0x03.
                var lastCanOpenAddress = indexGroup.OrderBy(x => x.Value.SubIndex).Last().Value;
                // create new start element
                var indexElement = new XElement("Basic");
                indexElement.SetAttributeValue("val", string.Format("0x{0:X4}#00", lastCanOpenAddress.Index));
                indexElement.SetAttributeValue("typ", "u08");
                indexElement.SetAttributeValue("dsc", "largest Sub-Index supported");
                indexElement.SetAttributeValue("def", string.Format("0x{0:X2}", lastCanOpenAddress.SubIndex));
                indexElement.SetAttributeValue("min", SingleElement.getMinValue("u08"));
                indexElement.SetAttributeValue("max", SingleElement.getMaxValue("u08"));
                indexElement.SetAttributeValue("accrea", canOpenElement.ReadAccessLevel);
                indexElement.SetAttributeValue("accwri", "");
                indexElement.SetAttributeValue("blk", canOpenElement.Block);

                var canOpen1Element = new XElement("CANopen");
                canOpen1Element.SetAttributeValue("ref", indexElement.Attribute("val").Value);
                canOpen1Element.SetAttributeValue("idx", string.Format("0x{0:X4}", lastCanOpenAddress.Index));
                canOpen1Element.SetAttributeValue("fst", "0");
                canOpen1Element.SetAttributeValue("lst", "0");
                canOpen1Element.SetAttributeValue("pcl", "SDO");
                if (!string.IsNullOrEmpty(lastCanOpenAddress.ObjectCode))
                {
                    canOpen1Element.SetAttributeValue("obc", "VAR");
                }

                var indexSingleElement = new SingleElement(indexElement, new List<XElement>() { canOpen1Element });
                // Unlike the container case there are no Sercos nodes; the new single joins the
                // top level and is placed by the FirmwareXmlIndex it takes over.
                indexSingleElement.FirmwareXmlIndex = canOpenElement.FirmwareXmlIndex;
                elements.Add(indexSingleElement);
            }

            // --------------------------------------------------------------------
            // Set new indices

            var singleElementList = elements.OfType<SingleElement>().ToList();
            // Flattens in array, data-block, record order; OrderBy below is stable, so this order
            // only decides exact ties.
            singleElementList.AddRange(elements.OfType<ArrayElement>().SelectMany(x => x.Elements));
            singleElementList.AddRange(elements.OfType<DataBlockElement>().SelectMany(x => x.Elements));
            singleElementList.AddRange(elements.OfType<RecordElement>().SelectMany(x => x.Elements));

            // The second key is the sub-index, or the FirmwareXmlIndex itself when a member has no
            // address, so a built entry with sub-index 0 precedes the member whose index it took.
            // Example: both at 7 with sub-indices 0 and 1 get consecutive numbers in that order.
            singleElementList = singleElementList.OrderBy(x => x.FirmwareXmlIndex)
                 .ThenBy(x => x.CanOpenAddress != null ? x.CanOpenAddress.SubIndex : x.FirmwareXmlIndex)
                 .ToList();
            // Renumbers densely from 0, closing the gaps left by earlier passes; container
            // elements are not renumbered here.
            for (var i = 0; i < singleElementList.Count; i++)
            {
                singleElementList[i].FirmwareXmlIndex = i;
            }
        }

        /// <summary>
        /// Adds the additional addresses.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        internal static void AddAdditionalAddresses(ref IList<IElement> elements)
        {
            // For every element name used by more than one single, at top level or inside any
            // container, each of those singles receives the CanOpen and Profibus addresses of its
            // namesakes as additional addresses.
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }

            var singleElementList = elements.OfType<SingleElement>().ToList();
            singleElementList.AddRange(elements.OfType<ArrayElement>().SelectMany(x => x.Elements).ToList());
            singleElementList.AddRange(elements.OfType<RecordElement>().SelectMany(x => x.Elements).ToList());
            singleElementList.AddRange(elements.OfType<DataBlockElement>().SelectMany(x => x.Elements).ToList());
            // ToDictionary keys by name with the group itself as value; names that occur once are
            // skipped, so their additional lists are left unchanged here.
            var descriptions = singleElementList.GroupBy(x => x.Name)
                                                .Where(x => x.Count() > 1)
                                                .ToDictionary(x => x.Key);
            foreach (var elementName in descriptions.Keys)
            {
                var canOpenAddresses = descriptions[elementName].Where(x => x.CanOpenAddress != null)
                                                      .Select(x => x.CanOpenAddress)
                                                      .ToList();
                var profibusAddresses = descriptions[elementName].Where(x => x.ProfibusAddress != null)
                                                                 .Select(x => x.ProfibusAddress)
                                                                 .ToList();
                foreach (var singleElement in descriptions[elementName])
                {
                    // An address equal in index and sub-index to the single's own is skipped, so
                    // its own address is not repeated, while a single without an address receives
                    // them all. Example: namesakes at 0x2000/1 and 0x2100/1 plus one without an
                    // address: the first gets 0x2100/1, the second 0x2000/1, the third both.
                    foreach (var canOpenAddress in canOpenAddresses.Where(x => singleElement.CanOpenAddress == null || (x.Index != singleElement.CanOpenAddress.Index || x.SubIndex != singleElement.CanOpenAddress.SubIndex)))
                    {
                        singleElement.AdditionalCanOpenAddresses.Add(canOpenAddress);
                    }
                    // Profibus addresses are compared by slot and index in the same way.
                    foreach (var profibusAddress in profibusAddresses.Where(x => singleElement.ProfibusAddress == null || x.Slot != singleElement.ProfibusAddress.Slot || (x.Index != singleElement.ProfibusAddress.Index)))
                    {
                        singleElement.AdditionalProfibusAddresses.Add(profibusAddress);
                    }
                }
            }
        }

        /// <summary>
        /// Numbers every member element by the document order of Basic val strings, then renumbers
        /// all members densely and sets the containers' own index to 0. Expects the caller to have
        /// rewound the stream.
        /// </summary>
        private static void AddFirmwareXmlIndex(Stream firmwareXmlFileStream, ref List<IElement> elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }
            // prepare source order element list
            var firmwareXmlOrderElementList = XDocument.Load(firmwareXmlFileStream).Descendants("Objects").Descendants("Object").Descendants("Basic")
                .Where(x => x.Attribute("val") != null).Select(x => x.Attribute("val").Value).ToList();

            // set firmwarexml index to all single elements
            foreach (var singleElement in elements.OfType<SingleElement>())
            {
                // IndexOf returns the first occurrence, so Basic nodes that repeat a val share a
                // position; an unmatched val yields -1.
                singleElement.FirmwareXmlIndex = firmwareXmlOrderElementList.IndexOf(singleElement.BasicElement.Attribute("val").Value);
            }


            foreach (var arrayElement in elements.OfType<ArrayElement>())
            {
                foreach (var element in arrayElement.Elements)
                {
                    var datarefIndex = firmwareXmlOrderElementList.IndexOf(element.BasicElement.Attribute("val").Value);
                    // Array members whose val is not found fall back to the position of the
                    // array's own Basic.
                    element.FirmwareXmlIndex = datarefIndex == -1 ? firmwareXmlOrderElementList.IndexOf(arrayElement.BasicElement.Attribute("val").Value) : datarefIndex;
                }
            }
            foreach (var dataBlockElement in elements.OfType<DataBlockElement>())
            {
                foreach (var element in dataBlockElement.Elements)
                {
                    var datarefIndex = firmwareXmlOrderElementList.IndexOf(element.BasicElement.Attribute("val").Value);
                    // Data-block members fall back to the position of the block's first member
                    // instead.
                    element.FirmwareXmlIndex = datarefIndex == -1 ? firmwareXmlOrderElementList.IndexOf(dataBlockElement.Elements[0].BasicElement.Attribute("val").Value) : datarefIndex;
                }
            }
            foreach (var recordElement in elements.OfType<RecordElement>())
            {
                foreach (var element in recordElement.Elements)
                {
                    var datarefIndex = firmwareXmlOrderElementList.IndexOf(element.BasicElement.Attribute("val").Value);
                    // Record members fall back to the position of the record's MainBasicElement.
                    element.FirmwareXmlIndex = datarefIndex == -1 ? firmwareXmlOrderElementList.IndexOf(recordElement.MainBasicElement.Attribute("val").Value) : datarefIndex;
                }
            }

            // sorting, equal firstparsedxmlindex, equal index, then equal subindex
            var singleElementList = elements.OfType<SingleElement>().ToList();
            singleElementList.AddRange(elements.OfType<ArrayElement>().SelectMany(x => x.Elements));
            singleElementList.AddRange(elements.OfType<DataBlockElement>().SelectMany(x => x.Elements));
            singleElementList.AddRange(elements.OfType<RecordElement>().SelectMany(x => x.Elements));
            // Ties on FirmwareXmlIndex, common after the fallbacks, are broken by CanOpen index
            // and then sub-index; members without an address get 1000000 plus their position,
            // which puts them after addressed members at the same position as long as indices stay
            // below that offset. Example: two array members both at 4, with sub-indices 2 and 1,
            // come out as 1 then 2.
            singleElementList = singleElementList.OrderBy(x => x.FirmwareXmlIndex)
                .ThenBy(x => x.CanOpenAddress != null ? x.CanOpenAddress.Index : 1000000 + x.FirmwareXmlIndex)
                .ThenBy(x => x.CanOpenAddress != null ? x.CanOpenAddress.SubIndex : 1000000 + x.FirmwareXmlIndex)
                .ToList();
            // Dense renumbering from 0 replaces the raw document positions.
            for (var i = 0; i < singleElementList.Count; i++)
            {
                singleElementList[i].FirmwareXmlIndex = i;
            }
            // resetting array, data, record elements
            elements.OfType<ArrayElement>().ToList().ForEach(x => { x.FirmwareXmlIndex = 0; });
            // Containers are set to 0, so ordering depends only on the numbers of their members.
            elements.OfType<DataBlockElement>().ToList().ForEach(x => { x.FirmwareXmlIndex = 0; });
            elements.OfType<RecordElement>().ToList().ForEach(x => { x.FirmwareXmlIndex = 0; });
        }

        /// <summary>
        /// Switches elements between array, record and single kinds. If no top-level single has an
        /// obc attribute anywhere under its Object, arrays are reclassified by index through the
        /// exception list; otherwise obc values decide in four passes. Each pass takes its matches
        /// with ToList before removing and re-adding, and the list is re-sorted at the end.
        /// </summary>
        private static void ConvertWrongParsedElements(ref IList<IElement> elements, Stream firmwareXmlFileStream)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }
            // wrong Sercos - IDN and IDN with additional entries
            if (elements.OfType<SingleElement>().FirstOrDefault(x => x.BasicElement.Parent?.Descendants().Any(y => y.Attribute("obc") != null) == true) == null)
            {
                // Read only in the branch without object codes.
                var exceptionListObjectTypeRecordInsteadOfArray = GetExceptionListObjectTypeRecordInsteadOfArray(firmwareXmlFileStream);
                // move some elements to record
                foreach (var wrongArray in elements.OfType<ArrayElement>().Where(x => x.BasicElement.Attribute("val") != null && x.CanOpenIndexAsString != null && exceptionListObjectTypeRecordInsteadOfArray.Contains(x.CanOpenIndexAsString.ToLower())).ToList())
                {
                    // Matches by lower-cased index string, e.g. CanOpenIndexAsString 0x1A00
                    // matches the list entry 0x1a00; the new record is appended and Sort places
                    // it.
                    elements.Remove(wrongArray);
                    elements.Add(new RecordElement(wrongArray));
                }
            }
            // wrong array elements, that are no arrays
            else
            {

                // move array elements with record object code to records
                foreach (var wrongArray in elements.OfType<ArrayElement>().Where(x => x.BasicElement.Parent != null).Where(x => x.BasicElement.Parent.Descendants().Any(y => y.Attribute("obc") != null && y.Attribute("obc").Value == "REC")).ToList())
                {
                    // Arrays with any obc=REC node under their Object become records.
                    elements.Remove(wrongArray);
                    elements.Add(new RecordElement(wrongArray));
                }

                // move record elements to arrays
                foreach (var wrongArray in elements.OfType<RecordElement>().Where(x => x.Elements.Select(y => y.CanOpenAddress).Where(y => y != null && y.CanOpenElement != null).Any(y => y.CanOpenElement.Attribute("obc") != null && y.CanOpenElement.Attribute("obc").Value == "ARR")).ToList())
                {
                    // Records with a member whose CanOpen node has obc=ARR become arrays; this
                    // runs after the previous pass, so records just made from arrays are checked
                    // as well.
                    elements.Remove(wrongArray);
                    elements.Add(new ArrayElement(wrongArray));
                }

                // move wrong record object to array
                foreach (var wrongArray in elements.OfType<SingleElement>().Where(x => x.BasicElement.Parent != null && x.BasicElement.Parent.Descendants().Any(y => y.Attribute("obc") != null && y.Attribute("obc").Value != null && y.Attribute("obc").Value == "ARR")).ToList())
                {
                    // A top-level single whose Object has an obc=ARR node becomes an array built
                    // from that single.
                    elements.Remove(wrongArray);
                    elements.Add(new ArrayElement(wrongArray));
                }

                // move wrong array object to record
                foreach (var wrongRecord in elements.OfType<SingleElement>().Where(x => x.BasicElement.Parent != null && x.BasicElement.Parent.Descendants().Any(y => y.Attribute("obc") != null && y.Attribute("obc").Value != null && y.Attribute("obc").Value == "REC")).ToList())
                {
                    // A top-level single with obc=REC becomes a one-element record; singles having
                    // both ARR and REC nodes were already moved by the pass above.
                    elements.Remove(wrongRecord);
                    elements.Add(new RecordElement(new List<SingleElement>() { wrongRecord }));
                }
            }
            Sort(ref elements);
        }

        /// <summary>
        /// For each entry of NodeIdParameter.NodeIdParameterList, writes its Dfx into the dfx
        /// attribute of the first single at the same CanOpen index and sub-index. Candidates need
        /// an explicit def, no dfx yet and an address, and later singles at the same address are
        /// left alone.
        /// </summary>
        private static void AddNodeIdParameter(ref IList<IElement> elements)
        {
            var allElements = GetAllSingleElements(elements).Where(x => x.BasicElement != null && x.BasicElement.Attribute("def") != null && x.BasicElement.Attribute("dfx") == null && x.CanOpenAddress != null).ToList();
            foreach (var nodeIdPar in NodeIdParameter.NodeIdParameterList)
            {
                var singleElement = allElements.FirstOrDefault(x => x.CanOpenAddress.Index == nodeIdPar.Index && x.CanOpenAddress.SubIndex == nodeIdPar.SubIndex);
                singleElement?.BasicElement.SetAttributeValue("dfx", nodeIdPar.Dfx);
            }
        }

        /// <summary>
        /// Gives each single without def the implicit default for its typ; typ is read without a
        /// check, so every Basic reaching this pass needs one.
        /// </summary>
        private static void AddMissingDefElements(ref IList<IElement> elements)
        {
            foreach (var singleElement in GetAllSingleElements(elements).Where(x => x.BasicElement != null && x.BasicElement.Attribute("def") == null).ToList())
            {
                singleElement.BasicElement.SetAttributeValue("def", SingleElement.getImpliciteDefaultValue(singleElement.BasicElement.Attribute("typ").Value));
            }
        }

        /// <summary>
        /// Same pattern for min, from getMinValue of the typ; skipped entirely when Parse is called
        /// with addMissingMinMaxElements false.
        /// </summary>
        private static void AddMissingMinElements(ref IList<IElement> elements)
        {
            foreach (var singleElement in GetAllSingleElements(elements).Where(x => x.BasicElement != null && x.BasicElement.Attribute("min") == null).ToList())
            {
                singleElement.BasicElement.SetAttributeValue("min", SingleElement.getMinValue(singleElement.BasicElement.Attribute("typ").Value));
            }
        }

        /// <summary>
        /// The max counterpart, using getMaxValue.
        /// </summary>
        private static void AddMissingMaxElements(ref IList<IElement> elements)
        {

            foreach (var singleElement in GetAllSingleElements(elements).Where(x => x.BasicElement != null && x.BasicElement.Attribute("max") == null).ToList())
            {
                singleElement.BasicElement.SetAttributeValue("max", SingleElement.getMaxValue(singleElement.BasicElement.Attribute("typ").Value));
            }
        }

        /// <summary>
        /// Strips one pair of surrounding double quotes from def on chr singles, keeping inner
        /// quotes. Example: a def of "abc" (5 characters) gives a length of 5 - 2 = 3 and
        /// Substring(1, 3) = abc, and a def of two quotes becomes empty.
        /// </summary>
        private static void AddRemoveQuotesInString(ref IList<IElement> elements)
        {
            foreach (var singleElement in GetAllSingleElements(elements).Where(x => x.BasicElement != null && x.BasicElement.Attribute("typ").Value.Equals("chr") && x.BasicElement.Attribute("def") != null).ToList())
            {
                var defString = singleElement.BasicElement.Attribute("def").Value;
                if (defString.StartsWith("\"") && defString.EndsWith("\""))
                {
                    int totallength = defString.Count() - 2 * "\"".Count();
                    string newdefaultvalue = defString.Substring("\"".Count(), totallength);
                    singleElement.BasicElement.SetAttributeValue("def", newdefaultvalue);
                }
            }
        }

        /// <summary>
        /// Flattens the list into top-level singles followed by array, record and data-block
        /// members. The list is new on each call but holds the same element objects, so attribute
        /// changes made through it reach the parsed elements.
        /// </summary>
        public static List<SingleElement> GetAllSingleElements(IList<IElement> elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }

            var allSingleElements = elements.OfType<SingleElement>().ToList();
            allSingleElements.AddRange(elements.OfType<ArrayElement>().SelectMany(x => x.Elements).ToList());
            allSingleElements.AddRange(elements.OfType<RecordElement>().SelectMany(x => x.Elements).ToList());
            allSingleElements.AddRange(elements.OfType<DataBlockElement>().SelectMany(x => x.Elements).ToList());
            return allSingleElements;
        }

        /// <summary>
        /// Stable sort by a single key: the CanOpen index of a container's first member or of a
        /// single, and int.MaxValue for empty containers, entries without an address and any other
        /// IElement type. Because it assigns a new list to the ref argument, callers must pass the
        /// variable they keep using.
        /// </summary>
        private static void Sort(ref IList<IElement> elements)
        {
            elements = elements.OrderBy(
                                                     x =>
                                                         x is DataBlockElement
                                                             ? (x as DataBlockElement).Elements.Count > 0
                                                                   ? ((x as DataBlockElement).Elements[0].CanOpenAddress != null
                                                                          ? (x as DataBlockElement).Elements[0].CanOpenAddress.Index
                                                                          : int.MaxValue)
                                                                   : int.MaxValue
                                                             : x is ArrayElement
                                                                   ? (x as ArrayElement).Elements.Count > 0
                                                                         ? ((x as ArrayElement).Elements[0].CanOpenAddress != null
                                                                                ? (x as ArrayElement).Elements[0].CanOpenAddress.Index
                                                                                : int.MaxValue)
                                                                         : int.MaxValue
                                                                   : x is RecordElement
                                                                         ? (x as RecordElement).Elements.Count > 0
                                                                               ? ((x as RecordElement).Elements[0].CanOpenAddress != null
                                                                                      ? (x as RecordElement).Elements[0].CanOpenAddress.Index
                                                                                      : int.MaxValue)
                                                                               : int.MaxValue
                                                                         : x is SingleElement
                                                                               ? ((x as SingleElement).CanOpenAddress != null
                                                                                      ? (x as SingleElement).CanOpenAddress.Index
                                                                                      : int.MaxValue)
                                                                               : int.MaxValue).ToList();
        }


        /// <summary>
        /// Finds the first Basic with val ideobj and a dsc attribute and checks whether the first
        /// or second space-separated word of dsc is VendorId. Example: dsc "VendorId x" gives 0, "x
        /// VendorId" gives 1, and anything else, or no such Basic, gives -1. The stream is rewound
        /// before and after loading.
        /// </summary>
        private static void InitDscOffset(Stream firmwareXmlFileStream)
        {
            if (firmwareXmlFileStream == null)
            {
                throw new ArgumentNullException("firmwareXmlFileStream");
            }

            firmwareXmlFileStream.Position = 0;
            var idObject = XDocument.Load(firmwareXmlFileStream)
                                    .Descendants("Objects")
                                    .Descendants("Object")
                                    .Descendants("Basic")
                                    .FirstOrDefault(
                                        x =>
                                        x.Attribute("val") != null && x.Attribute("val").Value == "ideobj" &&
                                        x.Attribute("dsc") != null);
            firmwareXmlFileStream.Position = 0;
            if (idObject == null)
            {
                DscOffset = -1;
            }
            else
            {
                // Split keeps empty entries, so a leading space makes the first word empty and
                // moves VendorId to position 1.
                var dscList = idObject.Attribute("dsc").Value.Split(new[] { ' ' }).ToList();
                if (dscList[0].Equals("VendorId"))
                {
                    DscOffset = 0;
                }
                else if (dscList.Count >= 2 && dscList[1].Equals("VendorId"))
                {
                    DscOffset = 1;
                }
                else
                {
                    DscOffset = -1;
                }
            }
        }

        /// <summary>
        /// Reads index strings from the List whose listName is
        /// ExceptionListObjectTypeRecordInsteadOfArray, split by its separator attribute or a
        /// single space; when that list is missing or yields no entries, the built-in set is used.
        /// Every entry is lower-cased for the comparison in ConvertWrongParsedElements.
        /// </summary>
        private static List<string> GetExceptionListObjectTypeRecordInsteadOfArray(Stream firmwareXmlFileStream)
        {
            if (firmwareXmlFileStream == null)
            {
                throw new ArgumentNullException("firmwareXmlFileStream");
            }

            var exceptionList = new List<string>();
            firmwareXmlFileStream.Position = 0;
            var strangeArrayRecordTypeListXElement = XDocument.Load(firmwareXmlFileStream)
                                                              .Descendants("Div")
                                                              .Descendants("Lists")
                                                              .Descendants("List")
                                                              .FirstOrDefault(
                                                                  x =>
                                                                  x.Attribute("listName") != null && x.Attribute("listName").Value == "ExceptionListObjectTypeRecordInsteadOfArray");
            firmwareXmlFileStream.Position = 0;
            if (strangeArrayRecordTypeListXElement != null)
            {
                var splitString = " ";
                if (strangeArrayRecordTypeListXElement.Attribute("separator") != null)
                {
                    splitString = strangeArrayRecordTypeListXElement.Attribute("separator").Value;
                }
                // RemoveEmptyEntries drops blanks from repeated separators, but entries are not
                // trimmed, so other whitespace such as line breaks stays part of an entry.
                exceptionList.AddRange(strangeArrayRecordTypeListXElement.Value
                    .Split(new[] { splitString }, StringSplitOptions.RemoveEmptyEntries).ToList());
            }
            if (!exceptionList.Any())
            {
                exceptionList = new List<string> { "0x1018", "0x1600", "0x1A00", "0x32B6", "0x32B8", "0x32C3", "0x32C4", "0x32C5", "0x32E0", "0x3407" };
            }
            exceptionList = exceptionList.ConvertAll(d => d.ToLower());
            return exceptionList;
        }

        /// <summary>
        /// Retypes singles whose val starts with one of the listed names to m16, m16m32 or mal,
        /// unless they already report IsMappable; public, and also the last step of Parse.
        /// </summary>
        public static void CorrectMappableElements(ref IList<IElement> elements)
        {
            List<SingleElement> allSingleElements = GetAllSingleElements(elements);
            List<string> m16List = new List<string>() { "cmnsplsetpar", "curset1par", "cursetpar", "curval1par", "curval2par", 
                                                          "flwfdbpar", "flwvalpar", "pltsplsetpar", "pltsplvalpar", "prosigpar[]",
                                                          "prsactpar","prsctloutsetpar", "pwmset1par", "pwmset2par", "qflwctloutsetpar",
                                                          "splpar", "splveldempar", "splvelvalpar", "stgsplvalpar", "trjnewpar", 
                                                          "tstpar", "velpar" , "vlvtrdpar", "vlvtrdpar_1", "vlvtrdpar_2", "vlvtrdpar_3", 
                                                          "vlvtrdpar_4", "vlvtrdpar_5", "vlvtrdpar_6", "vlvtrdpar_7", "vlvtrdpar_8" };
            List<string> m16m32List = new List<string>() { "da0par", "da1par", "di0par", "di1par", "drvtrdpar", "drvtrdpar_1", "drvtrdpar_2", 
                                                            "drvtrdpar_3", "drvtrdpar_4", "drvtrdpar_5", "drvtrdpar_6", "drvtrdpar_7", 
                                                            "drvtrdpar_8", "flwpar", "flwsetpar", "pospar", "prsffwpar[]", "prsintprlpar", 
                                                            "prspar", "prssetpar", "qpar", "qsetpar" };
            List<string> malList = new List<string>() { "dlgpar[]", "locpdrmap[]", "locpdtmap[]", "locrempar", "pdrmap[]", 
                                                         "pdtmap[]", "prsmdlcorpar", "trgpar", "utlavepar[]" };
            // The lists run in the order m16, m16m32, mal; an element retyped by an earlier list
            // is skipped by later ones only if IsMappable then reports true.
            CorrectMappableTyp(m16List, allSingleElements, "m16");
            CorrectMappableTyp(m16m32List, allSingleElements, "m16m32");
            CorrectMappableTyp(malList, allSingleElements, "mal");
        }

        private static void CorrectMappableTyp(List<string> mappableList, List<SingleElement> allSingleElements, string mappableTyp)
        {
            foreach (var memoryName in mappableList)
            {
                // A name ending in [] is searched as its base plus [, so prosigpar[] matches
                // prosigpar[3] but not prosigparx; other names match by prefix, so velpar also
                // matches velpar_2.
                string[] nameParts = memoryName.Split(new[] { '[' });
                var seachchString = nameParts[0];
                if(nameParts.Length > 1)
                    seachchString = seachchString + "[";

                // Every candidate Basic needs val and typ; typ is changed in place, after Parse
                // has already derived min and max from the old typ.
                foreach (var singleElement in allSingleElements.Where(x => x.BasicElement != null && x.BasicElement.Attribute("val").Value.StartsWith(seachchString) && !x.IsMappable).ToList())
                {
                    singleElement.BasicElement.Attribute("typ").SetValue(mappableTyp);
                }
            }
        }
        /// <summary>
        /// Per-name attribute overrides used by CorrectAttributes: a min of 0x00000001 for four u32
        /// parameters, written only when min is absent.
        /// </summary>
        private static readonly List<MINMAXVALUES> AttributeCorrectionList = new List<MINMAXVALUES>
                                                                                            {
                                                                                                new MINMAXVALUES("spldemfct", "u32", "min", "0x00000001", true),
                                                                                                new MINMAXVALUES("prsdemfct", "u32", "min", "0x00000001", true),
                                                                                                new MINMAXVALUES("flwdemfct", "u32", "min", "0x00000001", true),
                                                                                                new MINMAXVALUES("spldirfct", "u32", "min", "0x00000001", true),
                                                                                            };
        /// <summary>
        /// Holds one correction: the name to match, the required typ, the attribute to write, its
        /// value, and whether an existing attribute is kept.
        /// </summary>
        internal struct MINMAXVALUES
        {
            internal string shortName;
            internal string type;
            internal string attribute;
            internal string value;
            internal bool setOnlyIfNotExisting;

            internal MINMAXVALUES(string shortName, string type, string attribute, string value, bool setOnlyIfNotExisting)
            {
                this.shortName = shortName;
                this.type = type;
                this.attribute = attribute;
                this.value = value;
                this.setOnlyIfNotExisting = setOnlyIfNotExisting;
            }
        }

        /// <summary>
        /// Applies AttributeCorrectionList to matching singles; running before the min/max fill in
        /// Parse is what lets corrections with setOnlyIfNotExisting take effect. Example: spldemfct
        /// with typ u32 and no min gets min 0x00000001, while with typ u16, or with a min already
        /// present, it is left as is.
        /// </summary>
        private static void CorrectAttributes(ref IList<IElement> elements)
        {
            // Candidates are chosen by an exact, case-sensitive name match; the inner check then
            // also requires the typ, compared ignoring case.
            foreach (var singleElement in GetAllSingleElements(elements).Where(x => x.BasicElement != null && AttributeCorrectionList.Any(y => x.Name.Equals(y.shortName))).ToList())
            {
                foreach (var attributeCorrection in AttributeCorrectionList)
                {
                    if (attributeCorrection.shortName.Equals(singleElement.Name, StringComparison.OrdinalIgnoreCase)
                        && attributeCorrection.type.Equals(singleElement.BasicElement.Attribute("typ").Value, StringComparison.OrdinalIgnoreCase))
                    {
                        // With setOnlyIfNotExisting false, the value overwrites an existing
                        // attribute.
                        if (!attributeCorrection.setOnlyIfNotExisting || singleElement.BasicElement.Attribute(attributeCorrection.attribute) == null)
                        {
                            singleElement.BasicElement.SetAttributeValue(attributeCorrection.attribute, attributeCorrection.value);
                        }
                    }
                }
            }
        }

    }
}
