/*
 * Code-behind for the settings window, whose data context is the MainViewModel. Enter in the
 * password box runs the main view model's user level command with the typed password, and the
 * reset button runs it with a fixed value; both then clear the box. The update frequency box
 * accepts only whole numbers up to 365. Enter in the gRPC password box substitutes a default for
 * short text before committing it. Closing the window saves the shared application settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Valrolor.Windows;
using Valrolor.Common;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.Message;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ApplicationSettings
{
    /// <summary>
    /// Interaction logic for ApplicationSettingsWindow.xaml
    /// </summary>
    public partial class ApplicationSettingsWindow : ValrolorWindow
    {
        #region Public Methods & Constructors
        public ApplicationSettingsWindow(MainViewModel mainViewModel) 
        {
            InitializeComponent();

            DataContext = mainViewModel;
        }
        #endregion

        #region Private Methods
        private void UserLevelPasswordBox_KeyDown(object sender, KeyEventArgs args)
        {
            // The password box is cleared right after the command runs, so the typed password does
            // not stay in the control.
            if(args.Key == Key.Enter || args.Key == Key.Return)
            {
                ((MainViewModel)DataContext).ChangeUserLevelCommand.Execute(UserLevelPasswordBox.Password);
                UserLevelPasswordBox.Password = "";
            }
        }

        private void ResetButton_Click(object sender, RoutedEventArgs args)
        {
            ((MainViewModel)DataContext).ChangeUserLevelCommand.Execute("Invalid");
            UserLevelPasswordBox.Password = "";
        }

        private void UpdateFrequencyTextBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            // Builds the text as it would read after this input: the selected range is removed and
            // the new text is inserted at the caret. Example: with "36" and the caret at the end,
            // typing "5" gives "365", which is accepted, while "6" gives "366", which is rejected.
            // Text that does not parse as an unsigned integer is also rejected.
            bool validInput = UInt32.TryParse(textbox.Text.Remove(textbox.SelectionStart, textbox.SelectionLength).Insert(textbox.SelectionStart, e.Text),
                                              out UInt32 result);
            if (validInput)
            {
                if (result > 365 || result < 0)
                {
                    validInput = false;
                }
            }
            else
            {
                validInput = false;
            }
            // Marking the event handled stops the character from reaching the box.
            e.Handled = !validInput;
        }

        private void UpdateFrequencyTextBox_OnKeyDown(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.Enter || args.Key == Key.Return)
            {
                // Enter pushes the current text to the bound source straight away instead of
                // waiting for the binding's normal update trigger.
                BindingExpression binding = UpdateFrequencyTextBox.GetBindingExpression(TextBox.TextProperty);
                if (binding != null)
                {
                    binding.UpdateSource();
                }
            }
        }

        private void GrpcPasswordTextBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            textbox.Text.Insert(textbox.SelectionStart, e.Text);
            bool validInput = true;

            e.Handled = !validInput;
        }
        
        private void GrpcPasswordTextBox_OnKeyDown(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.Enter || args.Key == Key.Return)
            {
                BindingExpression binding = GrpcPasswordTextBox.GetBindingExpression(TextBox.TextProperty);

                // Empty text, a single space or anything shorter than three characters is replaced
                // with a fixed default. This happens before UpdateSource so that the default is
                // the value committed.
                if (string.IsNullOrEmpty(GrpcPasswordTextBox.Text) || GrpcPasswordTextBox.Text.Equals(" ") || GrpcPasswordTextBox.Text.Length < 3)
                {
                    GrpcPasswordTextBox.Text = "<DEFAULT_GRPC_PASSWORD>";
                }

                if (binding != null)
                {
                    binding.UpdateSource();
                }
            }
        }

        private void ValrolorWindow_Closed(object sender, EventArgs e)
        {
            // Writes the shared application settings when the window closes, so changes made in
            // the dialog are kept.
            Valrolor.Common.ApplicationSettings.Save();
        }
        #endregion
    }
}
