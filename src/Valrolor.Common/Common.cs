/*
 * Shared infrastructure: global application state, bit helpers, collection factories, a
 * change-notifying collection that throttles its notifications, two string encryption helpers, an
 * isolated AppDomain wrapper, and two key/value settings stores. Both settings classes turn a
 * class type, an optional IIdentifiable and a property lambda into a lookup string, cache a
 * storage key of the form "FullName.Property" or "FullName.Property[UniqueId]", and read and write
 * values under that key. A read for an identifiable that finds nothing falls back to the type-wide
 * key. SessionSettings keeps values in a static dictionary. ApplicationSettings keeps them in a
 * replaceable Current store and copies them to and from SettingsApplicationSettings through Load
 * and Save.
 */
namespace Valrolor.Common
{
    using Valrolor.Common.Logging;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Process-wide flags exposed as plain static properties, with no synchronization around reads
    /// or writes.
    /// </summary>
    public static class ApplicationContext
    {
        public static bool IsApplicationClosed { get; set; }
        public static SynchronizationContext SynchronizationContext { get; set; }

        /// <summary>
        /// The machine's DNS domain name comes from the IP global properties and is matched with a
        /// plain case-insensitive suffix test.
        /// </summary>
        public static bool IsUserInValrolorDomain() => 
            IPGlobalProperties.GetIPGlobalProperties().DomainName.EndsWith("valrolor.example", StringComparison.OrdinalIgnoreCase);
    }

    public static class ApplicationDataStorage
    {
        /// <summary>
        /// The static constructor makes Current non-null before first use by giving it a fresh
        /// in-memory store named with a new GUID; the public setter can replace it later.
        /// </summary>
        static ApplicationDataStorage()
        {
            Current = new telrotia.DataStorage.MemoryDataStorage(Guid.NewGuid().ToString());
        }

        public static telrotia.DataStorage.IDataStorage Current { get; set; }
    }

    /// <summary>
    /// Holds wait handles through weak references, so registering a handle does not keep it alive;
    /// SignalAll sets every handle that is still alive.
    /// </summary>
    public class AutoResetEventMonitor
    {
        /// <summary>
        /// Single shared instance; the private constructor stops other code from creating more.
        /// </summary>
        public static AutoResetEventMonitor Current = new AutoResetEventMonitor();
        /// <summary>
        /// Entries whose handles have been collected stay in the list, because only Remove deletes
        /// entries and it can only match handles that are still alive.
        /// </summary>
        private readonly List<WeakReference<EventWaitHandle>> MonitoredItems = new List<WeakReference<EventWaitHandle>>();

        private AutoResetEventMonitor()
        {
        }

        public void Add(EventWaitHandle autoResetEvent)
        {
            // Add, Remove and SignalAll all lock the list's SyncRoot, so their scans and changes
            // do not interleave.
            lock (((ICollection) MonitoredItems).SyncRoot)
            {
                // Prevents duplicates: a handle already present, compared by reference, is not
                // added a second time.
                if (getExisting(autoResetEvent) == null)
                {
                    MonitoredItems.Add(new WeakReference<EventWaitHandle>(autoResetEvent));
                }
            }
        }

        /// <summary>
        /// Callers must already hold the SyncRoot lock. This is a linear scan, and dead references
        /// are skipped because TryGetTarget returns false for them.
        /// </summary>
        private WeakReference<EventWaitHandle> getExisting(EventWaitHandle autoResetEvent)
        {
            foreach (WeakReference<EventWaitHandle> reference in this.MonitoredItems)
            {
                EventWaitHandle handle;
                if (reference.TryGetTarget(out handle) && (handle == autoResetEvent))
                {
                    return reference;
                }
            }
            return null;
        }

        public void Remove(EventWaitHandle autoResetEvent)
        {
            lock (((ICollection) MonitoredItems).SyncRoot)
            {
                WeakReference<EventWaitHandle> weakReference = this.getExisting(autoResetEvent);
                if (weakReference != null)
                {
                    this.MonitoredItems.Remove(weakReference);
                }
            }
        }

        /// <summary>
        /// Calls Set on each live handle while holding the lock, so a concurrent Add or Remove
        /// waits until every handle has been signalled.
        /// </summary>
        public void SignalAll()
        {
            lock (((ICollection) MonitoredItems).SyncRoot)
            {
                foreach (WeakReference<EventWaitHandle> reference in MonitoredItems)
                {
                    EventWaitHandle handle;
                    if (reference.TryGetTarget(out handle))
                    {
                        // An exception from Set, such as one from an already disposed handle, is
                        // swallowed so the remaining handles still get signalled.
                        try
                        {
                            handle.Set();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
    }

    public static class BitOperations
    {
        /// <summary>
        /// Bit 0 is the least significant bit, and the string is built most significant first:
        /// value 5 with length 4 reads bits 3 to 0 and gives "0101".
        /// </summary>
        public static string GetBitsAsString(ulong value, int length)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = length - 1; i >= 0; i--)
            {
                builder.Append(IsBitSet(value, i) ? "1" : "0");
            }
            return builder.ToString();
        }

        /// <summary>
        /// For long, C# masks the shift count to its low six bits, so a length over 64 starts
        /// repeating low bits in the output.
        /// </summary>
        public static string GetBitsAsString(long value, int length)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = length - 1; i >= 0; i--)
            {
                builder.Append(IsBitSet(value, i) ? "1" : "0");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Works for every index from 0 to 63, including 63, where 1L &lt;&lt; 63 is the sign bit
        /// and the mask is compared with itself.
        /// </summary>
        public static bool IsBitSet(long value, int bitIndex) => 
            (value & (1L << bitIndex)) == (1L << bitIndex);

        /// <summary>
        /// Builds the mask with Math.Pow instead of a shift; powers of two up to 2^63 are exact in
        /// double, so indexes 0 to 63 produce the exact mask.
        /// </summary>
        public static bool IsBitSet(ulong value, int bitIndex) => 
            (value & ((ulong) Math.Pow(2.0, (double) bitIndex))) == ((ulong) Math.Pow(2.0, (double) bitIndex));

        /// <summary>
        /// Sets or clears a bit without branching. num is 0 or 1, so 0 - num is 0 or all ones.
        /// XORing that with value and masking to the one bit gives 1 only where the bit must flip.
        /// Example: value 1010, bit 0, set true gives (…1111 ^ 1010) &amp; 1 = 1, so value becomes
        /// 1011. Value 1010, bit 1, set false gives (0 ^ 1010) &amp; 10 = 10, so value becomes
        /// 1000.
        /// </summary>
        public static void SetBit(ref long value, int bitIndex, bool set)
        {
            long num = set ? ((long) 1) : 0;
            value ^= ((0L - num) ^ value) & (1L << bitIndex);
        }

        /// <summary>
        /// Same technique as the long overload; the all-ones or zero pattern is cast to ulong
        /// before the XOR.
        /// </summary>
        public static void SetBit(ref ulong value, int bitIndex, bool set)
        {
            long num = set ? ((long) 1) : 0;
            value ^= (((ulong) (0L - num)) ^ value) & (1UL << bitIndex);
        }
    }

    /// <summary>
    /// The static Create methods route through the replaceable Current factory and fall back to the
    /// default collections when Current is null or returns null.
    /// </summary>
    public class CollectionFactory : ICollectionFactory
    {
        /// <summary>
        /// A different ICollectionFactory can be installed here; the static Create methods also
        /// cope with null.
        /// </summary>
        public static ICollectionFactory Current { get; set; } = new CollectionFactory();

        private CollectionFactory()
        {
        }

        /// <summary>
        /// Returns a new DataCollection when Current is null or its Create returns null.
        /// </summary>
        public static IDataCollection<T> Create<T>() => 
            (Current?.Create<T>() ?? new DataCollection<T>());

        /// <summary>
        /// Returns a read-only wrapper and hands the mutable Collection it wraps to the caller
        /// through the out parameter. The wrapper is a live view, so changes the caller makes show
        /// through it. A null Current is replaced by a new default factory for this call.
        /// </summary>
        public static ReadOnlyCollection<T> Create<T>(out Collection<T> collection) => 
            ((Current ?? new CollectionFactory()).Create<T>(out collection) ?? new ReadOnlyCollection<T>((IList<T>) (collection = new Collection<T>())));

        IDataCollection<T> ICollectionFactory.Create<T>() => 
            new DataCollection<T>();

        ReadOnlyCollection<T> ICollectionFactory.Create<T>(out Collection<T> collection) => 
            new ReadOnlyCollection<T>((IList<T>) (collection = new Collection<T>()));
    }

    /// <summary>
    /// List whose extra members add bulk removal, bulk replacement and access to the list's lock
    /// object.
    /// </summary>
    public class DataCollection<T> : List<T>, IDataCollection<T>, ICollection<T>, IEnumerable<T>, IEnumerable
    {
        void IDataCollection<T>.AddRange(IEnumerable<T> collection)
        {
            base.AddRange(collection);
        }

        /// <summary>
        /// Removes one matching occurrence for each element of the argument, so duplicates in the
        /// argument remove several matches and missing items are ignored. The argument is copied
        /// with ToList first, so passing this list itself does not change it while it is being
        /// enumerated. Null does nothing.
        /// </summary>
        public void RemoveRange(IEnumerable<T> collection)
        {
            if (collection != null)
            {
                collection.ToList<T>().ForEach(x => base.Remove(x));
            }
        }

        /// <summary>
        /// Clearing comes first, so a null argument leaves the list empty.
        /// </summary>
        public void Reset(IEnumerable<T> collection)
        {
            this.Clear();
            if (collection != null)
            {
                base.AddRange(collection);
            }
        }

        /// <summary>
        /// Exposes the same lock object as ICollection.SyncRoot, so callers can lock on it without
        /// a cast.
        /// </summary>
        public object SyncRoot =>
            ((ICollection) this).SyncRoot;
    }

    /// <summary>
    /// Triple DES in ECB mode with PKCS7 padding; the key is the 16-byte MD5 hash of the UTF-8
    /// passphrase, and the ciphertext travels as Base64.
    /// </summary>
    public class Encryption
    {
        /// <summary>
        /// Any failure is logged under the given type and returns null, so callers must check for
        /// null. Failures include invalid Base64, null input, or a wrong passphrase, which usually
        /// shows up as a padding error.
        /// </summary>
        public static string Decrypt(string encryptedText, string passphrase, Type type)
        {
            try
            {
                MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
                TripleDESCryptoServiceProvider provider2 = new TripleDESCryptoServiceProvider();
                provider2.Key = provider.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
                provider2.Mode = CipherMode.ECB;
                provider2.Padding = PaddingMode.PKCS7;
                byte[] bytes = Convert.FromBase64String(encryptedText);
                return Encoding.UTF8.GetString(provider2.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
            catch (Exception exception)
            {
                Logger.AddError(new LogEntry(type, "Exception occurred during decrypt", exception));
                return null;
            }
        }

        /// <summary>
        /// Mirrors Decrypt: UTF-8 bytes are encrypted and returned as Base64. A failure is logged
        /// under the given type and returns null.
        /// </summary>
        public static string Encrypt(string clearText, string passphrase, Type type)
        {
            try
            {
                MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
                TripleDESCryptoServiceProvider provider2 = new TripleDESCryptoServiceProvider();
                provider2.Key = provider.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
                provider2.Mode = CipherMode.ECB;
                provider2.Padding = PaddingMode.PKCS7;
                byte[] bytes = Encoding.UTF8.GetBytes(clearText);
                return Convert.ToBase64String(provider2.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
            catch (Exception exception)
            {
                Logger.AddError(new LogEntry(type, "Exception occurred during encrypt", exception));
                return null;
            }
        }
    }

    /// <summary>
    /// Creates a separate AppDomain with the current domain's setup information and a unique
    /// GUID-based name, then creates T inside it. Because T derives from MarshalByRefObject, Item
    /// is a proxy and every call on it crosses into that domain. Disposing unloads the domain,
    /// after which calls through Item fail.
    /// </summary>
    public class IsolatedExecutionContext<T> : IDisposable where T: MarshalByRefObject
    {
        public IsolatedExecutionContext()
        {
            this.Domain = AppDomain.CreateDomain("Isolated:" + Guid.NewGuid().ToString(), null, AppDomain.CurrentDomain.SetupInformation);
            Type type = typeof(T);
            // T must be creatable by full type name from its own assembly, using a public
            // parameterless constructor.
            this.Item = (T) this.Domain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName);
        }

        public T Item { get; }

        private AppDomain Domain { get; set; }

        /// <summary>
        /// Dispose can be called more than once: Domain is set to null after unloading, so later
        /// calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.Domain != null)
            {
                AppDomain.Unload(this.Domain);
                this.Domain = null;
            }
        }
    }

    /// <summary>
    /// Every mutation goes through OnChange, which raises ChangeAction and Changed at most once per
    /// 100 ms. A change inside that window schedules a single retry thread instead. While
    /// notifications are suspended, changes are only recorded, and one notification is raised when
    /// they are enabled again.
    /// </summary>
    public class NotifyChangeCollection<T> : Collection<T>, INotifyChangeCollection, ICollection, IEnumerable, INotifyPropertyChanged
    {
        /// <summary>
        /// Records that a change happened while notifications were suspended, so
        /// EnabledChangeNotification can raise a single notification for all of them.
        /// </summary>
        private bool _isSupsendedChangeOccurred;
        /// <summary>
        /// Ensures at most one delayed retry thread is pending at a time.
        /// </summary>
        private bool _isDelayThreadStarted;
        /// <summary>
        /// Guards the delay flag and the throttle check.
        /// </summary>
        private object _delayedChangeEventLock = new object();
        /// <summary>
        /// Starting at MinValue makes the first change always notify immediately.
        /// </summary>
        private DateTime _lastChangeEventTimeStamp = DateTime.MinValue;

        public NotifyChangeCollection(Action changeAction = null)
        {
            this.ChangeAction = changeAction;
        }

        /// <summary>
        /// Collection&lt;T&gt; wraps the given list rather than copying it, so changes made
        /// directly to that list bypass notification.
        /// </summary>
        public NotifyChangeCollection(List<T> list, Action changeAction) : base(list)
        {
            this.ChangeAction = changeAction;
        }

        /// <summary>
        /// Clears the pending flag, so only changes made during this suspension are reported when
        /// notifications are enabled again.
        /// </summary>
        public void DisabledChangeNotification()
        {
            this._isSupsendedChangeOccurred = false;
            this.IsChangeNotificationSuspended = true;
        }

        /// <summary>
        /// Raises at most one notification for everything changed while suspended, and that
        /// notification still goes through the 100 ms throttle.
        /// </summary>
        public void EnabledChangeNotification()
        {
            this.IsChangeNotificationSuspended = false;
            if (this._isSupsendedChangeOccurred)
            {
                this._isSupsendedChangeOccurred = false;
                this.OnChange(false);
            }
        }

        private event PropertyChangedEventHandler _propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                this._propertyChanged += value;
            }
            remove
            {
                this._propertyChanged -= value;
            }
        }

        public event EventHandler Changed;

        /// <summary>
        /// Only the first occurrence is replaced. The base Collection RemoveItem and InsertItem are
        /// called directly, skipping this class's overrides, so the swap produces one notification
        /// instead of two. Nothing happens if oldItem is absent.
        /// </summary>
        public void Replace(T oldItem, T newItem)
        {
            if (base.Contains(oldItem))
            {
                int index = base.IndexOf(oldItem);
                base.RemoveItem(index);
                base.InsertItem(index, newItem);
                this.OnChange(false);
            }
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            this.OnChange(false);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            this.OnChange(false);
        }

        /// <summary>
        /// Example: a change at 0 ms notifies and stamps the time. A change at 30 ms falls inside
        /// the window and starts the retry thread. A change at 60 ms sees the thread pending and
        /// returns. At about 130 ms the thread calls back with callFromDelayThread true, clears its
        /// flag, finds the window passed and raises one notification covering both changes.
        /// </summary>
        protected void OnChange(bool callFromDelayThread = false)
        {
            if (this.IsChangeNotificationSuspended)
            {
                // A retry thread that arrives during suspension still clears its flag, so later
                // changes can schedule a new thread; the change is left pending for
                // EnabledChangeNotification.
                if (callFromDelayThread)
                {
                    lock (this._delayedChangeEventLock)
                    {
                        this._isDelayThreadStarted = false;
                    }
                }
                this._isSupsendedChangeOccurred = true;
                return;
            }
            lock (this._delayedChangeEventLock)
            {
                if (callFromDelayThread)
                {
                    this._isDelayThreadStarted = false;
                }
                // The timestamp is stored in UTC, so it is compared against UtcNow.
                if (this._lastChangeEventTimeStamp.AddMilliseconds(100.0) > DateTime.UtcNow)
                {
                    if (!this._isDelayThreadStarted)
                    {
                        this._isDelayThreadStarted = true;
                        // The new thread is a foreground thread by default, so it can keep the
                        // process alive for up to about 100 ms.
                        new Thread(delegate () {
                            Thread.Sleep(100);
                            this.OnChange(true);
                        }).Start();
                    }
                    return;
                }
            }
            this._lastChangeEventTimeStamp = DateTime.UtcNow;
            // Handlers run on whichever thread delivers the notification, either the caller's
            // thread or the retry thread, so they must not assume a particular thread.
            lock (((ICollection) this).SyncRoot)
            {
                this.ChangeAction?.Invoke();
                this.Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A null property name raises nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if ((this._propertyChanged != null) && (propertyName != null))
            {
                this._propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Takes the member name from a lambda such as x =&gt; x.Count. A Convert node wraps the
        /// access when a value-type member is boxed to object. Any other body shape raises nothing.
        /// </summary>
        protected void OnPropertyChanged<P>(Expression<Func<P, object>> property)
        {
            if ((this._propertyChanged != null) && (property != null))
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
                    this._propertyChanged(this, new PropertyChangedEventArgs(body.Member.Name));
                }
            }
        }

        /// <summary>
        /// Suspends notifications while removing, so removing several items yields a single
        /// notification. base.Remove still calls the RemoveItem override, which only marks the
        /// change as pending while suspended.
        /// </summary>
        public void Remove(IEnumerable<T> items)
        {
            this.DisabledChangeNotification();
            items.ToList<T>().ForEach(x => base.Remove(x));
            this.EnabledChangeNotification();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            this.OnChange(false);
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            this.OnChange(false);
        }

        /// <summary>
        /// Invoked before the Changed event, under the same lock.
        /// </summary>
        protected Action ChangeAction { get; set; }

        private bool IsChangeNotificationSuspended { get; set; }
    }

    /// <summary>
    /// Message is computed on every read by calling ToString on the stored localized message.
    /// </summary>
    public class LocalizedException : Exception
    {
        public LocalizedException(LocalizedString localizedMessage)
        {
            this.LocalizedMessage = localizedMessage;
        }

        public LocalizedString LocalizedMessage { get; private set; }

        public override string Message =>
            this.LocalizedMessage.ToString();
    }

    /// <summary>
    /// AES whose key and IV are both derived from the passphrase by PBKDF2 using Rfc2898DeriveBytes
    /// with a fixed salt. The key bytes are drawn first and the IV bytes next from the same
    /// derivation, so Encrypt and Decrypt must draw them in the same order to match.
    /// </summary>
    public static class PasswordService
    {
        /// <summary>
        /// Any failure, such as invalid Base64 or a wrong key, returns null without logging. The
        /// text is read back as UTF-8, StreamReader's default encoding.
        /// </summary>
        public static string Decrypt(string key, string encryptedPassword)
        {
            try
            {
                using (Aes aes = Aes.Create())
                {
                    Rfc2898DeriveBytes bytes = new Rfc2898DeriveBytes(key, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
                    // With the Aes.Create defaults of a 256-bit key and a 128-bit block, this
                    // takes 32 key bytes and then 16 IV bytes.
                    aes.Key = bytes.GetBytes(aes.KeySize / 8);
                    aes.IV = bytes.GetBytes(aes.BlockSize / 8);
                    ICryptoTransform transform = aes.CreateDecryptor(aes.Key, aes.IV);
                    using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(encryptedPassword)))
                    {
                        using (CryptoStream stream2 = new CryptoStream(stream, transform, CryptoStreamMode.Read))
                        {
                            using (StreamReader reader = new StreamReader(stream2))
                            {
                                return reader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike Decrypt, exceptions propagate to the caller.
        /// </summary>
        public static string Encrypt(string key, string password)
        {
            using (Aes aes = Aes.Create())
            {
                Rfc2898DeriveBytes bytes = new Rfc2898DeriveBytes(key, Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
                aes.Key = bytes.GetBytes(aes.KeySize / 8);
                aes.IV = bytes.GetBytes(aes.BlockSize / 8);
                ICryptoTransform transform = aes.CreateEncryptor(aes.Key, aes.IV);
                using (MemoryStream stream = new MemoryStream())
                {
                    using (CryptoStream stream2 = new CryptoStream(stream, transform, CryptoStreamMode.Write))
                    {
                        using (StreamWriter writer = new StreamWriter(stream2))
                        {
                            writer.Write(password);
                        }
                        // ToArray is called after the writer is disposed; that flushes the final
                        // padded block through the CryptoStream, and ToArray still works on a
                        // closed MemoryStream.
                        return Convert.ToBase64String(stream.ToArray());
                    }
                }
            }
        }
    }

    public static class SessionSettings
    {
        /// <summary>
        /// Maps each class type to a cache from lookup string to storage key. The lookup string is
        /// the optional "UniqueId | " prefix plus the lambda's text. The storage key is null when
        /// the lambda is not a plain member access.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, string>> _keys = new Dictionary<Type, Dictionary<string, string>>();
        /// <summary>
        /// Values indexed by storage key; Clear empties only this dictionary and keeps the key
        /// cache.
        /// </summary>
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static void Clear()
        {
            removeAll();
        }

        /// <summary>
        /// Tries the identifiable-specific key first, then the type-wide key. Example: after Set(x
        /// =&gt; x.Width, 5), a Get for an identifiable with UniqueId 7 misses "Ns.P.Width[7]",
        /// then finds 5 under "Ns.P.Width".
        /// </summary>
        private static object @get<ClassType>(IIdentifiable identifiable, Expression<Func<ClassType, object>> property, out bool hasValue)
        {
            string key = getKey(identifiable, property);
            if (key == null)
            {
                hasValue = false;
                return null;
            }
            object obj2 = getValue(key, out hasValue);
            if (!hasValue && (identifiable != null))
            {
                key = getKey<ClassType>(null, property);
                if (key == null)
                {
                    return obj2;
                }
                obj2 = getValue(key, out hasValue);
            }
            return obj2;
        }

        public static ReturnType Get<ClassType, ReturnType>(Expression<Func<ClassType, object>> property, ReturnType defaultValue) => 
            Get<ClassType, ReturnType>(null, property, defaultValue);

        /// <summary>
        /// defaultValue is used only when no value is stored; a stored null is returned as is. The
        /// final cast throws if the stored object is not a ReturnType, or if it is null and
        /// ReturnType is a value type.
        /// </summary>
        public static ReturnType Get<ClassType, ReturnType>(IIdentifiable identifiable, Expression<Func<ClassType, object>> property, ReturnType defaultValue)
        {
            bool flag;
            object obj2 = @get(identifiable, property, out flag);
            if (!flag)
            {
                obj2 = defaultValue;
            }
            return (ReturnType) obj2;
        }

        private static string getKey<ClassType>(IIdentifiable identifiable, Expression<Func<ClassType, object>> property)
        {
            string key = ensureKey(typeof(ClassType), identifiable, property);
            return _keys[typeof(ClassType)][key];
        }

        /// <summary>
        /// The storage key is computed once per lookup string and cached. Two lambdas that differ
        /// only in parameter name give different lookup strings but the same storage key.
        /// </summary>
        private static string ensureKey<ClassType>(Type classType, IIdentifiable identifiable, Expression<Func<ClassType, object>> property)
        {
            if (!_keys.ContainsKey(classType))
            {
                _keys.Add(classType, new Dictionary<string, string>());
            }
            // With a null property, the null concatenates as empty, so the lookup string is just
            // the prefix.
            string key = (identifiable == null ? "" : ($"{identifiable.UniqueId} | ")) + ((property == null) ? null : property.ToString());
            if (!_keys[classType].ContainsKey(key))
            {
                string propertyName = getPropertyName(property);
                _keys[classType][key] = (propertyName == null) ? null : $"{classType.FullName}.{propertyName}{(identifiable == null ? ((string) "") : $"[{identifiable.UniqueId}]")}";
            }
            return key;
        }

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

        private static object getValue(string key, out bool hasValue)
        {
            hasValue = _values.ContainsKey(key);
            return (!_values.ContainsKey(key) ? null : _values[key]);
        }

        public static void Remove<ClassType>(Expression<Func<ClassType, object>> property)
        {
            Remove(null, property);
        }

        /// <summary>
        /// With a null property, removes the values under every cached key for the class type, or
        /// only those carrying the identifiable's prefix. Only keys already seen through ensureKey
        /// in this process can be reached this way.
        /// </summary>
        public static void Remove<ClassType>(IIdentifiable identifiable, Expression<Func<ClassType, object>> property)
        {
            if ((property == null) && _keys.ContainsKey(typeof(ClassType)))
            {
                _keys[typeof(ClassType)].Keys.Where<string>(x => (identifiable == null) || x.StartsWith($"{identifiable.UniqueId} | ")).ToList<string>().ForEach(x => @remove(_keys[typeof(ClassType)][x]));
            }
            string key = getKey(identifiable, property);
            if (key != null)
            {
                @remove(key);
            }
        }

        private static void @remove(string key)
        {
            if ((key != null) && _values.ContainsKey(key))
            {
                _values.Remove(key);
            }
        }

        private static void removeAll()
        {
            _values.Clear();
        }

        /// <summary>
        /// Adds the value or overwrites the existing one.
        /// </summary>
        private static void setValue(string key, object value)
        {
            if (!_values.ContainsKey(key))
            {
                _values.Add(key, value);
            }
            else
            {
                _values[key] = value;
            }
        }

        public static void Set<ClassType, ReturnType>(Expression<Func<ClassType, object>> property, ReturnType value, Action changedAction = null)
        {
            Set(null, property, value, changedAction);
        }

        public static void Set<ClassType, ReturnType>(IIdentifiable identifiable, Expression<Func<ClassType, object>> property, ReturnType value, Action changedAction = null)
        {
            string key = getKey(identifiable, property);
            if (key != null)
            {
                bool flag;
                object oldValue = @get(identifiable, property, out flag);
                setValue(key, value);
                if (flag && (((oldValue != null) && !oldValue.Equals(value)) || ((value != null) && !value.Equals(oldValue))) && (changedAction != null))
                {
                    changedAction();
                }
            }
        }
    }

    /// <summary>
    /// Same key scheme as SessionSettings, but values live in Current. The abstract members form
    /// the storage contract that Current and SettingsApplicationSettings both provide. Load fills
    /// Current from persisted settings, and Save writes back only the keys Current reports as
    /// removed or modified.
    /// </summary>
    public abstract class ApplicationSettings
    {
        private static readonly Dictionary<Type, Dictionary<string, string>> _keys = new Dictionary<Type, Dictionary<string, string>>();
        private static MemoryApplicationSettings _current = new MemoryApplicationSettings();

        public static void Clear()
        {
            Current.RemoveAll();
        }

        private static object @get<ClassType>(IIdentifiable identifiable, Expression<Func<ClassType, object>> property, out bool hasValue)
        {
            string key = getKey(identifiable, property);
            if (key == null)
            {
                hasValue = false;
                return null;
            }
            object obj2 = Current.GetValue(key, out hasValue);
            if (!hasValue && (identifiable != null))
            {
                key = getKey<ClassType>(null, property);
                if (key == null)
                {
                    return obj2;
                }
                obj2 = Current.GetValue(key, out hasValue);
            }
            return obj2;
        }

        public static ReturnType Get<ClassType, ReturnType>(Expression<Func<ClassType, object>> property, ReturnType defaultValue) => 
            Get<ClassType, ReturnType>(null, property, defaultValue);

        public static ReturnType Get<ClassType, ReturnType>(IIdentifiable identifiable, Expression<Func<ClassType, object>> property, ReturnType defaultValue)
        {
            bool flag;
            object obj2 = @get(identifiable, property, out flag);
            if (!flag)
            {
                obj2 = defaultValue;
            }
            return (ReturnType) obj2;
        }

        private static string getKey<ClassType>(IIdentifiable identifiable, Expression<Func<ClassType, object>> property)
        {
            string key = ensureKey(typeof(ClassType), identifiable, property);
            return _keys[typeof(ClassType)][key];
        }

        private static string ensureKey<ClassType>(Type classType, IIdentifiable identifiable, Expression<Func<ClassType, object>> property)
        {
            // The lock guards creation and update of cache entries. Unlike SessionSettings, the
            // storage key is recomputed and overwritten on every call.
            lock (((ICollection) _keys).SyncRoot)
            {
                if (!_keys.ContainsKey(classType))
                {
                    _keys.Add(classType, new Dictionary<string, string>());
                }
                string key = (identifiable == null ? "" : ($"{identifiable.UniqueId} | ")) + ((property == null) ? null : property.ToString());
                string propertyName = getPropertyName(property);
                string str2 = (propertyName == null) ? null : $"{classType.FullName}.{propertyName}{(identifiable == null ? ((string) "") : $"[{identifiable.UniqueId}]")}";
                if (!_keys[classType].ContainsKey(key))
                {
                    _keys[classType].Add(key, str2);
                }
                else
                {
                    _keys[classType][key] = str2;
                }
                return key;
            }
        }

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

        protected abstract IList<string> GetAllKeys();
        protected abstract object GetValue(string key, out bool hasValue);
        /// <summary>
        /// Copies every persisted key into Current, whatever hasValue reports, then clears
        /// Current's modified and removed tracking so the loaded values are not written back by the
        /// next Save. Errors are logged, not thrown, so a load can stop partway.
        /// </summary>
        public static void Load()
        {
            try
            {
                bool flag;
                SettingsApplicationSettings settings = new SettingsApplicationSettings();
                settings.GetAllKeys().ToList<string>().ForEach(x => Current.SetValue(x, settings.GetValue(x, out flag)));
                Current.ClearModifiedKey();
                Current.ClearRemovedKey();
            }
            catch (Exception exception)
            {
                Logger.AddError(new LogEntry(typeof(ApplicationSettings), "Load", exception));
            }
        }

        public static void Remove<ClassType>(Expression<Func<ClassType, object>> property)
        {
            Remove(null, property);
        }

        /// <summary>
        /// With a null property, indexing _keys requires that the class type has already gone
        /// through ensureKey; otherwise the dictionary lookup throws.
        /// </summary>
        public static void Remove<ClassType>(IIdentifiable identifiable, Expression<Func<ClassType, object>> property)
        {
            if (property == null)
            {
                _keys[typeof(ClassType)].Keys.Where<string>(x => (identifiable == null) || x.StartsWith($"{identifiable.UniqueId} | ")).ToList<string>().ForEach(x => Current.Remove(_keys[typeof(ClassType)][x]));
            }
            string key = getKey(identifiable, property);
            if (key != null)
            {
                Current.Remove(key);
            }
        }

        protected abstract void Remove(string key);
        protected abstract void RemoveAll();
        /// <summary>
        /// Removals are applied before modifications, so a key in both lists ends up set. DoSave
        /// stays false while the batch is applied and is set true just before the single SaveValues
        /// call. Tracking is cleared only after a successful save, because an exception skips the
        /// clearing and is logged instead.
        /// </summary>
        public static void Save()
        {
            try
            {
                bool flag;
                SettingsApplicationSettings settings = new SettingsApplicationSettings {
                    DoSave = false
                };
                Current.GetRemovedKeys().ToList<string>().ForEach(x => settings.Remove(x));
                Current.GetModifiedKeys().ToList<string>().ForEach(x => settings.SetValue(x, Current.GetValue(x, out flag)));
                settings.DoSave = true;
                settings.SaveValues();
                Current.ClearModifiedKey();
                Current.ClearRemovedKey();
            }
            catch (Exception exception)
            {
                Logger.AddError(new LogEntry(typeof(ApplicationSettings), "Save", exception));
            }
        }

        public static void Set<ClassType, ReturnType>(Expression<Func<ClassType, object>> property, ReturnType value, Action changedAction = null)
        {
            Set(null, property, value, changedAction);
        }

        /// <summary>
        /// Unlike SessionSettings, changedAction runs whenever the value differs from the old one,
        /// including the first assignment over a missing value: old null and new 3 triggers it.
        /// </summary>
        public static void Set<ClassType, ReturnType>(IIdentifiable identifiable, Expression<Func<ClassType, object>> property, ReturnType value, Action changedAction = null)
        {
            string key = getKey(identifiable, property);
            if (key != null)
            {
                bool flag;
                object oldValue = @get(identifiable, property, out flag);
                Current.SetValue(key, value);
                if ((((oldValue != null) && !oldValue.Equals(value)) || ((value != null) && !value.Equals(oldValue))) && (changedAction != null))
                {
                    changedAction();
                }
            }
        }

        protected abstract void SetValue(string key, object value);

        /// <summary>
        /// Initialized non-null, and the setter replaces null with a new empty store, so Current is
        /// never null.
        /// </summary>
        public static MemoryApplicationSettings Current
        {
            get => 
                _current;
            set => 
                (_current = value ?? new MemoryApplicationSettings());
        }
    }

    /// <summary>
    /// User-scoped setting named "ArrayList", serialized as binary, with an empty-string default.
    /// The property has no setter, so changes go through the list instance it returns.
    /// </summary>
    public class ArrayListApplicationSettings : ApplicationSettingsBase
    {
        [SettingsSerializeAs(SettingsSerializeAs.Binary), UserScopedSetting, DefaultSettingValue("")]
        public ArrayList ArrayList =>
            ((ArrayList) this["ArrayList"]);
    }
}
