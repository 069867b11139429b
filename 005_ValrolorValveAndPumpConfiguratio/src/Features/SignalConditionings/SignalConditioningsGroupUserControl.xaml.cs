using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.SignalConditionings
{
    public class SignalConditioningsGroupUserControl : UserControl, IComponentConnector
    {
        private bool _contentLoaded;

        public SignalConditioningsGroupUserControl()
        {
            this.InitializeComponent();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.13.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
                return;
            this._contentLoaded = true;
            Application.LoadComponent((object) this, new Uri("/Valrolor.ValveAndPumpConfigurationSoftware.UI;V4.4.7654.0;component/features/signalconditionings/signalconditioningsgroupusercontrol.xaml", UriKind.Relative));
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.13.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            this._contentLoaded = true;
        }
    }
}
