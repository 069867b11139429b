/*
 * Keeps generic entities in memory only, in a three-level dictionary keyed by application key,
 * then full class name, then entity id, with every public method taking the same lock object.
 * Saves store a deep copy made by an XML serialization round trip, while Find and Select hand back
 * the stored instances themselves. Deletes remove single entries or clear inner dictionaries, but
 * the emptied key levels stay in place, so the key listing methods can still report application
 * keys and class names that no longer hold any entities. Nothing is written anywhere, so all data
 * is lost with the instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace telrotia.DataStorage
{
    /// <summary>
    /// Generic entity in-memory data storage class which stores generic entities in memory without any persistence.
    /// </summary>
    public class GenericEntityMemoryDataStorage : IGenericEntityDataStorage
    {
        #region private fields
        /// <summary>
        /// The inner levels are created on demand by Save and are never removed. Clearing a level
        /// empties it but keeps its key in the parent dictionary.
        /// </summary>
        private Dictionary<string /* application key */, Dictionary<string /* full class name */, Dictionary<string /* entity id */, GenericEntity>>> _dataStorage = new Dictionary<string, Dictionary<string, Dictionary<string, GenericEntity>>>();
        /// <summary>
        /// This single lock object serializes all reads and writes. findExisting takes no lock of
        /// its own and relies on being called while this lock is held.
        /// </summary>
        private object _lock = new object();
        #endregion

        #region create / update

        /// <summary>
        /// Saves a generic entity.
        /// </summary>
        /// <param name="genericEntity">Generic entity.</param>
        public void Save(GenericEntity genericEntity)
        {
            // A null entity is ignored without any error. Save does not reject empty keys the way
            // Find does, so an entity with an empty id can be stored but can never be found again
            // through Find.
            if (genericEntity == null)
            {
                return;
            }

            // The existence check and the insert happen under one lock. Without it, two concurrent
            // saves of the same key could both see the key as absent, and the second
            // Dictionary.Add would then throw on the duplicate key.
            lock (this._lock)
            {
                // A null ApplicationKey, FullClassName or EntityId makes the dictionary lookups
                // throw ArgumentNullException, because Dictionary does not accept null keys.
                if (findExisting(genericEntity.EntityId, genericEntity.ApplicationKey, genericEntity.FullClassName) == null)
                {
                    if (!this._dataStorage.ContainsKey(genericEntity.ApplicationKey))
                    {
                        this._dataStorage.Add(genericEntity.ApplicationKey, new Dictionary<string, Dictionary<string, GenericEntity>>());
                    }

                    if (!this._dataStorage[genericEntity.ApplicationKey].ContainsKey(genericEntity.FullClassName))
                    {
                        this._dataStorage[genericEntity.ApplicationKey].Add(genericEntity.FullClassName, new Dictionary<string, GenericEntity>());
                    }

                    // A clone is stored, not the caller's object, so changes the caller makes
                    // after saving do not reach the store until the entity is saved again.
                    this._dataStorage[genericEntity.ApplicationKey][genericEntity.FullClassName].Add(genericEntity.EntityId, clone(genericEntity));
                }
                else
                {
                    // An existing entry is replaced by a fresh clone rather than updated field by
                    // field.
                    this._dataStorage[genericEntity.ApplicationKey][genericEntity.FullClassName][genericEntity.EntityId] = clone(genericEntity);
                }
            }
        }

        /// <summary>
        /// Saves generic entities.
        /// </summary>
        /// <param name="genericEntities">List of generic entities.</param>
        public void Save(IList<GenericEntity> genericEntities)
        {
            // A null or empty list is a no-op. A null element inside the list is not checked, and
            // reading its properties throws.
            if (genericEntities == null || genericEntities.Count == 0)
            {
                return;
            }

            // The whole batch runs under one lock so that no reader sees a partial batch. If one
            // item throws, the items before it remain stored and are not rolled back.
            lock (this._lock)
            {
                foreach (GenericEntity genericEntity in genericEntities)
                {
                    if (findExisting(genericEntity.EntityId, genericEntity.ApplicationKey, genericEntity.FullClassName) == null)
                    {
                        if (!this._dataStorage.ContainsKey(genericEntity.ApplicationKey))
                        {
                            this._dataStorage.Add(genericEntity.ApplicationKey, new Dictionary<string, Dictionary<string, GenericEntity>>());
                        }

                        if (!this._dataStorage[genericEntity.ApplicationKey].ContainsKey(genericEntity.FullClassName))
                        {
                            this._dataStorage[genericEntity.ApplicationKey].Add(genericEntity.FullClassName, new Dictionary<string, GenericEntity>());
                        }

                        this._dataStorage[genericEntity.ApplicationKey][genericEntity.FullClassName].Add(genericEntity.EntityId, clone(genericEntity));
                    }
                    else
                    {
                        this._dataStorage[genericEntity.ApplicationKey][genericEntity.FullClassName][genericEntity.EntityId] = clone(genericEntity);
                    }
                }
            }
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
            // Any null or empty key returns null straight away, without taking the lock.
            if (string.IsNullOrEmpty(id) ||
                string.IsNullOrEmpty(applicationKey) ||
                string.IsNullOrEmpty(fullClassName))
            {
                return null;
            }

            // The lock statement covers only the if statement that follows it. Returning from
            // inside that if still releases the lock.
            lock (this._lock)
            if (this._dataStorage.ContainsKey(applicationKey) &&
                this._dataStorage[applicationKey].ContainsKey(fullClassName) &&
                this._dataStorage[applicationKey][fullClassName].ContainsKey(id))
            {
                // This returns the stored instance, not a copy. Changes the caller makes to the
                // returned object therefore alter the stored state directly until the next Save
                // replaces the entry.
                return this._dataStorage[applicationKey][fullClassName][id];
            }

            return null;
        }

        /// <summary>
        /// Selects all generic entities of one type.
        /// </summary>
        /// <param name="applicationKey">Application key.</param>
        /// <param name="fullClassName">Full class name of generic object.</param>
        /// <returns>Found list of generic entities.</returns>
        public IList<GenericEntity> Select(string applicationKey, string fullClassName)
        {
            // A new list is built on every call, so adding to or removing from it does not change
            // the store. The elements in it are the same shared instances that the store holds.
            IList<GenericEntity> genericEntities = new List<GenericEntity>();

            if (string.IsNullOrEmpty(applicationKey) ||
                string.IsNullOrEmpty(fullClassName))
            {
                return genericEntities;
            }

            lock (this._lock)
            if (this._dataStorage.ContainsKey(applicationKey) &&
                this._dataStorage[applicationKey].ContainsKey(fullClassName))
            {
                // Entities come back in the dictionary's enumeration order, not in any defined
                // sort order.
                foreach (GenericEntity genericEntity in this._dataStorage[applicationKey][fullClassName].Values)
                {
                    genericEntities.Add(genericEntity);
                }
            }

            return genericEntities;
        }

        #endregion

        #region delete

        /// <summary>
        /// Deletes a generic entity.
        /// </summary>
        /// <param name="genericEntity">Generic entity.</param>
        public void Delete(GenericEntity genericEntity)
        {
            if (genericEntity == null)
            {
                return;
            }

            // If any of the three levels is missing, the call does nothing. Nothing is reported
            // back about whether an entity was actually removed.
            lock (this._lock)
            if (this._dataStorage.ContainsKey(genericEntity.ApplicationKey) &&
                this._dataStorage[genericEntity.ApplicationKey].ContainsKey(genericEntity.FullClassName) &&
                this._dataStorage[genericEntity.ApplicationKey][genericEntity.FullClassName].ContainsKey(genericEntity.EntityId))
            {
                this._dataStorage[genericEntity.ApplicationKey][genericEntity.FullClassName].Remove(genericEntity.EntityId);
            }
        }

        /// <summary>
        /// Deletes generic entities.
        /// </summary>
        /// <param name="genericEntities">List of generic entities.</param>
        public void Delete(IList<GenericEntity> genericEntities)
        {
            if (genericEntities == null || genericEntities.Count == 0)
            {
                return;
            }

            // The lock spans the entire loop, so the whole list is removed as one unit with
            // respect to other callers.
            lock (this._lock)
            foreach (GenericEntity genericEntity in genericEntities)
            {
                if (this._dataStorage.ContainsKey(genericEntity.ApplicationKey) &&
                    this._dataStorage[genericEntity.ApplicationKey].ContainsKey(genericEntity.FullClassName) &&
                    this._dataStorage[genericEntity.ApplicationKey][genericEntity.FullClassName].ContainsKey(genericEntity.EntityId))
                {
                    this._dataStorage[genericEntity.ApplicationKey][genericEntity.FullClassName].Remove(genericEntity.EntityId);
                }
            }
        }

        /// <summary>
        /// Deletes all generic entities of one type.
        /// </summary>
        /// <param name="applicationKey">Application key.</param>
        /// <param name="fullClassName">Full class name of generic object.</param>
        public void Delete(string applicationKey, string fullClassName)
        {
            if (string.IsNullOrEmpty(applicationKey) ||
                string.IsNullOrEmpty(fullClassName))
            {
                return;
            }

            lock (this._lock)
            if (this._dataStorage.ContainsKey(applicationKey) && this._dataStorage[applicationKey].ContainsKey(fullClassName))
            {
                // Clear empties the entities of this class name but keeps the class-name key
                // itself. As a result, FindFullClassNames still lists this name after the delete.
                this._dataStorage[applicationKey][fullClassName].Clear();
            }
        }

        /// <summary>
        /// Deletes all generic entities.
        /// </summary>
        /// <param name="applicationKey">Application key.</param>
        public void Delete(string applicationKey)
        {
            if (string.IsNullOrEmpty(applicationKey))
            {
                return;
            }

            lock (this._lock)
            if (this._dataStorage.ContainsKey(applicationKey))
            {
                // This removes every class-name dictionary under the key, but the application key
                // itself remains. FindApplicationKeys therefore still returns it, now with no
                // entities beneath it.
                this._dataStorage[applicationKey].Clear();
            }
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
            // A null or empty key yields an empty list rather than null.
            IList<string> fullClassNames = new List<string>();

            if (string.IsNullOrEmpty(applicationKey))
            {
                return fullClassNames;
            }

            // The lock is held while the keys are enumerated, because a concurrent Save or Delete
            // that changed the dictionary mid-loop would make enumeration throw
            // InvalidOperationException.
            lock (this._lock)
            if (this._dataStorage.ContainsKey(applicationKey))
            {
                foreach (string fullClassName in this._dataStorage[applicationKey].Keys)
                {
                    if (!fullClassNames.Contains(fullClassName))
                    {
                        fullClassNames.Add(fullClassName);
                    }
                }
            }

            return fullClassNames;
        }

        /// <summary>
        /// Finds all application keys of all existing entities.
        /// </summary>
        /// <returns>List of all application keys of all existing entities.</returns>
        public IList<string> FindApplicationKeys()
        {
            IList<string> applicationKeys = new List<string>();

            // The lock guards the foreach for the same reason as in FindFullClassNames. The
            // returned list is a snapshot and is not updated by later changes to the store.
            lock (this._lock)
            foreach (string applicationKey in this._dataStorage.Keys)
            {
                if (!applicationKeys.Contains(applicationKey))
                {
                    applicationKeys.Add(applicationKey);
                }
            }

            return applicationKeys;
        }

        #endregion


        #region private methods

        /// <summary>
        /// Finds an existing generic entity.
        /// </summary>
        /// <param name="entityId">Generic entity id.</param>
        /// <param name="applicationKey">Application key.</param>
        /// <param name="fullClassName">Full class name of generic object.</param>
        /// <returns>Existing generic entity.</returns>
        private GenericEntity findExisting(string entityId, string applicationKey, string fullClassName)
        {
            // This needs the caller to already hold the lock and to pass non-null keys. It is used
            // only inside Save, where it decides between Add and overwrite.
            if (this._dataStorage.ContainsKey(applicationKey) &&
                this._dataStorage[applicationKey].ContainsKey(fullClassName) &&
                this._dataStorage[applicationKey][fullClassName].ContainsKey(entityId))
            {
                return this._dataStorage[applicationKey][fullClassName][entityId];
            }

            return null;
        }

        /// <summary>
        /// Clones a generic entity.
        /// </summary>
        /// <param name="item">Generic entity.</param>
        /// <returns>Cloned generic entity.</returns>
        private static GenericEntity clone(GenericEntity item)
        {
            // The entity is written as XML into an in-memory string and then read back into a new
            // object. This produces a deep copy without any reference shared with the caller,
            // which works only as far as XmlSerializer can round-trip every GenericEntity member.
            StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
            XmlWriter xmlWriter = XmlWriter.Create(writer);
            XmlSerializer serializer = new XmlSerializer(typeof(GenericEntity));
            serializer.Serialize(xmlWriter, item);
            // The reader parses the complete serialized string, and Deserialize builds a new
            // object from it. The as cast yields null if the XML does not deserialize to a
            // GenericEntity.
            XmlReader xmlReader = XmlReader.Create(new StringReader(writer.ToString()));
            return serializer.Deserialize(xmlReader) as GenericEntity;
        }

        #endregion
    }
}
