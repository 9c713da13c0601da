/*
 * Round-trips RFD and WCD data files through DataFileWriter and DataFileReader. The RFD tests
 * write six fixed records, then reread them in several ways: streamed report rows and cycles, a
 * full list followed by Analysis, raw record reads, copies made through the instance and static
 * writers, edited rows, older header layouts and a truncated tail. The WCD tests build a deflated
 * header by hand and write rows either as version 1.1 BinaryFormatter objects or in the later
 * flag-prefixed binary layout. They then check that the rows come back in the charge unit the
 * reader was constructed with. xUnit builds a new instance per test, so each test gets its own
 * temp folder, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using CommonLib;
using LantaDor.Data;
using Xunit;
using Rfd = LantaDor.Data.RfdDataFile;

namespace LantaDor.Tests
{
    public class RfdWcdTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "rfdwcd_" + Guid.NewGuid().ToString("N"));
        public RfdWcdTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        #region RFD helpers
        /// <summary>
        /// Copies each character as an sbyte into a zeroed n-byte buffer, giving the fixed-width
        /// text fields of the header; s must be no longer than n.
        /// </summary>
        static sbyte[] S(string s, int n) { var b = new sbyte[n]; for (int i = 0; i < s.Length; i++) b[i] = (sbyte)s[i]; return b; }

        /// <summary>
        /// Derived fields let one value check several columns: for Rec(3,…,3.70f,0.2f,0), chgenergy
        /// is 0.8, voltage2 is 0.37, voltage3 is 0.037 and temp is 28.
        /// </summary>
        static Rfd.ResultData Rec(float t, uint cyc, uint step, float i, float v, float chg, float dis) => new Rfd.ResultData
        {
            timepoint = t, cycleno = cyc, stepno = step, current = i, voltage = v, chgcapacity = chg, discapacity = dis,
            chgenergy = chg * 4, disenergy = dis * 3, voltage2 = v / 10, voltage3 = v / 100, temp = 25 + t
        };

        // Cycle 1: a rest ending at 3.60 V, then a charge at 1 A; cycle 2: a discharge at -1 A, whose last
        // record repeats the timepoint before it and is dropped by the report readers.
        static readonly Rfd.ResultData[] Recs =
        {
            Rec(1, 1, 1, 0, 3.60f, 0, 0), Rec(2, 1, 2, 1, 3.65f, 0.1f, 0), Rec(3, 1, 2, 1, 3.70f, 0.2f, 0),
            Rec(4, 2, 3, -1, 3.50f, 0, 0.1f), Rec(5, 2, 3, -1, 3.40f, 0, 0.25f), Rec(5, 2, 3, -1, 3.30f, 0, 0.3f),
        };

        /// <summary>
        /// The end time leaves minutes and seconds unset, which is why End has zero minutes and
        /// seconds; the text fields use the widths S pads them to.
        /// </summary>
        static Rfd.RfdHeader Header() => new Rfd.RfdHeader
        {
            syear = 2024, smonth = 3, sday = 5, shh = 10, smm = 20, ssec = 30, eyear = 2024, emonth = 3, eday = 6, ehh = 11,
            weight = 2, crate = 1, schfilename = S("sch.cct", 80), sampleno = S("S01", 10), tester = S("Kim", 8),
            CycMaker = S("mk", 16), memo = S("memo", 100)
        };

        static readonly DateTime Start = new DateTime(2024, 3, 5, 10, 20, 30), End = new DateTime(2024, 3, 6, 11, 0, 0);

        /// <summary>
        /// RfdHeader must be assigned before WriteHeader, and each record is written wrapped in
        /// UnitRfdData.
        /// </summary>
        string WriteRfd(IEnumerable<Rfd.ResultData> recs, string name = "a.rfd")
        {
            var path = Path.Combine(_dir, name);
            var w = new DataFileWriter(0, DataFileReader.eFileType.RFD);
            Assert.True(w.Create(path));
            w.RfdHeader = Header();
            Assert.True(w.WriteHeader());
            foreach (var r in recs) Assert.True(w.WriteData(new Rfd.UnitRfdData(r)));
            w.Close();
            return path;
        }

        /// <summary>
        /// unitC selects the charge unit the reader reports in; only the WCD tests pass true.
        /// </summary>
        static DataFileReader Open(string path, bool unitC = false)
        {
            var r = new DataFileReader(unitC);
            Assert.True(r.Open(path));
            return r;
        }

        /// <summary>
        /// A do-while is used so the rows handed out by the final call, the one returning -1, are
        /// still collected; the reader is closed afterwards.
        /// </summary>
        static (List<UnitReportGeneralData> g, List<UnitReportCycleData> c) Stream(DataFileReader r)
        {
            var g = new List<UnitReportGeneralData>();
            var c = new List<UnitReportCycleData>();
            int ret;
            do
            {
                ret = r.ReadDatas(out var og, out var oc, true);
                if (og != null) g.Add(og);
                if (oc != null) c.Add(oc);
            } while (ret != -1);
            r.Close();
            return (g, c);
        }

        /// <summary>
        /// Packs the compared fields into nested tuples so Assert.Equal compares whole rows by
        /// value.
        /// </summary>
        static object Key(UnitReportGeneralData x) => (x.TestTime, x.StepTime, x.CycleTime, x.StepNo, x.CycleNo, x.TotalStep,
            (x.Voltage, x.Current, x.Ocp, x.ChgQ, x.DchgQ, x.AccQ, x.ChgWh, (x.Auxiliary, x.Auxs[1], x.Temperature)));

        /// <summary>
        /// Reads raw ResultData records until ReadRfdData returns false; these raw reads keep the
        /// repeated-timepoint record that the report readers drop.
        /// </summary>
        static List<Rfd.ResultData> Records(string path)
        {
            var r = Open(path);
            var l = new List<Rfd.ResultData>();
            while (r.ReadRfdData(out var d)) l.Add(d);
            r.Close();
            return l;
        }
        #endregion

        [Fact]
        public void Rfd_ReadDatas_StreamsRowsCyclesAndHeader()
        {
            var r = Open(WriteRfd(Recs));
            var h = r.DataHeaderValues;
            var rep = h.seqDataSet.SeqDataList[0].Report;
            Assert.Equal((Start, End, "sch.cct", "S01", "Kim", "memo"),
                (h.StartTime, h.EndTime, h.seqDataSet.FileName, rep.ProductInfo, rep.Name, rep.Memo));
            var (g, c) = Stream(r);

            // Six records give five rows because the last one repeats timepoint 5 and is dropped.
            Assert.Equal(5, g.Count);
            var x = g[2];
            // The third record (t=3) is in step 2, which began after the rest ended at 1 s, so its
            // step time is 3−1 = 2 s, while cycle time counts from 0 and gives 3 s.
            Assert.Equal((TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(3), 2, 1, 2),
                (x.TestTime, x.StepTime, x.CycleTime, x.StepNo, x.CycleNo, x.TotalStep));
            Assert.Equal(new[] { 3.70, 1, 0.2, 0, 0.8, 0.37, 0.037, 28 },
                new[] { x.Voltage, x.Current, x.ChgQ, x.DchgQ, x.ChgWh, x.Auxiliary, x.Auxs[1], x.Temperature }.Select(v => Math.Round(v, 5)));
            // The charge step follows a rest that ended at 3.60 V: that is its Ocp, not its own first 3.65 V.
            Assert.Equal(3.60, g[1].Ocp, 5);
            // DchgQ stays 0.25 from the record at t=5; the dropped duplicate's 0.3 never reaches a
            // row.
            Assert.Equal(0.25, g[4].DchgQ, 5);

            Assert.Equal(new[] { 1, 2 }, c.Select(y => y.CycleNo));
            Assert.Equal(0.2, c[0].ChgQ, 5);
            Assert.Equal(0.25, c[1].DChgQ, 5);
        }

        [Fact]
        public void Rfd_ListAnalysis_GivesStreamRowsAndLastCycle()
        {
            var path = WriteRfd(Recs);
            var (g, c) = Stream(Open(path));

            var r = Open(path);
            // ReadDatas with no arguments fills the reader's lists; GetDataCount counts all six
            // records, while Analysis builds the same five rows and two cycles as streaming and
            // sets DataCount to 5.
            while (r.ReadDatas() != -1) { }
            Assert.Equal(6, r.GetDataCount());
            r.Analysis();
            Assert.Equal(g.Select(Key), r.UrgdList.Select(Key));
            Assert.Equal(c.Select(y => (y.CycleNo, y.ChgQ, y.DChgQ, y.AccQ, y.VAvg)),
                r.UrcdList.Select(y => (y.CycleNo, y.ChgQ, y.DChgQ, y.AccQ, y.VAvg)));
            Assert.Equal(5, r.DataHeaderValues.DataCount);
            r.Close();
        }

        [Fact]
        public void Rfd_RawRecordReaders()
        {
            var path = WriteRfd(Recs);
            using (var fs = File.OpenRead(path))
            {
                var h = default(Rfd.RfdHeader);
                // The static ReadHeader reports Ver 2 even though Header() sets none, so the
                // version comes from the writer.
                Assert.True(Rfd.ReadHeader(fs, ref h));
                Assert.Equal((2, 2024, 2024, "sch.cct"), (h.Ver, h.syear, h.eyear, new string(h.schfilename.TakeWhile(b => b != 0).Select(b => (char)b).ToArray())));
                var d = default(Rfd.ResultData);
                var v = new List<float>();
                while (Rfd.ReadData(fs, ref d) == 0) v.Add(d.voltage);
                Assert.Equal(Recs.Select(y => y.voltage), v);
                Assert.Equal(-1, Rfd.ReadData(fs, ref d));
            }

            var r = Open(path);
            // ReadRfdData, ReadRawDatas and ReadData all advance one shared position, so they
            // return the records at timepoints 1, 2, 3 and then 4 in turn.
            Assert.True(r.ReadRfdData(out var d1));
            Assert.Equal(1f, d1.timepoint);
            Assert.Equal(2f, ((Rfd.ResultData)r.ReadRfdData()).timepoint);
            Assert.Equal(3f, ((Rfd.ResultData)r.ReadRawDatas()).timepoint);
            Assert.Equal(1, r.CurrCycle);
            var u = Assert.IsType<UnitRawData>(r.ReadData());
            // The fourth record has -1 A and maps to DCHG; its Auxs are voltage2 and voltage3
            // (0.35, 0.035) and its temperature is 25+4 = 29.
            Assert.Equal((TimeSpan.FromSeconds(4), 3, 2, DataFile.eCellStatus.DCHG), (u.TestTime, u.StepIndex, u.CycleIndex, u.CellStatus));
            Assert.Equal(new[] { 3.5, -1, 0.35, 0.035, 29 }, new[] { u.Voltage, u.Current, u.Auxs[0], u.Auxs[1], u.Temperature }.Select(y => Math.Round(y, 5)));
            Assert.IsType<UnitRawData>(r.ReadData());
            Assert.IsType<UnitRawData>(r.ReadData());
            // After the sixth record, ReadData yields a DataFileTail carrying the header's end
            // time; raw reads then report nothing.
            var tail = Assert.IsType<DataFileTail>(r.ReadData());
            Assert.Equal((3L, End), (tail.DataCount, tail.EndTime));
            Assert.False(r.ReadRfdData(out _));
            Assert.Null(r.ReadRawDatas());
            r.Close();
        }

        [Fact]
        public void Rfd_WriterCopiesHeaderFromReader()
        {
            var src = Open(WriteRfd(Recs));
            var path = Path.Combine(_dir, "copy.rfd");
            var w = new DataFileWriter(0, DataFileReader.eFileType.RFD);
            Assert.True(w.Create(path));
            // The header is taken unchanged from the source reader, and every raw record,
            // including the repeated-timepoint one, is copied, so Records(path) equals Recs
            // exactly.
            w.RfdHeader = src.RfdHeader;
            Assert.True(w.WriteHeader());
            while (src.ReadRfdData(out var d)) Assert.True(w.WriteData(d));
            w.Close();
            src.Close();

            var r = Open(path);
            Assert.Equal((Start, End, (short)2024), (r.DataHeaderValues.StartTime, r.DataHeaderValues.EndTime, r.RfdHeader.syear));
            r.Close();
            Assert.Equal(Recs, Records(path));
        }

        [Fact]
        public void Rfd_EditedRowsAreWritten()
        {
            var src = Open(WriteRfd(Recs));
            // The lists filled by ReadDatas remain usable after Close, so rows can be edited and
            // rewritten.
            while (src.ReadDatas() != -1) { }
            src.Close();
            var b = src.UrdbList[0];
            // Edits go through two paths: the UrdbList entry's own properties and the UnitRfdData
            // behind RawData. Both reach the written record, with AUX1 and AUX2 (or Auxs[0] and
            // Auxs[1]) landing in voltage2 and voltage3.
            b.Current = 2; b.Voltage = 4.1; b.AUX1 = 0.5; b.AUX2 = 0.6; b.AUX3 = 0.9; b.TEMPERATURE = 30;
            var u = (Rfd.UnitRfdData)src.UrdbList[1].RawData;
            u.Current = -3; u.Voltage = 4.2; u.Auxs = new double[] { 0.7, 0.8, 0 }; u.Temperature = 31;
            ((Rfd.UnitRfdData)src.UrdbList[2].RawData).Auxiliary = 0.4;

            var path = Path.Combine(_dir, "edit.rfd");
            var w = new DataFileWriter(0, DataFileReader.eFileType.RFD);
            Assert.True(w.Create(path));
            w.RfdHeader = src.RfdHeader;
            Assert.True(w.WriteHeader());
            foreach (var x in src.UrdbList) Assert.True(w.WriteData(x.RawData));
            w.Close();
            // WriteData after Close returns false instead of writing.
            Assert.False(w.WriteData(src.UrdbList[0].RawData));

            var l = Records(path);
            Assert.Equal((2f, 4.1f, 0.5f, 0.6f, 30f), (l[0].current, l[0].voltage, l[0].voltage2, l[0].voltage3, l[0].temp));
            Assert.Equal((-3f, 4.2f, 0.7f, 0.8f, 31f), (l[1].current, l[1].voltage, l[1].voltage2, l[1].voltage3, l[1].temp));
            // Setting Auxiliary alone changes only voltage2, leaving voltage3 as written
            // originally; records from the fourth on are untouched.
            Assert.Equal((0.4f, Recs[2].voltage3), (l[2].voltage2, l[2].voltage3));
            Assert.Equal(Recs.Skip(3), l.Skip(3));
        }

        [Fact]
        public void Rfd_ReadHeader_GivesSampleNoAsProductInfo()
        {
            var h = Open(WriteRfd(Recs)).ReadHeader();
            // The sample number becomes the report's ProductInfo.
            Assert.Equal(("S01", Start, "sch.cct"), (h.seqDataSet.SeqDataList[0].Report.ProductInfo, h.StartTime, h.seqDataSet.FileName));
        }

        [Theory]
        [InlineData(2)]
        [InlineData(1)]
        [InlineData(0)]
        public void Rfd_HeaderVersions_ReadAndCopy(short ver)
        {
            var h = Header();
            // Versions 2 and 1 store the year as 124, yet the file must read back as Start. The
            // old layout has no Ver field and a 14-byte file name. Each file is that header
            // followed by the first two records, serialized raw.
            byte[] hb = ver == 2
                ? CoSerialize.StructureToByteArray(new Rfd.RfdHeader { Ver = 2, syear = 124, smonth = 3, sday = 5, shh = 10, smm = 20, ssec = 30, eyear = 124, emonth = 3, eday = 6, ehh = 11, schfilename = h.schfilename, sampleno = h.sampleno, tester = h.tester, CycMaker = h.CycMaker, memo = h.memo })
                : ver == 1
                ? CoSerialize.StructureToByteArray(new Rfd.RfdHeaderV1 { Ver = 1, syear = 124, smonth = 3, sday = 5, shh = 10, smm = 20, ssec = 30, eyear = 124, emonth = 3, eday = 6, ehh = 11, schfilename = h.schfilename, sampleno = h.sampleno, tester = h.tester, CycMaker = h.CycMaker, memo = h.memo })
                : CoSerialize.StructureToByteArray(new Rfd.OldRfdHeader { syear = 124, smonth = 3, sday = 5, shh = 10, smm = 20, ssec = 30, eyear = 124, emonth = 3, eday = 6, ehh = 11, schfilename = S("sch.cct", 14), sampleno = h.sampleno, tester = h.tester, CycMaker = h.CycMaker, memo = h.memo });
            var path = Path.Combine(_dir, "v.rfd");
            File.WriteAllBytes(path, hb.Concat(Recs.Take(2).SelectMany(x => CoSerialize.StructureToByteArray(x))).ToArray());

            // Read, then copy with the static writers, and read the copy back.
            var src = Open(path);
            var copy = Path.Combine(_dir, "vc.rfd");
            using (var fs = File.Create(copy))
            {
                // The copy uses the static WriterHeader and WriteData on a plain stream, then both
                // files are checked for the same header fields and rows.
                Assert.True(Rfd.WriterHeader(fs, src.RfdHeader));
                while (src.ReadRfdData(out var d)) Assert.True(Rfd.WriteData(fs, d));
            }
            src.Close();
            foreach (var p in new[] { path, copy })
            {
                var r = Open(p);
                Assert.Equal((Start, End, "sch.cct", "Kim"), (r.DataHeaderValues.StartTime, r.DataHeaderValues.EndTime,
                    r.DataHeaderValues.seqDataSet.FileName, r.DataHeaderValues.seqDataSet.SeqDataList[0].Report.Name));
                var (g, c) = Stream(r);
                Assert.Equal(new[] { 3.60, 3.65 }, g.Select(x => Math.Round(x.Voltage, 5)));
                // Both records belong to cycle 1, giving a single cycle row.
                Assert.Single(c);
            }
        }

        [Fact]
        public void Rfd_TruncatedLastRecordEndsTheData()
        {
            var path = WriteRfd(Recs.Take(3));
            // Fifty trailing zero bytes do not form a full record, so they add no row, no cycle
            // and no count.
            using (var fs = new FileStream(path, FileMode.Append)) fs.Write(new byte[50], 0, 50);
            var (g, c) = Stream(Open(path));
            Assert.Equal(3, g.Count);
            Assert.Single(c);
            var r = Open(path);
            while (r.ReadDatas() != -1) { }
            Assert.Equal(3, r.GetDataCount());
            r.Close();
        }

        [Fact]
        public void Rfd_NegativeDischargeCapacity_DchgQ0AgainstFirstCycle()
        {
            // Discharge capacities stored negative: cycle 1 discharges 0.2, cycle 2 discharges 0.1.
            var (_, c) = Stream(Open(WriteRfd(new[] { Rec(1, 1, 1, 1, 3.7f, 0.2f, 0), Rec(2, 1, 2, -1, 3.5f, 0.2f, -0.2f), Rec(3, 2, 3, -1, 3.4f, 0, -0.1f) })));
            Assert.Equal(new[] { 100.0, 50 }, c.Select(y => Math.Round(y.DchgQ_Q0, 6)));
        }

        #region WCD helpers
        /// <summary>
        /// Rows are built from i so row 1 and row 2 differ in every field; only row 2 is a rest
        /// row.
        /// </summary>
        static GridGenRowData Gen(int i) => new GridGenRowData
        {
            Index = i, TestTime = TimeSpan.FromSeconds(10 * i), CycNo = i, CycTime = TimeSpan.FromSeconds(i), StepNo = i + 1,
            StepTime = TimeSpan.FromSeconds(2 * i), Current = 0.5 * i, Voltage = 3 + i, AuxV1 = 0.1 * i, Temp = 20 + i, Ocp = 3.5,
            Power = 2 * i, Load = 6, AccQ = 0.25 * i, AbsQ = 0.5 * i, IRange = "R" + i, Rest = i == 2
        };

        static GridCycRowData Cyc(int i) => new GridCycRowData
        {
            Index = i, CycNo = i, ChgQ = 0.2 * i, DchgQ = 0.1 * i, AccQ = 0.1, ChgE = 0.8 * i, DchgE = 0.3 * i, AccE = 0.5,
            CEff = 50, EEff = 37.5, MaxV = 4 + i, ChgLV = 4.1, DchgLV = 3.1, ChgQs = 0.4 * i, DchgQs = 0.2 * i
        };

        // The charges of a file kept in coulombs are 3600 times larger.
        static T InUnit<T>(T row, bool c) where T : class
        {
            // Mutates and returns the same row so it can be used inline; only charge fields are
            // scaled, and energies and efficiencies stay as they are.
            var k = c ? 3600 : 1;
            if (row is GridGenRowData g) { g.AccQ *= k; g.AbsQ *= k; }
            if (row is GridCycRowData y) { y.ChgQ *= k; y.DchgQ *= k; y.ChgQs *= k; y.DchgQs *= k; y.AccQ *= k; }
            return row;
        }

        // Header as the reader reads it: a DataHeaderBase holding the deflated DataHeaderValues, sized to itself.
        static byte[] WcdHeader(string ver, bool unitC)
        {
            // The first serialization only measures the header; the second carries that measured
            // size in HeaderSize.
            var hb = new DataHeaderBase { Version = ver, HeaderData = CoCompress.DeflateCompress(new DataHeaderValues { UnitCoulomb = unitC }.ToByteArray()) };
            hb.HeaderSize = hb.ToByteArray().Length;
            return hb.ToByteArray();
        }

        // Version 1.1 rows as BinaryFormatter objects; the unset RawDataBase member is of a type without [Serializable].
        sealed class NullSurrogate : ISerializationSurrogate
        {
            /// <summary>
            /// Writes no data for the member and hands the object back unchanged when reading.
            /// </summary>
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context) { }
            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector) => obj;
        }

        static byte[] Obj(object o)
        {
            var ss = new SurrogateSelector();
            // The surrogate is registered for UnitRawDataBase in every streaming context, so
            // BinaryFormatter can serialize the report rows that hold it.
            ss.AddSurrogate(typeof(UnitRawDataBase), new StreamingContext(StreamingContextStates.All), new NullSurrogate());
            var ms = new MemoryStream();
            new BinaryFormatter { SurrogateSelector = ss }.Serialize(ms, o);
            return ms.ToArray();
        }

        // A general row of version 1.2-1.5 as ReadWcdBinary reads it, behind its false flag.
        static byte[] GenBytes(GridGenRowData g)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            // TimeSpans go in as ticks and the doubles in a fixed order, followed by the
            // length-prefixed IRange string and the Rest flag; this order must match the reader
            // field for field.
            bw.Write(false); bw.Write(g.Index); bw.Write(g.TestTime.Ticks); bw.Write(g.CycNo); bw.Write(g.CycTime.Ticks);
            bw.Write(g.StepNo); bw.Write(g.StepTime.Ticks);
            foreach (var d in new[] { g.Current, g.Voltage, g.AuxV1, g.Temp, g.Ocp, g.Power, g.Load, g.AccQ, g.AbsQ }) bw.Write(d);
            bw.Write(g.IRange); bw.Write(g.Rest);
            return ms.ToArray();
        }

        string WriteWcd(string ver, bool fileC, Action<DataFileWriter> tail = null)
        {
            var path = Path.Combine(_dir, "a.wcd");
            var w = new DataFileWriter(0, DataFileReader.eFileType.WCD);
            Assert.True(w.Create(path));
            Assert.True(w.WriteHeader(WcdHeader(ver, fileC)));
            // Version 1.1 writes two general then two cycle rows as BinaryFormatter objects. Later
            // versions write two binary general rows, a single true byte, then cycle rows through
            // WriteData. All rows are scaled into the file's unit, and the tail callback runs only
            // for the later layout.
            if (ver == "1.1.0.0")
            {
                foreach (var i in new[] { 1, 2 }) Assert.True(w.WriteBinaryData(Obj(new UnitReportGeneralData(InUnit(Gen(i), fileC)))));
                foreach (var i in new[] { 1, 2 }) Assert.True(w.WriteBinaryData(Obj(new UnitReportCycleData(InUnit(Cyc(i), fileC)))));
            }
            else
            {
                foreach (var i in new[] { 1, 2 }) Assert.True(w.WriteBinaryData(GenBytes(InUnit(Gen(i), fileC))));
                Assert.True(w.WriteBinaryData(new byte[] { 1 }));
                foreach (var i in new[] { 1, 2 }) Assert.True(w.WriteData(InUnit(Cyc(i), fileC)));
                tail?.Invoke(w);
            }
            w.Close();
            return path;
        }

        /// <summary>
        /// Charges are rounded to nine places so the 3600 scaling between file and reader units
        /// cannot fail the comparison on float noise.
        /// </summary>
        static object GenKey(UnitReportGeneralData x) => (x.TestTime, x.CycleNo, x.CycleTime, x.StepNo, x.StepTime, x.Range, x.Rest,
            (x.Current, x.Voltage, x.Auxiliary, x.Temperature, x.Ocp, x.Power, x.Load, (Math.Round(x.AccQ, 9), Math.Round(x.AbsQ, 9))));

        static object CycKey(UnitReportCycleData x) => (x.CycleNo, Math.Round(x.ChgQ, 9), Math.Round(x.DChgQ, 9), Math.Round(x.AccQ, 9),
            x.ChgEgy, x.DChgEgy, x.AccEgy, (x.CoulEff, x.EgyEff, x.MaxV, x.ChgLastV, x.DChgLastV, Math.Round(x.ChgQs, 9), Math.Round(x.DChgQs, 9)));

        static void AssertWcdRows(List<UnitReportGeneralData> g, List<UnitReportCycleData> c, bool unitC)
        {
            // Expected rows are built in the reader's unit, so a coulomb file read in amp-hours
            // must come back divided by 3600, and the reverse.
            Assert.Equal(new[] { 1, 2 }.Select(i => GenKey(new UnitReportGeneralData(InUnit(Gen(i), unitC)))), g.Select(GenKey));
            Assert.Equal(new[] { 1, 2 }.Select(i => CycKey(new UnitReportCycleData(InUnit(Cyc(i), unitC)))), c.Select(CycKey));
        }
        #endregion

        /// <summary>
        /// Cases cover both conversion directions and matching units across the BinaryFormatter
        /// version and several binary versions.
        /// </summary>
        [Theory]
        [InlineData("1.1.0.0", false, true)]
        [InlineData("1.1.0.0", true, false)]
        [InlineData("1.2.0.0", false, false)]
        [InlineData("1.5.0.0", false, true)]
        [InlineData("1.4.0.0", true, false)]
        public void Wcd_ReadDatas_GivesRowsInReaderUnit(string ver, bool fileC, bool readC)
        {
            var (g, c) = Stream(Open(WriteWcd(ver, fileC), readC));
            AssertWcdRows(g, c, readC);
        }

        [Fact]
        public void Wcd_WrittenCycleRowsReadBackUpToEndMarker()
        {
            var path = WriteWcd("1.3.0.0", false, w =>
            {
                // A cycle row with End set is written before Cyc(3); reading must stop at that
                // marker, so Cyc(3) never appears in UrcdList.
                w.WriteData(new GridCycRowData { End = true });
                Assert.True(w.WriteData(Cyc(3)));
            });
            var r = Open(path);
            int n = 0;
            while (r.ReadDatasII() != -1) Assert.True(++n < 10);
            AssertWcdRows(r.UrgdList, r.UrcdList, false);
            r.Close();
        }
    }
}
