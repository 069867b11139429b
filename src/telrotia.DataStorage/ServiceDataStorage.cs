/*
 * Connects DataStorageBase to a GenericEntityServiceDataStorage for one application key, passing
 * the binding, endpoint and service credentials on unchanged. The application key goes to both the
 * base and the backend.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace telrotia.DataStorage
{
    public sealed class ServiceDataStorage : DataStorageBase
    {
        /// <summary>
        /// For use without administrator credentials: passes null for both the administrator user
        /// name and password.
        /// </summary>
        public ServiceDataStorage(
            string applicationKey,
            Binding binding,
            EndpointAddress endpointAddress,
            string serviceUserName,
            string servicePassword)
            : this(applicationKey, binding, endpointAddress, serviceUserName, servicePassword, null, null)
        {
        }

        public ServiceDataStorage(
            string applicationKey,
            Binding binding,
            EndpointAddress endpointAddress,
            string serviceUserName,
            string servicePassword,
            string administratorUserName,
            string administratorPassword)
            : base(applicationKey, new GenericEntityServiceDataStorage(applicationKey, binding, endpointAddress, serviceUserName, servicePassword, administratorUserName, administratorPassword))
        {
        }
    }
}
