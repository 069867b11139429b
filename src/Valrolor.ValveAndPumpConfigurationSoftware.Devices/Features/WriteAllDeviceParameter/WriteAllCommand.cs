/*
 * Collects the results of a command-line command in a collection that is created on first use,
 * adds entries through the same property and formats itself without regard to the provider.
 */
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine;
using System;
using System.Collections.Generic;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.WriteAllDeviceParameter
{
    public class WriteAllCommand : NotifyPropertyChangedItem, ICommandLineCommand
    {

        private IDataCollection<CommandResult> _results;
        public string OriginalCommand { get;}

        /// <summary>
        /// Creates the collection on the first read and keeps it in the field, so every later read
        /// and Add uses that one instance.
        /// </summary>
        public IDataCollection<CommandResult> Results => _results ?? (_results = CollectionFactory.Create<CommandResult>());

        public void Add(CommandResult result)
        {
            Results.Add(result);
        }

        public void Execute(Action completeAction, Action<IList<string>> successAction, Action<IList<string>> failAction, IFormatProvider formatProvider = null)
        {
         
        }

        /// <summary>
        /// The provider is not used.
        /// </summary>
        public string ToString(IFormatProvider formatProvider)
        {
            return ToString();
        }
    }
}
