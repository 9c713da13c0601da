/*
 * Serializable record of a data file's identity and setup: device and software fields, tick base,
 * start time, format, current-range labels, a sequence set and a start report. DataHeaderValues
 * and DataHeaderValues2 copy most of it into one view, leaving out Version, IRangeString and
 * StartReport.
 */
using System;
using System.Collections.Generic;
using LantaDor.Sequence;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Data
{
    [System.Serializable]
    public class DataFileHeader
    {
        public string Version { get; set; }
        public string Model { get; set; }
        public string SIFVersion { get; set; }
        public string SerialNo { get; set; }
        public string OrderNo { get; set; }
        public string DeviceType { get; set; }
        public string AppVer { get; set; }
        public string FirmVer { get; set; }
        public bool UnitCoulomb { get; set; }
        public uint BaseTick { get; set; }
        public string FileName { get; set; }
        public DateTime StartTime { get; set; }
        public DataFile.eFormat Format { get; set; }

        public List<string> IRangeString { get; set; }
        public SeqDataSet SeqDataSet { get; set; }
        public TestReport StartReport { get; set; }
    }
}
