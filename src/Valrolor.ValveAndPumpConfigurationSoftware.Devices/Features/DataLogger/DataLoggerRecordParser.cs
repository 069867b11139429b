namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.DataLogger
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This class provides a method to extract time-signal pairs of all data logger channels from a data logger record.
    /// </summary>
    public static class DataLoggerRecordParser
    {
        /// <summary>
        /// Parses a record and returns a list of time-signal pairs for all four channels.
        /// </summary>
        /// <param name="dataLoggerRecord">The data logger record.</param>
        /// <param name="trimToRequestedRange">A flag which indicates whether the output list of samples should be trimmed to the requested time range.</param>
        /// <param name="divisionTimeStamps">A list of time stamps, where the vertical gridlines are placed relative to the trigger position.</param>
        /// <returns>A list of lists of time-signal pairs.</returns>
        public static List<List<KeyValuePair<double, double?>>> ParseChannelData(DataLoggerRecord dataLoggerRecord, bool trimToRequestedRange, out IList<double> divisionTimeStamps)
        {
            // Take the ByteArray from the DataLoggerRecord object and recover it as it was before the communication converter divided it.
            List<long?> bufferData = dataLoggerRecord.DataLoggerMemory.ToList();

            // Create a shorthand copy of the start offset. The start offset is manipulated further down, when the data format is 16-bit and needs to be adjusted.
            int startOffset = dataLoggerRecord.SampleStartOffset;

            // If the data is in a 16-bit format, isolate and recover the upper and lower byte and add them in the correct order to the previous byte array. Also, recalculate the start offset.
            if (dataLoggerRecord.DataLoggerMemoryDataType == IntegerDataType.Unsigned16)
            {
                // Each 16-bit word expands to two byte entries, upper byte first: the low two
                // bytes of the little-endian long are taken and then reversed. Any bits above the
                // lower 16 are discarded.
                bufferData = bufferData.SelectMany(x =>
                {
                    // A missing word yields two null bytes, so later gaps stay aligned to byte
                    // positions and the sample that includes them converts to null.
                    if (x != null)
                    {
                        return BitConverter.GetBytes(x.Value).Select(y => (byte?)y).Take(2).Reverse();
                    }

                    return new byte?[2];
                }).Select(x => (long?)x).ToList();
                // The offset was counted in words and now has to count bytes, since each word has
                // become two entries.
                startOffset *= 2;
            }

            // Create a list of the channel parameter types present in the record and the amount of bytes used to encode them.
            List<KeyValuePair<DataLoggerChannelParameterType, int>> channelParameterByteLength = dataLoggerRecord.ChannelParameterTypes.Select(x => new KeyValuePair<DataLoggerChannelParameterType, int>(x, DataLoggerRecord.CalcByteLength(dataLoggerRecord.DataLoggerMemoryDataType, x))).ToList();

            // Create empty sample lists for each of the four channels.
            List<List<KeyValuePair<double, double?>>> dataLoggerChannelSampleLists = channelParameterByteLength.Select(x => new List<KeyValuePair<double, double?>>()).ToList();

            // Sum the amount of bytes used for each channel parameter type in the record.
            int sampleSize = channelParameterByteLength.Aggregate(0, (a, b) => a + b.Value);

            // If no channel parameter occupies any bytes, return the empty sample lists.
            if (sampleSize == 0)
            {
                // The out parameter is assigned here as well, so callers always receive an empty
                // list and never null.
                divisionTimeStamps = new List<double>();
                return dataLoggerChannelSampleLists;
            }

            // Calculate sample time stamps.
            // If the buffer data is not a multiple of the sample size, chop off the unnecessary samples at the beginning.
            var byteCount = bufferData.Count;
            Queue<byte?> bufferQueue = new Queue<byte?>();
            // Bytes left over after the last whole sample are dropped from the end of the newest
            // data and are never enqueued.
            var extraSamples = byteCount % sampleSize;

            // First fill the buffer with the end-data, in case the startOffset is not 0
            for (int i = startOffset; i < bufferData.Count - extraSamples; i++)
            {
                // The buffer is circular: reading starts at the start offset and runs to the end,
                // then wraps to index 0, which puts the oldest bytes first in the queue.
                bufferQueue.Enqueue(bufferData[i].HasValue ? (byte?)bufferData[i] : null);
            }

            // Now fill in the remainder of the buffer with the older samples
            for (int i = 0; i < startOffset; i++)
            {
                bufferQueue.Enqueue(bufferData[i].HasValue ? (byte?)bufferData[i] : null);
            }

            // This is the full window of ten divisions, floored at 1. For a division of 5 ms the
            // window is 50.
            var timeIntervalMicroSeconds = Math.Max(1d, dataLoggerRecord.DivisionLengthInMilliseconds * 10d);
            var numberOfSamples = (long)Math.Floor((double)byteCount / sampleSize);
            var samplesSeconds = (1000d * numberOfSamples) / timeIntervalMicroSeconds;
            // This integer divider brings the maximum frequency down to the rate the buffer can
            // cover across the window. Ceiling makes sure the samples never overrun the window.
            // Example: 1000 samples over a 50 window give 20000; with a maximum frequency of 50000
            // the factor is 3 and the rate is about 16667.
            var sampleFactor = (long)Math.Ceiling(dataLoggerRecord.MaximumSampleFrequency / samplesSeconds);
            var sampleRate = dataLoggerRecord.MaximumSampleFrequency / sampleFactor;
            var sampleRateMilliseconds = (1d / sampleRate) * 1000;
            // Time zero is the trigger, so the earliest sample sits at the negated trigger
            // position.
            var triggerPosition = Math.Round(dataLoggerRecord.TriggerPositionInMilliseconds * -1d, 2);
            var nextSampleTime = triggerPosition + sampleRateMilliseconds;
            double firstRequestedSampleTime = Math.Round(dataLoggerRecord.TriggerPositionInMilliseconds * -1d, 2);
            // The requested window always spans exactly ten divisions, starting at the first
            // requested time.
            double lastRequestedSampleTime = Math.Round(firstRequestedSampleTime + (dataLoggerRecord.DivisionLengthInMilliseconds * 10), 2);

            // Loop over the buffer of the samples as long as the remaining samples make up at least one complete sample.
            while (bufferQueue.Count >= sampleSize)
            {
                // Initialize the data logger channel index.
                int dataLoggerChannelIndex = 0;

                // Loop over the parameters in the sample
                foreach (KeyValuePair<DataLoggerChannelParameterType, int> parameter in channelParameterByteLength)
                {
                    // If the parameter has a width of 0, skip it for acqusition purposes.
                    if (parameter.Value == 0)
                    {
                        // A zero-width parameter still uses up a channel slot, so channel indices
                        // stay matched to their positions in the record.
                        dataLoggerChannelIndex++;
                        continue;
                    }

                    // Create a list of bytes for a channel and dequeue the samples for the channel from the buffer queue.
                    List<byte?> channelSampleData = new List<byte?>();
                    for (int i = 0; i < parameter.Value; i++)
                    {
                        // Inserting each byte at the front reverses the byte order. The
                        // little-endian conversion below depends on that reversal.
                        channelSampleData.Insert(0, bufferQueue.Dequeue());
                    }

                    // Calculate the sample value using the channel sample data and convert it ti a double.
                    double? sampleValue = convertSample(channelSampleData, parameter.Key);

                    // Calculate the sample time stamp using the already determined sample frequency.
                    double sampleTime = Math.Round(triggerPosition + (dataLoggerChannelSampleLists[dataLoggerChannelIndex].Count * sampleRateMilliseconds), 2);

                    // Add the time stamp and sample value as a pair to the relevant list.
                    dataLoggerChannelSampleLists[dataLoggerChannelIndex].Add(new KeyValuePair<double, double?>(sampleTime, sampleValue));
                    dataLoggerChannelIndex++;
                }
            }

            // Trimming cuts every channel to the requested window. Interpolated points are added
            // at both edges so that plots begin and end exactly on the window.
            if (trimToRequestedRange)
            {
                // Cleanup round-off errors.
                int dataLoggerChannelIndex = 0;
                foreach (KeyValuePair<DataLoggerChannelParameterType, int> parameter in channelParameterByteLength)
                {
                    // If the parameter has a width of 0, skip it for acqusition purposes.
                    if (parameter.Value == 0)
                    {
                        dataLoggerChannelIndex++;
                        continue;
                    }

                    // Look for the first samples before and after the start of the requested time range.
                    var firstSampleInRecordBeforeFirstRequestedSample = dataLoggerChannelSampleLists[dataLoggerChannelIndex].Select(x => (KeyValuePair<double, double?>?)x).LastOrDefault(x => x.HasValue && x.Value.Key < firstRequestedSampleTime);
                    var firstSampleInRecordAfterFirstRequestedSample = dataLoggerChannelSampleLists[dataLoggerChannelIndex].Select(x => (KeyValuePair<double, double?>?)x).FirstOrDefault(x => x.HasValue && x.Value.Key >= firstRequestedSampleTime);

                    // If both samples exist before and after the start of the requested time range, calculate a value approximately at the position of the beginning of the requested time range.
                    if (firstSampleInRecordBeforeFirstRequestedSample != null && firstSampleInRecordAfterFirstRequestedSample != null)
                    {
                        // This is the fraction of one sample period between the sample before the
                        // window and the window start. It is in the range 0 to 1 whenever the two
                        // samples are adjacent.
                        var beforeFirstRequestedSampleDivisionLengthMultiplier = (firstRequestedSampleTime - firstSampleInRecordBeforeFirstRequestedSample.Value.Key) / sampleRateMilliseconds;

                        if (firstSampleInRecordBeforeFirstRequestedSample.Value.Value == null || firstSampleInRecordAfterFirstRequestedSample.Value.Value == null)
                        {
                            // If either neighbour is missing, a null point is placed at the window
                            // start, and the earlier samples are left in place.
                            dataLoggerChannelSampleLists[dataLoggerChannelIndex].Insert(0, new KeyValuePair<double, double?>(firstRequestedSampleTime, null));
                        }
                        else
                        {
                            var newFirstSample = firstSampleInRecordBeforeFirstRequestedSample.Value.Value.Value + ((firstSampleInRecordAfterFirstRequestedSample.Value.Value.Value - firstSampleInRecordBeforeFirstRequestedSample.Value.Value.Value) * beforeFirstRequestedSampleDivisionLengthMultiplier);

                            dataLoggerChannelSampleLists[dataLoggerChannelIndex].RemoveAll(x => x.Key < firstRequestedSampleTime);

                            // When a sample already sits exactly on the window start, no
                            // interpolated point is inserted, which avoids a duplicate time stamp.
                            if (Math.Abs(firstSampleInRecordAfterFirstRequestedSample.Value.Key - firstRequestedSampleTime) > double.Epsilon)
                            {
                                dataLoggerChannelSampleLists[dataLoggerChannelIndex].Insert(0, new KeyValuePair<double, double?>(firstRequestedSampleTime, newFirstSample));
                            }
                        }
                    }

                    // Look for the first samples before and after the end of the requested time range.
                    var firstSampleInRecordBeforeLastRequestedSample = dataLoggerChannelSampleLists[dataLoggerChannelIndex].Select(x => (KeyValuePair<double, double?>?)x).LastOrDefault(x => x.HasValue && x.Value.Key <= lastRequestedSampleTime);
                    var firstSampleInRecordAfterLastRequestedSample = dataLoggerChannelSampleLists[dataLoggerChannelIndex].Select(x => (KeyValuePair<double, double?>?)x).FirstOrDefault(x => x.HasValue && x.Value.Key > lastRequestedSampleTime);

                    // If both samples exist before and after the end of the requested time range, calculate a value approximately at the position of the end of the requested time range.
                    if (firstSampleInRecordBeforeLastRequestedSample != null && firstSampleInRecordAfterLastRequestedSample != null)
                    {
                        // Note that this is measured from the sample before the window end, like
                        // the fraction at the window start.
                        var beforeLastRequestedSampleDivisionLengthMultiplier = (lastRequestedSampleTime - firstSampleInRecordBeforeLastRequestedSample.Value.Key) / sampleRateMilliseconds;

                        if (firstSampleInRecordBeforeLastRequestedSample.Value.Value == null || firstSampleInRecordAfterLastRequestedSample.Value.Value == null)
                        {
                            dataLoggerChannelSampleLists[dataLoggerChannelIndex].Add(new KeyValuePair<double, double?>(lastRequestedSampleTime, null));
                        }
                        else
                        {
                            var newLastSample = firstSampleInRecordBeforeLastRequestedSample.Value.Value.Value + ((firstSampleInRecordAfterLastRequestedSample.Value.Value.Value - firstSampleInRecordBeforeLastRequestedSample.Value.Value.Value) * beforeLastRequestedSampleDivisionLengthMultiplier);

                            dataLoggerChannelSampleLists[dataLoggerChannelIndex].RemoveAll(x => x.Key > lastRequestedSampleTime);

                            if (Math.Abs(firstSampleInRecordBeforeLastRequestedSample.Value.Key - lastRequestedSampleTime) > double.Epsilon)
                            {
                                dataLoggerChannelSampleLists[dataLoggerChannelIndex].Add(new KeyValuePair<double, double?>(lastRequestedSampleTime, newLastSample));
                            }
                        }
                    }

                    // A channel with no samples left becomes a flat zero line across the window,
                    // so it still has two points to draw.
                    if (dataLoggerChannelSampleLists[dataLoggerChannelIndex].Count == 0)
                    {
                        dataLoggerChannelSampleLists[dataLoggerChannelIndex].Add(new KeyValuePair<double, double?>(firstRequestedSampleTime, 0));
                        dataLoggerChannelSampleLists[dataLoggerChannelIndex].Add(new KeyValuePair<double, double?>(lastRequestedSampleTime, 0));
                    }
                    else
                    {
                        // The edge values are held level so that every channel starts and ends
                        // exactly at the window bounds.
                        if (Math.Abs(dataLoggerChannelSampleLists[dataLoggerChannelIndex][0].Key - firstRequestedSampleTime) > double.Epsilon)
                        {
                            dataLoggerChannelSampleLists[dataLoggerChannelIndex].Insert(0, new KeyValuePair<double, double?>(firstRequestedSampleTime, dataLoggerChannelSampleLists[dataLoggerChannelIndex][0].Value));
                        }

                        if (Math.Abs(dataLoggerChannelSampleLists[dataLoggerChannelIndex][dataLoggerChannelSampleLists[dataLoggerChannelIndex].Count - 1].Key - lastRequestedSampleTime) > double.Epsilon)
                        {
                            dataLoggerChannelSampleLists[dataLoggerChannelIndex].Add(new KeyValuePair<double, double?>(lastRequestedSampleTime, dataLoggerChannelSampleLists[dataLoggerChannelIndex][dataLoggerChannelSampleLists[dataLoggerChannelIndex].Count - 1].Value));
                        }
                    }

                    dataLoggerChannelIndex++;
                }
            }

            divisionTimeStamps = new List<double>();

            // Eleven grid marks give the edges plus nine interior lines, one per division.
            if (trimToRequestedRange)
            {
                divisionTimeStamps.Add(firstRequestedSampleTime);
                for (int i = 1; i <= 9; i++)
                {
                    divisionTimeStamps.Add(firstRequestedSampleTime + (i * dataLoggerRecord.DivisionLengthInMilliseconds));
                }

                divisionTimeStamps.Add(lastRequestedSampleTime);
            }
            else
            {
                divisionTimeStamps.Add(triggerPosition);
                for (int i = 1; i <= 9; i++)
                {
                    // Interior marks here split the span of the recorded samples into ten divisions.
                    divisionTimeStamps.Add(triggerPosition + (i * numberOfSamples * sampleRateMilliseconds / 10d));
                }

                divisionTimeStamps.Add(triggerPosition + (numberOfSamples * sampleRateMilliseconds));
            }

            return dataLoggerChannelSampleLists;
        }

        /// <summary>
        /// Converts the byte array into a double value. 4-bye float byte arrays are converted into a float (default is a double).
        /// </summary>
        /// <param name="byteArray">The byte array to convert.</param>
        /// <param name="type">The data logger channel parameter type to be converted.</param>
        /// <returns>The sample value.</returns>
        private static double? convertSample(IList<byte?> byteArray, DataLoggerChannelParameterType type)
        {
            // If any byte of the sample is missing, the whole value is null. This shows up as a
            // gap in the plot instead of a false number.
            if (byteArray.Any(x => !x.HasValue))
            {
                return null;
            }

            var samples = byteArray.Select(x => x.GetValueOrDefault()).ToList();

            switch (type)
            {
                case DataLoggerChannelParameterType.Integer8:
                    return ByteConverter.ToInt(samples, IntegerDataType.Integer08, ByteOrder.LittleEndian).Value;
                case DataLoggerChannelParameterType.Integer16:
                    return ByteConverter.ToInt(samples, IntegerDataType.Integer16, ByteOrder.LittleEndian).Value;
                case DataLoggerChannelParameterType.Integer32:
                    return ByteConverter.ToInt(samples, IntegerDataType.Integer32, ByteOrder.LittleEndian).Value;
                case DataLoggerChannelParameterType.Integer64:
                    return ByteConverter.ToInt(samples, IntegerDataType.Integer64, ByteOrder.LittleEndian).Value;
                case DataLoggerChannelParameterType.Unsigned8:
                    return ByteConverter.ToInt(samples, IntegerDataType.Unsigned08, ByteOrder.LittleEndian).Value;
                case DataLoggerChannelParameterType.Unsigned16:
                    return ByteConverter.ToInt(samples, IntegerDataType.Unsigned16, ByteOrder.LittleEndian).Value;
                case DataLoggerChannelParameterType.Unsigned32:
                    return ByteConverter.ToInt(samples, IntegerDataType.Unsigned32, ByteOrder.LittleEndian).Value;
                case DataLoggerChannelParameterType.Unsigned64:
                    return ByteConverter.ToInt(samples, IntegerDataType.Unsigned64, ByteOrder.LittleEndian).Value;
                case DataLoggerChannelParameterType.Real32:
                    return ByteConverter.ToFloat(samples, ByteOrder.LittleEndian).Value;
                // Parameter types that are not listed map to 0 rather than to null.
                default:
                    return 0;
            }
        }
    }
}
