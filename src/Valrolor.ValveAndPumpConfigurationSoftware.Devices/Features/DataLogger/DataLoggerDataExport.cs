/*
 * Writes one logger record as a tab-separated text file. Header lines hold the software version,
 * time, operator, device description, serial number and measurement label, followed by scaling and
 * offset per enabled channel, two column-header lines and one row per sample index. The
 * constructor prefills the header values from the Windows identity and device parameters, and they
 * stay editable through notifying properties. Samples come from DataLoggerRecordParser, channel
 * columns are numbered by position among enabled channels, and failures go to a callback instead
 * of being thrown.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using Valrolor.Common;

namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger
{
    public class DataLoggerDataExport : NotifyPropertyChangedItem
    {
        #region Fields

        private string _operator;
        private string _device;
        private string _serialNumber;
        private string _measurement;

        #endregion

        public DataLoggerDataExport(DataLogger dataLogger, int measurementCounter)
        {
            this.DataLogger = dataLogger;

            this.Operator = WindowsIdentity.GetCurrent()?.Name;
            this.Device = (this.DataLogger.DeviceModel.DeviceShell.DeviceParameterList.Find("devdsc") as StringDeviceParameter)?.Value;
            // Reads four ideobj parameters and joins them with "/", using 0 for any that are
            // missing, for example "12/0/5/7".
            this.SerialNumber = string.Join("/", new[] { "ideobj[0]", "ideobj[1]", "ideobj[2]", "ideobj[3]" }.Select(x => (this.DataLogger.DeviceModel.DeviceShell.DeviceParameterList.Find(x) as IntegerDeviceParameter)?.Value ?? 0));
            // The label is the counter plus the local long time, for example "#3 (" followed by
            // the time and ")".
            this.Measurement = $"#{measurementCounter} ({DateTime.Now.ToLongTimeString()})";
        }


        public string Operator
        {
            get
            {
                // The getters return an empty string instead of null, so the header lines never
                // print a null.
                return _operator ?? "";
            }
            set
            {
                if (value != _operator)
                {
                    _operator = value;
                    this.OnPropertyChanged<DataLoggerDataExport>(x => x.Operator);
                }
            }
        }

        public string Device
        {
            get
            {
                return _device ?? "";
            }
            set
            {
                if (value != _device)
                {
                    _device = value;
                    this.OnPropertyChanged<DataLoggerDataExport>(x => x.Device);
                }
            }
        }

        public string SerialNumber
        {
            get
            {
                return _serialNumber ?? "";
            }
            set
            {
                if (value != _serialNumber)
                {
                    _serialNumber = value;
                    this.OnPropertyChanged<DataLoggerDataExport>(x => x.SerialNumber);
                }
            }
        }

        public string Measurement
        {
            get
            {
                return _measurement ?? "";
            }

            set
            {
                if (value != _measurement)
                {
                    _measurement = value;
                    this.OnPropertyChanged<DataLoggerDataExport>(x => x.Measurement);
                }
            }
        }

        private DataLogger DataLogger { get; }

        public void Export(string filePath, DataLoggerRecord dataLoggerRecord, Action<string> errorMessageAction)
        {
            try
            {
                // An existing file is deleted before FileMode.Create opens a new one.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                using (StreamWriter w = new StreamWriter(fs))
                {
                    IList<double> timeScale = null;
                    var channelData = DataLoggerRecordParser.ParseChannelData(dataLoggerRecord, false, out timeScale);

                    w.WriteLine($"device:\tValrolor Valve and Pump Configuration Software {FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion}");
                    // "hh:mmtt" is a 12-hour clock with an AM/PM marker; the invariant culture
                    // keeps the month name and marker in English.
                    w.WriteLine(string.Format(CultureInfo.InvariantCulture, "time/date:\t{0:hh:mmtt} {0:MMM. dd yyyy}", DateTime.Now));
                    w.WriteLine($"operators name:\t{this.Operator}");
                    w.WriteLine($"valve/pump:\t{this.Device}");
                    w.WriteLine($"serial number:\t{this.SerialNumber}");
                    w.WriteLine($"measurement:\t{this.Measurement}");
                    w.WriteLine(this.createSamplesAndChannelsLine(channelData));
                    // TrimEnd followed by a tab makes each header line end in exactly one tab, the
                    // same as the data rows.
                    w.WriteLine($"timescale\t{string.Join("\t", this.DataLogger.Channels.Where(x => x.IsEnabled).Select(x => $"channel[{this.getChannelIndex(x)}]"))}".TrimEnd() + "\t");
                    w.WriteLine($"[ms]\t{string.Join("\t", this.DataLogger.Channels.Where(x => x.IsEnabled).Select(x => x.ChannelDeviceParameter.InternalName))}".TrimEnd() + "\t");

                    // Rows run to the longest channel. A row holds only the channels that still
                    // have a sample at that index, its first column is the key of the first such
                    // channel, and null values print as 0. An empty channel list makes Max throw,
                    // which is reported through the callback.
                    for (var index = 0; index < channelData.Max(x => x.Count); index++)
                    {
                        w.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:F6}\t{1}", channelData.First(x => x.Count > index)[index].Key, string.Join("\t", channelData.Where(x => x.Count > index).Select(x => string.Format(CultureInfo.InvariantCulture, "{0:F6}", x[index].Value ?? 0)))).TrimEnd() + "\t");
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure (I/O, parsing or empty data) is reported by message only; with a
                // null callback it is silently dropped.
                errorMessageAction?.Invoke(e.Message);
            }
        }

        private string createSamplesAndChannelsLine(List<List<KeyValuePair<double, double?>>> channelData)
        {
            var samples = channelData.Max(x => x.Count);
            var channels = this.DataLogger.Channels.Count(x => x.IsEnabled);
            // samples is the count of the longest channel, and channels is the number currently
            // enabled.
            return $"samples/channels:\t{samples}\t{channels}\tscaling/offset:\t{string.Join("\t", this.DataLogger.Channels.Where(x => x.IsEnabled).Select(x => this.getChannelScaleAndOffset(x)))}".TrimEnd() + "\t";
        }

        private string getChannelScaleAndOffset(DataLoggerChannel channel)
        {
            // F6 gives six decimals: the division height first, then the offset.
            return string.Format(CultureInfo.InvariantCulture, "channel[{0}]:\t{1:F6}\t{2:F6}", this.getChannelIndex(channel), channel.DivisionHeightParameter.Value, channel.OffsetParameter.Value);
        }

        private int getChannelIndex(DataLoggerChannel channel)
        {
            // The index counts only enabled channels, so numbering shifts when a channel is
            // toggled; a disabled channel gives -1.
            return this.DataLogger.Channels.Where(x => x.IsEnabled).ToList().IndexOf(channel);
        }
    }
}
