/*
 * Builds a read-only info sheet for one device parameter inside a RichTextBox, from a
 * multi-binding that supplies the parameter and the target box. Convert creates a single
 * bold-label paragraph. Most values are live one-way bindings to the parameter, so the text
 * follows later property changes. The four attribute rows are copied once as plain text. Rows for
 * fieldbus addresses, string length and a mapped parameter appear only when the parameter's shell,
 * type or value notations call for them. SetTextBinding and SetValueBinding wrap the binding setup
 * so each Run can be added inline, and a mapped-parameter row also gets a nested toggle button.
 */
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Converter;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;
using Valrolor.Windows.Converter;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

using Properties = Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls.Properties;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// Works only in one direction: it fills the RichTextBox as a side effect and hands back a
    /// throwaway token instead of a real target value.
    /// </summary>
    public class DeviceParameterInfoFlowBoxConverter : IMultiValueConverter
    {
        #region [ IMultiValueConverter Members ]

        /// <summary>
        /// Expects the parameter in values[0] and the RichTextBox in values[1]; any other shape, or
        /// fewer than two values, returns null and leaves the box untouched.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fixed line height for the paragraph, so label rows and the embedded toggle button
            // share one line pitch.
            const double curInlineLineHeight = 18;

            if (values.Length >= 2)
            {
                if (values[0] is DeviceParameter deviceParameter)
                {
                    if (values[1] is RichTextBox richTextBox)
                    {
                        // A new document replaces the old one on every conversion, so rows from a
                        // previous parameter never linger.
                        FlowDocument flowDocument = new FlowDocument();

                        Paragraph paragraph = new Paragraph { LineHeight = curInlineLineHeight };
                        // Each label is a trimmed resource string plus one space, shown bold,
                        // followed by its value Run and a LineBreak; the later rows follow the
                        // same pattern.
                        paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_InternalNameLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                        paragraph.Inlines.Add(SetTextBinding(new Run(), deviceParameter, "InternalName"));
                        paragraph.Inlines.Add(new LineBreak());

                        paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_IndexSubIndexLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                        paragraph.Inlines.Add(SetTextBinding(new Run(), deviceParameter, "AllCanOpenAddressesString"));
                        paragraph.Inlines.Add(new LineBreak());

                        // The shell is cast with "as", so a shell of another type or a null shell
                        // skips both the Profinet and Sercos rows.
                        if ((deviceParameter.DeviceShell as DeviceShell)?.DeviceFieldbusOdiProtocol == FieldbusOdiProtocolType.ProfinetOdi)
                        {
                            paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_SlotIndexLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                            paragraph.Inlines.Add(SetTextBinding(new Run(), deviceParameter, "AllProfibusAddressesString"));
                            paragraph.Inlines.Add(new LineBreak());
                        }

                        // Sercos parameters get three rows: all addresses, then the Attr and
                        // Protocols members of SercosAddress, bound by dotted paths.
                        if ((deviceParameter.DeviceShell as DeviceShell)?.DeviceFieldbusOdiProtocol == FieldbusOdiProtocolType.SercosOdi)
                        {
                            paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_IdnLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                            paragraph.Inlines.Add(SetTextBinding(new Run(), deviceParameter, "AllSercosAddressesString"));
                            paragraph.Inlines.Add(new LineBreak());

                            paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_AttrLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                            paragraph.Inlines.Add(SetTextBinding(new Run(), deviceParameter, "SercosAddress.Attr"));
                            paragraph.Inlines.Add(new LineBreak());

                            paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_PclLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                            paragraph.Inlines.Add(SetTextBinding(new Run(), deviceParameter, "SercosAddress.Protocols"));
                            paragraph.Inlines.Add(new LineBreak());
                        }

                        paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_ParameterNameLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                        paragraph.Inlines.Add(SetTextBinding(new Run(), deviceParameter, "ParameterName"));
                        paragraph.Inlines.Add(new LineBreak());

                        paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_DataTypeLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                        paragraph.Inlines.Add(SetTextBinding(new Run(), deviceParameter, "DataTypeString"));
                        paragraph.Inlines.Add(new LineBreak());

                        // The length row appears only for string parameters whose MaxLength is
                        // set; it reads as current length over maximum, e.g. a five-character
                        // value with MaxLength 32 shows "5/32".
                        if (deviceParameter is StringDeviceParameter stringDeviceParameter)
                        {
                            if (stringDeviceParameter.MaxLength is not null)
                            {
                                paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_StringLengthLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                                paragraph.Inlines.Add(SetTextBinding(new Run(), deviceParameter, "Value.Length"));
                                paragraph.Inlines.Add(new Run("/"));
                                paragraph.Inlines.Add(SetTextBinding(new Run(), deviceParameter, "MaxLength"));
                                paragraph.Inlines.Add(new LineBreak());
                            }
                        }

                        paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_AccessRightsLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                        // Readable wins over writable only when both are false for the other; if
                        // neither flag is set the label is followed by no text, but the LineBreak
                        // still ends the row.
                        if (deviceParameter.IsReadable && deviceParameter.IsWritable)
                        {
                            paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_ReadAndWritableText.Trim() + " "));
                        }
                        else if (deviceParameter.IsReadable)
                        {
                            paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_ReadableText.Trim() + " "));
                        }
                        else if (deviceParameter.IsWritable)
                        {
                            paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_WritableText.Trim() + " "));
                        }
                        paragraph.Inlines.Add(new LineBreak());

                        // Only the first ReferenceValueNotation counts; its list position is baked
                        // into the binding path, e.g. at index 2 the path becomes
                        // "ValueNotations[2]".
                        ReferenceValueNotation? referenceValueNotation = deviceParameter.ValueNotations.OfType<ReferenceValueNotation>().FirstOrDefault();
                        if (referenceValueNotation is not null)
                        {
                            paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_MappedDeviceParameterLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                            paragraph.Inlines.Add(SetValueBinding(new Run(), deviceParameter, "ValueNotations[" + deviceParameter.ValueNotations.IndexOf(referenceValueNotation) + "]"));
                            // The toggle button sits on the same line as the mapped value, so the
                            // user can open the referenced parameter's own info.
                            paragraph.Inlines.Add(CreateMappedDeviceParameterInfoToggleButton(deviceParameter));
                            paragraph.Inlines.Add(new LineBreak());
                        }

                        // Only the label differs between string and other parameters; both rows
                        // bind to the same notation slot.
                        if (deviceParameter is StringDeviceParameter)
                        {
                            paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_StringLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                        }
                        else
                        {
                            paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_ValueLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                        }
                        // The value row formats with the first notation in the list and the hex
                        // row with the second, each through SetValueBinding.
                        paragraph.Inlines.Add(SetValueBinding(new Run(), deviceParameter, "ValueNotations[0]"));
                        paragraph.Inlines.Add(new LineBreak());

                        paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_HexValueLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                        paragraph.Inlines.Add(SetValueBinding(new Run(), deviceParameter, "ValueNotations[1]"));
                        paragraph.Inlines.Add(new LineBreak());

                        paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_ProtocolsLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                        // PDO-mappable parameters list SDO and PDO; all others list SDO only.
                        if (deviceParameter.IsCanOpenPdoMappable)
                        {
                            paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_SdoAndPdoText.Trim() + " "));
                        }
                        else
                        {
                            paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_SdoText.Trim() + " "));
                        }
                        paragraph.Inlines.Add(new LineBreak());

                        paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_DescriptionLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                        paragraph.Inlines.Add(SetTextBinding(new Run(), deviceParameter, "LocalizedDescription"));
                        paragraph.Inlines.Add(new LineBreak());

                        paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_DscLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                        // Attribute values are read once here rather than bound, so later changes
                        // to Attributes show up only after the next conversion; a missing key
                        // gives an empty value.
                        paragraph.Inlines.Add(new Run(deviceParameter.Attributes.ContainsKey("dsc") ? deviceParameter.Attributes["dsc"] : ""));
                        paragraph.Inlines.Add(new LineBreak());

                        paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_BlkLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                        paragraph.Inlines.Add(new Run(deviceParameter.Attributes.ContainsKey("blk") ? deviceParameter.Attributes["blk"] : ""));
                        paragraph.Inlines.Add(new LineBreak());

                        paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_GrpLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                        paragraph.Inlines.Add(new Run(deviceParameter.Attributes.ContainsKey("grp") ? deviceParameter.Attributes["grp"] : ""));
                        paragraph.Inlines.Add(new LineBreak());

                        paragraph.Inlines.Add(new Run(Properties.Resources.DeviceParameterInfoToggleButton_StyLabel.Trim() + " ") { FontWeight = FontWeights.Bold });
                        paragraph.Inlines.Add(new Run(deviceParameter.Attributes.ContainsKey("sty") ? deviceParameter.Attributes["sty"] : ""));
                        paragraph.Inlines.Add(new LineBreak());

                        flowDocument.Blocks.Add(paragraph);

                        // Assigning the document is the real output of the converter; the caller's
                        // target property receives only the value returned below.
                        richTextBox.Document = flowDocument;

                        // A fresh Guid each time makes the returned value differ from the last one
                        // on every call.
                        return Guid.NewGuid();
                    }
                }
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Any TwoWay or OneWayToSource use of this converter throws here.
            throw new NotImplementedException();
        }

        #endregion

        #region [ Methods ]

        /// <summary>
        /// Binds the Run's text one-way to the given path on the parameter and returns the same
        /// Run, so a call can sit directly inside Inlines.Add.
        /// </summary>
        private Run SetTextBinding(Run run, DeviceParameter deviceParameter, string path)
        {
            Binding binding = new Binding(path)
            {
                Source = deviceParameter,
                Mode = BindingMode.OneWay
            };
            run.SetBinding(Run.TextProperty, binding);
            return run;
        }

        /// <summary>
        /// Text comes from NotationValueStringConverter, given the notation at valueNotationsPath
        /// first and the parameter's Value second; that order is what the converter receives in its
        /// values array.
        /// </summary>
        private Run SetValueBinding(Run run, DeviceParameter deviceParameter, string valueNotationsPath)
        {
            MultiBinding multibinding = new MultiBinding { Converter = new NotationValueStringConverter() };
            Binding valueNotationsBinding = new Binding(valueNotationsPath)
            {
                Source = deviceParameter
            };
            // Value is bound as well, so the text is formatted again whenever the value changes,
            // even while the notation object stays the same.
            Binding valueBinding = new Binding("Value")
            {
                Source = deviceParameter
            };
            multibinding.Bindings.Add(valueNotationsBinding);
            multibinding.Bindings.Add(valueBinding);
            // One-way, so edits never flow back through this converter.
            multibinding.Mode = BindingMode.OneWay;
            run.SetBinding(Run.TextProperty, multibinding);
            return run;
        }

        /// <summary>
        /// The button's DataContext comes from ReferenceValueDeviceParameterConverter, fed with the
        /// parameter's Value and its DeviceShell. Visibility is derived from that same DataContext.
        /// </summary>
        private DeviceParameterInfoToggleButton CreateMappedDeviceParameterInfoToggleButton(DeviceParameter deviceParameter)
        {
            DeviceParameterInfoToggleButton deviceParameterInfoToggleButton = new DeviceParameterInfoToggleButton
            {
                ShowInEditMode = true,
                Margin = new Thickness(2, -4, 2, -4),
                Padding = new Thickness(3, 3, 0, -3)
            };
            MultiBinding dataContextMultiBinding = new MultiBinding { Converter = new ReferenceValueDeviceParameterConverter() };
            Binding deviceParameterValueBinding = new Binding("Value")
            {
                Source = deviceParameter
            };
            // With no Path this binding yields the DeviceShell object itself, not one of its
            // properties.
            Binding referencedDeviceParameterBinding = new Binding()
            {
                Source = deviceParameter.DeviceShell
            };
            dataContextMultiBinding.Bindings.Add(deviceParameterValueBinding);
            dataContextMultiBinding.Bindings.Add(referencedDeviceParameterBinding);
            dataContextMultiBinding.Mode = BindingMode.OneWay;
            deviceParameterInfoToggleButton.SetBinding(FrameworkElement.DataContextProperty, dataContextMultiBinding);
            // With neither Source nor Path this binding reads the button's own DataContext, i.e.
            // the converter result above, and NullVisibilityConverter turns it into a Visibility.
            Binding visibilityBinding = new Binding
            {
                Converter = new NullVisibilityConverter()
            };
            deviceParameterInfoToggleButton.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
            return deviceParameterInfoToggleButton;
        }

        #endregion
    }
}
