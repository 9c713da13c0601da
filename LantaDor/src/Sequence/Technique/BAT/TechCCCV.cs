/*
 * Turns a CC-CV battery test description into a cycling schedule. The public properties hold the
 * electrode kind, which half comes first, a global rest and a list of per-cycle settings, and
 * ConvertToSchData reads them once to build a SchData whose steps are named 1STEP, 2STEP and so on
 * in list order. Each cycle entry yields a charge step and a discharge step, each optionally
 * followed by a rest. The last step of an entry carries a Cycle loop with the entry's CycCnt, and
 * its cutoffs, when present, turn back to the step that opens the entry's repeated pair. The three
 * static helpers fill sampling rows and rest cutoffs in place and are shared by every branch of
 * the conversion.
 */
using System;
using System.Collections.Generic;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence.Technique.BAT
{
    /// <summary>
    /// Marked Serializable, so instances and the BatCycle list they hold can go through .NET
    /// serialization; any field added here must itself be serializable for that to keep working.
    /// </summary>
    [Serializable()]
    public class TechCCCV
    {
        /// <summary>
        /// Only Cathode is tested in the conversion. It flips the sign of charge and discharge
        /// values, sets Control.Tag and reverses the comparison of voltage cutoffs; any other
        /// value, including the default FullCel, takes the non-cathode path.
        /// </summary>
        public eElectrode Electrode { get; set; }
        /// <summary>
        /// Byte-backed. ConvertToSchData handles only these two values, so any other byte cast into
        /// FirstStep yields a schedule with an empty step list.
        /// </summary>
        public enum eFirstStep : byte { Charging, DisCharging }
        /// <summary>
        /// Together with HalfCycle this picks one of four step layouts. Charging with HalfCycle
        /// true gives charge then discharge per entry, while false adds a one-off CNDI/CNDV charge
        /// and then runs discharge then charge. DisCharging with true adds a one-off CNDI discharge
        /// and then runs charge then discharge, while false runs discharge then charge.
        /// </summary>
        public eFirstStep FirstStep { get; set; }
        public bool HalfCycle { get; set; }

        /// <summary>
        /// When true, one rest of RestTime is placed once. With Charging/HalfCycle true and
        /// DisCharging/HalfCycle false it sits at 1STEP; in the other two layouts it follows the
        /// one-off opening steps. Its sampling is copied from CycleList[0].
        /// </summary>
        public bool RestEnable { get; set; }
        /// <summary>
        /// Becomes a StepTime MoreThan cutoff through SetCutOffRest; the default is one minute and
        /// is kept even while RestEnable is false.
        /// </summary>
        public TimeSpan RestTime { get; set; }
        /// <summary>
        /// Each entry becomes one block of steps in list order; its CycCnt goes into the loop count
        /// of the block's closing step and its SampCond is copied to each step of the block, except
        /// the one-off discharge steps that turn sampling off.
        /// </summary>
        public List<BatCycle> CycleList { get; set; }

        /// <summary>
        /// Defaults give an electrode of FullCel, charge first, HalfCycle true, the global rest off
        /// and exactly one cycle entry, so ConvertToSchData can run on a fresh instance without
        /// touching CycleList first.
        /// </summary>
        public TechCCCV()
        {
            Electrode = eElectrode.FullCel;
            FirstStep = eFirstStep.Charging;
            HalfCycle = true;

            RestEnable = false;
            // Hours 0, minutes 1, seconds 0: one minute.
            RestTime = new TimeSpan(0, 1, 0);
            
            CycleList = new List<BatCycle>();
            // Starting with one entry keeps CycleList[0] valid for the global rest's sampling copy
            // if RestEnable is switched on later.
            CycleList.Add(new BatCycle(1));
        }

        /// <summary>
        /// Copies one cycle's sampling triggers onto the first three rows of a step's sampling
        /// list: row 0 gets the time setting, row 1 the DvDt value and window, row 2 the DiDt value
        /// and window, each with a MoreThan condition. The list must hold at least three rows or
        /// the indexer throws ArgumentOutOfRangeException; rows past index 2 are left as they were.
        /// Rows are changed in place on the caller's step.
        /// </summary>
        public static void SetSampling(List<SampCond> list, BatSampCond samp)
        {
            list[0].Enable = samp.TimeEnable;
            list[0].Condition = eCondition.MoreThan;
            // Row 0 only receives TimeValue; its Value and DeltaT are not written here and keep
            // whatever the row already held.
            list[0].TimeValue = samp.Time;
            list[1].Enable = samp.DvDtEnable;
            list[1].Condition = eCondition.MoreThan;
            // Rows 1 and 2 take a threshold in Value and a window in DeltaT, while their TimeValue
            // is left untouched.
            list[1].Value = samp.DvDtValue;
            list[1].DeltaT = samp.DvDtTime;
            list[2].Enable = samp.DiDtEnable;
            list[2].Condition = eCondition.MoreThan;
            list[2].Value = samp.DiDtValue;
            list[2].DeltaT = samp.DiDtTime;
        }
        /// <summary>
        /// Turns the same three rows off and zeroes their numbers, with the same three-row
        /// precondition. It is called only for the one-off discharge step and its CNDR rest in the
        /// DisCharging/HalfCycle true layout, so those steps carry no enabled trigger in rows 0 to
        /// 2.
        /// </summary>
        public static void DisableSampling(List<SampCond> list)
        {
            list[0].Enable = false;
            list[0].Condition = eCondition.MoreThan;
            // Zero ticks, matching the 0.0 written to Value in the other rows.
            list[0].TimeValue = new TimeSpan(0);
            list[1].Enable = false;
            list[1].Condition = eCondition.MoreThan;
            list[1].Value = 0.0;
            list[1].DeltaT = new TimeSpan(0);
            list[2].Enable = false;
            list[2].Condition = eCondition.MoreThan;
            list[2].Value = 0.0;
            list[2].DeltaT = new TimeSpan(0);
        }
        /// <summary>
        /// Makes a cutoff set end a rest: CutOff1 becomes a StepTime MoreThan test against restTime
        /// and TurnStep names where to go. The default "Next Step" moves on; passing a step name
        /// such as "2STEP" makes the rest the closing step of a cycle block that turns back to that
        /// step. Only TurnStep, CutOff1 and And2 are written; other fields keep what the
        /// CutOffConds constructor gave them.
        /// </summary>
        public static void SetCutOffRest(CutOffConds cutoffconds, TimeSpan restTime, string nextStep = "Next Step")
        {
            cutoffconds.TurnStep = nextStep;
            cutoffconds.CutOff1.Type = eCutoffType.StepTime;
            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
            cutoffconds.CutOff1.TimeValue = restTime;
            // Every cutoff set built in this class fills only CutOff1 and writes And2 as false.
            cutoffconds.And2 = false;
        }
        /// <summary>
        /// Builds a new SchData from one technique, reading the technique without changing it.
        /// thisStep holds the name of the step that opens the current entry's repeated pair, and
        /// nextStep holds the turn target for the cutoffs of the step being built; the closing step
        /// of each entry sets its TurnStep to thisStep when no rest follows it. If FirstStep holds
        /// neither enum value, no branch runs and the result has an empty step list.
        /// </summary>
        public static SchData ConvertToSchData(TechCCCV tech)
        {
            int i;
            SchData sdata = new SchData();

            // Cycle mode is set for every layout; the per-step loop counts are written on the
            // individual steps below.
            sdata.Mode = eSchMode.Cycle;
            sdata.SchStepList = new List<SchStep>();

            SchStep step;
            CutOffConds cutoff;

            // Advanced once for each step appended, so the n-th step in SchStepList is always
            // named nSTEP whichever optional rests are present.
            int stepnum = 1;
            string nextStep;
            // Seeded with 1STEP, but every layout reassigns it before any cutoff reads it.
            string thisStep = "1STEP";
            // Charging with HalfCycle true: each entry runs CCCV charge, optional charge rest,
            // discharge, optional discharge rest. Example with RestEnable on and one entry with
            // both rests on: 1STEP rest, 2STEP CCCV, 3STEP rest, 4STEP discharge, 5STEP rest with
            // Loop Cycle, count CycCnt and turn target 2STEP.
            if (tech.FirstStep == TechCCCV.eFirstStep.Charging)
            {
                #region // Define First Step 충방전의 경우
                if (tech.HalfCycle == true)
                {
                    // The global rest comes first here. Reading CycleList[0] makes an empty
                    // CycleList throw ArgumentOutOfRangeException when RestEnable is true; with
                    // RestEnable false and an empty list the layout yields no steps.
                    if (tech.RestEnable == true)
                    {
                        // The name is taken and stepnum advanced on one line, before the step is
                        // added, where other steps advance after Add; the numbering comes out the
                        // same either way.
                        step = new SchStep(string.Format("{0}STEP", stepnum)); stepnum++;
                        step.Control.Type = eCtrlType.Rest;
                        cutoff = new CutOffConds(false); SetCutOffRest(cutoff, tech.RestTime); step.CutOffCondsList.Add(cutoff);
                        SetSampling(step.SampCondList, tech.CycleList[0].SampCond);
                        sdata.SchStepList.Add(step);
                    }

                    for (i = 0; i < tech.CycleList.Count; i++)
                    {
                        // thisStep becomes this entry's CCCV charge step, the target that the
                        // entry's closing step turns back to.
                        thisStep = string.Format("{0}STEP", stepnum);

                        //CC-CV Charging
                        step = new SchStep(thisStep);
                        // The CCCV control packs the charge settings: Option from ChargeType,
                        // Value2 from LimitVolt, Option3 the LimitType cast to a byte, and Value3
                        // the limit that matches it.
                        step.Control.Type = eCtrlType.CCCV;
                        // Tag is true only for a Cathode electrode.
                        step.Control.Tag = tech.Electrode == eElectrode.Cathode ? true : false;
                        // Each eChargeType maps to the eRefOption of the same name; a ChargeType
                        // outside these four leaves Option at whatever SchStep started with.
                        switch (tech.CycleList[i].Charging.ChargeType)
                        {
                            case eChargeType.Amp: step.Control.Option = eRefOption.Amps; break;
                            case eChargeType.C_Rate: step.Control.Option = eRefOption.C_Rate; break;
                            case eChargeType.Power: step.Control.Option = eRefOption.Power; break;
                            case eChargeType.Load: step.Control.Option = eRefOption.Load; break;
                        }
                        step.Control.Value2 = tech.CycleList[i].Charging.LimitVolt;
                        step.Control.Option3 = (byte)tech.CycleList[i].Charging.LimitType;
                        // Value3 follows LimitType: LimitMinusdV when it is dV, LimitC for any
                        // other type. For example, LimitType dV with LimitMinusdV 0.005 writes
                        // 0.005.
                        step.Control.Value3 = (tech.CycleList[i].Charging.LimitType == eLimitType.dV) ? tech.CycleList[i].Charging.LimitMinusdV : tech.CycleList[i].Charging.LimitC;
                        // Charge sign rule: a Cathode gets the negated value and other electrodes
                        // keep it, so 0.5 becomes -0.5 for Cathode and stays 0.5 for FullCel.
                        // Discharge steps use the opposite rule.
                        step.Control.Value = tech.Electrode == eElectrode.Cathode ? tech.CycleList[i].Charging.Value * -1.0 : tech.CycleList[i].Charging.Value;
                        step.Control.IRange = 0;
                        step.Control.Loop.Type = eLoopType.Next;
                        // This layout always adds the StepEnd cutoff, built with
                        // CutOffConds(true), to its CCCV step; the HalfCycle false layouts add it
                        // only when LimitVoltEnable is set. It moves on rather than looping, since
                        // the loop belongs to the entry's last step.
                        cutoff = new CutOffConds(true); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.StepEnd; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);

                        // The optional time and capacity limits of the charge also move on to the
                        // next step.
                        if (tech.CycleList[i].Charging.LimitTimeEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.StepTime; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.TimeValue = tech.CycleList[i].Charging.LimitTime; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        if (tech.CycleList[i].Charging.LimitCapEnable == true)
                        {
                            // The capacity threshold is written as an absolute value, so a limit
                            // entered as -2.0 becomes 2.0; voltage thresholds are written as
                            // given.
                            cutoff = new CutOffConds(false); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.Ah; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.Value = Math.Abs(tech.CycleList[i].Charging.LimitCap); cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        // Each step of an entry copies that entry's SampCond, so different entries
                        // can carry different sampling triggers.
                        SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                        sdata.SchStepList.Add(step);
                        stepnum++;

                        //Rest Time in the Charging
                        if (tech.CycleList[i].Charging.RestEnable == true)
                        {
                            // The charge rest sits between charge and discharge and always moves
                            // on, because the discharge still follows within the entry.
                            step = new SchStep(string.Format("{0}STEP", stepnum));
                            step.Control.Type = eCtrlType.Rest;
                            cutoff = new CutOffConds(false); SetCutOffRest(cutoff, tech.CycleList[i].Charging.RestTime); step.CutOffCondsList.Add(cutoff);
                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                            sdata.SchStepList.Add(step);
                            stepnum++;
                        }

                        //DisCharging
                        step = new SchStep(string.Format("{0}STEP", stepnum));
                        // For discharge, ChargeType picks the control type itself (Amp maps to
                        // Current) rather than an Option; an unmatched type leaves the control
                        // type as SchStep set it.
                        switch (tech.CycleList[i].DisCharging.ChargeType)
                        {
                            case eChargeType.Amp: step.Control.Type = eCtrlType.Current; break;
                            case eChargeType.C_Rate: step.Control.Type = eCtrlType.C_Rate; break;
                            case eChargeType.Power: step.Control.Type = eCtrlType.Power; break;
                            case eChargeType.Load: step.Control.Type = eCtrlType.Load; break;
                        }
                        // Discharge sign rule, the mirror of the charge rule: Cathode keeps the
                        // value and other electrodes negate it, so 1.0 stays 1.0 for Cathode and
                        // becomes -1.0 otherwise.
                        step.Control.Value = tech.Electrode == eElectrode.Cathode ? tech.CycleList[i].DisCharging.Value : tech.CycleList[i].DisCharging.Value * -1.0;
                        step.Control.IRange = 0;
                        // Whether the discharge closes the entry depends on the discharge rest.
                        // Without it, the step gets Loop Cycle with CycCnt and its cutoffs turn to
                        // thisStep; with it, the step moves on with count 0 and the rest takes the
                        // loop. Example: one entry and no rests gives 1STEP CCCV and 2STEP
                        // discharge carrying Loop Cycle, count CycCnt and turn target 1STEP.
                        step.Control.Loop.Type = tech.CycleList[i].DisCharging.RestEnable ? eLoopType.Next : eLoopType.Cycle;
                        step.Control.Loop.Count = tech.CycleList[i].DisCharging.RestEnable ? 0 : tech.CycleList[i].CycCnt;
                        nextStep = tech.CycleList[i].DisCharging.RestEnable ? "Next Step" : thisStep;
                        if (tech.CycleList[i].DisCharging.LimitTimeEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.StepTime; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.TimeValue = tech.CycleList[i].DisCharging.LimitTime; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        if (tech.CycleList[i].DisCharging.CutoffVEnable == true)
                        {
                            // For Cathode the discharge voltage cutoff tests MoreThan, otherwise
                            // LessThan; charge-side voltage cutoffs use the reverse pair.
                            cutoff = new CutOffConds(false); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.Voltage; cutoff.CutOff1.Condition = tech.Electrode == eElectrode.Cathode ? eCondition.MoreThan : eCondition.LessThan; cutoff.CutOff1.Value = tech.CycleList[i].DisCharging.CutoffV; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        if (tech.CycleList[i].DisCharging.LimitCapEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.Ah; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.Value = Math.Abs(tech.CycleList[i].DisCharging.LimitCap); cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                        sdata.SchStepList.Add(step);
                        stepnum++;

                        //Rest Time in the Discharging
                        if (tech.CycleList[i].DisCharging.RestEnable == true)
                        {
                            // Closing rest of the entry: it carries the Cycle loop and CycCnt and
                            // hands thisStep to SetCutOffRest as its turn step.
                            step = new SchStep(string.Format("{0}STEP", stepnum));
                            step.Control.Type = eCtrlType.Rest;
                            step.Control.Loop.Type = eLoopType.Cycle;
                            step.Control.Loop.Count = tech.CycleList[i].CycCnt;
                            cutoff = new CutOffConds(false); SetCutOffRest(cutoff, tech.CycleList[i].DisCharging.RestTime, thisStep); step.CutOffCondsList.Add(cutoff);
                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                            sdata.SchStepList.Add(step);
                            stepnum++;
                        }
                    }
                }
                else
                {
                    // Charging with HalfCycle false: the first entry opens with a one-off CNDI
                    // charge, a CNDV hold at LimitVolt and an optional CNDR rest, then the global
                    // rest. After that every entry, the first included, runs discharge, optional
                    // rest, CCCV charge, optional rest, the charge side closing the entry. An
                    // empty CycleList yields no steps here even with RestEnable on, because the
                    // global rest is built inside the first pass.
                    for (i = 0; i < tech.CycleList.Count; i++)
                    {
                        if (i == 0)
                        {   //C/D or D/C
                            step = new SchStep(string.Format("{0}STEP", stepnum));
                            // The one-off CNDI charge uses the charge settings with the same
                            // Cathode sign flip as the CCCV step and ends on a voltage cutoff at
                            // LimitVolt: LessThan for Cathode, MoreThan otherwise.
                            step.Control.Type = eCtrlType.CNDI;
                            switch (tech.CycleList[i].Charging.ChargeType)
                            {
                                case eChargeType.Amp: step.Control.Option = eRefOption.Amps; break;
                                case eChargeType.C_Rate: step.Control.Option = eRefOption.C_Rate; break;
                                case eChargeType.Power: step.Control.Option = eRefOption.Power; break;
                                case eChargeType.Load: step.Control.Option = eRefOption.Load; break;
                            }
                            step.Control.Value = tech.Electrode == eElectrode.Cathode ? tech.CycleList[i].Charging.Value * -1.0 : tech.CycleList[i].Charging.Value;
                            step.Control.IRange = 0;
                            step.Control.Loop.Type = eLoopType.Next;
                            cutoff = new CutOffConds(false); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.Voltage; cutoff.CutOff1.Condition = tech.Electrode == eElectrode.Cathode ? eCondition.LessThan : eCondition.MoreThan; cutoff.CutOff1.Value = tech.CycleList[i].Charging.LimitVolt; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                            // The time and capacity cutoffs of the CNDI step skip the CNDV step by
                            // naming the step two ahead. Example: CNDI at 1STEP gives 3STEP; CNDV
                            // becomes 2STEP, and 3STEP is the CNDR rest if the charge rest is on,
                            // otherwise the global rest if RestEnable is on, otherwise the first
                            // discharge step.
                            nextStep = string.Format("{0}STEP", stepnum + 2);
                            if (tech.CycleList[i].Charging.LimitTimeEnable == true)
                            {
                                cutoff = new CutOffConds(false); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.StepTime; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.TimeValue = tech.CycleList[i].Charging.LimitTime; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                            }
                            if (tech.CycleList[i].Charging.LimitCapEnable == true)
                            {
                                cutoff = new CutOffConds(false); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.Ah; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.Value = Math.Abs(tech.CycleList[i].Charging.LimitCap); cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                            }
                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                            sdata.SchStepList.Add(step);
                            stepnum++;

                            step = new SchStep(string.Format("{0}STEP", stepnum));
                            // CNDV holds LimitVolt with the Eref option and is not sign-flipped
                            // for Cathode, unlike the current-driven steps; its cutoffs always
                            // move on to the next step.
                            step.Control.Type = eCtrlType.CNDV;
                            step.Control.Option = eRefOption.Eref;
                            step.Control.Value = tech.CycleList[i].Charging.LimitVolt;
                            step.Control.IRange = 0;
                            step.Control.Loop.Type = eLoopType.Next;
                            if (tech.CycleList[i].Charging.LimitTimeEnable == true)
                            {
                                cutoff = new CutOffConds(false); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.StepTime; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.TimeValue = tech.CycleList[i].Charging.LimitTime; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                            }
                            if (tech.CycleList[i].Charging.LimitCapEnable == true)
                            {
                                cutoff = new CutOffConds(false); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.Ah; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.Value = Math.Abs(tech.CycleList[i].Charging.LimitCap); cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                            }
                            // The hold always gets one more cutoff chosen by LimitType: dV gives a
                            // Current cutoff at the absolute LimitMinusdV, any other type a CRate
                            // cutoff at the absolute LimitC, both with MoreThan. So the CNDV step
                            // always has at least one cutoff set.
                            if (tech.CycleList[i].Charging.LimitType == eLimitType.dV)
                            {
                                cutoff = new CutOffConds(false); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.Current; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.Value = Math.Abs(tech.CycleList[i].Charging.LimitMinusdV); cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                            }
                            else
                            {
                                cutoff = new CutOffConds(false); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.CRate; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.Value = Math.Abs(tech.CycleList[i].Charging.LimitC); cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                            }
                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                            sdata.SchStepList.Add(step);
                            stepnum++;

                            if (tech.CycleList[i].Charging.RestEnable == true)
                            {
                                step = new SchStep(string.Format("{0}STEP", stepnum));
                                // The rest after the one-off charge uses the CNDR control type and
                                // moves on to the next step.
                                step.Control.Type = eCtrlType.CNDR;
                                cutoff = new CutOffConds(false); SetCutOffRest(cutoff, tech.CycleList[i].Charging.RestTime); step.CutOffCondsList.Add(cutoff);
                                SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                                sdata.SchStepList.Add(step);
                                stepnum++;
                            }

                            thisStep = string.Format("{0}STEP", stepnum);
                            // In this layout the global rest follows the one-off steps; it copies
                            // CycleList[0]'s sampling, which exists because this code runs only
                            // when i is 0.
                            if (tech.RestEnable == true)
                            {
                                step = new SchStep(string.Format("{0}STEP", stepnum));
                                step.Control.Type = eCtrlType.Rest;
                                cutoff = new CutOffConds(false); SetCutOffRest(cutoff, tech.RestTime); step.CutOffCondsList.Add(cutoff);
                                SetSampling(step.SampCondList, tech.CycleList[0].SampCond);
                                sdata.SchStepList.Add(step);
                                stepnum++;
                            }
                        }

                        // thisStep now names this entry's discharge step, the turn target of the
                        // entry's closing charge or rest step.
                        thisStep = string.Format("{0}STEP", stepnum);
                        step = new SchStep(thisStep);
                        switch (tech.CycleList[i].DisCharging.ChargeType)
                        {
                            case eChargeType.Amp: step.Control.Type = eCtrlType.Current; break;
                            case eChargeType.C_Rate: step.Control.Type = eCtrlType.C_Rate; break;
                            case eChargeType.Power: step.Control.Type = eCtrlType.Power; break;
                            case eChargeType.Load: step.Control.Type = eCtrlType.Load; break;
                        }
                        step.Control.Value = tech.Electrode == eElectrode.Cathode ? tech.CycleList[i].DisCharging.Value : tech.CycleList[i].DisCharging.Value * -1.0;
                        step.Control.IRange = 0;
                        // Here the discharge always moves on with count 0, because the charge side
                        // closes the entry; all its cutoffs go to the next step.
                        step.Control.Loop.Type = eLoopType.Next;
                        step.Control.Loop.Count = 0;
                        if (tech.CycleList[i].DisCharging.LimitTimeEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.StepTime; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.TimeValue = tech.CycleList[i].DisCharging.LimitTime; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        if (tech.CycleList[i].DisCharging.CutoffVEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.Voltage; cutoff.CutOff1.Condition = tech.Electrode == eElectrode.Cathode ? eCondition.MoreThan : eCondition.LessThan; cutoff.CutOff1.Value = tech.CycleList[i].DisCharging.CutoffV; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        if (tech.CycleList[i].DisCharging.LimitCapEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.Ah; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.Value = Math.Abs(tech.CycleList[i].DisCharging.LimitCap); cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                        sdata.SchStepList.Add(step);
                        stepnum++;

                        if (tech.CycleList[i].DisCharging.RestEnable == true)
                        {
                            step = new SchStep(string.Format("{0}STEP", stepnum));
                            step.Control.Type = eCtrlType.Rest;
                            step.Control.Loop.Type = eLoopType.Next;
                            step.Control.Loop.Count = 0;
                            cutoff = new CutOffConds(false); SetCutOffRest(cutoff, tech.CycleList[i].DisCharging.RestTime); step.CutOffCondsList.Add(cutoff);
                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                            sdata.SchStepList.Add(step);
                            stepnum++;
                        }

                        // The CCCV charge closes the entry unless a charge rest follows; with the
                        // rest, Loop stays Next with count 0 and the rest gets the Cycle loop.
                        step = new SchStep(string.Format("{0}STEP", stepnum));
                        step.Control.Type = eCtrlType.CCCV;
                        step.Control.Tag = tech.Electrode == eElectrode.Cathode ? true : false;
                        switch (tech.CycleList[i].Charging.ChargeType)
                        {
                            case eChargeType.Amp: step.Control.Option = eRefOption.Amps; break;
                            case eChargeType.C_Rate: step.Control.Option = eRefOption.C_Rate; break;
                            case eChargeType.Power: step.Control.Option = eRefOption.Power; break;
                            case eChargeType.Load: step.Control.Option = eRefOption.Load; break;
                        }
                        step.Control.Value2 = tech.CycleList[i].Charging.LimitVolt;
                        step.Control.Option3 = (byte)tech.CycleList[i].Charging.LimitType;
                        step.Control.Value3 = (tech.CycleList[i].Charging.LimitType == eLimitType.dV) ? tech.CycleList[i].Charging.LimitMinusdV : tech.CycleList[i].Charging.LimitC;
                        step.Control.Value = tech.Electrode == eElectrode.Cathode ? tech.CycleList[i].Charging.Value * -1.0 : tech.CycleList[i].Charging.Value;
                        step.Control.IRange = 0;
                        step.Control.Loop.Type = tech.CycleList[i].Charging.RestEnable ? eLoopType.Next : eLoopType.Cycle;
                        step.Control.Loop.Count = tech.CycleList[i].Charging.RestEnable ? 0 : tech.CycleList[i].CycCnt;
                        nextStep = tech.CycleList[i].Charging.RestEnable ? "Next Step" : thisStep;

                        // In this layout the StepEnd cutoff exists only when LimitVoltEnable is
                        // set, and it turns to nextStep, so without a charge rest it points back
                        // at the discharge step. No charge-side CutoffV cutoff is added in this
                        // layout.
                        if (tech.CycleList[i].Charging.LimitVoltEnable == true)
                        {
                            cutoff = new CutOffConds(true); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.StepEnd; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        if (tech.CycleList[i].Charging.LimitTimeEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.StepTime; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.TimeValue = tech.CycleList[i].Charging.LimitTime; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        if (tech.CycleList[i].Charging.LimitCapEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.Ah; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.Value = Math.Abs(tech.CycleList[i].Charging.LimitCap); cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                        sdata.SchStepList.Add(step);
                        stepnum++;

                        if (tech.CycleList[i].Charging.RestEnable)
                        {
                            // The charge rest closes the entry: Loop Cycle with CycCnt, turning to
                            // thisStep, the entry's discharge step.
                            step = new SchStep(string.Format("{0}STEP", stepnum));
                            step.Control.Type = eCtrlType.Rest;
                            step.Control.Loop.Type = eLoopType.Cycle;
                            step.Control.Loop.Count = tech.CycleList[i].CycCnt;
                            cutoff = new CutOffConds(false); SetCutOffRest(cutoff, tech.CycleList[i].Charging.RestTime, thisStep); step.CutOffCondsList.Add(cutoff);
                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                            sdata.SchStepList.Add(step);
                            stepnum++;
                        }
                    }
                }
                #endregion
            }
            else if (tech.FirstStep == TechCCCV.eFirstStep.DisCharging)
            {
                #region //Define First Step 방전/충전의 경우
                // DisCharging with HalfCycle true: the first entry opens with a one-off CNDI
                // discharge, an optional CNDR rest and then the global rest. Every entry then runs
                // CCCV charge, optional rest, discharge, optional rest, the discharge side closing
                // the entry. An empty CycleList yields no steps.
                if (tech.HalfCycle == true)
                {
                    for (i = 0; i < tech.CycleList.Count; i++)
                    {
                        if (i == 0)
                        {   //방전-충전
                            // One-off discharge: ChargeType picks the Option of a CNDI control,
                            // the value follows the discharge sign rule, and every cutoff moves on
                            // to the next step.
                            step = new SchStep(string.Format("{0}STEP", stepnum));
                            step.Control.Type = eCtrlType.CNDI;
                            switch (tech.CycleList[i].DisCharging.ChargeType)
                            {
                                case eChargeType.Amp: step.Control.Option = eRefOption.Amps; break;
                                case eChargeType.C_Rate: step.Control.Option = eRefOption.C_Rate; break;
                                case eChargeType.Power: step.Control.Option = eRefOption.Power; break;
                                case eChargeType.Load: step.Control.Option = eRefOption.Load; break;
                            }
                            step.Control.Value = tech.Electrode == eElectrode.Cathode ? tech.CycleList[i].DisCharging.Value : tech.CycleList[i].DisCharging.Value * -1.0;
                            step.Control.IRange = 0;
                            step.Control.Loop.Type = eLoopType.Next;
                            step.Control.Loop.Count = 0;
                            if (tech.CycleList[i].DisCharging.LimitTimeEnable == true)
                            {
                                cutoff = new CutOffConds(false); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.StepTime; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.TimeValue = tech.CycleList[i].DisCharging.LimitTime; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                            }
                            if (tech.CycleList[i].DisCharging.CutoffVEnable == true)
                            {
                                cutoff = new CutOffConds(false); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.Voltage; cutoff.CutOff1.Condition = tech.Electrode == eElectrode.Cathode ? eCondition.MoreThan : eCondition.LessThan; cutoff.CutOff1.Value = tech.CycleList[i].DisCharging.CutoffV; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                            }
                            if (tech.CycleList[i].DisCharging.LimitCapEnable == true)
                            {
                                cutoff = new CutOffConds(false); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.Ah; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.Value = Math.Abs(tech.CycleList[i].DisCharging.LimitCap); cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                            }
                            // These one-off steps turn the three sampling rows off instead of
                            // copying the entry's SampCond.
                            DisableSampling(step.SampCondList);
                            sdata.SchStepList.Add(step);
                            stepnum++;

                            if (tech.CycleList[i].DisCharging.RestEnable == true)
                            {
                                step = new SchStep(string.Format("{0}STEP", stepnum));
                                // CNDR rest after the one-off discharge; it moves on and its
                                // sampling is also turned off.
                                step.Control.Type = eCtrlType.CNDR;
                                step.Control.Loop.Type = eLoopType.Next;
                                cutoff = new CutOffConds(false); SetCutOffRest(cutoff, tech.CycleList[i].DisCharging.RestTime); step.CutOffCondsList.Add(cutoff);
                                DisableSampling(step.SampCondList);
                                sdata.SchStepList.Add(step);
                                stepnum++;
                            }

                            thisStep = string.Format("{0}STEP", stepnum);
                            // The global rest follows the one-off discharge and, unlike it, copies
                            // the sampling of CycleList[0].
                            if (tech.RestEnable == true)
                            {
                                step = new SchStep(string.Format("{0}STEP", stepnum));
                                step.Control.Type = eCtrlType.Rest;
                                cutoff = new CutOffConds(false); SetCutOffRest(cutoff, tech.RestTime); step.CutOffCondsList.Add(cutoff);
                                SetSampling(step.SampCondList, tech.CycleList[0].SampCond);
                                sdata.SchStepList.Add(step);
                                stepnum++;
                            }
                        }
                        step = new SchStep(string.Format("{0}STEP", stepnum));
                        // thisStep names this entry's CCCV charge step, the turn target of the
                        // closing discharge or rest.
                        thisStep = string.Format("{0}STEP", stepnum);
                        step.Control.Type = eCtrlType.CCCV;
                        step.Control.Tag = tech.Electrode == eElectrode.Cathode ? true : false;
                        switch (tech.CycleList[i].Charging.ChargeType)
                        {
                            case eChargeType.Amp: step.Control.Option = eRefOption.Amps; break;
                            case eChargeType.C_Rate: step.Control.Option = eRefOption.C_Rate; break;
                            case eChargeType.Power: step.Control.Option = eRefOption.Power; break;
                            case eChargeType.Load: step.Control.Option = eRefOption.Load; break;
                        }
                        step.Control.Value2 = tech.CycleList[i].Charging.LimitVolt;
                        step.Control.Option3 = (byte)tech.CycleList[i].Charging.LimitType;
                        step.Control.Value3 = (tech.CycleList[i].Charging.LimitType == eLimitType.dV) ? tech.CycleList[i].Charging.LimitMinusdV : tech.CycleList[i].Charging.LimitC;
                        step.Control.Value = tech.Electrode == eElectrode.Cathode ? tech.CycleList[i].Charging.Value * -1.0 : tech.CycleList[i].Charging.Value;
                        step.Control.IRange = 0;
                        step.Control.Loop.Type = eLoopType.Next;
                        // As in the Charging/HalfCycle true layout, the CCCV step always gets the
                        // StepEnd cutoff and moves on.
                        cutoff = new CutOffConds(true); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.StepEnd; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);

                        if (tech.CycleList[i].Charging.LimitTimeEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.StepTime; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.TimeValue = tech.CycleList[i].Charging.LimitTime; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        // This layout adds a charge-side voltage cutoff at CutoffV: LessThan for
                        // Cathode, MoreThan otherwise, the reverse of the discharge-side test.
                        if (tech.CycleList[i].Charging.CutoffVEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.Voltage; cutoff.CutOff1.Condition = tech.Electrode == eElectrode.Cathode ? eCondition.LessThan : eCondition.MoreThan; cutoff.CutOff1.Value = tech.CycleList[i].Charging.CutoffV; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        if (tech.CycleList[i].Charging.LimitCapEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = "Next Step"; cutoff.CutOff1.Type = eCutoffType.Ah; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.Value = Math.Abs(tech.CycleList[i].Charging.LimitCap); cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                        sdata.SchStepList.Add(step);
                        stepnum++;

                        if (tech.CycleList[i].Charging.RestEnable == true)
                        {
                            step = new SchStep(string.Format("{0}STEP", stepnum));
                            step.Control.Type = eCtrlType.Rest;
                            cutoff = new CutOffConds(false); SetCutOffRest(cutoff, tech.CycleList[i].Charging.RestTime); step.CutOffCondsList.Add(cutoff);
                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                            sdata.SchStepList.Add(step);
                            stepnum++;
                        }

                        step = new SchStep(string.Format("{0}STEP", stepnum));
                        switch (tech.CycleList[i].DisCharging.ChargeType)
                        {
                            case eChargeType.Amp: step.Control.Type = eCtrlType.Current; break;
                            case eChargeType.C_Rate: step.Control.Type = eCtrlType.C_Rate; break;
                            case eChargeType.Power: step.Control.Type = eCtrlType.Power; break;
                            case eChargeType.Load: step.Control.Type = eCtrlType.Load; break;
                        }
                        step.Control.Value = tech.Electrode == eElectrode.Cathode ? tech.CycleList[i].DisCharging.Value : tech.CycleList[i].DisCharging.Value * -1.0;
                        step.Control.IRange = 0;
                        // Same closing rule as the Charging/HalfCycle true layout: the discharge
                        // takes Loop Cycle with CycCnt and turns to thisStep unless a discharge
                        // rest follows and takes the loop.
                        step.Control.Loop.Type = tech.CycleList[i].DisCharging.RestEnable ? eLoopType.Next : eLoopType.Cycle;
                        step.Control.Loop.Count = tech.CycleList[i].DisCharging.RestEnable ? 0 : tech.CycleList[i].CycCnt;
                        nextStep = tech.CycleList[i].DisCharging.RestEnable ? "Next Step" : thisStep;
                        if (tech.CycleList[i].DisCharging.LimitTimeEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.StepTime; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.TimeValue = tech.CycleList[i].DisCharging.LimitTime; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        if (tech.CycleList[i].DisCharging.CutoffVEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.Voltage; cutoff.CutOff1.Condition = tech.Electrode == eElectrode.Cathode ? eCondition.MoreThan : eCondition.LessThan; cutoff.CutOff1.Value = tech.CycleList[i].DisCharging.CutoffV; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        if (tech.CycleList[i].DisCharging.LimitCapEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.Ah; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.Value = Math.Abs(tech.CycleList[i].DisCharging.LimitCap); cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                        sdata.SchStepList.Add(step);
                        stepnum++;

                        //Rest Time in the Discharging
                        if (tech.CycleList[i].DisCharging.RestEnable == true)
                        {
                            // Closing rest with Loop Cycle and CycCnt, turning back to the entry's
                            // charge step.
                            step = new SchStep(string.Format("{0}STEP", stepnum));
                            step.Control.Type = eCtrlType.Rest;
                            step.Control.Loop.Type = eLoopType.Cycle;
                            step.Control.Loop.Count = tech.CycleList[i].CycCnt;
                            cutoff = new CutOffConds(false); SetCutOffRest(cutoff, tech.CycleList[i].DisCharging.RestTime, thisStep); step.CutOffCondsList.Add(cutoff);
                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                            sdata.SchStepList.Add(step);
                            stepnum++;
                        }
                    }
                }
                else
                {
                    // DisCharging with HalfCycle false: an optional global rest at 1STEP, then
                    // each entry runs discharge, optional rest, CCCV charge, optional rest, the
                    // charge side closing the entry. RestEnable with an empty CycleList throws on
                    // CycleList[0].
                    if (tech.RestEnable == true)
                    {
                        step = new SchStep(string.Format("{0}STEP", stepnum));
                        step.Control.Type = eCtrlType.Rest;
                        cutoff = new CutOffConds(false); SetCutOffRest(cutoff, tech.RestTime); step.CutOffCondsList.Add(cutoff);
                        SetSampling(step.SampCondList, tech.CycleList[0].SampCond);
                        sdata.SchStepList.Add(step);
                        stepnum++;
                    }

                    for (i = 0; i < tech.CycleList.Count; i++)
                    {
                        step = new SchStep(string.Format("{0}STEP", stepnum));
                        // thisStep is this entry's discharge step. With no rests and one entry the
                        // layout is 1STEP discharge and 2STEP CCCV carrying Loop Cycle, count
                        // CycCnt and turn target 1STEP.
                        thisStep = string.Format("{0}STEP", stepnum);
                        switch (tech.CycleList[i].DisCharging.ChargeType)
                        {
                            case eChargeType.Amp: step.Control.Type = eCtrlType.Current; break;
                            case eChargeType.C_Rate: step.Control.Type = eCtrlType.C_Rate; break;
                            case eChargeType.Power: step.Control.Type = eCtrlType.Power; break;
                            case eChargeType.Load: step.Control.Type = eCtrlType.Load; break;
                        }
                        step.Control.Value = tech.Electrode == eElectrode.Cathode ? tech.CycleList[i].DisCharging.Value : tech.CycleList[i].DisCharging.Value * -1.0;
                        step.Control.IRange = 0;
                        step.Control.Loop.Type = eLoopType.Next;
                        // The discharge never closes the entry here, so nextStep is fixed to the
                        // next step for all its cutoffs.
                        nextStep = "Next Step";
                        if (tech.CycleList[i].DisCharging.LimitTimeEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.StepTime; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.TimeValue = tech.CycleList[i].DisCharging.LimitTime; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        if (tech.CycleList[i].DisCharging.CutoffVEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.Voltage; cutoff.CutOff1.Condition = tech.Electrode == eElectrode.Cathode ? eCondition.MoreThan : eCondition.LessThan; cutoff.CutOff1.Value = tech.CycleList[i].DisCharging.CutoffV; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        if (tech.CycleList[i].DisCharging.LimitCapEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.Ah; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.Value = Math.Abs(tech.CycleList[i].DisCharging.LimitCap); cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                        sdata.SchStepList.Add(step);
                        stepnum++;

                        if (tech.CycleList[i].DisCharging.RestEnable == true)
                        {
                            step = new SchStep(string.Format("{0}STEP", stepnum));
                            step.Control.Type = eCtrlType.Rest;
                            // The discharge rest moves on, because the charge still follows within
                            // the entry.
                            step.Control.Loop.Type = eLoopType.Next;
                            cutoff = new CutOffConds(false); SetCutOffRest(cutoff, tech.CycleList[i].DisCharging.RestTime); step.CutOffCondsList.Add(cutoff);
                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                            sdata.SchStepList.Add(step);
                            stepnum++;
                        }
                        step = new SchStep(string.Format("{0}STEP", stepnum));
                        step.Control.Type = eCtrlType.CCCV;
                        step.Control.Tag = tech.Electrode == eElectrode.Cathode ? true : false;
                        switch (tech.CycleList[i].Charging.ChargeType)
                        {
                            case eChargeType.Amp: step.Control.Option = eRefOption.Amps; break;
                            case eChargeType.C_Rate: step.Control.Option = eRefOption.C_Rate; break;
                            case eChargeType.Power: step.Control.Option = eRefOption.Power; break;
                            case eChargeType.Load: step.Control.Option = eRefOption.Load; break;
                        }
                        step.Control.Value2 = tech.CycleList[i].Charging.LimitVolt;
                        step.Control.Option3 = (byte)tech.CycleList[i].Charging.LimitType;
                        step.Control.Value3 = (tech.CycleList[i].Charging.LimitType == eLimitType.dV) ? tech.CycleList[i].Charging.LimitMinusdV : tech.CycleList[i].Charging.LimitC;
                        step.Control.Value = tech.Electrode == eElectrode.Cathode ? tech.CycleList[i].Charging.Value * -1.0 : tech.CycleList[i].Charging.Value;
                        step.Control.IRange = 0;
                        // Closing rule for the charge: Loop Cycle with CycCnt back to the
                        // discharge step unless a charge rest follows and takes the loop.
                        step.Control.Loop.Type = tech.CycleList[i].Charging.RestEnable ? eLoopType.Next : eLoopType.Cycle;
                        step.Control.Loop.Count = tech.CycleList[i].Charging.RestEnable ? 0 : tech.CycleList[i].CycCnt;
                        nextStep = tech.CycleList[i].Charging.RestEnable ? "Next Step" : thisStep;
                        // This layout combines the optional StepEnd cutoff of the
                        // Charging/HalfCycle false layout with the charge-side CutoffV test of the
                        // DisCharging/HalfCycle true layout.
                        if (tech.CycleList[i].Charging.LimitVoltEnable == true)
                        {
                            cutoff = new CutOffConds(true); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.StepEnd; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        if (tech.CycleList[i].Charging.LimitTimeEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.StepTime; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.TimeValue = tech.CycleList[i].Charging.LimitTime; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        if (tech.CycleList[i].Charging.CutoffVEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.Voltage; cutoff.CutOff1.Condition = tech.Electrode == eElectrode.Cathode ? eCondition.LessThan : eCondition.MoreThan; cutoff.CutOff1.Value = tech.CycleList[i].Charging.CutoffV; cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        if (tech.CycleList[i].Charging.LimitCapEnable == true)
                        {
                            cutoff = new CutOffConds(false); cutoff.TurnStep = nextStep; cutoff.CutOff1.Type = eCutoffType.Ah; cutoff.CutOff1.Condition = eCondition.MoreThan; cutoff.CutOff1.Value = Math.Abs(tech.CycleList[i].Charging.LimitCap); cutoff.And2 = false; step.CutOffCondsList.Add(cutoff);
                        }
                        SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                        sdata.SchStepList.Add(step);
                        stepnum++;

                        if (tech.CycleList[i].Charging.RestEnable)
                        {
                            step = new SchStep(string.Format("{0}STEP", stepnum));
                            step.Control.Type = eCtrlType.Rest;
                            step.Control.Loop.Type = eLoopType.Cycle;
                            step.Control.Loop.Count = tech.CycleList[i].CycCnt;
                            // The charge rest closes the entry, turning back to this entry's
                            // discharge step with CycCnt as the loop count.
                            cutoff = new CutOffConds(false); SetCutOffRest(cutoff, tech.CycleList[i].Charging.RestTime, thisStep); step.CutOffCondsList.Add(cutoff);
                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);
                            sdata.SchStepList.Add(step);
                            stepnum++;
                        }
                    }
                }
                #endregion
            }
            // Returned even when no layout matched or no step was built, so callers can receive an
            // empty SchStepList in Cycle mode.
            return sdata;
        }
    }
}
