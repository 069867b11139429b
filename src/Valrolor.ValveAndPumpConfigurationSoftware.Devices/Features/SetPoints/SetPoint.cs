/*
 * Base for set points: holds the identity, the owning device model, the current input, and a
 * localized name and description, and raises property change notifications for them. For an axis
 * control valve's PressureSetPoint, the name and description switch to the force resource keys
 * while ForceControl is selected, and a change of the selected control mode announces both again
 * so bound views fetch the text anew.
 */
using Valrolor.Common;
using System.Resources;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SetPoints;

public abstract class SetPoint : NotifyPropertyChangedItem
{
    #region Fields

    private bool _isEffective;
    private bool _isInputChangeable;
    private Input _input;
    private LocalizedString _localizedName;
    private LocalizedString _localizedDescription;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// input may be null; LocalSetPoint passes null and sets Input itself later.
    /// </summary>
    protected SetPoint(string uniqueId, string typeId, IDeviceModel deviceModel, Input input, ResourceManager resourceManager, string nameResourceKey, string descriptionResourceKey)
    {
        {
            UniqueId = uniqueId;
            TypeId = typeId;
            DeviceModel = deviceModel;
            Input = input;

            var axisControlValveDeviceModel = deviceModel as IAxisControlValveDeviceModel;

            // SelectedControlMode is read inside the lambda, so it is the mode current at the time
            // the lambda runs. For models that are not axis control valves, the null-conditional
            // makes the check false and nameResourceKey is used.
            LocalizedName = new LocalizedString(() =>
            {
                if (axisControlValveDeviceModel?.SelectedControlMode == AxisControlValveControlMode.ForceControl && typeId == "PressureSetPoint")
                {
                    return resourceManager.GetString("PressureForceSetPointName");
                }
                return resourceManager.GetString(nameResourceKey);
            });
            LocalizedDescription = new LocalizedString(() =>
            {
                if (axisControlValveDeviceModel?.SelectedControlMode == AxisControlValveControlMode.ForceControl && typeId == "PressureSetPoint")
                {
                    return resourceManager.GetString("PressureForceSetPointDescription");
                }
                return resourceManager.GetString(descriptionResourceKey);
            });

            if (axisControlValveDeviceModel != null && typeId == "PressureSetPoint")
            {
                axisControlValveDeviceModel.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == nameof(IAxisControlValveDeviceModel.SelectedControlMode))
                    {
                        OnPropertyChanged<SetPoint>(x => x.LocalizedName);
                        OnPropertyChanged<SetPoint>(x => x.LocalizedDescription);
                    }
                };
            }
        }
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Settable only within this assembly, and it notifies only when the value actually changes.
    /// </summary>
    public bool IsEffective
    {
        get => _isEffective;
        internal set
        {
            if (value != _isEffective)
            {
                _isEffective = value;
                OnPropertyChanged<SetPoint>(x => x.IsEffective);
            }
        }
    }

    public bool IsInputChangeable
    {
        get => _isInputChangeable;
        internal set
        {
            if (value != _isInputChangeable)
            {
                _isInputChangeable = value;
                OnPropertyChanged<SetPoint>(x => x.IsInputChangeable);
            }
        }
    }

    public string UniqueId { get; private set; }

    public string TypeId { get; private set; }

    public virtual DeviceParameter InputDeviceParameter => Input == null ? null : Input.ValueDeviceParameter;

    public IDeviceModel DeviceModel { get; }

    /// <summary>
    /// Also raises InputDeviceParameter, because that value is derived from Input's
    /// ValueDeviceParameter.
    /// </summary>
    public Input Input
    {
        get => _input;
        set
        {
            if (value != _input)
            {
                _input = value;
                OnPropertyChanged<SetPoint>(x => x.Input);
                OnPropertyChanged<SetPoint>(x => x.InputDeviceParameter);
            }
        }
    }

    /// <summary>
    /// Unlike the flags above, these setters notify on every assignment, even when the same value
    /// is assigned.
    /// </summary>
    public LocalizedString LocalizedName { get => _localizedName; protected set { _localizedName = value; OnPropertyChanged<SetPoint>(x => x.LocalizedName); } }

    public LocalizedString LocalizedDescription { get => _localizedDescription; protected set { _localizedDescription = value; OnPropertyChanged<SetPoint>(x => x.LocalizedDescription); } }
    #endregion Properties
}
