using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using telrotia.DataStorage;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Valrolor.Common;
using Valrolor.Common.Logging;
using Valrolor.FieldBusCommunication;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.GrpcServices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.Update;
using Valrolor.Windows;
using Valrolor.Windows.Services;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using SplashScreen = System.Windows.SplashScreen;
using ToolTipService = System.Windows.Controls.ToolTipService;
using Valrolor.ValveAndPumpConfigurationSoftware.Services;
using System.Text;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI
{
    public partial class App : System.Windows.Application
    {
        #region Interface

        #region Events

        #endregion
        #region Properties

        public static App CurrentApp => Current as App;

        public MemoryLogHandler MemoryLogHandler { get; private set; }

        private bool IsErrorWindowVisible { get; set; }
        private bool IsDomainErrorWindowVisible { get; set; }
        private bool IsMainWindowClosing { get; set; }

        private bool IsFirstStartInitializationDone
        {
            get => BuildNumFirstStartInitialization == FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductBuildPart;
            set => BuildNumFirstStartInitialization = value ? FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductBuildPart : 0;
        }

        private int BuildNumFirstStartInitialization
        {
            get => ApplicationSettings.Get<App, int>(0, nameof(BuildNumFirstStartInitialization));
            set => ApplicationSettings.Set<App, int>(value, null, nameof(BuildNumFirstStartInitialization));
        }

        private DateTime LastErrorTimeStamp { get; set; } = DateTime.MinValue;

        #endregion
        #region Construction

        static App()
        {
            ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject),
                new FrameworkPropertyMetadata(int.MaxValue));
            
            var metadata = FrameworkElement.ToolTipProperty.GetMetadata(typeof(FrameworkElement));
            var orgiginalPropertyChangedCallback = metadata.PropertyChangedCallback;

            FrameworkElement.ToolTipProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(
                    metadata.DefaultValue,
                    (s, a) =>
                    {
                        ToolTipService1.SetStayOpenUntilMouseMove(s, a.NewValue != null);
                        orgiginalPropertyChangedCallback?.Invoke(s, a);
                    },
                    metadata.CoerceValueCallback
                )
            );
        }

        public App()
        {
            CheckForDebug();

            AppDomain.CurrentDomain.UnhandledException 
                += OnCurrentDomainUnhandledException;

            CollectionFactory.Current = new BindableObservableCollectionFactory(Dispatcher);

            Startup += OnStartup;
            Exit += OnExit;
            DispatcherUnhandledException += OnDispatcherUnhandledException;
        }

        #endregion
        #endregion
        #region Implementation

        #region Event handling

        private void OnStartup(object sender, StartupEventArgs args)
        {
            using (new TimeMeasurement("Application.Startup"))
            {
                TimeMeasurement workerMeasurement;

                if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                {
                    return;
                }

                if (CheckForUninstall())
                {
                    return;
                }

                string productName = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName.ToLowerInvariant();
                if (productName.Contains("expires on"))
                {
                    try
                    {
                        string expiryDate = productName.Substring(productName.IndexOf("expires on") + 11).Trim();
                        int year = int.Parse(expiryDate.Substring(0, 4));
                        int month = int.Parse(expiryDate.Substring(5, 2));
                        int day = int.Parse(expiryDate.Substring(8, 2));

                        if (new DateTime(year, month, day) < DateTime.Now.Date)
                        {
                            if (!Environment.GetCommandLineArgs().Any(x => x.Trim() == "/extendTestVersion=EXTEND-TEST-VERSION-KEY" + string.Format("{0:D2}", DateTime.Now.Hour)))
                            {
                                MessageBox.Show("Expiration date of Valrolor Valve and Pump Configuration Software TEST version reached. Application will be closed. Please contact Valrolor Support.",
                                                "Version is expired", MessageBoxButton.OK);
                                Shutdown();
                                Environment.Exit(0);
                                return;
                            }
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }

                bool otherInstanceIsRunning = false;
                if (ExitBecauseOfAppAlreadyRunning(ref otherInstanceIsRunning))
                {
                    Shutdown();
                    Environment.Exit(0);
                    return;
                }

                var splashScreen = new SplashScreen("SplashScreen.png");
                splashScreen.Show(false, true);

                ApplicationContext.SynchronizationContext = SynchronizationContext.Current;

                Ioc.Default.ConfigureServices(new ServiceCollection()
                    .AddSingleton<IMsgBoxService, MsgBoxService>()
                    .BuildServiceProvider());

                ApplicationSettings.Load();
                InitializeApplicationDataStorage();
                InitializeModelFiles();

                Logger.RegisterLogHandler(MemoryLogHandler = new MemoryLogHandler(5000));
                Logger.Add(new LogEntry(GetType(), "Startup", null));

                FieldBusGateway.Current.IsFieldBusInterfaceDeviceScanDisabledAsDefault = !new MainViewModel().IsDeviceScanEnabledAsDefault;
                FieldBusGateway.Current.CanOpenMessageDelayInMilliseconds = global::Valrolor.ValveAndPumpConfigurationSoftware.UI.Properties.Settings.Default.CanOpenMessageDelayInMilliseconds;
                FieldBusGateway.Current.StartCommunication();
                DeviceShellDetector.Current.StartDeviceDetection();
                DeviceParameterMonitor.Current.IsPaused = !new MainViewModel().IsContinuousUpdateEnabledAsDefault;
                DeviceParameterMonitor.Current.StartMonitoring();

                using (var worker = new BackgroundWorker())
                {
                    workerMeasurement = null;

                    worker.DoWork += (workerSender, workerArgs) =>
                    {
                        workerMeasurement = new TimeMeasurement("Application.Startup - Start Worker");
                        Thread.Sleep(2000);

                        if (FieldBusGateway.Current.FieldBusInterfaces.Count == 0)
                        {
                            return;
                        }

                        for (int i = 0; i < 10; i++)
                        {
                            if (FieldBusGateway.Current.FieldBusDevices.Count > 0)
                            {
                                return;
                            }

                            Thread.Sleep(500);
                        }
                    };

                    worker.RunWorkerCompleted += (workerSender, workerArgs) =>
                    {
                        Current.MainWindow.ShowInTaskbar = true;
                        Current.MainWindow.Opacity = 1d;
                        splashScreen.Close(TimeSpan.FromMilliseconds(500));

                        var updateViewModel = new UpdateViewModel(Current.MainWindow.DataContext as MainViewModel);
                        updateViewModel.CheckAtStartup();

                        if (Environment.GetCommandLineArgs().Any(x => x.Trim().Equals("/gRPC", StringComparison.InvariantCultureIgnoreCase)))
                        {
                            Application.GrpcServices.GrpcControl.Grpc.StartGrpcService(otherInstanceIsRunning);
                        }

                        Current.MainWindow.Closing += (closingSender, closingArgs) =>
                        {
                            IsMainWindowClosing = true;
                        };

                        workerMeasurement?.Dispose();
                    };

                    worker.RunWorkerAsync();
                }
            }
        }

        private void OnExit(object sender, ExitEventArgs args)
        {
            Application.GrpcServices.GrpcControl.Grpc.StopGrpcService();
            DeviceParameterMonitor.Current.StopMonitoring();
            DeviceShellDetector.Current.StopDeviceDetection();
            FieldBusGateway.Current.StopCommunication();
            Logger.Add(new LogEntry(GetType(), "Exit", null));
            Logger.UnregisterLogHandler(MemoryLogHandler);
            ApplicationSettings.Save();
            AutoResetEventMonitor.Current.SignalAll();
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
        {
            string message = "An internal error occurred. Do you want to continue?";

            try
            {
                if (!Directory.Exists(LocalApplicationDataPath))
                {
                    Directory.CreateDirectory(LocalApplicationDataPath);
                }

                string fileName = string.Format(@"{0}\error_{1:yyyy_MM_dd_HH_mm_ss_fff}.log", LocalApplicationDataPath, DateTime.Now);

                using (StreamWriter writer = new StreamWriter(fileName))
                    writer.Write(args.Exception?.ToString());
                message = message + "\r\nError log file created:\r\n" + fileName;
            }
            catch (SystemException)
            {
            }

            if (IsMainWindowClosing)
            {
                return;
            }

            if (DateTime.Now - LastErrorTimeStamp > TimeSpan.FromSeconds(10) && !UninstallInProgress)
            {
                LastErrorTimeStamp = DateTime.Now;

                if (IsErrorWindowVisible)
                {
                    args.Handled = true;
                    return;
                }

                IsErrorWindowVisible = true;
                if (MessageBox.Show(message, "Internal Error", MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
                {
                    IsErrorWindowVisible = false;
                    args.Handled = true;
                    return;
                }

                IsErrorWindowVisible = false;
            }

            try
            {
                Application.GrpcServices.GrpcControl.Grpc.StopGrpcService();
                ApplicationContext.IsApplicationClosed = true;
                DeviceParameterMonitor.Current.StopMonitoring();
                DeviceShellDetector.Current.StopDeviceDetection();
                FieldBusGateway.Current.StopCommunication();
                Logger.Add(new LogEntry(GetType(), "DispatcherUnhandledException", args.Exception));
                Logger.UnregisterLogHandler(MemoryLogHandler);
                AutoResetEventMonitor.Current.SignalAll();
            }
            catch
            {
                // ignored
            }

            new Thread(WriteMemoryLog).Start();

            throw args.Exception;
        }

        private void OnCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            string message = (args.ExceptionObject as Exception)?.Message ?? "An internal error occurred!";

            try
            {
                if (!Directory.Exists(LocalApplicationDataPath))
                {
                    Directory.CreateDirectory(LocalApplicationDataPath);
                }

                string fileName = string.Format(@"{0}\error_{1:yyyy_MM_dd_HH_mm_ss_fff}.log", LocalApplicationDataPath, DateTime.Now);

                using (StreamWriter writer = new StreamWriter(fileName))
                    writer.Write((args.ExceptionObject as Exception)?.ToString() ?? args.ExceptionObject?.ToString());
                message = message + "\r\nError log file created:\r\n" + fileName;
            }
            catch (SystemException)
            {
            }

            if (!this.IsMainWindowClosing)
            {
                if (!this.IsDomainErrorWindowVisible)
                {
                    this.IsDomainErrorWindowVisible = true;
                    MessageBox.Show(message, "Internal Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    return;
                }
            }

            try
            {
                Application.GrpcServices.GrpcControl.Grpc.StopGrpcService();
                ApplicationContext.IsApplicationClosed = true;
                DeviceParameterMonitor.Current.StopMonitoring();
                DeviceShellDetector.Current.StopDeviceDetection();
                FieldBusGateway.Current.StopCommunication();
                Logger.Add(new LogEntry(GetType(), "CurrentDomainUnhandledException: " + ((args.ExceptionObject as Exception)?.ToString() ?? args.ExceptionObject?.ToString()), null));
                Logger.UnregisterLogHandler(MemoryLogHandler);
                AutoResetEventMonitor.Current.SignalAll();
            }
            catch
            {
                // ignored
            }

            new Thread(LogMemory).Start();
        }

        private void WriteMemoryLog()
        {
            try
            {
                if (!Directory.Exists(LocalApplicationDataPath))
                {
                    Directory.CreateDirectory(LocalApplicationDataPath);
                }

                using (StreamWriter writer = new StreamWriter(string.Format(@"{0}\log_{1:yyyy_MM_dd_HH_mm_ss_fff}.log", LocalApplicationDataPath, DateTime.UtcNow)))
                {
                    MemoryLogHandler.LogEntries.ToList().ForEach(writer.WriteLine);
                }
            }
            catch (SystemException)
            {
            }
        }

        private void LogMemory()
        {
            try
            {
                if (!Directory.Exists(LocalApplicationDataPath))
                {
                    Directory.CreateDirectory(LocalApplicationDataPath);
                }

                using (StreamWriter writer = new StreamWriter(string.Format(@"{0}\log_{1:yyyy_MM_dd_HH_mm_ss_fff}.log", LocalApplicationDataPath, DateTime.UtcNow)))
                {
                    MemoryLogHandler.LogEntries.ToList().ForEach(writer.WriteLine);
                }
            }
            catch (SystemException)
            {
            }
        }

        #endregion

        private bool CheckForUninstall()
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args is { Length: > 0 })
            {
                foreach (var item in args)
                {
                    if (item.Trim().StartsWith("/u="))
                    {
                        string id = item.Trim().Replace("/u=", "");
                        try
                        {
                            UninstallInProgress = true;
                            Process.Start(new ProcessStartInfo(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\msiexec.exe", "/i \"" + id.Replace("\"", "") + "\"") {UseShellExecute = true});
                        }
                        catch
                        {
                            // ignored
                        }

                        Shutdown();
                        Environment.Exit(0);
                        return true;
                    }
                }
            }

            return false;
        }

        private bool UninstallInProgress { get; set; }

        private void CheckForDebug()
        {
#if DEBUG
            const bool debugMode = true;
#else
            const bool debugMode = false;
#endif

            string[] args = Environment.GetCommandLineArgs();

            if (!debugMode)
            {
                if (args is { Length: > 0 })
                {
                    foreach (var item in args)
                    {
                        if (item.Trim().StartsWith("/debug", StringComparison.OrdinalIgnoreCase) ||
                            item.Trim().StartsWith("-debug", StringComparison.OrdinalIgnoreCase))
                        {
                            Debugger.Launch();
                            break;
                        }
                    }
                }
            }
        }

        private void InitializeApplicationDataStorage()
        {
            if (!Directory.Exists(ApplicationDataPath))
            {
                Directory.CreateDirectory(ApplicationDataPath);
            }

            var dataStorageFilename = Path.Combine(ApplicationDataPath, "ApplicationDataStorage.xml");
            if (!File.Exists(dataStorageFilename))
            {
                var dataStorageFilenameUpdate = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valrolor", "ApplicationDataStorage.xml");
                if (File.Exists(dataStorageFilenameUpdate))
                {
                    try
                    {
                        File.Move(dataStorageFilenameUpdate, dataStorageFilename);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }

            var settingsName = "Valrolor.ValveAndPumpConfigurationSoftware.UI.ApplicationDataStorage";
            Action<string, string, string> showMessageBox = null;
            var msgBoxService = Ioc.Default.GetService<IMsgBoxService>();
            if (msgBoxService != null)
            {
                showMessageBox = (text, title, iconType) =>
                {
                    var mbIcon = iconType switch
                    {
                        "Question" => MessageBoxImage.Question,
                        "Stop" => MessageBoxImage.Stop,
                        "Exclamation" => MessageBoxImage.Exclamation,
                        "None" => MessageBoxImage.None,
                        "Error" => MessageBoxImage.Error,
                        "Information" => MessageBoxImage.Information,
                        _ => MessageBoxImage.Exclamation
                    };
                    _ = msgBoxService.Show(text, title, MessageBoxButton.OK, mbIcon, MessageBoxResult.OK);
                };
            }
            
            try
            {
                ApplicationDataStorage.Current = new XmlFileDataStorage(settingsName, dataStorageFilename, true, showMessageBox);
            }
            catch (Exception exception)
            {
                try
                {
                    File.Delete(dataStorageFilename);
                    ApplicationDataStorage.Current =
                        new XmlFileDataStorage(settingsName, dataStorageFilename, true, showMessageBox);
                }
                catch (Exception deleteException)
                {
                    throw new Exception(deleteException.Message + "\r\n" + dataStorageFilename, exception);
                }
            }

            FirmwareVersionProvider.Convert();
        }

        /// <summary>
        /// Copies all model files embedded as resource to the
        /// common application data ModelFiles folder
        /// </summary>
        private void InitializeModelFiles()
        {
            // Copy model files embedded as resource to the CommonAppData
            string modelFilesPath = Path.Combine(CommonApplicationDataPath, "ModelFiles");
            if (!Directory.Exists(modelFilesPath))
            {
                Directory.CreateDirectory(modelFilesPath);
            }

            foreach (var name in GetType().Assembly.GetManifestResourceNames().Where(x => x.Contains(".ModelFiles.")))
            {
                try
                {
                    var filename = name.Substring(name.IndexOf(".ModelFiles.") + ".ModelFiles.".Length);
                    var fullFilename = Path.Combine(modelFilesPath, filename);

                    if (File.Exists(fullFilename))
                    {
                        File.Delete(fullFilename);
                    }

                    if (!File.Exists(fullFilename))
                    {
                        using (var stream = GetType().Assembly.GetManifestResourceStream(name))
                        using (var fileStream = File.Create(fullFilename))
                        {
                            stream.CopyTo(fileStream);
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }
        
        private bool ExitBecauseOfAppAlreadyRunning(ref bool otherInstanceIsRunning)
        {
            bool exitBecauseRunning = false;

            int neededCount = 1;
            string debugPostfix = ".vshost";

            string processName = Process.GetCurrentProcess().ProcessName;
            // ReSharper disable once StringLiteralTypo
            if (processName.EndsWith(debugPostfix))
            {
                processName = processName.Substring(0, 
                    processName.Length - debugPostfix.Length);
                neededCount = 0;
            }

            var processes = Process.GetProcessesByName(processName);
            
            if (processes.Length > neededCount)
            {
                otherInstanceIsRunning = true;

                MessageBoxButton button = MessageBoxButton.YesNo;
                MessageBoxResult result = MessageBox
                    .Show("Process " + processName + " already running.\r\nUse existing one?",
                          "Application already running!", button);

                if (result.Equals(MessageBoxResult.Yes))
                {
                    BringProcessToFront(processes[0]);
                    exitBecauseRunning = true;
                }
            }

            return exitBecauseRunning;
        }

        /// <summary>
        /// Brings a process to front if running
        /// </summary>
        /// <param name="process"></param>
        public static void BringProcessToFront(Process process)
        {
            IntPtr handle = process.MainWindowHandle;
            if (IsIconic(handle))
            {
                ShowWindow(handle, SW_RESTORE);
            }

            SetForegroundWindow(handle);
        }

        /// <summary>
        /// Marks the first start of a new version as done
        /// </summary>
        private void FirstStartInitialization()
        {
            if (!IsFirstStartInitializationDone)
            {
                IsFirstStartInitializationDone = true;
            }
        }

        /// <summary>
        /// copyt all resource files from the application folder to the programdata folder
        /// </summary>
        private static void CopyResourceFilesToProgramData()
        {
            string[] files = Directory.GetFiles(@".\Resources\");
            string targetPath = GetApplicationDataPath(true);

            if (!Directory.Exists(targetPath))
            {
                Directory.CreateDirectory(targetPath);
            }

            foreach(var file in files)
            {
                string filename = Path.GetFileName(file);
                string sourcePath = Path.GetFullPath(file);
                string destinationPath = targetPath + "\\" + filename;
                File.Copy(sourcePath, destinationPath, true);
            }
        }

        /// <summary>
        /// initializes the application path according to the application version and newer or older
        /// </summary>
        public static string GetApplicationDataPath(bool common)
        {
            string productName = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;
            bool productionVersion = true;

            var sb = new StringBuilder();

            var version = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            sb.Append(version.ProductMajorPart); sb.Append("."); sb.Append(version.ProductMinorPart); sb.Append("."); sb.Append(version.ProductBuildPart); 

            if (productName.ToUpper().Contains("BETA"))
            {
                sb.Append(" BETA");
                productionVersion = false;
            }
            else if(productName.ToUpper().Contains("ALPHA"))
            {
                sb.Append(" ALPHA");
                productionVersion = false;
            }
            else if (productName.ToUpper().Contains("RC"))
            {
                sb.Append(" RC");
                productionVersion = false;
            } 
            else if (productName.ToUpper().Contains("TEST"))
            {
                sb.Append(" ");
                sb.Append(productName.Substring(productName.ToUpper().IndexOf("TEST")));
                productionVersion = false;
            } 
            
            string path = common ? CommonApplicationDataPath : ApplicationDataPath;
            if(!productionVersion)
            {
                path += $" {sb.ToString()}";
            }

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }
        #endregion
        #region P/Invoke

        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr handle);

        [DllImport("User32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr handle, int nCmdShow);

        [DllImport("User32.dll")]
        private static extern bool IsIconic(IntPtr handle);

        public static string ApplicationDataPath => 
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valrolor", 
                         "Valve and Pump Configuration Software");

        public static string LocalApplicationDataPath => 
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Valrolor",
                         "Valve and Pump Configuration Software");

        public static string CommonApplicationDataPath => 
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Valrolor",
                         "Valve and Pump Configuration Software");        

        private const int SW_RESTORE = 9;

        #endregion

    }
}
