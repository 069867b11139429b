/*
 * Attached properties that keep a TextBox's text matching a regular expression. Setting
 * RegularExpression to a non-empty pattern hooks key, text-input, paste and text-changed handlers.
 * Each handler builds the text the box would hold after the edit and cancels the edit when
 * Regex.IsMatch fails. IsMatch succeeds on any matching substring, so the pattern \d+ accepts "a1"
 * unless it is anchored as ^\d+$. PasteTrimString is a second pattern whose matches are removed
 * from pasted text: the paste handler validates the trimmed text and sets the private
 * PasteWithTrim flag, and the next TextChanged strips the matches from the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace Valrolor.Windows.Services
{
    public class RegularExpressionTextBoxService : DependencyObject
    {
        /// <summary>
        /// Only this property has a change callback, and that callback is what attaches and
        /// detaches all the handlers.
        /// </summary>
        public static readonly DependencyProperty RegularExpressionProperty = DependencyProperty.RegisterAttached
                                                                              (
                                                                                "RegularExpression",
                                                                                typeof(string),
                                                                                typeof(RegularExpressionTextBoxService),
                                                                                new PropertyMetadata(null, handleRegularExpressionChanged)
                                                                              );

        /// <summary>
        /// Read only when a paste happens and on the TextChanged that follows, so changing it needs
        /// no rehooking.
        /// </summary>
        public static readonly DependencyProperty PasteTrimStringProperty = DependencyProperty.RegisterAttached
                                                                            (
                                                                              "PasteTrimString",
                                                                              typeof(string),
                                                                              typeof(RegularExpressionTextBoxService),
                                                                              new PropertyMetadata(null)
                                                                            );

        /// <summary>
        /// A one-shot flag on the TextBox: the paste handler sets it, and the next TextChanged
        /// reads it and clears it.
        /// </summary>
        private static readonly DependencyProperty PasteWithTrimProperty = DependencyProperty.RegisterAttached
                                                                           (
                                                                             "PasteWithTrim",
                                                                             typeof(bool),
                                                                             typeof(RegularExpressionTextBoxService),
                                                                             new PropertyMetadata(false)
                                                                           );

        public static string GetRegularExpression(DependencyObject obj)
        {
            return ((string )(obj.GetValue(RegularExpressionProperty)));
        }

        public static void SetRegularExpression(DependencyObject obj, string value)
        {
            obj.SetValue(RegularExpressionProperty, value);
        }

        public static string GetPasteTrimString(DependencyObject obj)
        {
            return ((string )(obj.GetValue(PasteTrimStringProperty)));
        }

        public static void SetPasteTrimString(DependencyObject obj, string value)
        {
            obj.SetValue(PasteTrimStringProperty, value);
        }

        private static bool GetPasteWithTrim(DependencyObject obj)
        {
            return ((bool )(obj.GetValue(PasteWithTrimProperty)));
        }

        private static void SetPasteWithTrim(DependencyObject obj, bool value)
        {
            obj.SetValue(PasteWithTrimProperty, value);
        }

        
        /// <summary>
        /// Non-TextBox targets are ignored. A null or empty pattern leaves no handlers attached.
        /// </summary>
        private static void handleRegularExpressionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is TextBox)
            {
                if (!string.IsNullOrEmpty(args.OldValue as string))
                {
                    // Detaching before attaching means a change from one pattern to another leaves
                    // exactly one subscription to each event.
                    DataObject.RemovePastingHandler(sender, textbox_Paste);
                    ((TextBox )(sender)).PreviewTextInput -= textbox_PreviewTextInput;
                    ((TextBox )(sender)).PreviewKeyDown -= textbox_PreviewKeyDown;
                    ((TextBox )(sender)).TextChanged -= textbox_TextChanged;
                }
                
                if (!string.IsNullOrEmpty(args.NewValue as string))
                {
                    ((TextBox )(sender)).TextChanged += textbox_TextChanged;
                    ((TextBox )(sender)).PreviewKeyDown += textbox_PreviewKeyDown;
                    ((TextBox )(sender)).PreviewTextInput += textbox_PreviewTextInput;
                    DataObject.AddPastingHandler(sender, textbox_Paste);
                }
            }
        }
        
        
        /// <summary>
        /// Checks Delete, Backspace and Space here, computing the text that would result and
        /// marking the key handled when that text fails the pattern. Other keys pass through.
        /// </summary>
        private static void textbox_PreviewKeyDown(object sender, KeyEventArgs args)
        {
            TextBox textbox = ((TextBox )(sender));
            // With a selection, Delete and Backspace remove it and Space replaces it. For example,
            // with "12345" and a selection starting at 1 with length 2, pre is "1" and post is
            // "45", and Delete is checked against "145".
            if ((textbox.SelectionLength > 0))
            {
                string preSelectionText = textbox.Text.Substring(0, textbox.SelectionStart);
                string postSelectionText = textbox.Text.Substring((textbox.SelectionStart + textbox.SelectionLength));
                
                if (((args.Key == Key.Delete) 
                                || (args.Key == Key.Back)))
                {
                    args.Handled =  !(isTextValid((preSelectionText + postSelectionText), GetRegularExpression(textbox)));
                    return;
                }
                
                if ((args.Key == Key.Space))
                {
                    args.Handled =  !(isTextValid((preSelectionText + " " + postSelectionText), GetRegularExpression(textbox)));
                    return;
                }
                
                // Other keys pass through unchecked while text is selected.
                return;
            }
            
            string preCaretText = textbox.Text.Substring(0, textbox.CaretIndex);
            string postCaretText = textbox.Text.Substring(textbox.CaretIndex);
            // Delete at the end of the text changes nothing, so it is not checked. For "123" with
            // the caret at 1, the text checked is "13".
            if (((args.Key == Key.Delete) 
                            && (textbox.CaretIndex < textbox.Text.Length)))
            {
                args.Handled =  !(isTextValid((preCaretText + postCaretText.Substring(1)), GetRegularExpression(textbox)));
                return;
            }
            
            // Backspace at index 0 changes nothing, so it is not checked. For "123" with the caret
            // at 2, the text checked is "13".
            if (((args.Key == Key.Back) 
                        && (textbox.CaretIndex > 0)))
            {
                args.Handled =  !(isTextValid((preCaretText.Substring(0, (preCaretText.Length - 1)) + postCaretText), GetRegularExpression(textbox)));
                return;
            }
            
            if ((args.Key == Key.Space))
            {
                args.Handled =  !(isTextValid((preCaretText + " " + postCaretText), GetRegularExpression(textbox)));
            }
        }

        private static void textbox_PreviewTextInput(object sender, TextCompositionEventArgs args)
        {
            TextBox textbox = ((TextBox )(sender));
            // Input is spliced in at the caret and replaces SelectionLength characters after it.
            // For example, "123" with the caret at 2 and no selection gives "12a3" when "a" is
            // typed.
            string proposedTextBuffer = textbox.Text.Substring(0, textbox.CaretIndex) + args.Text + textbox.Text.Substring(textbox.CaretIndex + textbox.SelectionLength);
            args.Handled =  !(isTextValid(proposedTextBuffer, GetRegularExpression(textbox)));
        }

        /// <summary>
        /// Non-text data always cancels the paste. The whole box text after pasting is validated,
        /// with the pasted text replacing the selection. When PasteTrimString is set, matches of it are removed
        /// before validating. The flag then tells TextChanged to strip them from the box too, since
        /// the pasted data object is not altered here.
        /// </summary>
        private static void textbox_Paste(object sender, DataObjectPastingEventArgs args)
        {
            if (!args.DataObject.GetDataPresent(DataFormats.Text))
            {
                args.CancelCommand();
                return;
            }
            
            // Convert.ToString turns a null payload into an empty string.
            string pastingText = Convert.ToString(args.DataObject.GetData(DataFormats.Text));
            TextBox pasteTarget = ((TextBox )(sender));
            // The pasted text replaces the selection. For example, pasting "99" into "1234" with a
            // selection starting at 1 with length 2 gives "1994".
            pastingText = pasteTarget.Text.Substring(0, pasteTarget.SelectionStart) + pastingText + pasteTarget.Text.Substring(pasteTarget.SelectionStart + pasteTarget.SelectionLength);
            string trimString = GetPasteTrimString((sender as DependencyObject));
            if (!string.IsNullOrEmpty(trimString))
            {
                // The trim string is a regex pattern, not a literal. With \s, "12 34" becomes
                // "1234".
                pastingText = Regex.Replace(pastingText, trimString, "");
                SetPasteWithTrim((sender as DependencyObject), true);
            }
            if (!isTextValid(pastingText, GetRegularExpression((sender as DependencyObject))))
            {
                args.CancelCommand();
            }
        }
        
        private static void textbox_TextChanged(object sender, TextChangedEventArgs args)
        {
            TextBox textBox = (sender as TextBox);
            if ((textBox != null))
            {
                bool pasteWithTrimValue = GetPasteWithTrim((sender as DependencyObject));
                // Clearing the flag first matters: the Text assignment below raises TextChanged
                // again, and that second call must find the flag false and do nothing.
                SetPasteWithTrim((sender as DependencyObject), false);
                if (pasteWithTrimValue)
                {
                    string trimString = GetPasteTrimString((sender as DependencyObject));
                    if (!string.IsNullOrEmpty(trimString))
                    {
                        string pastedText = textBox.Text;
                        // Text is only reassigned when there is something to strip, which avoids
                        // an extra change.
                        if (Regex.IsMatch(pastedText, trimString))
                        {
                            textBox.Text = Regex.Replace(pastedText, trimString, "");
                            // Reassigning Text resets the caret, so it is moved to the end of the
                            // trimmed text.
                            textBox.CaretIndex = textBox.Text.Length;
                        }
                    }
                }
            }
        }

        private static bool isTextValid(string text, string regularExpression)
        {
            // A new Regex is built on every check. The result is true when any part of the text
            // matches.
            return new Regex(regularExpression).IsMatch(text);
        }
    }
}
