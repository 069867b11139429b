using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Valrolor.Common.AppVersions;
using Valrolor.Common.Logging;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.About;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.Update
{
    /// <summary>
    /// Checks the software download page (AboutWindow_SoftwareUpdatePage) for a newer version, at
    /// most once every MainViewModel.UpdateFrequency days; 0 days turns the check off. The page
    /// serves the versions document (Valrolor.Common.AppVersions). When an active version there is
    /// newer than the running one, the About window opens, whose update button leads to the page.
    /// </summary>
    public class UpdateViewModel : ViewModelBase
    {
        private readonly MainViewModel _mainViewModel;

        public UpdateViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
        }

        private DateTime LastUpdateCheck
        {
            get => Common.ApplicationSettings.Get<UpdateViewModel, DateTime>(DateTime.MinValue);
            set => Common.ApplicationSettings.Set<UpdateViewModel, DateTime>(value);
        }

        public void CheckAtStartup()
        {
            if (_mainViewModel == null || !int.TryParse(_mainViewModel.UpdateFrequency, out int days) || days <= 0 ||
                DateTime.Now - LastUpdateCheck < TimeSpan.FromDays(days))
            {
                return;
            }

            new Thread(() =>
            {
                try
                {
                    VersionsDocument versionsDocument;
                    using (var reader = new StreamReader(WebRequest.Create(About.Properties.Resources.AboutWindow_SoftwareUpdatePage).GetResponse().GetResponseStream()))
                    {
                        versionsDocument = VersionsDocument.LoadXmlFile(reader);
                    }

                    LastUpdateCheck = DateTime.Now;

                    if (versionsDocument.Versions.Any(x => x.Status == "active" && x.IsAssemblyVersionNewer()))
                    {
                        App.CurrentApp.Dispatcher.BeginInvoke(new Action(() => AboutViewModel.ShowAboutWindowCommand.Execute(null)));
                    }
                }
                catch (Exception exception)
                {
                    Logger.Add(new LogEntry(GetType(), "Update check failed", exception));
                }
            }) { IsBackground = true }.Start();
        }
    }
}
