/*
 * Builds small SM result files (versions 0 to 2, as .sdo or .sde) and WDF files (header layouts 0
 * and 1) byte by byte from marshalled structs in a temporary directory, then reads them back with
 * DataFileReader. Every file is laid out as a header, the schedule structs, optional zero padding
 * and then the records. HeadSize in the header gives the length of everything before the records.
 * Tests build a path with Sm or Wdf, open it with Open, and drain rows either through ReadAll or
 * through a ReadDatas loop followed by Analysis. Copy tests round-trip through DataFileWriter and
 * compare bytes, and the EIS and CookedSettings tests check derived values computed from plain
 * numbers.
 */
using System.Runtime.InteropServices;
using LantaDor.Data;
using LantaDor.Data.SMData;
using LantaDor.Sequence;
using Xunit;

namespace LantaDor.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own directory from the
    /// constructor and has it removed in Dispose.
    /// </summary>
    public unsafe class SmWdfTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format is 32 hex digits with no dashes, which keeps concurrent runs from
        /// writing into the same directory.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "smwdf_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Both values are Unix seconds, 3600 apart. AssertHeader expects them converted to local
        /// time, so the reader's result depends on the machine's time zone.
        /// </summary>
        const long Start = 1688212800, Last = 1688216400; // 2023-07-01 12:00 / 13:00 UTC (summer time in DST zones)

        public SmWdfTests() { Directory.CreateDirectory(_dir); }
        /// <summary>
        /// Errors during deletion are swallowed, so a file still held open by a failed test does
        /// not cause a second failure in Dispose.
        /// </summary>
        public void Dispose() { try { Directory.Delete(_dir, true); } catch { } }

        // ---- file builders -------------------------------------------------------------------

        static byte[] B<T>(T s) where T : struct
        {
            // B produces the struct's unmanaged layout, which is what the reader finds on disk.
            // Marshal.SizeOf gives the byte count, StructureToPtr writes the struct into the
            // allocated block, and Copy brings the bytes back into the array.
            byte[] buf = new byte[Marshal.SizeOf<T>()];
            IntPtr p = Marshal.AllocHGlobal(buf.Length);
            // The block is freshly allocated, so false is passed and no earlier contents are
            // destroyed first.
            try { Marshal.StructureToPtr(s, p, false); Marshal.Copy(p, buf, 0, buf.Length); }
            finally { Marshal.FreeHGlobal(p); }
            return buf;
        }

        /// <summary>
        /// Each char is cast to sbyte, keeping only its low byte, and the rest of the n slots stay
        /// zero. A string longer than n throws IndexOutOfRangeException. Callers pass the length of
        /// the struct field being filled.
        /// </summary>
        static sbyte[] S(string s, int n)
        {
            var a = new sbyte[n];
            for (int i = 0; i < s.Length; i++) a[i] = (sbyte)s[i];
            return a;
        }

        // Two schedule steps (technique 25 then 30), batch block on, one task each.
        static List<byte[]> SmSchedule()
        {
            // The SM schedule is written as one info struct, then nSteps batch-step structs, then
            // a tech, project and task struct for each step. nSteps must match the two loops
            // below.
            var l = new List<byte[]> { B(new stDefBatchSchInfo { nBatchOn = 1, nSteps = 2 }) };
            // There is one batch-step entry per step, and both carry the same dummy sequence file
            // name.
            for (int i = 0; i < 2; i++) l.Add(B(new stDefBatchSchStep { sSeqFile = S("b", 260) }));
            for (int i = 0; i < 2; i++)
            {
                // The array fields are allocated explicitly, because null arrays cannot be
                // marshalled into the fixed-size fields.
                l.Add(B(new stDefineTech { sTechName = S("t", 64), fParam = new float[32], nParam = new int[8] }));
                // Tech types 25 and 30 are expected back as CPR and CPP. The sample values for
                // step i are Mass 2+i, Capacity 2500+i and ActiveArea 1.5+i, which gives the pairs
                // 2/3, 2500/2501 and 1.5/2.5 that AssertHeader checks.
                l.Add(B(new stDefProjectInfo
                {
                    nTechType = i == 0 ? 25 : 30, nTaskCount = 1, sProjectName = S("p", 128), sComment = S("c", 80),
                    mSampleInfo = new stDefSampleInfo { sName = S("n", 32), Mass = 2 + i, Capacity = 2500 + i, ActiveArea = 1.5f + i }
                }));
                // nTaskCount is 1, so exactly one task struct follows each project struct.
                l.Add(B(new stDefTaskInfo { nCutoffType = new int[8], fCutoff = new float[8], nCutoffAction = new int[8] }));
            }
            return l;
        }

        // Technique 25 then 30; tasks as given (0 keeps a layout-0 file short).
        static List<byte[]> WdfSchedule(int tasks)
        {
            // Unlike the SM schedule, no batch-step structs are written here. Each step goes
            // straight to its smaller tech struct (32-char name, 16 parameters) and project
            // struct.
            var l = new List<byte[]> { B(new stDefBatchSchInfo { nBatchOn = 0, nSteps = 2 }) };
            for (int i = 0; i < 2; i++)
            {
                l.Add(B(new stDefineTech0 { sTechName = S("t", 32), fParam = new float[16] }));
                l.Add(B(new stDefProjectInfo0
                {
                    nTechType = i == 0 ? 25 : 30, nTaskCount = tasks, sProjectName = S("p", 64),
                    mSampleInfo = new stDefSampleInfo { sName = S("n", 32), Mass = 2 + i, Capacity = 2500 + i, ActiveArea = 1.5f + i }
                }));
                // The number of task structs written equals nTaskCount. With tasks 0 none are
                // written, which keeps the file short.
                for (int t = 0; t < tasks; t++) l.Add(B(new stDefTaskInfo0 { fCutoff = new float[8] }));
            }
            return l;
        }

        // Record i: DC when eis is false (V = 3.6 + 0.1 i, I = 1 A), else EIS with Zre = 10 + i.
        static void Fill(bool eis, int i, ref float tt, ref float ct, ref float st, float* aux, out int type)
        {
            // All three times are 360·(i+1) s, so record 0 is at 360 s and record 3 at 1440 s. At
            // 1 A, consecutive records are 0.1 h apart, or 0.1 Ah, which is the step the
            // cycle-average test uses.
            tt = ct = st = 360 * (i + 1);
            // The AUX values are 1+i, 2+i and 3+i. Record 1 (the first EIS record) gives 2, 3, 4
            // and record 2 gives 3, 4, 5, as the row and base-data tests expect.
            aux[0] = 1 + i; aux[1] = 2 + i; aux[2] = 3 + i;
            // mType is 0 for DC and 1 for EIS. The raw-record test reads it back as 0, 1, 0, 1.
            type = eis ? 1 : 0;
        }

        /// <summary>
        /// Writes the same values into the layout-0 struct, the layout-1 struct or, for any other
        /// layout value, a WDF record. nBatStep 7 is expected back as FileNo, and IR carries the
        /// value the settings tests decode.
        /// </summary>
        static byte[] Rec(int layout, bool eis, int i, float v)
        {
            switch (layout)
            {
                case 0:
                    {
                        var r = new stDefTestData0();
                        // Zre is 10+i, so the EIS records 1 and 3 give 11 and 13. Zim -1,
                        // frequency 1000 and cycle 1 are the same in every layout.
                        if (eis) { Fill(true, i, ref r.mData.mEis.TestTime, ref r.mData.mEis.CycleTime, ref r.mData.mEis.TaskTime, r.mData.mEis.AUX, out r.mType); r.mData.mEis.Zre = 10 + i; r.mData.mEis.Zim = -1; r.mData.mEis.fFreq = 1000; r.mData.mEis.nCycle = 1; }
                        else { Fill(false, i, ref r.mData.mNormal.TestTime, ref r.mData.mNormal.CycleTime, ref r.mData.mNormal.TaskTime, r.mData.mNormal.AUX, out r.mType); r.mData.mNormal.Voltage = v; r.mData.mNormal.Ampere = 1; r.mData.mNormal.nCycle = 1; r.mData.mNormal.IR = 60331.12f; r.mData.mNormal.nBatStep = 7; }
                        return B(r);
                    }
                case 1:
                    {
                        var r = new stDefTestData1();
                        if (eis) { Fill(true, i, ref r.mData.mEis.TestTime, ref r.mData.mEis.CycleTime, ref r.mData.mEis.TaskTime, r.mData.mEis.AUX, out r.mType); r.mData.mEis.Zre = 10 + i; r.mData.mEis.Zim = -1; r.mData.mEis.fFreq = 1000; r.mData.mEis.nCycle = 1; }
                        else { Fill(false, i, ref r.mData.mNormal.TestTime, ref r.mData.mNormal.CycleTime, ref r.mData.mNormal.TaskTime, r.mData.mNormal.AUX, out r.mType); r.mData.mNormal.Voltage = v; r.mData.mNormal.Ampere = 1; r.mData.mNormal.nCycle = 1; r.mData.mNormal.IR = 60331.12f; r.mData.mNormal.nBatStep = 7; }
                        return B(r);
                    }
                default: // WDF
                    {
                        var d = new stDefTestData();
                        if (eis) { Fill(true, i, ref d.mData.mEis.TestTime, ref d.mData.mEis.CycleTime, ref d.mData.mEis.TaskTime, d.mData.mEis.AUX, out d.mType); d.mData.mEis.Zre = 10 + i; d.mData.mEis.Zim = -1; d.mData.mEis.fFreq = 1000; d.mData.mEis.nCycle = 1; }
                        else { Fill(false, i, ref d.mData.mNormal.TestTime, ref d.mData.mNormal.CycleTime, ref d.mData.mNormal.TaskTime, d.mData.mNormal.AUX, out d.mType); d.mData.mNormal.Voltage = v; d.mData.mNormal.Ampere = 1; d.mData.mNormal.nCycle = 1; d.mData.mNormal.IR = 60331.12f; d.mData.mNormal.nBatStep = 7; }
                        // WDF records are the stDefTestData struct wrapped in WEM_File_Data.
                        // Because of this, the edit tests reach the values through
                        // RawData.mData.mData.
                        return B(new WEM_File_Data { mData = d });
                    }
            }
        }

        // Records: DC, EIS, DC, EIS (or as many DC as volts when given).
        static IEnumerable<byte[]> Recs(int layout, params float[] volts)
        {
            // When voltages are passed, every record is DC. The index still drives the times and
            // AUX values, so only the voltage comes from the array.
            if (volts.Length > 0) { for (int i = 0; i < volts.Length; i++) yield return Rec(layout, false, i, volts[i]); yield break; }
            // The default sequence alternates DC and EIS records with voltage 3.6+0.1i. Only the
            // DC records 0 and 2 report voltages, which are 3.6 and 3.8.
            for (int i = 0; i < 4; i++) yield return Rec(layout, i % 2 == 1, i, 3.6f + 0.1f * i);
        }

        /// <summary>
        /// Writes the file in reader order: header, schedule, pad zero bytes, then records. The
        /// caller must make HeadSize cover everything before the records.
        /// </summary>
        static string Write(string path, byte[] head, List<byte[]> sched, int pad, IEnumerable<byte[]> recs)
        {
            using var fs = File.Create(path);
            fs.Write(head);
            foreach (var b in sched) fs.Write(b);
            fs.Write(new byte[pad]);
            foreach (var b in recs) fs.Write(b);
            return path;
        }

        string Sm(int ver, string ext = ".sdo", IEnumerable<byte[]> recs = null)
        {
            var sched = SmSchedule();
            // HeadSize is the header struct plus all schedule bytes plus the 16 padding bytes
            // written below, so seeking past HeadSize lands on the first record.
            int size = Marshal.SizeOf<WEM_File_ResHeader>() + sched.Sum(b => b.Length) + 16;
            // The firmware numbers 12, 34 and 56 are expected back as "USB0012, FPGA0034,
            // DSP0056", and the serial as "SN123".
            var h = new WEM_File_ResHeader
            {
                ver = ver, HeadSize = size, VerUSB = 12, VerFPGA = 34, VerDSP = 56, cSerial = S("SN123", 32),
                StartTime = Start, LastTime = Last, sSeqFile = S("seq", 260), Memo = S("memo", 256), Tester = S("tester", 64)
            };
            // Version-2 files carry layout-1 records (Recs(1)). Versions 0 and 1 carry records of
            // their own layout, and callers may supply their own records instead.
            return Write(Path.Combine(_dir, "v" + ver + ext), B(h), sched, 16, recs ?? Recs(ver == 2 ? 1 : ver));
        }

        string Wdf(int layout, int tasks = 1, int records = 4, params float[] volts)
        {
            var sched = WdfSchedule(tasks);
            // Layout 1 stores the times as long values. Layout 0 stores int values, so Start and
            // Last are narrowed to int.
            byte[] head = layout == 1
                ? B(new WEM_File_ResHeader1 { ver = 1, StartTime = Start, LastTime = Last, sSeqFile = S("seq", 260), Memo = S("memo", 256), Tester = S("tester", 64) })
                : B(new WEM_File_ResHeader0 { ver = 0, StartTime = (int)Start, LastTime = (int)Last, sSeqFile = S("seq", 260), Memo = S("memo", 256), Tester = S("tester", 64) });
            // HeadSize depends on the header's own marshalled length, so it is patched into bytes
            // 4 to 7 after marshalling. WDF uses no padding.
            BitConverter.GetBytes(head.Length + sched.Sum(b => b.Length)).CopyTo(head, 4); // HeadSize
            // Recs(-1) selects WDF records, and Take cuts them to the requested count. The name
            // includes the layout and the count, so different shapes do not overwrite each other.
            return Write(Path.Combine(_dir, "w" + layout + "_" + records + ".wdf"), head, sched, 0, Recs(-1, volts).Take(records));
        }

        static DataFileReader Open(string path)
        {
            var r = new DataFileReader();
            // Asserting here makes an unreadable file fail the test at the open rather than later
            // at a null dereference.
            Assert.True(r.Open(path));
            return r;
        }

        static (List<UnitReportGeneralData> g, List<UnitReportCycleData> c, List<UnitSMEisData> e) ReadAll(DataFileReader r)
        {
            var g = new List<UnitReportGeneralData>(); var c = new List<UnitReportCycleData>(); var e = new List<UnitSMEisData>();
            // The cap of 100 reads stops a reader that never returns -1 from hanging the test.
            for (int i = 0; i < 100; i++)
            {
                int res = r.ReadDatas(out UnitReportGeneralData og, out UnitReportCycleData oc, out UnitSMEisData oe, true);
                // Outputs are collected before the end code is checked, so any row delivered
                // together with -1 is still kept.
                if (og != null) g.Add(og);
                if (oc != null) c.Add(oc);
                if (oe != null) e.Add(oe);
                if (res == -1) break;
            }
            return (g, c, e);
        }

        static void AssertHeader(DataHeaderValues h, double capScale)
        {
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(Start).LocalDateTime, h.StartTime);
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(Last).LocalDateTime, h.EndTime);
            var l = h.seqDataSet.SeqDataList;
            Assert.Equal(2, l.Count);
            Assert.Equal(new[] { eSeqType.CPR, eSeqType.CPP }, l.Select(s => s.Type));
            Assert.Equal(new[] { 2.0, 3.0 }, l.Select(s => s.Report.CellWeight));
            // SM capacities are expected scaled by 0.001 (2.5 and 2.501) and WDF capacities
            // unscaled. Rounding to 6 places removes float noise from the conversion.
            Assert.Equal(new[] { 2500 * capScale, 2501 * capScale }, l.Select(s => Math.Round(s.Report.CellCapacity, 6)));
            Assert.Equal(new[] { 1.5, 2.5 }, l.Select(s => s.Report.ElectrodeArea));
            Assert.Equal("memo", l[0].Report.Memo);
            Assert.Equal("tester", l[0].Report.Name);
        }

        static void AssertRows((List<UnitReportGeneralData> g, List<UnitReportCycleData> c, List<UnitSMEisData> e) rows)
        {
            // Only DC records produce general rows (3.6 and 3.8 V at 1 A) and only EIS records
            // produce EIS rows (Zre 11 and 13). All four records form a single cycle row.
            Assert.Equal(new[] { 3.6, 3.8 }, rows.g.Select(x => Math.Round(x.Voltage, 4)));
            Assert.Equal(new[] { 1.0, 1.0 }, rows.g.Select(x => x.Current));
            Assert.Equal(new[] { 11.0, 13.0 }, rows.e.Select(x => x.Zre));
            Assert.Equal(new[] { 2.0, 3.0, 4.0 }, rows.e[0].Aux);
            Assert.Single(rows.c);
        }

        // ---- jobs -----------------------------------------------------------------------------

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void ReadSm_HeaderStepsAndRows(int ver)
        {
            // The same expectations hold for versions 0, 1 and 2, including version 2, whose
            // records use layout 1.
            var r = Open(Sm(ver));
            var h = r.DataHeaderValues;
            AssertHeader(h, 0.001);
            Assert.Equal("SN123", h.SerialNo);
            Assert.Equal("USB0012, FPGA0034, DSP0056", h.FirmVer);
            AssertRows(ReadAll(r));
            r.Close();
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void ReadSm_ListPathRawAndBaseData(int ver)
        {
            string path = Sm(ver, ".sde");
            var r = Open(path);
            // ReadDatas returns 0 while records remain, so this drains the file into the reader's
            // lists. Analysis then derives UrgdList, UsedList and UrcdList from the four raw
            // records in UrdbList.
            while (r.ReadDatas() == 0) { }
            r.Analysis();
            Assert.Equal(4, r.UrdbList.Count);
            Assert.Equal(new[] { 3.6, 3.8 }, r.UrgdList.Select(x => Math.Round(x.Voltage, 4)));
            Assert.Equal(new[] { 7, 7 }, r.UrgdList.Select(x => x.FileNo));
            Assert.Equal(new[] { 11.0, 13.0 }, r.UsedList.Select(x => x.Zre));
            Assert.Single(r.UrcdList);
            r.Close();

            // The reader is reopened so the raw read starts again from the first record.
            r = Open(path);
            var raws = new List<object>();
            // ReadRawDatas returns one struct per record and null after the last one.
            for (object o; (o = r.ReadRawDatas()) != null;) raws.Add(o);
            // ver 2 records have layout 1, as on every other read path.
            Assert.Equal(Enumerable.Repeat(ver == 0 ? typeof(stDefTestData0) : typeof(stDefTestData1), 4), raws.Select(o => o.GetType()));
            // dynamic reads mType from whichever struct type came back, without a cast per layout.
            Assert.Equal(new[] { 0, 1, 0, 1 }, raws.Select(o => (int)((dynamic)o).mType));
            r.Close();

            r = Open(path);
            var bases = new List<UnitBaseData>();
            while (r.ReadSMData(out UnitBaseData b) == 0) bases.Add(b);
            // The same file read through ReadSMData gives a base-data entry for each record, in
            // order, with its DC or EIS type.
            Assert.Equal(new[] { UnitBaseData.eDataType.Dc, UnitBaseData.eDataType.Eis, UnitBaseData.eDataType.Dc, UnitBaseData.eDataType.Eis }, bases.Select(b => b.DataType));
            Assert.Equal(3.8, Math.Round(bases[2].Volt, 4));
            // bases[2] is record 2, whose AUX values are 3, 4 and 5 and whose voltage is 3.6+0.2.
            Assert.Equal(new[] { 3.0, 4.0, 5.0 }, bases[2].Aux);
            r.Close();
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(-1)] // WDF
        public void ReadSm_StepsStartingAtTaskTimeZero_CountedOnce(int ver)
        {
            // Task times 0, 360, 0, 360 s: two steps, each logged first at 0 s.
            int at = 4 + (int)Marshal.OffsetOf(ver == 0 ? typeof(stDefTestNormalData0) : ver == 1 ? typeof(stDefTestNormalData1) : typeof(stDefTestNormalData), "TaskTime");
            // Writes i%2·360 as a float at the TaskTime offset, giving task times 0, 360, 0, 360
            // s. The drop back to 0 marks the second step, so TotalStep is expected to be 0, 0, 1,
            // 1.
            var recs = Recs(ver, 3.6f, 3.7f, 3.8f, 3.9f).Select((b, i) => { BitConverter.GetBytes(i % 2 * 360f).CopyTo(b, at); return b; }).ToList();
            // For WDF the file is first built with four DC records of the same voltages, and then
            // its last four record-sized blocks are overwritten with the patched records.
            string path = ver < 0 ? Wdf(1, 1, 4, 3.6f, 3.7f, 3.8f, 3.9f) : Sm(ver, ".sdo", recs);
            if (ver < 0)
            {
                byte[] file = File.ReadAllBytes(path);
                for (int i = 0; i < 4; i++) recs[i].CopyTo(file, file.Length - (4 - i) * recs[i].Length);
                File.WriteAllBytes(path, file);
            }
            var r = Open(path);
            while (r.ReadDatas() == 0) { }
            r.Analysis();
            Assert.Equal(new[] { 0, 0, 1, 1 }, r.UrgdList.Select(x => x.TotalStep));
            r.Close();
            // The streaming path through ReadAll must number the steps the same way as the list
            // analysis.
            Assert.Equal(new[] { 0, 0, 1, 1 }, ReadAll(Open(path)).g.Select(x => x.TotalStep));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(0)]
        public void ReadWdf_BothHeaderLayouts_KeepEveryStep(int layout)
        {
            // Both WDF header layouts must report their layout number as Version and give the same
            // header values and rows, with capacities unscaled.
            var r = Open(Wdf(layout));
            Assert.Equal(layout.ToString(), r.Version);
            AssertHeader(r.DataHeaderValues, 1);
            AssertRows(ReadAll(r));
            r.Close();
        }

        [Fact]
        public void ReadWdf_ShortLayout0File_ProbedFromStart()
        {
            // Shorter than the layout-1 probe plus a layout-0 header, so a probe that goes on from
            // where the layout-1 probe stopped runs out of bytes.
            var r = Open(Wdf(0, tasks: 0, records: 1));
            // This file has no tasks and a single record, yet the start time, both schedule steps
            // and one general row must still come out.
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(Start).LocalDateTime, r.DataHeaderValues.StartTime);
            Assert.Equal(2, r.DataHeaderValues.seqDataSet.SeqDataList.Count);
            Assert.Single(ReadAll(r).g);
            r.Close();
        }

        [Fact]
        public void ReadWdf_CycleVoltageAverage_UsesEachPreviousVoltage()
        {
            // 1 A, 0.1 h apart: the trapezoid adds (v + previous v) / 2 * 0.1 Ah per record; the
            // first record pairs with the initial 0 V.
            var r = Open(Wdf(1, 1, 3, 3.6f, 3.7f, 3.8f));
            var c = ReadAll(r).c.Single();
            // The expected value works out as (1.8 + 3.65 + 3.75)·0.1 / 0.3 = 0.92 / 0.3 ≈ 3.0667
            // V.
            double expected = ((3.6 + 0) / 2 + (3.7 + 3.6) / 2 + (3.8 + 3.7) / 2) * 0.1 / 0.3;
            Assert.Equal(expected, c.ChgVAvg, 4);
            r.Close();
        }

        [Theory]
        [InlineData(".sdo", false)]
        [InlineData(".wdf", true)]
        public void Copy_WritesFileThatReadsBackTheSame(string ext, bool viaUnits)
        {
            string src = ext == ".wdf" ? Wdf(1) : Sm(1);
            var r = Open(src);
            while (r.ReadDatas() == 0) { }
            r.Analysis();
            Assert.Equal(new[] { 7, 7 }, r.UrgdList.Select(x => x.FileNo));
            // The writer's file type follows the source, so the output must have the same format
            // as the file it copies.
            var w = new DataFileWriter(0, ext == ".wdf" ? DataFileReader.eFileType.WDF : DataFileReader.eFileType.SDO);
            string dst = Path.Combine(_dir, "copy" + ext);
            Assert.True(w.Create(dst));
            // Both header properties are handed over, so one copy step serves SM and WDF sources
            // alike.
            w.SmHeader = r.SmHeader;
            w.WdfHeader = r.WdfHeader;
            Assert.True(w.WriteHeader());
            // Either the raw rows, or the EIS rows handed on as the UnitSMEisData the analysis made.
            foreach (var urdb in r.UrdbList)
            {
                // The EIS unit is matched to its raw record by reference, through RawDataBase.
                var eis = r.UsedList.FirstOrDefault(u => u.RawDataBase == urdb);
                Assert.True(w.WriteData(viaUnits && eis != null ? eis : urdb.RawData));
            }
            w.Close();
            r.Close();
            // A byte-for-byte match means the writer reproduces the header, schedule, padding and
            // records exactly, not just values that read the same.
            Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(dst));
            AssertRows(ReadAll(Open(dst)));
        }

        [Fact]
        public void ReadSMDatas_Ver2_KeepsTheRecordItRead()
        {
            var rec = new stDefTestData2();
            rec.mData.mNormal.Ampere = 2; rec.mData.mNormal.Voltage = 3.5f; rec.mData.mNormal.IR = 60331.12f;
            using var br = new BinaryReader(new MemoryStream(B(rec)));
            // ReadSMDatas with version 2 must return the struct it read inside UnitSMData2, so its
            // current and voltage come back unchanged.
            Assert.True(SMDataReadFunc.ReadSMDatas(br, 2, out UnitSMData2 usd));
            Assert.Equal((2f, 3.5f), (usd.RawData.mData.mNormal.Ampere, usd.RawData.mData.mNormal.Voltage));
        }

        [Fact]
        public void Copy_UnwritableRow_ReportsFailure()
        {
            var w = new DataFileWriter(0, DataFileReader.eFileType.SEO);
            Assert.True(w.Create(Path.Combine(_dir, "bad.seo")));
            // A plain string is not a record type the writer can write, so WriteData reports false
            // instead of throwing.
            Assert.False(w.WriteData("not a record"));
            w.Close();
        }

        [Fact]
        public void Edit_SettersChangeTheWrittenStructs()
        {
            // SM: UnitRawDataBase setters on the raw list, UnitSMData setters on a unit row.
            var r = Open(Sm(1));
            while (r.ReadDatas() == 0) { }
            var dc = r.UrdbList[0]; var eis = r.UrdbList[1];
            // The setters write through into the struct held by RawData, which the casts below
            // read back.
            dc.Current = -2; dc.Voltage = 4.2; dc.AUX1 = 7; dc.AUX2 = 8; dc.AUX3 = 9; dc.TEMPERATURE = 25;
            // On an EIS record Voltage and Current are its Vdc and Idc, and EOC has no field to set.
            eis.ZRE = 5; eis.ZIM = -4; eis.Voltage = 1.1; eis.Current = 0.5; eis.EOC = 9; eis.AUX2 = 6; eis.TEMPERATURE = 30;
            var d1 = (stDefTestData1)dc.RawData; var e1 = (stDefTestData1)eis.RawData;
            Assert.Equal((-2f, 4.2f, 7f, 8f, 9f, 25f), (d1.mData.mNormal.Ampere, d1.mData.mNormal.Voltage, d1.mData.mNormal.AUX[0], d1.mData.mNormal.AUX[1], d1.mData.mNormal.AUX[2], d1.mData.mNormal.Temperature));
            Assert.Equal((5f, -4f, 1.1f, 0.5f, 6f, 30f), (e1.mData.mEis.Zre, e1.mData.mEis.Zim, e1.mData.mEis.Vdc, e1.mData.mEis.Idc, e1.mData.mEis.AUX[1], e1.mData.mEis.Temperature));
            // fFreq and AUX[0] keep the values Rec gave them (1000, and 2 for record 1), so
            // neither EOC nor the AUX2 setter touched them.
            Assert.Equal((1000f, 2f), (e1.mData.mEis.fFreq, e1.mData.mEis.AUX[0]));
            r.Close();

            r = Open(Sm(1));
            // The first record is DC, so ReadUnitSmData returns 0 with a UnitSMData whose raw
            // struct is layout 1.
            Assert.Equal(0, r.ReadUnitSmData(out UnitSMData usd, out _));
            // Auxs maps to AUX[0] through AUX[2] and Ocp to fOCP in the raw struct.
            usd.Current = 3; usd.Voltage = 4; usd.Auxs = new double[] { 5, 6, 7 }; usd.Temperature = 8; usd.Ocp = 9;
            var n = ((stDefTestData1)usd.RawData).mData.mNormal;
            Assert.Equal((3f, 4f, 5f, 6f, 7f, 8f, 9f), (n.Ampere, n.Voltage, n.AUX[0], n.AUX[1], n.AUX[2], n.Temperature, n.fOCP));
            r.Close();

            // WDF: UnitWdfDcData setters, and the EIS unit's setters through its raw row.
            r = Open(Wdf(1));
            Assert.Equal(0, r.ReadWdfData(out UnitWdfDcData wd, out _));
            wd.Current = 3; wd.Voltage = 4; wd.Auxs = new double[] { 5, 6, 7 }; wd.Temperature = 8; wd.Ocp = 9;
            var wn = wd.RawData.mData.mData.mNormal;
            Assert.Equal((3f, 4f, 5f, 6f, 7f, 8f, 9f), (wn.Ampere, wn.Voltage, wn.AUX[0], wn.AUX[1], wn.AUX[2], wn.Temperature, wn.fOCP));
            r.Close();

            r = Open(Wdf(1));
            while (r.ReadDatas() == 0) { }
            r.Analysis();
            // SetRawCurrent on a general row reaches the Ampere field of the WDF record it came
            // from.
            r.UrgdList[0].SetRawCurrent(-2);
            Assert.Equal(-2f, ((WEM_File_Data)r.UrdbList[0].RawData).mData.mData.mNormal.Ampere);
            var used = r.UsedList[0];
            used.ZRE = 5; used.ZIM = -4; used.VDC = 1.1; used.IDC = 0.5; used.AUX3 = 6; used.TEMPERATURE = 30;
            var we = ((WEM_File_Data)used.RawDataBase.RawData).mData.mData.mEis;
            Assert.Equal((5f, -4f, 1.1f, 0.5f, 6f, 30f), (we.Zre, we.Zim, we.Vdc, we.Idc, we.AUX[2], we.Temperature));
            r.Close();
        }

        [Fact]
        public void EisValues_FromNumbersAndRecord()
        {
            // For Z = 3 − 4j at 1000 Hz, |Z| is 5 and the phase is atan2(−4, 3) ≈ −53.13°. Y = 1/Z
            // = (3 + 4j)/25 = 0.12 + 0.16j, so |Y| is 0.2. The series and parallel RC and RL
            // values below are built from these parts and ω = 2π·1000.
            var z = new UnitSMEisData(1, 1000, 3, -4);
            Assert.Equal(5, z.Zmag, 9);
            Assert.Equal(-53.130102, z.ZPhase, 5);
            Assert.Equal((0.12, 0.16, 0.2), (Math.Round(z.Yre, 9), Math.Round(z.Yim, 9), Math.Round(z.Ymag, 9)));
            Assert.Equal(53.130102, z.YPhase, 5);
            Assert.Equal(3, z.Rs_RC);
            Assert.Equal(1 / (2 * Math.PI * 1000 * 4), z.Cs_RC, 12);
            Assert.Equal(1 / 0.12, z.Rp_RC, 9);
            Assert.Equal(0.16 / (2 * Math.PI * 1000), z.Cp_RC, 12);
            Assert.Equal(-4 / (2 * Math.PI * 1000), z.Ls_RL, 12);
            Assert.Equal(4.0 / 3, z.AbsQ_RL, 9);

            // The record constructor must give the same derived values. Its fSNB value is turned
            // into the Setting text through CookedSettings.
            var e = new stDefTestEISData1 { Zre = 3, Zim = -4, fFreq = 1000, fSNB = 60331.12f };
            var fromRec = new UnitSMEisData(e);
            Assert.Equal((z.Zmag, z.Yre, z.Cp_RC), (fromRec.Zmag, fromRec.Yre, fromRec.Cp_RC));
            Assert.Equal(new CookedSettings(60331.12f).ToString(), fromRec.Setting);
        }

        [Fact]
        public void EisValues_PurelyRealImpedance_HasAdmittance()
        {
            // With Zim 0, the admittance is still 1/5 = 0.2, Rp is 5 and Cp is 0, and nothing
            // divides by the zero imaginary part.
            var z = new UnitSMEisData(1, 1000, 5, 0);
            Assert.Equal((5.0, 0.0), (z.Zmag, z.ZPhase));
            Assert.Equal(0.2, z.Yre, 12);
            Assert.Equal(0.2, z.Ymag, 12);
            Assert.Equal(5, z.Rp_RC, 9);
            Assert.Equal(0, z.Cp_RC);
        }

        [Fact]
        public void CookedSettings_DecodesDigits()
        {
            // "60331.12": V gain code 6 -> 0, range 1e-3 A, I gain code 3, filter 1, speed 2.
            var c = new CookedSettings(60331.12f, null, new List<string> { "F0", "F1" }, new List<double> { 1e-2, 1e-3 }, null);
            Assert.Equal((0, 3, 1, 1, 2), (c.VchGain, c.IchGain, c.VchFilter, c.IchFilter, c.CASpeed));
            Assert.Equal(0.001, c.IchRangeInValue, 12);
            Assert.Equal((0, 1), (c.VchRange, c.IchRange));
            // The text opens with the speed and V-channel fields and ends with the I-channel gain
            // and filter.
            Assert.StartsWith("CA2|10V;X1|", c.ToString());
            Assert.EndsWith(";X1000|FLT1", c.ToString());
            // Below 10000 the value is clamped: "10000.00".
            var low = new CookedSettings(5f);
            Assert.Equal((0, 0, 0, 0.0), (low.VchGain, low.IchGain, low.CASpeed, low.IchRangeInValue));
        }
    }
}
