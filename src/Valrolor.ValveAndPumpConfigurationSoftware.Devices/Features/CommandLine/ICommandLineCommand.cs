/*
 * A command-line command keeps its original text, collects CommandResult entries in Results, and
 * runs through Execute with completion, success and failure callbacks, the last two taking string
 * lists.
 */
using System;
using System.Collections.Generic;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    public interface ICommandLineCommand
    {
        string OriginalCommand { get; }

        IDataCollection<CommandResult> Results { get; }

        void Execute(Action completeAction, Action<IList<string>> successAction, Action<IList<string>> failAction, IFormatProvider formatProvider = null);

        string ToString(IFormatProvider formatProvider);
    }
}
