/*
 * Holds settings for a stepped-potential technique and converts them into a cycle-mode schedule.
 * ConvertToSchData adds an optional rest, then a hold at the initial potential, then LastV legs
 * that move by StepPotential until a Mid or Final limit is crossed. Segment decides how many legs
 * there are; from three upward it inserts a CYCLE marker and a LOOP step that jumps back to the
 * leg toward the final potential. Private helpers each build one step, named from a running
 * counter. EvsLimit selects the current-based cutoff that the hold and LastV helpers add.
 */
using System;
using WbcsData;

namespace LantaDor.Sequence.Technique.BAT
{
    #region class TechEVS
    [System.Serializable]
    public class TechEVS
    {
        #region prop
        /// <summary>
        /// Initial Delay
        /// </summary>
        public InitialDelay InitialDelay { get; set; }

        /// <summary>
        /// Initial Potential
        /// </summary>
        public double InitPotential { get; set; }
        /// <summary>
        /// Reference Option of Initial Potential
        /// </summary>
        public eRefOption InitOption { get; set; }

        /// <summary>
        /// Mid Potential
        /// </summary>
        public double MidPotential { get; set; }
        /// <summary>
        /// Reference Option of Mid Potential
        /// </summary>
        public eRefOption MidOption { get; set; }

        /// <summary>
        /// Final Potential
        /// </summary>
        public double FinalPotential { get; set; }
        /// <summary>
        /// Reference Option of Final Potential
        /// </summary>
        public eRefOption FinalOption { get; set; }

        /// <summary>
        /// Step Potential
        /// </summary>
        public double StepPotential { get; set; }

        /// <summary>
        /// Limit
        /// </summary>
        public EvsLimit Limit { get; set; }

        /// <summary>
        /// Sample Period (hh:mm:ss.sss or sec)
        /// </summary>
        public System.TimeSpan SamplePeriod { get; set; }

        /// <summary>
        /// Segment
        /// </summary>
        public int Segment { get; set; }

        /// <summary>
        /// Current Range Index
        /// </summary>
        public int IRangeIndex { get; set; }
        #endregion

        #region ctor
        /// <summary>
        /// Defaults are a 10 s rest with 0.001 stability, and potentials of 0 versus Eoc, 1.0
        /// versus Eref and 0 versus Eref in 0.01 steps. The limit is I-type at 0.001 for 5 s, with
        /// 1 s sampling, one segment and current range 0. The dI/dt pair is filled too, though the
        /// helpers read only the pair matching Type.
        /// </summary>
        public TechEVS()
        {
            this.InitialDelay = new InitialDelay();
            this.InitialDelay.Enable = true;
            this.InitialDelay.Duration = new TimeSpan(0, 0, 10);
            this.InitialDelay.Stability = 0.001;

            this.InitPotential = 0.0;
            this.InitOption = eRefOption.Eoc;

            this.MidPotential = 1.0;
            this.MidOption = eRefOption.Eref;

            this.FinalPotential = 0.0;
            this.FinalOption = eRefOption.Eref;

            this.StepPotential = 0.01;

            this.Limit = new EvsLimit();
            this.Limit.Type = EvsLimit.eLimitType.I;
            this.Limit.LimitI = 0.001;
            this.Limit.LimitTime = new TimeSpan(0, 0, 5);
            this.Limit.LimitdI = 0.001;
            this.Limit.Limitdt = new TimeSpan(0, 0, 5);

            this.SamplePeriod = new TimeSpan(0, 0, 1);

            this.Segment = 1;

            IRangeIndex = 0;
        }
        #endregion

        #region ConvertToSchData
        /// <summary>
        /// Convert from TechEVS to SchData
        /// </summary>
        /// <param name="techevs"></param>
        /// <returns></returns>
        public static LantaDor.Sequence.Schedule.SchData ConvertToSchData(TechEVS techevs)
        {
            LantaDor.Sequence.Schedule.SchData schdata = new LantaDor.Sequence.Schedule.SchData();
            schdata.Mode = eSchMode.Cycle;
            schdata.SchStepList = new System.Collections.Generic.List<LantaDor.Sequence.Schedule.SchStep>();
            int stepno = 1;
            //Initial Delay
            #region Initial Delay
            if (techevs.InitialDelay.Enable)
            {
                // stepno++ passes the current number and then advances it, so an enabled rest step
                // is "1STEP" and the hold after it "2STEP".
                schdata.SchStepList.Add(GenInitDelayStep(stepno++, techevs));
            }
            #endregion

            // Sign-flipped between legs. GenLastVStep ends a positive step with a MoreThan voltage
            // cutoff and a negative one with LessThan, so negating it turns a rise toward Mid into
            // a fall toward Final. The legs toward Mid pass techevs.StepPotential directly instead
            // of this local.
            double step_potential = techevs.StepPotential;

            #region 1st Segment
            // Holds at the initial potential until the limit cutoff, then steps toward
            // MidPotential and ends. With defaults the LastV step has value 0.01 and a Voltage
            // cutoff MoreThan 1.0, turning to "End". A Segment of 0 or below matches no branch,
            // leaving only the optional rest step.
            if (techevs.Segment == 1)
            {
                //1st step
                schdata.SchStepList.Add(GenVoltageStep(stepno++, techevs.InitPotential, techevs.InitOption, techevs.IRangeIndex, eLoopType.Next, 0, techevs.Limit, "Next Step", techevs.SamplePeriod));
                //2nd step
                schdata.SchStepList.Add(GenLastVStep(stepno++, step_potential, techevs.IRangeIndex, techevs.MidPotential, techevs.MidOption, "End", techevs.Limit, techevs.SamplePeriod));
            }
            #endregion

            #region 2nd Segment
            else if (techevs.Segment == 2)
            {
                //1st step
                schdata.SchStepList.Add(GenVoltageStep(stepno++, techevs.InitPotential, techevs.InitOption, techevs.IRangeIndex, eLoopType.Next, 0, techevs.Limit, "Next Step", techevs.SamplePeriod));
                //2nd step
                schdata.SchStepList.Add(GenLastVStep(stepno++, techevs.StepPotential, techevs.IRangeIndex, techevs.MidPotential, techevs.MidOption, "Next Step", techevs.Limit, techevs.SamplePeriod));

                // With the default 0.01 this becomes -0.01, so the leg toward FinalPotential,
                // after a hold at MidPotential, ends on a LessThan cutoff and turns to "End".
                step_potential = step_potential * (-1.0);

                //3rd step
                schdata.SchStepList.Add(GenVoltageStep(stepno++, techevs.MidPotential, techevs.MidOption, techevs.IRangeIndex, eLoopType.Next, 0, techevs.Limit, "Next Step", techevs.SamplePeriod));
                //4th step
                schdata.SchStepList.Add(GenLastVStep(stepno++, step_potential, techevs.IRangeIndex, techevs.FinalPotential, techevs.FinalOption, "End", techevs.Limit, techevs.SamplePeriod));
            }
            #endregion

            #region 3 or later Segment
            else if (techevs.Segment > 2)
            {
                //3 rounds or above
                if ((techevs.Segment % 2) == 1)
                {
                    #region Odd three or above
                    //1st step (initial potential)
                    schdata.SchStepList.Add(GenVoltageStep(stepno++, techevs.InitPotential, techevs.InitOption, techevs.IRangeIndex, eLoopType.Next, 0, techevs.Limit, "Next Step", techevs.SamplePeriod));
                    //2nd step (towards +mid, start of cycle)
                    schdata.SchStepList.Add(GenLastVStep(stepno++, techevs.StepPotential, techevs.IRangeIndex, techevs.MidPotential, techevs.MidOption, "Next Step", techevs.Limit, techevs.SamplePeriod));

                    // For odd Segment the order is: initial hold, rise to Mid, fall to Final, a
                    // CYCLE marker, rise to Mid, then a LOOP whose Loop cutoff turns back to the
                    // fall-to-Final step.
                    step_potential *= (-1.0);

                    //3rd step(towards fainal, start of cycle)
                    var step_towards_final_v = GenLastVStep(stepno++, step_potential, techevs.IRangeIndex, techevs.FinalPotential, techevs.FinalOption, "Next Step", techevs.Limit, techevs.SamplePeriod);
                    // Kept so its Name, "4STEP" when the rest step is enabled, can be the LOOP
                    // target.
                    schdata.SchStepList.Add(step_towards_final_v);
                    //4th step(cycle set)
                    schdata.SchStepList.Add(GenCycleLoopStep(stepno++, 1, "Next Step", "Next Step"));// 空のStepを用意
                    step_potential *= (-1.0);
                    //5th step(towards -mid)
                    schdata.SchStepList.Add(GenLastVStep(stepno++, techevs.StepPotential, techevs.IRangeIndex, techevs.MidPotential, techevs.MidOption, "Next Step", techevs.Limit, techevs.SamplePeriod));
                    //6th step(loop)
                    step_potential *= (-1.0);
                    // Count is (Segment - 1) / 2 with integer division: Segment 3 gives 1, Segment
                    // 5 gives 2. The StepEnd cutoff turns to "End".
                    schdata.SchStepList.Add(GenCycleLoopStep(stepno++, (techevs.Segment - 1) / 2, step_towards_final_v.Name, "End", true));
                    #endregion
                }
                else if ((techevs.Segment % 2) == 0)
                {
                    #region Even four or above
                    //1st step (initial potential)
                    schdata.SchStepList.Add(GenVoltageStep(stepno++, techevs.InitPotential, techevs.InitOption, techevs.IRangeIndex, eLoopType.Next, 0, techevs.Limit, "Next Step", techevs.SamplePeriod));
                    //2nd step(towards mid, start of cycle)
                    schdata.SchStepList.Add(GenLastVStep(stepno++, techevs.StepPotential, techevs.IRangeIndex, techevs.MidPotential, techevs.MidOption, "Next Step", techevs.Limit, techevs.SamplePeriod));

                    // Even Segment opens as in the odd case. The LOOP, however, turns to "Next
                    // Step", and one last fall toward FinalPotential ends the schedule.
                    step_potential *= (-1.0);

                    //3rd step (towards final, start of loop)
                    var step_towards_final_v = GenLastVStep(stepno++, step_potential, techevs.IRangeIndex, techevs.FinalPotential, techevs.FinalOption, "Next Step", techevs.Limit, techevs.SamplePeriod);
                    // Kept so its Name can be the LOOP target.
                    schdata.SchStepList.Add(step_towards_final_v);
                    // Restores the positive sign before the CYCLE marker; the next rise to Mid
                    // passes techevs.StepPotential directly.
                    step_potential *= (-1.0);
                    schdata.SchStepList.Add(GenCycleLoopStep(stepno++, 1, "Next Step", "Next Step"));// 空のStepを用意
                    //4th step(towards mid)

                    schdata.SchStepList.Add(GenLastVStep(stepno++, techevs.StepPotential, techevs.IRangeIndex, techevs.MidPotential, techevs.MidOption, "Next Step", techevs.Limit, techevs.SamplePeriod));

                    // Negative again, so the closing leg toward FinalPotential after the LOOP ends
                    // on LessThan. The LOOP count is (Segment - 2) / 2: Segment 4 gives 1, Segment
                    // 6 gives 2.
                    step_potential *= (-1.0);

                    //5th step(loop)
                    schdata.SchStepList.Add(GenCycleLoopStep(stepno++, (techevs.Segment - 2) / 2, step_towards_final_v.Name, "Next Step", true));

                    //6th step(towards final)
                    schdata.SchStepList.Add(GenLastVStep(stepno++, step_potential, techevs.IRangeIndex, techevs.FinalPotential, techevs.FinalOption, "End", techevs.Limit, techevs.SamplePeriod));
                    #endregion
                }
            }
            #endregion

            return schdata;
        }

        /// <summary>
        /// Same rest step as TechCV builds inline. It has a StepTime cutoff at
        /// InitialDelay.Duration and, for nonzero stability, a dV/dt cutoff over 1 s, both to "Next
        /// Step". A negative Stability is made positive on the caller's object.
        /// </summary>
        private static LantaDor.Sequence.Schedule.SchStep GenInitDelayStep(int stepNo, TechEVS techevs)
        {
            var init_delay = new LantaDor.Sequence.Schedule.SchStep(stepNo.ToString() + "STEP");
            init_delay.Control.Type = eCtrlType.CNDR;
            var init_delay_cutoff = new LantaDor.Sequence.Schedule.CutOffConds(false);
            init_delay_cutoff.And2 = false;
            init_delay_cutoff.TurnStep = "Next Step";
            init_delay_cutoff.CutOff1.Type = eCutoffType.StepTime;
            init_delay_cutoff.CutOff1.Condition = eCondition.MoreThan;
            init_delay_cutoff.CutOff1.TimeValue = techevs.InitialDelay.Duration;
            init_delay.CutOffCondsList.Add(init_delay_cutoff);
            if (techevs.InitialDelay.Stability < 0)
            {
                techevs.InitialDelay.Stability *= (-1.0);
            }
            if (techevs.InitialDelay.Stability > 0)
            {
                init_delay_cutoff = new LantaDor.Sequence.Schedule.CutOffConds(false);
                init_delay_cutoff.And2 = false;
                init_delay_cutoff.TurnStep = "Next Step";
                init_delay_cutoff.CutOff1.Type = eCutoffType.dVdt;
                init_delay_cutoff.CutOff1.Condition = eCondition.LessThan;
                init_delay_cutoff.CutOff1.Value = techevs.InitialDelay.Stability;
                init_delay_cutoff.CutOff1.DeltaT = new TimeSpan(0, 0, 1);
                init_delay.CutOffCondsList.Add(init_delay_cutoff);
            }
            return init_delay;
        }

        /// <summary>
        /// Holds volt versus opt and adds one cutoff chosen by lmt.Type, aimed at turnstep. For I,
        /// |I| below LimitI and step time above LimitTime must hold together (And2 true). For dIdt,
        /// dI/dt must fall below LimitdI over Limitdt. Any other Type adds no cutoff. ltype and
        /// lcnt fill the loop settings; every caller passes Next and 0.
        /// </summary>
        private static LantaDor.Sequence.Schedule.SchStep GenVoltageStep(int stepNo, double volt, eRefOption opt, int irng, eLoopType ltype, int lcnt, EvsLimit lmt, string turnstep, TimeSpan samptime)
        {
            var step = new LantaDor.Sequence.Schedule.SchStep(stepNo.ToString() + "STEP");
            step.Control.Type = eCtrlType.Voltage;
            step.Control.Value = volt;
            step.Control.Option = opt;
            step.Control.IRange = irng;
            step.Control.Loop.Type = ltype;
            step.Control.Loop.Count = lcnt;

            LantaDor.Sequence.Schedule.CutOffConds coffcond1;
            if (lmt.Type == EvsLimit.eLimitType.I)
            {
                coffcond1 = new LantaDor.Sequence.Schedule.CutOffConds(false);
                coffcond1.TurnStep = turnstep;
                coffcond1.And2 = true;
                coffcond1.CutOff1.Type = eCutoffType.AbsI;
                coffcond1.CutOff1.Condition = eCondition.LessThan;
                coffcond1.CutOff1.Value = lmt.LimitI;
                coffcond1.CutOff2.Type = eCutoffType.StepTime;
                coffcond1.CutOff2.Condition = eCondition.MoreThan;
                coffcond1.CutOff2.TimeValue = lmt.LimitTime;
                step.CutOffCondsList.Add(coffcond1);
            }
            else if (lmt.Type == EvsLimit.eLimitType.dIdt)
            {
                coffcond1 = new LantaDor.Sequence.Schedule.CutOffConds(false);
                coffcond1.TurnStep = turnstep;
                coffcond1.And2 = false;
                coffcond1.CutOff1.Type = eCutoffType.dIdt;
                coffcond1.CutOff1.Condition = eCondition.LessThan;
                coffcond1.CutOff1.Value = lmt.LimitdI;
                coffcond1.CutOff1.DeltaT = lmt.Limitdt;
                step.CutOffCondsList.Add(coffcond1);
            }
            step.SampCondList[0].Enable = true;
            step.SampCondList[0].Type = eSampType.Time;
            step.SampCondList[0].Condition = eCondition.MoreThan;
            step.SampCondList[0].TimeValue = samptime;
            step.SampCondList[1].Enable = false;
            step.SampCondList[2].Enable = false;
            step.SampCondList[3].Enable = false;
            step.SampCondList[4].Enable = false;
            return step;
        }

        /// <summary>
        /// Builds a LastV step whose value is the increment stepv. Its first cutoff ends the leg at
        /// vlimit toward turnstep. Eref selects an absolute Voltage cutoff and any other option
        /// EocVolt. The sign of stepv picks the direction: 0.01 gives MoreThan, -0.01 LessThan, and
        /// 0 counts as positive.
        /// </summary>
        private static LantaDor.Sequence.Schedule.SchStep GenLastVStep(int stepNo, double stepv, int irng, double vlimit, eRefOption vopt, string turnstep, EvsLimit lmt, TimeSpan samptime)
        {
            var step = new LantaDor.Sequence.Schedule.SchStep(stepNo.ToString() + "STEP");
            step.Control.Type = eCtrlType.LastV;
            step.Control.Value = stepv;
            step.Control.IRange = irng;
            step.Control.Loop.Type = eLoopType.Next;
            step.Control.Loop.Count = 0;

            var cutoffcond = new LantaDor.Sequence.Schedule.CutOffConds(false);
            cutoffcond.TurnStep = turnstep;
            cutoffcond.And2 = false;
            cutoffcond.CutOff1.Type = vopt == eRefOption.Eref ? eCutoffType.Voltage : eCutoffType.EocVolt;
            cutoffcond.CutOff1.Condition = (stepv >= 0) ? eCondition.MoreThan : eCondition.LessThan;
            cutoffcond.CutOff1.Value = vlimit;
            step.CutOffCondsList.Add(cutoffcond);
            //「limits」
            if (lmt.Type == EvsLimit.eLimitType.I)//current thereshold
            {
                cutoffcond = new LantaDor.Sequence.Schedule.CutOffConds(false);
                // Unlike GenVoltageStep, the limit cutoff names "This Step" as its target, so
                // turnstep is reached only through the vlimit cutoff.
                cutoffcond.TurnStep = "This Step";// Current Threshold:This Step
                cutoffcond.And2 = true;
                cutoffcond.CutOff1.Type = eCutoffType.AbsI;
                cutoffcond.CutOff1.Condition = eCondition.LessThan;
                cutoffcond.CutOff1.Value = lmt.LimitI;
                cutoffcond.CutOff2.Type = eCutoffType.StepTime;
                cutoffcond.CutOff2.Condition = eCondition.MoreThan;
                cutoffcond.CutOff2.TimeValue = lmt.LimitTime;
                step.CutOffCondsList.Add(cutoffcond);
            }
            else if (lmt.Type == EvsLimit.eLimitType.dIdt)//di/dt threshold
            {
                cutoffcond = new LantaDor.Sequence.Schedule.CutOffConds(false);
                cutoffcond.TurnStep = "This Step";
                cutoffcond.And2 = false;
                cutoffcond.CutOff1.Type = eCutoffType.dIdt;
                cutoffcond.CutOff1.Condition = eCondition.LessThan;
                cutoffcond.CutOff1.Value = lmt.LimitdI;
                cutoffcond.CutOff1.DeltaT = lmt.Limitdt;
                step.CutOffCondsList.Add(cutoffcond);
            }
            //その他のCondはDefault

            //Sample Condition
            step.SampCondList[0].Enable = true;
            step.SampCondList[0].Type = eSampType.Time;
            step.SampCondList[0].Condition = eCondition.MoreThan;
            step.SampCondList[0].TimeValue = samptime;
            step.SampCondList[1].Enable = false;
            step.SampCondList[2].Enable = false;
            step.SampCondList[3].Enable = false;
            step.SampCondList[4].Enable = false;
            return step;
        }

        /// <summary>
        /// Builds a marker step with no potential: loop false gives a CYCLE step, true a LOOP step,
        /// with cycno stored as Control.Segment. A Loop cutoff turns to cycturnstep and a StepEnd
        /// cutoff to endstep; both CYCLE markers pass 1 and "Next Step" twice.
        /// </summary>
        private static LantaDor.Sequence.Schedule.SchStep GenCycleLoopStep(int stepNo, int cycno, string cycturnstep, string endstep, bool loop = false)
        {
            var step = new LantaDor.Sequence.Schedule.SchStep(stepNo.ToString() + "STEP");
            step.Control.Type = loop ? eCtrlType.LOOP : eCtrlType.CYCLE;
            step.Control.Segment = cycno;
            step.Control.Loop.Type = eLoopType.Next;
            step.Control.Loop.Count = 0;

            var coffcond1 = new LantaDor.Sequence.Schedule.CutOffConds(true);
            coffcond1.TurnStep = cycturnstep;
            coffcond1.And2 = false;
            coffcond1.CutOff1.Type = eCutoffType.Loop;
            step.CutOffCondsList.Add(coffcond1);

            coffcond1 = new LantaDor.Sequence.Schedule.CutOffConds(true);
            coffcond1.TurnStep = endstep;
            coffcond1.And2 = false;
            coffcond1.CutOff1.Type = eCutoffType.StepEnd;
            step.CutOffCondsList.Add(coffcond1);
            return step;
        }

            #endregion
    }
    #endregion

    /// <summary>
    /// Type picks which pair of fields the TechEVS helpers read for the limit cutoff: LimitI with
    /// LimitTime, or LimitdI with Limitdt.
    /// </summary>
    [System.Serializable]
    public class EvsLimit
    {
        /// <summary>
        /// Limit
        /// </summary>
        public static string[] LimitTypeString = new string[]{
            "I Limit(A,sec)","|dI/dt|(A/sec)" };
        /// <summary>
        /// Values start at 0 in declaration order, so they index LimitTypeString's two labels in
        /// the same order.
        /// </summary>
        public enum eLimitType : byte
        {
            I = 0,
            dIdt
        }
        public eLimitType Type { get; set; }

        //I Limit
        //   I
        public double LimitI { get; set; }
        //   duration
        public System.TimeSpan LimitTime { get; set; }

        //|dI/dt|
        //   dI/dt
        public double LimitdI { get; set; }
        //   duration
        public System.TimeSpan Limitdt { get; set; }

        /// <summary>
        /// Leaves Type at I (value 0), both thresholds at 0 and both durations at zero; the TechEVS
        /// constructor sets them all.
        /// </summary>
        public EvsLimit()
        {
        }
    }
}
