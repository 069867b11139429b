using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace telrotia.DataStorage {
	/// <summary>
	/// Serializable DTO class for transferring generic object serializations.
	/// </summary>
  [DataContract]
  public sealed class GenericEntity {
		/// <summary>
		/// The generic object instance.
		/// </summary>
		private IGenericObject _genericObject;

		/// <summary>
		/// The serialization store.
		/// </summary>
    [DataMember]
		private XElement _xmlSerialization;

		/// <summary>
		/// ID of the generic object.
		/// </summary>
    [DataMember]
		private string _entityId = string.Empty;

    /// <summary>
		/// The application client key.
		/// </summary>
    [DataMember]
		private string _applicationKey = string.Empty;

    /// <summary>
		/// The full name of the generic object class.
		/// </summary>
    [DataMember]
		private string _fullClassName = string.Empty;

    /// <summary>
		/// Default parameter-less constructor (required for deserialization).
		/// </summary>	
		public GenericEntity() {
		}

    /// <summary>
    /// Common constructor with all required information.
    /// </summary>
    /// <param name="genericObject"> Generic object to serialize along with meta data </param>
    /// <param name="applicationKey"> Application key to associate generic object with </param>
		public GenericEntity(IGenericObject genericObject, string applicationKey) {
			EntityId = genericObject.GenericObjectId;
			ApplicationKey = applicationKey;
			FullClassName = DataStorageBase.GetFullName(genericObject.GetType());
			XmlSerialization = serialize(genericObject);
			_genericObject = genericObject;
			if (deserialize(XmlSerialization, genericObject.GetType()) == null) {
				throw new SerializationException("Generic object of type \"" + genericObject.GetType().FullName + "\" could not be de-serialized");
			}
		}

		/// <summary>
		/// GenericObjectId ID/Name of the generic object.
		/// Updated and save via serialization.
		/// </summary>
		public string EntityId {
			get { return _entityId; }
			set { _entityId = value; }
		}

		/// <summary>
		/// Client specific identifier - i.e. used to support multi tenant data storage.
		/// </summary>
		public string ApplicationKey {
			get { return _applicationKey; }
			set { _applicationKey = value; }
		}

		/// <summary>
		/// Full name of generic object type/class for serialization/de-serialization. 
		/// </summary>
		public string FullClassName {
			get { return _fullClassName; }
			set { _fullClassName = value; }
		}

    /// <summary>
		/// The actual serialized object. 
		/// </summary>
    public XElement XmlSerialization {
			get { return _xmlSerialization; }
			set { _xmlSerialization = value; }
		}

    /// <summary>
		/// Create a new generic object instance based on the serialized data.  
		/// </summary>
		/// <param name="type"> Type of generic object to create </param>
		public IGenericObject CreateGenericObject(Type type) {
			if (_genericObject == null) {
				try {
					_genericObject = deserialize(XmlSerialization, type);
				}
				catch (Exception) {
					return null;
				}
			}
			return _genericObject;
		}

		/// <summary>
		/// Serialize a generic object - i.e. reads attributes and properties and maps them into
		/// an XElement data structure.
		/// </summary>
		/// <param name="genericObject"> Generic object to serialize </param>
		private static XElement serialize(IGenericObject genericObject) {
			try {
				using (var sw = new StringWriter(CultureInfo.InvariantCulture))
				using (var writer = XmlWriter.Create(sw)) {
					var serializer = new XmlSerializer(genericObject.GetType());
					serializer.Serialize(writer, genericObject);
					return XElement.Parse(sw.ToString());
				}
			}
			catch (Exception ex) {
				throw new SerializationException("Generic object of type \"" + genericObject.GetType().FullName + "\" could not be serialized", ex);
			}
		}

		/// <summary>
		/// De-serialize a generic object - i.e. reads the XElement data and creates the appropriate mappings
		/// back onto the generic object instance.
		/// </summary>
		/// <param name="xElement"> XElement serialization of the object </param>
		/// <param name="type"> Type of generic object to create </param>
		private static IGenericObject deserialize(XElement xElement, Type type) {
			try {
				var serializer = new XmlSerializer(type);
				return serializer.Deserialize(xElement.CreateReader()) as IGenericObject;
			}
			catch (Exception ex) {
				throw new SerializationException("Generic object of type \"" + type.FullName + "\" could not be de-serialized", ex);
			}
		}
	}
}
