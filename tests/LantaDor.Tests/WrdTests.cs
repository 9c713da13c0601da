using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonLib;
using LantaDor.Data;
using LantaDor.Data.SMData;
using LantaDor.Sequence.Schedule;
using WbcsData;
using Xunit;

namespace LantaDor.Tests
{
    /// <summary>
    /// xUnit creates one instance per test, so each test writes only into its own directory.
    /// </summary>
    public class WrdTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "wrdtests_" + Guid.NewGuid().ToString("N"));

        public WrdTests() { Directory.CreateDirectory(_dir); }

        /// <summary>
        /// The recursive delete removes every file the test wrote.
        /// </summary>
        public void Dispose() { Directory.Delete(_dir, true); }

        private static DataHeaderValues Header()
        {
            // The range list order matters, because a raw sample refers to its range by index:
            // index 0 is "1A" and index 1 is "10mA".
            var h = new DataHeaderValues { StartTime = new DateTime(2024, 1, 2, 3, 4, 5) };
            h.IRangeString.Add("1A");
            h.IRangeString.Add("10mA");
            h.seqDataSet = Schedule("a.sch");
            return h;
        }

        /// <summary>Header bytes of the formats WriteWrdHeader does not build: DataFileHeader + DataHeader, or a ready DataHeaderBase.</summary>
        private static byte[] ByteHeader(string version)
        {
            // The Import header is a DataHeaderBase holding the deflate-compressed header values.
            // HeaderSize is taken from one serialization plus 100 spare bytes, the object is
            // serialized again with that size inside, and the array is then padded or cut to
            // exactly HeaderSize.
            if (version == "Import")
            {
                var b = new DataHeaderBase { Version = version, HeaderData = CoCompress.DeflateCompress(Header().ToByteArray()) };
                b.HeaderSize = b.ToByteArray().Length + 100;
                byte[] bytes = b.ToByteArray();
                Array.Resize(ref bytes, b.HeaderSize);
                return bytes;
            }
            var h = Header();
            // Other versions use a DataFileHeader serialized directly ahead of a DataHeader.
            var fh = new DataFileHeader { Version = version, StartTime = h.StartTime, SeqDataSet = h.seqDataSet, IRangeString = h.IRangeString, StartReport = new TestReport() };
            // System.Type (ColumnList) is not serializable on .NET Core, so the column list is left empty
            return fh.ToByteArray().Concat(new DataHeader { ColumnList = new List<UnitDataInfor>() }.ToByteArray()).ToArray();
        }

        private static UnitRawData Row(int i, int cycle = 1, double volt = 0, double curr = 1.0)
        {
            // Rows are 36 s apart, which is 0.01 h, so at 1 A each row adds 0.01 Ah. This matches
            // ChargeQ = 0.01·(i+1).
            var t = TimeSpan.FromSeconds(36 * (i + 1));
            // A volt of 0 means the default 3.6 + 0.01i, so a caller cannot ask for exactly 0 V.
            // Current has no such substitution, so curr 0 gives a row with no current.
            var urd = new UnitRawData
            {
                Channel = 1, TestTime = t, StepTime = t, CycleTime = t, StepIndex = 1, TotalStep = 1, CycleIndex = cycle,
                RunStatus = DataFile.eDevRunStatus.Running, CellStatus = DataFile.eCellStatus.CHG, IRangeString = "1A",
                Voltage = volt == 0 ? 3.6 + 0.01 * i : volt, Current = curr, ChargeQ = 0.01 * (i + 1), ChargeE = 0.037 * (i + 1), Auxiliary = 0.5, Temperature = 25, Ocp = 3.5,
            };
            // Auxiliary and Auxs[0] both hold 0.5, and the read-back checks each of them.
            urd.Auxs[0] = 0.5;
            return urd;
        }

        private static SeqDataSet Schedule(string file)
        {
            var s = new SeqDataSet { FileName = file };
            s.SeqDataList.Add(new SeqData { Report = new TestReport() });
            return s;
        }

        /// <summary>
        /// Rows 0 to 2 belong to cycle 1 and later rows to cycle 2, so five rows give the cycle
        /// numbers 1 and 2.
        /// </summary>
        private static IEnumerable<UnitRawData> Rows(int n) => Enumerable.Range(0, n).Select(i => Row(i, i < 3 ? 1 : 2));

        private static DataFileWriter NewWriter(string path, string version, byte[] header = null)
        {
            var w = new DataFileWriter(0, DataFileReader.eFileType.WRD);
            Assert.True(w.Create(path));
            w.DataHeaderValues = Header();
            w.DataHeaderBase = new DataHeaderBase { Version = version };
            if (version != "1.5.0.0" && version != "1.6.0.0") w.ByteHeader = header ?? ByteHeader(version);
            Assert.True(w.WriteHeader());
            return w;
        }

        private string Write(string version, IEnumerable<UnitRawData> rows, string name = null, byte[] header = null)
        {
            string path = Path.Combine(_dir, (name ?? version) + ".wrd");
            var w = NewWriter(path, version, header);
            foreach (var r in rows) Assert.True(w.WriteData(r));
            // Every file written here is finalized as Finished before it is closed.
            Assert.True(w.DataFinalize(eCoDevRunStatus.Finished));
            w.Close();
            return path;
        }

        private static (List<UnitReportGeneralData> g, List<UnitReportCycleData> c) ReadAll(string path, bool unitC = false)
        {
            // With unitC set, AccQ comes out 3600 times larger than without it, as the version
            // test checks.
            var r = new DataFileReader(unitC);
            Assert.True(r.Open(path));
            var gs = new List<UnitReportGeneralData>();
            var cs = new List<UnitReportCycleData>();
            for (int n = 0; n < 1000; n++)
            {
                int ret = r.ReadDatas(out UnitReportGeneralData g, out UnitReportCycleData c, out UnitSMEisData e, true);
                if (g != null) gs.Add(g);
                if (c != null) cs.Add(c);
                // Rows delivered with the end code are kept, and the reader is closed before
                // returning.
                if (ret == -1) { r.Close(); return (gs, cs); }
            }
            r.Close();
            Assert.Fail("the read loop never ends");
            return (null, null);
        }

        private static List<UnitRawDataBase> ReadRows(DataFileReader r, string path, bool skipDamaged = false)
        {
            Assert.True(r.Open(path));
            // Reads until -1, failing once 1000 reads pass without it. skipDamaged selects
            // ReadDatas1 instead of ReadDatas.
            for (int n = 0; (skipDamaged ? r.ReadDatas1() : r.ReadDatas()) != -1; n++) Assert.True(n < 1000, "the read loop never ends");
            return r.UrdbList;
        }

        // Job 1: write (bare file name, default header version), schedule change, pause, reopen and append, finish.
        [Fact]
        public void Write_ModifyHeader_Finalize_Append()
        {
            var w = new DataFileWriter(0, DataFileReader.eFileType.WRD);
            string cwd = Environment.CurrentDirectory;
            try
            {
                // A bare file name is resolved against the current directory when Create opens it,
                // so the directory is switched only for that call and restored in finally.
                Environment.CurrentDirectory = _dir;
                Assert.True(w.Create("job1.wrd"));
            }
            finally { Environment.CurrentDirectory = cwd; }
            w.DataHeaderValues = Header();
            Assert.True(w.WriteHeader());
            // No DataHeaderBase was set, so WriteHeader falls back to version 1.6.0.0.
            Assert.Equal("1.6.0.0", w.DataHeaderBase.Version);
            foreach (var r in Rows(3)) Assert.True(w.WriteData(r));
            // ModifyDataHeader stores the new schedule as the first entry in SeqDHistoryList of
            // the file's header.
            Assert.True(w.ModifyDataHeader(Schedule("next.sch")));
            // Finalizing as Paused records a pause time, which is why GetPauseTimeString is not
            // empty below.
            Assert.True(w.DataFinalize(eCoDevRunStatus.Paused));
            w.Close();
            string path = Path.Combine(_dir, "job1.wrd");
            var h = DataFileReader.GetDataFileHeader(path);
            Assert.Equal(3, h.DataCount);
            Assert.Equal(eCoDevRunStatus.Paused, h.LastRunStatus);
            Assert.NotEqual("", h.GetPauseTimeString());
            Assert.Equal("next.sch", h.SeqDHistoryList[0].FileName);

            var a = new DataFileWriter(0, DataFileReader.eFileType.WRD);
            // OpenWithHeader reads the existing header, and GotoEndofStream moves to the end so
            // the appended rows follow the first three.
            Assert.True(a.OpenWithHeader(path));
            a.GotoEndofStream();
            // Rows 3 to 5 are cycle 2, continuing the times of the first three rows.
            foreach (var r in Rows(6).Skip(3)) Assert.True(a.WriteData(r));
            Assert.True(a.DataFinalize(eCoDevRunStatus.Finished));
            a.Close();
            h = DataFileReader.GetDataFileHeader(path);
            // After the second finalize the count covers both sessions, 3 + 3 = 6, and the status
            // is Finished with an end time.
            Assert.Equal(6, h.DataCount);
            Assert.Equal(eCoDevRunStatus.Finished, h.LastRunStatus);
            Assert.NotEqual("", h.GetEndTimeString());
            Assert.Equal(6, ReadAll(path).g.Count);
        }

        // Jobs 2 and 3: each version is written in the layout its reader reads (1.1-1.3 BinaryWriter,
        // 1.4 stUnitFileDataOld, 1.5 stUnitFileData, 1.6 and Import stCoSampleData).
        [Theory]
        [InlineData("1.1.0.0")]
        [InlineData("1.2.0.0")]
        [InlineData("1.3.0.0")]
        [InlineData("1.4.0.0")]
        [InlineData("1.5.0.0")]
        [InlineData("1.6.0.0")]
        [InlineData("Import")]
        public void EveryVersion_ReadsBackWhatWasWritten(string version)
        {
            string path = Write(version, Rows(5));
            var (g, c) = ReadAll(path);
            Assert.Equal(5, g.Count);
            Assert.Equal(new[] { 1, 2 }, c.Select(x => x.CycleNo));
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal(TimeSpan.FromSeconds(36 * (i + 1)), g[i].TestTime);
                Assert.Equal(i < 3 ? 1 : 2, g[i].CycleNo);
                Assert.Equal(1, g[i].StepNo);
                Assert.Equal(3.6 + 0.01 * i, g[i].Voltage, 9);
                Assert.Equal(1.0, g[i].Current);
                Assert.Equal(0.5, g[i].Auxiliary);
                Assert.Equal(0.5, g[i].Auxs[0]);
                Assert.Equal(25, g[i].Temperature);
                Assert.Equal("1A", g[i].Range);
                Assert.True(g[i].ChgQ > 0);
                // Version 1.1 is only required to give a positive ChgQ. Every other version must
                // keep the written ChargeQ and ChargeE to 9 places.
                if (version != "1.1.0.0") Assert.Equal((Math.Round(0.01 * (i + 1), 9), Math.Round(0.037 * (i + 1), 9)), (Math.Round(g[i].ChgQ, 9), Math.Round(g[i].ChgWh, 9)));
            }
            Assert.Equal(g[4].AccQ * 3600, ReadAll(path, true).g[4].AccQ, 6);
        }

        // Job 3, device path: a raw stCoSampleData whose IRangeIndex and StepIndex high byte are decoded.
        [Fact]
        public void SampleData_DevicePath_ReadsBack()
        {
            string path = Path.Combine(_dir, "dev.wrd");
            var w = NewWriter(path, "1.6.0.0");
            var urd = Row(0);
            // StepIndex 3 and CtrlType 2 go into a raw stCoSampleData along with the constructor's
            // second argument. The reader must decode range "10mA", step 3 and control type 2 from
            // it.
            urd.StepIndex = 3;
            urd.CtrlType = (eCoCtrlType)2;
            Assert.True(w.WriteBinaryData(new stCoSampleData(urd, 1)));
            w.Close();
            var g = ReadAll(path).g.Single();
            Assert.Equal("10mA", g.Range);
            Assert.Equal(3, g.StepNo);
            Assert.Equal((eCoCtrlType)2, g.CtrlType);
            Assert.Equal(3.6, g.Voltage);
        }

        // Job 4: rows read into UrdbList, edited through UnitRawDataBase, written with the reader's header.
        [Theory]
        [InlineData("1.3.0.0")]
        [InlineData("1.6.0.0")]
        public void CopyAndEdit_ReadsBackEditedValues(string version)
        {
            var r = new DataFileReader();
            var rows = ReadRows(r, Write(version, Rows(4)));
            string dst = Path.Combine(_dir, "edited.wrd");
            var w = new DataFileWriter(0, DataFileReader.eFileType.WRD);
            Assert.True(w.Create(dst));
            // The reader's header objects, including its ByteHeader, are reused, so the copy has
            // the same header as the source for both 1.3 and 1.6.
            w.DataHeaderBase = r.DataHeaderBase;
            w.DataHeaderValues = r.DataHeaderValues;
            w.ByteHeader = r.ByteHeader;
            Assert.True(w.WriteHeader());
            foreach (var urdb in rows)
            {
                // Each setter writes into the raw record held by RawData, and that record is what
                // WriteData writes next.
                urdb.Voltage = 4.2;
                urdb.Current = -0.5;
                urdb.AUX1 = 1.5;
                urdb.AUX2 = 2.5;
                urdb.AUX3 = 3.5;
                urdb.TEMPERATURE = 30;
                Assert.True(w.WriteData(urdb.RawData));
            }
            w.Close();
            r.Close();
            var g = ReadAll(dst).g;
            Assert.Equal(4, g.Count);
            // AUX1 is expected both as Auxiliary and as Auxs[0]. AUX2 and AUX3 are set but not
            // checked.
            Assert.All(g, x => Assert.Equal((4.2, -0.5, 1.5, 1.5, 30.0), (x.Voltage, x.Current, x.Auxiliary, x.Auxs[0], x.Temperature)));
        }

        // Job 5: static header, memory stream, raw records, Read() and ReadWrdHeader().
        [Fact]
        public void HeaderAndRawAccess()
        {
            string path = Write("1.6.0.0", Rows(3));
            var h = DataFileReader.GetDataFileHeader(path);
            Assert.Equal(3, h.DataCount);
            Assert.Equal(new[] { "1A", "10mA" }, h.IRangeString);

            var ms = new MemoryStream(File.ReadAllBytes(path));
            var r = new DataFileReader();
            // With a memory stream, the extension passed in is what tells the reader the file
            // type.
            Assert.True(r.OpenMemoryStream(".wrd", ms));
            for (int i = 0; i < 3; i++)
                Assert.Equal(3.6 + 0.01 * i, Assert.IsType<UnitRawData>(r.ReadRawDatas()).Voltage, 9);
            // ReadRawDatas returns null after the third and last record.
            Assert.Null(r.ReadRawDatas());
            // The stream is rewound so Read and ReadWrdHeader start from the header at byte 0.
            ms.Position = 0;
            Assert.Equal("1.6.0.0", Assert.IsType<DataHeaderBase>(r.Read()).Version);
            ms.Position = 0;
            Assert.Equal(3, r.ReadWrdHeader().DataCount);
            Assert.Equal(3, ReadRows(new DataFileReader(), path, true).Count);
            // Sixteen zero bytes hold no readable header, so OpenMemoryStream returns false.
            Assert.False(new DataFileReader().OpenMemoryStream(".wrd", new MemoryStream(new byte[16])));
        }

        // ReadObject on a 1.6 file reads its records, then signals the end rather than a zero record.
        [Fact]
        public void ReadObject16_ReadsRowsThenEnds()
        {
            var r = new DataFileReader();
            Assert.True(r.Open(Write("1.6.0.0", Rows(2))));
            // ReadObject returns 0 with a row while records remain.
            Assert.Equal(0, r.ReadObject(out UnitRawData urd));
            Assert.Equal(3.6, urd.Voltage, 9);
            Assert.Equal(0, r.ReadObject(out urd));
            // After the last record it returns -1 and a null row, not a zero-filled record.
            Assert.Equal(-1, r.ReadObject(out urd));
            Assert.Null(urd);
            r.Close();
        }

        // Job 6: tail a file while a writer appends to it, from before its header is written.
        [Fact]
        public void RealTime_TailsGrowingFile()
        {
            string path = Path.Combine(_dir, "rt.wrd");
            var rt = new RealTimeWrdFile();
            // The file does not exist yet, so Open fails.
            Assert.False(rt.Open(path));
            var w = NewWriter(path, "1.6.0.0");
            // displayGraphDataCount is global state, so it is saved and restored in finally for
            // the tests that follow.
            int keep = SIStatic.displayGraphDataCount;
            try
            {
                // After the writer has written only the header, CheckOpen succeeds, but there is
                // no data and ReadData returns an empty list.
                Assert.True(rt.CheckOpen(path));
                Assert.False(rt.CheckExistData());
                Assert.Empty(rt.ReadData());
                foreach (var r in Rows(3)) Assert.True(w.WriteData(r));
                Assert.True(rt.Open(path));
                Assert.True(rt.CheckExistData());
                // ReadData returns the three rows written so far.
                Assert.Equal(3, rt.ReadData().Count);
                // With the limit at 2, the next ReadData returns only the two new rows, 3 and 4,
                // at 3.63 V and 3.64 V.
                SIStatic.displayGraphDataCount = 2;
                foreach (var r in Rows(5).Skip(3)) Assert.True(w.WriteData(r));
                Assert.Equal(new[] { 3.63, 3.64 }, rt.ReadData().Select(x => Math.Round(x.Voltage, 6)));
                // a failed switch to another file keeps no name, so switching back reopens the file
                Assert.False(rt.CheckOpen(Path.Combine(_dir, "none.wrd")));
                Assert.True(rt.CheckOpen(path));
                Assert.True(rt.CheckExistData());
            }
            finally { SIStatic.displayGraphDataCount = keep; rt.Close(); w.Close(); }
        }

        [Fact]
        public void ErrorPaths_ReportFailure()
        {
            string missing = Path.Combine(_dir, "none.wrd");
            // Every entry point reports a missing file as false or null rather than throwing.
            Assert.False(new DataFileReader().Open(missing));
            Assert.Null(DataFileReader.GetDataFileHeader(missing));
            Assert.False(new RealTimeWrdFile().Open(missing));
            Assert.False(new DataFileWriter(0).OpenWithHeader(missing));
            var w = NewWriter(Path.Combine(_dir, "closed.wrd"), "1.6.0.0");
            w.Close();
            // A closed writer refuses further rows.
            Assert.False(w.WriteData(Row(0)));
        }

        // A header that holds a type these files never hold is refused by every opener, like any unreadable header.
        [Fact]
        public void ForeignTypeInTheHeader_IsRefused()
        {
            string path = Path.Combine(_dir, "foreign.wrd");
            var w = new DataFileWriter(0, DataFileReader.eFileType.WRD);
            Assert.True(w.Create(path));
            w.DataHeaderValues = Header();
            // WriteHeader still succeeds with this value in the header. Every opener below must
            // then return false or null.
            w.DataHeaderValues.seqDataSet.SeqDataList[0].TechData = new ForeignTech();
            Assert.True(w.WriteHeader());
            w.Close();

            Assert.False(new DataFileReader().Open(path));
            Assert.Null(DataFileReader.GetDataFileHeader(path));
            Assert.False(new DataFileWriter(0).OpenWithHeader(path));
            Assert.False(new RealTimeWrdFile().Open(path));
        }

        // Old-layout and converted headers: PauseTime is "not set", and a schedule change has history entries to fill.
        [Fact]
        public void OldHeader_PauseUnset_ModifyHeaderRecordsHistory()
        {
            string path = Write("1.3.0.0", Rows(2));
            // A 1.3 header has no pause time, so the pause string is empty.
            Assert.Equal("", DataFileReader.GetDataFileHeader(path).GetPauseTimeString());
            var w = new DataFileWriter(0);
            Assert.True(w.OpenWithHeader(path));
            // The reopened 1.3 file keeps no header bytes, so ByteHeader is supplied here to allow
            // the rewrite.
            w.ByteHeader = ByteHeader("1.3.0.0");
            Assert.True(w.ModifyDataHeader(Schedule("b.sch")));
            Assert.Equal("b.sch", w.DataHeaderValues.SeqDHistoryList[0].FileName);
            w.Close();

            var old = new DataHeaderValues1();
            old.SeqDataSetList.Add(new SeqDataSet1 { SeqDataList = Schedule("a.sch").SeqDataList });
            w = NewWriter(Path.Combine(_dir, "conv.wrd"), "1.6.0.0");
            // Values converted from the older DataHeaderValues1 through GetDataHeaderValues must
            // still take a history entry when the schedule changes.
            w.DataHeaderValues = old.GetDataHeaderValues();
            Assert.True(w.ModifyDataHeader(Schedule("c.sch")));
            Assert.Equal("c.sch", w.DataHeaderValues.SeqDHistoryList[0].FileName);
            w.Close();
        }

        // A repeated TestTime drops that record only, in the list analysis of a 1.1 file.
        [Fact]
        public void Analysis11_RepeatedTimeSkipsOneRecord()
        {
            // The rows are at 72, 108, 108, 144 and 180 s. Dividing by 36 and subtracting 1 gives
            // 1, 2, 2, 3, 4, and the repeated 2 must appear only once.
            var rows = new[] { 1, 2, 2, 3, 4 }.Select(i => Row(i)).ToList();
            var r = new DataFileReader();
            ReadRows(r, Write("1.1.0.0", rows));
            r.Analysis();
            Assert.Equal(new[] { 1, 2, 3, 4 }, r.UrgdList.Select(x => (int)x.TestTime.TotalSeconds / 36 - 1));
        }

        // 1.1 streaming: the charge mean voltage uses each previous sample's voltage (trapezoid),
        // and a cycle's first sample its own.
        [Fact]
        public void Stream11_ChargeMeanVoltageFollowsSamples()
        {
            // The first row has 0 A. Cycle 2 starts with row 4, whose ChargeQ of 0.05 Ah is taken
            // as it stands.
            var rows = new[] { Row(0, 1, 3.6, 0), Row(1, 1, 3.7), Row(2, 1, 3.8), Row(3, 1, 3.9), Row(4, 2, 3.6), Row(5, 2, 3.7) };
            var c = ReadAll(Write("1.1.0.0", rows)).c;
            // charge per row: 0.005, 0.01, 0.01 Ah; trapezoid voltages 3.65, 3.75, 3.85
            Assert.Equal((3.65 * 0.005 + 3.75 * 0.01 + 3.85 * 0.01) / 0.025, c[0].ChgVAvg, 6);
            // cycle 2: 0.05 Ah at 3.6 V, then 0.01 Ah at 3.65 V
            Assert.Equal((3.6 * 0.05 + 3.65 * 0.01) / 0.06, c[1].ChgVAvg, 6);
        }

        // The older header classes (DataFileHeader1 + DataHeader1) open with their version, start time and rows.
        [Fact]
        public void OldHeaderClasses_OpenWithTheirFields()
        {
            var start = new DateTime(2024, 1, 2, 3, 4, 5);
            var fh = new DataFileHeader1 { Version = "1.3.0.0", SerialNo = "S1", StartTime = start, SeqDataSet = new SeqDataSet1 { SeqDataList = Schedule("a.sch").SeqDataList }, StartReport = new TestReport() };
            // The old header classes are concatenated the same way as in ByteHeader and passed to
            // Write as the 1.3 header bytes.
            byte[] header = fh.ToByteArray().Concat(new DataHeader1 { ColumnList = new List<UnitDataInfor>() }.ToByteArray()).ToArray();
            var r = new DataFileReader();
            Assert.Equal(2, ReadRows(r, Write("1.3.0.0", Rows(2), "old1", header)).Count);
            // The reader must report the old header's version, serial number and start time, and
            // no pause time.
            Assert.Equal(("1.3.0.0", "S1", start, ""), (r.DataHeaderBase.Version, r.DataHeaderValues.SerialNo, r.DataHeaderValues.StartTime, r.DataHeaderValues.GetPauseTimeString()));
        }

        // A refused header rewrite (a reopened 1.3 file keeps no header bytes) leaves the stream at the end.
        [Fact]
        public void RefusedHeaderRewrite_KeepsFile()
        {
            string path = Write("1.3.0.0", Rows(2));
            var w = new DataFileWriter(0);
            Assert.True(w.OpenWithHeader(path));
            w.GotoEndofStream();
            // The header rewrite is refused, but the stream stays at the end, so the next row is
            // still appended.
            Assert.False(w.ModifyDataHeader(Schedule("b.sch")));
            Assert.True(w.WriteData(Row(2)));
            // Finalizing also rewrites the header, so it fails too, yet the following write still
            // succeeds and all four rows read back.
            Assert.False(w.DataFinalize(eCoDevRunStatus.Finished));
            Assert.True(w.WriteData(Row(3)));
            w.Close();
            Assert.Equal(4, ReadAll(path).g.Count);
        }
    }
}
