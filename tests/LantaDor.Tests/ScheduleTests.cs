/*
 * Tests that technique settings produce the expected step schedules, and that schedule sets
 * survive saving and reopening and are refused when their file holds a type these files never
 * hold. They also check reading the schedule kept in a data file's header, validation of steps
 * against report and channel limits, and labels and turn-step lookups. Describe, Steps and Brief
 * turn a SchData into strings, so whole schedules can be compared as string arrays. Each test
 * instance creates its own temporary directory and deletes it on dispose. Tests that need channel
 * ranges add an entry under their own channel number to the static SIStatic.SlotConfigDict and
 * remove it in a finally block, so the shared dictionary is restored even when an assertion fails.
 */
using System.Globalization;
using System.Resources;
using System.Runtime.Serialization.Formatters.Binary;
using LantaDor.Data;
using LantaDor.Sequence;
using LantaDor.Sequence.Schedule;
using LantaDor.Sequence.Technique.BAT;
using LantaDor.Sequence.Technique.COR;
using LantaDor.Sequence.Technique.EAS;
using WbcsData;
using Xunit;

namespace LantaDor.Tests
{
    public class ScheduleTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so the GUID gives every test its own empty
        /// directory and tests never see each other's files.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "ScheduleTests_" + Guid.NewGuid().ToString("N"));

        public ScheduleTests() => Directory.CreateDirectory(_dir);

        /// <summary>
        /// Recursive delete also removes the schedule and data files the test wrote.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        // One line per step: name, control, non-zero extras, cut-offs (type, test, value > turn), time sampling.
        static string Describe(SchStep s)
        {
            var c = s.Control;
            var ci = CultureInfo.InvariantCulture;
            string h = string.Create(ci, $"{s.Name} {c.Type} {c.Value}");
            // The reference option is printed only when it differs from Eref, so plain steps stay
            // short; for example "o=Eoc" marks a step whose value is taken against Eoc.
            if (c.Option != eRefOption.Eref) h += " o=" + c.Option;
            if (c.Value2 != 0) h += string.Create(ci, $" v2={c.Value2}");
            if (c.Value3 != 0) h += string.Create(ci, $" v3={c.Value3}");
            if (c.Option3 != 0) h += " o3=" + c.Option3;
            if (c.Value4 != 0) h += string.Create(ci, $" v4={c.Value4}");
            if (c.ScanValue != 0) h += string.Create(ci, $" scan={c.ScanValue} seg={c.Segment}");
            // Only Cycle loops are printed; the count follows directly, as in "cycle1" on the last
            // rest of a battery cycle.
            if (c.Loop.Type == eLoopType.Cycle) h += " cycle" + c.Loop.Count;
            foreach (var k in s.CutOffCondsList)
            {
                var o = k.CutOff1;
                // StepEnd and Loop cut-offs carry no test or value, so only their type is printed,
                // as in "StepEnd>End".
                bool flag = o.Type is eCutoffType.StepEnd or eCutoffType.Loop;
                // StepTime prints its TimeValue in seconds; every other valued type prints Value,
                // so "StepTime>100" is a 100 s limit and "Voltage<0.8" a voltage limit.
                string v = o.Type == eCutoffType.StepTime ? o.TimeValue.TotalSeconds.ToString(ci) : flag ? "" : o.Value.ToString(ci);
                // MoreThan prints ">", and any other condition prints "<".
                h += $" | {o.Type}{(flag ? "" : o.Condition == eCondition.MoreThan ? ">" : "<")}{v}";
                // The second cut-off of an AND pair shows only its type, giving for example
                // "AbsI<0.001&StepTime".
                if (k.And2) h += $"&{k.CutOff2.Type}";
                // The turn target follows the last ">", so "StepTime>60>1STEP" jumps back to 1STEP
                // after 60 s.
                h += ">" + k.TurnStep;
            }
            // Only the first sampling condition is read; when it is disabled nothing is printed,
            // so a step without "@" samples by no time interval, and "@0.01" samples every 10 ms.
            if (s.SampCondList[0].Enable) h += string.Create(ci, $" @{s.SampCondList[0].TimeValue.TotalSeconds}");
            return h;
        }

        /// <summary>
        /// The first element is the schedule mode (Cycle or Potentiostat), followed by one line per
        /// step in list order.
        /// </summary>
        static string[] Steps(SchData d) => new[] { d.Mode.ToString() }.Concat(d.SchStepList.Select(Describe)).ToArray();

        // Compact layout: control type, drive sign, Cycle loop count, and every turn target other than "Next Step".
        static string Brief(SchData d) => string.Join(" ", d.SchStepList.Select(s =>
            $"{s.Control.Type}{(s.Control.Value > 0 ? "+" : s.Control.Value < 0 ? "-" : "")}" +
            $"{(s.Control.Loop.Type == eLoopType.Cycle ? "*" + s.Control.Loop.Count : "")}" +
            string.Concat(s.CutOffCondsList.Where(k => k.TurnStep != "Next Step").Select(k => ">" + k.TurnStep))));

        /// <summary>
        /// Builds a set with one entry whose schedule is derived from its technique data. The
        /// technique is a default TechCCCC unless one is passed, whatever type is requested, and
        /// the set's file name is always "s.cct".
        /// </summary>
        static SeqDataSet NewSet(eSeqType type, TechCCCC tech = null)
        {
            tech ??= new TechCCCC();
            var sds = new SeqDataSet("s.cct", new RangeItemSet());
            sds.SeqDataList.Add(new SeqData { Type = type, Report = new TestReport(), TechData = tech, SchData = TechCCCC.ConvertToSchData(tech) });
            return sds;
        }

        /// <summary>
        /// Shared first step of most potentiostat techniques: it ends after 100 s or once dVdt
        /// falls below 0.001, sampling every second.
        /// </summary>
        const string Delay100 = "1STEP CNDR 0 | StepTime>100>Next Step | dVdt<0.001>Next Step @1";

        // ---- Job 1: technique step lists ----

        [Fact]
        public void BatBuilders_DefaultSettings_GiveTheirStepLists()
        {
            // Default CCCC: charge at +0.01 until MinusdV exceeds 0.01, rest 60 s, discharge at
            // -0.01 down to 0.8, then a rest that holds the cycle count and jumps back to 1STEP.
            Assert.Equal(new[] { "Cycle",
                "1STEP Current 0.01 | MinusdV>0.01>Next Step @1",
                "2STEP Rest 0 | StepTime>60>Next Step @1",
                "3STEP Current -0.01 | Voltage<0.8>Next Step @1",
                "4STEP Rest 0 cycle1 | StepTime>60>1STEP @1" }, Steps(TechCCCC.ConvertToSchData(new TechCCCC())));
            // Default CCCV replaces the charge step with one CCCV step that ends on StepEnd, and
            // discharges down to 3 instead of 0.8.
            Assert.Equal(new[] { "Cycle",
                "1STEP CCCV 0.01 o=Amps v2=4.2 v3=1 | StepEnd>Next Step @1",
                "2STEP Rest 0 | StepTime>60>Next Step @1",
                "3STEP Current -0.01 | Voltage<3>Next Step @1",
                "4STEP Rest 0 cycle1 | StepTime>60>1STEP @1" }, Steps(TechCCCV.ConvertToSchData(new TechCCCV())));
            // CV runs in Potentiostat mode; its scan step samples every 0.01 s, while the delay
            // and hold steps sample every second.
            Assert.Equal(new[] { "Potentiostat", Delay100,
                "2STEP CNDV 0 o=Eoc | StepTime>2>Next Step @1",
                "3STEP VSCAN 0 o=Eoc scan=100 seg=3 | StepEnd>End | Current>2>End @0.01" }, Steps(TechCV.ConvertToSchData(new TechCV())));
            // SCV's stepped scan has sampling disabled, which is why no "@" follows it.
            Assert.Equal(new[] { "Cycle", Delay100,
                "2STEP CNDV 0 o=Eoc | StepTime>2>Next Step @1",
                "3STEP CSTEPV 0 o=Eoc v4=0.002 scan=100 seg=3 | StepEnd>End | Current>2>End" }, Steps(TechSCV.ConvertToSchData(new TechSCV())));
            // PIV has no hold step: the stepped scan follows the delay directly.
            Assert.Equal(new[] { "Cycle", Delay100,
                "2STEP CSTEPV 0 o=Eoc v4=0.004 scan=10 seg=1 | StepEnd>End" }, Steps(TechPIV.ConvertToSchData(new TechPIV())));
            Assert.Equal(new[] { "Cycle", Delay100,
                "2STEP CNDV 0 o=Eoc | StepTime>2>Next Step @1",
                "3STEP CSTEPV 0 o=Eoc v4=0.001 scan=100 seg=3 | StepEnd>Next Step | Current>2>End" }, Steps(TechVSCV.ConvertToSchData(new TechVSCV())));
            // DCHT is a single discharge step in Cycle mode, ending after 100 s or below 3.8.
            Assert.Equal(new[] { "Cycle",
                "1STEP Current -0.1 | StepTime>100>Next Step | Voltage<3.8>Next Step @1" }, Steps(TechDCHT.ConvertToSchData(new TechDCHT())));
            // PITT and EVS use a 10 s delay instead of 100 s.
            const string pittDelay = "1STEP CNDR 0 | StepTime>10>Next Step | dVdt<0.001>Next Step @1";
            // Steps 2 and 3 repeat through 3STEP's time-out jump back to 2STEP until Voltage
            // exceeds 4.2, which moves on to 4STEP. Steps 4 and 5 then repeat downward until
            // Voltage drops below 2.7, which ends the run.
            Assert.Equal(new[] { "Cycle", pittDelay,
                "2STEP Voltage 0 o=Eoc v2=0.01 | Voltage>4.2>4STEP | StepTime>600>Next Step @1",
                "3STEP Rest 0 o=Eoc | Voltage>4.2>Next Step | StepTime>600>2STEP @1",
                "4STEP Voltage 4.2 v2=-0.01 | Voltage<2.7>End | StepTime>600>Next Step @1",
                "5STEP Rest 0 o=Eoc | Voltage<2.7>End | StepTime>600>4STEP @1" }, Steps(TechPITT.ConvertToSchData(new TechPITT())));
            // In the LastV layout every charging step jumps to 6STEP once Voltage exceeds 4.2.
            // 5STEP loops back to 4STEP, and 7STEP loops back to 6STEP until Voltage below 2.7
            // ends the run.
            Assert.Equal(new[] { "Cycle", pittDelay,
                "2STEP Voltage 0 o=Eoc | Voltage>4.2>6STEP | StepTime>600>Next Step @1",
                "3STEP Rest 0 o=Eoc | Voltage>4.2>6STEP | StepTime>600>Next Step @1",
                "4STEP LastV 0.01 | Voltage>4.2>6STEP | StepTime>600>Next Step @1",
                "5STEP Rest 0 o=Eoc | Voltage>4.2>6STEP | StepTime>600>4STEP @1",
                "6STEP LastV -0.01 | Voltage<2.7>End | StepTime>600>Next Step @1",
                "7STEP Rest 0 o=Eoc | Voltage<2.7>End | StepTime>600>6STEP @1" }, Steps(TechPITT.ConvertToSchData_UseLastV(new TechPITT())));
            // EVS ends its steps on the AND of AbsI below 0.001 and StepTime; 3STEP turns to "This
            // Step", so it repeats until Voltage exceeds 1.
            Assert.Equal(new[] { "Cycle", pittDelay,
                "2STEP Voltage 0 o=Eoc | AbsI<0.001&StepTime>Next Step @1",
                "3STEP LastV 0.01 | Voltage>1>End | AbsI<0.001&StepTime>This Step @1" }, Steps(TechEVS.ConvertToSchData(new TechEVS())));
        }

        [Fact]
        public void CorBuilders_DefaultSettings_GiveTheirStepLists()
        {
            // CPR is two stepped scans; only the second one's cut-offs end the run.
            Assert.Equal(new[] { "Potentiostat", Delay100,
                "2STEP CSTEPV -0.5 o=Eoc v2=-0.5 v3=1.5 o3=1 v4=0.005 scan=5 seg=1 | StepEnd>Next Step | Current>2>Next Step",
                "3STEP CSTEPV 1.5 o=Eoc v2=1.5 o3=1 v4=0.005 scan=2.5 seg=1 | StepEnd>End | Current>2>End" }, Steps(TechCPR.ConvertToSchData(new TechCPR())));
            // ECO is a single 200 s rest sampled every 0.5 s, with no delay step.
            Assert.Equal(new[] { "Potentiostat",
                "1STEP Rest 0 | StepTime>200>End @0.5" }, Steps(TechECO.ConvertToSchData(new TechECO())));
            // GAL's last step ends the run on Voltage above 10, while the step before moves on.
            Assert.Equal(new[] { "Potentiostat", Delay100,
                "2STEP Current 0 | StepTime>0.1>Next Step | Voltage>10>Next Step @0.01",
                "3STEP Current -1 | StepTime>0.1>Next Step | Voltage>10>End @0.01" }, Steps(TechGAL.ConvertToSchData(new TechGAL())));
            Assert.Equal(new[] { "Potentiostat", Delay100,
                "2STEP CSTEPV -0.5 o=Eoc v2=-0.5 v3=1.5 o3=1 v4=0.005 scan=5 seg=1 | StepEnd>End" }, Steps(TechPDN.ConvertToSchData(new TechPDN())));
            Assert.Equal(new[] { "Potentiostat", Delay100,
                "2STEP CSTEPV -0.02 o=Eoc v2=-0.02 v3=0.02 o3=1 v4=0.001 scan=0.5 seg=1 | StepEnd>End" }, Steps(TechPOL.ConvertToSchData(new TechPOL())));
            Assert.Equal(new[] { "Potentiostat", Delay100,
                "2STEP Voltage 0 | StepTime>0.1>Next Step | Current>2>Next Step @0.01",
                "3STEP Voltage 0 | StepTime>0.1>Next Step | Current>2>End @0.01" }, Steps(TechPOT.ConvertToSchData(new TechPOT())));
            Assert.Equal(new[] { "Potentiostat", Delay100,
                "2STEP CSTEPV -0.25 o=Eoc v2=-0.25 v3=0.25 o3=1 v4=0.002 scan=1 seg=1 | StepEnd>End" }, Steps(TechTFL.ConvertToSchData(new TechTFL())));
        }

        [Fact]
        public void EasBuilders_DefaultSettings_GiveTheirStepLists()
        {
            // ECA and ECC give the same default schedule. "@0" means sampling is enabled with a
            // zero interval, unlike the scan steps that print no "@".
            var holds = new[] { "Potentiostat", Delay100,
                "2STEP CNDV 0 | StepTime>2>Next Step @1",
                "3STEP Voltage 0 | StepTime>0.25>Next Step | Current>2>Next Step @0",
                "4STEP Voltage 0 | StepTime>0.25>Next Step | Current>2>Next Step @0",
                "5STEP Voltage 0 | StepTime>0.25>Next Step | Current>2>End @0" };
            Assert.Equal(holds, Steps(TechECA.ConvertToSchData(new TechECA())));
            Assert.Equal(holds, Steps(TechECC.ConvertToSchData(new TechECC())));
            Assert.Equal(new[] { "Potentiostat", Delay100,
                "2STEP Current 0 | StepTime>0.25>Next Step | Voltage>10>Next Step @0",
                "3STEP Current 0 | StepTime>0.25>Next Step | Voltage>10>Next Step @0",
                "4STEP Current 0 | StepTime>0.25>Next Step | Voltage>10>End @0" }, Steps(TechECP.ConvertToSchData(new TechECP())));
            // LSV matches CV except for a single scan segment.
            Assert.Equal(new[] { "Potentiostat", Delay100,
                "2STEP CNDV 0 o=Eoc | StepTime>2>Next Step @1",
                "3STEP VSCAN 0 o=Eoc scan=100 seg=1 | StepEnd>End | Current>2>End @0.01" }, Steps(TechLSV.ConvertToSchData(new TechLSV())));
        }

        [Fact]
        public void Lsv_NegativeScanRate_SamplesAtPositiveInterval()
        {
            // Takes the scan step, which is the last step of the LSV schedule.
            var scan = TechLSV.ConvertToSchData(new TechLSV { ScanRate = -100 }).SchStepList.Last();
            // A negative scan rate is stored as its magnitude, so -100 gives the same scan value
            // and 10 ms sampling as LSV's default of 100.
            Assert.Equal(100.0, scan.Control.ScanValue);
            Assert.Equal(TimeSpan.FromMilliseconds(10), scan.SampCondList[0].TimeValue);
        }

        // Global rest on; cycle 0 has no rests (its drive step holds the loop), cycle 1 has both (its last rest holds it).
        [Theory]
        [InlineData(0, true, "Rest Current+ Current-*1>2STEP Current+ Rest Current- Rest*3>4STEP")]
        [InlineData(0, false, "CNDI+ Rest Current- Current+*1>3STEP Current- Rest Current+ Rest*3>5STEP")]
        [InlineData(1, true, "CNDI-*1 Rest Current+ Current-*1>3STEP Current+ Rest Current- Rest*3>5STEP")]
        [InlineData(1, false, "Rest Current- Current+*1>2STEP Current- Rest Current+ Rest*3>4STEP")]
        public void Cccc_FirstStepHalfCycleAndRests_PickTheLayout(int first, bool half, string expected)
        {
            // In Brief, "+"/"-" is the sign of the drive value, "*n" a Cycle loop count and ">X"
            // any turn target other than Next Step. In the first row, a leading rest is followed
            // by cycle 0's two drives, whose loop jumps back to 2STEP, then cycle 1's four steps,
            // whose loop jumps back to 4STEP.
            var t = new TechCCCC { FirstStep = (TechCCCC.eFirstStep)first, HalfCycle = half, RestEnable = true };
            // Turning off only cycle 0's rests makes the global RestEnable visible in the added
            // cycle alone.
            t.CycleList[0].Charging.RestEnable = t.CycleList[0].DisCharging.RestEnable = false;
            // CycCnt 3 appears as "*3" on the step that holds that cycle's loop.
            t.CycleList.Add(new BatCycle(0) { CycCnt = 3 });
            Assert.Equal(expected, Brief(TechCCCC.ConvertToSchData(t)));
        }

        [Theory]
        [InlineData(0, true, "Rest CCCV+ Current-*1>2STEP CCCV+ Rest Current- Rest*3>4STEP")]
        [InlineData(0, false, "CNDI+ CNDV+ Rest Current- CCCV+*1>4STEP Current- Rest CCCV+ Rest*3>6STEP")]
        [InlineData(1, true, "CNDI- Rest CCCV+ Current-*1>3STEP CCCV+ Rest Current- Rest*3>5STEP")]
        [InlineData(1, false, "Rest Current- CCCV+*1>2STEP Current- Rest CCCV+ Rest*3>4STEP")]
        public void Cccv_FirstStepHalfCycleAndRests_PickTheLayout(int first, bool half, string expected)
        {
            // Same layouts as the CCCC theory, with CCCV charge steps; the CNDI+ row gains a CNDV+
            // step, which moves its targets one step later.
            var t = new TechCCCV { FirstStep = (TechCCCV.eFirstStep)first, HalfCycle = half, RestEnable = true };
            t.CycleList[0].Charging.RestEnable = t.CycleList[0].DisCharging.RestEnable = false;
            t.CycleList.Add(new BatCycle(1) { CycCnt = 3 });
            Assert.Equal(expected, Brief(TechCCCV.ConvertToSchData(t)));
        }

        // ---- Job 2: schedule files ----

        [Fact]
        public void SaveAndOpen_RoundTripTheSchedule()
        {
            var tech = new TechCCCC();
            // A non-default cycle count shows whether the technique data survives the round trip.
            tech.CycleList[0].CycCnt = 5;
            var sds = NewSet(eSeqType.CCCC, tech);
            sds.SeqDataList[0].Report.Name = "cell A";
            sds.SeqDataList[0].Report.CurrAlpha = 0.2;
            string path = Path.Combine(_dir, "a.cct");

            Assert.True(SeqDataSet.Save(path, sds));
            var back = SeqDataSet.Open(path);

            // The reopened set reports version 3.1.0.0.
            Assert.Equal("3.1.0.0", back.Version);
            // FileName keeps the name given to the constructor, not the path the set was saved to.
            Assert.Equal("s.cct", back.FileName);
            var sd = Assert.Single(back.SeqDataList);
            Assert.Equal(eSeqType.CCCC, sd.Type);
            Assert.Equal("cell A", sd.Report.Name);
            Assert.Equal(0.2, sd.Report.CurrAlpha);
            Assert.Equal(5, ((TechCCCC)sd.TechData).CycleList[0].CycCnt);
            // The schedules are compared through their rendered lines, not by reference.
            Assert.Equal(Steps(sds.SeqDataList[0].SchData), Steps(sd.SchData));
            // A new RangeItemSet holds six ranges; Labels_AndTurnStepJumps lists them.
            Assert.Equal(6, ((RangeItemSet)back.RangeItemSet).RangeItemList.Count);
            // Opening a file that does not exist returns null rather than throwing.
            Assert.Null(SeqDataSet.Open(Path.Combine(_dir, "missing.cct")));
        }

        [Fact]
        public void Open_OlderVersion_ResetsTheReportLimits()
        {
            var sds = NewSet(eSeqType.CCCC);
            var rep = sds.SeqDataList[0].Report;
            // The old version string is set before writing, so Open treats the file as coming from
            // an older version.
            sds.Version = "2.0.0.0";
            rep.VoltEnable = false;
            rep.VoltAlpha = 0.3;
            rep.StbyVMax = 9;
            string path = Path.Combine(_dir, "old.cct");
            // Writes the set with BinaryFormatter directly instead of going through Save.
            using (var fs = File.Create(path)) new BinaryFormatter().Serialize(fs, sds);

            var back = SeqDataSet.Open(path).SeqDataList[0].Report;

            // Open resets these report values to 0.05, 5 and enabled, discarding the saved 0.3, 9
            // and disabled.
            Assert.True(back.VoltEnable);
            Assert.Equal(0.05, back.VoltAlpha);
            Assert.Equal(5, back.StbyVMax);
        }

        // A schedule that holds a type these files never hold is refused like any unreadable file.
        [Fact]
        public void Open_ForeignTypeInTheSchedule_GivesNull()
        {
            var sds = NewSet(eSeqType.CCCC);
            sds.SeqDataList[0].TechData = new ForeignTech();
            string path = Path.Combine(_dir, "foreign.cct"), ws = Path.Combine(_dir, "foreign.ws");
            // Saving a schedule that holds the foreign type still succeeds; only opening it fails.
            Assert.True(SeqDataSet.Save(path, sds));
            // Writes the same list as a SeqDataSet1 into a ".ws" file, so both set classes are
            // checked.
            using (var fs = File.Create(ws)) new BinaryFormatter().Serialize(fs, new SeqDataSet1 { SeqDataList = sds.SeqDataList });

            Assert.Null(SeqDataSet.Open(path));
            Assert.Null(SeqDataSet1.Open(ws));
        }

        [Fact]
        public void SchFileLib_MapsThe24Extensions()
        {
            // The table has 24 entries: 11 Cycle and 13 Potentiostat extensions. Only ".cyc" and
            // ".cye" map to NORMAL.
            var table = new (string ext, eSchMode mode, eSeqType type)[] {
                (".cyc", eSchMode.Cycle, eSeqType.NORMAL), (".cct", eSchMode.Cycle, eSeqType.CCCC), (".lit", eSchMode.Cycle, eSeqType.CCCV),
                (".scvt", eSchMode.Cycle, eSeqType.SCV), (".pivt", eSchMode.Cycle, eSeqType.PIV), (".givt", eSchMode.Cycle, eSeqType.GIV),
                (".gitt", eSchMode.Cycle, eSeqType.GITT), (".pitt", eSchMode.Cycle, eSeqType.PITT), (".evst", eSchMode.Cycle, eSeqType.EVS),
                (".vscv", eSchMode.Cycle, eSeqType.VSCV), (".dcht", eSchMode.Cycle, eSeqType.DCH), (".cye", eSchMode.Potentiostat, eSeqType.NORMAL),
                (".cvt", eSchMode.Potentiostat, eSeqType.CV), (".lsvt", eSchMode.Potentiostat, eSeqType.LSV), (".ecat", eSchMode.Potentiostat, eSeqType.ECA),
                (".ecpt", eSchMode.Potentiostat, eSeqType.ECP), (".ecct", eSchMode.Potentiostat, eSeqType.ECC), (".tflt", eSchMode.Potentiostat, eSeqType.TFL),
                (".pott", eSchMode.Potentiostat, eSeqType.POT), (".pdnt", eSchMode.Potentiostat, eSeqType.PDN), (".polt", eSchMode.Potentiostat, eSeqType.POL),
                (".galt", eSchMode.Potentiostat, eSeqType.GAL), (".ecot", eSchMode.Potentiostat, eSeqType.ECO), (".cprt", eSchMode.Potentiostat, eSeqType.CPR) };
            // AV appears in no entry of the table, so this set fits only the plain sequence
            // extensions.
            var other = NewSet(eSeqType.AV);
            foreach (var (ext, mode, type) in table)
            {
                string f = "x" + ext;
                Assert.Equal(mode, SchFileLib.GetSchMode(f));
                Assert.Equal(type, SchFileLib.GetSeqType(f));
                Assert.True(SchFileLib.IsValidExt(f), ext);
                // A set whose type matches the extension's type is accepted.
                Assert.True(SchFileLib.IsValidSeqData(f, NewSet(type)), ext);
                // Plain sequence files accept any schedule; technique files only their own type.
                Assert.Equal(type == eSeqType.NORMAL, SchFileLib.IsValidSeqData(f, other));
            }
            // Unknown extensions are refused, and so is a null set even with a known extension.
            Assert.False(SchFileLib.IsValidExt("x.txt"));
            Assert.False(SchFileLib.IsValidSeqData("x.txt", other));
            Assert.False(SchFileLib.IsValidSeqData("x.cct", null));
        }

        // ---- Job 3: schedule of a data file ----

        string WriteDataFile(eSeqType type)
        {
            // Naming the file after the type keeps the two data files of one test apart.
            string path = Path.Combine(_dir, type + ".wrd");
            var writer = new DataFileWriter(1);
            writer.DataHeaderBase = new DataHeaderBase { Version = "1.5.0.0" };
            writer.DataHeaderValues = new DataHeaderValues { seqDataSet = NewSet(type) };
            // Create, WriteHeader and Close must run in this order; the file holds only a header
            // carrying the schedule set.
            Assert.True(writer.Create(path));
            Assert.True(writer.WriteHeader());
            writer.Close();
            return path;
        }

        [Fact]
        public void DataFile_GivesItsScheduleAndWhetherItCanBeModified()
        {
            string cccc = WriteDataFile(eSeqType.CCCC);
            // The set is read back from the header of the data file.
            var sds = SeqDataSet.OpenFromDataFile(cccc);
            var sd = Assert.Single(sds.SeqDataList);
            Assert.Equal(eSeqType.CCCC, sd.Type);
            Assert.Equal(Steps(TechCCCC.ConvertToSchData(new TechCCCC())), Steps(sd.SchData));
            // The CCCC data file's schedule may be modified, and the CV one's may not.
            Assert.True(SchFileLib.IsModifySeqData(cccc));
            Assert.False(SchFileLib.IsModifySeqData(WriteDataFile(eSeqType.CV)));
        }

        // ---- Job 4: validation ----

        static string Msg(string name) =>
            new ResourceManager("LantaDor.Properties.Resources", typeof(SeqDataSet).Assembly).GetString(name, new CultureInfo("en-US"));

        /// <summary>
        /// The report limits are ±1 A and 0–5 V. When useChannelRanges is true, CurrOption and
        /// VoltOption are on and the channel's ranges are used instead. Type and technique data are
        /// left unset.
        /// </summary>
        static SeqData Checked(SchData sch, bool useChannelRanges = false) => new SeqData
        {
            Report = new TestReport { CurrOption = useChannelRanges, VoltOption = useChannelRanges, CurrentMin = -1, CurrentMax = 1, VoltageMin = 0, VoltageMax = 5 },
            SchData = sch,
        };

        [Fact]
        public void CheckSeqData_AcceptsAScheduleInsideTheReportLimits()
        {
            // The default CCCC drives ±0.01 A, inside ±1 A. On success the error text is empty,
            // not null.
            Assert.True(SeqDataSet.CheckSeqData(1, Checked(TechCCCC.ConvertToSchData(new TechCCCC())), 1, out string err));
            Assert.Equal(string.Empty, err);
        }

        // With the report's own limits (CurrOption off) or with the channel's first enabled current range (+-5 mA).
        [Theory]
        [InlineData(false, 2.0, "3STEP")]
        [InlineData(true, 0.01, "1STEP")]
        public void CheckSeqData_RejectsAStepOutOfRange(bool useChannelRanges, double discharge, string step)
        {
            // A channel number that no other test uses, so the static dictionary entry cannot
            // clash.
            const int channel = 9011;
            SIStatic.SlotConfigDict[channel] = new WbcsSlotCfg
            {
                IRangeArray = new[] { new WbcsRngCfg { Enable = false, ControlMax = 1, ControlMin = -1 }, new WbcsRngCfg { Enable = true, ControlMax = 0.005, ControlMin = -0.005 } },
                VRangeArray = new[] { new WbcsRngCfg { Enable = true, ControlMax = 5, ControlMin = 0 } },
            };
            try
            {
                var tech = new TechCCCC();
                // Discharge 2.0 becomes -2 A on 3STEP, outside the report's -1 A. With the channel
                // range, 1STEP's +0.01 A already exceeds 0.005 A, so the error names 1STEP.
                tech.CycleList[0].DisCharging.Value = discharge;
                Assert.False(SeqDataSet.CheckSeqData(channel, Checked(TechCCCC.ConvertToSchData(tech), useChannelRanges), 1, out string err));
                // Errors take the form "[step] " + localized Error + "! : " + the reason.
                Assert.Equal($"[{step}] {Msg("Error")}! : {Msg("MsgOutofRange")}", err);
            }
            finally
            {
                SIStatic.SlotConfigDict.Remove(channel);
            }
        }

        // SeqDataSet1 checks a C-rate step against the channel's enabled current range (+-5 mA), not the report's +-1 A.
        [Fact]
        public void CheckSeqData1_CRateStep_UsesTheChannelRange()
        {
            const int channel = 9012;
            SIStatic.SlotConfigDict[channel] = new WbcsSlotCfg { IRangeArray = new[] { new WbcsRngCfg { Enable = true, ControlMax = 0.005, ControlMin = -0.005 } } };
            try
            {
                var step = new SchStep("1STEP");
                step.Control.Type = eCtrlType.C_Rate;
                step.Control.Value = 0.01;
                // A single-step schedule built by hand, checked with channel ranges on.
                Assert.False(SeqDataSet1.CheckSeqData(channel, Checked(new SchData { SchStepList = new List<SchStep> { step } }, true), 1, out string err));
                Assert.Equal($"[1STEP] {Msg("Error")}! : {Msg("MsgOutofRange")}", err);
            }
            finally
            {
                SIStatic.SlotConfigDict.Remove(channel);
            }
        }

        [Fact]
        public void CheckSeqData_RejectsAnEmptyStepList()
        {
            var sd = Checked(new SchData { SchStepList = new List<SchStep>() });
            // An empty list gives only the no-step message, with no step prefix.
            Assert.False(SeqDataSet.CheckSeqData(1, sd, 1, out string err));
            Assert.Equal(Msg("MsgNoStep"), err);
        }

        [Fact]
        public void CheckSeqData_RejectsEqualScanPotentials()
        {
            // All three CV potentials are 1 V fixed, so the scan in 3STEP has no span and is
            // refused.
            var cv = new TechCV { InitPotential = 1, InitOption = eRefOption.Other, MidPotential = 1, MidOption = eRefOption.Other, FinalPotential = 1, FinalOption = eRefOption.Other };
            Assert.False(SeqDataSet.CheckSeqData(1, Checked(TechCV.ConvertToSchData(cv)), 1, out string err));
            Assert.Equal($"[3STEP] {Msg("Error")}! : {Msg("MsgSameMidFinal")}", err);
        }

        // A scan's start point (Value2) keeps the reference of the potential it holds, so 0.1 V fixed to 0.1 V against Eoc
        // is no "same mid and final" (CPR: 0.1 V fixed, against Eoc, fixed).
        [Fact]
        public void CheckSeqData_ScanStartKeepsItsReference()
        {
            const eRefOption fix = eRefOption.Other, oc = eRefOption.Eoc;
            foreach (var sch in new[] {
                TechPOL.ConvertToSchData(new TechPOL { InitPotential = 0.1, InitOption = fix, FinalPotential = 0.1, FinalOption = oc }),
                TechPDN.ConvertToSchData(new TechPDN { InitPotential = 0.1, InitOption = fix, FinalPotential = 0.1, FinalOption = oc }),
                TechTFL.ConvertToSchData(new TechTFL { InitPotential = 0.1, InitOption = fix, FinalPotential = 0.1, FinalOption = oc }),
                TechCPR.ConvertToSchData(new TechCPR { InitPotential = 0.1, InitOption = fix, MidPotential = 0.1, MidOption = oc, FinalPotential = 0.1, FinalOption = fix }) })
                Assert.True(SeqDataSet.CheckSeqData(1, Checked(sch), 1, out string err), err);
        }

        // ---- Job 5: labels and jumps ----

        [Fact]
        public void Labels_AndTurnStepJumps()
        {
            // Auto followed by five fixed current ranges, in this order.
            Assert.Equal(new[] { "Auto", "1A", "100mA", "10mA", "1mA", "100uA" }, new RangeItemSet().RangeItemList.Select(r => r.ToString()));

            // The label table has 64 entries and is indexed by the eSeqType value.
            Assert.Equal(64, SeqComm.TechTypeString.Length);
            Assert.Equal("Sequence files", SeqComm.TechTypeString[(int)eSeqType.NORMAL]);
            Assert.Equal("Cyclic polarization", SeqComm.TechTypeString[(int)eSeqType.CPR]);
            Assert.Equal("Discharge Test", SeqComm.TechTypeString[(int)eSeqType.DCH]);
            Assert.Equal("Variable scan rate CV", SeqComm.TechTypeString[(int)eSeqType.VSCV]);
            Assert.Equal("AC voltammetry", SeqComm.TechTypeString[(int)eSeqType.AV]);

            var list = TechCCCC.ConvertToSchData(new TechCCCC()).SchStepList;
            // "Next Step" gives the following index, or -1 from the last step (index 3). "This
            // Step" gives the same index.
            Assert.Equal(1, SchData.GetTurnStepIndex(list, 0, "Next Step"));
            Assert.Equal(-1, SchData.GetTurnStepIndex(list, 3, "Next Step"));
            Assert.Equal(2, SchData.GetTurnStepIndex(list, 2, "This Step"));
            // "End" and names of steps that do not exist both give -1; "2STEP" resolves to index
            // 1.
            Assert.Equal(-1, SchData.GetTurnStepIndex(list, 2, "End"));
            Assert.Equal(1, SchData.GetTurnStepIndex(list, 3, "2STEP"));
            Assert.Equal(-1, SchData.GetTurnStepIndex(list, 3, "9STEP"));

            var cyc = new BatCycle(1);
            cyc.Charging.ChargeType = eChargeType.C_Rate;
            cyc.Charging.Value = 0.5;
            // A C-rate charge shows only its rate until CutoffVEnable adds the voltage limit.
            Assert.Equal("C-Rate=0.5", cyc.Charging.ToString());
            cyc.Charging.CutoffVEnable = true;
            Assert.Equal("C-Rate=0.5, volt=4.2", cyc.Charging.ToString());
            // The default discharge is 0.01 A with a 3 V limit.
            Assert.Equal("Amp=0.01, volt=3", cyc.DisCharging.ToString());
        }
    }

    /// <summary>A serializable type of another assembly, which no schedule or data file holds.</summary>
    [Serializable]
    public class ForeignTech { }
}
