using Valrolor.Common.Logging;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Valrolor.Common;
using System.IO;
using Valrolor.FieldBusCommunication.FieldBusInterfaces.Ixxat;
using Valrolor.FieldBusCommunication.FieldBusInterfaces.CanOpenOverEtherCat;

namespace Valrolor.FieldBusCommunication
{
    /// <summary>
    /// The FieldBusGateway is use to establish a connection to any Valrolor CAN device.
    /// To start the communication, CAN drivers, are searched for and a communication 
    /// channel to them is opend. After that all Valrolor slave devices visible on the 
    /// CAN bus are recognized and communicated with asyncronous.
    /// </summary>
    public class FieldBusGateway : FieldBusItemBase
    {
        /// <summary>
        /// The single instance is created when the class is first used, and the constructor marks
        /// the Ixxat driver as valid until the first start checks it.
        /// </summary>
        private static readonly FieldBusGateway CurrentFieldBusGateway = new FieldBusGateway();
        private bool? _isFieldBusInterfaceDeviceScanDisabledAsDefault;
        private IDataCollection<IFieldBusDevice> _fieldBusDevices;
        private IDataCollection<IFieldBusInterface> _fieldBusInterfaces;
        private IDataCollection<IFieldBusInterfaceProvider> _fieldBusInterfaceProvider;
        private readonly Dictionary<Type, IFieldBusInterfaceProvider> _fieldBusInterfaceProviderCache
           = new Dictionary<Type, IFieldBusInterfaceProvider>();

        /// <summary>
        /// Private constructor, since this class is singleton.
        /// </summary>
        private FieldBusGateway()
            : base()
        {
            // Defaults to be true until we find out otherwise
            ValidIxxatDriverInstalled = true;
        }

        /// <summary>
        /// The current, singleton instance of the FieldBusGateway class.
        /// </summary>
        public static FieldBusGateway Current
        {
            get { return CurrentFieldBusGateway; }
        }

        /// <summary>
        /// The FieldBusInterfaceProvider of type CanOpenOverEtherCatProvider, if available.
        /// Otherwise null.
        /// </summary>
        public CanOpenOverEtherCatProvider CanOpenOverEtherCatProvider { get; private set; }

        /// <summary>
        /// The time delay of millisenconds until a non-confirmed CAN message would produce a timeout
        /// </summary>
        public int CanOpenMessageDelayInMilliseconds { get; set; }

        /// <summary>
        /// Flag that indicates whether the Ixxat driver has been installed
        /// </summary>
        public bool ValidIxxatDriverInstalled { get; private set; }

        /// <summary>
        /// Description of the Ixxat driver, or null if it hasn't been installed.
        /// </summary>
        public string IxxatDriverDescription { get; private set; }

        /// <summary>
        /// Defines, if CANopen Field Bus Interfaces should perform a delayed device scan. A value of...
        /// <![CDATA[
        ///     true    : Disable default device scan
        ///     false   : Perform default device scan, unless opposed by manual Field Bus Interface setting.
        /// ]]>
        /// </summary>
        public bool? IsFieldBusInterfaceDeviceScanDisabledAsDefault
        {
            get { return _isFieldBusInterfaceDeviceScanDisabledAsDefault; }
            set
            {
                // PropertyChanged is raised only on a real change, and null counts as a distinct
                // third value.
                if (value != _isFieldBusInterfaceDeviceScanDisabledAsDefault)
                {
                    _isFieldBusInterfaceDeviceScanDisabledAsDefault = value;
                    OnPropertyChanged<FieldBusGateway>(x => x.IsFieldBusInterfaceDeviceScanDisabledAsDefault);
                }
            }
        }

        /// <summary>
        /// A collection of all available IFieldBusDevices.
        /// </summary>
        public IDataCollection<IFieldBusDevice> FieldBusDevices
        {
            // Created on first access, so the collection is never null for callers or for the
            // locks on its SyncRoot.
            get { return _fieldBusDevices ?? (_fieldBusDevices = CollectionFactory.Create<IFieldBusDevice>()); }
        }

        /// <summary>
        /// A collection of all available IFieldBusInterfaces.
        /// </summary>
        public IDataCollection<IFieldBusInterface> FieldBusInterfaces
        {
            get { return _fieldBusInterfaces ?? (_fieldBusInterfaces = CollectionFactory.Create<IFieldBusInterface>()); }
        }

        /// <summary>
        /// A collection of all available IFieldBusInterfaceProviders.
        /// </summary>
        public IDataCollection<IFieldBusInterfaceProvider> FieldBusInterfaceProvider
        {
            get { return _fieldBusInterfaceProvider ?? (_fieldBusInterfaceProvider = CollectionFactory.Create<IFieldBusInterfaceProvider>()); }
        }

        /// <summary>
        /// Gets or sets the start lock item.
        /// </summary>
        /// <value>
        /// The start lock item.
        /// </value>
        protected override LockItem StartLock
        {
            // A new LockItem is returned on each access; the base class uses the name given here.
            get { return new LockItem("Valrolor.FieldBusCommunication.FieldBusGateway.StartLock"); }
        }

        /// <summary>
        /// Gets or sets the stop lock item.
        /// </summary>
        /// <value>
        /// The stop lock item.
        /// </value>
        protected override LockItem StopLock
        {
            get { return new LockItem("Valrolor.FieldBusCommunication.FieldBusGateway.StopLock"); }
        }

        /// <summary>
        /// Gets or sets the start stop thread lock item which contains different node lock items.
        /// </summary>
        /// <value>
        /// The start stop thread lock item.
        /// </value>
        protected override LockItem StartStopThreadLock
        {
            get { return new LockItem("Valrolor.FieldBusCommunication.FieldBusGateway.StartStopThread"); }
        }

        /// <summary>
        /// Starts the communication process in background.
        /// </summary>
        /// <param name="exitAction">The exit action delegate.</param>
        protected override void StartCommunicationInBackground(Action exitAction = null)
        {
            using (var item = new IsolatedExecutionContext<IxxatValidator>())
            {
                bool validIxxatDriverInstalled = false;
                try
                {
                    // ValidateInstallation runs in an isolated context; any exception here leaves
                    // validIxxatDriverInstalled false.
                    item.Item.ValidateInstallation();

                    // In case the installation validation doesn't throw an exception, we'll check again 
                    // if the ixxat dll actually exists in the GAC.
                    string ixxatDriverDescription;
                    // Even after validation passes, the driver counts as valid only if this GAC
                    // check returns true.
                    validIxxatDriverInstalled = item.Item.IsIxxatInstalledInGAC(out ixxatDriverDescription);
                    IxxatDriverDescription = ixxatDriverDescription;
                }
                catch
                {
                    // Ignore, since this means there is something wrong with the ixxat driver initialisation
                }

                // Once set to false, ValidIxxatDriverInstalled is never set back to true anywhere
                // in this class, so a later restart keeps the Ixxat provider excluded.
                if (!validIxxatDriverInstalled)
                {
                    // New World drivers not found. Possible OLD-WORLD driver installation.
                    ValidIxxatDriverInstalled = false;
                    OnPropertyChanged<FieldBusGateway>(y => y.ValidIxxatDriverInstalled);
                    IxxatDriverDescription = null;
                }

                // Raised on every start, because the description may have been set in the try
                // block or cleared above.
                OnPropertyChanged<FieldBusGateway>(y => y.IxxatDriverDescription);
            }

            // Locations of the Valrolor assemblies already in the AppDomain, so that the folder
            // scan below loads none of them a second time.
            var loadedAssemblyFileNames = AppDomain.CurrentDomain.GetAssemblies().Where(x => x.FullName.StartsWith("Valrolor.")).Select(x => x.Location).ToList();
            
            //If the owner of FBCs, in the main script or in a module starts another datacollector, then another instance of FBC will be loaded
            //To avoid this, before retrieving /Valrolor dlls which are not loaded, search in the local folder
            //Also, verifies previously loaded assemblies to avoid loading them twice
            
            var loadLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (loadLocation != null)
            {
                // Only DLL files beside this assembly whose path contains "Valrolor." are loaded;
                // the comparison is on exact path strings, so the same file reached by a different
                // path would not match.
                foreach (var assemblyFile in Directory.GetFiles(loadLocation, "*.dll").Where(x => x.Contains("Valrolor.") && !loadedAssemblyFileNames.Contains(x)))
                {
                    try
                    {
                        Logger.Add(new LogEntry(GetType(), $"StartCommunicationInBackground - load assembly {assemblyFile}"));
                        // A file that fails to load with a SystemException is skipped, so the
                        // remaining plug-ins are still tried.
                        Assembly.LoadFile(assemblyFile);
                    }
                    catch (SystemException)
                    {
                        // Ignore
                    }
                }
            }

            // Start registration of field bus interface providers and their field bus interfaces
            foreach (
                var fieldBusInterfaceProviderType in
                    AppDomain.CurrentDomain.GetAssemblies().SelectMany(
                        x =>
                        {   // Since it turns out that this call is highly prone to throwing an exception while walking in an unknow resources list,
                            // add this code, so we at least have a stable communication with all Valrolor native FBCs. 
                            try
                            {
                                return x.DefinedTypes.Select(y => y.AsType()).ToList();
                            }
                            catch (Exception ex)
                            {
                                // Check, if this is caused by an ixxat resource missing. In this case we remove the OLD-WORLD CAN drivers from the set.
                                // This operation will succeed, unless we have multiple breaks in the installed drivers (e.g. missing dll)
                                var reflectionTypeLoadEx = ex as ReflectionTypeLoadException;
                                // When the types of an assembly cannot be loaded and a loader
                                // message names vcinet2.dll, the driver is marked invalid here,
                                // which later keeps the IxxatCanInterfaceProvider from being
                                // started in the loop below.
                                if (reflectionTypeLoadEx?.LoaderExceptions?.Any(y => y.Message != null && y.Message.Contains(@"vcinet2.dll")) == true)
                                {
                                    // The OLD-WORLD driver has not been properly installed
                                    ValidIxxatDriverInstalled = false;
                                    OnPropertyChanged<FieldBusGateway>(y => y.ValidIxxatDriverInstalled);

                                    try
                                    {
                                        // Falls back to the exported types, leaving out the two
                                        // Ixxat types so that this assembly can still supply its
                                        // other providers; if this also throws, the assembly
                                        // contributes no types at all.
                                        return x.ExportedTypes.Where(y => y != typeof(IxxatCanInterfaceProvider) && y != typeof(IxxatCanInterface));
                                    }
                                    catch { }; // Ignore
                                }

                                // Any other failure drops only this assembly, so one broken
                                // plug-in cannot stop the providers of the other assemblies from
                                // being registered.
                                return new Type[0]; // On any kind of exception, return empty list of types
                            }
                        }).Where(x => typeof(IFieldBusInterfaceProvider).IsAssignableFrom(x)
                                && x != typeof(IFieldBusInterfaceProvider) && !x.IsAbstract && x.IsPublic).Distinct()
                )
            {
                try
                {
                    // This check runs before the instance is taken from the cache or created, and
                    // it reads ValidIxxatDriverInstalled as the validation above and the type scan
                    // have left it.
                    if (fieldBusInterfaceProviderType == typeof(IxxatCanInterfaceProvider) && !ValidIxxatDriverInstalled)
                    {
                        // The must be no IxxatCanInterfaceProvider instantiated if the IXXAT OLD-WORLD driver has not been properly installed.
                        continue;
                    }

                    var fieldBusInterfaceProvider = _fieldBusInterfaceProviderCache.ContainsKey(fieldBusInterfaceProviderType)
                                                        ? _fieldBusInterfaceProviderCache[fieldBusInterfaceProviderType]
                                                        : Activator.CreateInstance(fieldBusInterfaceProviderType) as IFieldBusInterfaceProvider;

                    // Caching per type means a later start reuses the same provider instance
                    // instead of creating a new one, so Add can find it with Contains and will not
                    // subscribe it twice.
                    if (!_fieldBusInterfaceProviderCache.ContainsKey(fieldBusInterfaceProviderType))
                    {
                        _fieldBusInterfaceProviderCache.Add(fieldBusInterfaceProviderType, fieldBusInterfaceProvider);
                    }

                    // A type that cannot be created as an IFieldBusInterfaceProvider gives null
                    // here; it is still cached, but never added or started.
                    if (fieldBusInterfaceProvider != null)
                    {
                        Add(fieldBusInterfaceProvider);

                        // Only a CanOpenOverEtherCatProvider instance is exposed through its own
                        // property; if several such types exist, the last one handled wins.
                        if (fieldBusInterfaceProvider is CanOpenOverEtherCatProvider)
                        {
                            CanOpenOverEtherCatProvider = fieldBusInterfaceProvider as CanOpenOverEtherCatProvider;
                            OnPropertyChanged<FieldBusGateway>(x => x.CanOpenOverEtherCatProvider);
                        }
                    }
                }
                catch (SystemException ex)
                {
                    Logger.AddError(new LogEntry(GetType(), $"StartCommunicationInBackground - exception occurred while adding provider type ({fieldBusInterfaceProviderType.Name})", ex));
                }
            }

            // The exit action runs only after every provider type has been tried; exceptions of a
            // single provider are logged and do not stop it.
            if (exitAction != null) { exitAction(); }
        }

        /// <summary>
        /// Stops the communication process in background.
        /// </summary>
        /// <param name="exitAction">The exit action delegate.</param>
        protected override void StopCommunicationInBackground(Action exitAction = null)
        {
            // A snapshot is taken under the lock so that Remove, which takes the same lock and
            // changes the collection, does not alter the list being iterated.
            var providers = new List<IFieldBusInterfaceProvider>();
            lock (FieldBusInterfaceProvider.SyncRoot)
            {
                providers.AddRange(FieldBusInterfaceProvider);
            }

            providers.ForEach(x =>
            {
                try
                {
                    // A failure while removing one provider is logged and does not stop the
                    // removal of the others.
                    Remove(x);
                }
                catch (SystemException ex)
                {
                    Logger.AddError(new LogEntry(GetType(), $"StopCommunicationInBackground - exception occurred while removing provider type ({x.GetType().Name})", ex));
                };
            });

            if (exitAction != null) { exitAction(); }
        }

        /// <summary>
        /// Adds the specified field bus interface provider.
        /// </summary>
        /// <param name="fieldBusInterfaceProvider">The field bus interface provider.</param>
        private void Add(IFieldBusInterfaceProvider fieldBusInterfaceProvider)
        {
            // Subscribing to the provider's collections before adding and starting it means that
            // devices and interfaces it reports while starting are already mirrored into the
            // gateway lists.
            lock (FieldBusInterfaceProvider.SyncRoot)
            {
                // Add only fieldbus interface, if not already existing
                if (fieldBusInterfaceProvider != null && !FieldBusInterfaceProvider.Contains(fieldBusInterfaceProvider))
                {
                    ((INotifyCollectionChanged)fieldBusInterfaceProvider.FieldBusDevices).CollectionChanged += fieldBusDevices_CollectionChanged;
                    ((INotifyCollectionChanged)fieldBusInterfaceProvider.FieldBusInterfaces).CollectionChanged += fieldBusInterfaces_CollectionChanged;
                    Logger.Add(new LogEntry(GetType(), $"-> Add field bus interface provider ({fieldBusInterfaceProvider.GetType().Name})"));
                    FieldBusInterfaceProvider.Add(fieldBusInterfaceProvider);
                    fieldBusInterfaceProvider.StartCommunication();
                }
            }
        }

        /// <summary>
        /// Removes the specified field bus interface provider.
        /// </summary>
        /// <param name="fieldBusInterfaceProvider">The field bus interface provider.</param>
        private void Remove(IFieldBusInterfaceProvider fieldBusInterfaceProvider)
        {
            lock (FieldBusInterfaceProvider.SyncRoot)
            {
                // Remove only fieldBusInterfaceProvider, if already existing
                if (fieldBusInterfaceProvider != null && FieldBusInterfaceProvider.Contains(fieldBusInterfaceProvider))
                {
                    // The provider is removed from the gateway lists only in the callback passed
                    // to StopCommunication, so it stays listed until its own stop has run that
                    // callback.
                    fieldBusInterfaceProvider.StopCommunication(() =>
                    {
                        // The callback takes the lock again because it may run on a thread other
                        // than the one that called Remove.
                        lock (FieldBusInterfaceProvider.SyncRoot)
                        {
                            Logger.Add(new LogEntry(GetType(), $"<- Remove field bus interface provider ({fieldBusInterfaceProvider.GetType().Name})"));
                            FieldBusInterfaceProvider.Remove(fieldBusInterfaceProvider);
                        }

                        // Unsubscribing before removing the provider's interfaces keeps the change
                        // handler from running again for this provider while its entries are taken
                        // out.
                        lock (FieldBusInterfaces.SyncRoot)
                        {
                            ((INotifyCollectionChanged)fieldBusInterfaceProvider.FieldBusInterfaces).CollectionChanged -= fieldBusInterfaces_CollectionChanged;
                            // Remove only IFieldBusInterface, if the FieldBusGateway contains it.
                            fieldBusInterfaceProvider.FieldBusInterfaces.ToList().Where(x => FieldBusInterfaces.Contains(x)).ToList().ForEach(x => FieldBusInterfaces.Remove(x));
                        }

                        lock (FieldBusDevices.SyncRoot)
                        {
                            ((INotifyCollectionChanged)fieldBusInterfaceProvider.FieldBusDevices).CollectionChanged -= fieldBusDevices_CollectionChanged;
                            // Remove only FieldBusDevice, if the FieldBusGateway contains it.
                            FieldBusDevices.RemoveRange(fieldBusInterfaceProvider.FieldBusDevices.ToList().Where(x => FieldBusDevices.Contains(x)));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Fieldbus devices collection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        private void fieldBusDevices_CollectionChanged(object sender, EventArgs args)
        {
            List<IFieldBusInterface> fieldBusInterfaces;

            lock (FieldBusInterfaces.SyncRoot)
            {
                fieldBusInterfaces = FieldBusInterfaces.ToList();
            }

            lock (FieldBusDevices.SyncRoot)
            {
                // This is a lazy query over every interface's devices; it is evaluated again on
                // each Contains and in the foreach below, so it always reflects the current state.
                var currentFieldBusDevices = fieldBusInterfaces.SelectMany(x => x.FieldBusDevices);
                var fieldBusDevices = new List<IFieldBusDevice>(FieldBusDevices);

                // Remove inexistant items from list
                FieldBusDevices.RemoveRange(fieldBusDevices.Where(x => x != null && !currentFieldBusDevices.Contains(x)));

                // New devices are added only while starting or started and no stop is pending, so
                // a stop in progress cannot bring entries back.
                if (CommunicationState == CommunicationState.Starting || CommunicationState == CommunicationState.Started)
                {
                    if (!IsStopCommunicationPending)
                    {
                        // Add new items to the list
                        foreach (var fieldBusDevice in currentFieldBusDevices.Where(x => x != null && !fieldBusDevices.Contains(x)))
                        {
                            FieldBusDevices.Add(fieldBusDevice);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fieldbus interfaces collection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The args.</param>
        private void fieldBusInterfaces_CollectionChanged(object sender, EventArgs args)
        {
            lock (FieldBusInterfaces.SyncRoot)
            {
                // The gateway's interface list is rebuilt from all providers, not only the sender,
                // so every event brings the whole list into line with the providers.
                var currentFieldBusInterfaces = FieldBusInterfaceProvider.SelectMany(x => x.FieldBusInterfaces);
                var fieldBusInterfaces = new List<IFieldBusInterface>(FieldBusInterfaces);

                // Remove inexistant items from list
                foreach (var fieldBusInterface in fieldBusInterfaces.Where(x => x != null && !currentFieldBusInterfaces.Contains(x)))
                {
                    FieldBusInterfaces.Remove(fieldBusInterface);
                }

                // As with devices, interfaces are added only while the gateway is starting or
                // started and no stop is pending.
                if (CommunicationState == CommunicationState.Starting || CommunicationState == CommunicationState.Started)
                {
                    if (!IsStopCommunicationPending)
                    {
                        // Add new items to the list
                        foreach (var fieldBusInterface in currentFieldBusInterfaces.Where(x => x != null && !fieldBusInterfaces.Contains(x)))
                        {
                            FieldBusInterfaces.Add(fieldBusInterface);
                        }
                    }
                }
            }
        }
    }
}
