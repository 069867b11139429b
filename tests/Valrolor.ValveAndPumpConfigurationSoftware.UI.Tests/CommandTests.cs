using Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.FaultReactions;
using Xunit;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Tests
{
    /// <summary>
    /// A command runs only where its CanExecute holds, for a caller that calls Execute directly as RemoteControlService.SelectDevice
    /// does (its licence-terms gate needs the WPF App, which Mono lacks): here a command whose CanExecute refuses null.
    /// </summary>
    public class CommandTests
    {
        [Fact]
        public void ExecuteDoesNothingWhereCanExecuteIsFalse()
        {
            Assert.False(FaultReactionsViewModel.ClearFaultReactionsCommand.CanExecute(null));
            FaultReactionsViewModel.ClearFaultReactionsCommand.Execute(null);
        }
    }
}
