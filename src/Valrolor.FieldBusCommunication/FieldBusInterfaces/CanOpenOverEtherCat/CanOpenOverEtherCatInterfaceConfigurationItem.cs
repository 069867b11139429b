using telrotia.DataStorage;
using Valrolor.Common;
using System.Net;

namespace Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat
{
    /// <summary>
    /// FullName fixes the type name used by the data storage, so stored items keep loading even if
    /// this class is renamed or moved.
    /// </summary>
    [FullNameProvidingGenericObject(FullName = "Valrolor.ValveAndPumpConfigurationSoftware.FieldBusCommunication.CanOpenOverEtherCatInterfaceConfigurationItem")]
    public class CanOpenOverEtherCatInterfaceConfigurationItem : IGenericObject
    {
        #region Constructors

        /// <summary>
        /// A parameterless constructor is kept for the data storage to create instances when
        /// loading.
        /// </summary>
        public CanOpenOverEtherCatInterfaceConfigurationItem() : base()
        {
        }

        /// <summary>
        /// Throws NullReferenceException if ipEndPoint is null.
        /// </summary>
        public CanOpenOverEtherCatInterfaceConfigurationItem(IPEndPoint ipEndPoint, CanOpenOverEtherCatInterfaceType canOpenOverEtherCatInterfaceType) : this()
        {
            // New items start active.
            Active = true;
            // The address and port are stored as text; CreateIpEndPoint parses them back and
            // returns null on bad values.
            IpAddressAsString = ipEndPoint.Address.ToString();
            PortAsString = ipEndPoint.Port.ToString();
            // The type becomes part of the storage id, so the same endpoint may have one item per
            // interface type.
            CanOpenOverEtherCatInterfaceType = canOpenOverEtherCatInterfaceType;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the active
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Gets or sets the IP address as string
        /// </summary>
        public string IpAddressAsString { get; set; }

        /// <summary>
        /// Gets or sets the port as string
        /// </summary>
        public string PortAsString { get; set; }

        /// <summary>
        /// Gets or sets the CanOpenOverEtherCat interface type
        /// </summary>
        public CanOpenOverEtherCatInterfaceType CanOpenOverEtherCatInterfaceType { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a new IP end point from configuration item properties
        /// </summary>
        /// <returns>IP end point, if any</returns>
        public IPEndPoint CreateIpEndPoint()
        {
            // Parse IP address
            if (!IPAddress.TryParse(IpAddressAsString, out IPAddress address)) { return null; }

            // Parse port
            if (!int.TryParse(PortAsString, out int port)) { return null; }

            // Ensure IP end point
            IPEndPoint ipEndPoint;
            // TryParse accepts any int, but IPEndPoint rejects ports outside 0..65535, for example
            // 70000; that case returns null here instead of throwing.
            try
            {
                ipEndPoint = new IPEndPoint(address, port);
            }
            catch
            {
                // Every constructor failure is reported as null, the same as a parse failure.
                return null;
            }
            // Non-null only when both the address and the port parsed and were accepted.
            return ipEndPoint;
        }

        /// <summary>
        /// Gets a configuration item with matching properties. Creates a new one if one does not exist.
        /// </summary>
        /// <param name="ipEndPoint">IP end point</param>
        /// <param name="interfaceType">Interface type</param>
        /// <returns>New CanOpenOverEtherCatInterfaceConfigurationItem of new item</returns>
        public static CanOpenOverEtherCatInterfaceConfigurationItem EnsureConfigurationItem(IPEndPoint ipEndPoint, CanOpenOverEtherCatInterfaceType interfaceType)
        {
            // Ensure 
            string ipAddress = ipEndPoint.Address.ToString();
            // The id must be built exactly as in GenericObjectId, or Find would never locate
            // stored items.
            string port = ipEndPoint.Port.ToString();
            string genericObjectId = $"{ipAddress}:{port}_{interfaceType}";
            // Find looks the item up by the same id that GenericObjectId produces.
            CanOpenOverEtherCatInterfaceConfigurationItem item = ApplicationDataStorage.Current.Find<CanOpenOverEtherCatInterfaceConfigurationItem>(genericObjectId);
            // Only a missing item is created and saved; an existing item is returned unchanged,
            // even if it is inactive.
            if (item == null)
            {
                // New items are created active.
                item = new CanOpenOverEtherCatInterfaceConfigurationItem(ipEndPoint, interfaceType);
                // The item is saved immediately, so the next call with the same endpoint and type
                // finds it instead of creating a duplicate.
                ApplicationDataStorage.Current.Save(item);
            }
            // Returns the stored item when one exists, otherwise the newly saved one.
            return item;
        }

        /// <summary>
        /// Deletes a configuration item with matching properties if one exists
        /// </summary>
        /// <param name="ipEndPoint">IP end point</param>
        /// <param name="interfaceType">Interface type</param>
        public static void DeleteConfigurationItem(IPEndPoint ipEndPoint, CanOpenOverEtherCatInterfaceType interfaceType)
        {
            // Ensure 
            string ipAddress = ipEndPoint.Address.ToString();
            // Built the same way as in EnsureConfigurationItem so both methods address the same
            // stored item.
            string port = ipEndPoint.Port.ToString();
            // Must stay in the same format as GenericObjectId and EnsureConfigurationItem.
            string genericObjectId = $"{ipAddress}:{port}_{interfaceType}";
            // Looks the item up by that id.
            CanOpenOverEtherCatInterfaceConfigurationItem item = ApplicationDataStorage.Current.Find<CanOpenOverEtherCatInterfaceConfigurationItem>(genericObjectId);
            // Missing items are silently ignored, so deleting twice does no harm.
            if (item != null)
            {
                // Removes the stored item from the data storage.
                ApplicationDataStorage.Current.Delete(item);
            }
        }

        #endregion

        #region IGenericObject members

        /// <summary>
        /// The storage key is derived from mutable properties; changing the address, port or type
        /// after saving changes the id under which the item would be found.
        /// </summary>
        string IGenericObject.GenericObjectId
        {
            // Uses the stored strings as they are, so an item loaded with unparsed text keeps the
            // same key it was saved with.
            get { return $"{IpAddressAsString}:{PortAsString}_{CanOpenOverEtherCatInterfaceType}"; }
        }

        #endregion
    }
}
