/*
 * Holds the one culture the application localizes to, chosen from a list of supported cultures.
 * InitializeSupportedCultures replaces that list and, if the current culture is no longer in it,
 * switches to the first entry. Setting CurrentLocalizationCulture also sets the calling thread's
 * culture and UI culture, then raises CurrentLocalizationCultureChanged and a property change
 * notification. The constructor starts with the calling thread's culture as the only supported one
 * and selects it.
 */
using System.Collections.ObjectModel;
using System.Globalization;

namespace Valrolor.Common
{
    public class LocalizationEnvironment : NotifyPropertyChangedItem
    {
        private static readonly LocalizationEnvironment _currentEnvironment = new LocalizationEnvironment();
        private CultureInfo? _currentLocalizationCulture;
        private readonly IList<CultureInfo> _supportedCultures;
        private ReadOnlyCollection<CultureInfo>? _supportedCulturesReference;
        private EventHandler? _currentLocalizationCultureChanged;

        private LocalizationEnvironment()
        {
            _supportedCultures = new List<CultureInfo>();

            InitializeSupportedCultures([Thread.CurrentThread.CurrentCulture]);
        }

        public static LocalizationEnvironment CurrentEnvironment
        {
            get { return _currentEnvironment; }
        }

        public event EventHandler? CurrentLocalizationCultureChanged
        {
            add { _currentLocalizationCultureChanged += value; }
            remove { _currentLocalizationCultureChanged -= value; }
        }

        public ReadOnlyCollection<CultureInfo> SupportedCultures
        {
            // Lazily wraps the live list, so the returned view reflects later
            // InitializeSupportedCultures calls.
            get { return _supportedCulturesReference ?? (_supportedCulturesReference = new ReadOnlyCollection<CultureInfo>(_supportedCultures)); }
        }

        public CultureInfo? CurrentLocalizationCulture
        {
            get
            {
                return _currentLocalizationCulture;
            }
            set
            {
                // A value equal to the current one, or not in SupportedCultures, is ignored
                // without raising any event.
                if (!object.Equals(value, _currentLocalizationCulture) && SupportedCultures.Contains(value!))
                {
                    _currentLocalizationCulture = value;

                    // Only the thread that sets the property has its cultures changed.
                    Thread.CurrentThread.CurrentCulture = value!;
                    Thread.CurrentThread.CurrentUICulture = value!;

                    onCurrentLocalizationCultureChanged();

                    this.OnPropertyChanged<LocalizationEnvironment>(x => x.CurrentLocalizationCulture);
                }
            }
        }

        public void InitializeSupportedCultures(IList<CultureInfo>? supportedCultures)
        {
            if (supportedCultures is null)
            {
                return;
            }

            _supportedCultures.Clear();
            // Duplicates are dropped while first-occurrence order is kept, which decides which
            // culture First picks below.
            supportedCultures.Distinct().ToList().ForEach(_supportedCultures.Add);

            if (supportedCultures.Count == 0)
            {
                // An empty input falls back to the calling thread's current culture, so the list
                // is never left empty.
                _supportedCultures.Add(Thread.CurrentThread.CurrentCulture);
            }

            if (!_supportedCultures.Contains(_currentLocalizationCulture!))
            {
                // Switching goes through the property setter, so thread cultures, the change event
                // and the notification all follow.
                CurrentLocalizationCulture = _supportedCultures.First();
            }
        }

        private void onCurrentLocalizationCultureChanged()
        {
            if (_currentLocalizationCultureChanged is not null)
            {
                _currentLocalizationCultureChanged(this, EventArgs.Empty);
            }
        }
    }
}
