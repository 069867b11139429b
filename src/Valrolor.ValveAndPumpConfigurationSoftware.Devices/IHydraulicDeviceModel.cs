/*
 * Contract shared by hydraulic valve and pump models. On top of IDeviceModel it exposes stage
 * type, hardware generation and firmware data. It then offers one object per device feature,
 * grouped into inputs, outputs, process data objects per field bus, set points, transducers and
 * sensors, set point conditionings, controller, fault reactions, events, counters and motor. Valve
 * and pump interfaces extend it with their own control mode types, while
 * ActivateSelectedControlMode is declared here.
 */
using System;
using System.ComponentModel;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.FaultReactions;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CustomDeviceParameterList;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Controller;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceConfigurations;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceEventHandler;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DeviceStatus;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Hardware;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Inputs;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Outputs;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.ProcessDataObjects;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StartupConfiguration;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.StateMachine;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerInterfaces;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SetPoints;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.Sensors;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.SignalConditionings;
using Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.TransducerStructures;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices
{
    public interface IHydraulicDeviceModel : IDeviceModel, INotifyPropertyChanged
    {
        /// <summary>
        /// A settable Action, unlike the read-only feature properties below.
        /// </summary>
        Action OfflineInitializationAction { get; set; }

        /// <summary>
        /// StageType tells single, dual and pilot stage devices apart.
        /// </summary>
        StageType StageType { get; }
        HydraulicDeviceHardwareGeneration HardwareGeneration { get; }

        /// <summary>
        /// Firmware appears as a raw number, as a FirmwareVersion object and as an is-too-old flag.
        /// </summary>
        int FirmwareVersionNumber { get; }
        FirmwareVersion FirmwareVersion { get; }
        bool IsFirmwareVersionTooOld { get; }

        IDeviceConfiguration DeviceConfiguration { get; }
        Features.CustomDeviceParameterList.CustomDeviceParameterList CustomDeviceParameterList { get; }
        DeviceStatus DeviceStatus { get; }
        StartupConfiguration StartupConfiguration { get; }
        StateMachine StateMachine { get; }
        DataLogger DataLogger { get; }

        ExternalInputs ExternalInputs { get; }
        InternalInputs InternalInputs { get; }
        /// <summary>
        /// Generic groups such as Inputs sit beside bus-specific ones such as CanOpenPdoInputs.
        /// </summary>
        CanOpenPdoInputs CanOpenPDOInputs { get; }
        ReferencedInputs ReferencedInputs { get; }
        AdditionalInputs AdditionalInputs { get; }
        FieldBusInputs FieldBusInputs { get; }
        Features.Inputs.Inputs Inputs { get; }

        ExternalOutputs ExternalOutputs { get; }
        CanOpenPdoOutputs CanOpenPDOOutputs { get; }
        AdditionalOutputs AdditionalOutputs { get; }
        FieldBusOutputs FieldBusOutputs { get; }
        Features.Outputs.Outputs Outputs { get; }

        /// <summary>
        /// Receive and transmit objects come in pairs for each bus: CANopen, EtherCAT, Powerlink
        /// and local CANopen.
        /// </summary>
        CanOpenReceiveProcessDataObjects CanOpenReceiveProcessDataObjects { get; }
        CanOpenTransmitProcessDataObjects CanOpenTransmitProcessDataObjects { get; }
        EtherCatReceiveProcessDataObjects EtherCatReceiveProcessDataObjects { get; }
        EtherCatTransmitProcessDataObjects EtherCatTransmitProcessDataObjects { get; }
        PowerlinkReceiveProcessDataObjects PowerlinkReceiveProcessDataObjects { get; }
        PowerlinkTransmitProcessDataObjects PowerlinkTransmitProcessDataObjects { get; }
        LocalCanOpenReceiveProcessDataObjects LocalCanOpenReceiveProcessDataObjects { get; }
        LocalCanOpenTransmitProcessDataObjects LocalCanOpenTransmitProcessDataObjects { get; }

        LocalSetPoints LocalSetPoints { get; }
        FieldBusSetPoints FieldBusSetPoints { get; }
        HoldSetPoints HoldSetPoints { get; }

        /// <summary>
        /// Transducer structures split into drive and valve variants, held beside the interface
        /// list.
        /// </summary>
        TransducerInterfacesList TransducerInterfaces { get; }
        DriveTransducerStructure DriveTransducerStructure { get; }
        ValveTransducerStructure ValveTransducerStructure { get; }
        PressureSensors PressureSensors { get; }
        Features.Sensors.Sensors Sensors { get; }

        /// <summary>
        /// One conditioning set for each set point kind: pressure, position, actuator, second
        /// actuator and flow.
        /// </summary>
        PressureSetPointConditionings PressureSetPointConditionings { get; }
        PositionSetPointConditionings PositionSetPointConditionings { get; }
        ActuatorSetPointConditionings ActuatorSetPointConditionings { get; }
        SecondActuatorSetPointConditionings SecondActuatorSetPointConditionings { get; }
        FlowSetPointConditionings FlowSetPointConditionings { get; }

        /// <summary>
        /// Declared here so that code holding an IHydraulicDeviceModel can activate a mode without
        /// the mode enum, which each sub-interface types differently.
        /// </summary>
        void ActivateSelectedControlMode();

        HydraulicDeviceController Controller { get; }
        FaultReactions FaultReactions { get; }
        DeviceEventHandler DeviceEventHandler { get; }
        HardwareCounters HardwareCounters { get; }
        Motor Motor { get; }

        /// <summary>
        /// Initialize and ReInitialize return void, and this property is where an exception object
        /// can be read back.
        /// </summary>
        Exception InitializationException { get; }
    }
}
