/*
 * Checks that DataFileReader reads binary ZMF result files, in the current layout and the older
 * 1100 one, and that DataFileWriter copies them. WriteNew and WriteOld build each file by
 * serializing a header struct and then three record structs with CoSerialize, with nothing between
 * them. Tests compare what the reader exposes against the values Info and Rec put in: header
 * fields, rows from the streaming ReadDatas overload, the UrdbList, UsedList and UrgdList path
 * after Analysis, and raw records from ReadRawDatas. Copy reads a file into UrdbList and writes it
 * back, optionally editing rows first.
 */
using System.Text;
using CommonLib;
using LantaDor.Data;
using LantaDor.Data.BZMData;
using LantaDor.Data.SMData;
using Xunit;

namespace LantaDor.Tests
{
    public class ZmfTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "zmf_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Whole seconds, so the millisecond tick counts written by Info convert back to exactly
        /// Begin and Begin plus two hours.
        /// </summary>
        static readonly DateTime Begin = new DateTime(2024, 1, 2, 3, 4, 5);

        public ZmfTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// Fixed-width field: the UTF-8 text followed by zeros up to n bytes; text longer than n
        /// makes CopyTo throw.
        /// </summary>
        static byte[] Str(string s, int n)
        {
            byte[] b = new byte[n];
            Encoding.UTF8.GetBytes(s).CopyTo(b, 0);
            return b;
        }

        static stBzaSifInfo Sif(byte b)
        {
            return new stBzaSifInfo { Type = 1, board_ver = new byte[] { b, 2, 3, 4 }, fw_ver = new byte[] { 5, 6, 7, b }, serial = Str("SN" + b, 16) };
        }

        static stBzaResInfo Info(int minor)
        {
            return new stBzaResInfo
            {
                version = new stBzaVersion { Major = 1, Minor = minor },
                rtc_begin = new stBzaRtc { tick = Begin.Ticks / TimeSpan.TicksPerMillisecond },
                rtc_end = new stBzaRtc { tick = Begin.AddHours(2).Ticks / TimeSpan.TicksPerMillisecond },
                techfile = Str("tech.seq", 256), user = Str("kim", 64), memo = Str("memo", 256), batid = Str("B1", 64), Capa = 2.5
            };
        }

        // Three rows of one cycle: step 1 at +1 A (0 h, 1 h), then step 2 at -3 A (2 h).
        // Trapezoid: +1 Ah, then -1 Ah, so the absolute total is 2 Ah and the net 0.
        static double Idc(int i) { return i < 2 ? 1 : -3; }

        /// <summary>
        /// TestTime advances one hour per row, matching the hours of the Idc comment, and nTaskNo
        /// gives steps 1, 1, 2; frequency, Zre, Zim, Vdc and temperature differ per row so a
        /// mixed-up row fails.
        /// </summary>
        static stDefBzaTestData Rec(int i)
        {
            var r = new stDefBzaTestData(0)
            {
                mType = 1, TestTime = i * 3600, nCycle = 1, CycleTime = i * 3600, nTaskNo = i < 2 ? 1 : 2, TaskTime = 10 * i,
                iacrng = 0.1, vdcrng = 5, fFreq = 1000.0 / (i + 1), real = 0.01 * (i + 1), img = -0.002 * (i + 1),
                Idc = Idc(i), Vdc = 3.6 + 0.1 * i, Veoc = 3.5, Temperature = 25 + i
            };
            // Twelve channels flattened as k to mdata[k / 4].mdata[k % 4]; channel k has Vdc 3 +
            // 0.01k, so channel 11 reads 3.11 and channel 5 reads 3.05 in the Auxs checks.
            for (int k = 0; k < 12; k++)
                r.mdata[k / 4].mdata[k % 4] = new stBzaChData { Vdc = 3 + k * 0.01, Zre = k + 1 + i, Zim = -(k + 1) };
            return r;
        }

        string WriteNew()
        {
            string path = Path.Combine(_dir, "new.zmf");
            var head = new stResHeader { mInfo = Info(2), inf_sif = Sif(1), inf_sifch = Sif(9) };
            var buf = new List<byte>(CoSerialize.StructureToByteArray(head));
            // Header then three records back to back, so the file is one header plus three record
            // sizes long, which the copy test compares.
            for (int i = 0; i < 3; i++) buf.AddRange(CoSerialize.StructureToByteArray(Rec(i)));
            File.WriteAllBytes(path, buf.ToArray());
            return path;
        }

        static DataFileReader Open(string path)
        {
            var r = new DataFileReader();
            Assert.True(r.Open(path));
            return r;
        }

        static List<(UnitReportGeneralData g, UnitSMEisData e)> Stream(DataFileReader r)
        {
            var rows = new List<(UnitReportGeneralData, UnitSMEisData)>();
            // Stops at the first code other than 0; the cycle data is not checked.
            while (r.ReadDatas(out UnitReportGeneralData g, out UnitReportCycleData c, out UnitSMEisData e) == 0)
                rows.Add((g, e));
            return rows;
        }

        static void AssertEis(UnitSMEisData e, int i, bool aux = true)
        {
            Assert.Equal(1000.0 / (i + 1), e.Frequency, 9);
            Assert.Equal(0.01 * (i + 1), e.Zre, 9);
            Assert.Equal(-0.002 * (i + 1), e.Zim, 9);
            Assert.Equal(3.6 + 0.1 * i, e.Vdc, 9);
            Assert.Equal(Idc(i), e.Idc, 9);
            Assert.Equal(25 + i, e.Temperature, 9);
            for (int k = 0; k < 12; k++)
            {
                // Old-layout records carry no channel data, so with aux false every aux value must
                // be 0.
                Assert.Equal(aux ? k + 1 + i : 0, e.AuxZre[k], 9);
                Assert.Equal(aux ? -(k + 1) : 0, e.AuxZim[k], 9);
            }
        }

        [Fact]
        public void Read_HeaderAndStreamingRows()
        {
            var r = Open(WriteNew());
            try
            {
                var h = r.DataHeaderValues;
                Assert.Equal("1.2.0.0", r.Version);
                Assert.Equal(Begin, h.StartTime);
                Assert.Equal(Begin.AddHours(2), h.EndTime);
                Assert.Equal("tech.seq", h.OrderNo);
                Assert.Equal("1.2.3.4", h.SIFVersion);
                Assert.Equal("5.6.7.1", h.FirmVer);
                Assert.Equal("9.2.3.4,5.6.7.9,SN9", h.AppVer);
                var rpt = h.seqDataSet.SeqDataList[0].Report;
                Assert.Equal(("kim", "memo", "B1", 2.5), (rpt.Name, rpt.Memo, rpt.CellType, rpt.CellCapacity));

                var rows = Stream(r);
                Assert.Equal(3, rows.Count);
                for (int i = 0; i < 3; i++)
                {
                    AssertEis(rows[i].e, i);
                    Assert.Equal(3.11, rows[i].g.Auxs[11], 9);
                }
                Assert.Equal(new[] { 1, 1, 2 }, rows.Select(x => x.g.TotalStep));
                // AbsQ sums trapezoid charge magnitudes: 0 at row 0, +1 Ah over the first hour,
                // then |(1 + -3) / 2 × 1| = 1 Ah, giving 2 at row 2.
                Assert.Equal(new[] { 0.0, 1.0, 2.0 }, rows.Select(x => Math.Round(x.e.AbsQ, 9)));
                // Row 2 opens step 2 yet already holds 1 Ah, so the segment leading into a step's
                // first row counts toward that step.
                Assert.Equal(1.0, rows[2].g.StepAbsQ, 9);
            }
            finally { r.Close(); }
        }

        [Fact]
        public void Read_ListPathAnalysis()
        {
            var r = Open(WriteNew());
            try
            {
                // The no-out overload only fills UrdbList with the three raw records; UrgdList and
                // UsedList are built by Analysis.
                while (r.ReadDatas() == 0) { }
                Assert.Equal(3, r.UrdbList.Count);
                r.Analysis();
                Assert.Equal(3, r.UrgdList.Count);
                for (int i = 0; i < 3; i++) AssertEis(r.UsedList[i], i);
                Assert.Equal(new[] { 1, 1, 2 }, r.UrgdList.Select(x => x.TotalStep));
                Assert.Equal(new[] { 0.0, 1.0, 2.0 }, r.UsedList.Select(x => Math.Round(x.AbsQ, 9)));
                // Per-step charge: 0 at row 0, the first hour's 1 Ah at row 1, and at row 2 the 1
                // Ah magnitude of the segment entering step 2.
                Assert.Equal(new[] { 0.0, 1.0, 1.0 }, r.UrgdList.Select(x => Math.Round(x.StepAbsQ, 9)));
                Assert.Equal(3.05, r.UrgdList[0].Auxs[5], 9);
                // an EIS row of the list path edits the record it came from
                r.UsedList[1].ZRE = 9.5;
                // A list entry's RawData is a ZmfData wrapping the record struct, whose real field
                // shows the edit.
                Assert.Equal(9.5, ((ZmfData)r.UrdbList[1].RawData).RawData.real);
            }
            finally { r.Close(); }
        }

        [Fact]
        public void ReadRawDatas_ReturnsRecordsThenNull()
        {
            var r = Open(WriteNew());
            try
            {
                for (int i = 0; i < 3; i++)
                {
                    var d = Assert.IsType<stDefBzaTestData>(r.ReadRawDatas());
                    // mdata[1].mdata[2] is flat channel 6, so its Vdc is 3.06.
                    Assert.Equal((Idc(i), 1000.0 / (i + 1), 3.0 + 0.01 * 6), (d.Idc, d.fFreq, d.mdata[1].mdata[2].Vdc));
                }
                Assert.Null(r.ReadRawDatas());
            }
            finally { r.Close(); }
        }

        // Copies src with DataFileWriter(ZMF): the reader's header, then every row after edit.
        string Copy(string src, Action<List<UnitRawDataBase>> edit)
        {
            string copy = Path.Combine(_dir, "copy.zmf");
            var r = Open(src);
            var w = new DataFileWriter(1, DataFileReader.eFileType.ZMF);
            try
            {
                // UrdbList must be filled before writing, and SmHeader is handed to the writer
                // after Create and before WriteHeader.
                while (r.ReadDatas() == 0) { }
                Assert.True(w.Create(copy));
                w.SmHeader = r.SmHeader;
                Assert.True(w.WriteHeader());
                edit(r.UrdbList);
                // Each record is written from its ZmfData, so edits made through the
                // UnitRawDataBase properties reach the copy.
                foreach (var u in r.UrdbList) Assert.True(w.WriteData((ZmfData)u.RawData));
            }
            finally { w.Close(); r.Close(); }
            return copy;
        }

        [Fact]
        public void CopyAndEdit_WritesFileThatReadsBack()
        {
            string copy = Copy(WriteNew(), rows =>
            {
                var edit = rows[1];
                edit.ZRE = 7; edit.ZIM = -8; edit.VDC = 4.1; edit.IDC = 0.5; edit.EOC = 3.3; edit.TEMPERATURE = 40;
            });
            // Edits change values, not sizes: the copy must be as long as new.zmf, which WriteNew
            // wrote in the same folder.
            Assert.Equal(new FileInfo(Path.Combine(_dir, "new.zmf")).Length, new FileInfo(copy).Length);
            var c = Open(copy);
            try
            {
                Assert.Equal("tech.seq", c.DataHeaderValues.OrderNo);
                var rows = Stream(c);
                Assert.Equal(3, rows.Count);
                AssertEis(rows[0].e, 0);
                AssertEis(rows[2].e, 2);
                var e = rows[1].e;
                Assert.Equal((7.0, -8.0, 4.1, 0.5, 3.3, 40.0), (e.Zre, e.Zim, e.Vdc, e.Idc, e.Eoc, e.Temperature));
                // Frequency was not edited and keeps row 1's 500.
                Assert.Equal(1000.0 / 2, e.Frequency, 9);
            }
            finally { c.Close(); }
        }

        string WriteOld()
        {
            string path = Path.Combine(_dir, "old.zmf");
            // The 1100 layout has its own header struct and stDefBzaTestData20 records, copied
            // field by field from Rec without vdcrng or channel data, which is why aux values read
            // back as zero.
            var head = new stResHeader1100 { mInfo = Info(1), inf_sif = Sif(1), inf_sifch = Sif(9) };
            var buf = new List<byte>(CoSerialize.StructureToByteArray(head));
            for (int i = 0; i < 3; i++)
            {
                var n = Rec(i);
                buf.AddRange(CoSerialize.StructureToByteArray(new stDefBzaTestData20
                {
                    mType = n.mType, TestTime = n.TestTime, nCycle = n.nCycle, CycleTime = n.CycleTime, nTaskNo = n.nTaskNo, TaskTime = n.TaskTime,
                    iacrng = n.iacrng, fFreq = n.fFreq, real = n.real, img = n.img, Idc = n.Idc, Vdc = n.Vdc, Veoc = n.Veoc, Temperature = n.Temperature
                }));
            }
            File.WriteAllBytes(path, buf.ToArray());
            return path;
        }

        [Fact]
        public void Read_OldLayout1100()
        {
            var r = Open(WriteOld());
            try
            {
                Assert.Equal("1.1.0.0", r.Version);
                Assert.Equal(Begin, r.DataHeaderValues.StartTime);
                Assert.Equal("kim", r.DataHeaderValues.seqDataSet.SeqDataList[0].Report.Name);
                var rows = Stream(r);
                Assert.Equal(3, rows.Count);
                for (int i = 0; i < 3; i++) AssertEis(rows[i].e, i, false);
                Assert.Equal(new[] { 1, 1, 2 }, rows.Select(x => x.g.TotalStep));
            }
            finally { r.Close(); }
        }

        [Fact]
        public void CopyOldLayout1100_WritesFileThatReadsBack()
        {
            string src = WriteOld();
            // With no edit, a copied old-layout file must match its source byte for byte, so
            // reading and writing keep the 1100 header and record layout.
            Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(Copy(src, rows => { })));
        }
    }
}
