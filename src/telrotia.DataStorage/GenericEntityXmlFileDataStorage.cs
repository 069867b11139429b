/*
 * Keeps generic entities as GenericEntity elements under a GenericEntities container in one XML
 * document held in memory. The document is loaded once in the constructor and rewritten in full to
 * disk after every save or delete. Each entity is keyed by its EntityId, ApplicationKey and
 * FullClassName attributes, and its serialized payload is the element's first child. Writes take
 * one process-wide lock, change the document, then call SaveToFile; reads query the in-memory
 * document directly. With encryption on, loading tries a .enc, then a .dat, then a plain .xml
 * sibling, and saving always writes .enc and removes the other two.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using System.IO;

namespace telrotia.DataStorage
{
    public class GenericEntityXmlFileDataStorage : IGenericEntityDataStorage
    {
        /// <summary>
        /// Static, so every instance in the process shares it, and writes to different files still
        /// wait on one another. The read methods below do not take it.
        /// </summary>
        private static string _documentLock = typeof(GenericEntityXmlFileDataStorage).FullName;

        /// <summary>
        /// Loads the document at once, so a file that can't be read makes construction fail rather
        /// than a later call.
        /// </summary>
        public GenericEntityXmlFileDataStorage(string fileName, bool enableEncryption = false, Action<string, string, string> showMessageBoxAction = null)
        {
            FileNameXml                 = fileName;
            EnableEncryption            = enableEncryption;
            ShowMessageBoxAction        = showMessageBoxAction;

            try
            {
                LoadFromFile();

                if (Document == null)
                {
                    throw new ArgumentException("Can not create XDocument", fileName);
                }
                                
                // Descendants includes the root itself, so a root named GenericEntities (as in a
                // newly created document) matches at once. The first match wins, and
                // GenericEntitiesNode stays null if there is none.
                foreach (XElement element in from c in Document.Descendants() where c.Name.LocalName == "GenericEntities" select c)
                {
                    GenericEntitiesNode = element;
                    break;
                }
            }
            catch (Exception ex)
            {
                // Only the message is carried over, and fileName becomes the exception's
                // ParamName.
                throw new ArgumentException(ex.Message, fileName);
            }
        }

        private string FileNameXml                  { get; set; }

        /// <summary>
        /// Replaces every ".xml" in the path, so data.xml gives data.dat. A path without ".xml" is
        /// returned unchanged.
        /// </summary>
        private string FileNameDat
        {
            get { return FileNameXml.Replace(".xml", ".dat"); }
        }

        /// <summary>
        /// Built from FileNameDat, so data.xml gives data.enc. If the path contains neither
        /// extension, all three names are the same file, which is why SaveToFile compares names
        /// before deleting.
        /// </summary>
        private string FileNameEnc
        {
            get { return FileNameDat.Replace(".dat", ".enc"); }
        }

        private XDocument Document                  { get; set; }

        /// <summary>
        /// The container that every entity element is added to and searched under. It is set once
        /// by the constructor.
        /// </summary>
        private XElement GenericEntitiesNode        { get; set; }

        /// <summary>
        /// Inserts the entity, or replaces the one whose three key attributes all match, then
        /// rewrites the whole file. The payload goes in as the element's first child, which is
        /// where Find and Select read it back. A null XmlSerialization adds no child, so those
        /// readers later skip the entry.
        /// </summary>
        public void Save(GenericEntity genericEntity)
        {
            if (genericEntity == null)
            {
                return;
            }

            lock (_documentLock)
            {
                var existing =
                    findExisting(
                        genericEntity.EntityId,
                        genericEntity.ApplicationKey,
                        genericEntity.FullClassName);

                XElement xmlSerialization =
                    new XElement("GenericEntity",
                        new XAttribute("EntityId", genericEntity.EntityId),
                        new XAttribute("ApplicationKey", genericEntity.ApplicationKey),
                        new XAttribute("FullClassName", genericEntity.FullClassName),
                        genericEntity.XmlSerialization
                        );

                if (existing == null)
                {
                    GenericEntitiesNode.Add(xmlSerialization);
                }
                else
                {
                    existing.ReplaceWith(xmlSerialization);
                }

                // Written inside the lock so the file matches the document that was just changed.
                SaveToFile();
            }
        }

        /// <summary>
        /// Does the same insert-or-replace as the single-item Save for each entry, but writes the
        /// file only once after all of them. A null or empty list writes nothing.
        /// </summary>
        public void Save(IList<GenericEntity> genericEntities)
        {
            if (genericEntities == null || genericEntities.Count == 0)
            {
                return;
            }

            lock (_documentLock)
            {
                foreach (var entity in genericEntities)
                {
                    var existing =
                        findExisting(
                            entity.EntityId,
                            entity.ApplicationKey,
                            entity.FullClassName);

                    XElement xmlSerialization =
                        new XElement("GenericEntity",
                            new XAttribute("EntityId", entity.EntityId),
                            new XAttribute("ApplicationKey", entity.ApplicationKey),
                            new XAttribute("FullClassName", entity.FullClassName),
                            entity.XmlSerialization
                            );

                    if (existing == null)
                    {
                        GenericEntitiesNode.Add(xmlSerialization);
                    }
                    else
                    {
                        existing.ReplaceWith(xmlSerialization);
                    }
                }

                SaveToFile();
            }
        }

        /// <summary>
        /// Returns null if any key part is null or empty, or if no complete match exists. Elements
        /// named GenericEntity are found at any depth under the container and compared on all three
        /// attributes. The first one that has every attribute and a first child becomes a new
        /// GenericEntity.
        /// </summary>
        public GenericEntity Find(string id, string applicationKey, string fullClassName)
        {
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(applicationKey) || string.IsNullOrEmpty(fullClassName))
            {
                return null;
            }

            foreach (var result in
                from n in
                    from c in GenericEntitiesNode.Descendants("GenericEntity")
                    where
                        c.Attribute("EntityId").Value == id &&
                        c.Attribute("ApplicationKey").Value == applicationKey &&
                        c.Attribute("FullClassName").Value == fullClassName
                    select
                        new { EntityId = c.Attribute("EntityId"), ApplicationKey = c.Attribute("ApplicationKey"), FullClassName = c.Attribute("FullClassName"), XmlSerialization = c.FirstNode }
                select n)
            {
                // A first child that is text rather than an element passes this check, and the
                // cast below then yields a null XmlSerialization.
                if (result != null && result.ApplicationKey != null && result.FullClassName != null && result.EntityId != null && result.XmlSerialization != null)
                {
                    return new GenericEntity()
                    {
                        ApplicationKey      = result.ApplicationKey.Value,
                        FullClassName       = result.FullClassName.Value,
                        EntityId            = result.EntityId.Value,
                        XmlSerialization    = result.XmlSerialization as XElement
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a new, possibly empty list of every complete entry for the application key and
        /// class name. Unlike Find there is no id filter, and entries without a payload child are
        /// left out.
        /// </summary>
        public IList<GenericEntity> Select(string applicationKey, string fullClassName)
        {
            IList<GenericEntity> results = new List<GenericEntity>();

            if (string.IsNullOrEmpty(applicationKey) || string.IsNullOrEmpty(fullClassName))
            {
                return results;
            }

            foreach (var result in
                from n in
                    from c in GenericEntitiesNode.Descendants("GenericEntity")
                    where
                        c.Attribute("ApplicationKey").Value == applicationKey &&
                        c.Attribute("FullClassName").Value == fullClassName
                    select
                        new { EntityId = c.Attribute("EntityId"), ApplicationKey = c.Attribute("ApplicationKey"), FullClassName = c.Attribute("FullClassName"), XmlSerialization = c.FirstNode }
                select n)
            {
                if (result != null && result.ApplicationKey != null && result.FullClassName != null && result.EntityId != null && result.XmlSerialization != null)
                {
                    var genericEntity = new GenericEntity();

                    genericEntity.ApplicationKey = result.ApplicationKey.Value;
                    genericEntity.FullClassName = result.FullClassName.Value;
                    genericEntity.EntityId = result.EntityId.Value;
                    genericEntity.XmlSerialization = result.XmlSerialization as XElement;

                    results.Add(genericEntity);
                }
            }

            return results;
        }

        /// <summary>
        /// Removes the matching element if there is one. The file is rewritten even when nothing
        /// matched.
        /// </summary>
        public void Delete(GenericEntity genericEntity)
        {
            if (genericEntity == null)
            {
                return;
            }

            lock (_documentLock)
            {
                var existing =
                    findExisting(
                        genericEntity.EntityId,
                        genericEntity.ApplicationKey,
                        genericEntity.FullClassName);

                if (existing != null)
                {
                    existing.Remove();
                }

                SaveToFile();
            }
        }

        /// <summary>
        /// Null entries are skipped, and the file is written once after all removals.
        /// </summary>
        public void Delete(IList<GenericEntity> genericEntities)
        {
            if (genericEntities == null || genericEntities.Count == 0)
            {
                return;
            }

            lock (_documentLock)
            {
                foreach (var entity in genericEntities)
                {
                    if (entity != null)
                    {
                        var existing =
                            findExisting(
                                entity.EntityId,
                                entity.ApplicationKey,
                                entity.FullClassName);

                        if (existing != null)
                        {
                            existing.Remove();
                        }
                    }
                }

                SaveToFile();
            }
        }

        /// <summary>
        /// Removes every entity of one class under one application key.
        /// </summary>
        public void Delete(string applicationKey, string fullClassName)
        {
            if (string.IsNullOrEmpty(applicationKey) || string.IsNullOrEmpty(fullClassName))
            {
                return;
            }

            lock (_documentLock)
            {
                // Matches are gathered first and removed afterwards, because removing elements
                // while the lazy Descendants query is still being enumerated would disturb that
                // enumeration.
                Collection<XElement> elementsToDelete = new Collection<XElement>();

                foreach (var element in from c in GenericEntitiesNode.Descendants("GenericEntity") where c.Attribute("ApplicationKey").Value == applicationKey && c.Attribute("FullClassName").Value == fullClassName select c)
                {
                    if (element != null)
                    {
                        elementsToDelete.Add(element);
                    }
                }

                foreach (var element in elementsToDelete)
                {
                    element.Remove();
                }

                SaveToFile();
            }
        }

        /// <summary>
        /// Removes all entities of the application key across every class name, using the same
        /// collect-then-remove pattern.
        /// </summary>
        public void Delete(string applicationKey)
        {
            if (string.IsNullOrEmpty(applicationKey))
            {
                return;
            }

            lock (_documentLock)
            {
                Collection<XElement> elementsToDelete = new Collection<XElement>();

                foreach (var element in from c in GenericEntitiesNode.Descendants("GenericEntity") where c.Attribute("ApplicationKey").Value == applicationKey select c)
                {
                    if (element != null)
                    {
                        elementsToDelete.Add(element);
                    }
                }

                foreach (var element in elementsToDelete)
                {
                    element.Remove();
                }

                SaveToFile();
            }
        }

        /// <summary>
        /// Lists distinct class names for the key in first-seen order, so classes A, B, A give [A,
        /// B]. Each Contains call scans the results gathered so far.
        /// </summary>
        public IList<string> FindFullClassNames(string applicationKey)
        {
            IList<string> results = new List<string>();

            if (string.IsNullOrEmpty(applicationKey))
            {
                return results;
            }

            foreach (var result in from n in from c in GenericEntitiesNode.Descendants("GenericEntity") where c.Attribute("ApplicationKey").Value == applicationKey select c.Attribute("FullClassName").Value select n)
            {
                if (result != null && !results.Contains(result))
                {
                    results.Add(result);
                }
            }

            return results;
        }

        /// <summary>
        /// Uses the same first-seen de-duplication as FindFullClassNames, over every entity's
        /// ApplicationKey.
        /// </summary>
        public IList<string> FindApplicationKeys()
        {
            IList<string> results = new List<string>();

            foreach (var result in from n in from c in GenericEntitiesNode.Descendants("GenericEntity") select c.Attribute("ApplicationKey").Value select n)
            {
                if (result != null && !results.Contains(result))
                {
                    results.Add(result);
                }
            }

            return results;
        }

        /// <summary>
        /// Set once in the constructor. It decides both which files LoadFromFile tries and what
        /// SaveToFile writes.
        /// </summary>
        private bool EnableEncryption { get; set; }

        /// <summary>
        /// Static pass phrase given to every encryption and decryption call below, so all instances
        /// share it for both the .enc and .dat formats.
        /// </summary>
        private static string _globalPassPhrase = "PASS_PHRASE_PLACEHOLDER";

        /// <summary>
        /// Returns the first GenericEntity element whose three key attributes equal the arguments,
        /// or null. Save uses it to choose between Add and ReplaceWith, and Delete uses it to find
        /// what to remove.
        /// </summary>
        private XElement findExisting(string entityId, string applicationKey, string fullClassName)
        {
            foreach (var result in
                from c in GenericEntitiesNode.Descendants()
                where c.Name.LocalName == "GenericEntity" &&
                    c.Attribute("EntityId").Value == entityId &&
                    c.Attribute("ApplicationKey").Value == applicationKey &&
                    c.Attribute("FullClassName").Value == fullClassName
                select c)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Writes the whole document and wraps any failure in an Exception that names the target
        /// file. Plain mode saves XML to FileNameXml, while encrypted mode writes encrypted text to
        /// FileNameEnc.
        /// </summary>
        private void SaveToFile()
        {
            string fileName = FileNameXml;

            if (EnableEncryption)
            {
                fileName = FileNameEnc;
            }

            try
            {
                if (EnableEncryption)
                {
                    // Update GUID
                    var rootNode = Document.Root;
                    // A fresh value is set on the root before encrypting, so it is part of the
                    // written text and replaces any earlier one on every save.
                    string guid = System.Guid.NewGuid().ToString();
                    if (rootNode != null)
                    {
                        if (rootNode.Attribute("GUID") == null)
                        {
                            rootNode.Add(new XAttribute("GUID", guid));
                        }
                        else
                        {
                            rootNode.SetAttributeValue("GUID", guid);
                        }
                    }

                    string enc = Encryption.EncryptFipsValid(Document.ToString(), _globalPassPhrase);
                    File.WriteAllText(fileName, enc);

                    // Try Clean Up Old File Structures
                    if (FileNameXml != fileName && File.Exists(FileNameXml))
                    {
                        File.Delete(FileNameXml);
                    }

                    if (FileNameDat != fileName && File.Exists(FileNameDat))
                    {
                        File.Delete(FileNameDat);
                    }
                }
                else
                {
                    // Plain mode leaves any .enc or .dat file untouched.
                    Document.Save(FileNameXml);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception occurred during writing ApplicationDataStorage to file " + fileName, ex);
            }
        }

        /// <summary>
        /// Always returns true or throws. Encrypted mode tries .enc first and returns right after
        /// it, so .dat and .xml are not read even if the .enc was corrupt and reset to empty. It
        /// then tries .dat with the other decryption routine, then plain .xml, and finally starts a
        /// new empty GenericEntities root. Plain mode reads only the .xml file or starts empty.
        /// </summary>
        private bool LoadFromFile()
        {
            if (EnableEncryption)
            {
                if (File.Exists(FileNameEnc))
                {
                    try
                    {
                        using (var originalFileStream = new MemoryStream())
                        {
                            string decryptedFile = Encryption.DecryptFipsValid(File.ReadAllText(FileNameEnc), _globalPassPhrase);

                            if (decryptedFile != null)
                            {
                                Document = new XDocument(XElement.Parse(decryptedFile));
                            }
                            else
                            {
                                HandleCorruptApplicationDataStorageFile(FileNameEnc);
                            }
                        }
                    }
                    catch (IOException)
                    {
                        // IO failures propagate, so a file that can't be read, for example because
                        // another process has it locked, is not treated as corrupt and deleted.
                        // The constructor then wraps the exception.
                        throw;
                    }
                    catch (Exception)
                    {
                        // Any other failure, such as malformed XML from XElement.Parse, counts as
                        // corruption.
                        HandleCorruptApplicationDataStorageFile(FileNameEnc);
                    }

                    return true;
                }

                if (File.Exists(FileNameDat))
                {
                    try
                    {
                        using (var originalFileStream = new MemoryStream())
                        {
                            string decryptedFile = Encryption.Decrypt(File.ReadAllText(FileNameDat), _globalPassPhrase);

                            if (decryptedFile != null)
                            {
                                Document = new XDocument(XElement.Parse(decryptedFile));
                            }
                            else
                            {
                                HandleCorruptApplicationDataStorageFile(FileNameDat);
                            }
                        }
                    }
                    catch (IOException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        HandleCorruptApplicationDataStorageFile(FileNameDat);
                    }
                }
                else if (File.Exists(FileNameXml))
                {
                    // A plain .xml file is accepted in encrypted mode. The next save writes it out
                    // as .enc and deletes this .xml.
                    Document = XDocument.Load(FileNameXml);
                }
                else
                {
                    Document = new XDocument(new XElement("GenericEntities"));
                }
            }
            else
            {
                if (File.Exists(FileNameXml))
                {
                    Document = XDocument.Load(FileNameXml);
                }
                else
                {
                    Document = new XDocument(new XElement("GenericEntities"));
                }
            }

            return true;
        }

        /// <summary>
        /// Warns, tries to delete the file, and shows an error if that fails. In every case it
        /// resets Document to an empty GenericEntities root so loading carries on with empty
        /// storage. Returns whether the file is now gone.
        /// </summary>
        private bool HandleCorruptApplicationDataStorageFile(string fileName)
        {
            ShowMessageBox("Corrupt file will be deleted: " + fileName, "Unable to read ApplicationDataStorage", "Warning");

            bool success = TryDeleteFile(fileName);

            if (!success)
            {
                ShowMessageBox("Delete corrupt file failed: " + fileName, "Unable to delete ApplicationDataStorage file", "Error");
            }

            Document = new XDocument(new XElement("GenericEntities"));

            return success;
        }

        /// <summary>
        /// Receives text, title and an icon type ("Warning" or "Error" here); when it is null,
        /// messages are dropped silently. It is public and can be replaced later, but only the
        /// constructor argument is in place for messages raised while loading.
        /// </summary>
        public Action<string, string, string> ShowMessageBoxAction { get; set; }

        private void ShowMessageBox(string text, string title, string iconType)
        {
            if (ShowMessageBoxAction != null)
            {
                ShowMessageBoxAction(text, title, iconType);
            }
        }

        /// <summary>
        /// A file that is already missing counts as deleted, and any exception from File.Delete
        /// gives false instead of propagating.
        /// </summary>
        private bool TryDeleteFile(string fileName)
        {
            bool success = true;

            if (!File.Exists(fileName))
            {
                return success;
            }

            try
            {
                File.Delete(fileName);
            }
            catch
            {
                success = false;
            }

            return success;
        }
    }
}
