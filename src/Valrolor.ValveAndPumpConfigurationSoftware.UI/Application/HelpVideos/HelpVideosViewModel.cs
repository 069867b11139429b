/*
 * Holds the help video list, the current selection and the download state, and downloads and
 * unpacks the video archive when no local copy exists. The constructor sets the shared video
 * directories on HelpVideo, builds one HelpVideo per resource prefix and subscribes to culture
 * changes so paths are re-announced. The commands are static and created once; each takes the view
 * model or a video as its parameter. A download runs on a BackgroundWorker: it fetches an
 * executable archive into the default video directory, runs it, polls until every video reports
 * IsLocal, and the completion handler then either flags an error or tells every video to refresh
 * its paths.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using Valrolor.Common;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.HelpVideos
{
    public class HelpVideosViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so the in-progress state is shared by every instance, while the change
        /// notification is raised only on the instance whose setter changed it.
        /// </summary>
        private static bool _isDownloadInProgress;
        private bool _localHelpVideosAvailable;
        private bool _errorDuringDownloadOccurred;

        private HelpVideo _selectedHelpVideo;

        private bool _isMenuExpanded = true;


        /// <summary>
        /// Runs once for the type, so the commands exist before any instance and are shared by all
        /// of them.
        /// </summary>
        static HelpVideosViewModel()
        {
            ShowHelpVideosWindowCommand = new DelegateCommand(() => { ShowWindow<HelpVideosWindow>(() => new HelpVideosWindow(), App.CurrentApp.MainWindow, true); });
            // Enabled only when a view model with a selected video is passed; copies that video's
            // remote player address to the clipboard.
            CopyHtmlFileNameCommand = new DelegateCommand<HelpVideosViewModel>(x => x != null && x.SelectedHelpVideo != null,
                                                                               x => Clipboard.SetText(x.SelectedHelpVideo.FormattedHtmlPlayerFilePath));
            CommitDownloadErrorCommand = new DelegateCommand<HelpVideosViewModel>(x => x != null, x => x.ErrorDuringDownloadOccurred = false);
            // Enabled only when no local videos were found and no download is running, which keeps
            // a second download from starting while one is active.
            DownloadHelpVideosCommand = new DelegateCommand<HelpVideosViewModel>(x => x != null && x.LocalHelpVideosAvailable == false && x.IsDownloadInProgress == false, executeDownloadHelpVideos);
            // Selection goes through the owning view model so its setter can deselect the previous
            // video.
            SelectHelpVideoCommand = new DelegateCommand<HelpVideo>(x => x != null, x => x.HelpVideosViewModel.SelectedHelpVideo = x);
        }


        public HelpVideosViewModel()
        {
            // The default video directory is CommonApplicationData combined with the VideoFolder
            // setting; it has to be set on HelpVideo before any video path is read, including the
            // availability check below.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Properties.Settings.Default.VideoFolder);
            HelpVideo.InitHelpVideoDirectory(new LocalizedString(() => Properties.Resources.HelpVideoRootFolderName), path);

            // Each prefix yields one video whose six values come from resource keys built on that
            // prefix; the list is read-only and fixed for the life of the view model.
            HelpVideos = new ReadOnlyCollection<HelpVideo>(new Collection<HelpVideo>
            {
                CreateHelpVideo(this, "HelpVideo01"),
                CreateHelpVideo(this, "HelpVideo02"),
                CreateHelpVideo(this, "HelpVideo03"),
                CreateHelpVideo(this, "HelpVideo04"),
                CreateHelpVideo(this, "HelpVideo06"),
                CreateHelpVideo(this, "HelpVideo07"),
                CreateHelpVideo(this, "HelpVideo08"),
                CreateHelpVideo(this, "HelpVideo09"),
                CreateHelpVideo(this, "HelpVideo10"),
                CreateHelpVideo(this, "HelpVideo11"),
                CreateHelpVideo(this, "HelpVideo12"),
                CreateHelpVideo(this, "HelpVideo13"),
                CreateHelpVideo(this, "HelpVideo14"),
            });

            // A snapshot taken once here; afterwards it changes only when a download sets it.
            LocalHelpVideosAvailable = HelpVideo.LocalHelpVideosAvailable;

            // On every culture change, each video re-announces its HTML paths so bindings read the
            // names for the new language.
            LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCultureChanged += (s, a) =>
            {
                foreach (var video in HelpVideos)
                {
                    video.HandleLanguageChange();
                }
            };
        }


        #region Commands

        public static DelegateCommand ShowHelpVideosWindowCommand { get; private set; }

        public static DelegateCommand<HelpVideosViewModel> CopyHtmlFileNameCommand { get; private set; }

        public static DelegateCommand<HelpVideosViewModel> CommitDownloadErrorCommand { get; private set; }

        public static DelegateCommand<HelpVideosViewModel> DownloadHelpVideosCommand { get; private set; }

        public static DelegateCommand<HelpVideo> SelectHelpVideoCommand { get; private set; }

        #endregion

        public bool IsDownloadInProgress
        {
            get { return _isDownloadInProgress; }
            set
            {
                if (value != _isDownloadInProgress)
                {
                    _isDownloadInProgress = value;
                    OnPropertyChanged(nameof(IsDownloadInProgress));
                }
            }
        }

        public bool IsMenuExpanded
        {
            get { return _isMenuExpanded; }
            set
            {
                if (value != _isMenuExpanded)
                {
                    _isMenuExpanded = value;
                    OnPropertyChanged(nameof(IsMenuExpanded));
                }
            }
        }

        public bool LocalHelpVideosAvailable
        {
            get { return _localHelpVideosAvailable; }
            set
            {
                if (value != _localHelpVideosAvailable)
                {
                    _localHelpVideosAvailable = value;
                    OnPropertyChanged(nameof(LocalHelpVideosAvailable));
                }
            }
        }

        public bool ErrorDuringDownloadOccurred
        {
            get { return _errorDuringDownloadOccurred; }
            set
            {
                if (value != _errorDuringDownloadOccurred)
                {
                    _errorDuringDownloadOccurred = value;
                    OnPropertyChanged(nameof(ErrorDuringDownloadOccurred));
                }
            }
        }

        /// <summary>
        /// Keeps IsSelected true on at most the current video, as long as selection goes through
        /// this setter: the old video is cleared first, then the new one marked. Assigning null
        /// only clears.
        /// </summary>
        public HelpVideo SelectedHelpVideo
        {
            get { return _selectedHelpVideo; }
            set
            {
                if (value != _selectedHelpVideo)
                {
                    if (_selectedHelpVideo != null)
                        _selectedHelpVideo.IsSelected = false;
                    _selectedHelpVideo = value;
                    if (_selectedHelpVideo != null)
                        _selectedHelpVideo.IsSelected = true;
                    OnPropertyChanged(nameof(SelectedHelpVideo));
                }
            }
        }

        public ReadOnlyCollection<HelpVideo> HelpVideos { get; private set; }

        /// <summary>
        /// Builds keys such as "HelpVideo01_FolderName" or "HelpVideo01_Title" by appending a
        /// suffix to the prefix; ResourceManager.GetString looks them up in the current UI culture
        /// and returns null for a missing key.
        /// </summary>
        static HelpVideo CreateHelpVideo(HelpVideosViewModel helpVideosViewModel, string resourcePrefix)
        {
            return new HelpVideo(helpVideosViewModel,
                new LocalizedString(() => Properties.Resources.ResourceManager.GetString(resourcePrefix + "_FolderName")),
                new LocalizedString(() => Properties.Resources.ResourceManager.GetString(resourcePrefix + "_Mp4FileName")),
                new LocalizedString(() => Properties.Resources.ResourceManager.GetString(resourcePrefix + "_HtmlFileName")),
                new LocalizedString(() => Properties.Resources.ResourceManager.GetString(resourcePrefix + "_FirstFrameImageFileName")),
                new LocalizedString(() => Properties.Resources.ResourceManager.GetString(resourcePrefix + "_Title")),
                new LocalizedString(() => Properties.Resources.ResourceManager.GetString(resourcePrefix + "_Description")));
        }

        /// <summary>
        /// Re-initializes the shared directories first so the default video directory is known even
        /// if no view model was created, then removes that directory and everything in it.
        /// </summary>
        internal static void ResetSoftware()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Properties.Settings.Default.VideoFolder);
            HelpVideo.InitHelpVideoDirectory(new LocalizedString(() => Properties.Resources.HelpVideoRootFolderName), path);

            deleteDirectory(HelpVideo.DefaultVideoDirectory);
        }

        /// <summary>
        /// Deletes depth-first: this directory's files, then each subdirectory recursively, then
        /// the directory itself. Anything that cannot be deleted is skipped silently, and a
        /// directory that still holds entries stays, since Directory.Delete without the recursive
        /// flag fails on it.
        /// </summary>
        private static void deleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                var files = Directory.EnumerateFiles(path);
                foreach (var file in files)
                {
                    if (File.Exists(file))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                var directories = Directory.EnumerateDirectories(path);
                foreach (var di in directories)
                {
                    deleteDirectory(di);
                }

                try
                {
                    Directory.Delete(path);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Sets both flags on the calling thread before the worker starts, so the download command
        /// is disabled at once and any earlier error is cleared.
        /// </summary>
        private static void executeDownloadHelpVideos(HelpVideosViewModel viewModel)
        {
            viewModel.IsDownloadInProgress = true;
            viewModel.ErrorDuringDownloadOccurred = false;
            using (var backgroundWorker = new BackgroundWorker())
            {
                backgroundWorker.DoWork += (s, a) =>
                {
                    try
                    {
                        // The argument is the localized root folder name, so the archive URL is
                        // DownloadUrl followed directly by that name and ".exe" with no separator
                        // added; the same name is used for the saved file.
                        var arg = (a.Argument as string) + ".exe";
                        // Download the help video archive
                        using (var webstream = WebRequest.Create(new Uri(HelpVideo.DownloadUrl + arg)).GetResponse().GetResponseStream())
                        {
                            // The archive is saved to the default video directory
                            var path = HelpVideo.DefaultVideoDirectory;
                            Directory.CreateDirectory(path);
                            var fileName = Path.Combine(path, arg);

                            // This will download the file
                            using (var output = File.Create(fileName))
                            {
                                Int32 bytesRead;
                                byte[] buffer = new byte[4096];
                                // Copies in 4096-byte chunks until Read returns 0 at the end of
                                // the response stream.
                                while (webstream != null && (bytesRead = webstream.Read(buffer, 0, 4096)) != 0)
                                {
                                    output.Write(buffer, 0, bytesRead);
                                }
                            }
                            // extract the downloaded archive into the default video directory
                            var proc = Process.Start(new ProcessStartInfo
                            {
                                FileName = fileName,
                                Arguments = "-o\"" + path + "\" -y",
                                UseShellExecute = true
                            });
                            // Waits at most 10 seconds for the extractor; if it runs longer, the
                            // polling loop below keeps checking for the files.
                            proc?.WaitForExit(10000);
                        }
                        viewModel.LocalHelpVideosAvailable = true;
                        // --- wait until all help videos are available locally ---
                        // The file names are localized, so this thread takes the UI language.
                        Thread.CurrentThread.CurrentUICulture = LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCulture;
                        // 50 seconds at 500 ms per step gives maxIndex = 50 * 1000 / 500 = 100
                        // checks. If the files never all appear, the loop ends without setting a
                        // result, so the completion handler treats the run as a success.
                        const int maxSeconds = 50;
                        const int sleepMilliSeconds = 500;
                        const int maxIndex = maxSeconds * 1000 / sleepMilliSeconds;
                        for (int index = 0; index < maxIndex; index++)
                        {
                            var allAvailable = true;
                            foreach (var helpVideo in viewModel.HelpVideos)
                            {
                                allAvailable &= helpVideo.IsLocal;
                            }
                            // One more 500 ms pause after all videos are found, before leaving the
                            // loop.
                            if (allAvailable)
                            {
                                Thread.Sleep(500);
                                break;
                            }

                            Thread.Sleep(500);
                        }
                    }
                    catch (Exception exception)
                    {
                        // The exception is handed over as the result; the completion handler
                        // treats any non-null result as a failure.
                        a.Result = exception;
                    }
                };
                // BackgroundWorker raises this on the thread that called RunWorkerAsync when that
                // thread has a synchronization context, so the bound properties below are set
                // there.
                backgroundWorker.RunWorkerCompleted += (s, a) =>
                {
                    if (a.Result != null)
                    {
                        viewModel.ErrorDuringDownloadOccurred = true;
                    }
                    else
                    {
                        foreach (var helpVideo in viewModel.HelpVideos)
                        {
                            helpVideo.UpdateToDownloadedPathNames();
                        }
                    }
                    // Cleared in both cases so the download command can be enabled again.
                    viewModel.IsDownloadInProgress = false;
                };
                // Read here, on the calling thread and in its culture, and passed to the worker as
                // its argument.
                var folderName = HelpVideo.HelpVideoRootFolderName;
                backgroundWorker.RunWorkerAsync(folderName);
            }
        }
    }
}
