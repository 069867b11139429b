/*
 * Shows a placeholder result whose message is filled in with a localized executing text by a
 * background thread started in the constructor, a quarter second after construction.
 */
using System.Threading;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
   public class ExecutingMessageCommandResult : InfoMessageCommandResult
   {
      public ExecutingMessageCommandResult()
         : base(null)
      {
         // The thread is started but never joined, so the constructor returns at once and the
         // message is set later on another thread.
         new Thread(() =>
         {
            // Set the current thread to use the culture set for the environment.
            Thread.CurrentThread.CurrentCulture = LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCulture;
            Thread.CurrentThread.CurrentUICulture = LocalizationEnvironment.CurrentEnvironment.CurrentLocalizationCulture;

            // Until this delay ends the result keeps the null message passed to the base
            // constructor, so the executing text appears only 250 ms after creation.
            Thread.Sleep(250);
            UpdateMessage(new LocalizedString(() => { return Resources.ExecutingMessageCommandResult_ExecutingMessage; }));
         }).Start();
      }
   }
}
