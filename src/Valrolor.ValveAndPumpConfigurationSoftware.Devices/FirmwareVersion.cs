using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
	{
	public class FirmwareVersion
		{
		#region Constructors

		public FirmwareVersion(string name)
			{
			Name = name;
			}

		#endregion

		#region Public Properties

		public string Name { get; }

		public bool IsAppDataVersion { get; internal set; }
		public string AppDataFilePath { get; private set; }

		#endregion

		#region Private Properties

		private string FirmwareXml { get; set; }

		#endregion

		#region Public Functions

		/// <summary>
		/// Gets the firmware XML.
		/// </summary>
		/// <returns></returns>
		public string GetFirmwareXml()
			{
			// The result is cached after the first lookup, including an empty string, so later
			// changes to the sources are not seen by this instance.
			if(FirmwareXml != null)
				return FirmwareXml;

			#region Try to find in app data first.

			// Try to load the firmware XML from the Application Data folder.
			// Read the GZipped file first, and if that fails read the non-compressed file.
			AppDataFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				"Valrolor",
				"Valve and Pump Configuration Software",
				"xml",
				Name + ".xml");

			if(File.Exists(AppDataFilePath))
				{
				try
					{
					// Set before reading; reset later if no read from app data succeeds.
					IsAppDataVersion = true;
					// A file that is not valid GZip throws, and reading then falls back to plain
					// text with the same path.
					try
						{
						using(FileStream fileStream = File.Open(AppDataFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
							{
							using(GZipStream zipStream = new GZipStream(fileStream, CompressionMode.Decompress))
								{
								List<int> inputBytes = new List<int>();
								int nextByte = 0;
								while (nextByte != -1)
									{
									nextByte = zipStream.ReadByte();
									if(nextByte != -1)
										inputBytes.Add(nextByte);
									}
								StringBuilder result = new StringBuilder(inputBytes.Count);
								foreach (int b in inputBytes)
									result.Append((char) b);

								return FirmwareXml = result.ToString();
								}
							}
						}
					catch
						{
						using(FileStream fileStream = File.Open(AppDataFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
							{
							using(StreamReader streamReader = new StreamReader(fileStream, Encoding.GetEncoding("ISO-8859-1")))
								{
								var firmwareXml = streamReader.ReadToEnd();
								// An empty file counts as missing and the search moves on to the
								// local store.
								if (!String.IsNullOrEmpty(firmwareXml))
									return FirmwareXml = firmwareXml;
								}
							}
						}
					}
				catch
					{
					}
				}
			#endregion

			// Reached only when app data gave no XML, so the path and flag must not point at a
			// file that was not used.
			AppDataFilePath = null;
			IsAppDataVersion = false;

			#region Then find in the local database.

			var firmwareFromLocalDatabase = ApplicationDataStorage.Current.Find<DataStorageFirmwareVersion>(Name);
			if(!string.IsNullOrEmpty(firmwareFromLocalDatabase?.FirmwareXml))
				{
				return FirmwareXml = firmwareFromLocalDatabase.FirmwareXml;
				}

			#endregion

			#region Finally try to get it from the embedded version of the firmware XML.

			// An empty string marks that no source had the XML; MustBeReadFromDevice tests for
			// this.
			return FirmwareXml = getEmbeddedFirmwareXml() ?? string.Empty;

			#endregion
			}

		/// <summary>
		/// Determines whether this firmware XML needs to be read from the device or not.
		/// </summary>
		/// <returns></returns>
		public bool MustBeReadFromDevice()
			{
			var firmwareXml = GetFirmwareXml();
			return string.IsNullOrEmpty(firmwareXml);
			}

		/// <summary>
		/// Saves the firmware XML if not the embedded version.
		/// </summary>
		public void SaveFirmwareXml(string firmwareXml, bool isReadFromPhysicalDevice)
			{
			var embeddedXml = getEmbeddedFirmwareXml();
			// If this is not the same firmware XML as the one embedded.
			if (firmwareXml != embeddedXml)
				{
				var firmwareVersion = ApplicationDataStorage.Current.Find<DataStorageFirmwareVersion>(Name) ??
					new DataStorageFirmwareVersion
						{
						Name = Name
						};

				firmwareVersion.FirmwareXml = firmwareXml;
				firmwareVersion.HasBeenReadFromPhysicalDevice = isReadFromPhysicalDevice;
				ApplicationDataStorage.Current.Save(firmwareVersion);
				}
				// If we read it from the physical device and the firmware XML is the same as the embedded firmware XML.
			else if (isReadFromPhysicalDevice)
				{
				var firmwareVersion = ApplicationDataStorage.Current.Find<DataStorageFirmwareVersion>(Name) ??
					new DataStorageFirmwareVersion
						{
						Name = Name
						};

				// An empty entry records that the device was read while keeping the embedded XML
				// as the source.
				firmwareVersion.FirmwareXml = string.Empty;
				firmwareVersion.HasBeenReadFromPhysicalDevice = true;
				ApplicationDataStorage.Current.Save(firmwareVersion);
				}
				// Just delete it if we didn't read it from the device and the firmware XML is identical to the embedded one.
			else
				ApplicationDataStorage.Current.Delete(ApplicationDataStorage.Current.Find<DataStorageFirmwareVersion>(Name));
			}
		#endregion

		#region Private Functions

		private string getEmbeddedFirmwareXml()
			{
			var manifestResourceName = GetType().Assembly.GetManifestResourceNames()
				.SingleOrDefault(x => x.EndsWith(Name + ".xml"));
            if (manifestResourceName != null)
                {
                using (var stream = GetType().Assembly.GetManifestResourceStream(manifestResourceName))
                    {
                    if (stream != null)
                        {
						using (StreamReader streamReader = new StreamReader(stream, Encoding.GetEncoding("ISO-8859-1")))
							{
							return streamReader.ReadToEnd();
                            }
                        }
                    }
                }

			return null;
			}

		#endregion
		}
	}
