/*
 * Runs one save, find, select and delete scenario against the in-memory, XML file, XML directory
 * and WCF-backed data storages. Separate tests check that an encrypted XML store held open by
 * another handle is left untouched, and that the WCF service lists no application keys to a caller
 * without credentials. Item is the stored type and exposes Id as its generic object id.
 * MemoryDataStorageService wraps GenericEntityMemoryDataStorage in a single-instance WCF service
 * without administrator credentials, which the WCF test hosts over a basic HTTP binding on a free
 * loopback port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using Xunit;

namespace telrotia.DataStorage.Tests
{
    public class Item : IGenericObject
    {
        public string Id { get; set; }
        public string Text { get; set; }
        string IGenericObject.GenericObjectId => Id;
    }

    /// <summary>
    /// InstanceContextMode.Single is what lets ServiceHost accept the ready-made instance passed to
    /// it in the WCF test.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class MemoryDataStorageService : DataStorageService
    {
        public MemoryDataStorageService() : base(new GenericEntityMemoryDataStorage()) { }
        protected override ClientCredentials ServiceAdministratorCredentials => null;
    }

    // SQL Server needs a server; the encrypted XmlFileDataStorage needs bcrypt.dll/AesCng (Windows).
    public class DataStorageTests
    {
        /// <summary>
        /// Saving a list that repeats id "1" must replace the earlier item rather than add another:
        /// Find returns "uno", Select yields exactly ids 1 and 2, and after 1 is deleted only "two"
        /// is left.
        /// </summary>
        private static void SaveFindSelectDelete(IDataStorage storage)
        {
            storage.Save(new Item { Id = "1", Text = "one" });
            storage.Save(new List<Item> { new Item { Id = "2", Text = "two" }, new Item { Id = "1", Text = "uno" } });
            Assert.Equal("uno", storage.Find<Item>("1").Text);
            Assert.Equal(new[] { "1", "2" }, storage.Select<Item>().Select(x => x.Id).OrderBy(x => x));
            storage.Delete(storage.Find<Item>("1"));
            Assert.Null(storage.Find<Item>("1"));
            Assert.Equal("two", Assert.Single(storage.Select<Item>()).Text);
        }

        [Fact]
        public void MemoryDataStorage_SavesFindsSelectsDeletes() => SaveFindSelectDelete(new MemoryDataStorage("app"));

        [Fact]
        public void XmlFileDataStorage_SavesFindsSelectsDeletesAndKeepsItInTheFile()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                SaveFindSelectDelete(new XmlFileDataStorage("app", file, false));
                // A second storage opened on the same file reads back the state the first one
                // left, showing it was written to disk.
                Assert.Equal("two", Assert.Single(new XmlFileDataStorage("app", file, false).Select<Item>()).Text);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void XmlFileDataStorage_KeepsAnEncryptedStoreThatCannotBeReadForNow()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var encryptedFile = Path.ChangeExtension(file, ".enc");
            File.WriteAllText(encryptedFile, "stored");
            try
            {
                // FileShare.None holds the encrypted file exclusively while the storage is opened
                // with encryption on; it must throw ArgumentException and leave the content
                // "stored" as written.
                using (new FileStream(encryptedFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    Assert.Throws<ArgumentException>(() => new XmlFileDataStorage("app", file, true));
                }
                Assert.Equal("stored", File.ReadAllText(encryptedFile));
            }
            finally
            {
                File.Delete(encryptedFile);
            }
        }

        [Fact]
        public void XmlDirectoryDataStorage_SavesFindsSelectsDeletesAndKeepsItInTheDirectory()
        {
            var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                SaveFindSelectDelete(new XmlDirectoryDataStorage("app", directory));
                Assert.Equal("two", Assert.Single(new XmlDirectoryDataStorage("app", directory).Select<Item>()).Text);
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void ServiceDataStorage_SavesFindsSelectsDeletesThroughAWcfService()
        {
            // Binding to port 0 and then stopping the listener finds a free port, which the
            // service host then takes over.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var uri = new Uri($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/DataStorage");
            listener.Stop();
            var host = new ServiceHost(new MemoryDataStorageService(), uri);
            host.AddServiceEndpoint(typeof(IDataStorageService), new BasicHttpBinding(), "");
            host.Open();
            try
            {
                SaveFindSelectDelete(new ServiceDataStorage("app", new BasicHttpBinding(), new EndpointAddress(uri), "user", "password"));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void DataStorageService_ListsNoApplicationKeysToACallerWithoutCredentials()
        {
            var service = new MemoryDataStorageService();
            service.Save(new GenericEntity(new Item { Id = "1", Text = "one" }, "app"));
            // Even with an entity saved under "app", an empty ClientCredentials gets back an empty
            // key list.
            Assert.Empty(service.FindApplicationKeys(new ClientCredentials()));
        }
    }
}
