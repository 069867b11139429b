/*
 * Exercises the common library's static services: per-instance and per-type application settings,
 * session settings with a change action, the logger with a buffered memory handler,
 * culture-dependent localized strings, the status reporter and change-batching collections. Most
 * of these are process-wide singletons, so several tests unregister or clear what they added
 * before they end.
 */
using System.Globalization;
using Valrolor.Common;
using Valrolor.Common.Logging;
using Xunit;

namespace Valrolor.Common.Tests
{
    public class CommonTests
    {
        public enum Mode { Off, On }

        // A caller as the parts write them: member-name style and property-expression style side by side.
        public class Panel : IIdentifiable
        {
            /// <summary>
            /// UniqueId keys the per-instance settings below, while Path passes no instance and so
            /// is stored for the type alone.
            /// </summary>
            public string UniqueId => "7";
            /// <summary>
            /// Off is what Get returns while nothing is stored, as after Clear.
            /// </summary>
            public Mode Mode { get => ApplicationSettings.Get<Panel, Mode>(this, Mode.Off); set => ApplicationSettings.Set<Panel, Mode>(this, value); }
            public bool IsActive { get => ApplicationSettings.Get<Panel, bool>(this, x => x.IsActive, true); set => ApplicationSettings.Set<Panel, bool>(this, x => x.IsActive, value); }
            public string Path { get => ApplicationSettings.Get<Panel, string>(x => x.Path, "none"); set => ApplicationSettings.Set<Panel, string>(x => x.Path, value); }
            /// <summary>
            /// The final argument is the action run on a change; here it counts into Changes.
            /// </summary>
            public bool IsExpanded { get => SessionSettings.Get<Panel, bool>(this, x => x.IsExpanded, false); set => SessionSettings.Set<Panel, bool>(this, x => x.IsExpanded, value, () => Changes++); }
            public int Changes;
        }

        private class Reporter : IStatusReporter
        {
            public string Name => "gateway";
            public string Report() => "3 interfaces";
        }

        [Fact]
        public void ApplicationSettingsSurviveSaveAndLoadInBothStyles()
        {
            var panel = new Panel { Mode = Mode.On, IsActive = false, Path = "logs/x.log" };
            // Save, then Clear: the property falls back to its default until Load brings the saved
            // values back.
            ApplicationSettings.Save();
            ApplicationSettings.Clear();
            Assert.Equal(Mode.Off, panel.Mode);
            ApplicationSettings.Load();
            Assert.Equal(Mode.On, panel.Mode);
            Assert.False(panel.IsActive);
            Assert.Equal("logs/x.log", panel.Path);
            // A read by the plain name "IsActive" finds the value written through the property
            // expression, so both styles share one key.
            Assert.False(ApplicationSettings.Get<Panel, bool>(panel, true, "IsActive"));
        }

        [Fact]
        public void SessionSettingsReportOnlyRealChanges()
        {
            var panel = new Panel();
            // Setting the same value twice in a row must not run the change action a second time.
            panel.IsExpanded = true;
            panel.IsExpanded = true;
            panel.IsExpanded = false;
            Assert.Equal(1, panel.Changes);
            Assert.False(panel.IsExpanded);
        }

        [Fact]
        public void LoggerHandsEntriesToMemoryLogHandlerWithinItsBuffer()
        {
            // A buffer of 2 keeps only the last two entries, b and c. Entry d comes after
            // unregistration, so this handler never sees it.
            var handler = new MemoryLogHandler(2);
            Logger.RegisterLogHandler(handler);
            Logger.Add(new LogEntry(typeof(CommonTests), "a"));
            Logger.AddError(new LogEntry(typeof(CommonTests), "b", new InvalidOperationException("broken")));
            Logger.AddDetail(new LogEntry(typeof(CommonTests), "c"));
            Logger.UnregisterLogHandler(handler);
            Logger.Add(new LogEntry(typeof(CommonTests), "d"));

            Assert.Equal(new[] { "b", "c" }, handler.LogEntries.Select(x => x.Message));
            Assert.Equal(LogLevel.Error, handler.LogEntries[0].LogLevel);
            Assert.Contains("broken", handler.LogEntries[0].ExceptionDetails);
            // Consecutive entries carry consecutive indices.
            Assert.Equal(handler.LogEntries[0].Index + 1, handler.LogEntries[1].Index);
        }

        [Fact]
        public void LocalizedStringsComeFromResourcesAndFollowTheCulture()
        {
            var environment = LocalizationEnvironment.CurrentEnvironment;
            // The supported cultures are set first. The localization culture then picks the number
            // format, so de-DE writes 1.5 as 1,5.
            environment.InitializeSupportedCultures([new CultureInfo("de-DE"), new CultureInfo("en-US")]);
            environment.CurrentLocalizationCulture = new CultureInfo("de-DE");
            Assert.Equal("1,5 bar", new LocalizedString(() => "{0} bar", 1.5).ToString());
            Assert.Equal("Yes", LocalizedString.Yes.ToString());
            environment.CurrentLocalizationCulture = new CultureInfo("en-US");
            Assert.Equal("1.5 bar", new LocalizedString(() => "{0} bar", 1.5).ToString());
        }

        [Fact]
        public void StatusReporterJoinsReportsAndKeepsDeveloperMessagesWhenActivated()
        {
            var reporter = new Reporter();
            StatusReporter.Current.Register(reporter);
            // The report gives a registered reporter's name and its report on consecutive lines,
            // separated by CRLF.
            Assert.Contains("gateway\r\n3 interfaces", StatusReporter.Current.Report());
            StatusReporter.Current.UnRegister(reporter);
            Assert.DoesNotContain("gateway", StatusReporter.Current.Report());

            // This message is added while developer messages are off, so it is dropped. Only the
            // node 5 message is kept, with some text before it.
            StatusReporter.Current.AddDeveloperMessage("dropped {0}", 1);
            StatusReporter.Current.DeveloperMessageActivated = true;
            StatusReporter.Current.AddDeveloperMessage("node {0}", 5);
            StatusReporter.Current.DeveloperMessageActivated = false;
            Assert.EndsWith(" node 5", Assert.Single(StatusReporter.Current.DeveloperMessages));
            // Cleared because StatusReporter.Current is shared with the other tests.
            StatusReporter.Current.ClearDeveloperMessage();
        }

        [Fact]
        public void StatusReporterStatusKeepsExceptionsWithBracesAndReportsTimeSpans()
        {
            var status = new StatusReporterStatus();
            // A TimeSpan of 1 h, 2 min, 3 s and 40 ms shows as 01:02:03.040.
            status.Add("uptime", () => (object)new TimeSpan(0, 1, 2, 3, 40));
            status.AddMessageBuffer("errors", 10);
            // The format arguments fill the message. The braces in the exception text stay as they
            // are and are not read as a placeholder.
            status.AddMessage("errors", new InvalidOperationException("unexpected {value}"), "read {0} failed", "0x1018");
            var report = status.GetReportString();
            Assert.Contains("uptime: 01:02:03.040\r\n", report);
            Assert.Contains("read 0x1018 failed", report);
            Assert.Contains("Message: unexpected {value}", report);
        }

        [Fact]
        public void CollectionsResetAndBatchTheirChangeNotifications()
        {
            var items = CollectionFactory.Create<int>();
            // Reset replaces the content, and RemoveRange takes out each listed item: 1 to 4 minus
            // 2 and 4 leaves 1 and 3.
            items.Reset([1, 2, 3, 4]);
            items.RemoveRange([2, 4]);
            Assert.Equal(new[] { 1, 3 }, items);

            var changes = 0;
            var collection = new NotifyChangeCollection<int>([1, 2, 3], () => changes++);
            // Removing all three items under SyncRoot runs the change action once for the batch,
            // not once per item.
            lock (collection.SyncRoot)
                collection.Remove(new[] { 1, 2, 3 });
            Assert.Empty(collection);
            Assert.Equal(1, changes);
        }
    }
}
