using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.SignalConditionings
{
    public partial class SignalConditioningsGroupUserControl : UserControl, IComponentConnector
    {
#if false // generated members: the markup compiler now makes them from the .xaml
        private bool _contentLoaded;
#endif

        public SignalConditioningsGroupUserControl()
        {
            this.InitializeComponent();
        }

#if false // generated members: the markup compiler now makes them from the .xaml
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
#endif
    }
}
