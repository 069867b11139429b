/*
 * Code-behind for a command-line style view that keeps keyboard focus on the view model's current
 * command text box, inserts dropped files as text at the caret, and sends Ctrl+C to a copy
 * command. The view model is read from DataContext on each access. NewCommandTextBox_Loaded
 * records the loaded box as CurrentTextBox, and the mouse and visibility handlers then move focus
 * back to it.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valrolor.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.CommandLine;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.EngineeringInterface
{
    /// <summary>
    /// Interaction logic for EngineeringInterfaceContentUserControl.xaml
    /// </summary>
    public partial class EngineeringInterfaceContentUserControl : UserControl
    {
        #region Properties

        /// <summary>
        /// Yields null when DataContext is not an EngineeringInterfaceViewModel, which is why most
        /// callers use null-conditional access.
        /// </summary>
        private EngineeringInterfaceViewModel ViewModel { get { return DataContext as EngineeringInterfaceViewModel; } }

        #endregion Properties

        public EngineeringInterfaceContentUserControl()
        {
            InitializeComponent();

            // A preview event is raised before child elements handle the click, so any left click
            // inside the control sends focus back to the command box.
            PreviewMouseLeftButtonDown += (s, a) => ViewModel?.CurrentTextBox?.Focus();

            // Focus is restored each time the control becomes visible again.
            IsVisibleChanged += (s, a) =>
            {
                if (IsVisible)
                {
                    ViewModel?.CurrentTextBox?.Focus();
                }
            };
        }

        private void NewCommandTextBox_Loaded(object sender, RoutedEventArgs args)
        {
            // Every newly loaded command box replaces the previous one as the focus target used by
            // the other handlers.
            ViewModel.CurrentTextBox = sender as TextBox;

            (sender as TextBox).Focus();
        }

        private void TextBox_PreviewDragEnter(object sender, DragEventArgs args)
        {
            // The drag is accepted as a copy only when it carries at least one file path;
            // otherwise the event stays unhandled and the text box keeps its default drag
            // behaviour.
            if (args.Data.GetDataPresent(DataFormats.FileDrop) == true && (args.Data.GetData(DataFormats.FileDrop) as string[]).Any())
            {
                args.Effects = DragDropEffects.Copy;
                args.Handled = true;
            }
        }

        private void TextBox_Drop(object sender, DragEventArgs args)
        {
            if (args.Data.GetDataPresent(DataFormats.FileDrop) == true)
            {
                // Files are read synchronously and joined with CRLF, e.g. "a" and "b" give
                // "a\r\nb". A drop that cannot be read, such as a folder or a locked file, is ignored.
                string inputString;
                try
                {
                    inputString = string.Join("\r\n", (args.Data.GetData(DataFormats.FileDrop) as string[]).Select(x => File.ReadAllText(x)));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    return;
                }

                TextBox textBox = (sender as TextBox);

                // The caret is read before Text is replaced because assigning Text moves the
                // caret. For example, with text "ab", caret 1 and dropped text "X", the result is
                // "aXb" with the caret at 2.
                int caretIndex = textBox.CaretIndex;

                textBox.Text = textBox.Text.Insert(caretIndex, inputString);

                textBox.CaretIndex = caretIndex + inputString.Length;

                // The worker sleeps for one second off the UI thread. Its completion handler runs
                // on the UI thread and then refocuses the text box.
                using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += (s, a) =>
                    {
                        System.Threading.Thread.Sleep(1000);
                    };

                    backgroundWorker.RunWorkerCompleted += (s, a) =>
                    {
                        // A box that was unloaded during the delay is not focused.
                        if (textBox != null && textBox.IsLoaded == true)
                        {
                            textBox.Focus();
                        }
                    };

                    backgroundWorker.RunWorkerAsync();
                }
            }
        }

        private void CommandLineUserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            ViewModel?.CurrentTextBox?.Focus();
        }

        private void TextBox_PreviewKeyUp(object sender, KeyEventArgs args)
        {
            // Ctrl+C is detected on key release and runs the static copy-executions command with
            // no parameter.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && args.Key == Key.C)
            {
                CommandLineUserControl.CopyExecutionsCommand.Execute(null);
            }
        }
    }
}
