using System.Runtime.Serialization;
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace telrotia.DataStorage
{
    /// <summary>
    /// Data contract, declaring a generic entity which supports serialization and de-serialization of a generic object.
    /// </summary>
    [DataContract]
    public sealed class GenericEntity
    {
        #region private fields

        private IGenericObject _genericObject;

        #endregion


        #region data members

        [DataMember] 
        private XElement _xmlSerialization;

        [DataMember] 
        private string _entityId = string.Empty;

        [DataMember] 
        private string _applicationKey = string.Empty;

        [DataMember] 
        private string _fullClassName = string.Empty;

        #endregion

        #region construction

        /// <summary>
        /// Empty constructor to please WCF serialization.
        /// </summary>
        public GenericEntity()
        {
        }

        /// <summary>
        /// Constructor, serializing a generic object.
        /// </summary>
        /// <param name="genericObject">Generic object to be serialized.</param>
        /// <param name="applicationKey">Application key for encapsulating generic objects of one application.</param>
        /// <exception cref="SerializationException">Thrown if passed generic object can't be serialized.</exception>
        public GenericEntity(IGenericObject genericObject, string applicationKey)
        {
            this.EntityId = genericObject.GenericObjectId;
            this.ApplicationKey = applicationKey;
            this.FullClassName = DataStorageBase.GetFullName(genericObject.GetType());
            this.XmlSerialization = serialize(genericObject);

            this._genericObject = genericObject;

            if (deserialize(this.XmlSerialization, genericObject.GetType()) == null)
            {
                throw new SerializationException("Generic object of type \"" + genericObject.GetType().FullName + "\" could not be de-serialized");
            }
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets the generic object id.
        /// </summary>
        public string EntityId
        {
            get
            {
                return this._entityId;
            }
            set { this._entityId = value; }
        }

        /// <summary>
        /// Gets or sets the application key.
        /// </summary>
        public string ApplicationKey
        {
            get
            {
                return this._applicationKey;
            }
            set { this._applicationKey = value; }
        }

        /// <summary>
        /// Gets or sets the full class name of the class supporting the generic object.
        /// </summary>
        public string FullClassName
        {
            get
            {
                return this._fullClassName;
            }
            set { this._fullClassName = value; }
        }

        /// <summary>
        /// Gets or sets the XML serialization.
        /// </summary>
        public XElement XmlSerialization
        {
            get
            {
                return this._xmlSerialization;
            }
            set { this._xmlSerialization = value; }
        }

        #endregion


        #region public methods

        /// <summary>
        /// Gets the generic object based on the generic entities XML serialization.
        /// </summary>
        /// <param name="type">Type of generic object.</param>
        /// <returns>The generic object according to the generic entity.</returns>
        public IGenericObject CreateGenericObject(Type type)
        {
            if (this._genericObject == null)
            {
                try
                {
                    this._genericObject = deserialize(this.XmlSerialization, type);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return this._genericObject;
        }

        #endregion


        #region private static serialization/de-serialization methods

        /// <summary>
        /// Serializes a generic object in XML format.
        /// </summary>
        /// <param name="genericObject">Generic object to be serialized.</param>
        /// <returns>XML serialization.</returns>
        private static XElement serialize(IGenericObject genericObject)
        {
            try
            {
                using (StringWriter stringWriter = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter))
                {
                    XmlSerializer serializer = new XmlSerializer(genericObject.GetType());
                    serializer.Serialize(xmlWriter, genericObject);
                    return XElement.Parse(stringWriter.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new SerializationException("Generic object of type \"" + genericObject.GetType().FullName + "\" could not be serialized", ex);
            }
        }

        /// <summary>
        /// De-serializes a generic object in XML format.
        /// </summary>
        /// <param name="xElement">XML serialization.</param>
        /// <param name="type">Type of generic object.</param>
        /// <returns>The de-serialized generic object.</returns>
        private static IGenericObject deserialize(XElement xElement, Type type)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(type);
                return serializer.Deserialize(xElement.CreateReader()) as IGenericObject;
            }
            catch (Exception ex)
            {
                throw new SerializationException("Generic object of type \"" + type.FullName + "\" could not be de-serialized", ex);
            }
        }
        #endregion
    }
}
