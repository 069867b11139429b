/*
 * Provides a toggle button that exposes read, write, transfer-type, value-notation and copy
 * actions for the device parameter it is bound to, with options for how its popup and context menu
 * appear. Commands that need no per-button state are static and shared by every instance; the
 * others are created per button because they read this button's DataContext or
 * ReferenceFrameworkElement. Read and write first point the shared error decoration context at the
 * reference element and then call the parameter's device shell. When the template is applied,
 * opening and closing a context menu inside it is counted on the enclosing popup window, if there
 * is one.
 */
using Valrolor.FieldBusCommunication.CanOpen;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Services;
using Valrolor.Windows;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.IO.Compression;


namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls
{
    /// <summary>
    /// A toggle button with device parameter related informations and actions.
    /// </summary>
    public class DeviceParameterInfoToggleButton : ToggleButton
    {

        #region Public Properties

        /// <summary>
        /// Defaults to false, so a flag parameter keeps its flag presentation unless a template or
        /// binding sets this.
        /// </summary>
        public static readonly DependencyProperty ShowAsFlagProperty =
            DependencyProperty.Register("ShowAsFlag", typeof(bool), typeof(DeviceParameterInfoToggleButton), new PropertyMetadata(false));
        /// <summary>
        /// Set this flag to true if the device parameter datatype is a flag but you want to see it represented as a text input with notations panels
        /// </summary>
        public bool ShowAsFlag
        {
            get { return (bool)GetValue(DeviceParameterInfoToggleButton.ShowAsFlagProperty); }
            set { SetValue(DeviceParameterInfoToggleButton.ShowAsFlagProperty, value); }
        }

        public static readonly DependencyProperty IsContextMenuOpenProperty =
            DependencyProperty.Register("IsContextMenuOpen", typeof(bool), typeof(DeviceParameterInfoToggleButton), new PropertyMetadata(false));
        /// <summary>
        /// Indicates whether the context menu is open or not.
        /// </summary>
        public bool IsContextMenuOpen
        {
            get { return (bool)GetValue(DeviceParameterInfoToggleButton.IsContextMenuOpenProperty); }
            set { SetValue(DeviceParameterInfoToggleButton.IsContextMenuOpenProperty, value); }
        }

        public static readonly DependencyProperty ShowInEditModeProperty =
            DependencyProperty.Register("ShowInEditMode", typeof(bool), typeof(DeviceParameterInfoToggleButton), new PropertyMetadata(false));
        /// <summary>
        /// TRUE - show parameter info in edit mode, FALSE - show single parameter info in view mode. Device parameter list info is always shown in edit mode.
        /// </summary>
        public bool ShowInEditMode
        {
            get { return (bool)GetValue(DeviceParameterInfoToggleButton.ShowInEditModeProperty); }
            set { SetValue(DeviceParameterInfoToggleButton.ShowInEditModeProperty, value); }
        }

        public static readonly DependencyProperty ReferenceFrameworkElementProperty =
            DependencyProperty.Register("ReferenceFrameworkElement", typeof(FrameworkElement), typeof(DeviceParameterInfoToggleButton), new PropertyMetadata());
        /// <summary>
        /// This is the reference element when the label for management actions opens.
        /// </summary>
        public FrameworkElement ReferenceFrameworkElement
        {
            get { return (FrameworkElement)GetValue(DeviceParameterInfoToggleButton.ReferenceFrameworkElementProperty); }
            set { SetValue(DeviceParameterInfoToggleButton.ReferenceFrameworkElementProperty, value); }
        }

        public static readonly DependencyProperty PopupTitleProperty =
            DependencyProperty.Register("PopupTitle", typeof(string), typeof(DeviceParameterInfoToggleButton), new PropertyMetadata());
        /// <summary>
        /// Title shown in popup.
        /// </summary>
        public string PopupTitle
        {
            get { return (string)GetValue(DeviceParameterInfoToggleButton.PopupTitleProperty); }
            set { SetValue(DeviceParameterInfoToggleButton.PopupTitleProperty, value); }
        }

        /// <summary>
        /// Defaults to true, unlike the other boolean properties here, so the value notations item
        /// is visible unless turned off.
        /// </summary>
        public static readonly DependencyProperty ShowValueNotationsContextMenuItemProperty =
            DependencyProperty.Register("ShowValueNotationsContextMenuItem", typeof(bool), typeof(DeviceParameterInfoToggleButton), new PropertyMetadata(true));
        /// <summary>
        /// Indicates whether or not the value notations menu item should be shown.
        /// </summary>
        public bool ShowValueNotationsContextMenuItem
        {
            get { return (bool)GetValue(DeviceParameterInfoToggleButton.ShowValueNotationsContextMenuItemProperty); }
            set { SetValue(DeviceParameterInfoToggleButton.ShowValueNotationsContextMenuItemProperty, value); }
        }

        /// <summary>
        /// Static because it acts only on its argument, so one instance serves every button.
        /// </summary>
        public static DelegateCommand<DeviceParameter.ValueNotationModelItem> SelectValueNotationCommand { get; private set; }

        public DelegateCommand<ServiceDataObjectTransferType> SelectReadTransferTypeCommand { get; private set; }

        public DelegateCommand<ServiceDataObjectTransferType> SelectWriteTransferTypeCommand { get; private set; }

        public DelegateCommand<DeviceParameter> ReadDeviceParameterCommand { get; private set; }

        public DelegateCommand<DeviceParameter> WriteDeviceParameterCommand { get; private set; }

        /// <summary>
        /// Static because it needs only the RichTextBox passed as the command parameter.
        /// </summary>
        public static DelegateCommand<RichTextBox> CopyToClipboardCommand { get; private set; }

        #endregion Public Properties

        #region Constructors

        static DeviceParameterInfoToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DeviceParameterInfoToggleButton), new FrameworkPropertyMetadata(typeof(DeviceParameterInfoToggleButton)));

            // Sets the notation on the item's own DeviceParameter, not on this button's
            // DataContext. No can-execute check is given, so a null parameter would throw on
            // execute.
            SelectValueNotationCommand = new DelegateCommand<DeviceParameter.ValueNotationModelItem>((x) =>
            {
                x.DeviceParameter.SelectedValueNotation = x.ValueNotation;
            });

            // Can execute only when a RichTextBox is passed; a null parameter disables the command
            // instead of failing in the copy.
            CopyToClipboardCommand = new DelegateCommand<RichTextBox>((x) =>
            {
                return x is not null;
            },
            (x) =>
            {
                // The range runs from the document's start to its end, so the whole document is
                // copied as plain text without formatting.
                Clipboard.SetText(new TextRange(x.Document.ContentStart, x.Document.ContentEnd).Text);
            });
        }

        /// <summary>
        /// Builds the commands that depend on this instance, so each button gets its own command
        /// objects.
        /// </summary>
        public DeviceParameterInfoToggleButton()
        {
            // The command argument is ignored when deciding whether it can execute; only a
            // DeviceParameter DataContext enables it, which keeps the cast in the execute body
            // from yielding null.
            this.SelectReadTransferTypeCommand = new DelegateCommand<ServiceDataObjectTransferType>((_) =>
            {
                return this.DataContext is DeviceParameter;
            },
            (x) =>
            {
                (this.DataContext as DeviceParameter).SelectedReadTransferType = x;
            });

            this.SelectWriteTransferTypeCommand = new DelegateCommand<ServiceDataObjectTransferType>((_) =>
            {
                return this.DataContext is DeviceParameter;
            },
            (x) =>
            {
                (this.DataContext as DeviceParameter).SelectedWriteTransferType = x;
            });

            // Enabled only when a parameter is passed; the parameter's own DeviceShell is used,
            // not any shell from the surrounding control.
            this.ReadDeviceParameterCommand = new DelegateCommand<DeviceParameter>((x) =>
            {
                return x != null;
            },
            (x) =>
            {
                // CurrentContext is a static shared by all buttons, so it is set immediately
                // before each read to point at this button's reference element; the last button to
                // read or write sets it.
                DeviceParameterErrorDecorationService.CurrentContext = this.ReferenceFrameworkElement;
                x.DeviceShell.Read(x);
            });

            this.WriteDeviceParameterCommand = new DelegateCommand<DeviceParameter>((x) =>
            {
                return x != null;
            },
            (x) =>
            {
                DeviceParameterErrorDecorationService.CurrentContext = this.ReferenceFrameworkElement;
                // The value is taken from the parameter through ToByteArray at execute time, so
                // the bytes written are whatever the parameter holds when the command runs.
                x.DeviceShell.Write(x, x.ToByteArray());
            });
        }

        #endregion Constructors


        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no grid with this name, no context menu handlers are attached
            // and the popup's counter is never changed.
            if (this.Template.FindName("contextMenuContainingMainGrid", this) is Grid contextMenuContainingMainGrid)
            {
                contextMenuContainingMainGrid.ContextMenuOpening += (s, a) =>
                {
                    // The enclosing PopupWindow is looked up on each event rather than cached;
                    // when the button isn't inside one, nothing is counted.
                    if (ViewModelBase.FindParent<PopupWindow>(this) is PopupWindow popupWindow)
                    {
                        popupWindow.NumberOfOpenChildContextMenus++;
                    }
                };

                // Mirrors the opening handler so each counted opening is matched by a decrement on
                // closing, keeping the popup's count of open child context menus balanced.
                contextMenuContainingMainGrid.ContextMenuClosing += (s, a) =>
                {
                    if (ViewModelBase.FindParent<PopupWindow>(this) is PopupWindow popupWindow)
                    {
                        popupWindow.NumberOfOpenChildContextMenus--;
                    }
                };
            }
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs args)
        {
            base.OnIsKeyboardFocusWithinChanged(args);
        }

        #endregion Overrides
    }
}
