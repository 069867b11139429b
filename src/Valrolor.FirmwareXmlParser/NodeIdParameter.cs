using System;
using System.Collections.Generic;
using System.Linq;

namespace Valrolor.FirmwareXmlParser
{
    /// <summary>
    /// Holds one fixed dictionary entry (Index, SubIndex) and the base value plus bus that build
    /// its address expression; instances are created only through the static list below.
    /// </summary>
    class NodeIdParameter
    {
        /// <summary>
        /// The parameterless constructor lets the list use object initializers while the private
        /// setters keep entries read-only elsewhere.
        /// </summary>
        private NodeIdParameter() { }

        private NodeIdParameter(int index, int subIndex, int dfxValue, string bus)
        {
            Index = index;
            SubIndex = subIndex;
            DfxValue = dfxValue;
            Bus = bus;
        }

        public int Index { get; private set; }

        public int SubIndex { get; private set; }

        public int DfxValue { get; private set; }

        /// <summary>
        /// Gets the bus.  Valid values are "", "L", "W", or "LW".
        /// </summary>
        public string Bus { get; private set; }

        /// <summary>
        /// Gets the DFX expression.  Example "0x4E40 + $LocNODEID".
        /// </summary>
        public string Dfx
        {
            get
            {
                // X4 pads to four hex digits, so DfxValue 0x80 gives "0x0080 + ".
                string dfx = string.Format("0x{0:X4} + ", DfxValue);
                // ToUpper makes "w" and "W" equivalent; a null Bus throws here.
                switch (Bus.ToUpper())
                {
                    case "W":
                        dfx += "$WideNODEID";
                        break;
                    case "L":
                        dfx += "$LocNODEID";
                        break;
                    case "LW":
                        dfx += "$NODEID";
                        break;
                    // An empty bus leaves the trailing "0x.... + " with no node term.
                    case "":
                        break;
                    default:
                        // An unrecognised bus is written into the expression text instead of
                        // throwing, so a search for it finds nothing.
                        dfx += string.Format("unknown NodeIdParameter.Bus \" {0}\"", Bus);
                        break;
                }
                return dfx;
            }
        }
        /// <summary>
        /// True only when both index and subindex match.
        /// </summary>
        public bool Equals(int index, int subIndex)
        {
            if (!Index.Equals(index) || !SubIndex.Equals(subIndex))
                return false;

            return true;
        }

        /// <summary>
        /// Returns "" when the entry does not match, so callers can try every list entry and keep
        /// the non-empty result.
        /// </summary>
        public string GetDfx(int index, int subIndex)
        {
            if (Index.Equals(index))
            {
                if (SubIndex.Equals(subIndex))
                {
                    return Dfx;
                }
            }
            return "";
        }


        /// <summary>
        /// List of Special Addresses from command_master.xml.
        /// Populated by hand rather that xml parsing because only used here.
        /// Its easier to add and maintain here than to create the XML parsing and test to add them to the Channel class.
        /// The upside to this is the changes to this list is tracked in source control with
        /// all the other changes that require to this class to support.
        /// </summary>
        public static readonly List<NodeIdParameter> NodeIdParameterList = new List<NodeIdParameter>()
        {
            new NodeIdParameter()
            {
                // Each Index/SubIndex pair appears once, so at most one entry gives a non-empty
                // result for a pair.
                Index = 0x1014,
                SubIndex = 0,
                DfxValue = 0x0080,
                Bus = "W"
            },
            new NodeIdParameter()
            {
                Index = 0x1200,
                SubIndex = 1,
                DfxValue = 0x0600,
                Bus = "W"
            },

            new NodeIdParameter(){Index=0x1200, SubIndex=2, DfxValue = 0x0580, Bus="W"},
            new NodeIdParameter(){Index=0x1400, SubIndex=1, DfxValue = 0x0200, Bus="W"},
            new NodeIdParameter(){Index=0x1401, SubIndex=1, DfxValue = 0x0300, Bus="W"},
            new NodeIdParameter(){Index=0x1402, SubIndex=1, DfxValue = 0x0400, Bus="W"},
            new NodeIdParameter(){Index=0x1403, SubIndex=1, DfxValue = 0x0500, Bus="W"},
            new NodeIdParameter(){Index=0x1800, SubIndex=1, DfxValue = 0x0180, Bus="W"},
            new NodeIdParameter(){Index=0x1801, SubIndex=1, DfxValue = 0x0280, Bus="W"},
            new NodeIdParameter(){Index=0x1802, SubIndex=1, DfxValue = 0x0380, Bus="W"},
            new NodeIdParameter(){Index=0x1803, SubIndex=1, DfxValue = 0x0480, Bus="W"},

            new NodeIdParameter(){Index=0x5400, SubIndex=1, DfxValue = 0x0200, Bus="L"},
            new NodeIdParameter(){Index=0x5401, SubIndex=1, DfxValue = 0x0300, Bus="L"},
            new NodeIdParameter(){Index=0x5402, SubIndex=1, DfxValue = 0x0400, Bus="L"},
            new NodeIdParameter(){Index=0x5403, SubIndex=1, DfxValue = 0x0500, Bus="L"},
            new NodeIdParameter(){Index=0x5800, SubIndex=1, DfxValue = 0x0180, Bus="L"},
            new NodeIdParameter(){Index=0x5801, SubIndex=1, DfxValue = 0x0280, Bus="L"},
            new NodeIdParameter(){Index=0x5802, SubIndex=1, DfxValue = 0x0380, Bus="L"},
            new NodeIdParameter(){Index=0x5803, SubIndex=1, DfxValue = 0x0480, Bus="L"}
        };
    }
}
