/*
 * Holds the settings of a stepped-potential technique and converts them into a cycle-mode SchData
 * schedule, whose steps refer to each other by name. Both static converters read the same settings
 * and start with an optional delay step. They then emit voltage, rest and cycle/loop steps, and
 * Segment decides how many there are and how they are wired. ConvertToSchData_UseLastV follows an
 * initial voltage step with LastV steps that carry the signed increment. ConvertToSchData passes
 * the increment as Value2 of a voltage step, and each rest returns to that same step. In every
 * generated voltage, LastV and rest step, cut-off condition 0 is the potential limit and condition
 * 1 is the time or rest limit; the converters rewrite TurnStep of condition 0 once the target step
 * has been created.
 */
using System;
using System.Collections.Generic;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence.Technique.BAT {
    /// <summary>
    /// Mutable settings object; the constructor fills in a complete default set, so a fresh
    /// instance can be converted without further input.
    /// </summary>
    [Serializable]
    public class TechPITT {
        #region properties
        /// <summary>
        /// When Enable is true, both converters emit the delay step first, as step 1, and the
        /// technique steps are numbered from 2.
        /// </summary>
        public InitialDelay InitialDelay { get; set; }
        /// <summary>
        /// Base potential of the first voltage step. It is passed with InitOption as that step's
        /// control option, so the default of 0 against Eoc starts from the open-circuit value.
        /// </summary>
        public double InitPotential { get; set; }
        public eRefOption InitOption { get; set; }
        /// <summary>
        /// Potential that ends each ascending sweep when StepPotential is non-negative. An Eref
        /// option makes its limit a Voltage condition; any other option makes it an EocVolt
        /// condition.
        /// </summary>
        public double MidPotential { get; set; }
        public eRefOption MidOption { get; set; }
        /// <summary>
        /// Potential that ends each reverse sweep, limited in the same way according to
        /// FinalOption.
        /// </summary>
        public double FinalPotential { get; set; }
        public eRefOption FinalOption { get; set; }
        /// <summary>
        /// Signed increment per step. Its sign sets the direction of the first sweep, and zero
        /// counts as ascending because the code tests vstep &gt;= 0. With the defaults, 0.01 climbs
        /// toward 4.2 and the limit fires when the voltage is more than 4.2.
        /// </summary>
        public double StepPotential { get; set; }
        /// <summary>
        /// How long each potential step is held before its StepTime condition (condition 1) fires
        /// and moves to its turn step.
        /// </summary>
        public TimeSpan Interval { get; set; }

        /// <summary>
        /// Selects whether rest steps end after RestLimitTime, or once dV/dt falls below the
        /// absolute value of RestLimitDeltaV measured over RestLimitDeltaT.
        /// </summary>
        public eRestLimitType RestLimitType { get; set; }
        public TimeSpan RestLimitTime { get; set; }
        public double RestLimitDeltaV { get; set; }
        public TimeSpan RestLimitDeltaT { get; set; }

        /// <summary>
        /// Period of the time-based sampling condition set on every voltage, LastV and rest step.
        /// </summary>
        public TimeSpan SamplePeriod { get; set; }

        /// <summary>
        /// Number of sweeps. A value of 1 goes only to MidPotential, 2 adds the return to
        /// FinalPotential, and larger values add cycle/loop steps. Zero or negative values match no
        /// branch, so the schedule then holds only the delay step, or nothing.
        /// </summary>
        public int Segment { get; set; }
        /// <summary>
        /// Passed as IRange on voltage and LastV steps only; rest and cycle/loop steps leave it
        /// unset.
        /// </summary>
        public int IRangeIndex { get; set; }
        #endregion

        /// <summary>
        /// Defaults: a 10 s initial delay that may end early once dV/dt is below 0.001, then two
        /// sweeps of 0.01 steps. They run from open circuit up to 4.2 and back down to 2.7 against
        /// the reference, with 10 minutes per step, 10-minute rests and 1 s sampling.
        /// </summary>
        public TechPITT() {
            this.InitialDelay = new InitialDelay();
            this.InitialDelay.Enable = true;
            this.InitialDelay.Duration = new TimeSpan(0, 0, 10);
            this.InitialDelay.Stability = 0.001;

            this.InitPotential = 0;
            this.InitOption = eRefOption.Eoc;
            this.MidPotential = 4.2d;
            this.MidOption = eRefOption.Eref;
            this.FinalPotential = 2.7d;
            this.FinalOption = eRefOption.Eref;

            this.StepPotential = 0.01d;
            this.Interval = new TimeSpan(0, 10, 0);

            this.RestLimitType = eRestLimitType.Time;
            this.RestLimitTime = new TimeSpan(0, 10, 0);
            this.RestLimitDeltaV = 0.001;
            this.RestLimitDeltaT = new TimeSpan(0, 0, 1);

            this.SamplePeriod = new TimeSpan(0, 0, 1);

            // Two segments mean an ascending sweep to MidPotential followed by a descending sweep
            // to FinalPotential.
            this.Segment = 2;
            this.IRangeIndex = 0;
        }
        #region methods
        /// <summary>
        /// Display labels indexed by the byte value of eRestLimitType (0 is Time, 1 is dVdt). Any
        /// new enum member needs a label at the matching index.
        /// </summary>
        public static string[] RestLimitTypeStrings = new string[] { "Time", "|dV/dt|" };
        public enum eRestLimitType : byte { Time, dVdt }
        /// <summary>
        /// Builds the schedule from an initial voltage step followed by LastV steps. In a Segment 1
        /// trace with the delay enabled, 2STEP holds InitPotential and moves to 3STEP, a rest,
        /// after Interval. The rest moves on to 4STEP, a LastV step, whose timed turn goes back to
        /// 3STEP by name. Rest and LastV then alternate until a MidPotential limit ends the
        /// schedule.
        /// </summary>
        public static SchData ConvertToSchData_UseLastV(TechPITT techpitt) {
            SchData schdata = new SchData();
            schdata.Mode = eSchMode.Cycle;
            schdata.SchStepList = new List<SchStep>();
            var stepno = 1;

            // The delay step uses number 1 when it is enabled and shifts every later name by one.
            // For that reason, later targets are read from each step's Name rather than written as
            // fixed strings.
            if (techpitt.InitialDelay.Enable)
                schdata.SchStepList.Add(GenInitDelayStep(stepno++, techpitt));

            // Working copy of the increment. It is negated before each reverse sweep, so the LastV
            // value and the vstep >= 0 direction test both follow the current sweep.
            var vstep = techpitt.StepPotential;
            if (techpitt.Segment == 1) {
                schdata.SchStepList.Add(
                    GenVoltageStep(stepno++,
                        techpitt.InitPotential, techpitt.InitOption, techpitt.IRangeIndex, techpitt.Interval,
                        "Next Step", vstep >= 0f, "End", techpitt.MidPotential, techpitt.MidOption, techpitt.SamplePeriod
                    ));

                // Both of the rest's conditions point forward: its limit ends the schedule, and
                // its timed end leads to the LastV step that follows.
                var rest = GenRestStep(stepno++,
                    vstep >= 0f, "End", techpitt.MidPotential, techpitt.MidOption,
                    techpitt.RestLimitType, "Next Step", techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                );
                schdata.SchStepList.Add(rest);

                // The timed turn back to rest.Name closes the LastV/rest loop, which repeats until
                // the potential passes MidPotential.
                schdata.SchStepList.Add(GenLastVStep(stepno++, vstep, techpitt.IRangeIndex, techpitt.Interval,
                    rest.Name, vstep >= 0f, "End", techpitt.MidPotential, techpitt.MidOption, techpitt.SamplePeriod
                ));
            }
            else if (techpitt.Segment == 2) {
                // With the delay enabled, Segment 2 names are 2STEP voltage, 3STEP rest, 4STEP
                // LastV, 5STEP rest, 6STEP LastV descending and 7STEP rest. Steps 4 and 5 loop on
                // the way up, and steps 6 and 7 loop on the way down.
                var vstep1 = GenVoltageStep(stepno++,
                    techpitt.InitPotential, techpitt.InitOption, techpitt.IRangeIndex, techpitt.Interval,
                    "Next Step", vstep >= 0f, "End", techpitt.MidPotential, techpitt.MidOption, techpitt.SamplePeriod
                );
                // The empty limit target is a placeholder. It is replaced below with Vlast2's
                // name, because that step does not exist yet.
                var rest = GenRestStep(stepno++, vstep >= 0f, "", techpitt.MidPotential, techpitt.MidOption,
                    techpitt.RestLimitType, "Next Step", techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                );
                var Vlast = GenLastVStep(stepno++, vstep, techpitt.IRangeIndex, techpitt.Interval, "Next Step",
                    vstep >= 0f, "", techpitt.MidPotential, techpitt.MidOption, techpitt.SamplePeriod
                );
                // rest2 returns to Vlast, so the ascending staircase repeats LastV then rest until
                // the Mid limit sends control to Vlast2.
                var rest2 = GenRestStep(stepno++, vstep >= 0f, "", techpitt.MidPotential, techpitt.MidOption,
                    techpitt.RestLimitType, Vlast.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                );
                // Reverses the direction. Vlast2 and rest3 carry the negated step and their limits
                // become LessThan, so with the defaults the step is -0.01 and the sweep stops
                // below 2.7.
                vstep = -vstep;
                var Vlast2 = GenLastVStep(stepno++, vstep, techpitt.IRangeIndex, techpitt.Interval,
                    "Next Step", vstep >= 0f, "End", techpitt.FinalPotential, techpitt.FinalOption, techpitt.SamplePeriod
                );
                var rest3 = GenRestStep(stepno++, vstep >= 0f, "End", techpitt.FinalPotential, techpitt.FinalOption,
                    techpitt.RestLimitType, Vlast2.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                );

                // Every step of the ascending part leaves for the first descending step once
                // MidPotential is crossed. Only condition 0 is rewired, so the timed transitions
                // keep their own targets.
                vstep1.CutOffCondsList[0].TurnStep = Vlast2.Name;
                rest.CutOffCondsList[0].TurnStep = Vlast2.Name;
                Vlast.CutOffCondsList[0].TurnStep = Vlast2.Name;
                rest2.CutOffCondsList[0].TurnStep = Vlast2.Name;

                // The list order matters, because the wiring reads "Next Step" as the following
                // entry: rest must follow vstep1, and Vlast must follow rest.
                schdata.SchStepList.Add(vstep1);
                schdata.SchStepList.Add(rest);
                schdata.SchStepList.Add(Vlast);
                schdata.SchStepList.Add(rest2);
                schdata.SchStepList.Add(Vlast2);
                schdata.SchStepList.Add(rest3);
            }
            else if (techpitt.Segment > 2) {
                // An odd Segment above 2 runs an ascent, a descent, then a cycle step, another
                // ascent and a loop step that returns to the descent. With the delay enabled and
                // Segment 3, steps 2 to 5 ascend, 6 and 7 descend, 8 is cyc1, 9 and 10 re-ascend,
                // and 11 is cyc2.
                if (techpitt.Segment % 2 == 1) {
                    var vstep1 = GenVoltageStep(stepno++,
                        techpitt.InitPotential, techpitt.InitOption, techpitt.IRangeIndex, techpitt.Interval,
                        "Next Step", vstep >= 0f, "End", techpitt.MidPotential, techpitt.MidOption, techpitt.SamplePeriod
                    );
                    var rest = GenRestStep(stepno++, vstep >= 0f, "", techpitt.MidPotential, techpitt.MidOption,
                        techpitt.RestLimitType, "Next Step", techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                    );
                    var Vlast = GenLastVStep(stepno++, vstep, techpitt.IRangeIndex, techpitt.Interval, "Next Step",
                        vstep >= 0f, "", techpitt.MidPotential, techpitt.MidOption, techpitt.SamplePeriod
                    );
                    var rest2 = GenRestStep(stepno++, vstep >= 0f, "", techpitt.MidPotential, techpitt.MidOption,
                        techpitt.RestLimitType, Vlast.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                    );
                    vstep = -vstep;
                    var Vlast2 = GenLastVStep(stepno++, vstep, techpitt.IRangeIndex, techpitt.Interval,
                        "Next Step", vstep >= 0f, "", techpitt.FinalPotential, techpitt.FinalOption, techpitt.SamplePeriod
                    );
                    var rest3 = GenRestStep(stepno++, vstep >= 0f, "", techpitt.FinalPotential, techpitt.FinalOption,
                        techpitt.RestLimitType, Vlast2.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                    );
                    // A CYCLE step with count 1 whose loop and end conditions both continue to the
                    // next entry, Vlast3.
                    var cyc1 = GenCycleLoopStep(stepno++, 1, "Next Step", "Next Step", false);
                    // Restores the first sweep's direction for the re-ascent from FinalPotential
                    // toward MidPotential.
                    vstep = -vstep;
                    var Vlast3 = GenLastVStep(stepno++, vstep, techpitt.IRangeIndex, techpitt.Interval,
                        "Next Step", vstep >= 0f, "", techpitt.MidPotential, techpitt.MidOption, techpitt.SamplePeriod
                    );
                    var rest4 = GenRestStep(stepno++, vstep >= 0f, "", techpitt.MidPotential, techpitt.MidOption,
                        techpitt.RestLimitType, Vlast3.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                    );
                    // A LOOP step with count (Segment - 1) / 2, for example 1 for Segment 3 and 2
                    // for Segment 5. Its loop condition returns to Vlast2 for another descent, and
                    // its end condition finishes the schedule.
                    var cyc2 = GenCycleLoopStep(stepno++, (techpitt.Segment - 1) / 2, Vlast2.Name, "End", true);

                    // The first ascent's limit targets are filled in now that Vlast2 has a name,
                    // just as in the two-segment branch.
                    vstep1.CutOffCondsList[0].TurnStep = Vlast2.Name;
                    rest.CutOffCondsList[0].TurnStep = Vlast2.Name;
                    Vlast.CutOffCondsList[0].TurnStep = Vlast2.Name;
                    rest2.CutOffCondsList[0].TurnStep = Vlast2.Name;

                    // The limit at the bottom of a descent goes to cyc1, and the limit at the top
                    // of a re-ascent goes to cyc2.
                    Vlast2.CutOffCondsList[0].TurnStep = cyc1.Name;
                    rest3.CutOffCondsList[0].TurnStep = cyc1.Name;
                    Vlast3.CutOffCondsList[0].TurnStep = cyc2.Name;
                    rest4.CutOffCondsList[0].TurnStep = cyc2.Name;

                    schdata.SchStepList.Add(vstep1);
                    schdata.SchStepList.Add(rest);
                    schdata.SchStepList.Add(Vlast);
                    schdata.SchStepList.Add(rest2);
                    schdata.SchStepList.Add(Vlast2);
                    schdata.SchStepList.Add(rest3);
                    schdata.SchStepList.Add(cyc1);
                    schdata.SchStepList.Add(Vlast3);
                    schdata.SchStepList.Add(rest4);
                    schdata.SchStepList.Add(cyc2);
                }
                else if (techpitt.Segment % 2 == 0) {
                    // An even Segment above 2 builds the same chain as the odd case, plus one
                    // final descent after cyc2 that ends the schedule at FinalPotential.
                    var vstep1 = GenVoltageStep(stepno++, techpitt.InitPotential, techpitt.InitOption, techpitt.IRangeIndex, techpitt.Interval, "Next Step",
                        vstep >= 0f, "End", techpitt.MidPotential, techpitt.MidOption, techpitt.SamplePeriod
                    );
                    var rest = GenRestStep(stepno++, vstep >= 0f, "", techpitt.MidPotential, techpitt.MidOption,
                        techpitt.RestLimitType, "Next Step", techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                    );
                    var Vlast = GenLastVStep(stepno++, vstep, techpitt.IRangeIndex, techpitt.Interval,
                        "Next Step", vstep >= 0f, "", techpitt.MidPotential, techpitt.MidOption, techpitt.SamplePeriod
                    );
                    var rest2 = GenRestStep(stepno++, vstep >= 0f, "", techpitt.MidPotential, techpitt.MidOption,
                        techpitt.RestLimitType, Vlast.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                    );
                    vstep = -vstep;
                    var Vlast2 = GenLastVStep(stepno++, vstep, techpitt.IRangeIndex, techpitt.Interval, "Next Step",
                        vstep >= 0f, "", techpitt.FinalPotential, techpitt.FinalOption, techpitt.SamplePeriod
                    );
                    var rest3 = GenRestStep(stepno++, vstep >= 0f, "", techpitt.FinalPotential, techpitt.FinalOption,
                        techpitt.RestLimitType, Vlast2.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                    );
                    var cyc1 = GenCycleLoopStep(stepno++, 1, "Next Step", "Next Step", false);
                    vstep = -vstep;
                    var Vlast3 = GenLastVStep(stepno++, vstep, techpitt.IRangeIndex, techpitt.Interval, "Next Step",
                        vstep >= 0f, "", techpitt.MidPotential, techpitt.MidOption, techpitt.SamplePeriod
                    );
                    var rest4 = GenRestStep(stepno++, vstep >= 0f, "", techpitt.MidPotential, techpitt.MidOption,
                        techpitt.RestLimitType, Vlast3.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                    );
                    // The count is (Segment - 2) / 2, which is 1 for Segment 4 and 2 for Segment
                    // 6. The end condition goes to "Next Step", Vlast4, instead of End, so the
                    // final descent still runs.
                    var cyc2 = GenCycleLoopStep(stepno++, (techpitt.Segment - 2) / 2, Vlast2.Name, "Next Step", true);
                    // Negative again for a positive StepPotential, so Vlast4 and rest5 step
                    // downward and stop below FinalPotential.
                    vstep = -vstep;
                    var Vlast4 = GenLastVStep(stepno++, vstep,
                        techpitt.IRangeIndex, techpitt.Interval, "Next Step", vstep >= 0f, "End", techpitt.FinalPotential, techpitt.FinalOption, techpitt.SamplePeriod
                    );
                    // rest5's timed end returns to Vlast4, and either limit check ends the
                    // schedule.
                    var rest5 = GenRestStep(stepno++,
                        vstep >= 0f, "End", techpitt.FinalPotential, techpitt.FinalOption,
                        techpitt.RestLimitType, Vlast4.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                    );

                    // The same rewiring as in the odd branch: ascent limits go to Vlast2, the
                    // descent to cyc1 and the re-ascent to cyc2.
                    vstep1.CutOffCondsList[0].TurnStep = Vlast2.Name;
                    rest.CutOffCondsList[0].TurnStep = Vlast2.Name;
                    Vlast.CutOffCondsList[0].TurnStep = Vlast2.Name;
                    rest2.CutOffCondsList[0].TurnStep = Vlast2.Name;

                    Vlast2.CutOffCondsList[0].TurnStep = cyc1.Name;
                    rest3.CutOffCondsList[0].TurnStep = cyc1.Name;
                    Vlast3.CutOffCondsList[0].TurnStep = cyc2.Name;
                    rest4.CutOffCondsList[0].TurnStep = cyc2.Name;

                    schdata.SchStepList.Add(vstep1);
                    schdata.SchStepList.Add(rest);
                    schdata.SchStepList.Add(Vlast);
                    schdata.SchStepList.Add(rest2);
                    schdata.SchStepList.Add(Vlast2);
                    schdata.SchStepList.Add(rest3);
                    schdata.SchStepList.Add(cyc1);
                    schdata.SchStepList.Add(Vlast3);
                    schdata.SchStepList.Add(rest4);
                    schdata.SchStepList.Add(cyc2);
                    schdata.SchStepList.Add(Vlast4);
                    schdata.SchStepList.Add(rest5);
                }
            }
            // Returns a new SchData each call; besides the delay stability normalisation, the
            // settings object is only read.
            return schdata;
        }
        /// <summary>
        /// Builds the schedule from voltage steps that carry the increment in Value2 instead of
        /// separate LastV steps. For Segment 1 with the delay enabled, 2STEP moves to 3STEP, a
        /// rest, after Interval, and the rest's timed end returns to 2STEP itself. The pair repeats
        /// until MidPotential is crossed, which ends the schedule.
        /// </summary>
        public static SchData ConvertToSchData(TechPITT techpitt) {
            SchData schdata = new SchData();
            schdata.Mode = eSchMode.Cycle;
            schdata.SchStepList = new List<SchStep>();
            var stepno = 1;

            if (techpitt.InitialDelay.Enable)
                schdata.SchStepList.Add(GenInitDelayStep(stepno++, techpitt));

            // Here the sign is flipped locally only in the multi-segment branches; the two-segment
            // branch passes -vstep directly instead.
            var vstep = techpitt.StepPotential;
            if (techpitt.Segment == 1) {
                var vstep1 = GenVoltageStepII(stepno++,
                    techpitt.InitPotential, techpitt.InitOption, vstep, techpitt.IRangeIndex, techpitt.Interval,
                    "Next Step", vstep >= 0f, "End",
                    techpitt.MidPotential, techpitt.MidOption,
                    techpitt.SamplePeriod
                );
                schdata.SchStepList.Add(vstep1);

                // The rest's timed end returns to vstep1 by name, and this is the only way the
                // Segment 1 schedule repeats steps.
                var rest = GenRestStep(stepno++,
                    vstep >= 0f, "End", techpitt.MidPotential, techpitt.MidOption,
                    techpitt.RestLimitType, vstep1.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                );
                schdata.SchStepList.Add(rest);
            }
            else if (techpitt.Segment == 2) {
                // The empty limit target is replaced with vstep2's name after vstep2 is created.
                var vstep1 = GenVoltageStepII(stepno++,
                    techpitt.InitPotential, techpitt.InitOption, vstep, techpitt.IRangeIndex, techpitt.Interval,
                    "Next Step", vstep >= 0f, "",
                    techpitt.MidPotential, techpitt.MidOption,
                    techpitt.SamplePeriod
                );
                // The rest's limit uses "Next Step", which reaches vstep2 through list order,
                // while vstep1's own limit is set to vstep2 by name below.
                var rest1 = GenRestStep(stepno++, vstep >= 0f, "Next Step", techpitt.MidPotential, techpitt.MidOption,
                    techpitt.RestLimitType, vstep1.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                );

                // The second sweep has MidPotential and MidOption as its base and the negated
                // increment as its step. With a positive StepPotential, -vstep >= 0f is false, so
                // its limit is LessThan FinalPotential.
                var vstep2 = GenVoltageStepII(stepno++, techpitt.MidPotential, techpitt.MidOption, -vstep, techpitt.IRangeIndex, techpitt.Interval,
                    "Next Step", -vstep >= 0f, "End",
                    techpitt.FinalPotential, techpitt.FinalOption,
                    techpitt.SamplePeriod
                );
                var rest2 = GenRestStep(stepno++, -vstep >= 0f, "End", techpitt.FinalPotential, techpitt.FinalOption,
                    techpitt.RestLimitType, vstep2.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                );

                // Only vstep1 is rewired; rest1 and rest2 already have usable limit targets.
                vstep1.CutOffCondsList[0].TurnStep = vstep2.Name;

                schdata.SchStepList.Add(vstep1);
                schdata.SchStepList.Add(rest1);
                schdata.SchStepList.Add(vstep2);
                schdata.SchStepList.Add(rest2);

            }
            else if (techpitt.Segment > 2) {
                // With the delay enabled and Segment 5, the names are 2 vstep1, 3 rest1, 4 vstep2,
                // 5 rest2, 6 cyc1, 7 vstep3, 8 rest3 and 9 cyc2.
                if (techpitt.Segment % 2 == 1) {
                    var vstep1 = GenVoltageStepII(stepno++, techpitt.InitPotential, techpitt.InitOption, vstep, techpitt.IRangeIndex, techpitt.Interval,
                        "Next Step", vstep >= 0f, "", techpitt.MidPotential, techpitt.MidOption, techpitt.SamplePeriod
                    );
                    var rest1 = GenRestStep(stepno++, vstep >= 0f, "Next Step",
                        techpitt.MidPotential, techpitt.MidOption,
                        techpitt.RestLimitType, vstep1.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV,
                        techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                    );

                    // vstep now holds the descending sign; it is flipped back before vstep3.
                    vstep = -vstep;
                    var vstep2 = GenVoltageStepII(stepno++, techpitt.MidPotential, techpitt.MidOption, vstep, techpitt.IRangeIndex, techpitt.Interval,
                        "Next Step", vstep >= 0f, "",
                        techpitt.FinalPotential, techpitt.FinalOption,
                        techpitt.SamplePeriod
                    );
                    var rest2 = GenRestStep(stepno++, vstep >= 0f, "Next Step",
                        techpitt.FinalPotential, techpitt.FinalOption,
                        techpitt.RestLimitType, vstep2.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV,
                        techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                    );
                    // A LOOP step with count 0 whose conditions both continue to the next entry,
                    // vstep3.
                    var cyc1 = GenCycleLoopStep(stepno++, 0, "Next Step", "Next Step", true);

                    vstep = -vstep;
                    // The re-ascent starts from FinalPotential. Its limit ends the schedule when
                    // Segment is 3, and otherwise it is a placeholder that is rewritten to cyc2
                    // below.
                    var vstep3 = GenVoltageStepII(stepno++, techpitt.FinalPotential,
                        techpitt.FinalOption, vstep, techpitt.IRangeIndex, techpitt.Interval,
                        "Next Step", vstep >= 0f, (techpitt.Segment == 3 ? "End" : "Next Step"),
                        techpitt.MidPotential, techpitt.MidOption,
                        techpitt.SamplePeriod
                    );
                    // The rest's limit is End for Segment 3. Otherwise it is "Next Step", which
                    // reaches cyc2 because cyc2 is listed right after rest3.
                    var rest3 = GenRestStep(stepno++, vstep >= 0f, (techpitt.Segment == 3 ? "End" : "Next Step"),
                        techpitt.MidPotential, techpitt.MidOption,
                        techpitt.RestLimitType, vstep3.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV,
                        techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                    );
                    // Segment 3 creates no cyc2, so stepno is not advanced for it, and vstep3
                    // keeps its End limit.
                    if (techpitt.Segment == 3) {
                        vstep1.CutOffCondsList[0].TurnStep = vstep2.Name;
                        vstep2.CutOffCondsList[0].TurnStep = cyc1.Name;
                        schdata.SchStepList.Add(vstep1);
                        schdata.SchStepList.Add(rest1);
                        schdata.SchStepList.Add(vstep2);
                        schdata.SchStepList.Add(rest2);
                        schdata.SchStepList.Add(cyc1);
                        schdata.SchStepList.Add(vstep3);
                        schdata.SchStepList.Add(rest3);
                    }
                    else {
                        // A CYCLE step with count (Segment - 1) / 2, for example 2 for Segment 5.
                        // Its loop condition returns to vstep2 for another descent, and its end
                        // condition finishes the schedule.
                        var cyc2 = GenCycleLoopStep(stepno++, (techpitt.Segment - 1) / 2, vstep2.Name, "End", false);

                        vstep1.CutOffCondsList[0].TurnStep = vstep2.Name;
                        vstep2.CutOffCondsList[0].TurnStep = cyc1.Name;
                        vstep3.CutOffCondsList[0].TurnStep = cyc2.Name;
                        schdata.SchStepList.Add(vstep1);
                        schdata.SchStepList.Add(rest1);
                        schdata.SchStepList.Add(vstep2);
                        schdata.SchStepList.Add(rest2);
                        schdata.SchStepList.Add(cyc1);
                        schdata.SchStepList.Add(vstep3);
                        schdata.SchStepList.Add(rest3);
                        schdata.SchStepList.Add(cyc2);
                    }
                }
                else if (techpitt.Segment % 2 == 0) {
                    // Same as the odd case, plus a final descent. Segment is even here, so the
                    // Segment == 3 tests below always give "Next Step".
                    var vstep1 = GenVoltageStepII(stepno++, techpitt.InitPotential, techpitt.InitOption, vstep, techpitt.IRangeIndex, techpitt.Interval,
                        "Next Step", vstep >= 0f, "", techpitt.MidPotential, techpitt.MidOption, techpitt.SamplePeriod
                    );
                    var rest1 = GenRestStep(stepno++, vstep >= 0f, "Next Step", techpitt.MidPotential, techpitt.MidOption,
                        techpitt.RestLimitType, vstep1.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                    );
                    vstep = -vstep;
                    var vstep2 = GenVoltageStepII(stepno++, techpitt.MidPotential, techpitt.MidOption, vstep, techpitt.IRangeIndex, techpitt.Interval,
                        "Next Step", vstep >= 0f, "", techpitt.FinalPotential, techpitt.FinalOption, techpitt.SamplePeriod
                    );
                    var rest2 = GenRestStep(stepno++, vstep >= 0f, "Next Step", techpitt.FinalPotential, techpitt.FinalOption,
                        techpitt.RestLimitType, vstep2.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                    );
                    var cyc1 = GenCycleLoopStep(stepno++, 0, "Next Step", "Next Step", true);

                    vstep = -vstep;
                    var vstep3 = GenVoltageStepII(stepno++, techpitt.FinalPotential, techpitt.FinalOption, vstep, techpitt.IRangeIndex, techpitt.Interval,
                        "Next Step", vstep >= 0f, (techpitt.Segment == 3 ? "End" : "Next Step"), techpitt.MidPotential, techpitt.MidOption,
                        techpitt.SamplePeriod
                    );
                    var rest3 = GenRestStep(stepno++, vstep >= 0f, (techpitt.Segment == 3 ? "End" : "Next Step"), techpitt.MidPotential, techpitt.MidOption,
                        techpitt.RestLimitType, vstep3.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                    );
                    // The count is (Segment - 2) / 2, which is 1 for Segment 4. The end condition
                    // moves on to vstep4 instead of ending the schedule.
                    var cyc2 = GenCycleLoopStep(stepno++, (techpitt.Segment - 2) / 2, vstep2.Name, "Next Step", false);

                    vstep = -vstep;
                    // The final descent runs from MidPotential to FinalPotential with the negated
                    // increment, and its limit and rest both end the schedule.
                    var vstep4 = GenVoltageStepII(stepno++, techpitt.MidPotential, techpitt.MidOption, vstep, techpitt.IRangeIndex, techpitt.Interval,
                        "Next Step", vstep >= 0f, "End", techpitt.FinalPotential, techpitt.FinalOption,
                        techpitt.SamplePeriod
                    );
                    var rest4 = GenRestStep(stepno++, vstep >= 0f, "End", techpitt.FinalPotential, techpitt.FinalOption,
                        techpitt.RestLimitType, vstep4.Name, techpitt.RestLimitTime, techpitt.RestLimitDeltaV, techpitt.RestLimitDeltaT, techpitt.SamplePeriod
                    );

                    // Only the voltage steps' limits are rewired; the rest steps' limits depend on
                    // "Next Step" and the order of the list below.
                    vstep1.CutOffCondsList[0].TurnStep = vstep2.Name;
                    vstep2.CutOffCondsList[0].TurnStep = cyc1.Name;
                    vstep3.CutOffCondsList[0].TurnStep = cyc2.Name;

                    schdata.SchStepList.Add(vstep1);
                    schdata.SchStepList.Add(rest1);
                    schdata.SchStepList.Add(vstep2);
                    schdata.SchStepList.Add(rest2);
                    schdata.SchStepList.Add(cyc1);
                    schdata.SchStepList.Add(vstep3);
                    schdata.SchStepList.Add(rest3);
                    schdata.SchStepList.Add(cyc2);
                    schdata.SchStepList.Add(vstep4);
                    schdata.SchStepList.Add(rest4);
                }
            }
            // Segment values below 1 reach this point with no technique steps added.
            return schdata;
        }

        #region private methods
        /// <summary>
        /// Builds a CNDR step with the Eref option. It moves to the next step after Duration, or
        /// earlier when the optional dV/dt condition is met; either condition alone is enough.
        /// </summary>
        private static SchStep GenInitDelayStep(int stepNo, TechPITT techpitt) {
            // For example, stepNo 3 gives "3STEP". The per-conversion counter keeps the names
            // unique, which the name-based TurnStep targets depend on.
            var result = new SchStep(string.Format($"{stepNo}STEP"));
            // control
            result.Control.Type = eCtrlType.CNDR;
            result.Control.Option = eRefOption.Eref;

            var cutoffcond = new CutOffConds(false); // this is for event
            cutoffcond.And2 = false;
            cutoffcond.TurnStep = "Next Step"; // divert to next step when event satisfy the condition
            cutoffcond.CutOff1.Type = eCutoffType.StepTime;
            cutoffcond.CutOff1.Condition = eCondition.MoreThan;
            cutoffcond.CutOff1.TimeValue = techpitt.InitialDelay.Duration;
            result.CutOffCondsList.Add(cutoffcond);

            // Writes the absolute value back into techpitt.InitialDelay, so the caller's settings
            // change: -0.001 becomes 0.001.
            if (techpitt.InitialDelay.Stability < 0) {
                techpitt.InitialDelay.Stability *= -1;
            }

            // A stability of zero adds no dV/dt condition, and the delay then ends only on time.
            if (techpitt.InitialDelay.Stability > 0) {
                cutoffcond = new CutOffConds(false);
                cutoffcond.And2 = false;
                cutoffcond.TurnStep = "Next Step";
                cutoffcond.CutOff1.Type = eCutoffType.dVdt;
                cutoffcond.CutOff1.Condition = eCondition.LessThan;
                cutoffcond.CutOff1.Value = techpitt.InitialDelay.Stability;
                // This check always uses a fixed 1 s window, independent of RestLimitDeltaT.
                cutoffcond.CutOff1.DeltaT = new TimeSpan(0, 0, 1);
                result.CutOffCondsList.Add(cutoffcond);
            }
            return result;
        }
        /// <summary>
        /// Builds a fixed-potential step at volt under opt. Condition 0 leaves for lmtTurnStep when
        /// the potential passes lmtval, and condition 1 leaves for turnstep after interval.
        /// </summary>
        private static SchStep GenVoltageStep(int stepNo, double volt, eRefOption opt, int irng, TimeSpan interval, string turnstep
                , bool lmtcharge, string lmtTurnStep, double lmtval, eRefOption lmtopt, TimeSpan samptime) {
            var schstep = new SchStep(string.Format($"{stepNo}STEP")) {
                Control = { Type = eCtrlType.Voltage, Value = volt, Option = opt, IRange = irng }
            };

            CutOffConds _cutoffcond = new CutOffConds(false); // this is for event
            _cutoffcond.And2 = false;
            _cutoffcond.TurnStep = lmtTurnStep;
            // Eref gives an absolute Voltage limit, and every other option gives EocVolt.
            _cutoffcond.CutOff1.Type = lmtopt == eRefOption.Eref ? eCutoffType.Voltage : eCutoffType.EocVolt;
            // A true lmtcharge fires once the voltage rises above lmtval, for example above 4.2 on
            // an ascent; a false value fires once it falls below.
            _cutoffcond.CutOff1.Condition = lmtcharge ? eCondition.MoreThan : eCondition.LessThan;
            _cutoffcond.CutOff1.Value = lmtval;
            schstep.CutOffCondsList.Add(_cutoffcond);

            // This is condition 1. The converters only rewrite condition 0, so this timed target
            // stays as passed.
            _cutoffcond = new CutOffConds(false);
            _cutoffcond.TurnStep = turnstep; // divert to next step when event satisfy the condition
            _cutoffcond.And2 = false;
            _cutoffcond.CutOff1.Type = eCutoffType.StepTime;
            _cutoffcond.CutOff1.TimeValue = interval;
            _cutoffcond.CutOff1.Condition = eCondition.MoreThan;
            schstep.CutOffCondsList.Add(_cutoffcond);

            // Only time sampling stays on. The fixed indexes 0 to 4 require the SchStep
            // constructor to create at least five sampling conditions.
            schstep.SampCondList[0].Enable = true;
            schstep.SampCondList[0].Type = eSampType.Time;
            schstep.SampCondList[0].Condition = eCondition.MoreThan;
            schstep.SampCondList[0].TimeValue = samptime;
            schstep.SampCondList[1].Enable = false;
            schstep.SampCondList[2].Enable = false;
            schstep.SampCondList[3].Enable = false;
            schstep.SampCondList[4].Enable = false;
            return schstep;
        }
        /// <summary>
        /// Same as GenVoltageStep, except the control also sets Tag to true and stores the signed
        /// increment in Value2.
        /// </summary>
        private static SchStep GenVoltageStepII(int stepNo, double volt, eRefOption opt, double stepv, int irng, TimeSpan interval, string turnstep
                , bool lmtcharge, string lmtTurnStep, double lmtval, eRefOption lmtopt, TimeSpan samptime) {
            // The converter's loops re-enter this one step, so the increment lives in Value2
            // beside the base value volt.
            var schstep = new SchStep(string.Format($"{stepNo}STEP")) {
                Control = { Type = eCtrlType.Voltage, Value = volt, Option = opt, Tag = true, Value2 = stepv, IRange = irng }
            };

            CutOffConds _cutoffcond = new CutOffConds(false); // this is for event
            _cutoffcond.And2 = false;
            _cutoffcond.TurnStep = lmtTurnStep;
            _cutoffcond.CutOff1.Type = lmtopt == eRefOption.Eref ? eCutoffType.Voltage : eCutoffType.EocVolt;
            _cutoffcond.CutOff1.Condition = lmtcharge ? eCondition.MoreThan : eCondition.LessThan;
            _cutoffcond.CutOff1.Value = lmtval;
            schstep.CutOffCondsList.Add(_cutoffcond);

            _cutoffcond = new CutOffConds(false);
            _cutoffcond.TurnStep = turnstep; // divert to next step when event satisfy the condition
            _cutoffcond.And2 = false;
            _cutoffcond.CutOff1.Type = eCutoffType.StepTime;
            _cutoffcond.CutOff1.TimeValue = interval;
            _cutoffcond.CutOff1.Condition = eCondition.MoreThan;
            schstep.CutOffCondsList.Add(_cutoffcond);

            schstep.SampCondList[0].Enable = true;
            schstep.SampCondList[0].Type = eSampType.Time;
            schstep.SampCondList[0].Condition = eCondition.MoreThan;
            schstep.SampCondList[0].TimeValue = samptime;
            schstep.SampCondList[1].Enable = false;
            schstep.SampCondList[2].Enable = false;
            schstep.SampCondList[3].Enable = false;
            schstep.SampCondList[4].Enable = false;
            return schstep;
        }
        /// <summary>
        /// Builds a Rest step under Eoc. It carries the same potential limit as the sweep it
        /// belongs to, and a second condition chosen by restLmtType.
        /// </summary>
        private static SchStep GenRestStep(int stepNo, bool lmtcharge, String lmtTurnStep, double lmtval, eRefOption lmtopt,
                   eRestLimitType restLmtType, String restLmtTurnStep, TimeSpan restLmtTime, double restLmtDeltaV, TimeSpan restLmtDeltaT,
                   TimeSpan sampPeriod) {
            var schstep = new SchStep(string.Format($"{stepNo}STEP")) {
                Control = { Type = eCtrlType.Rest, Option = eRefOption.Eoc }
            };

            // If the potential crosses lmtval during the rest, the step also leaves through
            // lmtTurnStep.
            var _cutoffcond = new CutOffConds(false); // this is for event
            _cutoffcond.And2 = false;
            _cutoffcond.TurnStep = lmtTurnStep;
            _cutoffcond.CutOff1.Type = lmtopt == eRefOption.Eref ? eCutoffType.Voltage : eCutoffType.EocVolt;
            _cutoffcond.CutOff1.Condition = lmtcharge ? eCondition.MoreThan : eCondition.LessThan;
            _cutoffcond.CutOff1.Value = lmtval;
            schstep.CutOffCondsList.Add(_cutoffcond);

            _cutoffcond = new CutOffConds(false);
            _cutoffcond.And2 = false;
            _cutoffcond.TurnStep = restLmtTurnStep; // divert to next step when event satisfy the condition
            // The Time type ends the rest after restLmtTime, and dVdt ends it when dV/dt drops
            // below the threshold over restLmtDeltaT.
            if (restLmtType == eRestLimitType.Time) {
                _cutoffcond.CutOff1.Type = eCutoffType.StepTime;
                _cutoffcond.CutOff1.Condition = eCondition.MoreThan;
                _cutoffcond.CutOff1.TimeValue = restLmtTime;

            }
            else if (restLmtType == eRestLimitType.dVdt) {
                _cutoffcond.CutOff1.Type = eCutoffType.dVdt;
                _cutoffcond.CutOff1.Condition = eCondition.LessThan;
                // The absolute value makes a negative setting act as the same threshold, so -0.001
                // gives 0.001.
                _cutoffcond.CutOff1.Value = Math.Abs(restLmtDeltaV);
                _cutoffcond.CutOff1.DeltaT = restLmtDeltaT;
            }
            schstep.CutOffCondsList.Add(_cutoffcond);

            schstep.SampCondList[0].Enable = true;
            schstep.SampCondList[0].Type = eSampType.Time;
            schstep.SampCondList[0].TimeValue = sampPeriod;
            schstep.SampCondList[0].Condition = eCondition.MoreThan;
            schstep.SampCondList[1].Enable = false;
            schstep.SampCondList[2].Enable = false;
            schstep.SampCondList[3].Enable = false;
            schstep.SampCondList[4].Enable = false;
            return schstep;
        }
        /// <summary>
        /// Builds a LastV step whose value is the signed increment stepv, with no base potential or
        /// option. Its loop is set to Next with count 0, and its conditions match GenVoltageStep.
        /// </summary>
        private static SchStep GenLastVStep(int stepNo, double stepv, int irng, TimeSpan interval, String turnStep,
                   bool lmtcharge, String lmtTurnStep, double lmtval, eRefOption lmtopt, TimeSpan samptime) {
            var schstep = new SchStep(string.Format($"{stepNo}STEP")) {
                Control = {
                    Type = eCtrlType.LastV,
                    Value = stepv,
                    IRange = irng,
                    Loop = { Type = eLoopType.Next, Count = 0 },
                }
            };
            var _cutoffcond = new CutOffConds(false); // this is for event
            _cutoffcond.And2 = false;
            // Condition 0 is the one the converters rewrite once the target step exists.
            _cutoffcond.TurnStep = lmtTurnStep;
            _cutoffcond.CutOff1.Type = lmtopt == eRefOption.Eref ? eCutoffType.Voltage : eCutoffType.EocVolt;
            _cutoffcond.CutOff1.Condition = lmtcharge ? eCondition.MoreThan : eCondition.LessThan;
            _cutoffcond.CutOff1.Value = lmtval;
            schstep.CutOffCondsList.Add(_cutoffcond);

            _cutoffcond = new CutOffConds(false);
            _cutoffcond.TurnStep = turnStep; // divert to next step when event satisfy the condition
            _cutoffcond.And2 = false;
            _cutoffcond.CutOff1.Type = eCutoffType.StepTime;
            _cutoffcond.CutOff1.TimeValue = interval;
            _cutoffcond.CutOff1.Condition = eCondition.MoreThan;
            schstep.CutOffCondsList.Add(_cutoffcond);
            schstep.SampCondList[0].Enable = true;
            schstep.SampCondList[0].Type = eSampType.Time;
            schstep.SampCondList[0].Condition = eCondition.MoreThan;
            schstep.SampCondList[0].TimeValue = samptime;
            schstep.SampCondList[1].Enable = false;
            schstep.SampCondList[2].Enable = false;
            schstep.SampCondList[3].Enable = false;
            schstep.SampCondList[4].Enable = false;
            return schstep;
        }
        /// <summary>
        /// The loop flag chooses a LOOP or CYCLE control, and cycno is stored as Control.Segment.
        /// Condition 0, of type Loop, goes to cycturnstep and condition 1, of type StepEnd, goes to
        /// endstep. These conditions are built with CutOffConds(true), and no sampling conditions
        /// are set.
        /// </summary>
        private static SchStep GenCycleLoopStep(int stepNo, int cycno, String cycturnstep, String endstep, bool loop = false) {
            var schstep = new SchStep(string.Format($"{stepNo}STEP")) {
                Control = {
                    Type = loop ? eCtrlType.LOOP : eCtrlType.CYCLE,
                    Segment = cycno,
                    Loop = { Type = eLoopType.Next, Count = 0 }
                }
            };
            // The converters pass a step name here when the loop should repeat a sweep, and "Next
            // Step" when it should fall through.
            CutOffConds _cutoffcond = new CutOffConds(true); // this is for event
            _cutoffcond.TurnStep = cycturnstep;
            _cutoffcond.And2 = false;
            _cutoffcond.CutOff1.Type = eCutoffType.Loop;
            schstep.CutOffCondsList.Add(_cutoffcond);
            _cutoffcond = new CutOffConds(true);
            _cutoffcond.TurnStep = endstep; // divert to next step when event satisfy the condition
            _cutoffcond.And2 = false;
            _cutoffcond.CutOff1.Type = eCutoffType.StepEnd;
            schstep.CutOffCondsList.Add(_cutoffcond);
            return schstep;
        }

        #endregion
        #endregion
    }
}
