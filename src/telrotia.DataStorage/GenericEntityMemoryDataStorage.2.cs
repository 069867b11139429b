using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using System.IO;

namespace telrotia.DataStorage {
	/// <summary>
	/// In-memory based implementation of in IGenericEntityDataStorage.
	/// </summary>
	public class GenericEntityMemoryDataStorage : IGenericEntityDataStorage {
		private Dictionary<string, Dictionary<string, Dictionary<string, GenericEntity>>> _dataStorage = new Dictionary<string, Dictionary<string, Dictionary<string, GenericEntity>>>();
		private object _lock = new object();

		/// <summary>
		/// Save a generic entity.
		/// </summary>
		/// <param name="genericEntity"> GenericEntity to save </param>
		public void Save(GenericEntity genericEntity) {
			if (genericEntity == null) {
				return;
			}
			lock (_lock) {
				var existing = findExisting(genericEntity.EntityId, genericEntity.ApplicationKey, genericEntity.FullClassName);
				if (existing == null) {
					if (!_dataStorage.ContainsKey(genericEntity.ApplicationKey)) {
						_dataStorage.Add(genericEntity.ApplicationKey, new Dictionary<string, Dictionary<string, GenericEntity>>());
					}
					if (!_dataStorage[genericEntity.ApplicationKey].ContainsKey(genericEntity.FullClassName)) {
						_dataStorage[genericEntity.ApplicationKey].Add(genericEntity.FullClassName, new Dictionary<string, GenericEntity>());
					}
					_dataStorage[genericEntity.ApplicationKey][genericEntity.FullClassName].Add(genericEntity.EntityId, clone(genericEntity));
				}
				else {
					_dataStorage[genericEntity.ApplicationKey][genericEntity.FullClassName][genericEntity.EntityId] = clone(genericEntity);
				}
			}
		}

		/// <summary>
		/// Save a list of generic entities.
		/// </summary>
		/// <param name="genericEntities"> List of GenericEntities to save </param>
		public void Save(IList<GenericEntity> genericEntities) {
			if (genericEntities == null || genericEntities.Count == 0) {
				return;
			}
			lock (_lock) {
				foreach (GenericEntity genericEntity in genericEntities) {
					var existing = findExisting(genericEntity.EntityId, genericEntity.ApplicationKey, genericEntity.FullClassName);
					if (existing == null) {
						if (!_dataStorage.ContainsKey(genericEntity.ApplicationKey)) {
							_dataStorage.Add(genericEntity.ApplicationKey, new Dictionary<string, Dictionary<string, GenericEntity>>());
						}
						if (!_dataStorage[genericEntity.ApplicationKey].ContainsKey(genericEntity.FullClassName)) {
							_dataStorage[genericEntity.ApplicationKey].Add(genericEntity.FullClassName, new Dictionary<string, GenericEntity>());
						}
						_dataStorage[genericEntity.ApplicationKey][genericEntity.FullClassName].Add(genericEntity.EntityId, clone(genericEntity));
					}
					else {
						_dataStorage[genericEntity.ApplicationKey][genericEntity.FullClassName][genericEntity.EntityId] = clone(genericEntity);
					}
				}
			}
		}

		/// <summary>
		/// Find a GenericEntity.
		/// </summary>
		/// <param name="id"> EntityId of the GenericEntity </param>
		/// <param name="applicationKey"> ApplicationKey of the GenericEntity </param>
		/// <param name="fullClassName"> FullClassName of the GenericEntity </param>
		public GenericEntity Find(string id, string applicationKey, string fullClassName) {
			if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(applicationKey) || string.IsNullOrEmpty(fullClassName)) {
				return null;
			}
			lock (_lock)
			if (_dataStorage.ContainsKey(applicationKey) && _dataStorage[applicationKey].ContainsKey(fullClassName) && _dataStorage[applicationKey][fullClassName].ContainsKey(id)) {
				return _dataStorage[applicationKey][fullClassName][id];
			}
			return null;
		}

		/// <summary>
		/// Select all GenericEntities.
		/// </summary>
		/// <param name="applicationKey"> ApplicationKey of the GenericEntity </param>
		/// <param name="fullClassName"> FullClassName of the GenericEntity </param>
		public IList<GenericEntity> Select(string applicationKey, string fullClassName) {
			IList<GenericEntity> result = new List<GenericEntity>();
			if (string.IsNullOrEmpty(applicationKey) || string.IsNullOrEmpty(fullClassName)) {
				return result;
			}
			lock (_lock)
			if (_dataStorage.ContainsKey(applicationKey) && _dataStorage[applicationKey].ContainsKey(fullClassName)) {
				foreach (GenericEntity genericEntity in _dataStorage[applicationKey][fullClassName].Values) {
					result.Add(genericEntity);
				}
			}
			return result;
		}

    /// <summary>
		/// Delete a GenericEntity.
		/// </summary>
		/// <param name="genericEntity"> GenericEntity to delete </param>
		public void Delete(GenericEntity genericEntity) {
			if (genericEntity == null) {
				return;
			}
			lock (_lock)
			if (_dataStorage.ContainsKey(genericEntity.ApplicationKey) && _dataStorage[genericEntity.ApplicationKey].ContainsKey(genericEntity.FullClassName) && _dataStorage[genericEntity.ApplicationKey][genericEntity.FullClassName].ContainsKey(genericEntity.EntityId)) {
				_dataStorage[genericEntity.ApplicationKey][genericEntity.FullClassName].Remove(genericEntity.EntityId);
			}
		}

		/// <summary>
		/// Delete a list of GenericEntities.
		/// </summary>
		/// <param name="genericEntities"> List of GenericEntities to delete </param>
		public void Delete(IList<GenericEntity> genericEntities) {
			if (genericEntities == null || genericEntities.Count == 0) {
				return;
			}
			lock (_lock) {
				foreach (GenericEntity genericEntity in genericEntities) {
					if (_dataStorage.ContainsKey(genericEntity.ApplicationKey) && _dataStorage[genericEntity.ApplicationKey].ContainsKey(genericEntity.FullClassName) && _dataStorage[genericEntity.ApplicationKey][genericEntity.FullClassName].ContainsKey(genericEntity.EntityId)) {
						_dataStorage[genericEntity.ApplicationKey][genericEntity.FullClassName].Remove(genericEntity.EntityId);
					}
				}
			}
		}

		/// <summary>
		/// Delete all GenericEntities with a specific ApplicationKey and FullClassName
		/// </summary>
		/// <param name="applicationKey"> ApplicationKey of GenericEntity to delete </param>
		/// <param name="fullClassName"> FullClassName of GenericEntity to delete </param>
		public void Delete(string applicationKey, string fullClassName) {
			if (string.IsNullOrEmpty(applicationKey) || string.IsNullOrEmpty(fullClassName)) {
				return;
			}
			lock (_lock)
			if (_dataStorage.ContainsKey(applicationKey) && _dataStorage[applicationKey].ContainsKey(fullClassName)) {
				_dataStorage[applicationKey][fullClassName].Clear();
			}
		}

		/// <summary>
		/// Delete all GenericEntities with a specific ApplicationKey
		/// </summary>
		/// <param name="applicationKey"> ApplicationKey of GenericEntity to delete </param>
		public void Delete(string applicationKey) {
			if (string.IsNullOrEmpty(applicationKey)) {
				return;
			}
			lock (_lock)
			if (_dataStorage.ContainsKey(applicationKey)) {
				_dataStorage[applicationKey].Clear();
			}
		}

		/// <summary>
		/// Find all distinct FullClassNames.
		/// </summary>
		/// <param name="applicationKey"> ApplicationKey of GenericEntity </param>
		public IList<string> FindFullClassNames(string applicationKey) {
			IList<string> result = new List<string>();
			if (string.IsNullOrEmpty(applicationKey)) {
				return result;
			}
			lock (_lock)
			if (_dataStorage.ContainsKey(applicationKey)) {
				foreach (string fullClassName in _dataStorage[applicationKey].Keys) {
					if (!result.Contains(fullClassName)) {
						result.Add(fullClassName);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Find all distinct ApplicationKeys.
		/// </summary>
		public IList<string> FindApplicationKeys() {
			IList<string> result = new List<string>();
			lock (_lock)
			foreach (string applicationKey in _dataStorage.Keys) {
				if (!result.Contains(applicationKey)) {
					result.Add(applicationKey);
				}
			}
			return result;
		}

		/// <summary>
		/// Checks if a GenericEntity exists.
		/// </summary>
		private GenericEntity findExisting(string entityId, string applicationKey, string fullClassName) {
			if (_dataStorage.ContainsKey(applicationKey) && _dataStorage[applicationKey].ContainsKey(fullClassName) && _dataStorage[applicationKey][fullClassName].ContainsKey(entityId)) {
				return _dataStorage[applicationKey][fullClassName][entityId];
			}
			return null;
		}

		/// <summary>
		/// Cloning a GenericEntity via serialization.
		/// </summary>
		private static GenericEntity clone(GenericEntity item) {
			StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
			XmlWriter xmlWriter = XmlWriter.Create(sw);
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(GenericEntity));
			xmlSerializer.Serialize(xmlWriter, item);
			XmlReader xmlReader = XmlReader.Create(new StringReader(sw.ToString()));
			return xmlSerializer.Deserialize(xmlReader) as GenericEntity;
		}
	}
}
