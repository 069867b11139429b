using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace telrotia.DataStorage
{
    /// <summary>
    /// Abstract base class offering a common implementation for making use of an injected GenericEntityDataStorage object.
    /// </summary>
    public abstract class DataStorageService : IDataStorageService
    {
        #region construction

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="genericEntityDataStorage"><see cref="IGenericEntityDataStorage"/> object to store <see cref="IGenericEntity"/> objects.</param>
        /// <exception cref="ArgumentNullException">Thrown if passed genericEntityDataStorage is null.</exception>
        protected DataStorageService(IGenericEntityDataStorage genericEntityDataStorage)
        {
            if (genericEntityDataStorage == null)
            {
                throw new ArgumentNullException("genericEntityDataStorage");
            }

            this.GenericEntityDataStorage = genericEntityDataStorage;
        }

        #endregion

        #region private properties

        /// <summary>
        /// Gets the currently used GenericEntityDataStorage object.
        /// </summary>
        private IGenericEntityDataStorage GenericEntityDataStorage { get; set; }

        #endregion


        #region create / update

        /// <summary>
        /// Saves a generic entity.
        /// </summary>
        /// <param name="genericEntity">Generic entity.</param>
        public void Save(GenericEntity genericEntity)
        {
            this.GenericEntityDataStorage.Save(genericEntity);
        }

        /// <summary>
        /// Saves generic entities.
        /// </summary>
        /// <param name="genericEntities">List of generic entities.</param>
        public void Save(IList<GenericEntity> genericEntities)
        {
            this.GenericEntityDataStorage.Save(genericEntities);
        }

        #endregion


        #region read

        /// <summary>
        /// Finds a generic entity.
        /// </summary>
        /// <param name="id">Generic entity id.</param>
        /// <param name="applicationKey">Application key.</param>
        /// <param name="fullClassName">Full class name of generic object.</param>
        /// <returns>Found generic entity.</returns>
        public GenericEntity Find(string id, string applicationKey, string fullClassName)
        {
            return this.GenericEntityDataStorage.Find(id, applicationKey, fullClassName);
        }

        /// <summary>
        /// Selects all generic entities of one type.
        /// </summary>
        /// <param name="applicationKey">Application key.</param>
        /// <param name="fullClassName">Full class name of generic object.</param>
        /// <returns>Found list of generic entities.</returns>
        public IList<GenericEntity> Select(string applicationKey, string fullClassName)
        {
            return this.GenericEntityDataStorage.Select(applicationKey, fullClassName);
        }

        #endregion


        #region delete

        /// <summary>
        /// Deletes a generic entity.
        /// </summary>
        /// <param name="genericEntity">Generic entity.</param>
        public void Delete(GenericEntity genericEntity)
        {
            this.GenericEntityDataStorage.Delete(genericEntity);
        }

        /// <summary>
        /// Deletes generic entities.
        /// </summary>
        /// <param name="genericEntities">List of generic entities.</param>
        public void Delete(IList<GenericEntity> genericEntities)
        {
            this.GenericEntityDataStorage.Delete(genericEntities);
        }

        /// <summary>
        /// Deletes all generic entities of one type.
        /// </summary>
        /// <param name="applicationKey">Application key.</param>
        /// <param name="fullClassName">Full class name of generic object.</param>
        public void Delete(string applicationKey, string fullClassName)
        {
            this.GenericEntityDataStorage.Delete(applicationKey, fullClassName);
        }

        /// <summary>
        /// Deletes all generic entities.
        /// </summary>
        /// <param name="applicationKey">Application key.</param>
        public void Delete(string applicationKey)
        {
            this.GenericEntityDataStorage.Delete(applicationKey);
        }

        #endregion


        #region storage information

        /// <summary>
        /// Finds all full class names of all existing entities.
        /// </summary>
        /// <param name="applicationKey">Application key.</param>
        /// <returns>List of all full class names of all existing entities.</returns>
        public IList<string> FindFullClassNames(string applicationKey)
        {
            return this.GenericEntityDataStorage.FindFullClassNames(applicationKey);
        }

        /// <summary>
        /// Finds all application keys of all existing entities.
        /// </summary>
        /// <param name="administratorCredentials">Administrator credentials.</param>
        /// <returns>List of all application keys of all existing entities.</returns>
        public IList<string> FindApplicationKeys(ClientCredentials administratorCredentials)
        {
            if (administratorCredentials == null ||
                administratorCredentials.UserName == null)
            {
                return new List<string>();
            }

            string serviceAdminName = this.ServiceAdministratorCredentials != null &&
                                      this.ServiceAdministratorCredentials.UserName != null ? this.ServiceAdministratorCredentials.UserName.UserName : null;
            string serviceAdminPassword = this.ServiceAdministratorCredentials != null &&
                                          this.ServiceAdministratorCredentials.UserName != null ? this.ServiceAdministratorCredentials.UserName.Password : null;

            if (serviceAdminName != null &&
                administratorCredentials.UserName.UserName == serviceAdminName &&
                administratorCredentials.UserName.Password == serviceAdminPassword)
            {
                return this.GenericEntityDataStorage.FindApplicationKeys();
            }

            return new List<string>();
        }

        protected abstract ClientCredentials ServiceAdministratorCredentials { get; }

        #endregion
    }
}
