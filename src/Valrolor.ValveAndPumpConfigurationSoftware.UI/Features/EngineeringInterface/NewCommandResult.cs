/*
 * Keeps the command line being typed and replaces its last word with device parameter internal
 * names that start with it, stepping forward or backward through the matches. The first step after
 * a text change builds a sorted, distinct match list and stores the text before the last word.
 * Later steps reuse that list until Message is set to different text, which drops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.EngineeringInterface
{
    /// <summary>
    /// The editable input line of the engineering interface. Tab and Shift+Tab cycle the last word
    /// of the line through the internal names of the device's parameters that start with it.
    /// </summary>
    public class NewCommandResult : CommandResult
    {
        private readonly IDeviceModel _deviceModel;
        private string _message = "";
        private string _linePrefix;
        private List<string> _suggestions;
        private int _suggestionIndex;

        public NewCommandResult(IDeviceModel deviceModel)
        {
            _deviceModel = deviceModel;
        }

        /// <summary>
        /// Setting another text ends the current suggestion cycle.
        /// </summary>
        public string Message
        {
            get => _message;
            set
            {
                if (value != _message)
                {
                    _message = value ?? "";
                    _suggestions = null;
                    OnPropertyChanged(nameof(Message));
                }
            }
        }

        public void ShowNextSuggestion() => showSuggestion(1);

        public void ShowPreviousSuggestion() => showSuggestion(-1);

        private void showSuggestion(int offset)
        {
            if (_suggestions == null)
            {
                int wordStart = _message.LastIndexOf(' ') + 1;
                string word = _message.Substring(wordStart);
                _linePrefix = _message.Substring(0, wordStart);
                _suggestions = (_deviceModel?.DeviceShell?.DeviceParameterList.GetAll() ?? new List<DeviceParameter>())
                               .Select(x => x.InternalName)
                               .Where(x => x != null && x.StartsWith(word, StringComparison.OrdinalIgnoreCase))
                               .Distinct().OrderBy(x => x).ToList();
                // Starting at -1 makes the first forward step land on index 0, and starting at 0
                // makes the first backward step land on the last entry.
                _suggestionIndex = offset > 0 ? -1 : 0;
            }

            // With no matches the text stays as typed and the empty list is kept, so further steps
            // do nothing until the text changes.
            if (!_suggestions.Any())
                return;

            // Adding Count keeps the sum non-negative for a backward step; with 3 matches, index 0
            // and offset -1 give (0 - 1 + 3) % 3 = 2.
            _suggestionIndex = (_suggestionIndex + offset + _suggestions.Count) % _suggestions.Count;
            // This writes the field rather than Message, because the setter would discard the
            // match list.
            _message = _linePrefix + _suggestions[_suggestionIndex];
            OnPropertyChanged(nameof(Message));
        }
    }
}
