using System;
using System.Linq;
using System.Management;
using Ixxat.Vci4;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat
{
    /// <summary>
    /// Validates the driver installation.
    /// </summary>
    public class IxxatValidator : MarshalByRefObject
    {
        /// <summary>
        /// Validates an IXXAT driver installation.
        /// </summary>
        public void ValidateInstallation()
        {
            // Create the singleton instance of the VciDeviceManager
            _ = VciServer.Instance().DeviceManager;
        }

        /// <summary>
        /// Determines whether IXXAT is installed in the GAC.
        /// </summary>
        /// <param name="description">
        /// The description.
        /// </param>
        /// <returns>
        /// <c>true</c> if IXXAT is installed, otherwise <c>false</c>.
        /// </returns>
        public bool IsIxxatInstalledInGAC(out string description)
        {
            // Queries the Windows system drivers through WMI and takes the first one whose
            // description contains "USB-to-CAN", ignoring case. The GAC is not consulted.
            var objDriver = new ManagementObjectSearcher(new SelectQuery("Win32_SystemDriver"))
                .Get()
                .Cast<ManagementObject>()
                .FirstOrDefault(x => 
                    x["Description"].ToString().ToLowerInvariant().Contains("USB-to-CAN".ToLowerInvariant()));

            // description is null if no driver matched or reading it failed. The return value
            // depends only on whether a driver matched.
            try
            {
                description = objDriver?["Description"]?.ToString();
            }
            catch
            {
                description = null;
            }
            
            return objDriver != null;
        }
    } //Class IxxatValidator
} //Namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat
