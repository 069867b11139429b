/*
 * Gathers the device's hardware counters and readings: operating times, task and interrupt
 * timings, board temperatures and supply voltages. Each parameter is looked up by name and kept as
 * a numeric parameter. Only the parameters that are found go into the list that the device monitor
 * reads, so only their values keep being refreshed while this object is monitored. The properties
 * let views bind to each parameter directly.
 */
using System.Collections.Generic;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Hardware
{
  public class HardwareCounters : NotifyPropertyChangedItem, IDeviceParameterMonitorItem
  {
    private readonly List<DeviceParameter> _deviceParameterMonitorList = new();

    /// <summary>
    /// Each lookup follows the same rule: a missing name, or a parameter that is not numeric,
    /// yields null. In that case the property stays null and the monitor list skips it. The list
    /// can therefore be shorter than the number of properties, and it keeps the order of these
    /// lookups.
    /// </summary>
    public HardwareCounters(IDeviceModel deviceModel)
    {
      // The two operating-time values are elements 0 and 1 of one array. They are looked up by
      // element name rather than through the parent array.
      OperatingTimePowerOnDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("oprtim[0]") as NumericDeviceParameter;
      if (OperatingTimePowerOnDeviceParameter is not null)
      {
        _deviceParameterMonitorList.Add(OperatingTimePowerOnDeviceParameter);
      }

      OperatingTimeActiveDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("oprtim[1]") as NumericDeviceParameter;
      if (OperatingTimeActiveDeviceParameter is not null)
      {
        _deviceParameterMonitorList.Add(OperatingTimeActiveDeviceParameter);
      }

      InterruptTimeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("irqtim") as NumericDeviceParameter;
      if (InterruptTimeDeviceParameter is not null)
      {
        _deviceParameterMonitorList.Add(InterruptTimeDeviceParameter);
      }

      // The task time and its maximum are separate lookups, each monitored only if present, so one
      // may exist without the other.
      TaskTimeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("tsktim") as NumericDeviceParameter;
      if (TaskTimeDeviceParameter is not null)
      {
        _deviceParameterMonitorList.Add(TaskTimeDeviceParameter);
      }

      TaskTimeMaxDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("tsktimmax") as NumericDeviceParameter;
      if (TaskTimeMaxDeviceParameter is not null)
      {
        _deviceParameterMonitorList.Add(TaskTimeMaxDeviceParameter);
      }

      PCBTemperatureDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("pcbtmp") as NumericDeviceParameter;
      if (PCBTemperatureDeviceParameter is not null)
      {
        _deviceParameterMonitorList.Add(PCBTemperatureDeviceParameter);
      }

      PCBTemperatureMaxDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("pcbtmpmax") as NumericDeviceParameter;
      if (PCBTemperatureMaxDeviceParameter is not null)
      {
        _deviceParameterMonitorList.Add(PCBTemperatureMaxDeviceParameter);
      }

      PCBTemperatureMaxCustomerDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("pcbtmpmaxcus") as NumericDeviceParameter;
      if (PCBTemperatureMaxCustomerDeviceParameter is not null)
      {
        _deviceParameterMonitorList.Add(PCBTemperatureMaxCustomerDeviceParameter);
      }

      TemperatureOutOfRangeDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("tmpwngtim") as NumericDeviceParameter;
      if (TemperatureOutOfRangeDeviceParameter is not null)
      {
        _deviceParameterMonitorList.Add(TemperatureOutOfRangeDeviceParameter);
      }

      CPUSupplyVoltageDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("cpusup") as NumericDeviceParameter;
      if (CPUSupplyVoltageDeviceParameter is not null)
      {
        _deviceParameterMonitorList.Add(CPUSupplyVoltageDeviceParameter);
      }

      SupplyVoltageDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("pwrsup") as NumericDeviceParameter;
      if (SupplyVoltageDeviceParameter is not null)
      {
        _deviceParameterMonitorList.Add(SupplyVoltageDeviceParameter);
      }

      Supply24vAnalogInputScaledValueVoltsDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("mon24v") as NumericDeviceParameter;
      if (Supply24vAnalogInputScaledValueVoltsDeviceParameter is not null)
      {
        _deviceParameterMonitorList.Add(Supply24vAnalogInputScaledValueVoltsDeviceParameter);
      }

      LVDTDiodeVoltageDeviceParameter = deviceModel.DeviceShell.DeviceParameterList.Find("lvddio") as NumericDeviceParameter;
      if (LVDTDiodeVoltageDeviceParameter is not null)
      {
        _deviceParameterMonitorList.Add(LVDTDiodeVoltageDeviceParameter);
      }
    }

    /// <summary>
    /// Any of these properties may be null on a device that lacks the parameter, so callers must
    /// check before reading a value.
    /// </summary>
    public NumericDeviceParameter OperatingTimePowerOnDeviceParameter { get; private set; }

    public NumericDeviceParameter OperatingTimeActiveDeviceParameter { get; private set; }

    public NumericDeviceParameter InterruptTimeDeviceParameter { get; private set; }

    public NumericDeviceParameter TaskTimeDeviceParameter { get; private set; }

    public NumericDeviceParameter TaskTimeMaxDeviceParameter { get; private set; }

    public NumericDeviceParameter PCBTemperatureDeviceParameter { get; private set; }

    public NumericDeviceParameter PCBTemperatureMaxDeviceParameter { get; private set; }

    public NumericDeviceParameter PCBTemperatureMaxCustomerDeviceParameter { get; private set; }

    public NumericDeviceParameter TemperatureOutOfRangeDeviceParameter { get; private set; }

    public NumericDeviceParameter CPUSupplyVoltageDeviceParameter { get; private set; }

    public NumericDeviceParameter SupplyVoltageDeviceParameter { get; private set; }

    public NumericDeviceParameter Supply24vAnalogInputScaledValueVoltsDeviceParameter { get; private set; }

    public NumericDeviceParameter LVDTDiodeVoltageDeviceParameter { get; private set; }

    bool IDeviceParameterMonitorItem.IgnorePausedFlag => false;

    /// <summary>
    /// The same list instance is returned each time, filled once in the constructor.
    /// </summary>
    IList<DeviceParameter> IDeviceParameterMonitorItem.DeviceParameterMonitorList => _deviceParameterMonitorList;
  }
}
