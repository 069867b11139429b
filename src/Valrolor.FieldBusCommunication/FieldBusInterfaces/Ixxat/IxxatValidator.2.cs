/*
 * Checks for the Ixxat driver stack: one method calls the VCI device manager, the other searches
 * WMI system drivers for a USB-to-CAN description.
 */
using Valrolor.FieldBusCommunication.Exceptions;
using System.Linq;
using System.Management;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat
{
	public class IxxatValidator : System.MarshalByRefObject
	{
		public void ValidateInstallation()
		{
			var checkIxxat = global::Ixxat.Vci3.VciServer.GetDeviceManager();
		}

		public bool IsIxxatInstalledInGAC(out string description)
		{
			ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery("Win32_SystemDriver"));
			// The first driver whose description contains "USB-to-CAN", ignoring case, is taken;
			// when none matches, the catch leaves description null and false is returned.
			ManagementObject obj = searcher.Get().Cast<ManagementObject>().FirstOrDefault(x => x["Description"].ToString().ToLowerInvariant().Contains("USB-to-CAN".ToLowerInvariant()));
			description = null;
			try
			{
				description = obj["Description"].ToString();
			}
			catch
			{ }
			return obj != null;
		}
	}
}
