/*
 * Holds console results supplied from outside. Add appends entries to Results, and Execute does
 * nothing, so the command only carries messages that other code puts into it.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    using System;
    using System.Collections.Generic;

    using Valrolor.Common;

    public class MessageCommand : NotifyPropertyChangedItem, ICommandLineCommand
    {
        private IDataCollection<CommandResult> _results;

        public string OriginalCommand { get; }

        /// <summary>
        /// Created lazily on first access, so Add works without setup.
        /// </summary>
        public IDataCollection<CommandResult> Results => this._results ?? (this._results = CollectionFactory.Create<CommandResult>());

        public void Add(CommandResult result)
        {
            this.Results.Add(result);
        }

        #region ICommandLineCommand

        public void Execute(Action completeAction, Action<IList<string>> successAction, Action<IList<string>> failAction, IFormatProvider formatProvider = null)
        {
        }

        /// <summary>
        /// Falls back to the parameterless object ToString.
        /// </summary>
        public string ToString(IFormatProvider formatProvider)
        {
            return this.ToString();
        }

        #endregion
    }
}
