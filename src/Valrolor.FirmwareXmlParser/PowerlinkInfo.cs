/*
 * Builds a Powerlink description from an XML element by copying attribute text from the element
 * itself and from its GeneralFeatures and CNFeatures child elements. Values are stored as raw
 * strings with no conversion or checking. The constructor records the current tag and attribute
 * name before each read, so any failure surfaces as one exception naming where reading stopped.
 * Name is fixed text, and FirmwareXmlIndex can be set only from inside the assembly.
 */
using System;
using System.Xml.Linq;

namespace Valrolor.FirmwareXmlParser
{
	/// <summary>
	/// Descibes a firmware xml element.
	/// </summary>
	public class PowerlinkInfo : IElement
	{
		/// <summary>
		/// Each property holds the attribute text exactly as written in the XML; none is parsed, so
		/// callers must convert numbers or flags themselves.
		/// </summary>
		public string ProfileName { get; set; }
		public string DLLFeatureMN { get; set; }
		public string NMTBootTimeNotActive { get; set; }
		public string NMTCycleTimeMin { get; set; }
		public string NMTCycleTimeMax { get; set; }
		public string NMTCycleTimeGranularity { get; set; }
		public string NMTErrorEntries { get; set; }
		public string NWLIPSupport { get; set; }
		public string SDOServer { get; set; }
		public string SDOMaxConnections { get; set; }
		public string SDOMaxParallelConnections { get; set; }
		public string SDOCmdWriteAllByIndex { get; set; }
		public string SDOCmdReadAllByIndex { get; set; }
		public string SDOCmdWriteByName { get; set; }
		public string SDOCmdReadByName { get; set; }
		public string SDOCmdWriteMultParam { get; set; }
		public string NMTFlushArpEntry { get; set; }
		public string NMTNetHostNameSet { get; set; }
		public string PDORPDOChannels { get; set; }
		public string PDORPDOChannelObjects { get; set; }
		public string PDOSelfReceipt { get; set; }
		public string PDOTPDOChannelObjects { get; set; }

		/// <summary>
		/// These three are read from the CNFeatures child element rather than from GeneralFeatures.
		/// </summary>
		public string DLLCNFeatureMultiplex { get; set; }
		public string DLLCNPResChaining { get; set; }
		public string NMTCNSoC2PReq { get; set; }

		/// <summary>
		/// These are read from attributes of the Powerlink element itself.
		/// </summary>
		public string FileCreator { get; set; }
		public string VendorName { get; set; }
		public string FileVersion { get; set; }

		/// <summary>
		/// Fixed text, independent of the XML content.
		/// </summary>
		public string Name { get { return "PowerlinkInfo"; } }

		/// <summary>
		/// Gets the firmware XML index.
		/// </summary>
		/// <value>
		/// The firmware XML index.
		/// </value>
		public int FirmwareXmlIndex { get; internal set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="PowerlinkInfo" /> class.
		/// </summary>
		/// <param name="plNode">The pl node (Powerlink node).</param>
		/// <exception cref="System.Exception"></exception>
		public PowerlinkInfo(XElement plNode)
		{
			// tag and attribute are updated before every read so the catch block can report which
			// read failed.
			string tag = "Powerlink";
			string attribute = "";

			try
			{
				// <Powerlink
				attribute = "ProfileName";
				// A missing attribute makes Attribute return null, so reading Value throws
				// NullReferenceException, which the catch block wraps. A null plNode also fails
				// here and is reported as tag "Powerlink", attribute "ProfileName".
				ProfileName = plNode.Attribute(attribute).Value;

				attribute = "FileCreator";
				FileCreator = plNode.Attribute(attribute).Value;

				attribute = "VendorName";
				VendorName = plNode.Attribute(attribute).Value;

				attribute = "FileVersion";
				FileVersion = plNode.Attribute(attribute).Value;

				// A missing child element is not detected by Element, which returns null; it fails
				// on the next Value read. For example, without GeneralFeatures the error names tag
				// "GeneralFeatures" with attribute "DLLFeatureMN".
				tag = "GeneralFeatures";
				var node = plNode.Element(tag);

				attribute = "DLLFeatureMN";
				DLLFeatureMN = node.Attribute(attribute).Value;

				attribute = "NMTBootTimeNotActive";
				NMTBootTimeNotActive = node.Attribute(attribute).Value;

				attribute = "NMTCycleTimeMin";
				NMTCycleTimeMin = node.Attribute(attribute).Value;

				attribute = "NMTCycleTimeMax";
				NMTCycleTimeMax = node.Attribute(attribute).Value;

				attribute = "NMTCycleTimeGranularity";
				NMTCycleTimeGranularity = node.Attribute(attribute).Value;

				attribute = "NMTErrorEntries";
				NMTErrorEntries = node.Attribute(attribute).Value;

				attribute = "NWLIPSupport";
				NWLIPSupport = node.Attribute(attribute).Value;

				attribute = "SDOServer";
				SDOServer = node.Attribute(attribute).Value;

				attribute = "SDOMaxConnections";
				SDOMaxConnections = node.Attribute(attribute).Value;

				attribute = "SDOMaxParallelConnections";
				SDOMaxParallelConnections = node.Attribute(attribute).Value;

				attribute = "SDOCmdWriteAllByIndex";
				SDOCmdWriteAllByIndex = node.Attribute(attribute).Value;

				attribute = "SDOCmdReadAllByIndex";
				SDOCmdReadAllByIndex = node.Attribute(attribute).Value;

				attribute = "SDOCmdWriteByName";
				SDOCmdWriteByName = node.Attribute(attribute).Value;

				attribute = "SDOCmdReadByName";
				SDOCmdReadByName = node.Attribute(attribute).Value;

				attribute = "SDOCmdWriteMultParam";
				SDOCmdWriteMultParam = node.Attribute(attribute).Value;

				attribute = "NMTFlushArpEntry";
				NMTFlushArpEntry = node.Attribute(attribute).Value;

				attribute = "NMTNetHostNameSet";
				NMTNetHostNameSet = node.Attribute(attribute).Value;

				attribute = "PDORPDOChannels";
				PDORPDOChannels = node.Attribute(attribute).Value;

				attribute = "PDORPDOChannelObjects";
				PDORPDOChannelObjects = node.Attribute(attribute).Value;

				attribute = "PDOSelfReceipt";
				PDOSelfReceipt = node.Attribute(attribute).Value;

				attribute = "PDOTPDOChannelObjects";
				PDOTPDOChannelObjects = node.Attribute(attribute).Value;

				// <CNFeatures
				tag = "CNFeatures";
				// Same pattern: without CNFeatures the error names tag "CNFeatures" with attribute
				// "DLLCNFeatureMultiplex".
				var cnNode = plNode.Element(tag);

				attribute = "DLLCNFeatureMultiplex";
				DLLCNFeatureMultiplex = cnNode.Attribute(attribute).Value;

				attribute = "DLLCNPResChaining";
				DLLCNPResChaining = cnNode.Attribute(attribute).Value;

				attribute = "NMTCNSoC2PReq";
				NMTCNSoC2PReq = cnNode.Attribute(attribute).Value;
			}
			catch (Exception ex)
			{
				// The original exception is kept as InnerException. Because the constructor
				// throws, a partly filled instance is never returned.
				throw new Exception("Tag \"" + tag + "\" attribute \"" + attribute + "\" wrong or missing.", ex);
			}
		}
	}
}
