using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.SignalConditionings.Properties
{
  [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
  [DebuggerNonUserCode]
  public class Resources
  {
    private static global::System.Resources.ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal Resources()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static global::System.Resources.ResourceManager ResourceManager
    {
      get
      {
        if (object.ReferenceEquals((object) Resources.resourceMan, (object) null))
          Resources.resourceMan = new global::System.Resources.ResourceManager("Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.SignalConditionings.Properties.Resources", typeof (Resources).Assembly);
        return Resources.resourceMan;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static CultureInfo Culture
    {
      get => Resources.resourceCulture;
      set => Resources.resourceCulture = value;
    }

    public static string PositionSignalConditioningsContentUserControl_CalculatorButtonToolTip => Resources.ResourceManager.GetString(nameof (PositionSignalConditioningsContentUserControl_CalculatorButtonToolTip), Resources.resourceCulture);

    public static string PositionSignalConditioningsContentUserControl_CalculatorWindow_CalculatedHybridFlowLabel => Resources.ResourceManager.GetString(nameof (PositionSignalConditioningsContentUserControl_CalculatorWindow_CalculatedHybridFlowLabel), Resources.resourceCulture);

    public static string PositionSignalConditioningsContentUserControl_CalculatorWindow_ConstantPumpValueLabel => Resources.ResourceManager.GetString(nameof (PositionSignalConditioningsContentUserControl_CalculatorWindow_ConstantPumpValueLabel), Resources.resourceCulture);

    public static string PositionSignalConditioningsContentUserControl_CalculatorWindow_HelpText1 => Resources.ResourceManager.GetString(nameof (PositionSignalConditioningsContentUserControl_CalculatorWindow_HelpText1), Resources.resourceCulture);

    public static string PositionSignalConditioningsContentUserControl_CalculatorWindow_HelpText2 => Resources.ResourceManager.GetString(nameof (PositionSignalConditioningsContentUserControl_CalculatorWindow_HelpText2), Resources.resourceCulture);

    public static string PositionSignalConditioningsContentUserControl_CalculatorWindow_HelpText3 => Resources.ResourceManager.GetString(nameof (PositionSignalConditioningsContentUserControl_CalculatorWindow_HelpText3), Resources.resourceCulture);

    public static string PositionSignalConditioningsContentUserControl_CalculatorWindow_UseToolTip => Resources.ResourceManager.GetString(nameof (PositionSignalConditioningsContentUserControl_CalculatorWindow_UseToolTip), Resources.resourceCulture);

    public static string PositionSignalConditioningsContentUserControl_CalculatorWindow_VariablePumpValueLabel => Resources.ResourceManager.GetString(nameof (PositionSignalConditioningsContentUserControl_CalculatorWindow_VariablePumpValueLabel), Resources.resourceCulture);

    public static string PositionSignalConditioningsContentUserControl_CalculatorWindowHeadline => Resources.ResourceManager.GetString(nameof (PositionSignalConditioningsContentUserControl_CalculatorWindowHeadline), Resources.resourceCulture);

    public static string SignalConditioningControl_SignDependencyNote => Resources.ResourceManager.GetString(nameof (SignalConditioningControl_SignDependencyNote), Resources.resourceCulture);

    public static string SignalConditioningsContentUserControl_ActuatorHeadline => Resources.ResourceManager.GetString(nameof (SignalConditioningsContentUserControl_ActuatorHeadline), Resources.resourceCulture);

    public static string SignalConditioningsContentUserControl_FlowHeadline => Resources.ResourceManager.GetString(nameof (SignalConditioningsContentUserControl_FlowHeadline), Resources.resourceCulture);

    public static string SignalConditioningsContentUserControl_PositionHeadline => Resources.ResourceManager.GetString(nameof (SignalConditioningsContentUserControl_PositionHeadline), Resources.resourceCulture);

    public static string SignalConditioningsContentUserControl_PressureHeadline => Resources.ResourceManager.GetString(nameof (SignalConditioningsContentUserControl_PressureHeadline), Resources.resourceCulture);

    public static string SignalConditioningsContentUserControl_SecondActuatorHeadline => Resources.ResourceManager.GetString(nameof (SignalConditioningsContentUserControl_SecondActuatorHeadline), Resources.resourceCulture);

    public static string SignalConditioningUserControl_CharacteristicsDescription => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_CharacteristicsDescription), Resources.resourceCulture);

    public static string SignalConditioningUserControl_CharacteristicsHeadline => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_CharacteristicsHeadline), Resources.resourceCulture);

    public static string SignalConditioningUserControl_DeadBandDescription => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_DeadBandDescription), Resources.resourceCulture);

    public static string SignalConditioningUserControl_DeadBandHeadline => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_DeadBandHeadline), Resources.resourceCulture);

    public static string SignalConditioningUserControl_GainDescription => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_GainDescription), Resources.resourceCulture);

    public static string SignalConditioningUserControl_GainHeadline => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_GainHeadline), Resources.resourceCulture);

    public static string SignalConditioningUserControl_HybridCorrectionDescription => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_HybridCorrectionDescription), Resources.resourceCulture);

    public static string SignalConditioningUserControl_HybridCorrectionHeadline => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_HybridCorrectionHeadline), Resources.resourceCulture);

    public static string SignalConditioningUserControl_LeakageCompensationDescription => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_LeakageCompensationDescription), Resources.resourceCulture);

    public static string SignalConditioningUserControl_LeakageCompensationHeadline => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_LeakageCompensationHeadline), Resources.resourceCulture);

    public static string SignalConditioningUserControl_LimitDescription => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_LimitDescription), Resources.resourceCulture);

    public static string SignalConditioningUserControl_LimitHeadline => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_LimitHeadline), Resources.resourceCulture);

    public static string SignalConditioningUserControl_OffsetAndScalingDescription => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_OffsetAndScalingDescription), Resources.resourceCulture);

    public static string SignalConditioningUserControl_OffsetAndScalingHeadline => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_OffsetAndScalingHeadline), Resources.resourceCulture);

    public static string SignalConditioningUserControl_PilotZeroCorrectionDescription => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_PilotZeroCorrectionDescription), Resources.resourceCulture);

    public static string SignalConditioningUserControl_PilotZeroCorrectionHeadline => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_PilotZeroCorrectionHeadline), Resources.resourceCulture);

    public static string SignalConditioningUserControl_RampDescription => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_RampDescription), Resources.resourceCulture);

    public static string SignalConditioningUserControl_RampHeadline => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_RampHeadline), Resources.resourceCulture);

    public static string SignalConditioningUserControl_SignDependencyDescription => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_SignDependencyDescription), Resources.resourceCulture);

    public static string SignalConditioningUserControl_SignDependencyHeadline => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_SignDependencyHeadline), Resources.resourceCulture);

    public static string SignalConditioningUserControl_ZeroCorrectionDescription => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_ZeroCorrectionDescription), Resources.resourceCulture);

    public static string SignalConditioningUserControl_ZeroCorrectionHeadline => Resources.ResourceManager.GetString(nameof (SignalConditioningUserControl_ZeroCorrectionHeadline), Resources.resourceCulture);
  }
}
