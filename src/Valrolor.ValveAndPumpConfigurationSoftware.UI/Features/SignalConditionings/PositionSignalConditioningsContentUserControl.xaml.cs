using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Controls;
using Valrolor.Windows;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.SignalConditionings
{
    public partial class PositionSignalConditioningsContentUserControl :
        SignalConditioningsContentUserControl,
        IComponentConnector
    {
#if false // generated members: the markup compiler now makes them from the .xaml
        internal ControllerBlockControl PositionSignalConditioningsControllerBlock;
        private bool _contentLoaded;
#endif

        static PositionSignalConditioningsContentUserControl() => PositionSignalConditioningsContentUserControl.UpdateHyridFlowCommand = new DelegateCommand<HybridCorrectionSignalConditioning>(x => x != null, x => x.UpdateHybridFlow());

        public static DelegateCommand<HybridCorrectionSignalConditioning> UpdateHyridFlowCommand { get; private set; }

        public PositionSignalConditioningsContentUserControl()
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
            Application.LoadComponent((object) this, new Uri("/Valrolor.ValveAndPumpConfigurationSoftware.UI;V4.4.7654.0;component/features/signalconditionings/positionsignalconditioningscontentusercontrol.xaml", UriKind.Relative));
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.13.0")]
        internal Delegate _CreateDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, (object) this, handler);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "10.0.13.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
                this.PositionSignalConditioningsControllerBlock = (ControllerBlockControl) target;
            else
                this._contentLoaded = true;
        }
#endif
    }
}
