using System;
using System.Collections.Generic;
using System.Linq;

namespace telrotia.DataStorage
{
    /// <summary>
    /// Abstract base class offering a common implementation for making use of an injected GenericEntityDataStorage object.
    /// A DataStorageBase object encapsulates an application key which is passed to the injected GenericEntityDataStorage
    /// object on CRUD operations.
    /// </summary>
    public abstract class DataStorageBase : IDataStorage
    {
        #region construction

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="applicationKey">Application key to use.</param>
        /// <param name="genericEntityDataStorage"><see cref="IGenericEntityDataStorage"/> object to store <see cref="IGenericEntity"/> objects.</param>
        /// <exception cref="ArgumentException">Thrown if passed application key is null or empty.</exception>
        /// <exception cref="ArgumentNullException">Thrown if passed genericEntityDataStorage is null.</exception>
        public DataStorageBase(string applicationKey, IGenericEntityDataStorage genericEntityDataStorage)
        {
            if (string.IsNullOrEmpty(applicationKey))
            {
                throw new ArgumentException("Invalid application key", "applicationKey");
            }

            if (genericEntityDataStorage == null)
            {
                throw new ArgumentNullException("genericEntityDataStorage");
            }

            this.ApplicationKey = applicationKey;
            this.GenericEntityDataStorage = genericEntityDataStorage;
        }

        #endregion


        #region public properties

        /// <summary>
        /// Gets the application key.
        /// </summary>
        public string ApplicationKey { get; private set; }

        #endregion


        #region private properties

        /// <summary>
        /// Gets the currently used GenericEntityDataStorage object.
        /// </summary>
        private IGenericEntityDataStorage GenericEntityDataStorage { get; set; }

        #endregion


        #region create / update

        /// <summary>
        /// Saves a generic object.
        /// </summary>
        /// <typeparam name="T">Type of generic object.</typeparam>
        /// <param name="genericObject">Generic object.</param>
        public void Save<T>(T genericObject) where T : IGenericObject
        {
            if (genericObject == null)
            {
                return;
            }

            GenericEntity genericEntity = new GenericEntity(genericObject, this.ApplicationKey);
            if (genericEntity.XmlSerialization != null)
            {
                this.GenericEntityDataStorage.Save(genericEntity);
            }
        }

        /// <summary>
        /// Saves generic objects.
        /// </summary>
        /// <typeparam name="T">Type of generic object.</typeparam>
        /// <param name="genericObjects">List of generic objects.</param>
        public void Save<T>(IList<T> genericObjects) where T : IGenericObject
        {
            if (genericObjects == null || genericObjects.Count == 0)
            {
                return;
            }

            IList<GenericEntity> genericEntities = new List<GenericEntity>();
            foreach (T genericObject in genericObjects)
            {
                if (genericObject != null)
                {
                    GenericEntity genericEntity = new GenericEntity(genericObject, this.ApplicationKey);
                    if (genericEntity.XmlSerialization != null)
                    {
                        genericEntities.Add(genericEntity);
                    }
                }
            }

            this.GenericEntityDataStorage.Save(genericEntities);
        }

        #endregion


        #region read

        /// <summary>
        /// Finds a generic object.
        /// </summary>
        /// <typeparam name="T">Type of generic object.</typeparam>
        /// <param name="id">Generic object id.</param>
        /// <returns>Generic object.</returns>
        public T Find<T>(string id) where T : IGenericObject
        {
            if (string.IsNullOrEmpty(id))
            {
                return default(T);
            }

            GenericEntity genericEntity = this.GenericEntityDataStorage.Find(id, this.ApplicationKey, GetFullName(typeof(T)));

            if (genericEntity != null)
            {
                return (T)genericEntity.CreateGenericObject(typeof(T));
            }

            return default(T);
        }

        /// <summary>
        /// Gets all generic objects of a certain type.
        /// </summary>
        /// <typeparam name="T">Type of generic object.</typeparam>
        /// <returns>List of all found generic objects.</returns>
        public IList<T> Select<T>() where T : IGenericObject
        {
            List<T> genericObjects = new List<T>();

            ICollection<GenericEntity> entities = this.GenericEntityDataStorage.Select(this.ApplicationKey, GetFullName(typeof(T)));
            if (entities != null)
            {
                foreach (GenericEntity entity in entities)
                {
                    if (entity != null)
                    {
                        T genericObject = (T)entity.CreateGenericObject(typeof(T));
                        if (genericObject != null)
                        {
                            genericObjects.Add(genericObject);
                        }
                    }
                }
            }

            return genericObjects;
        }

        #endregion


        #region delete

        /// <summary>
        /// Deletes a generic object.
        /// </summary>
        /// <typeparam name="T">Type of generic object.</typeparam>
        /// <param name="genericObject">Generic object.</param>
        public void Delete<T>(T genericObject) where T : IGenericObject
        {
            if (genericObject == null)
            {
                return;
            }

            this.GenericEntityDataStorage.Delete(new GenericEntity(genericObject, this.ApplicationKey));
        }

        /// <summary>
        /// Deletes generic objects.
        /// </summary>
        /// <typeparam name="T">Type of generic object.</typeparam>
        /// <param name="genericObjects">List of generic objects.</param>
        public void Delete<T>(IList<T> genericObjects) where T : IGenericObject
        {
            if (genericObjects == null || genericObjects.Count == 0)
            {
                return;
            }

            IList<GenericEntity> genericEntities = new List<GenericEntity>();
            foreach (T genericObject in genericObjects)
            {
                if (genericObject != null)
                {
                    genericEntities.Add(new GenericEntity(genericObject, this.ApplicationKey));
                }
            }

            this.GenericEntityDataStorage.Delete(genericEntities);
        }

        /// <summary>
        /// Deletes generic objects of a certain type.
        /// </summary>
        /// <typeparam name="T">Type of generic object.</typeparam>
        public void Delete<T>() where T : IGenericObject
        {
            this.GenericEntityDataStorage.Delete(this.ApplicationKey, GetFullName(typeof(T)));
        }

        /// <summary>
        /// Deletes all generic objects.
        /// </summary>
        public void DeleteAll()
        {
            this.GenericEntityDataStorage.Delete(this.ApplicationKey);
        }

        #endregion


        #region protected/private static methods

        /// <summary>
        /// Determines the full name of a generic object type - by the FullName field of <see cref="FullNameProvidingGenericObjectAttribute"/>
        /// eventually defined with class declaration, by class' FullName field, otherwise.
        /// </summary>
        /// <param name="type">Type of generic object.</param>
        /// <returns>Full name of generic object.</returns>
        internal static string GetFullName(Type type)
        {
            if (type.GetCustomAttributes(typeof(FullNameProvidingGenericObjectAttribute), false).OfType<FullNameProvidingGenericObjectAttribute>().Any())
            {
                return type.GetCustomAttributes(typeof(FullNameProvidingGenericObjectAttribute), false).OfType<FullNameProvidingGenericObjectAttribute>().First().FullName;
            }

            return type.FullName;
        }

        #endregion
    }
}
