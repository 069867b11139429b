/*
 * View model for the field bus interface list whose one piece of logic is a static command, shared
 * by all instances, that opens an instruction document taken from the resources. A Win32Exception
 * from the launch, such as for a missing file, is swallowed so the command simply does nothing.
 */
using Valrolor.Common;
using Valrolor.FieldBusCommunication;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.FieldBusInterfaceList.Properties;
using Valrolor.Windows;
using System.Diagnostics;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.FieldBusInterfaceList
{
    /// <summary>
    /// The view model for the field bus interface list.
    /// </summary>
    public class FieldBusInterfaceListViewModel
        :
        ViewModelBase
    {
        public FieldBusInterfaceListViewModel()
        {

        }

        public static DelegateCommand ShowNoIxxatHelpCommand { get; private set; }

        /// <summary>
        /// Runs once before the type is first used, so the command exists before any binding reads
        /// it.
        /// </summary>
        static FieldBusInterfaceListViewModel()
        {
            ShowNoIxxatHelpCommand = new DelegateCommand(() => 
            {
                var fileName = Properties.Resources.NoIxxatHelpWindow_ApplicationInstructionFilePathPdf;
                try
                {
                    // UseShellExecute lets the system open the document with its associated
                    // program instead of treating the path as an executable.
                    Process.Start(new ProcessStartInfo(fileName)
                    {
                        UseShellExecute = true
                    });
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // The instruction file may not be present; there is nothing to open.
                }
            });          
        }
    }
}
