/*
 * Hosts the save-changes prompt with a new SaveChangesViewModel, whose cancel command sets
 * IsCancelPressed for callers.
 */
using System.Windows;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.SaveChanges
{
    public partial class SaveChangesWindow : ValrolorWindow
	{
        public SaveChangesWindow()
		{
			InitializeComponent();

            DataContext = new SaveChangesViewModel();
		}

        public bool IsCancelPressed { get; set; }
	}
}
