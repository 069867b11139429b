/*
 * Backs an inputs view for one hydraulic device model and holds commands that every instance
 * shares. The static constructor builds all six commands once per type, before any instance
 * exists. One command takes a drop event and adds the dragged parameter to the target device's
 * additional inputs. The other five take a MainViewModel and each open a different bus
 * configuration window owned by the application's main window. The converter at the end lets XAML
 * bind a device model and get a new view model for it.
 */
using Valrolor.Windows;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.BusConfiguration;
using Valrolor.ValveAndPumpConfigurationSoftware.UI.Services;
using System;
using System.Windows;
using System.Windows.Data;

namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Features.Inputs;

public class InputsViewModel : ViewModelBase
{
    static InputsViewModel()
    {
        // The first lambda decides whether the command can run and the second one acts. The action
        // casts DropItem directly, so it depends on the first lambda having already checked that
        // DropItem is a HydraulicDeviceModel.
        AddAdditionalInputCommand = new DelegateCommand<DragDropServiceDropEventArgs>
        (x =>
            {
                // The null test must come first: && stops evaluating on false, so DragItem and
                // DropItem are never read from a null argument.
                return x != null &&
                    x.DragItem is DeviceParameter &&
                    x.DropItem is HydraulicDeviceModel;
            },
            x =>
            {
                ((HydraulicDeviceModel)x.DropItem).AdditionalInputs.Add
                (
                    x.DragItem as NumericDeviceParameter
                );
            }
        );

        // This command can run only when a non-null MainViewModel is supplied. Window creation is
        // passed to ShowWindow as a factory lambda, so the window is built only when ShowWindow
        // calls it.
        ShowCanOpenConfigurationOverlayWindowCommand = new DelegateCommand<MainViewModel>
        (
            x =>
            {
                return x is not null;
            },
            x =>
            {
                ShowWindow<CanOpenConfigurationWindow>
                (
                    () =>
                    {
                        // The window is given the MainViewModel and the constant 1. Its Owner is
                        // also set to the main window, which is passed to ShowWindow as well.
                        return new CanOpenConfigurationWindow(x, 1)
                        {
                            Owner = App.CurrentApp.MainWindow
                        };
                    },
                    App.CurrentApp.MainWindow,
                    true
                );
            }
        );

        // Same pattern as the previous command, but it opens the local CANopen window type.
        ShowLocalCanOpenConfigurationOverlayWindowCommand = new DelegateCommand<MainViewModel>
        (
            x =>
            {
                return x is not null;
            },
            x =>
            {
                ShowWindow<LocalCanOpenConfigurationWindow>
                (
                    () =>
                    {
                        return new LocalCanOpenConfigurationWindow(x, 1)
                        {
                            Owner = App.CurrentApp.MainWindow
                        };
                    },
                    App.CurrentApp.MainWindow,
                    true
                );
            }
        );

        // Same pattern as the previous commands, but it opens the EtherCAT window type.
        ShowEtherCatConfigurationOverlayWindowCommand = new DelegateCommand<MainViewModel>
        (
            x =>
            {
                return x is not null;
            },
            x =>
            {
                ShowWindow<EtherCatConfigurationWindow>
                (
                    () =>
                    {
                        return new EtherCatConfigurationWindow(x, 1)
                        {
                            Owner = App.CurrentApp.MainWindow
                        };
                    },
                    App.CurrentApp.MainWindow,
                    true
                );
            }
        );

        // Same pattern as the previous commands, but it opens the Profibus window type.
        ShowProfibusConfigurationOverlayWindowCommand = new DelegateCommand<MainViewModel>
        (
            x =>
            {
                return x is not null;
            },
            x =>
            {
                ShowWindow<ProfibusConfigurationWindow>
                (
                    () =>
                    {
                        return new ProfibusConfigurationWindow(x, 1)
                        {
                            Owner = App.CurrentApp.MainWindow
                        };
                    },
                    App.CurrentApp.MainWindow,
                    true
                );
            }
        );
        
        // Same pattern as the previous commands, but it opens the Powerlink window type.
        ShowPowerlinkConfigurationOverlayWindowCommand = new DelegateCommand<MainViewModel>
        (
            x =>
            {
                return x is not null;
            },
            x =>
            {
                ShowWindow<PowerlinkConfigurationWindow>
                (
                    () =>
                    {
                        return new PowerlinkConfigurationWindow(x, 1)
                        {
                            Owner = App.CurrentApp.MainWindow
                        };
                    },
                    App.CurrentApp.MainWindow,
                    true
                );
            }
        );
    }

    /// <summary>
    /// The model is stored without a null check, so the converter's null result for a value of the
    /// wrong type ends up here.
    /// </summary>
    public InputsViewModel(IHydraulicDeviceModel deviceModel)
    {
        DeviceModel = deviceModel;
    }

    #region Bus configuration related

    /// <summary>
    /// The commands are static and shared by all instances. Their private setters mean only code
    /// inside this class, in practice the static constructor, assigns them.
    /// </summary>
    public static DelegateCommand<DragDropServiceDropEventArgs> AddAdditionalInputCommand
    {
        get;
        private set;
    }

    public static DelegateCommand<MainViewModel> ShowCanOpenConfigurationOverlayWindowCommand
    {
        get;
        private set;
    }

    public static DelegateCommand<MainViewModel> ShowLocalCanOpenConfigurationOverlayWindowCommand
    {
        get;
        private set;
    }

    public static DelegateCommand<MainViewModel> ShowEtherCatConfigurationOverlayWindowCommand
    {
        get;
        private set;
    }

    public static DelegateCommand<MainViewModel> ShowProfibusConfigurationOverlayWindowCommand
    {
        get;
        private set;
    }
    
    public static DelegateCommand<MainViewModel> ShowPowerlinkConfigurationOverlayWindowCommand
    {
        get;
        private set;
    }

    #endregion

    /// <summary>
    /// This is set once in the constructor and is not changed afterwards by the code shown.
    /// </summary>
    public IHydraulicDeviceModel DeviceModel
    {
        get;
        private set;
    }
}

/// <summary>
/// Each Convert call makes a new InputsViewModel, so view model state is not kept between
/// conversions. A value that is not a HydraulicDeviceModel produces a view model whose DeviceModel
/// is null.
/// </summary>
[ValueConversion(typeof(HydraulicDeviceModel), typeof(InputsViewModel))]
public class InputsViewModelConverter : System.Windows.Data.IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return new InputsViewModel(value as HydraulicDeviceModel);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // ConvertBack always throws, so a binding that uses this converter must not write back to
        // its source.
        throw new NotImplementedException();
    }
}
