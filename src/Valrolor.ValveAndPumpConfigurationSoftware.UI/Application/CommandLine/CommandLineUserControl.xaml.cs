/*
 * Code-behind for a WPF list of command-line commands: it registers three dependency properties
 * and builds two clipboard commands over the list's selected items. Changing ScrollToBottomMarker
 * moves the list's current item to the last entry and scrolls that entry into view. WPF only runs
 * the change callback when the value differs, so each scroll request needs a new marker value.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.CommandLine
{

    public partial class CommandLineUserControl
    {
        public static readonly DependencyProperty AutoScrollToBottomProperty =
            DependencyProperty.Register(nameof(AutoScrollToBottom), typeof(bool), typeof(CommandLineUserControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowCanMessagesProperty =
            DependencyProperty.Register(nameof(ShowCanMessages), typeof(bool), typeof(CommandLineUserControl), new PropertyMetadata(true));

        /// <summary>
        /// The integer has no meaning of its own; it starts at 0 and only its changes matter.
        /// </summary>
        public static readonly DependencyProperty ScrollToBottomMarkerProperty =
            DependencyProperty.Register(nameof(ScrollToBottomMarker), typeof(int), typeof(CommandLineUserControl), new PropertyMetadata(0, (s, a) =>
            {
                // Any exception thrown here, such as from the cast of Items to CollectionView, is
                // discarded.
                try
                {
                    if (s is CommandLineUserControl control)
                    {
                        ((CollectionView)control.ListView.Items).MoveCurrentToLast();

                        // On an empty list this is null.
                        var last = control.ListView.Items.OfType<object>().LastOrDefault();
                        control.ListView.ScrollIntoView(last);
                    }
                }
                catch
                {
                    // ignored
                }
            }));
 
        public CommandLineUserControl()
        {
            InitializeComponent();

            CopyCommand = new DelegateCommand(() =>
            {
                var text = "";

                // Selected commands are taken in list order, not in the order they were selected,
                // and their Results are flattened into one sequence.
                foreach (var command in ListView.Items.OfType<ICommandLineCommand>().Where(x => ListView.SelectedItems.Contains(x)).SelectMany(x => x.Results))
                {
                    // Each result's text ends in CRLF, so an empty selection puts an empty string
                    // on the clipboard.
                    text += command + "\r\n";
                }

                Clipboard.SetText(text);
            });

            CopyExecutionsCommand = new DelegateCommand(() =>
            {
                var text = "";

                foreach (var command in ListView.Items.OfType<ICommandLineCommand>().Where(x => ListView.SelectedItems.Contains(x)).SelectMany(x => x.Results).OfType<ExecutionMessageCommandResult>())
                {
                    // Only execution messages are copied, each with its first two characters
                    // dropped.
                    text += command.ToString().Substring(2) + "\r\n";
                }

                Clipboard.SetText(text);
            });
        }

        public bool AutoScrollToBottom
        {
            get => (bool) GetValue(AutoScrollToBottomProperty);
            set => SetValue(AutoScrollToBottomProperty, value);
        }

        public bool ShowCanMessages
        {
            get => (bool) GetValue(ShowCanMessagesProperty);
            set => SetValue(ShowCanMessagesProperty, value);
        }

        public int ScrollToBottomMarker
        {
            get => (int) GetValue(ScrollToBottomMarkerProperty);
            set => SetValue(ScrollToBottomMarkerProperty, value);
        }

        public DelegateCommand CopyCommand { get; }

        public DelegateCommand CopyExecutionsCommand { get; }
    }
}
