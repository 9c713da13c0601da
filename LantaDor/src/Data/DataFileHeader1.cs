/*
 * Serializable header with the same identity fields as DataFileHeader, but holding a SeqDataSet1
 * and no current-range labels. DataHeaderValues1 copies it together with a DataHeader1 and puts
 * its SeqDataSet in as the first entry of its sequence list; Version and StartReport are not
 * copied.
 */
using System;
using LantaDor.Sequence;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Data
{
    [Serializable]
    public class DataFileHeader1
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
        public SeqDataSet1 SeqDataSet { get; set; }
        public TestReport StartReport { get; set; }
    }
}
