/*
 * Builds and refreshes a device shell's parameter list from a firmware XML description, then
 * decorates it. EnsureDeviceParameterList drives the rebuild in three stages. It flags every
 * existing parameter as not found, lets CreateDeviceParameterListFromFirmwareXml reuse or create
 * one parameter per element (first for the firmware XML, then for an XML file embedded in the
 * assembly), and removes whatever was not found again. It then runs the later steps in a fixed
 * order: address links, numbered precondition copies, influence links, value notations,
 * increments, units, and finally a fault reaction table read from the parsed elements. The shell's
 * list is the shared state throughout: top-level parameters are matched to elements by CANopen
 * address, array members by internal name, and the later steps mostly find parameters by exact
 * internal name. UpdateDeviceParameterList is a separate entry point that narrows the fault
 * reaction enumerations to the current value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Valrolor.FirmwareXmlParser;
using Valrolor.Common;
using System.Threading;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    /// <summary>
    /// Holds no fields of its own. Everything it builds or changes lives in the IDeviceShell passed
    /// to each call and in the parameter objects reached through that shell's list, so the same
    /// shell can be rebuilt again and each call starts from whatever that list already holds.
    /// </summary>
    internal static class DeviceParameterFactory
    {
        /// <summary>
        /// Builds "name[0]" through "name[maxSubindex - 1]". Zero or a negative count gives an
        /// empty list.
        /// </summary>
        private static List<string> ShortNameList(string shortName, int maxSubindex)
        {
            var shortNames = new List<string>();
            for (var i = 0; i < maxSubindex; i++)
            {
                // With shortName "led" and maxSubindex 2 the result is "led[0]" and "led[1]", the
                // same bracketed form used by names such as "evtena[0]" and "faurea[0]" elsewhere
                // in this class.
                shortNames.Add(shortName + "[" + i + "]");
            }
            return shortNames;
        }

        #region Public Methods



        /// <summary>
        /// Rebuilds the parameter list of the shell from the firmware XML, either as a string or as
        /// an already open stream. The stream takes precedence. Existing parameters are reused
        /// where their CANopen address matches, and the rest are removed. The method reports
        /// progress from 5 to 100, and its output maps each fault reaction mask to a description.
        /// </summary>
        public static void EnsureDeviceParameterList(IDeviceShell deviceShell, string firmwareXml, out SortedDictionary<int, string> faultReactionDescriptions, Action<decimal> progressChangedAction, MemoryStream firmwareXmlStream = null)
        {
            // Change notifications stay off while the list is rebuilt. They are switched back on
            // only at the end of this method, so an exception before that point leaves them off.
            deviceShell.DeviceParameterList.RaiseCollectionChangedEvent = false;

            // Every existing parameter starts as not found. EnsureDeviceParameter and
            // ReInitializeArrayDeviceParameter set the flag again for anything the XML still
            // describes, so the leftovers can be removed further down.
            deviceShell.DeviceParameterList.GetAll().ToList().ForEach(x => x.IsFoundInXml = false);

            // Receives the parsed firmware elements through the out parameter of the parse call.
            // This list is read again at the end of the method for the fault reaction table, after
            // all parameter steps have run.
            IList<IElement> elements;
            // When a stream is supplied the firmwareXml string is not read at all, so it may be
            // null in that case. The stream is not wrapped in a using block here; it is left open
            // after parsing and stays owned by the caller.
            if (firmwareXmlStream != null)
            {
                // The returned list of parameters is ignored. Everything the parse creates or
                // reuses is already placed in the shell's parameter list or inside arrays held by
                // it, and the later steps read from there.
                CreateDeviceParameterListFromFirmwareXml(deviceShell, progressChangedAction, firmwareXmlStream, out elements);
            }
            else
            {
                // The string is encoded as UTF-16 because the parser reads only from a stream. The
                // stream lives only for the parse call.
                using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(firmwareXml)))
                {
                    // In this branch firmwareXml must not be null, because Encoding.GetBytes
                    // throws on a null string. By the time it throws, every parameter has already
                    // been flagged as not found and notifications are already off.
                    CreateDeviceParameterListFromFirmwareXml(deviceShell, progressChangedAction, stream, out elements);
                }
            }

            // The internal parameters are loaded after the firmware XML and before the removal
            // pass. They are then flagged as found and survive it.
            CreateInternalDeviceParameter(deviceShell);

            // The removal order matters. Children that were not found are taken out first, which
            // can leave their parent arrays empty. Those empty arrays are removed by the last of
            // the three passes.
            deviceShell.DeviceParameterList.GetAll().Where(x => x.IsFoundInXml == false).ToList().ForEach(x => Remove(deviceShell, x));
            // This pass goes by SingleElement rather than by the found flag. EnsureDeviceParameter
            // and ReInitializeArrayDeviceParameter both assign an element to what they keep, so
            // any parameter still without one at this point is removed even if its flag says
            // found.
            deviceShell.DeviceParameterList.GetAll().Where(x => x.SingleElement == null).ToList().ForEach(x => Remove(deviceShell, x));
            // This removes arrays whose children were all removed by the two passes above.
            deviceShell.DeviceParameterList.OfType<ArrayDeviceParameter>().Where(x => !x.ChildDeviceParameterList.Any()).ToList().ForEach(x => deviceShell.DeviceParameterList.Remove(x));

            // Progress jumps from the 60 reported before the data block pass straight to 80. The
            // internal XML parse in between runs with an empty progress callback and so reports
            // nothing.
            progressChangedAction.Invoke(80);
            // Links are attached only after the removals above. Parameters dropped from the list
            // therefore get no value handlers.
            EntangleAdditionalAddresses(deviceShell);

            // The values 85 and 90 only mark boundaries between the decoration steps. None of the
            // steps called below reports progress itself, so a step that waits on a device read
            // shows no movement until it returns.
            progressChangedAction.Invoke(85);
            // Copies such as "trdprsmax_1" or "faudsc_0" are created here. This must run before
            // AddValueNotations, AddUnits and AddInfluencedDeviceParameter, whose name lists refer
            // to these suffixed copies.
            AddPreConditionDeviceParameter(deviceShell);

            progressChangedAction.Invoke(90);
            // Influence links are registered after the numbered copies exist, which is why the
            // data block links can find names such as "drvtrdofs_3". Running this before
            // AddPreConditionDeviceParameter would skip every suffixed name, because missing names
            // are filtered out there.
            AddInfluencedDeviceParameter(deviceShell);
            // Most steps inside AddValueNotations take off a notation of the same type before
            // adding a new one. As a result, enumeration, bit, check box, toggle, fraction, analog
            // and reference notations on reused parameters are replaced rather than stacked when
            // this method runs again on the same shell.
            AddValueNotations(deviceShell);
            // Increments and units are plain property assignments driven by exact internal names.
            // They run after the copies are made, so the names they look for, including suffixed
            // ones such as "prsref_3", already exist.
            AddValueIncrements(deviceShell);
            AddUnits(deviceShell);

            // A new dictionary is created on every call and keyed by the parsed default value. It
            // is returned empty when no element qualifies or when the element list is null.
            faultReactionDescriptions = new SortedDictionary<int, string>();

            // The scan works on the parsed elements, not on the parameter list, so a fault
            // reaction element still yields a description even when its parameter was removed by
            // one of the passes above.
            if (elements != null)
            {
                // Fault reactions are taken from top-level single elements and from members of
                // array elements whose name starts with "FAU". Members of record and data block
                // elements are not scanned.
                var faultReactionElements = elements.OfType<SingleElement>().Where(x => x.Name != null && x.Name.StartsWith("FAU"));
                // SelectMany flattens the members of every array element, and only members whose
                // own name starts with "FAU" are kept. The name of the array element itself plays
                // no part here.
                var faultReactionElementsInArrays = elements.OfType<ArrayElement>().SelectMany(x => x.Elements).Where(x => x.Name != null && x.Name.StartsWith("FAU"));
                // OrderBy is a stable sort, so elements with equal default values keep their found
                // order: all matching top-level single elements first, then array members. That
                // order decides which description survives the duplicate-mask check below. The
                // int.Parse in the key runs when the loop starts enumerating, not on this line.
                var allFaultReactionElements = faultReactionElements.Concat(faultReactionElementsInArrays).OrderBy(x => int.Parse(x.DefaultValue));

                // Counts accepted descriptions per ParameterName template, so each template is
                // numbered from 0 on its own. For example, two templates "A %d" and "B %d" each
                // start at 0, however their masks interleave.
                var faultReactionElementParameterNameList = new List<string>();

                foreach (var faultReactionElement in allFaultReactionElements)
                {
                    // The "%d" placeholder is replaced by how many fault reactions with the same
                    // ParameterName were already accepted. Elements with names "Fault %d" and
                    // default values "1", "2" and "4" become "Fault 0", "Fault 1" and "Fault 2".
                    // The order comes from sorting the DefaultValue numbers, so "2" sorts
                    // before "16".
                    var description = faultReactionElement.ParameterName.Replace("%d", faultReactionElementParameterNameList.Count(x => x == faultReactionElement.ParameterName).ToString());

                    // int.Parse throws when a "FAU" element has a default value that is null or
                    // not a decimal integer, and that aborts the whole rebuild.
                    var faultReactionMask = int.Parse(faultReactionElement.DefaultValue);
                    // A mask that is already present keeps its first description. The skipped
                    // element is not added to the name list, so the "%d" numbering continues
                    // without a gap.
                    if (!faultReactionDescriptions.ContainsKey(faultReactionMask))
                    {
                        faultReactionDescriptions.Add(faultReactionMask, description);
                        faultReactionElementParameterNameList.Add(faultReactionElement.ParameterName);
                    }
                }
            }

            // Notifications are switched back on only after every decoration step, so collection
            // listeners are not told about each intermediate add or remove made during the
            // rebuild.
            deviceShell.DeviceParameterList.RaiseCollectionChangedEvent = true;
            // 100 is reported only when the whole method succeeds. An exception anywhere above
            // leaves the last reported value, such as 80 or 90, as the final progress the caller
            // sees.
            progressChangedAction.Invoke(100);
        }
        #endregion Public Methods



        #region Private Methods

        /// <summary>
        /// Parses the stream and ensures parameters for single, record, array and data block
        /// elements, in that order, reporting progress from 5 to 60. The returned list holds every
        /// single-element parameter, but only arrays that were newly added. Arrays merged into
        /// existing ones are left out.
        /// </summary>
        private static IEnumerable<IDeviceParameter> CreateDeviceParameterListFromFirmwareXml(
    IDeviceShell deviceShell, Action<decimal> progressChangedAction, Stream stream, out IList<IElement> elements)
        {
            // Collects what this parse produced. CreateInternalDeviceParameter uses the result to
            // flag internal parameters, while EnsureDeviceParameterList discards it.
            var deviceParameterList = new List<IDeviceParameter>();

            progressChangedAction.Invoke(5);
            // The measurement object is disposed when this block ends, so the span it covers is
            // the Parser.Parse call alone and not the parameter building that follows.
            using (new TimeMeasurement($"{nameof(DeviceParameterFactory)} - Parse firmware xml"))
            {
                // The element list is also passed out to the caller, which reads the fault
                // reaction elements from it.
                elements = Parser.Parse(stream, true);
            }

            // Single elements are taken first, then records, arrays and data blocks. Each group is
            // pulled from the same parsed list with OfType and materialised once before its loop
            // runs.
            var singleElements = elements.OfType<SingleElement>().ToList();
            foreach (var singleElement in singleElements)
            {
                // A parameter reused by CANopen address keeps its object, so its current value and
                // any event handlers attached during an earlier load stay in place. Only its
                // element, name and addresses are refreshed.
                var deviceParameter = EnsureDeviceParameter(
                    deviceShell, singleElement, deviceShell.DeviceParameterList);
                // Every single element adds its parameter to the returned list, reused or new.
                // This is why CreateInternalDeviceParameter also flags reused top-level
                // parameters.
                deviceParameterList.Add(deviceParameter);
            }

            // 20 marks the end of the single elements. The array-like groups then report 40 and 60
            // between them, and the data blocks finish without a report of their own.
            progressChangedAction.Invoke(20);
            // Record and array elements are handled by the same steps. Each becomes one
            // ArrayDeviceParameter whose children are the element's members, and it is merged into
            // an earlier array when one is found.
            var recordElements = elements.OfType<RecordElement>().ToList();
            foreach (var recordElement in recordElements)
            {
                // A fresh array is always built first. If any child turns out to belong to an
                // array from an earlier load, that array is kept and the fresh one is merged into
                // it.
                var arrayDeviceParameter = new ArrayDeviceParameter(deviceShell);

                // Stays null unless at least one child was reused from an existing array. A record
                // whose members are all new therefore produces a brand new array.
                ArrayDeviceParameter existingArrayDeviceParameter = null;
                recordElement.Elements.ToList().ForEach(
                    x =>
                    {
                        // EnsureDeviceParameter takes a reused child off the shell's top-level
                        // list before placing it in the fresh array, so a parameter that was
                        // top-level on an earlier load does not also stay there.
                        var deviceParameter = EnsureDeviceParameter(
                            deviceShell, x, arrayDeviceParameter.ChildDeviceParameterList);
                        // The first child that already had a parent determines which existing
                        // array is reused.
                        existingArrayDeviceParameter = existingArrayDeviceParameter ?? deviceParameter.ParentArrayDeviceParameter;
                        // Children point to the fresh array only until
                        // ReInitializeArrayDeviceParameter moves them back to the existing one.
                        deviceParameter.ParentArrayDeviceParameter = arrayDeviceParameter;
                    });

                // With no earlier array to merge into, the fresh array becomes permanent. The
                // parent pointers set on each child in the loop above already point at it, so
                // nothing needs correcting.
                if (existingArrayDeviceParameter == null)
                {
                    deviceShell.DeviceParameterList.Add(arrayDeviceParameter);
                    deviceParameterList.Add(arrayDeviceParameter);
                }
                else
                {
                    // The merge keeps the earlier array object and discards the fresh one, so any
                    // code already holding the earlier array keeps seeing its current children
                    // after the rebuild.
                    ReInitializeArrayDeviceParameter(deviceShell, arrayDeviceParameter, existingArrayDeviceParameter);
                }
            }

            progressChangedAction.Invoke(40);
            // Array elements follow exactly the pattern of the record loop above. The two loops
            // differ only in the element type they select from the parsed list.
            var arrayElements = elements.OfType<ArrayElement>().ToList();
            foreach (var arrayElement in arrayElements)
            {
                var arrayDeviceParameter = new ArrayDeviceParameter(deviceShell);

                ArrayDeviceParameter existingArrayDeviceParameter = null;
                arrayElement.Elements.ToList()
                            .ForEach(x =>
                            {
                                var deviceParameter = EnsureDeviceParameter(
                                    deviceShell, x, arrayDeviceParameter.ChildDeviceParameterList);
                                existingArrayDeviceParameter = existingArrayDeviceParameter ?? deviceParameter.ParentArrayDeviceParameter;
                                deviceParameter.ParentArrayDeviceParameter = arrayDeviceParameter;
                            });

                if (existingArrayDeviceParameter == null)
                {
                    deviceShell.DeviceParameterList.Add(arrayDeviceParameter);
                    deviceParameterList.Add(arrayDeviceParameter);
                }
                else
                {
                    ReInitializeArrayDeviceParameter(deviceShell, arrayDeviceParameter, existingArrayDeviceParameter);
                }
            }

            // 60 is the last progress value reported by this method and is sent before the data
            // blocks. When the method is called for the embedded internal XML, the reports go to
            // an empty callback.
            progressChangedAction.Invoke(60);
            // Each data block element must contain at least one element, because First throws on
            // an empty sequence. That first element becomes the block parameter, and its data type
            // string must be one the data block factory knows.
            var dataBlockElements = elements.OfType<DataBlockElement>().ToList();
            foreach (var dataBlockElement in dataBlockElements)
            {
                // Each data block gets its own fresh array. Its child list receives the block
                // parameter first and then one child for each remaining element.
                var arrayDeviceParameter = new ArrayDeviceParameter(deviceShell);

                ArrayDeviceParameter existingArrayDeviceParameter = null;
                // The first element of a data block is the block value itself and must produce an
                // IntegerDataBlockDeviceParameter. The remaining elements become the per-entry
                // children.
                var dataBlockDeviceParameter = EnsureDeviceParameter(
                    deviceShell, dataBlockElement.Elements.First(), arrayDeviceParameter.ChildDeviceParameterList, true) as IntegerDataBlockDeviceParameter;
                // The block parameter's old parent is taken first and is never replaced by the ??
                // below. So when the block parameter came from an earlier array, that array is the
                // one reused, even if an entry points elsewhere.
                existingArrayDeviceParameter = dataBlockDeviceParameter.ParentArrayDeviceParameter;
                dataBlockDeviceParameter.ParentArrayDeviceParameter = arrayDeviceParameter;
                // Skip(1) leaves only the entries. A block with a single element produces an array
                // holding just the block parameter, with no entries to synchronise.
                dataBlockElement.Elements.Skip(1).ToList()
                            .ForEach(x =>
                            {
                                var deviceParameter = EnsureDeviceParameter(
                                    deviceShell, x, arrayDeviceParameter.ChildDeviceParameterList);
                                existingArrayDeviceParameter = existingArrayDeviceParameter ?? deviceParameter.ParentArrayDeviceParameter;
                                deviceParameter.ParentArrayDeviceParameter = arrayDeviceParameter;
                            });

                if (existingArrayDeviceParameter == null)
                {
                    deviceShell.DeviceParameterList.Add(arrayDeviceParameter);
                    deviceParameterList.Add(arrayDeviceParameter);
                }
                else
                {
                    ReInitializeArrayDeviceParameter(deviceShell, arrayDeviceParameter, existingArrayDeviceParameter);
                }

                // This runs after the parent array is fixed, because the handlers reach the
                // children through ParentArrayDeviceParameter.
                EntangleDataBlockDeviceParameterValues(dataBlockDeviceParameter);
            }

            // Array children are not listed separately. Callers that need them walk the returned
            // arrays, as MarkAsInternal does recursively.
            return deviceParameterList;
        }

        /// <summary>
        /// Flags the parameters and, recursively, all children of arrays as internal. Entries that
        /// are neither arrays nor DeviceParameter are skipped.
        /// </summary>
        private static void MarkAsInternal(IEnumerable<IDeviceParameter> deviceParameterList)
        {
            // Only what the returned list reaches is flagged. Arrays merged into an earlier array
            // are not returned, so their children keep whatever IsInternal value they had from the
            // earlier load. IsInternal is never set back to false here.
            foreach(var deviceParameter in deviceParameterList)
            {
                var arrayDeviceParameter = deviceParameter as ArrayDeviceParameter;
                if (arrayDeviceParameter != null)
                {
                    arrayDeviceParameter.IsInternal = true;
                    // The array and its children are both flagged, and the recursion follows
                    // nested arrays to any depth.
                    MarkAsInternal(arrayDeviceParameter.ChildDeviceParameterList);
                }
                else
                {
                    var intDeviceParameter = deviceParameter as DeviceParameter;
                    if (intDeviceParameter != null)
                    {
                        intDeviceParameter.IsInternal = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same build pipeline on an XML file embedded in this assembly and flags the
        /// result as internal. Because it goes through EnsureDeviceParameter, an internal element
        /// whose CANopen address matches a firmware parameter reuses that same object, which is
        /// then flagged internal as well. GetManifestResourceStream returns null if the fixed
        /// resource name is not found in the assembly.
        /// </summary>
        static void CreateInternalDeviceParameter(IDeviceShell deviceShell)
        {
            using (var stream = typeof(DeviceParameterFactory).Assembly.GetManifestResourceStream("Valrolor.ValveAndPumpConfigurationSoftware.Devices.Resources._Internal.xml"))
            {
                // Progress is not reported for the embedded file, and its element list is
                // discarded, so its fault reactions are not collected.
                MarkAsInternal(CreateDeviceParameterListFromFirmwareXml(deviceShell, x => { }, stream, out _));
            }
        }

        /// <summary>
        /// Merges a freshly parsed array into the array from an earlier load, matching children by
        /// InternalName. Matched children take the new XML element. New children are appended. Old
        /// children with no match are removed and dropped from both caches.
        /// </summary>
        private static void ReInitializeArrayDeviceParameter(IDeviceShell deviceShell, ArrayDeviceParameter newArrayDeviceParameter, ArrayDeviceParameter existingArrayDeviceParameter)
        {
            // Snapshot of the old children that have not yet been matched. Each match removes its
            // entry, so whatever is left when the loop ends is exactly the set of old children
            // with no counterpart in the new XML.
            var existingChildDeviceParameterList = existingArrayDeviceParameter.ChildDeviceParameterList.OfType<DeviceParameter>().ToList();
            // Matching is by InternalName, not by address, so an old child is reused even if its
            // CANopen address changed between loads, as long as its name stayed the same. Children
            // that are not DeviceParameter take no part.
            newArrayDeviceParameter.ChildDeviceParameterList.OfType<DeviceParameter>().ToList().ForEach(
                y =>
                {
                    // FirstOrDefault takes the first old child with that name. If two old children
                    // share a name, the later one is never matched and is removed with the
                    // leftovers.
                    var existingChildDeviceParameter = existingChildDeviceParameterList.FirstOrDefault(z => z.InternalName == y.InternalName);
                    if (existingChildDeviceParameter != null)
                    {
                        // Setting the flag keeps a matched child from being removed by the
                        // not-found pass.
                        existingChildDeviceParameter.IsFoundInXml = true;
                        // Only the element and the parent are carried over. The matched old child
                        // keeps its own address objects, and the new child object is dropped
                        // together with any value it held.
                        existingChildDeviceParameter.SingleElement = y.SingleElement;
                        // When the address lookup reused the old child, y and the matched child
                        // are the same object, and the caller has just pointed it at the fresh
                        // array. This line puts it back under the array that is kept.
                        existingChildDeviceParameter.ParentArrayDeviceParameter = existingArrayDeviceParameter;
                        existingChildDeviceParameterList.Remove(existingChildDeviceParameter);
                        // The dropped new child may stand in the shell list's search cache under this name.
                        deviceShell.DeviceParameterList.ClearCache(y);
                    }
                    else
                    {
                        // Unmatched new children join the kept array. The fresh array still lists
                        // them, but it is thrown away when this method returns, so in the end they
                        // have one parent.
                        existingArrayDeviceParameter.ChildDeviceParameterList.Add(y);
                        y.ParentArrayDeviceParameter = existingArrayDeviceParameter;
                    }
                });

            existingChildDeviceParameterList.ForEach(
                y =>
                {
                    existingArrayDeviceParameter.ChildDeviceParameterList.Remove(y);
                    existingArrayDeviceParameter.ChildDeviceParameterList.ClearCache(y);
                    // The child's own shell is used here. Every parameter built by this class is
                    // constructed with the shell passed in, so for those it is the same shell as
                    // deviceShell.
                    y.DeviceShell.DeviceParameterList.ClearCache(y);
                });

            // The fresh array is only a temporary container and must not remain in the shell list.
            if (deviceShell.DeviceParameterList.Contains(newArrayDeviceParameter))
            {
                deviceShell.DeviceParameterList.Remove(newArrayDeviceParameter);
            }
        }

        /// <summary>
        /// A child is removed from its parent array, and the parent itself goes once it has no
        /// children left. A top-level parameter is removed from the shell list and its cache entry
        /// is cleared.
        /// </summary>
        private static void Remove(IDeviceShell deviceShell, DeviceParameter deviceParameter)
        {
            // The parent pointer alone decides the branch, so a child is removed from its array
            // even if that array is no longer in the shell list.
            if (deviceParameter.ParentArrayDeviceParameter != null)
            {
                deviceParameter.ParentArrayDeviceParameter.ChildDeviceParameterList.Remove(deviceParameter);

                // Removing the last child also removes the parent array from the shell list, so
                // arrays emptied through this method need no extra pass. The final pass in
                // EnsureDeviceParameterList covers arrays emptied elsewhere, such as by
                // ReInitializeArrayDeviceParameter.
                if (!deviceParameter.ParentArrayDeviceParameter.ChildDeviceParameterList.Any())
                {
                    deviceShell.DeviceParameterList.Remove(deviceParameter.ParentArrayDeviceParameter);
                }
            }
            else
            {
                deviceShell.DeviceParameterList.Remove(deviceParameter);
                deviceShell.DeviceParameterList.ClearCache(deviceParameter);
            }
        }

        /// <summary>
        /// For every "faurea[...]" parameter, value 127 is the only option while 127 is selected,
        /// and otherwise it is excluded. The removed options are not added back here, so the set
        /// follows the value at the time of this call. With a Div list of 0, 1, 2, 3 and 127 and a
        /// value of 2, the options become 0, 1, 2 and 3.
        /// </summary>
        public static void UpdateDeviceParameterList(IDeviceShell deviceShell)
        {
            // The prefix "faurea[" restricts this to array members; a parameter named plain
            // "faurea" is never touched. Members without an enumeration notation are passed over.
            deviceShell.DeviceParameterList.GetAll().OfType<IntegerDeviceParameter>().Where(x => x.InternalName.StartsWith("faurea[")).ToList().ForEach(
                x =>
                {
                    // Only the first enumeration notation is narrowed. AddValueNotations takes off
                    // any existing enumeration before adding one, so a parameter normally has just
                    // one.
                    var enumerationValueNotation = x.ValueNotations.OfType<EnumerationValueNotation>().FirstOrDefault();
                    if (enumerationValueNotation != null)
                    {
                        // ToList collects the matches first, so the removal does not happen while
                        // Values is being enumerated. Worked trace: starting from 0, 1, 2, 3 and
                        // 127 with value 127, only 127 remains. If the value later becomes 2 and
                        // this runs again, 127 is removed as well, and no option is left until the
                        // list is rebuilt.
                        enumerationValueNotation.Values.Where(y => (x.Value == 127 && y.Value != 127) || (x.Value != 127 && y.Value == 127)).ToList().ForEach(y => enumerationValueNotation.Values.Remove(y));
                    }
                });
        }

        /// <summary>
        /// Creates numbered copies of the transducer and fault history parameters. For "vlvtrdmax"
        /// and "drvtrdmax", the copies run from 1 to the current value, which is read from the
        /// device first when online. For "fauhis", they run from 0 to its MaxValue.
        /// </summary>
        private static void AddPreConditionDeviceParameter(IDeviceShell deviceShell)
        {
            // Each of the three sections first checks that its count parameter exists, so a
            // firmware without it gets no copies. The sections run one after another, and each
            // waits for its own read before the next begins.
            var vlvtrdmaxDeviceParameter = deviceShell.DeviceParameterList.Find("vlvtrdmax") as IntegerDeviceParameter;
            if (vlvtrdmaxDeviceParameter != null)
            {
                // The callback may run on another thread, so the method blocks until it signals.
                // If Read never invokes the callback, this method does not return.
                var resetEvent = new AutoResetEvent(false);
                AutoResetEventMonitor.Current.Add(resetEvent);

                // The callback ignores its argument and reads the count from the captured
                // vlvtrdmax parameter. It therefore relies on Read having updated that same object
                // before invoking the callback.
                Action<DeviceParameter> readAction = x =>
                {
                    // The value is cast to int. With vlvtrdmax = 4, the copies "trdprsmax_1"
                    // through "trdprsmax_4" are created, each with "vlvtrditf" as the precondition
                    // and its number as the value. Names not present in the list are skipped.
                    AddPreConditionDeviceParameter(deviceShell, 1, (int)vlvtrdmaxDeviceParameter.Value,
                                                   deviceShell.DeviceParameterList.Find("vlvtrditf") as IntegerDeviceParameter, new List<string>
                                                                                                                                     {
                                                                                                                                         "vlvtrdpar",
                                                                                                                                         "vlvtrdtyp",
                                                                                                                                         "vlvtrdsgn",
                                                                                                                                         "trdprsmax",
                                                                                                                                         "trdprsmin",
                                                                                                                                         "trdprsare",
                                                                                                                                         "trdprsofs",
                                                                                                                                         "trdprssigmax",
                                                                                                                                         "trdprssigmin",
                                                                                                                                         "trdgenmax",
                                                                                                                                         "trdgenmin",
                                                                                                                                         "trdgenofs",
                                                                                                                                         "trdgensigmax",
                                                                                                                                         "trdgensigmin",
                                                                                                                                         "0x231C#00",
                                                                                                                                         "prsref",
                                                                                                                                         "prsuni",
                                                                                                                                         "prsprf",
                                                                                                                                         "prsrefuni",
                                                                                                                                         "prsrefprf",
                                                                                                                                         ";0x6391#00",
                                                                                                                                     }.Select(y => deviceShell.DeviceParameterList.Find(y)).Where(y => y != null));

                    resetEvent.Set();
                };

                // Online, the count is read from the device first, so the number of copies follows
                // the device's current value rather than the value held from an earlier load.
                if (deviceShell.DeviceConnectionType == DeviceConnectionType.Online)
                {
                    deviceShell.Read(vlvtrdmaxDeviceParameter, true, true, false, readAction);
                }
                else
                {
                    // Offline, the stored value is used directly and the event is signalled
                    // synchronously.
                    readAction.Invoke(vlvtrdmaxDeviceParameter);
                }
                resetEvent.WaitOne();
                AutoResetEventMonitor.Current.Remove(resetEvent);
            }

            // Mirrors the section above, with "drvtrdmax" as the count, "drvtrdnum" as the
            // precondition and its own name list. It starts only after the first section's wait
            // has ended.
            var drvtrdmaxDeviceParameter = deviceShell.DeviceParameterList.Find("drvtrdmax") as IntegerDeviceParameter;
            if (drvtrdmaxDeviceParameter != null)
            {
                var resetEvent = new AutoResetEvent(false);
                AutoResetEventMonitor.Current.Add(resetEvent);

                Action<DeviceParameter> readAction = x =>
                {
                    // With drvtrdmax = 8, copies "_1" to "_8" are made, which matches the suffixed
                    // names spelled out in AddValueNotations and AddUnits. A larger value still
                    // creates copies, but those lists name none beyond "_8".
                    AddPreConditionDeviceParameter(deviceShell, 1, (int)drvtrdmaxDeviceParameter.Value,
                                                   deviceShell.DeviceParameterList.Find("drvtrdnum") as IntegerDeviceParameter, new List<string>
                                                                                                                                    {
                                                                                                                                        "drvtrdpar",
                                                                                                                                        "drvtrdtyp",
                                                                                                                                        "drvtrdsgn",
                                                                                                                                        "drvtrdprsmax",
                                                                                                                                        "drvtrdprsmin",
                                                                                                                                        "drvtrdprsofs",
                                                                                                                                        "drvtrdprsare",
                                                                                                                                        "drvtrdprssigmax",
                                                                                                                                        "drvtrdprssigmin",
                                                                                                                                        "drvtrdgenmax",
                                                                                                                                        "drvtrdgenmin",
                                                                                                                                        "drvtrdgenofs",
                                                                                                                                        "drvtrdgensigmax",
                                                                                                                                        "drvtrdgensigmin",
                                                                                                                                        "drvtrdres",
                                                                                                                                        "drvtrdofs",
                                                                                                                                        "drvtrdltc",
                                                                                                                                        "drvtrdminitf",
                                                                                                                                        "drvtrdmaxitf",
                                                                                                                                        "drvtrdminref",
                                                                                                                                        "drvtrdmaxref",
                                                                                                                                        "drvtrdbitsiz",
                                                                                                                                        "0x231C#00",
                                                                                                                                        "prsref",
                                                                                                                                        "prsuni",
                                                                                                                                        "prsprf",
                                                                                                                                        "prsrefuni",
                                                                                                                                        "prsrefprf",
                                                                                                                                        ";0x6391#00",
                                                                                                                                    }.Select(y => deviceShell.DeviceParameterList.Find(y)).Where(y => y != null));
                    resetEvent.Set();
                };

                if (deviceShell.DeviceConnectionType == DeviceConnectionType.Online)
                {
                    deviceShell.Read(drvtrdmaxDeviceParameter, true, true, false, readAction);
                }
                else
                {
                    readAction.Invoke(drvtrdmaxDeviceParameter);
                }
                resetEvent.WaitOne();
                AutoResetEventMonitor.Current.Remove(resetEvent);
            }

            // Unlike the two sections above, this one uses MaxValue and needs no device read, so
            // the number of copies depends on the parameter's limit and not on its current value.
            var preConditionDeviceParameter = deviceShell.DeviceParameterList.Find("fauhis") as IntegerDeviceParameter;
            if (preConditionDeviceParameter != null)
            {
                // The range starts at 0, so "faudsc_0" through "faudsc_<MaxValue>" are created,
                // gated on "fauhis".
                AddPreConditionDeviceParameter(deviceShell, 0, (int)preConditionDeviceParameter.MaxValue, preConditionDeviceParameter,
                                               new List<string> { "faudsc" }.Select(y => deviceShell.DeviceParameterList.Find(y)).Where(y => y != null));
            }
        }

        /// <summary>
        /// Does nothing when the precondition parameter is missing or when maxNumber is less than
        /// minNumber. Each copy goes into the same list as its source, either the parent array's
        /// children or the shell list.
        /// </summary>
        private static void AddPreConditionDeviceParameter(IDeviceShell deviceShell, int minNumber, int maxNumber, IntegerDeviceParameter preConditionDeviceParameter, IEnumerable<DeviceParameter> deviceParameterList)
        {
            if (preConditionDeviceParameter == null)
            {
                return;
            }

            // The caller's name sequence is enumerated here, so each Find runs now, one name at a
            // time, while the copies of earlier names are already in the list.
            foreach (var deviceParameter in deviceParameterList)
            {
                // With minNumber 1 and maxNumber 4 the loop makes four copies. With a count of 0,
                // the range 1 to 0 is empty and nothing is created.
                for (var i = minNumber; i <= maxNumber; i++)
                {
                    // Each copy is built from the source's XML element with forceCreate set, so it
                    // shares the source's addresses and data type but is a separate object.
                    // Whether the source is a data block parameter decides which factory is used.
                    var typedDeviceParameter = EnsureDeviceParameter(
                        deviceShell, deviceParameter.SingleElement, deviceParameter.ParentArrayDeviceParameter != null ? deviceParameter.ParentArrayDeviceParameter.ChildDeviceParameterList : deviceShell.DeviceParameterList, deviceParameter is IntegerDataBlockDeviceParameter, i);
                    // Copy "_3" records the precondition parameter and the number 3, so each copy
                    // is tied to one value of the precondition.
                    typedDeviceParameter.PreConditionDeviceParameter = preConditionDeviceParameter;
                    typedDeviceParameter.PreConditionDeviceParameterValue = i;
                }
            }
        }
        /// <summary>
        /// Attaches display notations in a fixed sequence: hex defaults, percentage, bit,
        /// enumeration, check box and toggle, fraction, analog, reference, and finally the handlers
        /// that keep related parameters on the same notation type. Later steps overwrite defaults
        /// set by earlier ones, so the sequence decides which default wins. A mappable parameter,
        /// for example, ends with the reference notation as default whatever came before.
        /// </summary>
        private static void AddValueNotations(IDeviceShell deviceShell)
        {
            // Collects integer parameters by name. If the plain name is missing, it tries
            // "<name>[0]", "<name>[1]" and so on, stopping at the first missing index. With
            // "evtena" absent and "evtena[0]" to "evtena[7]" present, it returns those eight. A
            // plain name that is found returns only itself.
            Func<string, int, IList<DeviceParameter>> getDeviceParameterFunction = null;
            // The function is declared first and assigned afterwards so the lambda can call
            // itself.
            getDeviceParameterFunction = (name, counter) =>
            {
                var deviceParameterList = new List<DeviceParameter>();

                // Only integer parameters count. A parameter of another class with that name is
                // treated as missing, and for a plain name the function then tries the bracketed
                // form.
                var parameter = deviceShell.DeviceParameterList.Find(name) as IntegerDeviceParameter;

                if (parameter != null)
                {
                    deviceParameterList.Add(parameter);

                    // A found bracketed name leads on to the next index, while a found plain name
                    // ends the search and returns just itself.
                    if (name.Contains("["))
                    {
                        deviceParameterList.AddRange(getDeviceParameterFunction.Invoke(name.Split('[')[0] + "[" + (counter + 1) + "]", counter + 1));
                    }
                }
                else if (!name.Contains("["))
                {
                    // A plain name found neither as itself nor as "name[0]" returns an empty list,
                    // so callers can iterate the result without a null check.
                    deviceParameterList.AddRange(getDeviceParameterFunction.Invoke(name + "[0]", 0));
                }

                return deviceParameterList;
            };

            // Parameters whose "def" attribute starts with "0x" default to hex display.
            foreach (var deviceParameter in
                deviceShell.DeviceParameterList.GetAll().Where(x => x.Attributes.ContainsKey("def") && x.Attributes["def"].ToLowerInvariant().StartsWith("0x")))
            {
                // "def" is lower-cased before the test, so "0x1F" and "0X1F" both select hex.
                // Parameters without a "def" attribute are not affected.
                deviceParameter.DefaultValueNotationType = typeof(HexValueNotation).FullName;
            }

            // Any name ending in "cob" or "par", or containing "cob[" or "par[", defaults to hex.
            // The precondition copies are covered only through the "par" ending.
            foreach (var deviceParameter in
                deviceShell.DeviceParameterList.GetAll().Where(x => x.InternalName.ToLowerInvariant().EndsWith("cob") || x.InternalName.ToLowerInvariant().Contains("cob[") || x.InternalName.ToLowerInvariant().EndsWith("par") || x.InternalName.ToLowerInvariant().Contains("par[")))
            {
                // The tests are on the lower-cased whole name. "vlvtrdpar" matches through its
                // ending, while "parsetitf" starts with "par" and does not match.
                deviceParameter.DefaultValueNotationType = typeof(HexValueNotation).FullName;
            }

            var faureaParameter =
                deviceShell.DeviceParameterList.Find("faurea[0]") as IntegerDeviceParameter;
            // Only members of the array holding "faurea[0]" are touched, found through that one
            // member. If "faurea[0]" is missing, no member gets the hex default, even when other
            // members exist.
            if (faureaParameter != null && faureaParameter.ParentArrayDeviceParameter != null)
            {
                foreach (var deviceParameter in faureaParameter.ParentArrayDeviceParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>())
                {
                    // Fault reaction children are shown in hex by default only on these two
                    // hardware generations.
                    if ((deviceShell?.DeviceModel as IHydraulicDeviceModel)?.HardwareGeneration == HydraulicDeviceHardwareGeneration.Nvce
                        || (deviceShell?.DeviceModel as IHydraulicDeviceModel)?.HardwareGeneration == HydraulicDeviceHardwareGeneration.Dcv4)
                    {
                        deviceParameter.DefaultValueNotationType = typeof(HexValueNotation).FullName;
                    }
                }
            }

            // Names are matched exactly, including brackets and "_N" suffixes, which is why each
            // index and copy number is spelled out. Listed names absent from the device are
            // ignored, because the list only filters.
            var percentageValueInternalNames = new List<string>
                                               {
                                                   "an0val",
                                                   "an1val",
                                                   "an2val",
                                                   "an3val",
                                                   "an4val",

                                                   "cmpctlout",

                                                   "cmpprsicr[0]",
                                                   "cmpprsicr[1]",
                                                   "cmpprsicr[2]",
                                                   "cmpprsicr[3]",
                                                   "cmpprsicr[4]",
                                                   "cmpprsicr[5]",
                                                   "cmpprsicr[6]",
                                                   "cmpprsicr[7]",
                                                   "cmpprsicr[8]",
                                                   "cmpprsicr[9]",
                                                   "cmpprsicr[10]",
                                                   "cmpprsicr[11]",
                                                   "cmpprsicr[12]",
                                                   "cmpprsicr[13]",
                                                   "cmpprsicr[14]",
                                                   "cmpprsicr[15]",

                                                   "cmpprsilo[0]",
                                                   "cmpprsilo[1]",
                                                   "cmpprsilo[2]",
                                                   "cmpprsilo[3]",
                                                   "cmpprsilo[4]",
                                                   "cmpprsilo[5]",
                                                   "cmpprsilo[6]",
                                                   "cmpprsilo[7]",
                                                   "cmpprsilo[8]",
                                                   "cmpprsilo[9]",
                                                   "cmpprsilo[10]",
                                                   "cmpprsilo[11]",
                                                   "cmpprsilo[12]",
                                                   "cmpprsilo[13]",
                                                   "cmpprsilo[14]",
                                                   "cmpprsilo[15]",

                                                   "cmpprsiup[0]",
                                                   "cmpprsiup[1]",
                                                   "cmpprsiup[2]",
                                                   "cmpprsiup[3]",
                                                   "cmpprsiup[4]",
                                                   "cmpprsiup[5]",
                                                   "cmpprsiup[6]",
                                                   "cmpprsiup[7]",
                                                   "cmpprsiup[8]",
                                                   "cmpprsiup[9]",
                                                   "cmpprsiup[10]",
                                                   "cmpprsiup[11]",
                                                   "cmpprsiup[12]",
                                                   "cmpprsiup[13]",
                                                   "cmpprsiup[14]",
                                                   "cmpprsiup[15]",

                                                   "cmpprslim[0]",
                                                   "cmpprslim[1]",
                                                   "cmpprslim[2]",
                                                   "cmpprslim[3]",
                                                   "cmpprslim[4]",
                                                   "cmpprslim[5]",
                                                   "cmpprslim[6]",
                                                   "cmpprslim[7]",
                                                   "cmpprslim[8]",
                                                   "cmpprslim[9]",
                                                   "cmpprslim[10]",
                                                   "cmpprslim[11]",
                                                   "cmpprslim[12]",
                                                   "cmpprslim[13]",
                                                   "cmpprslim[14]",
                                                   "cmpprslim[15]",

                                                   "cmpprslow[0]",
                                                   "cmpprslow[1]",
                                                   "cmpprslow[2]",
                                                   "cmpprslow[3]",
                                                   "cmpprslow[4]",
                                                   "cmpprslow[5]",
                                                   "cmpprslow[6]",
                                                   "cmpprslow[7]",
                                                   "cmpprslow[8]",
                                                   "cmpprslow[9]",
                                                   "cmpprslow[10]",
                                                   "cmpprslow[11]",
                                                   "cmpprslow[12]",
                                                   "cmpprslow[13]",
                                                   "cmpprslow[14]",
                                                   "cmpprslow[15]",

                                                   "cmpprsout",

                                                   "cmpprsupp[0]",
                                                   "cmpprsupp[1]",
                                                   "cmpprsupp[2]",
                                                   "cmpprsupp[3]",
                                                   "cmpprsupp[4]",
                                                   "cmpprsupp[5]",
                                                   "cmpprsupp[6]",
                                                   "cmpprsupp[7]",
                                                   "cmpprsupp[8]",
                                                   "cmpprsupp[9]",
                                                   "cmpprsupp[10]",
                                                   "cmpprsupp[11]",
                                                   "cmpprsupp[12]",
                                                   "cmpprsupp[13]",
                                                   "cmpprsupp[14]",
                                                   "cmpprsupp[15]",

                                                   "dlgmem",

                                                   "drvtrdgenmax",
                                                   "drvtrdgenmax_1",
                                                   "drvtrdgenmax_2",
                                                   "drvtrdgenmax_3",
                                                   "drvtrdgenmax_4",
                                                   "drvtrdgenmax_5",
                                                   "drvtrdgenmax_6",
                                                   "drvtrdgenmax_7",
                                                   "drvtrdgenmax_8",

                                                   "drvtrdgenmin",
                                                   "drvtrdgenmin_1",
                                                   "drvtrdgenmin_2",
                                                   "drvtrdgenmin_3",
                                                   "drvtrdgenmin_4",
                                                   "drvtrdgenmin_5",
                                                   "drvtrdgenmin_6",
                                                   "drvtrdgenmin_7",
                                                   "drvtrdgenmin_8",

                                                   "drvtrdgenofs",
                                                   "drvtrdgenofs_1",
                                                   "drvtrdgenofs_2",
                                                   "drvtrdgenofs_3",
                                                   "drvtrdgenofs_4",
                                                   "drvtrdgenofs_5",
                                                   "drvtrdgenofs_6",
                                                   "drvtrdgenofs_7",
                                                   "drvtrdgenofs_8",

                                                   "drvtrdgensigmax",
                                                   "drvtrdgensigmax_1",
                                                   "drvtrdgensigmax_2",
                                                   "drvtrdgensigmax_3",
                                                   "drvtrdgensigmax_4",
                                                   "drvtrdgensigmax_5",
                                                   "drvtrdgensigmax_6",
                                                   "drvtrdgensigmax_7",
                                                   "drvtrdgensigmax_8",

                                                   "drvtrdgensigmin",
                                                   "drvtrdgensigmin_1",
                                                   "drvtrdgensigmin_2",
                                                   "drvtrdgensigmin_3",
                                                   "drvtrdgensigmin_4",
                                                   "drvtrdgensigmin_5",
                                                   "drvtrdgensigmin_6",
                                                   "drvtrdgensigmin_7",
                                                   "drvtrdgensigmin_8",

                                                   "drvtrditfval[0]",
                                                   "drvtrditfval[1]",
                                                   "drvtrditfval[2]",
                                                   "drvtrditfval[3]",
                                                   "drvtrditfval[4]",
                                                   "drvtrditfval[5]",
                                                   "drvtrditfval[6]",
                                                   "drvtrditfval[7]",

                                                   "drvtrdmaxitf",
                                                   "drvtrdmaxitf_1",
                                                   "drvtrdmaxitf_2",
                                                   "drvtrdmaxitf_3",
                                                   "drvtrdmaxitf_4",
                                                   "drvtrdmaxitf_5",
                                                   "drvtrdmaxitf_6",
                                                   "drvtrdmaxitf_7",
                                                   "drvtrdmaxitf_8",

                                                   "drvtrdmaxref",
                                                   "drvtrdmaxref_1",
                                                   "drvtrdmaxref_2",
                                                   "drvtrdmaxref_3",
                                                   "drvtrdmaxref_4",
                                                   "drvtrdmaxref_5",
                                                   "drvtrdmaxref_6",
                                                   "drvtrdmaxref_7",
                                                   "drvtrdmaxref_8",

                                                   "drvtrdminitf",
                                                   "drvtrdminitf_1",
                                                   "drvtrdminitf_2",
                                                   "drvtrdminitf_3",
                                                   "drvtrdminitf_4",
                                                   "drvtrdminitf_5",
                                                   "drvtrdminitf_6",
                                                   "drvtrdminitf_7",
                                                   "drvtrdminitf_8",

                                                   "drvtrdminref",
                                                   "drvtrdminref_1",
                                                   "drvtrdminref_2",
                                                   "drvtrdminref_3",
                                                   "drvtrdminref_4",
                                                   "drvtrdminref_5",
                                                   "drvtrdminref_6",
                                                   "drvtrdminref_7",
                                                   "drvtrdminref_8",

                                                   "drvtrdofs",
                                                   "drvtrdofs_1",
                                                   "drvtrdofs_2",
                                                   "drvtrdofs_3",
                                                   "drvtrdofs_4",
                                                   "drvtrdofs_5",
                                                   "drvtrdofs_6",
                                                   "drvtrdofs_7",
                                                   "drvtrdofs_8",

                                                   "drvtrdprsmax",
                                                   "drvtrdprsmax_1",
                                                   "drvtrdprsmax_2",
                                                   "drvtrdprsmax_3",
                                                   "drvtrdprsmax_4",
                                                   "drvtrdprsmax_5",
                                                   "drvtrdprsmax_6",
                                                   "drvtrdprsmax_7",
                                                   "drvtrdprsmax_8",

                                                   "drvtrdprsmin",
                                                   "drvtrdprsmin_1",
                                                   "drvtrdprsmin_2",
                                                   "drvtrdprsmin_3",
                                                   "drvtrdprsmin_4",
                                                   "drvtrdprsmin_5",
                                                   "drvtrdprsmin_6",
                                                   "drvtrdprsmin_7",
                                                   "drvtrdprsmin_8",

                                                   "drvtrdprsofs",
                                                   "drvtrdprsofs_1",
                                                   "drvtrdprsofs_2",
                                                   "drvtrdprsofs_3",
                                                   "drvtrdprsofs_4",
                                                   "drvtrdprsofs_5",
                                                   "drvtrdprsofs_6",
                                                   "drvtrdprsofs_7",
                                                   "drvtrdprsofs_8",

                                                   "drvtrdprssigmax",
                                                   "drvtrdprssigmax_1",
                                                   "drvtrdprssigmax_2",
                                                   "drvtrdprssigmax_3",
                                                   "drvtrdprssigmax_4",
                                                   "drvtrdprssigmax_5",
                                                   "drvtrdprssigmax_6",
                                                   "drvtrdprssigmax_7",
                                                   "drvtrdprssigmax_8",

                                                   "drvtrdprssigmin",
                                                   "drvtrdprssigmin_1",
                                                   "drvtrdprssigmin_2",
                                                   "drvtrdprssigmin_3",
                                                   "drvtrdprssigmin_4",
                                                   "drvtrdprssigmin_5",
                                                   "drvtrdprssigmin_6",
                                                   "drvtrdprssigmin_7",
                                                   "drvtrdprssigmin_8",

                                                   "fcndem",
                                                   "fcnmag",
                                                   "fcnofs",

                                                   "hydcapref",
                                                   "hydcapval",
                                                   "lekcmp",
                                                   "lvdcusofs",
                                                   "parhybflw",
                                                   "pmppwrmax",
                                                   "pmppwrpts",
                                                   "prsctldvn",
                                                   "prsdem",
                                                   "prsdemofs",

                                                   "prslimlow",
                                                   "prslimupp",

                                                   "prsmonlow",
                                                   "prsmonupp",

                                                   "prsoutlow[0]",
                                                   "prsoutlow[1]",
                                                   "prsoutlow[2]",
                                                   "prsoutlow[3]",
                                                   "prsoutlow[4]",
                                                   "prsoutlow[5]",
                                                   "prsoutlow[6]",
                                                   "prsoutlow[7]",
                                                   "prsoutlow[8]",
                                                   "prsoutlow[9]",
                                                   "prsoutlow[10]",
                                                   "prsoutlow[11]",
                                                   "prsoutlow[12]",
                                                   "prsoutlow[13]",
                                                   "prsoutlow[14]",
                                                   "prsoutlow[15]",

                                                   "prsoutupp[0]",
                                                   "prsoutupp[1]",
                                                   "prsoutupp[2]",
                                                   "prsoutupp[3]",
                                                   "prsoutupp[4]",
                                                   "prsoutupp[5]",
                                                   "prsoutupp[6]",
                                                   "prsoutupp[7]",
                                                   "prsoutupp[8]",
                                                   "prsoutupp[9]",
                                                   "prsoutupp[10]",
                                                   "prsoutupp[11]",
                                                   "prsoutupp[12]",
                                                   "prsoutupp[13]",
                                                   "prsoutupp[14]",
                                                   "prsoutupp[15]",

                                                   "prsset",
                                                   "prssethld",
                                                   "prstrd",
                                                   "prsval",
                                                   "pwrlim",
                                                   "pwrlim",
                                                   "pwrval",
                                                   "qdem",
                                                   "qset",
                                                   "qval",
                                                   "rpmdef",
                                                   "rpmval",

                                                   "splchrtbl",
                                                   "splctldvn",
                                                   "spldbdsida",
                                                   "spldbdsidb",
                                                   "spldbdtrs",
                                                   "spldem",
                                                   "spldemofs",

                                                   "spldemplt",
                                                   "spllimlow",
                                                   "spllimupp",
                                                   "splmonlow",
                                                   "splmonupp",
                                                   "splset",
                                                   "splsethld",
                                                   "splsetmst",
                                                   "splval",
                                                   "splvalplt",
                                                   "splvalplt[0]",
                                                   "splzrocor",

                                                   "stgposout",

                                                   "trdgenmax",
                                                   "trdgenmax_1",
                                                   "trdgenmax_2",
                                                   "trdgenmax_3",
                                                   "trdgenmax_4",

                                                   "trdgenmin",
                                                   "trdgenmin_1",
                                                   "trdgenmin_2",
                                                   "trdgenmin_3",
                                                   "trdgenmin_4",

                                                   "trdgenofs",
                                                   "trdgenofs_1",
                                                   "trdgenofs_2",
                                                   "trdgenofs_3",
                                                   "trdgenofs_4",

                                                   "trdgensigmax",
                                                   "trdgensigmax_1",
                                                   "trdgensigmax_2",
                                                   "trdgensigmax_3",
                                                   "trdgensigmax_4",

                                                   "trdgensigmin",
                                                   "trdgensigmin_1",
                                                   "trdgensigmin_2",
                                                   "trdgensigmin_3",
                                                   "trdgensigmin_4",

                                                   "trditfval[0]",
                                                   "trditfval[1]",
                                                   "trditfval[2]",
                                                   "trditfval[3]",
                                                   "trditfval[4]",
                                                   "trditfval[5]",
                                                   "trditfval[6]",
                                                   "trditfval[7]",

                                                   "trdprsmax",
                                                   "trdprsmax_1",
                                                   "trdprsmax_2",
                                                   "trdprsmax_3",
                                                   "trdprsmax_4",

                                                   "trdprsmin",
                                                   "trdprsmin_1",
                                                   "trdprsmin_2",
                                                   "trdprsmin_3",
                                                   "trdprsmin_4",

                                                   "trdprsofs",
                                                   "trdprsofs_1",
                                                   "trdprsofs_2",
                                                   "trdprsofs_3",
                                                   "trdprsofs_4",

                                                   "trdprssigmin",
                                                   "trdprssigmin_1",
                                                   "trdprssigmin_2",
                                                   "trdprssigmin_3",
                                                   "trdprssigmin_4",
                                                   "trdprssigmax",
                                                   "trdprssigmax_1",
                                                   "trdprssigmax_2",
                                                   "trdprssigmax_3",
                                                   "trdprssigmax_4",

                                               };
            // These parameters receive the percentage notation, but their default notation is left
            // unchanged.
            var defaultPercentageValueExcaptionInternalNames = new List<string>
                                                               {
                                                                   "splchrtbl",
                                                                   "dlgmem",
                                                                   "pcbtmp",
                                                                   "lvddio",
                                                               };
            // Parameters with unit 1/ADCMAX or 1/DACMAX are added to the exceptions, so they get
            // the percentage notation without it becoming their default.
            deviceShell.DeviceParameterList.GetAll().OfType<IntegerDeviceParameter>().Where(x => x.Attributes.ContainsKey("uni") && new List<string> { "1/ADCMAX", "1/DACMAX" }.Contains(x.Attributes["uni"].ToUpper())).ToList().ForEach(
                x => defaultPercentageValueExcaptionInternalNames.Add(x.InternalName));
            // Units are upper-cased before the test, so a "uni" of "1/adcmax" also matches.
            // Parameters without a "uni" attribute qualify only by name.
            var listOfUnitsForPercentageValueNotations = new List<string> { "1/FLLSCL", "1/FLLSCL32", "1/ADCMAX", "1/DACMAX" };
            deviceShell.DeviceParameterList.GetAll().OfType<IntegerDeviceParameter>().Where(x => percentageValueInternalNames.Contains(x.InternalName) || (x.Attributes.ContainsKey("uni") && listOfUnitsForPercentageValueNotations.Contains(x.Attributes["uni"].ToUpper()))).ToList().ForEach(
                x =>
                {
                    // An existing percentage notation is replaced rather than duplicated when the
                    // method runs again.
                    var percentageValueNotation = x.ValueNotations.OfType<PercentageValueNotation>().FirstOrDefault();
                    if (percentageValueNotation != null)
                    {
                        x.ValueNotations.Remove(percentageValueNotation);
                    }
                    x.ValueNotations.Add(new PercentageValueNotation(x, false));
                    // "dlgmem" is in both lists, so it gets the percentage notation while its
                    // default stays as before. "an0val" gets the notation and the percentage
                    // default, which the analog step later replaces when "an0typ" exists.
                    if (!defaultPercentageValueExcaptionInternalNames.Contains(x.InternalName))
                    {
                        x.DefaultValueNotationType = typeof(PercentageValueNotation).FullName;
                    }
                });
            // Double parameters are matched by the same name and unit rule and use the same
            // exception list for the default.
            deviceShell.DeviceParameterList.GetAll().OfType<DoubleDeviceParameter>().Where(x => percentageValueInternalNames.Contains(x.InternalName) || (x.Attributes.ContainsKey("uni") && listOfUnitsForPercentageValueNotations.Contains(x.Attributes["uni"].ToUpper()))).ToList().ForEach(
                x =>
                {
                    x.ValueNotations.Add(new PercentageValueNotation(x, false));
                    if (!defaultPercentageValueExcaptionInternalNames.Contains(x.InternalName))
                    {
                        x.DefaultValueNotationType = typeof(PercentageValueNotation).FullName;
                    }
                });

            // Gives these integer parameters a per-bit notation as their default.
            new List<string>
            {
                "devcap",
                "ctlwrd",
                "ctlloc",
                "ctllocdef",
                "stswrd",
                "devtyp",
                "splmod",
                "C43293opt",
                "C43295opt",
                "manstsreg",
                "vpcsts",
                "dbgout"
            }.ForEach(
                x =>
                    {
                        // A name that is missing, or that belongs to a non-integer parameter, is
                        // passed over.
                        var deviceParameter =
                            deviceShell.DeviceParameterList.Find(x) as IntegerDeviceParameter;
                        if (deviceParameter != null)
                        {
                            var numberOfBits = deviceParameter.DataType.GetNumberOfBits();
                            var bitValues = new List<BitValue>();
                            // Bits are listed from the highest to the lowest. A 16-bit type gives
                            // the entries "Bit 15" down to "Bit 0".
                            for (var i = numberOfBits - 1; i >= 0; i--)
                            {
                                // The loop variable is copied because the lambda below runs later
                                // and would otherwise see the final loop value.
                                var bitIndex = i;
                                var name = deviceParameter.InternalName?.Split('[').First();
                                // The label captures the parameter, not its current model. It
                                // follows whatever device model the parameter's shell has when the
                                // text is shown, and yields "Bit N" while there is none.
                                bitValues.Add(new BitValue(bitIndex, new LocalizedString(() =>
                                {
                                    // The label is resolved when it is displayed. The lookup tries
                                    // "<name before '['>_BitN", then "<full internal name>_BitN",
                                    // and falls back to "Bit N".
                                    var localization = deviceParameter.DeviceShell?.DeviceModel?.GetResourceString(name + "_Bit" + bitIndex, null);
                                    if (localization == null)
                                    {
                                        localization = deviceParameter.DeviceShell?.DeviceModel?.GetResourceString(deviceParameter.InternalName + "_Bit" + bitIndex, null);
                                        if (localization == null)
                                        {
                                            localization = $"Bit {bitIndex}";
                                        }
                                    }
                                    return localization;
                                })));
                            }

                            // Any earlier bit notation is taken off first, so running this again
                            // leaves one bit notation per parameter, with the freshly built
                            // labels.
                            var commonBitValueNotation = deviceParameter.ValueNotations.OfType<BitValueNotation>().FirstOrDefault();
                            if (commonBitValueNotation != null)
                            {
                                deviceParameter.ValueNotations.Remove(commonBitValueNotation);
                            }
                            // The bit notation becomes the default unconditionally, overriding a
                            // hex or percentage default set above. The reference step at the end
                            // can still override it for mappable parameters.
                            deviceParameter.ValueNotations.Add(new BitValueNotation(deviceParameter, bitValues));
                            deviceParameter.DefaultValueNotationType = typeof(BitValueNotation).FullName;
                        }
                    });

            // This list also drives the check box and toggle step, which picks from it only the
            // enumerations with exactly two values, one of them 0.
            var faultReactionDeviceParameterList = new List<DeviceParameter>();

            // In each entry, the outer key is the localization prefix and is also looked up as a
            // parameter name. The string array lists further parameter names, and the long array
            // holds the allowed values. For example, "XXXbdr" with value 125000 is looked up as
            // "XXXbdr_125000" for "canbdr", "locbdr" and "loccanbdr".
            var enumerationNotationDictionary = new List<KeyValuePair<KeyValuePair<string, string[]>, long[]>>
                                                {
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("parsetitf", new string[0]), new[] { 1L, 2L, 3L, 4L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("parsetnum", new string[0]), new[] { 1L, 2L, 3L, 4L, 5L, 6L, 7L, 8L, 9L, 10L, 11L, 12L, 13L, 14L, 15L, 16L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("pmpmstslv", new string[0]), new[] { -2L, -1L, 0L, 1L, 2L, 3L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("trjtyp", new string[0]), new[] { 0L, 1L, 2L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("fcntyp", new string[0]), new[] { 0L, 1L, 2L, 3L, 4L, 5L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("fcnsgn", new string[0]), new[] { -1L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("fcnprf", new string[0]), new[] { 0L, -1L, -2L, -3L, -4L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("prsintprlmod", new string[0]), new[] { 0L, 1L, 2L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("dlgctl", new string[0]), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("dlgsts", new string[0]), new[] { 0L, 1L, 2L, 3L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("trgtyp", new string[0]), new[] { 0L, 1L, 2L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("trgcpl", new string[0]), new[] { 0L, 1L, 2L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("trgslp", new string[0]), new[] { 1L, 2L, 3L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("an1shnena", new string[0]), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("anXtyp", new[] { "an0typ", "an1typ" }), new[] { 0L, 1L, 2L, 3L, 4L, 5L, 11L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("anYtyp", new[] { "an2typ", "an3typ", "an4typ" }), new[] { 0L, 2L, 4L, 5L, 7L, 8L, 9L, 10L, 11L, 12L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("anXmon", new[] { "an2mon", "an3mon", "an4mon" }), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("daXtyp", new[] { "da0typ", "da1typ" }), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("devmod", new[] { "devmoddef" }), deviceShell.DeviceModel is IAxisControlValveDeviceModel ? new[] { 1L, 2L, 3L, 4L } : new[] { 1L, 2L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("ctlmod", new[] { "ctlmoddef" }), deviceShell.DeviceModel is IAxisControlValveDeviceModel ? new[] { 1L, 2L, 3L, 4L, 5L, 7L, 8L, 9L, 14L } : new[] { 1L, 2L, 3L, 4L, 5L, 14L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("XXXmontyp", new[] { "splmontyp", "pltsplmontyp", "prsmontyp", "posmontyp", "velmontyp" }), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("XXXbdr", new[] { "canbdr", "locbdr", "loccanbdr" }), new[] { 10000L, 20000L, 50000L, 125000L, 250000L, 500000L, 800000L, 1000000L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("cmpmotchrtyp", new string[0]), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("prsdemsgnmod", new string[0]), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("XXXrmptyp", new[] { "splrmptyp", "prsrmptyp", "flwrmptyp" }), new[] { 0L, 1L, 2L, 3L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("XXXrmpXXXprf", new[] { "splrmpaclprf", "splrmpaclposprf", "splrmpaclnegprf", "splrmpdclprf", "splrmpdclposprf", "splrmpdclnegprf", "prsrmpaclprf", "prsrmpaclposprf", "prsrmpaclnegprf", "prsrmpdclprf", "prsrmpdclposprf", "prsrmpdclnegprf", "flwrmpaclprf", "flwrmpaclposprf", "flwrmpaclnegprf", "flwrmpdclprf", "flwrmpdclposprf", "flwrmpdclnegprf" }), new[] { 0L, -1L, -2L, -3L, -4L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("splchrtyp", new string[0]), new[] { 0L, -1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("spldirtyp", new string[0]), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("spldbdtyp", new string[0]), new[] { 0L, 1L, 2L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("XXXtrgsgn", new[] { "vlvtrdsgn", "vlvtrdsgn_1", "vlvtrdsgn_2", "vlvtrdsgn_3", "vlvtrdsgn_4", "vlvtrdsgn_5", "vlvtrdsgn_6", "vlvtrdsgn_7", "vlvtrdsgn_8", "drvtrdsgn", "drvtrdsgn_1", "drvtrdsgn_2", "drvtrdsgn_3", "drvtrdsgn_4", "drvtrdsgn_5", "drvtrdsgn_6", "drvtrdsgn_7", "drvtrdsgn_8" }), new[] { -1L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("XXXtrdtyp", new[] { "vlvtrdtyp", "vlvtrdtyp_1", "vlvtrdtyp_2", "vlvtrdtyp_3", "vlvtrdtyp_4", "vlvtrdtyp_5", "vlvtrdtyp_6", "vlvtrdtyp_7", "vlvtrdtyp_8" }), new[] { -2L, 2L, 5L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("XXXtrdtyp", new[] { "drvtrdtyp", "drvtrdtyp_1", "drvtrdtyp_2", "drvtrdtyp_3", "drvtrdtyp_4", "drvtrdtyp_5", "drvtrdtyp_6", "drvtrdtyp_7", "drvtrdtyp_8" }), new[] { -2L, -1L, 2L, 5L, 0x40L, 0x41L, 0x42L, 0x43L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("splprsmod", new[] { "splprsmod[0]", "splprsmod[1]", "splprsmod[2]", "splprsmod[3]", "splprsmod[4]", "splprsmod[5]", "splprsmod[6]", "splprsmod[7]", "splprsmod[8]", "splprsmod[9]", "splprsmod[10]", "splprsmod[11]", "splprsmod[12]", "splprsmod[13]", "splprsmod[14]", "splprsmod[15]" }), new[] { 0L, 1L, 2L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("snssup", new[] { "snssup_1", "snssup_2", "snssup_3", "snssup_4", "snssup_5", "snssup_6", "snssup_7", "snssup_8" }), new[] { 0L, 5L, 0x18L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("drvtrdmstslv", new[] { "drvtrdmstslv_1", "drvtrdmstslv_2", "drvtrdmstslv_3", "drvtrdmstslv_4", "drvtrdmstslv_5", "drvtrdmstslv_6", "drvtrdmstslv_7", "drvtrdmstslv_8" }), new[] { 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("drvtrdbdr", new[] { "drvtrdbdr_1", "drvtrdbdr_2", "drvtrdbdr_3", "drvtrdbdr_4", "drvtrdbdr_5", "drvtrdbdr_6", "drvtrdbdr_7", "drvtrdbdr_8" }), new[] { 0L, 1L, 2L, 3L, 4L, 5L, 6L, 7L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("evtena", new[] { "evtena[0]", "evtena[1]", "evtena[2]", "evtena[3]", "evtena[4]", "evtena[5]", "evtena[6]", "evtena[7]" }), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("extlvdtyp", new string[0]), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("splinv", new string[0]), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("stgsplinv", new string[0]), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("dittyp", new string[0]), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("flwmod", new string[0]), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("leakcomptyp", new string[0]), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("safmonena", new string[0]), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("prsmdlcormod", new string[0]), new[] { 0L, 1L, 2L, 3L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("digouttyp", new[] { "digouttyp[0]", "digouttyp[1]", "digouttyp[2]" }), new[] { 0L, 1L, 2L, 3L, 4L, 5L, 6L, 255L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("vlvenamod", new string[0]), new[] { 0L, 1L, 2L, 3L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("enasigmod", new string[0]), new[] { 0L, 1L, 2L, 3L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("led", new[] { "led[0]", "led[1]" }), new[] { 0L, 1L, 2L, 3L, 4L, 5L, 6L, 7L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("LowGainHighGain", new[] { "lvdgansel", "extlvdgansel" }), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("velcalmod", new string[0]), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("sfwenasig", new string[0]), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("eplcursta", new string[0]), new[] { 0L, 28L, 29L, 93L, 109L, 253L, 77L, 30L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("fltcoefmod", new string[0]), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("parsetena", new string[0]), new[] { 0L, 1L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("dipswimod", new string[0]), new[] { 0L, 1L, 2L, 3L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("nmtctl", new string[0]), new[] { 1L, 2L, 128L, 129L, 130L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("nmtsta", new string[0]), new[] { 0L, 1L, 2L, 4L, 8L, 16L, 32L, 64L, 0x8000L }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("actcomitf", new string[0]), new[] { 0L, 1L, 2L, 0x32L, 0xFFL }),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("XXXpdttrn", new[] { "locpdttrn[0]", "locpdttrn[1]", "locpdttrn[2]", "locpdttrn[3]", "pdttrn[0]", "pdttrn[1]", "pdttrn[2]", "pdttrn[3]" }),
                                                     Enumerable.Range(0, 241).Concat(Enumerable.Range(252, 4)).Select(x => (long)x).ToArray()),
                                                    new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("XXXpdrtrn", new[] { "locpdrtrn[0]", "locpdrtrn[1]", "locpdrtrn[2]", "locpdrtrn[3]", "pdrtrn[0]", "pdrtrn[1]", "pdrtrn[2]", "pdrtrn[3]" }),
                                                     Enumerable.Range(0, 241).Concat(Enumerable.Range(254, 2)).Select(x => (long)x).ToArray()),
                                                };

            // "protelsel" gets a list only for these two model kinds. Other models keep their
            // existing notations.
            if (deviceShell?.DeviceModel is IDigitalControlValveDeviceModel)
            {
                // The digital control valve check comes first, so a model that implements both
                // interfaces gets this list of seven values.
                enumerationNotationDictionary.Add(new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("protelsel", new string[0]), new[] { 0L, 3L, 4L, 5L, 6L, 100L, 101L }));
            }
            else if (deviceShell?.DeviceModel is IAxisControlValveDeviceModel)
            {
                // This list has ten values, adding 1, 2 and 255 to the seven offered for the other
                // model kind.
                enumerationNotationDictionary.Add(new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("protelsel", new string[0]), new[] { 0L, 1L, 2L, 3L, 4L, 5L, 6L, 100L, 101L, 255L }));
            }

            // This adds one entry for each of the 16 names "parprssetnum_0_" to
            // "parprssetnum_15_", all sharing the localization prefix "parprssetnum[X]".
            for (int i = 0; i <= 15; i++)
            {
                // For i = 3, the parameter looked up is "parprssetnum_3_", and its labels come
                // from keys such as "parprssetnum[X]_5". The outer key "parprssetnum[X]" is also
                // looked up as a parameter name, once per entry.
                enumerationNotationDictionary.Add(new KeyValuePair<KeyValuePair<string, string[]>, long[]>(new KeyValuePair<string, string[]>("parprssetnum[X]", new[] { $"parprssetnum_{i}_" }), new[] { 1L, 2L, 3L, 4L, 5L, 6L, 7L, 8L, 9L, 10L, 11L, 12L, 13L, 14L, 15L, 16L }));
            }


            // Entries run in list order. When two entries name the same parameter, the later
            // entry's enumeration wins, because each addition first takes off the existing one.
            foreach (var dictionaryEntry in enumerationNotationDictionary)
            {
                var internalNames = new List<string>();
                // The outer key is tried as a parameter name too. A prefix such as "XXXbdr" that
                // matches no parameter is simply skipped, while a key such as "devmod" is both the
                // label prefix and a real parameter.
                internalNames.Add(dictionaryEntry.Key.Key);
                internalNames.AddRange(dictionaryEntry.Key.Value);

                foreach (var internalName in internalNames)
                {
                    var deviceParameter =
                        deviceShell.DeviceParameterList.Find(internalName) as IntegerDeviceParameter;
                    if (deviceParameter != null)
                    {
                        // Labels use the outer key as prefix even for the extra names. For
                        // example, "an1typ" with value 11 is labelled from "anXtyp_11", and
                        // "devmoddef" shares the "devmod_N" labels.
                        var enumerationValues = new List<EnumerationValue>();
                        foreach (var value in dictionaryEntry.Value)
                        {
                            enumerationValues.Add(CreateEnumerationValue(value, dictionaryEntry.Key.Key, deviceParameter));
                        }

                        EnumerationValueNotation numerationValueOldNotation =
                            deviceParameter.ValueNotations.OfType<EnumerationValueNotation>().FirstOrDefault();
                        if (numerationValueOldNotation != null)
                        {
                            deviceParameter.ValueNotations.Remove(numerationValueOldNotation);
                        }

                        deviceParameter.ValueNotations.Add(
                            new EnumerationValueNotation(deviceParameter, enumerationValues));
                        // Despite its name, this list gathers every parameter that receives an
                        // enumeration. All of them get the enumeration as their default at 1169.
                        faultReactionDeviceParameterList.Add(deviceParameter);

                    }
                }
            }

            // The fault reaction array is found again through "faurea[0]", as for the hex default
            // above. Without that member, no fault reaction notation is changed here.
            var faultReactionParameter =
                deviceShell.DeviceParameterList.Find("faurea[0]") as IntegerDeviceParameter;
            if (faultReactionParameter != null && faultReactionParameter.ParentArrayDeviceParameter != null)
            {
                foreach (var deviceParameter in faultReactionParameter.ParentArrayDeviceParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>())
                {
                    // On Div hardware, fault reactions are limited to 0, 1, 2, 3 and 0x7f (127),
                    // localized as "faurea_<value>". UpdateDeviceParameterList narrows this set
                    // around 127. Other generations only lose any fault reaction notation.
                    if ((deviceShell?.DeviceModel as IHydraulicDeviceModel)?.HardwareGeneration == HydraulicDeviceHardwareGeneration.Div)
                    {
                        var pairs = new List<EnumerationValue>();

                        foreach (var value in new[] { 0L, 1L, 2L, 3L, 0x7fL })
                        {
                            // The keys come out as "faurea_0" to "faurea_3" and "faurea_127",
                            // because CreateEnumerationValue writes the decimal form of the value.
                            pairs.Add(CreateEnumerationValue(value, "faurea", deviceParameter));
                        }

                        EnumerationValueNotation enumerationValueNotation =
                            deviceParameter.ValueNotations.OfType<EnumerationValueNotation>().FirstOrDefault();
                        if (enumerationValueNotation != null)
                        {
                            deviceParameter.ValueNotations.Remove(enumerationValueNotation);
                        }

                        deviceParameter.ValueNotations.Add(
                            new EnumerationValueNotation(deviceParameter, pairs));
                        faultReactionDeviceParameterList.Add(deviceParameter);
                    }
                    else
                    {
                        // On other generations no enumeration is built here. Only a
                        // FaultReactionValueNotation is taken off, and any enumeration the member
                        // already carries stays in place.
                        var faultReactionValueNotation =
                            deviceParameter.ValueNotations.OfType<FaultReactionValueNotation>().FirstOrDefault();
                        if (faultReactionValueNotation != null)
                        {
                            deviceParameter.ValueNotations.Remove(faultReactionValueNotation);
                        }
                    }
                }
            }

            // Runs after both the table and the Div pass. The default set here can still be
            // replaced by the "evtena" check box step and by the reference step further down.
            foreach (var deviceParameter in faultReactionDeviceParameterList)
            {
                deviceParameter.DefaultValueNotationType = typeof(EnumerationValueNotation).FullName;
            }

            // Enumerations with exactly two values, one of them 0, also get a check box and a
            // toggle button that reuse the enumeration labels. 0 is the off state. Their default
            // stays the enumeration, so "fcnsgn" (values -1 and 1) is not affected.
            foreach (var deviceParameter in faultReactionDeviceParameterList.OfType<IntegerDeviceParameter>().Where(x => x.ValueNotations.Any(y => y is EnumerationValueNotation && ((EnumerationValueNotation)y).Values.Count == 2 && ((EnumerationValueNotation)y).Values.Any(z => z.Value == 0))).ToList())
            {
                // "dlgctl", with 0 and 1, gets a check box whose off label is the "dlgctl_0" text
                // and whose on label is the "dlgctl_1" text. "pmpmstslv", with six values, is not
                // selected.
                var offEnumerationValue = deviceParameter.ValueNotations.OfType<EnumerationValueNotation>().First().Values.First(x => x.Value == 0);
                var onEnumerationValue = deviceParameter.ValueNotations.OfType<EnumerationValueNotation>().First().Values.First(x => x.Value != 0);

                var checkBoxValueNotation = deviceParameter.ValueNotations.OfType<CheckBoxValueNotation>().FirstOrDefault();
                if (checkBoxValueNotation != null)
                {
                    deviceParameter.ValueNotations.Remove(checkBoxValueNotation);
                }
                // The check box and the toggle reuse the enumeration's LocalizedString objects, so
                // all three show the same lazily resolved labels.
                deviceParameter.ValueNotations.Add(new CheckBoxValueNotation(deviceParameter, offEnumerationValue.Value, onEnumerationValue.Value, offEnumerationValue.LocalizedDescription, onEnumerationValue.LocalizedDescription));

                var eenumerationNotationNotation = deviceParameter.ValueNotations.OfType<ToggleButtonValueNotation>().FirstOrDefault();
                if (eenumerationNotationNotation != null)
                {
                    deviceParameter.ValueNotations.Remove(eenumerationNotationNotation);
                }
                deviceParameter.ValueNotations.Add(new ToggleButtonValueNotation(deviceParameter, offEnumerationValue.Value, onEnumerationValue.Value, offEnumerationValue.LocalizedDescription, onEnumerationValue.LocalizedDescription));
            }

            // These names get a check box whether or not IsDigi is set for them.
            var digiDeviceParameterNames = new List<string> { "parsetena", "zplsclr", "zplstrg", "zplsena", "zplsdet", "curobsena" };
            // Digital parameters, and the named ones, that have no check box yet get a 0/1 check
            // box labelled with the bool strings, and it becomes their default. Parameters handled
            // at 1172 are skipped, so they keep their enumeration labels.
            deviceShell.DeviceParameterList.GetAll().OfType<IntegerDeviceParameter>().Where(x => (x.IsDigi || digiDeviceParameterNames.Contains(x.InternalName)) && !x.ValueNotations.OfType<CheckBoxValueNotation>().Any())
                       .ToList()
                       .ForEach(
                x =>
                {
                    // Off is always 0 and on is always 1, whatever the parameter's data type.
                    var off = 0;
                    var on = 1;

                    var checkBoxValueNotation = x.ValueNotations.OfType<CheckBoxValueNotation>().FirstOrDefault();
                    if (checkBoxValueNotation != null)
                    {
                        x.ValueNotations.Remove(checkBoxValueNotation);
                    }
                    // The labels come from false.ToString() and true.ToString(), which are "False"
                    // and "True" regardless of culture, so these labels are not localised.
                    x.ValueNotations.Add(new CheckBoxValueNotation(x, off, on, new LocalizedString(() => false.ToString()), new LocalizedString(() => true.ToString())));

                    var toggleButtonValueNotation = x.ValueNotations.OfType<ToggleButtonValueNotation>().FirstOrDefault();
                    if (toggleButtonValueNotation != null)
                    {
                        x.ValueNotations.Remove(toggleButtonValueNotation);
                    }
                    x.ValueNotations.Add(new ToggleButtonValueNotation(x, off, on, new LocalizedString(() => false.ToString()), new LocalizedString(() => true.ToString())));

                    // Unlike the enumeration-based check boxes above, here the check box becomes
                    // the default. "parsetena" is also in the enumeration table with 0 and 1, so
                    // it already has a check box by now. The filter therefore skips it, and it
                    // keeps its enumeration default.
                    x.DefaultValueNotationType = typeof(CheckBoxValueNotation).FullName;
                });

            // The "evtena" array elements already have a check box from 1172. This makes the check
            // box their default instead of the enumeration.
            new[] { "evtena" }.ToList().ForEach(x =>
            {
                // The bracket probing stops at the first gap. If "evtena[3]" is missing,
                // "evtena[4]" onward are never reached and keep the enumeration default.
                foreach (var deviceParameter in getDeviceParameterFunction.Invoke(x, 0).Where(y => y.ValueNotations.OfType<CheckBoxValueNotation>().Any()))
                {
                    deviceParameter.DefaultValueNotationType = typeof(CheckBoxValueNotation).FullName;
                }
            });

            
            // Fraction

            var fractionValueInternalNames = new List<string>
                                             {
                                                 "spldemfct",
                                                 "prsdemfct",
                                                 "flwdemfct",
                                                 "spldirfct"
                                             };
            // Holds the same four names as the list above, so each fraction parameter also gets
            // the fraction default. Keeping the lists apart lets a name get the notations without
            // the default.
            var defaultFractionValueInternalNames = new List<string>
                                                    {
                                                        "spldemfct",
                                                        "prsdemfct",
                                                        "flwdemfct",
                                                        "spldirfct"
                                                    };

            // For these names, the percentage notation is replaced by a fraction notation,
            // followed by a fraction-percentage notation built on it.
            deviceShell.DeviceParameterList.GetAll().OfType<IntegerDeviceParameter>().Where(x => fractionValueInternalNames.Contains(x.InternalName)).ToList().ForEach(
                x =>
                {
                    // A percentage notation from the unit rule above is taken off first, so these
                    // names are shown with the fraction and fraction-percentage notations instead.
                    if (x.ValueNotations.Any(y => y is PercentageValueNotation))
                    {
                        x.ValueNotations.Remove(x.ValueNotations.First(y => y is PercentageValueNotation));
                    }

                    // Any earlier fraction notation is taken off before a new one is added, which
                    // keeps one per parameter across rebuilds.
                    var fractionValueNotation = x.ValueNotations.OfType<FractionValueNotation>().FirstOrDefault();
                    if (fractionValueNotation != null)
                    {
                        x.ValueNotations.Remove(fractionValueNotation);
                    }
                    // The fraction-percentage notation added next wraps this fraction notation
                    // instance rather than the parameter itself.
                    x.ValueNotations.Add(new FractionValueNotation(x));

                    var fractionPercentageValueNotation = x.ValueNotations.OfType<FractionPercentageValueNotation>().FirstOrDefault();
                    if (fractionPercentageValueNotation != null)
                    {
                        x.ValueNotations.Remove(fractionPercentageValueNotation);
                    }
                    // Last() is the fraction notation added above, because the removal in between
                    // does not append anything.
                    x.ValueNotations.Add(new FractionPercentageValueNotation(x.ValueNotations.Last() as FractionValueNotation, false));

                    if (defaultFractionValueInternalNames.Contains(x.InternalName))
                    {
                        x.DefaultValueNotationType = typeof(FractionValueNotation).FullName;
                    }
                });



            //Analog
            var analogDeviceParameterNames = new List<string> { "an0", "an1", "an2", "an3", "an4" };
            // Each of "an0" to "an4" is checked on its own, so "an2val" can get the notation while
            // "an1val" does not.
            foreach (var analogDeviceParameterName in analogDeviceParameterNames)
            {
                // "anNval" gets an analog notation only when the matching "anNtyp" also exists.
                // The analog notation becomes its default.
                var analogValueDeviceParameter = deviceShell.DeviceParameterList.Find(analogDeviceParameterName + "val") as NumericDeviceParameter;
                if (analogValueDeviceParameter != null)
                {
                    // Without the matching type parameter, the value parameter keeps whatever
                    // notations and default the earlier steps gave it.
                    var analogTypeDeviceParameter = deviceShell.DeviceParameterList.Find(analogDeviceParameterName + "typ") as NumericDeviceParameter;
                    if (analogTypeDeviceParameter != null)
                    {
                        var analogValueNotation = analogValueDeviceParameter.ValueNotations.OfType<AnalogValueNotation>().FirstOrDefault();
                        if (analogValueNotation != null)
                        {
                            analogValueDeviceParameter.ValueNotations.Remove(analogValueNotation);
                        }

                        // The notation keeps references to both the value parameter and its type
                        // parameter. The type parameter's own notations are left unchanged.
                        analogValueDeviceParameter.ValueNotations.Add(new AnalogValueNotation(analogValueDeviceParameter, analogTypeDeviceParameter));

                        // This replaces the percentage default that each "anNval" received from
                        // the percentage name list.
                        analogValueDeviceParameter.DefaultValueNotationType = typeof(AnalogValueNotation).FullName;
                    }
                }
            }

            //References
            deviceShell.DeviceParameterList.GetAll().OfType<IntegerDeviceParameter>().Where(x => x.IsMappable).ToList().ForEach(
                x =>
                {
                    // This runs late, so for mappable parameters the reference notation overrides
                    // any default set above.
                    var referenceValueNotation = x.ValueNotations.OfType<ReferenceValueNotation>().FirstOrDefault();
                    if (referenceValueNotation != null)
                    {
                        x.ValueNotations.Remove(referenceValueNotation);
                    }
                    // A fresh reference notation replaces any earlier one, so mappable parameters
                    // carry exactly one after each rebuild.
                    x.ValueNotations.Add(new ReferenceValueNotation(x));

                    x.DefaultValueNotationType = typeof(ReferenceValueNotation).FullName;
                });

            //Relationships
            var objectList = new List<List<string>>
                             {
								new List<string> {"trdprsmin", "trdprsmax", "trdprssigmin", "trdprssigmax", "trdprsofs"},
								new List<string> {"trdprsmin_1", "trdprsmax_1", "trdprssigmin_1", "trdprssigmax_1", "trdprsofs_1"},
								new List<string> {"trdprsmin_2", "trdprsmax_2", "trdprssigmin_2", "trdprssigmax_2", "trdprsofs_2"},
								new List<string> {"trdprsmin_3", "trdprsmax_3", "trdprssigmin_3", "trdprssigmax_3", "trdprsofs_3"},
								new List<string> {"trdprsmin_4", "trdprsmax_4", "trdprssigmin_4", "trdprssigmax_4", "trdprsofs_4"},

								new List<string> {"drvtrdprsmin", "drvtrdprsmax", "drvtrdprssigmin", "drvtrdprssigmax", "drvtrdprsofs"},
								new List<string> {"drvtrdprsmin_1", "drvtrdprsmax_1", "drvtrdprssigmin_1", "drvtrdprssigmax_1", "drvtrdprsofs_1"},
								new List<string> {"drvtrdprsmin_2", "drvtrdprsmax_2", "drvtrdprssigmin_2", "drvtrdprssigmax_2", "drvtrdprsofs_2"},
								new List<string> {"drvtrdprsmin_3", "drvtrdprsmax_3", "drvtrdprssigmin_3", "drvtrdprssigmax_3", "drvtrdprsofs_3"},
								new List<string> {"drvtrdprsmin_4", "drvtrdprsmax_4", "drvtrdprssigmin_4", "drvtrdprssigmax_4", "drvtrdprsofs_4"},
								new List<string> {"drvtrdprsmin_5", "drvtrdprsmax_5", "drvtrdprssigmin_5", "drvtrdprssigmax_5", "drvtrdprsofs_5"},
								new List<string> {"drvtrdprsmin_6", "drvtrdprsmax_6", "drvtrdprssigmin_6", "drvtrdprssigmax_6", "drvtrdprsofs_6"},
								new List<string> {"drvtrdprsmin_7", "drvtrdprsmax_7", "drvtrdprssigmin_7", "drvtrdprssigmax_7", "drvtrdprsofs_7"},
								new List<string> {"drvtrdprsmin_8", "drvtrdprsmax_8", "drvtrdprssigmin_8", "drvtrdprssigmax_8", "drvtrdprsofs_8"},

								new List<string> {"trdgenmin", "trdgenmax", "trdgensigmin", "trdgensigmax", "trdgenofs"},
								new List<string> {"trdgenmin_1", "trdgenmax_1", "trdgensigmin_1", "trdgensigmax_1", "trdgenofs_1"},
								new List<string> {"trdgenmin_2", "trdgenmax_2", "trdgensigmin_2", "trdgensigmax_2", "trdgenofs_2"},
								new List<string> {"trdgenmin_3", "trdgenmax_3", "trdgensigmin_3", "trdgensigmax_3", "trdgenofs_3"},
								new List<string> {"trdgenmin_4", "trdgenmax_4", "trdgensigmin_4", "trdgensigmax_4", "trdgenofs_4"},

								new List<string> {"drvtrdgenmin", "drvtrdgenmax", "drvtrdgensigmin", "drvtrdgensigmax", "drvtrdgenofs"},
								new List<string> {"drvtrdgenmin_1", "drvtrdgenmax_1", "drvtrdgensigmin_1", "drvtrdgensigmax_1", "drvtrdgenofs_1"},
								new List<string> {"drvtrdgenmin_2", "drvtrdgenmax_2", "drvtrdgensigmin_2", "drvtrdgensigmax_2", "drvtrdgenofs_2"},
								new List<string> {"drvtrdgenmin_3", "drvtrdgenmax_3", "drvtrdgensigmin_3", "drvtrdgensigmax_3", "drvtrdgenofs_3"},
								new List<string> {"drvtrdgenmin_4", "drvtrdgenmax_4", "drvtrdgensigmin_4", "drvtrdgensigmax_4", "drvtrdgenofs_4"},
								new List<string> {"drvtrdgenmin_5", "drvtrdgenmax_5", "drvtrdgensigmin_5", "drvtrdgensigmax_5", "drvtrdgenofs_5"},
								new List<string> {"drvtrdgenmin_6", "drvtrdgenmax_6", "drvtrdgensigmin_6", "drvtrdgensigmax_6", "drvtrdgenofs_6"},
								new List<string> {"drvtrdgenmin_7", "drvtrdgenmax_7", "drvtrdgensigmin_7", "drvtrdgensigmax_7", "drvtrdgenofs_7"},
								new List<string> {"drvtrdgenmin_8", "drvtrdgenmax_8", "drvtrdgensigmin_8", "drvtrdgensigmax_8", "drvtrdgenofs_8"},

								new List<string> {"drvtrdminitf", "drvtrdmaxitf", "drvtrdminref", "drvtrdmaxref"},
								new List<string> {"drvtrdminitf_1", "drvtrdmaxitf_1", "drvtrdminref_1", "drvtrdmaxref_1"},
								new List<string> {"drvtrdminitf_2", "drvtrdmaxitf_2", "drvtrdminref_2", "drvtrdmaxref_2"},
								new List<string> {"drvtrdminitf_3", "drvtrdmaxitf_3", "drvtrdminref_3", "drvtrdmaxref_3"},
								new List<string> {"drvtrdminitf_4", "drvtrdmaxitf_4", "drvtrdminref_4", "drvtrdmaxref_4"},
								new List<string> {"drvtrdminitf_5", "drvtrdmaxitf_5", "drvtrdminref_5", "drvtrdmaxref_5"},
								new List<string> {"drvtrdminitf_6", "drvtrdmaxitf_6", "drvtrdminref_6", "drvtrdmaxref_6"},
								new List<string> {"drvtrdminitf_7", "drvtrdmaxitf_7", "drvtrdminref_7", "drvtrdmaxref_7"},
								new List<string> {"drvtrdminitf_8", "drvtrdmaxitf_8", "drvtrdminref_8", "drvtrdmaxref_8"},

                                new List<string> {"spllimupp", "spllimlow"},
                                new List<string> {"prslimupp", "prslimlow"},
                                new List<string> {"spldemofs", "spldemfct"},

                                new List<string> {"prsdemofs", "prsdemfct"},

                                new List<string> {"flwdemofs", "flwdemfct"},
								new List<string> {"spldbdsida", "spldbdsidb", "spldbdtrs"},
							 };

            // The groups are completed before the handlers below are attached, so the array groups
            // also take part.
            AddAllArrayValueToRelationshipList(deviceShell, objectList);

            // Each inner list is one group, and a name may belong to more than one group.
            foreach (var list in objectList)
            {
                foreach (var relatedParameterInternalName in list)
                {
                    // Names listed for copies or arrays that this device lacks are skipped here,
                    // and again inside the handler, so the groups may list more names than exist.
                    var relatedParameter = deviceShell.DeviceParameterList.Find(relatedParameterInternalName);
                    if (relatedParameter != null)
                    {
                        // When the selected notation of a parameter in a group changes, every
                        // other parameter in its groups switches to a notation of the same type,
                        // if it has one. A name that appears in several groups gets one handler
                        // per group.
                        relatedParameter.PropertyChanged += (s, a) =>
                        {
                            // Only a change of the selected notation is forwarded. Value changes
                            // and other properties pass through the handler without effect.
                            if (a.PropertyName == nameof(DeviceParameter.SelectedValueNotation))
                            {
                                var currentParameterName = s is DeviceParameter ? ((DeviceParameter)s).InternalName : null;

                                // For "trdprsmax_2" the only group is the "_2" group of five, so
                                // the other four names in it are updated.
                                var relationshipList = objectList.Where(x => x.Contains(currentParameterName));

                                // SelectMany joins every group that holds the name, so a name in
                                // two groups updates the members of both. A member common to both
                                // groups is visited twice.
                                foreach (var relationshipParameterName in relationshipList.SelectMany(x => x))
                                {
                                    if (relationshipParameterName == currentParameterName)
                                    {
                                        continue;
                                    }

                                    var deviceParameter = deviceShell.DeviceParameterList.Find(relationshipParameterName);
                                    if (deviceParameter != null)
                                    {
                                        // Parameters without a notation of the same type keep
                                        // their current selection.
                                        foreach (var valueNotation in deviceParameter.ValueNotations)
                                        {
                                            if (relatedParameter.SelectedValueNotation.GetType() ==
                                                valueNotation.GetType())
                                            {
                                                deviceParameter.SelectedValueNotation = valueNotation;
                                                // break stops at the first match, so a parameter
                                                // with two notations of one type always receives the
                                                // earlier one.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Every array with an integer child named "...[3]" becomes a group of all its integer
        /// children. Arrays with fewer than four children are not grouped.
        /// </summary>
        private static void AddAllArrayValueToRelationshipList(IDeviceShell deviceShell, List<List<string>> objectList)
        {
            // Only integer members count, both for the trigger and for the group. "cmpprsicr[13]"
            // ends in "13]", not "[3]", so a sixteen-member array still yields one group,
            // triggered by "cmpprsicr[3]".
            deviceShell.DeviceParameterList.GetAll().OfType<IntegerDeviceParameter>().Where(x => x.InternalName.EndsWith("[3]")).ToList().ForEach(
                x =>
                {
                    if (x.ParentArrayDeviceParameter != null)
                    {
                        var internalNameList = x.ParentArrayDeviceParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().Select(y => y.InternalName).ToList();
                        // Groups are appended to the caller's list, so the handlers attached
                        // afterwards find them when they search for a changed name.
                        objectList.Add(internalNameList);
                    }
                });
        }

        /// <summary>
        /// Sets a default increment for "splset" only.
        /// </summary>
        private static void AddValueIncrements(IDeviceShell deviceShell)
        {
            new List<string> { "splset" }.ForEach(x =>
                {
                    var deviceParameter =
                        deviceShell.DeviceParameterList.Find(x);
                    if (deviceParameter != null)
                    {
                        // Only the increment default changes. A missing "splset" leaves every
                        // parameter as it was.
                        deviceParameter.DefaultValueIncrement = DeviceParameterValueIncrement.I1;
                    }
                });
        }

        /// <summary>
        /// Assigns fixed units by exact internal name, to integer and double parameters only, and
        /// links each ramp parameter to its prefix parameter.
        /// </summary>
        private static void AddUnits(IDeviceShell deviceShell)
        {
            // All lookups below use this one result of GetAll. Bracketed names such as "errtim[0]"
            // are matched in it as plain strings.
            var deviceParameterList = deviceShell.DeviceParameterList.GetAll();

            // ToDictionary throws on a duplicate key, so each internal name may appear only once
            // in this table.
            var units = new[]
            {
                new KeyValuePair<string, string>("anamonlow", "mA"),
                new KeyValuePair<string, string>("anamontim", "ms"),
                new KeyValuePair<string, string>("cmpdemflt", "Hz"),
                new KeyValuePair<string, string>("cmpprsflt", "Hz"),
                new KeyValuePair<string, string>("cmpspldtm", "ms"),
                new KeyValuePair<string, string>("cmpsplflt", "Hz"),
                new KeyValuePair<string, string>("cmpsplign", "1/ms"),
                new KeyValuePair<string, string>("cpusup", "mV"),
                new KeyValuePair<string, string>("curcondfltfrq", "Hz"),
                new KeyValuePair<string, string>("curmontim", "ms"),
                new KeyValuePair<string, string>("currmptim", "s"),
                new KeyValuePair<string, string>("ditfrq", "Hz"),
                new KeyValuePair<string, string>("dmp1aclfltfrq", "Hz"),
                new KeyValuePair<string, string>("dmp1velfltfrq", "Hz"),
                new KeyValuePair<string, string>("errtim[0]", "min"),
                new KeyValuePair<string, string>("errtim[1]", "min"),
                new KeyValuePair<string, string>("errtim[2]", "min"),
                new KeyValuePair<string, string>("errtim[3]", "min"),
                new KeyValuePair<string, string>("errtim[4]", "min"),
                new KeyValuePair<string, string>("extlvdflt", "Hz"),
                new KeyValuePair<string, string>("extlvdsmppha", "°"),
                new KeyValuePair<string, string>("fautim[0]", "min"),
                new KeyValuePair<string, string>("fautim[1]", "min"),
                new KeyValuePair<string, string>("fautim[2]", "min"),
                new KeyValuePair<string, string>("fautim[3]", "min"),
                new KeyValuePair<string, string>("fautim[4]", "min"),
                new KeyValuePair<string, string>("fautim[5]", "min"),
                new KeyValuePair<string, string>("fautim[6]", "min"),
                new KeyValuePair<string, string>("fautim[7]", "min"),
                new KeyValuePair<string, string>("flwctlfrq", "Hz"),
                new KeyValuePair<string, string>("flwfrqsida", "Hz"),
                new KeyValuePair<string, string>("flwfrqsidb", "Hz"),
                new KeyValuePair<string, string>("grdtim", "ms"),
                new KeyValuePair<string, string>("irqtim", "ns"),
                new KeyValuePair<string, string>("irqtim[0]", "ns"),
                new KeyValuePair<string, string>("irqtim[1]", "ns"),
                new KeyValuePair<string, string>("irqtimmax[0]", "ns"),
                new KeyValuePair<string, string>("irqtimmax[1]", "ns"),
                new KeyValuePair<string, string>("lvddio", "mV"),
                new KeyValuePair<string, string>("lvdexcfrq", "Hz"),
                new KeyValuePair<string, string>("lvdfrq", "Hz"),
                new KeyValuePair<string, string>("lvdofspha", "°"),
                new KeyValuePair<string, string>("lvdsmppha", "°"),
                new KeyValuePair<string, string>("mon15n", "V"),
                new KeyValuePair<string, string>("mon15nlow", "V"),
                new KeyValuePair<string, string>("mon15nupp", "V"),
                new KeyValuePair<string, string>("mon15p", "V"),
                new KeyValuePair<string, string>("mon15plow", "V"),
                new KeyValuePair<string, string>("mon15pupp", "V"),
                new KeyValuePair<string, string>("mon24v", "V"),
                new KeyValuePair<string, string>("mon24vbrn", "V"),
                new KeyValuePair<string, string>("mon24vbrntim[0]", "ms"),
                new KeyValuePair<string, string>("mon24vbrntim[1]", "ms"),
                new KeyValuePair<string, string>("mon24vlow", "V"),
                new KeyValuePair<string, string>("mon24vupp", "V"),
                new KeyValuePair<string, string>("monpcbtmp", "°C"),
                new KeyValuePair<string, string>("monpcbtmpexd", "°C"),
                new KeyValuePair<string, string>("monpcbtmphystim[0]", "ms"),
                new KeyValuePair<string, string>("monpcbtmphystim[1]", "ms"),
                new KeyValuePair<string, string>("monpcbtmplow", "°C"),
                new KeyValuePair<string, string>("monpcbtmpupp", "°C"),
                new KeyValuePair<string, string>("monsuplowbadtim", "ms"),
                new KeyValuePair<string, string>("oprtim[0]", "min"),
                new KeyValuePair<string, string>("oprtim[1]", "min"),
                new KeyValuePair<string, string>("pcbtmp", "°C"),

                new KeyValuePair<string, string>("pcbtmphstgrm[0]", "min"),
                new KeyValuePair<string, string>("pcbtmphstgrm[1]", "min"),
                new KeyValuePair<string, string>("pcbtmphstgrm[2]", "min"),
                new KeyValuePair<string, string>("pcbtmphstgrm[3]", "min"),
                new KeyValuePair<string, string>("pcbtmphstgrm[4]", "min"),

                new KeyValuePair<string, string>("pcbtmpmax", "°C"),
                new KeyValuePair<string, string>("pcbtmpmaxcus", "°C"),
                new KeyValuePair<string, string>("pcbtmpmin", "°C"),

                new KeyValuePair<string, string>("pdrtim[0]", "ms"),
                new KeyValuePair<string, string>("pdrtim[1]", "ms"),
                new KeyValuePair<string, string>("pdrtim[2]", "ms"),
                new KeyValuePair<string, string>("pdrtim[3]", "ms"),

                new KeyValuePair<string, string>("pdtinh[0]", "ds"),
                new KeyValuePair<string, string>("pdtinh[1]", "ds"),
                new KeyValuePair<string, string>("pdtinh[2]", "ds"),
                new KeyValuePair<string, string>("pdtinh[3]", "ds"),

                new KeyValuePair<string, string>("pdttim[0]", "ms"),
                new KeyValuePair<string, string>("pdttim[1]", "ms"),
                new KeyValuePair<string, string>("pdttim[2]", "ms"),
                new KeyValuePair<string, string>("pdttim[3]", "ms"),

                new KeyValuePair<string, string>("pltsplctlfrq", "Hz"),
                new KeyValuePair<string, string>("pltsplvelctlfrq", "Hz"),
                new KeyValuePair<string, string>("pritim", "ns"),
                new KeyValuePair<string, string>("prsctlfrq", "Hz"),
                new KeyValuePair<string, string>("prsmontim", "ms"),
                new KeyValuePair<string, string>("prsref", "bar"),

                new KeyValuePair<string, string>("prsref_1", "bar"),
                new KeyValuePair<string, string>("prsref_2", "bar"),
                new KeyValuePair<string, string>("prsref_3", "bar"),
                new KeyValuePair<string, string>("prsref_4", "bar"),
                new KeyValuePair<string, string>("prsref_5", "bar"),
                new KeyValuePair<string, string>("prsref_6", "bar"),
                new KeyValuePair<string, string>("prsref_7", "bar"),
                new KeyValuePair<string, string>("prsref_8", "bar"),

                new KeyValuePair<string, string>("pwrdly", "s"),
                new KeyValuePair<string, string>("pwrsup", "mV"),
                new KeyValuePair<string, string>("pwrtim", "min"),
                new KeyValuePair<string, string>("splctlfrq", "Hz"),
                new KeyValuePair<string, string>("spllen", "mm"),
                new KeyValuePair<string, string>("splmontim", "ms"),
                new KeyValuePair<string, string>("splvelvalfltfrq", "Hz"),
                new KeyValuePair<string, string>("stgsplctlfrq", "Hz"),
                new KeyValuePair<string, string>("tmpwngtim", "min"),
                new KeyValuePair<string, string>("trjamx", "inc/s²"),
                new KeyValuePair<string, string>("trjjmx", "inc/s³"),
                new KeyValuePair<string, string>("trjvmx", "inc/s"),
                new KeyValuePair<string, string>("tsktim", "ns"),
                new KeyValuePair<string, string>("tsktimmax", "ns"),
                new KeyValuePair<string, string>("tstsavdiatim", "ms")
            }.ToDictionary(x => x.Key, x => x.Value);

            // A listed unit replaces whatever Unit the parameter had. String parameters get no
            // unit, even if their name is listed.
            deviceParameterList.OfType<IntegerDeviceParameter>().Where(x => units.Keys.Contains(x.InternalName)).ToList().
                ForEach(x => x.Unit = units[x.InternalName]);

            deviceParameterList.OfType<DoubleDeviceParameter>().Where(x => units.Keys.Contains(x.InternalName)).ToList().
                ForEach(x => x.Unit = units[x.InternalName]);

            // Each pair links a parameter to the one named with the extra "prf" suffix. The same
            // "prf" names receive the five-value enumeration 0 to -4 in AddValueNotations.
            var prefixDevicePairs =
                new[]
                    {
                        new KeyValuePair<string, string>("splrmpacl", "splrmpaclprf"),
                        new KeyValuePair<string, string>("splrmpaclpos", "splrmpaclposprf"),
                        new KeyValuePair<string, string>("splrmpaclneg", "splrmpaclnegprf"),
                        new KeyValuePair<string, string>("splrmpdcl", "splrmpdclprf"),
                        new KeyValuePair<string, string>("splrmpdclpos", "splrmpdclposprf"),
                        new KeyValuePair<string, string>("splrmpdclneg", "splrmpdclnegprf"),

                        new KeyValuePair<string, string>("prsrmpacl", "prsrmpaclprf"),
                        new KeyValuePair<string, string>("prsrmpaclpos", "prsrmpaclposprf"),
                        new KeyValuePair<string, string>("prsrmpaclneg", "prsrmpaclnegprf"),
                        new KeyValuePair<string, string>("prsrmpdcl", "prsrmpdclprf"),
                        new KeyValuePair<string, string>("prsrmpdclpos", "prsrmpdclposprf"),
                        new KeyValuePair<string, string>("prsrmpdclneg", "prsrmpdclnegprf"),

                        new KeyValuePair<string, string>("flwrmpacl", "flwrmpaclprf"),
                        new KeyValuePair<string, string>("flwrmpaclpos", "flwrmpaclposprf"),
                        new KeyValuePair<string, string>("flwrmpaclneg", "flwrmpaclnegprf"),
                        new KeyValuePair<string, string>("flwrmpdcl", "flwrmpdclprf"),
                        new KeyValuePair<string, string>("flwrmpdclpos", "flwrmpdclposprf"),
                        new KeyValuePair<string, string>("flwrmpdclneg", "flwrmpdclnegprf"),
                    };

            foreach (var prefixPair in prefixDevicePairs)
            {
                // Both sides must be integer parameters, so a double with the key's name is not
                // linked.
                var parameter =
                    deviceParameterList.OfType<IntegerDeviceParameter>().FirstOrDefault(x => x.InternalName == prefixPair.Key);
                if (parameter != null)
                {
                    var prefixDevice =
                        deviceParameterList.OfType<IntegerDeviceParameter>().FirstOrDefault(
                            x => x.InternalName == prefixPair.Value);
                    // If the prefix parameter is missing, this assignment clears the link to null.
                    parameter.PrefixDeviceParameter = prefixDevice;
                }
            }
        }

        /// <summary>
        /// Registers which parameters depend on a selector parameter. Selectors that are not
        /// present are skipped. Each influenced name is looked up separately, and a missing name is
        /// passed on as null.
        /// </summary>
        private static void AddInfluencedDeviceParameter(IDeviceShell deviceShell)
        {
            // Here a selector lists the names it influences. The data block section further down
            // reverses this and lets many names influence one parameter.
            var an0typParameter = deviceShell.DeviceParameterList.Find("an0typ");
            if (an0typParameter != null)
            {
                // For "an0typ" this makes five registrations, whether or not each name exists.
                var influencedInternalNames = new List<string> { "an0shf", "an0rte", "an0sca[0]", "an0sca[1]", "an0ofs" };
                foreach (var influencedInternalName in influencedInternalNames)
                {
                    an0typParameter.AddInfluencedDeviceParameter(deviceShell.DeviceParameterList.Find(influencedInternalName));
                }
            }

            var an1typParameter = deviceShell.DeviceParameterList.Find("an1typ");
            if (an1typParameter != null)
            {
                var influencedInternalNames = new List<string> { "an1shf", "an1rte", "an1sca[0]", "an1sca[1]", "an1ofs" };
                foreach (var influencedInternalName in influencedInternalNames)
                {
                    an1typParameter.AddInfluencedDeviceParameter(deviceShell.DeviceParameterList.Find(influencedInternalName));
                }
            }

            // "fauhis" influences only the unsuffixed "faudsc"; the "faudsc_N" copies made from it
            // are not registered here.
            var fauhisParameter = deviceShell.DeviceParameterList.Find("fauhis");
            if (fauhisParameter != null)
            {
                var influencedInternalNames = new List<string> { "faudsc" };
                foreach (var influencedInternalName in influencedInternalNames)
                {
                    fauhisParameter.AddInfluencedDeviceParameter(deviceShell.DeviceParameterList.Find(influencedInternalName));
                }
            }

            // "errhis" and "errdsc" follow the same one-name pattern as "fauhis". No numbered
            // "errdsc" copies are made anywhere in this class.
            var errhisParameter = deviceShell.DeviceParameterList.Find("errhis");
            if (errhisParameter != null)
            {
                var influencedInternalNames = new List<string> { "errdsc" };
                foreach (var influencedInternalName in influencedInternalNames)
                {
                    errhisParameter.AddInfluencedDeviceParameter(deviceShell.DeviceParameterList.Find(influencedInternalName));
                }
            }


            // "an2typ" to "an4typ" list seven names each, including the "pti[0]", "pti[1]" and
            // "raw" entries that "an0typ" and "an1typ" do not list.
            var an2typParameter = deviceShell.DeviceParameterList.Find("an2typ");
            if (an2typParameter != null)
            {
                var influencedInternalNames = new List<string> { "an2pti[0]", "an2pti[1]", "an2rte", "an2raw", "an2sca[0]", "an2sca[1]", "an2ofs" };
                foreach (var influencedInternalName in influencedInternalNames)
                {
                    an2typParameter.AddInfluencedDeviceParameter(deviceShell.DeviceParameterList.Find(influencedInternalName));
                }
            }

            var an3typParameter = deviceShell.DeviceParameterList.Find("an3typ");
            if (an3typParameter != null)
            {
                var influencedInternalNames = new List<string> { "an3pti[0]", "an3pti[1]", "an3rte", "an3raw", "an3sca[0]", "an3sca[1]", "an3ofs" };
                foreach (var influencedInternalName in influencedInternalNames)
                {
                    an3typParameter.AddInfluencedDeviceParameter(deviceShell.DeviceParameterList.Find(influencedInternalName));
                }
            }

            var an4typParameter = deviceShell.DeviceParameterList.Find("an4typ");
            if (an4typParameter != null)
            {
                var influencedInternalNames = new List<string> { "an4pti[0]", "an4pti[1]", "an4rte", "an4raw", "an4sca[0]", "an4sca[1]", "an4ofs" };
                foreach (var influencedInternalName in influencedInternalNames)
                {
                    an4typParameter.AddInfluencedDeviceParameter(deviceShell.DeviceParameterList.Find(influencedInternalName));
                }
            }

            // Indices 0 to 15 are tried, and only selectors that are double parameters count. An
            // integer "cmpprschy[i]" is passed over.
            for (int i = 0; i < 16; i++)
            {
                var cmpprschyParameter = deviceShell.DeviceParameterList.Find("cmpprschy[" + i + "]") as DoubleDeviceParameter;
                if (cmpprschyParameter != null)
                {
                    // For i = 2 this registers names such as "cmpprspgn[2]" and "cmpprsdgn_2[2]".
                    // The index is appended after any "_2" already in the base name.
                    foreach (var influencedInternalName in new List<string> { "cmpprspgn", "cmpprsptm", "cmpprsign", "prsintfbapgn", "prsintprlpgn", "cmpprsdgn", "cmpprsdgn_2", "cmpprsdtm", "cmpprsdtm_2", "prsfwp", "prsffwofs" })
                    {
                        // Each "cmpprschy[i]" influences the controller parameters with the same
                        // index i.
                        cmpprschyParameter.AddInfluencedDeviceParameter(deviceShell.DeviceParameterList.Find(influencedInternalName + "[" + i + "]"));
                    }
                }
            }

            // "vlvtrdstc" takes precedence over "drvtrdstc" when both exist.
            var dataBlockDeviceParameter = deviceShell.DeviceParameterList.Find("vlvtrdstc") as IntegerDataBlockDeviceParameter ?? deviceShell.DeviceParameterList.Find("drvtrdstc") as IntegerDataBlockDeviceParameter;
            // Here the direction is reversed. Each listed parameter and each of its numbered
            // copies registers the one data block parameter as influenced.
            if (dataBlockDeviceParameter != null)
            {
                var notExistingInternalNames = new List<string>
                                               {
                                                   "vlvtrdtyp", "vlvtrdsgn", "vlvtrdpar", "trdprsmin", "trdprsmax", "trdprsare", "trdprsofs", "trdprssigmin", "trdprssigmax",
                                                   "prsref", "trdgenmin", "trdgenmax", "trdgenofs", "trdgensigmin", "trdgensigmax",
                                                   "drvtrdtyp", "drvtrdsgn", "drvtrdpar", "drvtrdres", "drvtrdofs", "drvtrdprsmin", "drvtrdprsmax", "drvtrdprsare",
                                                   "drvtrdprsofs", "drvtrdprssigmin", "drvtrdprssigmax", "prsref", "drvtrdgenmin", "drvtrdgenmax", "drvtrdgenofs",
                                                   "drvtrdgensigmin", "drvtrdgensigmax", "drvtrdbitsiz", "drvtrdminref", "drvtrdmaxref", "drvtrdltc", "drvtrdminitf", "drvtrdmaxitf",
                                               };
                // Index 0 stands for the unsuffixed name, and 1 to 8 stand for the "_1" to "_8"
                // copies created by AddPreConditionDeviceParameter.
                for (var interfaceNumber = 0; interfaceNumber <= 8; interfaceNumber++)
                {
                    // For interfaceNumber 0 the plain names are looked up, and for 5, names such
                    // as "drvtrdofs_5". Names that do not exist are dropped by the null filter.
                    var i = interfaceNumber;
                    foreach (var deviceParameter in notExistingInternalNames.Select(x => i == 0 ? deviceShell.DeviceParameterList.Find(x) : deviceShell.DeviceParameterList.Find(x + "_" + i)).Where(x => x != null))
                    {
                        deviceParameter.AddInfluencedDeviceParameter(dataBlockDeviceParameter);
                    }
                }
            }

            // "cmpprsflt" and "prsfltord" register the same eight names, so either selector lists
            // all of them as influenced.
            var cmpprsfltParameter = deviceShell.DeviceParameterList.Find("cmpprsflt");
            if (cmpprsfltParameter != null)
            {
                var influencedInternalNames = new List<string> {
                                                                   "prsfltai[0]",
                                                                    "prsfltai[1]",
                                                                    "prsfltai[2]",
                                                                    "prsfltai[3]",
                                                                    "prsfltbi[0]",
                                                                    "prsfltbi[1]",
                                                                    "prsfltbi[2]",
                                                                    "prsfltbi[3]"
                                                                   };
                foreach (var influencedInternalName in influencedInternalNames)
                {
                    cmpprsfltParameter.AddInfluencedDeviceParameter(deviceShell.DeviceParameterList.Find(influencedInternalName));
                }
            }
            var prsfltordParameter = deviceShell.DeviceParameterList.Find("prsfltord");
            if (prsfltordParameter != null)
            {
                var influencedInternalNames = new List<string> {
                                                                   "prsfltai[0]",
                                                                    "prsfltai[1]",
                                                                    "prsfltai[2]",
                                                                    "prsfltai[3]",
                                                                    "prsfltbi[0]",
                                                                    "prsfltbi[1]",
                                                                    "prsfltbi[2]",
                                                                    "prsfltbi[3]"
                                                                   };
                foreach (var influencedInternalName in influencedInternalNames)
                {
                    prsfltordParameter.AddInfluencedDeviceParameter(deviceShell.DeviceParameterList.Find(influencedInternalName));
                }
            }



        }

        /// <summary>
        /// The label is resolved lazily as "&lt;key&gt;_&lt;value&gt;", with negative values
        /// written as "M" plus the absolute value, for example "fcnprf_M3". Without a device model,
        /// or if the key is missing, the number itself is shown.
        /// </summary>
        private static EnumerationValue CreateEnumerationValue(long value, string key, DeviceParameter deviceParameter)
        {
            // The value and key are captured, so each label resolves on its own. The model is read
            // from the parameter's shell each time the text is needed.
            return new EnumerationValue(value, new LocalizedString(() =>
            {
                if (deviceParameter.DeviceShell.DeviceModel == null)
                {
                    return value.ToString();
                }
                // For -2 with key "pmpmstslv" the lookup key is "pmpmstslv_M2", and for 2 it is
                // "pmpmstslv_2", so a positive and a negative value never share a key.
                var localizationKey = key + "_" + (value < 0 ? "M" : "") + Math.Abs(value);
                var localization = deviceParameter.DeviceShell.DeviceModel.GetResourceString(localizationKey, null);
                return localization ?? value.ToString();
            }));
        }

        /// <summary>
        /// Builds or reuses the parameter for one XML element, copies its name and bus addresses,
        /// and places it in the given list. When preCondition is set, a new copy is always created
        /// and named "&lt;name&gt;_&lt;preCondition&gt;", for example "drvtrdofs_3".
        /// </summary>
        private static DeviceParameter EnsureDeviceParameter(
            IDeviceShell deviceShell, SingleElement singleElement, IDeviceParameterList deviceParameterList, bool isDataBlockDeviceParameter = false, int? preCondition = null)
        {
            // The index is cast to ushort and the subindex to byte, so larger values are
            // truncated.
            var canOpenAddress = singleElement.CanOpenAddress == null ? null : new CanOpenAddress((ushort)singleElement.CanOpenAddress.Index, (byte)singleElement.CanOpenAddress.SubIndex) { CanOpenElement = singleElement.CanOpenAddress };

            // The data block flag only chooses the factory. Every step after this is the same for
            // both kinds.
            var deviceParameter = isDataBlockDeviceParameter
                ? FindOrCreateDataBlockDeviceParameter(
                    deviceShell, singleElement, canOpenAddress, preCondition.HasValue)
                : FindOrCreateDeviceParameter(
                    deviceShell, singleElement, canOpenAddress, preCondition.HasValue);

            // The element is kept on the parameter so later steps can reach the XML description.
            // AddPreConditionDeviceParameter, for example, builds its copies from it.
            deviceParameter.SingleElement = singleElement;
            // A reused parameter is renamed here if the XML now gives another name at the same
            // address.
            deviceParameter.InternalName = singleElement.Name + (preCondition.HasValue ? "_" + preCondition.Value : "");
            // A new address object is assigned even when the parameter is reused, so the old
            // object is replaced rather than edited.
            deviceParameter.CanOpenAddress = canOpenAddress;
            // Profibus and Sercos addresses are rebuilt from the element on every call and set to
            // null when the element has none.
            deviceParameter.ProfibusAddress = singleElement.ProfibusAddress == null ? null : new ProfibusAddress(singleElement.ProfibusAddress.Slot, singleElement.ProfibusAddress.Index) { ProfibusElement = singleElement.ProfibusAddress };
            deviceParameter.SercosAddress = singleElement.SercosAddress == null ? null : new SercosAddress(singleElement.SercosAddress.Idn) { SercosElement = singleElement.SercosAddress };
            deviceParameter.IsFoundInXml = true;

            // Additional addresses are appended to whatever the reused parameter already holds.
            // EntangleAdditionalAddresses later links them.
            singleElement.AdditionalCanOpenAddresses.ToList().ForEach(
                x => deviceParameter.AdditionalCanOpenAddresses.Add(new CanOpenAddress((ushort)x.Index, (byte)x.SubIndex) { CanOpenElement = x }));

            singleElement.AdditionalProfibusAddresses.ToList().ForEach(
                x => deviceParameter.AdditionalProfibusAddresses.Add(new ProfibusAddress(x.Slot, x.Index) { ProfibusElement = x }));

            singleElement.AdditionalSercosAddresses.ToList().ForEach(
                x => deviceParameter.AdditionalSercosAddresses.Add(new SercosAddress(x.Idn) { SercosElement = x }));

            // Caches are cleared before the move because the internal name and addresses may have
            // changed above. The parameter is taken off the shell's top-level list and added to
            // the target list, which may be that same list. A parameter still held in an old
            // array's child list stays there; ReInitializeArrayDeviceParameter relies on this to
            // find it by name.
            deviceShell.DeviceParameterList.ClearCache(deviceParameter);
            deviceParameterList.ClearCache(deviceParameter);
            deviceShell.DeviceParameterList.Remove(deviceParameter);
            // Adding after the removal keeps a reused top-level parameter from sitting in the
            // shell list twice.
            deviceParameterList.Add(deviceParameter);

            return deviceParameter;
        }

        /// <summary>
        /// Picks the parameter class from the element type (integer, real or string), and for
        /// integers also the width and sign from the data type string. Without a CANopen address,
        /// or when forceCreate is set, a new object is always made. Otherwise the shell list is
        /// searched by index and subindex, and the object found there is reused only if it has the
        /// same class.
        /// </summary>
        private static DeviceParameter FindOrCreateDeviceParameter(IDeviceShell deviceShell,
                                                                SingleElement singleElement,
                                                                CanOpenAddress canOpenAddress,
                                                                bool forceCreate = false)
        {
            if (singleElement.Type == SingleElementType.Integer)
            {
                IntegerDataType dataType;
                switch (singleElement.DataType)
                {
                    case "u08":
                        dataType = IntegerDataType.Unsigned08;
                        break;
                    // "digi" values are stored as unsigned 8-bit values.
                    case "digi":
                        dataType = IntegerDataType.Unsigned08;
                        break;
                    case "u16":
                        dataType = IntegerDataType.Unsigned16;
                        break;
                    case "u32":
                        dataType = IntegerDataType.Unsigned32;
                        break;
                    // All these multiplexed or mapping types are held as unsigned 32-bit values.
                    case "m16":
                    case "mal":
                    case "m16m32":
                        dataType = IntegerDataType.Unsigned32;
                        break;
                    case "u64":
                        dataType = IntegerDataType.Unsigned64;
                        break;
                    case "s08":
                        dataType = IntegerDataType.Integer08;
                        break;
                    case "s16":
                        dataType = IntegerDataType.Integer16;
                        break;
                    case "s32":
                        dataType = IntegerDataType.Integer32;
                        break;
                    // An unrecognised data type yields null. The callers above dereference the
                    // result, so every element type reaching them must be one of these cases.
                    default:
                        return null;
                }

                // Precondition copies share the original's CANopen address. forceCreate stops them
                // from being resolved to that original.
                if (canOpenAddress == null || forceCreate)
                {
                    // At the top level, a parameter without a CANopen address is a new object on
                    // every rebuild; the previous object stays flagged as not found and is
                    // removed. Inside arrays, ReInitializeArrayDeviceParameter can still match
                    // such a parameter by name.
                    return new IntegerDeviceParameter(deviceShell, canOpenAddress, dataType);
                }
                // An existing parameter is reused only if the parameter at the same index and
                // subindex has the same class. Otherwise a new one is created.
                return deviceShell.DeviceParameterList.Find((ushort)singleElement.CanOpenAddress.Index, (byte)singleElement.CanOpenAddress.SubIndex) as IntegerDeviceParameter ?? new IntegerDeviceParameter(
                    deviceShell, canOpenAddress, dataType);
            }

            // Real elements become double parameters, which take no data type. The same reuse rule
            // applies.
            if (singleElement.Type == SingleElementType.Real)
            {
                if (canOpenAddress == null || forceCreate)
                {
                    return new DoubleDeviceParameter(deviceShell, canOpenAddress);
                }
                return deviceShell.DeviceParameterList.Find((ushort)singleElement.CanOpenAddress.Index, (byte)singleElement.CanOpenAddress.SubIndex) as DoubleDeviceParameter ?? new DoubleDeviceParameter(
                    deviceShell, canOpenAddress);
            }

            // String elements follow the same rule with StringDeviceParameter.
            if (singleElement.Type == SingleElementType.String)
            {
                if (canOpenAddress == null || forceCreate)
                {
                    return new StringDeviceParameter(deviceShell, canOpenAddress);
                }
                return deviceShell.DeviceParameterList.Find((ushort)singleElement.CanOpenAddress.Index, (byte)singleElement.CanOpenAddress.SubIndex) as StringDeviceParameter ?? new StringDeviceParameter(
                    deviceShell, canOpenAddress);
            }

            // Element types other than integer, double and string yield null.
            return null;
        }

        /// <summary>
        /// This is the same type mapping as FindOrCreateDeviceParameter, but it always produces an
        /// IntegerDataBlockDeviceParameter and is used for the first element of a data block.
        /// </summary>
        private static DeviceParameter FindOrCreateDataBlockDeviceParameter(IDeviceShell deviceShell,
                                                                SingleElement singleElement,
                                                                CanOpenAddress canOpenAddress,
                                                                         bool forceCreate = false)
        {
            // Unlike the other factory, this one does not check the element's Type. The first data
            // block element is therefore built as an integer block whatever its type, as long as
            // its data type string is known.
            IntegerDataType dataType;
            switch (singleElement.DataType)
            {
                case "u08":
                    dataType = IntegerDataType.Unsigned08;
                    break;
                case "digi":
                    dataType = IntegerDataType.Unsigned08;
                    break;
                case "u16":
                    dataType = IntegerDataType.Unsigned16;
                    break;
                case "u32":
                    dataType = IntegerDataType.Unsigned32;
                    break;
                case "m16":
                case "mal":
                case "m16m32":
                    dataType = IntegerDataType.Unsigned32;
                    break;
                case "u64":
                    dataType = IntegerDataType.Unsigned64;
                    break;
                case "s08":
                    dataType = IntegerDataType.Integer08;
                    break;
                case "s16":
                    dataType = IntegerDataType.Integer16;
                    break;
                case "s32":
                    dataType = IntegerDataType.Integer32;
                    break;
                default:
                    return null;
            }

            // Reuse requires the earlier object to be a data block parameter too. A plain integer
            // parameter at the same address is not taken over, and a new block parameter is made
            // instead.
            if (canOpenAddress == null || forceCreate)
            {
                return new IntegerDataBlockDeviceParameter(deviceShell, canOpenAddress, dataType);
            }
            return deviceShell.DeviceParameterList.Find((ushort)singleElement.CanOpenAddress.Index, (byte)singleElement.CanOpenAddress.SubIndex) as IntegerDataBlockDeviceParameter ?? new IntegerDataBlockDeviceParameter(
                deviceShell, canOpenAddress, dataType);
        }

        /// <summary>
        /// Keeps a data block parameter and the integer children of its parent array in sync, in
        /// both directions.
        /// </summary>
        private static void EntangleDataBlockDeviceParameterValues(IntegerDataBlockDeviceParameter dataBlockDeviceParameter)
        {
            // This handler reads ParentArrayDeviceParameter each time it runs, so it writes into
            // the array the block belongs to at that moment.
            dataBlockDeviceParameter.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == "Value")
                {
                    var i = -1;
                    // The block value is spread over the children in list order, and children past
                    // the end of the block get 0. A block of [5, 7] with three children gives 5, 7
                    // and 0.
                    dataBlockDeviceParameter.ParentArrayDeviceParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().ToList().ForEach(x =>
                        x.Value = ++i < dataBlockDeviceParameter.Value.Count ? dataBlockDeviceParameter.Value[i] : 0);
                }
            };
            // The member list is taken now, so only integer members present at this point get the
            // child-to-block handler.
            dataBlockDeviceParameter.ParentArrayDeviceParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>().ToList().ForEach(
                x =>
                {
                    x.PropertyChanged += (s, a) =>
                        {
                            if (a.PropertyName == "Value")
                            {
                                // The index is recomputed on every change, so it follows the
                                // member's current place among the integer members.
                                var i = x.ParentArrayDeviceParameter.ChildDeviceParameterList.OfType<IntegerDeviceParameter>()
                                                           .ToList().IndexOf(x);

                                // A block with no value yet counts as empty, so the first member
                                // change builds it from zeros up to that member's index.
                                var previousValues = dataBlockDeviceParameter.Value ?? new List<long>();
                                var newValues = previousValues.ToList();

                                // The block is padded with zeros up to the child's position. With
                                // [5, 7], setting the child at index 3 to 9 gives [5, 7, 0, 9].
                                while (newValues.Count <= i)
                                {
                                    newValues.Add(0);
                                }
                                // The member's value replaces the entry at its own index, and all
                                // other entries keep the block's previous values.
                                newValues[i] = x.Value;

                                // The block is assigned only when its contents actually differ.
                                // Otherwise the handler at 1933 would write back to the children
                                // on every child change.
                                var valueChanged = previousValues.Count != newValues.Count;
                                // With [5, 7] and the member at index 1 set to 7 again, the counts
                                // match and no element differs, so nothing is assigned.
                                if (!valueChanged && previousValues.ToList().Where((t, j) => t != newValues[j]).Any())
                                {
                                    valueChanged = true;
                                }

                                if (valueChanged)
                                {
                                    dataBlockDeviceParameter.Value = newValues;
                                }
                            }
                        };
                });
        }

        /// <summary>
        /// Connects each parameter with every parameter whose primary CANopen, Profibus or Sercos
        /// address matches one of its additional addresses. Both directions are connected, so a
        /// change on either side is copied to the other.
        /// </summary>
        private static void EntangleAdditionalAddresses(IDeviceShell deviceShell)
        {
            // This runs before the numbered precondition copies exist, so none of those copies is
            // linked by this method.
            var allDeviceParameters = deviceShell.DeviceParameterList.GetAll();
            foreach (var x in allDeviceParameters)
            {
                foreach (var canOpenAddress in x.AdditionalCanOpenAddresses)
                {
                    // Every parameter whose primary address matches is linked, so one extra
                    // address can tie a parameter to several others.
                    allDeviceParameters.Where(
                        y =>
                        y.CanOpenAddress != null && y.CanOpenAddress.Index == canOpenAddress.Index
                        && y.CanOpenAddress.SubIndex == canOpenAddress.SubIndex).ToList().ForEach(
                            y =>
                                {
                                    // Two one-way links make the connection work in both
                                    // directions.
                                    EntangleDeviceParameterValues(x, y);
                                    EntangleDeviceParameterValues(y, x);
                                });
                }

                // Profibus addresses match on slot and index together.
                foreach (var profibusAddress in x.AdditionalProfibusAddresses)
                {
                    allDeviceParameters.Where(
                        y =>
                        y.ProfibusAddress != null && y.ProfibusAddress.Slot == profibusAddress.Slot
                        && y.ProfibusAddress.Index == profibusAddress.Index).ToList().ForEach(
                            y =>
                            {
                                EntangleDeviceParameterValues(x, y);
                                EntangleDeviceParameterValues(y, x);
                            });
                }

                foreach (var sercosAddress in x.AdditionalSercosAddresses)
                {
                    // Sercos addresses match on the IDN alone.
                    allDeviceParameters.Where(
                        y =>
                        y.SercosAddress != null && y.SercosAddress.Idn == sercosAddress.Idn).ToList().ForEach(
                            y =>
                                {
                                    EntangleDeviceParameterValues(x, y);
                                    EntangleDeviceParameterValues(y, x);
                                });
                }
            }
        }

        /// <summary>
        /// Sets up one direction only: whenever the referenced parameter reports a Value change,
        /// its byte image is written into the dependent parameter. EntangleAdditionalAddresses
        /// calls this twice per pair to link both ways.
        /// </summary>
        private static void EntangleDeviceParameterValues(DeviceParameter dependentDeviceParameter, DeviceParameter referencedDeviceParameter)
        {
            referencedDeviceParameter.PropertyChanged += (s, a) =>
                {
                    // "Value" is compared as a plain string, so changes to any other property,
                    // such as the selected notation, are ignored.
                    if (a.PropertyName == "Value")
                    {
                        // The raw byte image is copied, so linked parameters need compatible byte
                        // layouts.
                        dependentDeviceParameter.FromByteArray(referencedDeviceParameter.ToByteArray(), true);
                    }
                };
        }
        #endregion Private Methods

    }
}
