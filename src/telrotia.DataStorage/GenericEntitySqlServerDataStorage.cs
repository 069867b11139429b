/*
 * Stores generic entities as database rows through a LINQ to SQL data context, one row per
 * application key, full class name and entity id, with the XML serialization as the payload. Saves
 * are upserts: findExisting looks up the current row, and the code either replaces its XML or
 * queues an insert. The batch save also merges repeated keys within its own list. Every write is
 * queued on the one data context held for the object's lifetime and written by SubmitChanges at
 * the end of the public method. Reads copy rows into new GenericEntity objects, and lookups given
 * null or empty keys return null or an empty list without querying.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace telrotia.DataStorage
{
  public class GenericEntitySqlServerDataStorage : IGenericEntityDataStorage
  {
    /// <summary>
    /// A failure while creating the data context becomes ArgumentException naming connectionString.
    /// Only the original message is kept.
    /// </summary>
    public GenericEntitySqlServerDataStorage(string connectionString)
    {
      try
      {
        DataContext = new GenericEntitiesDataContext(connectionString);
      }
      catch (Exception e)
      {
        throw new ArgumentException(e.Message, "connectionString");
      }
    }

    /// <summary>
    /// Shared by all methods. Queued inserts and deletes wait here until SubmitChanges, and the
    /// context keeps tracking the rows it has loaded.
    /// </summary>
    private GenericEntitiesDataContext DataContext { get; set; }

    /// <summary>
    /// An existing row keeps its keys and gets only the new XML; otherwise a new row is queued for
    /// insert. In both cases SubmitChanges runs at once, so each call is its own database write.
    /// The entity's key fields are not checked for null or empty.
    /// </summary>
    public void Save(GenericEntity genericEntity)
    {
      if (genericEntity == null)
      {
        return;
      }

      GenericDatabaseEntity genericDatabaseEntity = findExisting(genericEntity.EntityId,
                                                                 genericEntity.ApplicationKey,
                                                                 genericEntity.FullClassName);
      if (genericDatabaseEntity == null)
      {
        genericDatabaseEntity = new GenericDatabaseEntity();
        genericDatabaseEntity.ApplicationKey = genericEntity.ApplicationKey;
        genericDatabaseEntity.FullClassName = genericEntity.FullClassName;
        genericDatabaseEntity.EntityId = genericEntity.EntityId;
        genericDatabaseEntity.XmlSerialization = genericEntity.XmlSerialization;
        DataContext.GenericDatabaseEntities.InsertOnSubmit(genericDatabaseEntity);
      }
      else
      {
        genericDatabaseEntity.XmlSerialization = genericEntity.XmlSerialization;
      }

      DataContext.SubmitChanges();
    }

    /// <summary>
    /// Batch upsert written by a single SubmitChanges. A queued insert is not in the table yet, so
    /// findExisting could not see it; the added list records each row touched in this call so that
    /// a later item with the same three keys updates that row instead. Example: items A with XML
    /// x1, then B, then A with XML x2 give two rows, and A's row holds x2.
    /// </summary>
    public void Save(IList<GenericEntity> genericEntities)
    {
      if ((genericEntities == null) ||
          (genericEntities.Count == 0))
      {
        return;
      }

      IList<GenericDatabaseEntity> added = new List<GenericDatabaseEntity>();

      foreach (GenericEntity genericEntity in genericEntities)
      {
        bool isDuplicate = false;
        foreach (GenericDatabaseEntity genericDatabaseEntity in added)
        {
          // Keys are compared with ordinal, case-sensitive string equality, matching what
          // findExisting would treat as the same row.
          if ((genericEntity.EntityId == genericDatabaseEntity.EntityId) &&
              (genericEntity.ApplicationKey == genericDatabaseEntity.ApplicationKey) &&
              (genericEntity.FullClassName == genericDatabaseEntity.FullClassName))
          {
            // The last occurrence of a key in the list decides the stored XML.
            genericDatabaseEntity.XmlSerialization = genericEntity.XmlSerialization;
            isDuplicate = true;
            break;
          }

        }

        if (!isDuplicate)
        {
          // A null item in the list is not skipped: reading its keys throws
          // NullReferenceException.
          GenericDatabaseEntity genericDatabaseEntity = findExisting(genericEntity.EntityId,
                                                                     genericEntity.ApplicationKey,
                                                                     genericEntity.FullClassName);
          if (genericDatabaseEntity == null)
          {
            genericDatabaseEntity = new GenericDatabaseEntity();
            genericDatabaseEntity.ApplicationKey = genericEntity.ApplicationKey;
            genericDatabaseEntity.FullClassName = genericEntity.FullClassName;
            genericDatabaseEntity.EntityId = genericEntity.EntityId;
            genericDatabaseEntity.XmlSerialization = genericEntity.XmlSerialization;
            DataContext.GenericDatabaseEntities.InsertOnSubmit(genericDatabaseEntity);
            added.Add(genericDatabaseEntity);
          }
          else
          {
            genericDatabaseEntity.XmlSerialization = genericEntity.XmlSerialization;
            // Existing rows are recorded as well, so a repeated key updates the same tracked
            // object.
            added.Add(genericDatabaseEntity);
          }
        }
      }

      DataContext.SubmitChanges();
    }

    /// <summary>
    /// Returns a copy, so changing the result does not alter the tracked row; Save must be called
    /// to store changes.
    /// </summary>
    public GenericEntity Find(string id, string applicationKey, string fullClassName)
    {
      if (string.IsNullOrEmpty(id) ||
          string.IsNullOrEmpty(applicationKey) ||
          string.IsNullOrEmpty(fullClassName))
      {
        return null;
      }

      GenericDatabaseEntity genericDatabaseEntity = findExisting(id, applicationKey, fullClassName);
      if (genericDatabaseEntity != null)
      {
        return new GenericEntity() { ApplicationKey = genericDatabaseEntity.ApplicationKey,
                                     FullClassName = genericDatabaseEntity.FullClassName,
                                     EntityId = genericDatabaseEntity.EntityId,
                                     XmlSerialization = genericDatabaseEntity.XmlSerialization};
      }

      return null;
    }

    public IList<GenericEntity> Select(string applicationKey, string fullClassName)
    {
      IList<GenericEntity> genericEntities = new List<GenericEntity>();

      if (string.IsNullOrEmpty(applicationKey) ||
          string.IsNullOrEmpty(fullClassName))
      {
        return genericEntities;
      }

      // Ordered by the row Id so that repeated calls return entities in the same order.
      var query = from gde in DataContext.GenericDatabaseEntities
                  where (gde.ApplicationKey.Equals(applicationKey)) &&
                        (gde.FullClassName.Equals(fullClassName))
                  orderby gde.Id
                  select gde;
      if (query != null)
      {
        foreach (GenericDatabaseEntity genericDatabaseEntity in query)
        {
          if (genericDatabaseEntity != null)
          {
            GenericEntity genericEntity = new GenericEntity();
            genericEntity.ApplicationKey = genericDatabaseEntity.ApplicationKey;
            genericEntity.FullClassName = genericDatabaseEntity.FullClassName;
            genericEntity.EntityId = genericDatabaseEntity.EntityId;
            genericEntity.XmlSerialization = genericDatabaseEntity.XmlSerialization;
            genericEntities.Add(genericEntity);
          }
        }
      }

      return genericEntities;
    }

    /// <summary>
    /// Deletes the row found for the entity's three keys and submits at once. If no row matches,
    /// nothing is written.
    /// </summary>
    public void Delete(GenericEntity genericEntity)
    {
      if (genericEntity == null)
      {
        return;
      }

      GenericDatabaseEntity genericDatabaseEntity = findExisting(genericEntity.EntityId,
                                                                 genericEntity.ApplicationKey,
                                                                 genericEntity.FullClassName);
      if (genericDatabaseEntity != null)
      {
        DataContext.GenericDatabaseEntities.DeleteOnSubmit(genericDatabaseEntity);
        DataContext.SubmitChanges();
      }
    }

    public void Delete(IList<GenericEntity> genericEntities)
    {
      if ((genericEntities == null) ||
          (genericEntities.Count == 0))
      {
        return;
      }

      // Tracks whether any delete was queued, so SubmitChanges is skipped when nothing matched.
      // Null items are skipped.
      bool changes = false;
      foreach (GenericEntity genericEntity in genericEntities)
      {
        if (genericEntity != null)
        {
          GenericDatabaseEntity genericDatabaseEntity = findExisting(genericEntity.EntityId,
                                                                     genericEntity.ApplicationKey,
                                                                     genericEntity.FullClassName);
          if (genericDatabaseEntity != null)
          {
            DataContext.GenericDatabaseEntities.DeleteOnSubmit(genericDatabaseEntity);
            changes = true;
          }
        }
      }

      if (changes)
      {
        DataContext.SubmitChanges();
      }
    }

    public void Delete(string applicationKey, string fullClassName)
    {
      if (string.IsNullOrEmpty(applicationKey) ||
          string.IsNullOrEmpty(fullClassName))
      {
        return;
      }

      bool changes = false;
      // Enumerating the query loads every row for the pair and queues a delete for each. They are
      // all removed by the one SubmitChanges below.
      var query = from gde in DataContext.GenericDatabaseEntities
                  where (gde.ApplicationKey.Equals(applicationKey)) &&
                        (gde.FullClassName.Equals(fullClassName))
                  select gde;
      if (query != null)
      {
        foreach (GenericDatabaseEntity genericDatabaseEntity in query)
        {
          DataContext.GenericDatabaseEntities.DeleteOnSubmit(genericDatabaseEntity);
          changes = true;
        }
      }

      if (changes)
      {
        DataContext.SubmitChanges();
      }
    }

    /// <summary>
    /// Removes every row under the key, across all class names, in one SubmitChanges.
    /// </summary>
    public void Delete(string applicationKey)
    {
      if (string.IsNullOrEmpty(applicationKey))
      {
        return;
      }

      bool changes = false;
      var query = from gde in DataContext.GenericDatabaseEntities
                  where (gde.ApplicationKey.Equals(applicationKey))
                  select gde;
      if (query != null)
      {
        foreach (GenericDatabaseEntity genericDatabaseEntity in query)
        {
          DataContext.GenericDatabaseEntities.DeleteOnSubmit(genericDatabaseEntity);
          changes = true;
        }
      }

      if (changes)
      {
        DataContext.SubmitChanges();
      }
    }

    public IList<string> FindFullClassNames(string applicationKey)
    {
      IList<string> fullClassNames = new List<string>();

      if (string.IsNullOrEmpty(applicationKey))
      {
        return fullClassNames;
      }

      // Reads the class name of every row for the key and removes duplicates in memory. The list
      // keeps first-seen order; for example, rows with A, B, A give [A, B]. Null names are
      // dropped.
      var query = from gde in DataContext.GenericDatabaseEntities
                  where (gde.ApplicationKey == applicationKey)
                  select gde.FullClassName;
      if (query != null)
      {
        foreach (string fullClassName in query)
        {
          if ((fullClassName != null) &&
              (!fullClassNames.Contains(fullClassName)))
          {
            fullClassNames.Add(fullClassName);
          }
        }
      }

      return fullClassNames;
    }

    /// <summary>
    /// Reads the key column of every row in the table and keeps each non-null key once, in
    /// first-seen order.
    /// </summary>
    public IList<string> FindApplicationKeys()
    {
      IList<string> applicationKeys = new List<string>();

      var query = from gde in DataContext.GenericDatabaseEntities
                  select gde.ApplicationKey;
      if (query != null)
      {
        foreach (string applicationKey in query)
        {
          if ((applicationKey != null) &&
              (!applicationKeys.Contains(applicationKey)))
          {
            applicationKeys.Add(applicationKey);
          }
        }
      }

      return applicationKeys;
    }

    /// <summary>
    /// Returns the row for the three keys, or null if none matches. SingleOrDefault throws
    /// InvalidOperationException when more than one row matches. The fallback then returns the
    /// match with the lowest Id, so duplicate rows always resolve to the same one.
    /// </summary>
    private GenericDatabaseEntity findExisting(string entityId, string applicationKey, string fullClassName)
    {
      try
      {
        return (from gde in DataContext.GenericDatabaseEntities
                where (gde.ApplicationKey == applicationKey) &&
                      (gde.FullClassName == fullClassName) &&
                      (gde.EntityId == entityId)
                select gde).SingleOrDefault();
      }
      catch (InvalidOperationException)
      {
        var query = from gde in DataContext.GenericDatabaseEntities
                    where (gde.EntityId.Equals(entityId)) &&
                          (gde.ApplicationKey.Equals(applicationKey)) &&
                          (gde.FullClassName.Equals(fullClassName))
                    orderby gde.Id
                    select gde;        
        if (query != null)
        {
          foreach (GenericDatabaseEntity genericDatabaseEntity in query)
          {
            return genericDatabaseEntity;
          }
        }      
      }

      return null;
    }
  }
}
