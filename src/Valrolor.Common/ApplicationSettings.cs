/*
 * Keeps typed application settings in one process-wide dictionary and persists them as XML in a
 * single string setting. Each key is built from the declaring type's full name, an optional
 * identifiable's UniqueId and a property name. That name comes from the caller's member name or
 * from a property-selector expression. Static Get and Set overloads build the key and forward to
 * private instance methods on Current. Enums and nullable enums are stored as strings and parsed
 * back on read, so they serialize through the string item type. Load replaces the dictionary from
 * the stored XML and Save writes it back, and both swallow failures.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Valrolor.Common
{
    /// <summary>
    /// Non-generic base, so items of different value types can share one dictionary and one XML
    /// array. Key must equal the dictionary key built by BuildKey, because Load re-inserts items
    /// under it.
    /// </summary>
    public abstract class ApplicationSettingsItemBase
    {
        protected ApplicationSettingsItemBase(string key)
        {
            Key = key;
        }

        public string Key { get; set; }
    }

    [Serializable]
    public class ApplicationSettingsGenericItem<T> : ApplicationSettingsItemBase
    {
        /// <summary>
        /// Parameterless constructor that XmlSerializer needs to create items while deserializing;
        /// Key and Value are then filled in from the XML.
        /// </summary>
        public ApplicationSettingsGenericItem()
            : this(string.Empty, default(T))
        {
        }

        public ApplicationSettingsGenericItem(string key, T value)
            : base(key)
        {
            Value = value;
        }

        public T Value { get; set; }
    }

    /// <summary>
    /// Every concrete item type that can appear in Items must be listed here, or XmlSerializer
    /// cannot write or read it. With a setting of any other value type, Save does not write, and
    /// the error is swallowed there.
    /// </summary>
    [Serializable]
    [XmlRoot("Items")]
    [XmlInclude(typeof(ApplicationSettingsGenericItem<bool>))]
    [XmlInclude(typeof(ApplicationSettingsGenericItem<string>))]
    [XmlInclude(typeof(ApplicationSettingsGenericItem<double>))]
    [XmlInclude(typeof(ApplicationSettingsGenericItem<double?>))]
    [XmlInclude(typeof(ApplicationSettingsGenericItem<int>))]
    [XmlInclude(typeof(ApplicationSettingsGenericItem<int?>))]
    [XmlInclude(typeof(ApplicationSettingsGenericItem<ushort>))]
    [XmlInclude(typeof(ApplicationSettingsGenericItem<ushort?>))]
    [XmlInclude(typeof(ApplicationSettingsGenericItem<DateTime>))]
    [XmlInclude(typeof(ApplicationSettingsGenericItem<DateTime?>))]
    public class ApplicationSettingsXmlData
    {
        public ApplicationSettingsXmlData()
        {
            Items = [];
        }

        /// <summary>
        /// Writes each entry as an Item element directly under the Items root, with no wrapper
        /// element.
        /// </summary>
        [XmlElement("Item")]
        public ApplicationSettingsItemBase[] Items;
    }

    public class ApplicationSettings
    {
        /// <summary>
        /// The constructor is private, so every static member works on this one instance and its
        /// dictionary.
        /// </summary>
        public static ApplicationSettings Current { get; private set; } = new ApplicationSettings();
        /// <summary>
        /// A key holds at most one item, and that item has one value type.
        /// </summary>
        private ConcurrentDictionary<string, ApplicationSettingsItemBase> Items { get; } = [];
        private ApplicationSettings()
        {

        }

        /// <summary>
        /// Uses no identifiable. propertyName defaults to the calling member's name, so a call from
        /// a property getter is keyed by that property.
        /// </summary>
        public static ReturnType? Get<ClassType, ReturnType>(ReturnType defaultValue, [CallerMemberName] string? propertyName = null)
        {
            return Get<ClassType, ReturnType>(identifiable: null, defaultValue, propertyName);
        }

        public static ReturnType? Get<ClassType, ReturnType>(IIdentifiable? identifiable, ReturnType defaultValue, [CallerMemberName] string? propertyName = null)
        {
            string key = BuildKey<ClassType>(identifiable, propertyName);

            // Enums are stored as strings (see Set), so the stored string is read and parsed back.
            // If nothing is stored, the default's name is parsed, e.g. default Color.Red reads
            // "Red" and returns Red. An unparsable string returns defaultValue.
            if (typeof(ReturnType).IsEnum)
            {
                string enumValue = Current.Get(key, defaultValue?.ToString() ?? "");

                return TryParseEnum(typeof(ReturnType), enumValue, out object? returnValue) ? (ReturnType)returnValue : defaultValue;
            }
            else if (typeof(ReturnType).IsGenericType && typeof(ReturnType).GetGenericTypeDefinition() == typeof(Nullable<>) && typeof(ReturnType).GetGenericArguments()[0].IsEnum)
            {
                string enumValue = Current.Get(key, defaultValue?.ToString() ?? "");

                // An empty stored string, which Set writes for null, reads back as null rather
                // than defaultValue. A null default with nothing stored takes the same path.
                if (string.IsNullOrEmpty(enumValue))
                {
                    return default;
                }

                return TryParseEnum(typeof(ReturnType).GetGenericArguments()[0], enumValue, out object? returnValue) ? (ReturnType)returnValue : defaultValue;
            }
            else
            {
                // Any other type must be stored as exactly
                // ApplicationSettingsGenericItem<ReturnType>, or defaultValue is returned.
                return Current.Get(key, defaultValue);
            }
        }

        /// <summary>
        /// These overloads take the key's property name from a selector such as x =&gt; x.Width
        /// instead of the caller's member name.
        /// </summary>
        public static ReturnType Get<ClassType, ReturnType>(Expression<Func<ClassType, object>> property, ReturnType defaultValue) => 
            Get<ClassType, ReturnType>(null, property, defaultValue);

        public static ReturnType Get<ClassType, ReturnType>(IIdentifiable identifiable, Expression<Func<ClassType, object>> property, ReturnType defaultValue)
        {
            return Get<ClassType, ReturnType>(identifiable, defaultValue, getPropertyName(property));
        }

        /// <summary>
        /// Matching is on the exact generic type. For example, an int stored under a key that is
        /// read as int? returns defaultValue.
        /// </summary>
        private ReturnType Get<ReturnType>(string key, ReturnType defaultValue)
        {
            if (Items.TryGetValue(key, out ApplicationSettingsItemBase? foundValue))
            {
                if (foundValue is ApplicationSettingsGenericItem<ReturnType> foundGenericValue)
                {
                    return foundGenericValue.Value;
                }
            }

            return defaultValue;
        }

        public static void Set<ClassType, ReturnType>(ReturnType value, Action? onChange = null, [CallerMemberName] string? propertyName = null)
        {
            Set<ClassType, ReturnType>(identifiable: null, value, onChange, propertyName);
        }

        public static void Set<ClassType, ReturnType>(IIdentifiable? identifiable, ReturnType value, Action? changedAction = null, [CallerMemberName] string? propertyName = null)
        {
            string key = BuildKey<ClassType>(identifiable, propertyName);

            // Enum and nullable-enum values are written through ToString, with null becoming an
            // empty string. This matches what Get parses back.
            if (typeof(ReturnType).IsEnum)
            {
                Current.Set(key, value?.ToString() ?? "", changedAction);
            }
            else if (typeof(ReturnType).IsGenericType && typeof(ReturnType).GetGenericTypeDefinition() == typeof(Nullable<>) && typeof(ReturnType).GetGenericArguments()[0].IsEnum)
            {
                Current.Set(key, value?.ToString() ?? "", changedAction);
            }
            else
            {
                Current.Set(key, value, changedAction);
            }
        }

        public static void Set<ClassType, ReturnType>(Expression<Func<ClassType, object>> property, ReturnType value, Action changedAction = null)
        {
            Set(null, property, value, changedAction);
        }

        public static void Set<ClassType, ReturnType>(IIdentifiable identifiable, Expression<Func<ClassType, object>> property, ReturnType value, Action changedAction = null)
        {
            Set<ClassType, ReturnType>(identifiable, value, changedAction, getPropertyName(property));
        }

        /// <summary>
        /// Updates an item of the same type in place and calls changedAction only when the value
        /// differs. An item of another type is dropped and replaced with a new one.
        /// </summary>
        private void Set<ReturnType>(string key, ReturnType value, Action? changedAction = null)
        {
            if (Items.TryGetValue(key, out ApplicationSettingsItemBase? foundValue) && foundValue is not null)
            {
                if (foundValue is ApplicationSettingsGenericItem<ReturnType> foundGenericValue)
                {
                    var existingValue = foundGenericValue.Value;
                    // Equality is tested on the existing value, so an existing null never counts
                    // as equal. Setting null over null still stores and fires changedAction.
                    if (existingValue?.Equals(value) == true)
                    {
                        return;
                    }

                    foundGenericValue.Value = value;

                    changedAction?.Invoke();
                    return;
                }
                else
                {
                    // Removing the item lets TryAdd below store the value under the new type.
                    Items.TryRemove(key, out ApplicationSettingsItemBase? _);
                }
            }

            // TryAdd returns false if the key was added in the meantime. In that case this value
            // is not stored and changedAction is not called.
            if (Items.TryAdd(key, new ApplicationSettingsGenericItem<ReturnType>(key, value)))
            {
                changedAction?.Invoke();
            }
        }

        /// <summary>
        /// Removes the setting keyed without an identifiable; a missing key is ignored.
        /// </summary>
        public static void Remove<ClassType>(string? propertyName)
        {
            Current.Remove<ClassType>(identifiable: null, propertyName);
        }

        private void Remove<ClassType>(IIdentifiable? identifiable, string? propertyName)
        {
            string key = BuildKey<ClassType>(identifiable, propertyName);
            Items.TryRemove(key, out ApplicationSettingsItemBase? _);
        }

        /// <summary>
        /// Only the in-memory items are cleared; the stored XML stays as it was until Save.
        /// </summary>
        public static void Clear()
        {
            Current.Items.Clear();
        }

        public static void Load()
        {
            Current.LoadFromSettings();
        }

        /// <summary>
        /// Items are cleared before parsing, so empty or unreadable XML leaves no items, and every
        /// Get returns its default.
        /// </summary>
        private void LoadFromSettings()
        {
            try
            {
                Items.Clear();

                string xmlString = Properties.Settings.Default.ApplicationSettingsAsXml;

                if (!string.IsNullOrEmpty(xmlString))
                {
                    var serializer = new XmlSerializer(typeof(ApplicationSettingsXmlData));

                    using (var reader = new StringReader(xmlString))
                    {
                        var xmlData = serializer.Deserialize(reader) as ApplicationSettingsXmlData ?? new ApplicationSettingsXmlData();
                        // When the XML holds duplicate keys, the first one is kept, because TryAdd
                        // skips the later ones.
                        xmlData.Items?.ToList().ForEach(x =>
                        {
                            Items.TryAdd(x.Key, x);
                        });
                    }
                }
            }
            catch
            {
                //OK to ignore errors loading the settings as there are sane defaults that will be used if values are not found
            }
        }

        public static void Save()
        {
            Current.SaveToSettings();
        }

        /// <summary>
        /// Serializes a snapshot of the current items into the string setting, then persists it
        /// with Settings.Save.
        /// </summary>
        private void SaveToSettings()
        {
            try
            {
                var serializer = new XmlSerializer(typeof(ApplicationSettingsXmlData));
                using (var writer = new StringWriter())
                {
                    serializer.Serialize(writer, new ApplicationSettingsXmlData() { Items = Items.Values.ToArray() });

                    string xmlString = writer.ToString();

                    Properties.Settings.Default.ApplicationSettingsAsXml = xmlString;
                    Properties.Settings.Default.Save();
                }
            }
            catch
            {
                //OK to ignore errors saving the settings as there are sane defaults that will be used if values are not found
            }
        }

        /// <summary>
        /// Example: ClassType Foo.Bar, a UniqueId that renders as 7 and property Width give
        /// "Foo.Bar_7_Width". Without an identifiable the key is "Foo.Bar_Width". A null
        /// propertyName leaves the key ending in "_".
        /// </summary>
        private static string BuildKey<ClassType>(IIdentifiable? identifiable, string? propertyName)
        {
            string key = typeof(ClassType).FullName!;

            if (identifiable is not null)
            {
                key += "_" + identifiable.UniqueId;
            }

            key += "_" + propertyName;

            return key;
        }

        /// <summary>
        /// The selector returns object, so value-type properties arrive wrapped in a Convert node,
        /// which is unwrapped before reading the member name. Any other body shape, or a null
        /// selector, returns null.
        /// </summary>
        private static string getPropertyName<ClassType>(Expression<Func<ClassType, object>> property)
        {
            if (property != null)
            {
                MemberExpression body = null;
                if (property.Body.NodeType == ExpressionType.Convert)
                {
                    body = ((UnaryExpression) property.Body).Operand as MemberExpression;
                }
                else if (property.Body.NodeType == ExpressionType.MemberAccess)
                {
                    body = property.Body as MemberExpression;
                }
                if (body != null)
                {
                    return body.Member.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// Enum.Parse throws on null, empty or unknown names. Any such exception becomes false,
        /// with a null result.
        /// </summary>
        private static bool TryParseEnum(Type enumType, string value, out object? result)
        {
            try
            {
                result = Enum.Parse(enumType, value);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }
    }
}
