using System;
using System.Threading;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Commits text edits to the device parameter. It keeps the last entered text for about a
    /// second so an error display can restore it.
    /// </summary>
    public class TextValueNotationViewModel : ValueNotationViewModel
    {
        private string _editText;
        private string _commitEditText;
        /// <summary>
        /// Static, so it is shared by every instance: only the most recently edited one can
        /// restore.
        /// </summary>
        private static TextValueNotationViewModel _lastCommitControl;

        public TextValueNotationViewModel(IValueNotation valueNotation)
        {
            ValueNotation = valueNotation;
        }

        public string EditText
        {
            get { return _editText; }
            set
            {
                // The raw input is stored before committing, so after a failed commit the field
                // keeps the user's text.
                _editText = value;

                // übernommenen Wert dem Error-Dialog asuhändigen, damit nicht der alte angezeigt wird, wenn nach 
                // dem Fehler in den Error-Modus gewechselt wird.
                _commitEditText = value;
                _lastCommitControl = this;
                // Opens a one-second window in which RestoreCommitValue may act; after that both
                // fields are cleared.
                new Thread(new ThreadStart(() => { Thread.Sleep(1000); _commitEditText = null; _lastCommitControl = null; })).Start();

                try
                {
                    // Both parsing and committing can throw. Either way the catch hands the
                    // exception to ErrorAction and the normalized text below is skipped.
                    Commit(ValueNotation.DeviceParameter, ValueNotation.ParseString(value));

                    // Nach dem Senden wird der Text im EditField dem gesendeten Wert angepasst (ggf. vorhandene ungültige Zeichen werden entfernt)
                    _editText = ValueNotation.ConvertToString(ValueNotation.DeviceParameter.ObjectValue, false, null, false);
                    OnPropertyChanged<TextValueNotationViewModel>(x => x.EditText);
                }
                catch (Exception e)
                {
                    // Von extern kommende Ausnahmen sollen im GUI angezeigt werden und den GUI-Thread nicht abstürzen lassen
                    new Thread(new ThreadStart(() => { ErrorAction?.Invoke(e); })).Start();
                }
            }
        }

        public IValueNotation ValueNotation { get; private set; }

        internal sealed override void Update(bool raisePropertyChangedEvent)
        {
            // Refreshes from the device value. Reload passes false, so bound views are not
            // notified there.
            _editText = ValueNotation.ConvertToString(ValueNotation.DeviceParameter.ObjectValue, false, null, false);
            if (raisePropertyChangedEvent)
            {
                OnPropertyChanged<TextValueNotationViewModel>(x => x.EditText);
            }
        }

        internal override void Reload()
        {
            ValueNotation.DeviceParameter.DeviceShell.Read(ValueNotation.DeviceParameter, true, true, true, x =>
            {
                Update(false);
            }, null, null, null);
        }

        internal void RestoreCommitValue()
        {
            // Restores only the instance that made the last commit, and only while the one-second
            // window is open.
            if (_commitEditText != null && _lastCommitControl == this)
            {
                _editText = _commitEditText;
                OnPropertyChanged<TextValueNotationViewModel>(x => x.EditText);
            }
        }

    }
}
