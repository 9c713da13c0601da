/*
 * Writes small WRD files whose two cycles of charge and discharge rows have figures worked out by
 * hand, then reads them back through each DataFileReader path: ReadDatas, ReadDatas1, ReadDatasII,
 * streaming with cycle summaries, and OpenRead into arrays. Each path must give the same cycle
 * results. Further tests call the static DataFile helpers directly on in-memory rows to check the
 * general and cycle tables, Ah and coulomb conversion, culture-independent export text and the IR
 * column, and they split graph series by cycle. Each test instance works in its own temporary
 * folder, created in the constructor and removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CommonLib;
using LantaDor.Data;
using LantaDor.Data.SMData;
using LantaDor.Sequence;
using LantaDor.Sequence.Schedule;
using Xunit;

namespace LantaDor.Tests
{
    public class AnalysisTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name gives each test instance its own folder, so the fixed file names
        /// below do not clash between tests.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "lantador_ana_" + Guid.NewGuid().ToString("N"));
        public AnalysisTests() { Directory.CreateDirectory(_dir); }
        /// <summary>
        /// Only IOException from the delete is swallowed, so cleanup trouble of that kind does not
        /// fail a test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(_dir, true); } catch (IOException) { } }

        /// <summary>
        /// These are the per-row voltages of the charge step and of the default discharge step.
        /// Charge energy is 0.25 Ah times their sum, 0.25 * 15.0 = 3.75 Wh, and discharge energy is
        /// 0.25 * 14.6 = 3.65 Wh.
        /// </summary>
        static readonly double[] ChgV = { 3.6, 3.7, 3.8, 3.9 };
        static readonly double[] DchgV = { 3.8, 3.7, 3.6, 3.5 };

        // Two cycles: a charge step at +1 A, then a discharge step at -1 A, one row per 900 s,
        // 0.25 Ah a row. Schedule step 1 is an IR step (Value2 0.5, Segment 1) when ir is set,
        // and its rows are then IRCHARGE rows.
        string WriteWrd(double[] dchgV = null, bool ir = false, double dchgSign = 1)
        {
            dchgV = dchgV ?? DchgV;
            string path = Path.Combine(_dir, "t.wrd");
            var w = new DataFileWriter(0, DataFileReader.eFileType.WRD);
            Assert.True(w.Create(path));
            var h = new DataHeaderValues { StartTime = new DateTime(2024, 1, 1) };
            h.IRangeString.Add("1A");
            var seq = new SeqData { Type = eSeqType.CCCC, Report = new TestReport(), SchData = new SchData { SchStepList = new List<SchStep>() } };
            seq.SchData.SchStepList.Add(new SchStep("c"));
            // Only the second schedule step carries a Control. IrStepDict, keyed 1, later reports
            // its Value2 of 0.5 as the first entry.
            seq.SchData.SchStepList.Add(new SchStep("d") { Control = new Control { Type = ir ? eCtrlType.IR : eCtrlType.Current, Value2 = 0.5, Segment = 1 } });
            h.seqDataSet.SeqDataList.Add(seq);
            w.DataHeaderValues = h;
            w.DataHeaderBase = new DataHeaderBase { Version = "1.5.0.0" };
            Assert.True(w.WriteHeader());
            foreach (var u in Rows(dchgV, ir))
            {
                // The sign is flipped after Rows builds each row, so charge rows (DischargeQ 0)
                // are unaffected, and a dchgSign of -1 only makes discharge capacities negative.
                u.DischargeQ *= dchgSign;
                Assert.True(w.WriteData(u));
            }
            w.DataFinalize(eCoDevRunStatus.Finished);
            w.Close();
            return path;
        }

        /// <summary>
        /// Builds 2 cycles of 2 steps with one row per voltage, giving 16 rows. With stepStartRows
        /// it gives 20, adding a row at i = -1 before each step that has the step's first voltage,
        /// step time 0 and zero step charge, and does not advance the test or cycle clock. Test
        /// time runs on across cycles, cycle time restarts each cycle, and TotalStep counts steps 1
        /// to 4 over both cycles.
        /// </summary>
        static List<UnitRawData> Rows(double[] dchgV, bool ir = false, bool stepStartRows = false)
        {
            var list = new List<UnitRawData>();
            int t = 0, total = 0;
            for (int c = 1; c <= 2; c++)
            {
                int ct = 0;
                for (int s = 0; s < 2; s++)
                {
                    total++;
                    double q = 0, e = 0;
                    double[] vs = s == 0 ? ChgV : dchgV;
                    for (int i = stepStartRows ? -1 : 0; i < vs.Length; i++)
                    {
                        // For example, the third charge row of cycle 1 has t = 2700 s, q = 0.75 Ah
                        // and e = 0.25 * (3.6 + 3.7 + 3.8) = 2.775 Wh.
                        if (i >= 0) { t += 900; ct += 900; q += 0.25; e += 0.25 * vs[i]; }
                        var u = new UnitRawData
                        {
                            TestTime = TimeSpan.FromSeconds(t), StepTime = TimeSpan.FromSeconds(900 * (i + 1)),
                            CycleTime = TimeSpan.FromSeconds(ct), StepIndex = s, TotalStep = total, CycleIndex = c,
                            Voltage = vs[Math.Max(i, 0)], Current = s == 0 ? 1 : -1, IRangeString = "1A", Ocp = 3.5,
                            Temperature = 25, CtrlType = ir && s == 1 ? eCoCtrlType.IRCHARGE : eCoCtrlType.CC_N,
                            CellStatus = s == 0 ? DataFile.eCellStatus.CHG : DataFile.eCellStatus.DCHG,
                        };
                        // This value is read back as AuxPotentials0 and appears as an aux column
                        // in the exports.
                        u.Auxs[0] = 1.25;
                        if (s == 0) { u.ChargeQ = q; u.ChargeE = e; }
                        else { u.ChargeQ = 1; u.ChargeE = 3.75; u.DischargeQ = q; u.DischargeE = e; }
                        list.Add(u);
                    }
                }
            }
            return list;
        }

        // Figures known by hand: Q 1 Ah each way; Wh = sum 0.25*V; averages are voltage weighted
        // by charge with the trapezoid rule (charge 0.25*(3.6+3.65+3.75+3.85) = 3.7125 V).
        static void AssertCycles(List<UnitReportCycleData> cycles)
        {
            // By the same trapezoid rule, the discharge average is 0.25 * (3.8 + 3.75 + 3.65 +
            // 3.55) = 3.6875 V. VAvg of 3.7 is the mean of the two sides, and EgyEff works out to
            // about 97.33 %.
            Assert.Equal(2, cycles.Count);
            foreach (var c in cycles)
            {
                Assert.Equal(1, c.ChgQ, 9);
                Assert.Equal(1, c.DChgQ, 9);
                Assert.Equal(3.75, c.ChgEgy, 9);
                Assert.Equal(3.65, c.DChgEgy, 9);
                Assert.Equal(100, c.CoulEff, 9);
                Assert.Equal(3.65 / 3.75 * 100, c.EgyEff, 9);
                Assert.Equal(3.9, c.MaxV, 9);
                Assert.Equal(3.5, c.MinV, 9);
                Assert.Equal(3.7125, c.ChgVAvg, 9);
                Assert.Equal(3.6875, c.DChgVAvg, 9);
                Assert.Equal(3.7, c.VAvg, 9);
                Assert.Equal(3.9, c.ChgLastV, 9);
                Assert.Equal(3.5, c.DChgLastV, 9);
            }
            // Summaries must come in cycle order, 1 then 2.
            Assert.Equal(new[] { 1, 2 }, cycles.Select(c => c.CycleNo));
        }

        /// <summary>
        /// Collects cycle summaries through the ReadDatas overload that takes only row and cycle
        /// outputs. The cycle output is checked after each call, including the one that returns -1,
        /// so the last summary is kept.
        /// </summary>
        static List<UnitReportCycleData> Stream(string path)
        {
            var r = new DataFileReader();
            Assert.True(r.Open(path));
            var cycles = new List<UnitReportCycleData>();
            int ret;
            do
            {
                ret = r.ReadDatas(out UnitReportGeneralData g, out UnitReportCycleData c, true);
                if (c != null) cycles.Add(c);
            } while (ret != -1);
            r.Close();
            return cycles;
        }

        /// <summary>
        /// Fills the reader with either ReadDatas1 or ReadDatas, then runs Analysis. Both must give
        /// the hand figures and match the streaming path, down to every property of cycle 2 within
        /// 9 digits.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LoadThenAnalyse_GivesHandFiguresSameAsStreaming(bool skipDamaged)
        {
            string path = WriteWrd();
            var r = new DataFileReader();
            Assert.True(r.Open(path));
            while ((skipDamaged ? r.ReadDatas1() : r.ReadDatas()) != -1) { }
            r.Analysis();
            r.Close();
            Assert.Equal(16, r.UrgdList.Count);
            // Charge grows by 0.25 Ah a row within the first charge step.
            Assert.Equal(new[] { 0.25, 0.5, 0.75, 1.0 }, r.UrgdList.Take(4).Select(g => Math.Round(g.ChgQ, 9)));
            AssertCycles(r.UrcdList);
            var streamed = Stream(path);
            AssertCycles(streamed);
            foreach (var p in typeof(UnitReportCycleData).GetProperties())
                Assert.Equal((double)Convert.ToDouble(p.GetValue(streamed[1])), Convert.ToDouble(p.GetValue(r.UrcdList[1])), 9);
        }

        // Discharge capacities stored negative: each cycle's discharge against the first cycle's is still 100 %.
        [Fact]
        public void NegativeDischargeQ_DchgQ0AgainstFirstCycle()
        {
            var r = new DataFileReader();
            Assert.True(r.Open(WriteWrd(dchgSign: -1)));
            while (r.ReadDatas() != -1) { }
            r.Analysis();
            r.Close();
            // Rounding to 9 digits absorbs floating error in the percentage.
            Assert.Equal(new[] { 100.0, 100 }, r.UrcdList.Select(c => Math.Round(c.DchgQ_Q0, 9)));
        }

        [Fact]
        public void ReadDatasII_AccumulatesRowsAndCycles()
        {
            var r = new DataFileReader();
            Assert.True(r.Open(WriteWrd()));
            while (r.ReadDatasII() != -1) { }
            r.Close();
            Assert.Equal(16, r.UrgdList.Count);
            // ReadDatasII fills rows and cycles with no Analysis call, and leaves UsedList null.
            Assert.Null(r.UsedList);
            AssertCycles(r.UrcdList);
        }

        [Fact]
        public void OneSidedCycle_VAvgIsThatSide()
        {
            // Cycle 2 is charge only: VAvg must be the charge average, not half of it.
            string path = Path.Combine(_dir, "c.wrd");
            var w = new DataFileWriter(0, DataFileReader.eFileType.WRD);
            w.Create(path);
            var h = new DataHeaderValues { StartTime = new DateTime(2024, 1, 1) };
            h.seqDataSet.SeqDataList.Add(new SeqData { Type = eSeqType.CCCC, Report = new TestReport() });
            w.DataHeaderValues = h;
            w.DataHeaderBase = new DataHeaderBase { Version = "1.5.0.0" };
            w.WriteHeader();
            // These 12 rows are all 8 of cycle 1 plus the 4 charge rows of cycle 2.
            foreach (var u in Rows(DchgV).Take(12)) w.WriteData(u);
            w.DataFinalize(eCoDevRunStatus.Finished);
            w.Close();
            var r = new DataFileReader();
            r.Open(path);
            while (r.ReadDatas() != -1) { }
            r.Analysis();
            r.Close();
            // 3.7125 V is the charge average from AssertCycles, and both the loaded and the
            // streamed summary must give it.
            Assert.Equal(3.7125, r.UrcdList[1].VAvg, 9);
            Assert.Equal(3.7125, Stream(path)[1].VAvg, 9);
        }

        [Fact]
        public void CalcDqDvData_SetsLastRowOfEachStep()
        {
            var r = new DataFileReader();
            Assert.True(r.Open(WriteWrd()));
            while (r.ReadDatasII() != -1) { }
            r.Close();
            // This is called after Close, on the rows already read.
            r.CalcDqDvData();
            // This takes the last row of each of the 4 steps (TotalStep 1 to 4), and only these
            // may have EnDVDQ set.
            var last = r.UrgdList.GroupBy(g => g.TotalStep).Select(s => s.Last()).ToList();
            // Except with ReferenceEqualityComparer removes the step-end rows by identity and
            // yields object, hence the Cast.
            Assert.All(r.UrgdList.Except(last, ReferenceEqualityComparer.Instance).Cast<UnitReportGeneralData>(), g => Assert.False(g.EnDVDQ));
            // 2.5 is 1 Ah over the 0.4 V rise, and each discharge falls 0.4 V for 1 Ah, giving
            // -2.5.
            Assert.All(last, g => Assert.True(g.EnDVDQ));
            // First step from the Ocp 3.5 V to 3.9 V with 1 Ah; later steps from the previous end.
            Assert.Equal(new[] { 2.5, -2.5, 2.5, -2.5 }, last.Select(g => Math.Round(g.DVDQ, 9)));
        }

        [Fact]
        public void CalcIRData_SetsIrOnIrStepRowsOnly()
        {
            var r = new DataFileReader();
            Assert.True(r.Open(WriteWrd(new[] { 3.6, 4.00, 3.95, 4.01, 3.90 }, ir: true)));
            while (r.ReadDatas() != -1) { }
            r.Analysis();
            r.Close();
            // IrStepDict maps schedule step index 1 to an object array. Its first entry is Value2
            // (0.5) and its second is 2.
            var arg = (object[])r.IrStepDict[1];
            Assert.Equal(0.5, (double)arg[0]);
            Assert.Equal(2, (int)arg[1]);
            r.CalcIRData();
            // Charge rows (StepNo 0) are not in an IR step and keep NaN.
            Assert.All(r.UrgdList.Where(g => g.StepNo == 0), g => Assert.True(double.IsNaN(g.IR)));
            // Pairs (1,2) and (3,4) of the step, divided by Value2 0.5: (0.1 + 0.22) / 2.
            var ir = r.UrgdList.Where(g => g.TotalStep == 2).Select(g => Math.Round(g.IR, 9)).ToArray();
            // Rows 0 and 1 have no complete pair. Row 2 completes pair (1,2), giving 0.05 / 0.5 =
            // 0.1, and row 3 holds that value. Row 4 completes pair (3,4), giving 0.11 / 0.5 =
            // 0.22, so the mean becomes 0.16.
            Assert.Equal(new[] { double.NaN, double.NaN, 0.1, 0.1, 0.16 }, ir);
        }

        [Fact]
        public void OpenRead_FillsArrays()
        {
            var r = new DataFileReader();
            // OpenRead fills the column arrays in one call, with no ReadDatas loop.
            Assert.True(r.OpenRead(WriteWrd()));
            r.Close();
            Assert.Equal(16, r.TestTime.Length);
            Assert.Equal(900, r.TestTime[0]);
            // Row 4 is the first discharge row, 900 s into its step and 5 * 900 = 4500 s into
            // cycle 1.
            Assert.Equal(900, r.StepTime[4]);
            Assert.Equal(4500, r.CycleTime[4]);
            // Rows written with StepIndex 0 and 1 come back as 1 and 2.
            Assert.Equal(new[] { 1, 1, 1, 1, 2, 2, 2, 2 }, r.StepIndex.Take(8));
            Assert.Equal(2, r.CycleIndex[15]);
            Assert.Equal(3.5, r.Potentials[15], 9);
            Assert.Equal(-1, r.Currents[15]);
            Assert.Equal(1.25, r.AuxPotentials0[0]);
            // Only Auxs[0] was set, so the third aux column stays 0.
            Assert.Equal(0, r.AuxPotentials2[0]);
            Assert.Equal(25, r.Temperatures[0]);
            Assert.Equal(3.5, r.OpenCircuitPotentials[0]);
            Assert.Equal(16, r.xChargeQ.Length);
            Assert.NotNull(r.Report);
            Assert.Equal(new[] { SeqComm.TechTypeString[(int)eSeqType.CCCC] }, r.Techniques);
            // QReport carries the same cycle figures as the other read paths.
            AssertCycles(r.QReport.ToList());
        }

        [Fact]
        public void OpenRead_EisRowsKeepArraysAligned()
        {
            string path = Path.Combine(_dir, "e.z#");
            // The file has two header lines, a blank line, then two tab-separated data rows.
            File.WriteAllText(path, "Task: GEIS\nIRANGE: 1A\n\n1\t0\t3\t-4\t0\t0\t0\t5\t0\t1000\n2\t0\t6\t-8\t0\t0\t0\t10\t0\t100\n");
            var r = new DataFileReader();
            Assert.True(r.OpenRead(path));
            r.Close();
            Assert.Equal(2, r.EisReport.Length);
            Assert.Equal(2, r.TestTime.Length);
            Assert.Equal(2, r.CurrentRanges.Length);
            Assert.Equal(new[] { false, false }, r.Rest);
            // Quantities the EIS rows do not carry are NaN, but each array still has one entry per
            // row.
            Assert.All(new[] { r.xPowers, r.xAccumulateQ, r.xChargeQ, r.xDischargeEnergy }, x => Assert.Equal(new[] { double.NaN, double.NaN }, x));
        }

        /// <summary>
        /// These are the 20 rows with step-start rows, boxed into the object list the DataFile
        /// helpers take.
        /// </summary>
        static List<object> RawObjects() => Rows(DchgV, stepStartRows: true).Cast<object>().ToList();

        [Fact]
        public void DataFile_GeneralAndCycleTables()
        {
            var gen = DataFile.GetGeneralDataList(RawObjects());
            Assert.Equal(20, gen.Count);
            // Index 4 is the last charge row of cycle 1, since index 0 is the step-start row.
            var endChg = gen[4];
            Assert.Equal(1, endChg.ChgQ, 9);
            Assert.Equal(1, endChg.AccQ, 9);
            // Charge power is V * I = 3.9 * 1.
            Assert.Equal(3.9, endChg.ChgPwr, 9);
            Assert.Equal(1, gen[9].DchgQ, 9);
            // Index 9 ends the discharge: 1 Ah in and 1 Ah out leave AccQ at 0.
            Assert.Equal(0, gen[9].AccQ, 9);
            // The third argument gives coulombs: 1 Ah * 3600 = 3600.
            Assert.Equal(3600, DataFile.GetGeneralDataList(RawObjects(), null, true)[4].ChgQ, 6);
            Assert.Equal(10, DataFile.GetGeneralDataList(RawObjects(), new List<uint> { 2 }).Count);

            var cyc = DataFile.GetCycleDataList(RawObjects(), 2.0);
            Assert.Equal(2, cyc.Count);
            var c = cyc[0];
            Assert.Equal(1, c.ChgQ, 9);
            Assert.Equal(1, c.DChgQ, 9);
            Assert.Equal(0.25 * (3.7 + 3.8 + 3.9 + 3.6), c.ChgEgy, 9);  // step-start row adds no time
            Assert.Equal(0.25 * (3.7 + 3.6 + 3.5 + 3.8), c.DChgEgy, 9);
            Assert.Equal(100, c.CoulEff, 9);
            Assert.Equal(3.9, c.MaxV, 9);
            Assert.Equal(3.5, c.MinV, 9);
            // The charge average here is the plain mean of 5 rows, with the start row's 3.6
            // counted twice: 18.6 / 5 = 3.72 V.
            Assert.Equal((3.6 * 2 + 3.7 + 3.8 + 3.9) / 5, c.ChgVAvg, 9);
            Assert.Equal(3.5, c.DChgLastV, 9);
            // Discharge power is reported positive: |-1 * 3.5| = 3.5.
            Assert.Equal(3.5, c.DchgPwr, 9);
            Assert.Equal(0.5, c.ChgQs, 9);
            // Each cycle against the first cycle's charge and discharge, though its net charge is 0.
            Assert.Equal(new[] { 100.0, 100, 100, 100 }, cyc.SelectMany(y => new[] { y.ChgQ_Q0, y.DchgQ_Q0 }).Select(x => Math.Round(x, 9)));
        }

        [Fact]
        public void ReportLists_ConvertAhAndCoulombBothWays()
        {
            var dhv = new DataHeaderValues { UnitCoulomb = true };
            Func<UnitReportGeneralData> g = () => new UnitReportGeneralData { AccQ = 3600, ChgQ = 7200, StepAbsQ = 1800, DVDQ = 7200 };
            // The string entry is dropped, so Single finds one row. With UnitCoulomb true and
            // false passed, charge fields are divided by 3600: 3600 becomes 1, 7200 becomes 2 and
            // 1800 becomes 0.5.
            var ah = DataFile.GetGeneralDataListInReportList(new List<object> { g(), "x" }, dhv, false).Single();
            Assert.Equal(new[] { 1.0, 2.0, 0.5, 2.0 }, new[] { ah.AccQ, ah.ChgQ, ah.StepAbsQ, ah.DVDQ });
            dhv.UnitCoulomb = false;
            // With UnitCoulomb false and true passed, they are multiplied by 3600 instead.
            var cc = DataFile.GetGeneralDataListInReportList(new List<object> { g() }, dhv, true).Single();
            Assert.Equal((3600 * 1800.0, 3600 * 7200.0), (cc.StepAbsQ, cc.DVDQ));
            var cy = DataFile.GetCycleDataListInReportList(new List<object> { new UnitReportCycleData { ChgQ = 2, AccQ_Q0 = 1 } }, dhv, true).Single();
            Assert.Equal(new[] { 7200.0, 3600.0 }, new[] { cy.ChgQ, cy.AccQ_Q0 });
            dhv.UnitCoulomb = true;
            // When the flag and the argument agree, no conversion happens and 7200 stays 7200.
            Assert.Equal(7200, DataFile.GetCycleDataListInReportList(new List<object> { new UnitReportCycleData { ChgQ = 7200 } }, dhv, true).Single().ChgQ);
        }

        [Fact]
        public void UnitConversion_RoundTripsAllChargeFields()
        {
            var g = new UnitReportGeneralData { AccQ = 2.5, AbsQ = 1, AccAbsQ = 3, ChgQ = 2, DchgQ = 0.5, StepAbsQ = 2.5, DVDQ = 1, Voltage = 3.7 };
            // ConvertUnitC multiplies each charge field by 3600 and leaves Voltage alone, and
            // ConvertUnitAhr divides back.
            g.ConvertUnitC();
            Assert.Equal(new[] { 9000.0, 3600, 10800, 7200, 1800, 9000, 3600, 3.7 }, new[] { g.AccQ, g.AbsQ, g.AccAbsQ, g.ChgQ, g.DchgQ, g.StepAbsQ, g.DVDQ, g.Voltage });
            g.ConvertUnitAhr();
            Assert.Equal(new[] { 2.5, 1, 3, 2, 0.5, 2.5, 1 }, new[] { g.AccQ, g.AbsQ, g.AccAbsQ, g.ChgQ, g.DchgQ, g.StepAbsQ, g.DVDQ }.Select(x => Math.Round(x, 9)));
            var c = new UnitReportCycleData { ChgQ = 1, DChgQ = 0.5, AccQ = 2, AccQ_Q0 = 1, ChgQs = 0.25, DChgQs = 0.125, ChgEgy = 3.7 };
            c.ConvertUnitC();
            // ChgEgy is not a charge field and stays 3.7.
            Assert.Equal(new[] { 3600.0, 1800, 7200, 3600, 900, 450, 3.7 }, new[] { c.ChgQ, c.DChgQ, c.AccQ, c.AccQ_Q0, c.ChgQs, c.DChgQs, c.ChgEgy });
            c.ConvertUnitAhr();
            Assert.Equal(new[] { 1.0, 0.5, 2, 1, 0.25, 0.125 }, new[] { c.ChgQ, c.DChgQ, c.AccQ, c.AccQ_Q0, c.ChgQs, c.DChgQs });
        }

        [Fact]
        public void ExportRows_AreInvariantText()
        {
            var prev = CultureInfo.CurrentCulture;
            try
            {
                // de-DE writes a comma decimal separator, so the dotted results show that the text
                // ignores the current culture.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                // 1 day 2 h 3 min 4 s 5 ms is 93784.005 s. Mode 0 gives d:hh:mm:ss.fff, mode 1
                // gives seconds with 5 decimals, and mode 2 gives scientific notation with 4
                // significant digits.
                var ts = new TimeSpan(1, 2, 3, 4, 5);
                Assert.Equal("1:02:03:04.005", DataFile.GetTimeSpanString(ts, 0));
                Assert.Equal("93784.00500", DataFile.GetTimeSpanString(ts, 1));
                Assert.Equal("9.378E+004", DataFile.GetTimeSpanString(ts, 2));

                var gen = DataFile.GetGeneralDataList(RawObjects());
                var row = DataFile.GetGeneralUnitTextArray(0, gen[4], DataFile.eDelimiter.Comma, null);
                Assert.Equal(19, row.Length);
                Assert.Equal(new[] { "1", "3600.00000", "2", "3600.00000", "1" }, row.Take(5));
                Assert.Equal("3.90000E+000", row[7]);
                // Column 8 is empty because no IR step dictionary is passed.
                Assert.Equal("", row[8]);
                Assert.Equal("1.25000E+000", row[9]);
                Assert.Equal("1A", row[18]);
                var obj = DataFile.GetUnitObjArray(0, gen[4]);
                Assert.Equal(3.9, (double)obj[7], 9);
                Assert.Equal(1.25, obj[8]);

                var cyc = DataFile.GetCycleUnitTextArray(1, new UnitReportCycleData { CycleNo = 1, ChgQ = 1.5, CoulEff = 99.5 });
                Assert.Equal(17, cyc.Length);
                Assert.Equal(new[] { "2", "2", "1.50000E+000" }, cyc.Take(3));
                Assert.Equal("99.500", cyc[8]);
                Assert.Equal(2, (int)DataFile.GetUnitObjArray(0, new UnitReportCycleData { CycleNo = 1 })[0]);

                var eis = new UnitSMEisData(3, 1000.5, 3, -4);
                var e = DataFile.GetEisUnitTextArray(0, eis);
                Assert.Equal(23, e.Length);
                // This skips 8 columns, and the 5 matches sqrt(3^2 + 4^2) for the 3 and -4 passed.
                Assert.Equal(new[] { "1000.500", "3.00000E+000", "-4.00000E+000", "5.00000E+000" }, e.Skip(8).Take(4));
                Assert.Equal(21, DataFile.GetUnitObjArray(0, eis).Length);
            }
            finally { CultureInfo.CurrentCulture = prev; }
        }

        [Fact]
        public void ExportRows_IrColumnFromIrStepPairs()
        {
            // Odd counts use every complete pair; two voltages give no value yet.
            var irstep = new Dictionary<int, object> { { 7, new object[] { 0.5, 2 } } };
            // Step 7 maps to Value2 0.5, so these are the same pairs and figures as in
            // CalcIRData_SetsIrOnIrStepRowsOnly, built one export row at a time from the row
            // index.
            var cols = new[] { 3.6, 4.00, 3.95, 4.01, 3.90 }.Select((v, i) => DataFile.GetGeneralUnitTextArray(i,
                new UnitReportGeneralData { StepNo = 7, Voltage = v, Auxs = new double[3] }, DataFile.eDelimiter.Tab, irstep)[8]).ToArray();
            Assert.Equal(new[] { "", "", "1.00000E-001", "1.00000E-001", "1.60000E-001" }, cols);
        }

        [Fact]
        public void GraphSeries_SplitByCycle()
        {
            var xy = new GraphDataXY { DataX = new GraphDataX("t") };
            var y = new GraphDataY("V");
            xy.DataYList.Add(y);
            for (int i = 0; i < 4; i++)
            {
                // Points 0 and 1 fall in cycle 1 and points 2 and 3 in cycle 2, by i / 2 + 1.
                xy.DataX.DataList.Add(new GraphDataFormatX { Cycle = (uint)(i / 2 + 1), Step = 1, Data = i });
                y.DataList.Add(new GraphDataFormatY { Valid = true, Data = 3.5 + i });
            }
            // Only one Y series exists, so index 1 yields null.
            Assert.Null(xy.GetGraphDataList(1));
            var byCycle = DataParse.GetDataByCycle(xy.GetGraphDataList(0));
            Assert.Equal(new uint[] { 1, 2 }, byCycle.Keys);
            Assert.Equal(new[] { 5.5, 6.5 }, byCycle[2].Select(p => p.YData));
            // Cycle 2 keeps the original x values 2 and 3 with y values of 3.5 + i.
            Assert.Equal(new[] { 2.0, 3.0 }, byCycle[2].Select(p => p.XData));
        }
    }
}
