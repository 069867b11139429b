using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public static class FirmwareVersionProvider
    {
        #region Methods

        /// <summary>
        /// Builds the list in priority order (app data files, then stored data, then embedded
        /// resources); a name already present is skipped, so the first source to supply a name
        /// wins.
        /// </summary>
        public static IEnumerable<FirmwareVersion> GetAvailableFirmwareVersions(bool embeddedVersionsOnly = false)
        {
            var result = new List<FirmwareVersion>();

            // Get versions from application data folder first, as these override builtin versions
            if (!embeddedVersionsOnly)
            {
                var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                   "Valrolor", "Valve and Pump Configuration Software", "xml");
                if (Directory.Exists(directory))
                {
                    // Only files with an .xml extension, in any case, count; the file name without
                    // its extension becomes the version name. Duplicate names within the folder
                    // are not filtered.
                    new DirectoryInfo(directory).GetFiles().Where(x => x.Extension.ToLowerInvariant() == ".xml")
                        .Select(x => x.Name.Replace(x.Extension, "")).ToList().ForEach(x => result.Add(new FirmwareVersion(x) { IsAppDataVersion = true }));
                }

                // Get versions from application data storage as well
                ApplicationDataStorage.Current.Select<DataStorageFirmwareVersion>().Where(x => result.All(y => y.Name != x.Name)).ToList().ForEach(x => result.Add(new FirmwareVersion(x.Name)));
            }

            // Get versions from embedded settings
            getEmbeddedResourceFirmwareVersions().Where(x => result.All(y => y.Name != x)).ToList().ForEach(x => result.Add(new FirmwareVersion(x)));

            return result;
        }

        public static IEnumerable<FirmwareVersion> GetAvailableDcvFirmwareVersions(bool embeddedVersionsOnly = false)
        {
            return GetAvailableFirmwareVersions(embeddedVersionsOnly).Where(x => IsDcv(x.Name));
        }

        public static IEnumerable<FirmwareVersion> GetAvailableAcvFirmwareVersions(bool embeddedVersionsOnly = false)
        {
            return GetAvailableFirmwareVersions(embeddedVersionsOnly).Where(x => IsAcv(x.Name));
        }

        /// <summary>
        /// Returns all RKP versions
        /// </summary>
        public static IEnumerable<FirmwareVersion> GetAvailableRkpFirmwareVersions(bool embeddedVersionsOnly = false)
        {
            return GetAvailableFirmwareVersions(embeddedVersionsOnly).Where(x => IsRkp(x.Name));
        }

        /// <summary>
        /// Long part numbers carry the family code at index 12, e.g. "D0D262791164-C" has "-C"
        /// there. The length must exceed 17, so a name of 17 characters or fewer is never RKP.
        /// </summary>
        public static bool IsRkp(string firmwareVersion)
        {
            // Example: D0D262791164-C
            // 12-14: "-C"

            return string.IsNullOrEmpty(firmwareVersion) == false && firmwareVersion.Length > MinSizeOfValrolorPartNumbers && firmwareVersion.Substring(12, 2).Equals("-C", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Names longer than 17 characters are checked for "-D" at index 12; shorter names only
        /// count as ACV when they start with a frozen ACV prefix such as "CA56963-".
        /// </summary>
        public static bool IsAcv(string firmwareVersion)
        {
            // Example: CA56963-064xxxx, D0D262791192-D
            // 12-14: "-D" (or CA56963)

            return string.IsNullOrEmpty(firmwareVersion) == false && (firmwareVersion.Length > MinSizeOfValrolorPartNumbers
                ? firmwareVersion.Substring(12, 2).Equals("-D", StringComparison.InvariantCultureIgnoreCase)
                : AcvFrozenVersionsList.Any(x => firmwareVersion.StartsWith(x)));
        }

        /// <summary>
        /// Checks if this is a DCV P and Q digital product
        /// </summary>
        /// <param name="firmwareVersion">The firmware version</param>
        public static bool IsDcvPQ(string firmwareVersion)
        {
            // Example: CA56962-066xxxx, D0D262791163-B
            // 12-14: "-B" (or CA56962)

            return string.IsNullOrEmpty(firmwareVersion) == false && (firmwareVersion.Length > MinSizeOfValrolorPartNumbers
                ? firmwareVersion.Substring(12, 2).Equals("-B", StringComparison.InvariantCultureIgnoreCase)
                : DcvPQFrozenVersionsList.Any(x => firmwareVersion.StartsWith(x)));
        }

        /// <summary>
        /// Checks if this is a Q only variant
        /// </summary>
        /// <param name="firmwareVersion">The firmware version</param>
        public static bool IsDcvQ(string firmwareVersion)
        {
            // 12-14: "-A"

            return string.IsNullOrEmpty(firmwareVersion) == false && firmwareVersion.Length > MinSizeOfValrolorPartNumbers && firmwareVersion.Substring(12, 2).Equals("-A", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Checks if this is a DCV P and Q or a DCV Q only digital product
        /// </summary>
        /// <param name="firmwareVersion">The firmware version</param>
        public static bool IsDcv(string firmwareVersion)
        {
            // A null or empty name is rejected before either family check runs.
            return string.IsNullOrEmpty(firmwareVersion) == false && (IsDcvPQ(firmwareVersion) || IsDcvQ(firmwareVersion));
        }

        public static FirmwareVersion GetFirmwareVersion(string name)
        {
            return new FirmwareVersion(name);
        }

        /// <summary>
        /// Returns a matching FieldBusType for the given name
        /// </summary>
        /// <param name="name">Name of FirmwareVersion</param>
        /// <returns>FieldBusType that matches name</returns>
        public static FieldBusType GetFieldBusType(string name)
        {
            // A null name gives Unknown rather than throwing.
            if (name == null)
            {
                return FieldBusType.Unknown;
            }

            // First check B99 naming convention, otherwise compare variations of name beyond the first 6 characters to find match
            if (name.StartsWith("B99125", StringComparison.CurrentCultureIgnoreCase) ||
                name.StartsWith("B99224", StringComparison.CurrentCultureIgnoreCase) ||
                name.StartsWith("B99316", StringComparison.CurrentCultureIgnoreCase) ||
                name.StartsWith("B99344", StringComparison.CurrentCultureIgnoreCase) ||
                name.StartsWith("CA56962", StringComparison.CurrentCultureIgnoreCase) ||
                name.StartsWith("CA56963", StringComparison.CurrentCultureIgnoreCase) ||
                name.StartsWith("CB89143", StringComparison.CurrentCultureIgnoreCase) ||
                name.StartsWith("CC54146", StringComparison.CurrentCultureIgnoreCase) ||
                name.StartsWith("CD36664", StringComparison.CurrentCultureIgnoreCase))
            {
                return FieldBusType.CanOpen;
            }

            if (name.StartsWith("B99225", StringComparison.CurrentCultureIgnoreCase) ||
                name.StartsWith("CB68758", StringComparison.CurrentCultureIgnoreCase))
            {
                return FieldBusType.Profibus;
            }

            if (name.StartsWith("B99226", StringComparison.CurrentCultureIgnoreCase) ||
                name.StartsWith("B99476", StringComparison.CurrentCultureIgnoreCase))
            {
                return FieldBusType.EtherCat;
            }

            if (name.StartsWith("B99282", StringComparison.CurrentCultureIgnoreCase))
            {
                // FieldBusType Varan is for device versions that use Q with the analogue input and analogue output near the end of the name
                return FieldBusType.Varan;
            }
            if (name.StartsWith("B99475", StringComparison.CurrentCultureIgnoreCase))
            {
                // FieldBusType Varan is for device versions that use PQ with the analogue input and analogue output near the end of the name
                return FieldBusType.Varan;
            }

            if (name.StartsWith("B99133", StringComparison.CurrentCultureIgnoreCase))
            {
                return FieldBusType.Powerlink;
            }

            if (name.StartsWith("B99477", StringComparison.CurrentCultureIgnoreCase))
            {
                return FieldBusType.Profinet;
            }

            return FieldBusType.Unknown;
        }

        /// <summary>
        /// Deletes every .xml file in the app data firmware folder. A file that cannot be deleted
        /// is silently kept, and the rest are still tried.
        /// </summary>
        public static void Clear()
        {
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
               "Valrolor", "Valve and Pump Configuration Software", "xml");
            if (Directory.Exists(directory))
            {
                new DirectoryInfo(directory).GetFiles().Where(x => x.Extension.ToLowerInvariant() == ".xml")
                    .ToList().ForEach(x =>
                    {
                        try
                        {
                            x.Delete();
                        }
                        catch
                        {
                        }
                    });
            }
        }

        /// <summary>
        /// This method is used to convert the old back end user application data storage format to the new structure.
        /// It deletes the old firmware versions storage engine and replaces it with the new one.
        /// We don't actually need to copy anything over.
        /// </summary>
        public static void Convert()
        {
            // Carries over entries whose version is not embedded, keeping their XML. An entry
            // counts as read from a device when its zipped byte code is non-empty.
            ApplicationDataStorage.Current.Select<DataStorageDeviceFirmwareXml>().Where(x => getEmbeddedResourceFirmwareVersions().Contains(x.FirmwareVersion) == false).ToList().ForEach(x => ApplicationDataStorage.Current.Save(new DataStorageFirmwareVersion { Name = x.FirmwareVersion, FirmwareXml = x.DeviceFirmwareXml, HasBeenReadFromPhysicalDevice = x.ZippedDeviceFirmwareXmlByteCode.Any() }));
            // An embedded version read from a device is saved with empty XML, so the embedded XML
            // stays the source (as in FirmwareVersion.SaveFirmwareXml).
            ApplicationDataStorage.Current.Select<DataStorageDeviceFirmwareXml>().Where(x => getEmbeddedResourceFirmwareVersions().Contains(x.FirmwareVersion) && x.ZippedDeviceFirmwareXmlByteCode.Any()).ToList().ForEach(x => ApplicationDataStorage.Current.Save(new DataStorageFirmwareVersion { Name = x.FirmwareVersion, FirmwareXml = string.Empty, HasBeenReadFromPhysicalDevice = true }));
            // The old store is removed only after both copy passes have read from it.
            ApplicationDataStorage.Current.Delete<DataStorageDeviceFirmwareXml>();

            // Stored entries that duplicate an embedded version are dropped unless they were read
            // from a physical device.
            ApplicationDataStorage.Current.Select<DataStorageFirmwareVersion>().Where(x => getEmbeddedResourceFirmwareVersions().Contains(x.Name)).Where(x => x.HasBeenReadFromPhysicalDevice == false).ToList().ForEach(x => ApplicationDataStorage.Current.Delete(x));
        }

        #endregion

        #region Privates

        private static IEnumerable<string> getEmbeddedResourceFirmwareVersions()
        {
            // Resource names are dotted paths, so the version is the last segment once ".xml" is
            // removed, e.g. "A.B.D0D262791164-C.xml" gives "D0D262791164-C". The match on ".xml"
            // is case-sensitive here, unlike the app data folder.
            return typeof(FirmwareVersion).Assembly.GetManifestResourceNames().Where(x => x.EndsWith(".xml") && !x.EndsWith("._Internal.xml")).Select(x => x.Replace(".xml", "")).Select(x => x.Substring(x.LastIndexOf(".", StringComparison.Ordinal) + 1));
        }

        public static bool IsDcv2(string firmwareVersion)
        {
            return string.IsNullOrEmpty(firmwareVersion) == false && Dcv2List.Any(firmwareVersion.StartsWith);
        }

        public static bool IsDcv3(string firmwareVersion)
        {
            return string.IsNullOrEmpty(firmwareVersion) == false && Dcv3List.Any(firmwareVersion.StartsWith);
        }

        public static int GetDvNumber(string firmwareVersion)
        {
            if (string.IsNullOrEmpty(firmwareVersion) == false)
            {
                // Frozen names carry no DV number; other names need at least 12 characters, e.g.
                // "D0D262791164-C" gives "164" from index 9, which parses to 164. Non-numeric
                // digits give 0.
                if (IsFrozenVersion(firmwareVersion) == false && firmwareVersion.Length >= 12)
                {
                    var dvNumber = firmwareVersion.Substring(9, 3);
                    return int.TryParse(dvNumber, out var result) ? result : 0;
                }

                return 0;
            }

            return 0;
        }

        /// <summary>
        /// True only when the name starts with one of the frozen ACV or DCV PQ prefixes, each of
        /// which ends with "-".
        /// </summary>
        public static bool IsFrozenVersion(string firmwareVersion)
        {
            var frozenVersion = false;
            if (string.IsNullOrEmpty(firmwareVersion) == false)
            {
                frozenVersion |= AcvFrozenVersionsList.Any(x => firmwareVersion.StartsWith(x));
                frozenVersion |= DcvPQFrozenVersionsList.Any(x => firmwareVersion.StartsWith(x));
            }

            return frozenVersion;
        }

        private static List<string> AcvFrozenVersionsList = new List<string>
        {
            "CA56963-",
            "CB68758-",
            "CB89143-"
        };

        private static List<string> DcvPQFrozenVersionsList = new List<string>
        {
            "CA56962-"
        };

        private static List<string> Dcv2List = new List<string>
        {
            "B99125",
            "B99224",
            "B99225",
            "B99226",
            "B99282",
            "B99344",
            "CA56962",
            "CA56963",
            "CB68758",
            "CB89143"
        };

        private static List<string> Dcv3List = new List<string>
        {
            "B99133",
            "B99316",
            "B99475",
            "B99476",
            "B99477"
        };

        /// <summary>
        /// Names longer than this are treated as long part numbers with a family code at index 12;
        /// shorter ones fall back to the frozen prefix lists.
        /// </summary>
        private const int MinSizeOfValrolorPartNumbers = 17;

        #endregion
    }
}
