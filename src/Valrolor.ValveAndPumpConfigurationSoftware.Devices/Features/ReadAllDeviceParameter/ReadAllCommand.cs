using System;
using System.Collections.Generic;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ReadAllDeviceParameter
{
   /// <summary>
   /// Command-line command that only gathers CommandResult items; Execute does nothing.
   /// </summary>
   public class ReadAllCommand : Valrolor.Common.NotifyPropertyChangedItem, ICommandLineCommand
   {
      /// <summary>
      /// Gets the original command
      /// </summary>
      public string OriginalCommand { get; }

      private Valrolor.Common.IDataCollection<Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.CommandResult> _results;

      public Valrolor.Common.IDataCollection<Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.CommandResult> Results
      {
         get
         {
            // Created lazily on first access, so Results is never null.
            return this._results ?? (this._results = Valrolor.Common.CollectionFactory.Create<Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.CommandResult>());
         }
      }

      #region Methods
      /// <summary>
      /// Add item to the Results list
      /// </summary>
      /// <param name="result">The result to add</param>
      public void Add(Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.CommandResult result)
      {
         this.Results.Add(result);
      }

      /// <inheritdoc/>
      public void Execute(Action completeAction, Action<IList<string>> successAction, Action<IList<string>> failAction, IFormatProvider formatProvider = null)
      {
      }

      /// <summary>
      /// Return a culture specific string representation of this command. 
      /// </summary>
      /// <param name="formatProvider">Determine the culture </param>
      /// <returns>The culture specific string representation of this object</returns>
      public string ToString(IFormatProvider formatProvider)
      {
         // The format provider is ignored, so this gives the same text as ToString().
         return ToString();
      }
      #endregion Methods
   }
}
