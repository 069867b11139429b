/*
 * Stores generic entities as rows in a SQL Server table through a data context, with each row
 * keyed by the triple of EntityId, ApplicationKey and FullClassName and holding the entity's
 * XmlSerialization. Saves are upserts: the private findExisting lookup decides whether to queue an
 * insert or update the tracked row, and changes reach the database only when SubmitChanges runs at
 * the end of each public method. Reads copy rows into new GenericEntity objects, so callers never
 * hold the tracked rows. Bulk deletes queue every match and submit once, and the key-listing
 * methods deduplicate in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace telrotia.DataStorage
{
    public class GenericEntitySqlServerDataStorage : IGenericEntityDataStorage
    {
        /// <summary>
        /// Any failure while building the data context is rethrown as an ArgumentException that
        /// carries the original message and names connectionString as the bad argument.
        /// </summary>
        public GenericEntitySqlServerDataStorage(string connectionString)
        {
            try
            {
                DataContext = new GenericEntitiesDataContext(connectionString);
            }
            catch(Exception e)
            {
                throw new ArgumentException(e.Message, "connectionString");
            }
        }

        /// <summary>
        /// One context serves every call on this instance, so rows it loads stay tracked between
        /// calls and edits to them are sent by the next SubmitChanges.
        /// </summary>
        private GenericEntitiesDataContext DataContext { get; set; }

        /// <summary>
        /// Upsert of one entity; a null argument is ignored, and the change is sent at once with
        /// its own SubmitChanges.
        /// </summary>
        public void Save(GenericEntity genericEntity)
        {
            if (genericEntity == null) { return; }

            GenericDatabaseEntity existing = findExisting(genericEntity.EntityId, genericEntity.ApplicationKey, genericEntity.FullClassName);
            if (existing == null)
            {
                GenericDatabaseEntity newEntity = new GenericDatabaseEntity();
                newEntity.ApplicationKey = genericEntity.ApplicationKey;
                newEntity.FullClassName = genericEntity.FullClassName;
                newEntity.EntityId = genericEntity.EntityId;
                newEntity.XmlSerialization = genericEntity.XmlSerialization;
                DataContext.GenericDatabaseEntities.InsertOnSubmit(newEntity);
            }
            else
            {
                // Only the serialized payload changes; the three key fields already match because
                // they were used to find this row.
                existing.XmlSerialization = genericEntity.XmlSerialization;
            }

            DataContext.SubmitChanges();
        }

        /// <summary>
        /// Batch upsert that sends all inserts and updates with a single SubmitChanges at the end.
        /// </summary>
        public void Save(IList<GenericEntity> genericEntities)
        {
            if (genericEntities == null || genericEntities.Count == 0) { return; }

            // Rows already handled in this batch; a row queued by InsertOnSubmit is not yet in the
            // table that findExisting queries, so without this list a key repeated later in the
            // batch would queue a second insert.
            IList<GenericDatabaseEntity> saved = new List<GenericDatabaseEntity>();
            foreach (GenericEntity genericEntity in genericEntities)
            {
                bool isSaved = false;
                foreach (GenericDatabaseEntity savedSlqDbEntity in saved)
                {
                    // A repeated key overwrites the earlier payload, so the last occurrence wins:
                    // for items A(x1), B, A(x2) one row for A is written, holding x2.
                    if (genericEntity.EntityId == savedSlqDbEntity.EntityId
                       && genericEntity.ApplicationKey == savedSlqDbEntity.ApplicationKey
                        && genericEntity.FullClassName == savedSlqDbEntity.FullClassName)
                    {
                        savedSlqDbEntity.XmlSerialization = genericEntity.XmlSerialization;
                        isSaved = true;
                        break;
                    }
                }
                if (!isSaved)
                {
                    GenericDatabaseEntity existing = findExisting(genericEntity.EntityId, genericEntity.ApplicationKey, genericEntity.FullClassName);
                    if (existing == null)
                    {
                        GenericDatabaseEntity newEntity = new GenericDatabaseEntity();
                        newEntity.ApplicationKey = genericEntity.ApplicationKey;
                        newEntity.FullClassName = genericEntity.FullClassName;
                        newEntity.EntityId = genericEntity.EntityId;
                        newEntity.XmlSerialization = genericEntity.XmlSerialization;
                        DataContext.GenericDatabaseEntities.InsertOnSubmit(newEntity);
                        saved.Add(newEntity);
                    }
                    else
                    {
                        existing.XmlSerialization = genericEntity.XmlSerialization;
                        saved.Add(existing);
                    }
                }
            }
            DataContext.SubmitChanges();
        }

        /// <summary>
        /// Returns null when any key part is null or empty or no row matches; otherwise a detached
        /// copy, so changing it has no effect until it is passed to Save.
        /// </summary>
        public GenericEntity Find(string id, string applicationKey, string fullClassName)
        {
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(applicationKey) || string.IsNullOrEmpty(fullClassName)) { return null; }
            GenericDatabaseEntity existing = findExisting(id, applicationKey, fullClassName);
            if (existing != null)
            {
                return new GenericEntity { ApplicationKey = existing.ApplicationKey, FullClassName = existing.FullClassName, EntityId = existing.EntityId, XmlSerialization = existing.XmlSerialization };
            }
            return null;
        }

        /// <summary>
        /// Returns a new list in every case, empty when either argument is null or empty, with rows
        /// ordered by their Id.
        /// </summary>
        public IList<GenericEntity> Select(string applicationKey, string fullClassName)
        {
            List<GenericEntity> list = new List<GenericEntity>();
            if (string.IsNullOrEmpty(applicationKey) || string.IsNullOrEmpty(fullClassName)) { return list; }
            var entities = from ent in DataContext.GenericDatabaseEntities where ent.ApplicationKey.Equals(applicationKey) && ent.FullClassName.Equals(fullClassName) orderby ent.Id select ent;
            if (entities != null)
            {
                foreach (var ent in entities)
                {
                    if (ent != null)
                    {
                        GenericEntity genericEntity = new GenericEntity();
                        genericEntity.ApplicationKey = ent.ApplicationKey;
                        genericEntity.FullClassName = ent.FullClassName;
                        genericEntity.EntityId = ent.EntityId;
                        genericEntity.XmlSerialization = ent.XmlSerialization;
                        list.Add(genericEntity);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Deletes the one row matching the entity's key triple; nothing is submitted when there is
        /// no match.
        /// </summary>
        public void Delete(GenericEntity genericEntity)
        {
            if (genericEntity == null) { return; }
            GenericDatabaseEntity existing = findExisting(genericEntity.EntityId, genericEntity.ApplicationKey, genericEntity.FullClassName);
            if (existing != null)
            {
                DataContext.GenericDatabaseEntities.DeleteOnSubmit(existing);
                DataContext.SubmitChanges();
            }
        }

        /// <summary>
        /// Null items are skipped, and SubmitChanges runs once, only if at least one row was queued
        /// for deletion.
        /// </summary>
        public void Delete(IList<GenericEntity> genericEntities)
        {
            if (genericEntities == null || genericEntities.Count == 0) { return; }
            bool needSubmit = false;
            foreach (GenericEntity genericEntity in genericEntities)
            {
                if (genericEntity != null)
                {
                    GenericDatabaseEntity existing = findExisting(genericEntity.EntityId, genericEntity.ApplicationKey, genericEntity.FullClassName);
                    if (existing != null)
                    {
                        DataContext.GenericDatabaseEntities.DeleteOnSubmit(existing);
                        needSubmit = true;
                    }
                }

            }
            if (needSubmit)
                DataContext.SubmitChanges();
        }

        /// <summary>
        /// Removes every row of one class within one application; an empty argument deletes nothing
        /// instead of widening the match.
        /// </summary>
        public void Delete(string applicationKey, string fullClassName)
        {
            if (string.IsNullOrEmpty(applicationKey) || string.IsNullOrEmpty(fullClassName)) { return; }
            bool needSubmit = false;
            var entities = DataContext.GenericDatabaseEntities.Where(c => c.ApplicationKey.Equals(applicationKey) && c.FullClassName.Equals(fullClassName));
            if (entities != null)
            {
                foreach (var entity in entities)
                {
                    DataContext.GenericDatabaseEntities.DeleteOnSubmit(entity);
                    needSubmit = true;
                }
            }
            if (needSubmit) { DataContext.SubmitChanges(); }
        }

        /// <summary>
        /// Removes every row of the application across all its classes, with a single submit when
        /// any row was found.
        /// </summary>
        public void Delete(string applicationKey)
        {
            if (string.IsNullOrEmpty(applicationKey)) { return; }
            bool needSubmit = false;
            var entities = DataContext.GenericDatabaseEntities.Where(c => c.ApplicationKey.Equals(applicationKey));
            if (entities != null)
            {
                foreach (var entity in entities)
                {
                    DataContext.GenericDatabaseEntities.DeleteOnSubmit(entity);
                    needSubmit = true;
                }
            }
            if (needSubmit) { DataContext.SubmitChanges(); }
        }

        /// <summary>
        /// Every row's class name for the key is fetched and deduplicated here in order of first
        /// appearance, skipping nulls; the Contains check on a List is linear, so the work grows
        /// with the square of the row count.
        /// </summary>
        public IList<string> FindFullClassNames(string applicationKey)
        {
            IList<string> numbers = new List<string>();
            if (string.IsNullOrEmpty(applicationKey)) { return numbers; }
            var entities = from entity in DataContext.GenericDatabaseEntities where entity.ApplicationKey == applicationKey select entity.FullClassName;

            if (entities != null)
            {
                foreach (string entity in entities)
                {
                    if (entity != null && !numbers.Contains(entity))
                    {
                        numbers.Add(entity);
                    }
                }
            }
            return numbers;
        }

        /// <summary>
        /// Same in-memory deduplication as FindFullClassNames, but over every row in the table.
        /// </summary>
        public IList<string> FindApplicationKeys()
        {
            IList<string> numbers = new List<string>();
            var entities = from entity in DataContext.GenericDatabaseEntities select entity.ApplicationKey;

            if (entities != null)
            {
                foreach (string entity in entities)
                {
                    if (entity != null && !numbers.Contains(entity))
                    {
                        numbers.Add(entity);
                    }
                }
            }
            return numbers;
        }

        /// <summary>
        /// Returns the row for the key triple, or null when there is none.
        /// </summary>
        private GenericDatabaseEntity findExisting(string entityId, string applicationKey, string fullClassName)
        {
            try
            {
                // SingleOrDefault throws InvalidOperationException when more than one row matches,
                // which the catch below handles.
                GenericDatabaseEntity existing = DataContext.GenericDatabaseEntities.SingleOrDefault(c => c.ApplicationKey == applicationKey && c.FullClassName == fullClassName && c.EntityId == entityId);
                return existing;
            }
            catch (InvalidOperationException)
            {
                // With duplicate rows for one key, the one with the lowest Id is returned, so Save
                // updates and Delete removes only that row.
                var entities = from ent in DataContext.GenericDatabaseEntities where ent.EntityId.Equals(entityId) && ent.ApplicationKey.Equals(applicationKey) && ent.FullClassName.Equals(fullClassName) orderby ent.Id select ent;

                if (entities != null)
                {
                    foreach (var entity in entities)
                    {
                        return entity;
                    }
                }
            }
            return null;
        }
    }
}
