/*
 * Resolves where each help video's MP4, HTML page, HTML player page and first-frame image are, and
 * reports whether they are on disk. The root folder name and the default video directory are
 * static and shared by all videos, so InitHelpVideoDirectory has to run before any path property
 * is read. Every path property goes through detectPathName, which prefers a root folder next to
 * the executable, then one under the default video directory, and otherwise falls back to the
 * download URL. HelpVideosViewModel creates the instances, drives selection through IsSelected and
 * calls the notification methods after a language change or a download.
 */
using System;
using System.IO;
using System.Windows;
using Valrolor.Common;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.HelpVideos
{
    /// <summary>
    /// One help video; its file names, title and description are localized values, so every path is
    /// recomputed on each read rather than stored.
    /// </summary>
    public class HelpVideo : ViewModelBase
    {
        private bool _isSelected;

        /// <summary>
        /// Shared by all instances and set only through InitHelpVideoDirectory.
        /// </summary>
        private static LocalizedString _localizedHelpVideoRootFolderName;

        private LocalizedString _localizedFolderName;
        private LocalizedString _localizedMp4FileName;
        private LocalizedString _localizedHtmlFileName;
        private LocalizedString _localizedFirstFrameImageFileName;
        private static string _defaultVideoDirectory;

        public HelpVideo(HelpVideosViewModel helpVideosViewModel, LocalizedString localizedFolderName, LocalizedString localizedMp4FileName, LocalizedString localizedHtmlFileName, LocalizedString localizedFirstFrameImageFileName, LocalizedString localizedTitle, LocalizedString localizedDescription)
        {
            HelpVideosViewModel = helpVideosViewModel;
            _localizedFolderName = localizedFolderName;
            _localizedMp4FileName = localizedMp4FileName;
            _localizedHtmlFileName = localizedHtmlFileName;
            _localizedFirstFrameImageFileName = localizedFirstFrameImageFileName;
            LocalizedTitle = localizedTitle;
            LocalizedDescription = localizedDescription;
        }

        /// <summary>
        /// Must be called before any path, URL or availability property is used, since they all
        /// read the root folder name set here; calling it again replaces both values for every
        /// instance.
        /// </summary>
        public static void InitHelpVideoDirectory(LocalizedString localizedHelpVideoDirectory, string defaultVideoDirectory)
        {
            _localizedHelpVideoRootFolderName = localizedHelpVideoDirectory;
            _defaultVideoDirectory = defaultVideoDirectory;
        }

        public static string DefaultVideoDirectory
        {
            get { return _defaultVideoDirectory; }
        }

        public static string DownloadUrl
        {
            get { return Properties.Settings.Default.DownloadUrl; }
        }

        /// <summary>
        /// Unless DownloadUrl already ends in a separator, Path.Combine inserts the platform
        /// separator, a backslash on Windows, which is why HtmlPlayerFilePath and
        /// FirstFrameImageFilePath turn backslashes into forward slashes for URLs.
        /// </summary>
        public static string HelpVideosUrl
        {
            get { return Path.Combine(Properties.Settings.Default.DownloadUrl, HelpVideoRootFolderName); }
        }


        /// <summary>
        /// Checks the same two locations, in the same order, that detectPathName tries before
        /// falling back to the URL; true if the root folder exists in either, without looking at
        /// individual files.
        /// </summary>
        public static bool LocalHelpVideosAvailable
        {
            get
            {
                var isLocal = false;
                if (Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HelpVideoRootFolderName)))
                    isLocal = true;
                else
                    if (Directory.Exists(Path.Combine(DefaultVideoDirectory, HelpVideoRootFolderName)))
                        isLocal = true;
                return isLocal;
            }
        }

        public bool IsLocal
        {
            get
            {
                bool isLocal = true;
                // When detectPathName fell back to the remote URL, the MP4 path contains
                // DownloadUrl, so the video counts as remote without checking for its files.
                if (Mp4FilePath.Contains(DownloadUrl))
                {
                    isLocal = false;
                }
                else
                {
                    if (!Directory.Exists(Path.Combine(detectPathName(), FolderName)))
                    {
                        isLocal = false;
                    }
                    else
                    {
                        // All four files must exist; because the player page name is derived from
                        // the HTML name, a missing player page alone makes the video non-local.
                        if (File.Exists(Mp4FilePath) && File.Exists(HtmlFilePath) && File.Exists(HtmlPlayerFilePath) && File.Exists(FirstFrameImageFilePath))
                            isLocal = true;
                        else
                            isLocal = false;
                    }
                }
                return isLocal;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged<HelpVideo>(x => x.IsSelected);
                }
            }
        }

        public string FolderName
        {
            get { return _localizedFolderName.ToString(); }
        }


        public static string HelpVideoRootFolderName
        {
            get { return _localizedHelpVideoRootFolderName.ToString(); }
        }


        public string Mp4FilePath
        {
            get { return Path.Combine(detectPathName(), FolderName, _localizedMp4FileName.ToString()); }
        }

        public string HtmlFilePath
        {
            get { return Path.Combine(detectPathName(), FolderName, _localizedHtmlFileName.ToString()); }
        }

        /// <summary>
        /// Always a remote address under HelpVideosUrl ending in the MP4 file name, whatever
        /// detectPathName resolves to; FormattedHtmlPlayerFilePath builds the same string.
        /// </summary>
        public string FormattedHtmlFilePath
        {
            get { return HelpVideosUrl + "/" + _localizedFolderName.ToString() + "/" + _localizedMp4FileName.ToString(); }
        }

        public string HtmlPlayerFilePath
        {
            get
            {
                // The player page sits beside the HTML page, for example "intro.html" becomes
                // "intro_player.html"; every occurrence of ".html" in the name is replaced.
                string fileName = Path.Combine(detectPathName(), FolderName, _localizedHtmlFileName.ToString().Replace(".html", "_player.html"));
                // Only a URL result has its backslashes turned into forward slashes; local paths
                // keep the platform separators.
                if (fileName.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
                    fileName = fileName.Replace("\\", "/");
                return fileName;
            }
        }

        public string FormattedHtmlPlayerFilePath
        {
            get { return HelpVideosUrl + "/" + _localizedFolderName.ToString() + "/" + _localizedMp4FileName.ToString(); }
        }


        public string FirstFrameImageFilePath
        {
            get
            {
                string fileName = Path.Combine(detectPathName(), FolderName, _localizedFirstFrameImageFileName.ToString());
                if (fileName.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
                    fileName = fileName.Replace("\\", "/");
                return fileName;
            }
        }

        public LocalizedString LocalizedTitle { get; private set; }
        public LocalizedString LocalizedDescription { get; private set; }


        public HelpVideosViewModel HelpVideosViewModel { get; private set; }
        /// <summary>
        /// Only the two HTML path notifications are raised; bindings then re-read them and pick up
        /// the file names for the new culture.
        /// </summary>
        internal void HandleLanguageChange()
        {
            OnPropertyChanged(nameof(HtmlFilePath));
            OnPropertyChanged(nameof(HtmlPlayerFilePath));
        }

        /// <summary>
        /// Called after a successful download so bindings re-read every path, which detectPathName
        /// now resolves to the local folder instead of the URL; LocalHelpVideosAvailable is static,
        /// but its name is raised on this instance.
        /// </summary>
        public void UpdateToDownloadedPathNames()
        {
            OnPropertyChanged(nameof(Mp4FilePath));
            OnPropertyChanged(nameof(HtmlFilePath));
            OnPropertyChanged(nameof(FormattedHtmlFilePath));
            OnPropertyChanged(nameof(FirstFrameImageFilePath));
            OnPropertyChanged(nameof(HtmlPlayerFilePath));
            OnPropertyChanged(nameof(FormattedHtmlPlayerFilePath));
            OnPropertyChanged(nameof(LocalHelpVideosAvailable));
        }

        /// <summary>
        /// Resolves the base for all file paths in order: root folder next to the executable, root
        /// folder under the default video directory, then the remote HelpVideosUrl. It queries the
        /// file system on every call.
        /// </summary>
        static string detectPathName()
        {
            var pathName = AppDomain.CurrentDomain.BaseDirectory;
            // Plain string concatenation rather than Path.Combine, so this finds the folder only
            // when BaseDirectory ends in a separator.
            if (Directory.Exists(pathName + HelpVideoRootFolderName))
                pathName += HelpVideoRootFolderName;
            else
            {
                if (Directory.Exists(Path.Combine(DefaultVideoDirectory, HelpVideoRootFolderName)))
                    pathName = Path.Combine(DefaultVideoDirectory, HelpVideoRootFolderName);
                else
                    pathName = HelpVideosUrl;
            }
            return pathName;
        }

    }
}
