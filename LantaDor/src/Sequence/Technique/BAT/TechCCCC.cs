/*
 * Turns a battery cycling setup (electrode, first direction, a layout flag, an optional extra rest
 * and a list of per-cycle settings) into a SchData schedule of named steps in cycle mode.
 * ConvertToSchData picks one of four layouts from FirstStep and HalfCycle, then walks CycleList in
 * order, appending control steps, optional rest steps and their cut-off conditions while a running
 * counter names them "1STEP", "2STEP" and so on. Each cycle's block ends with a step whose loop
 * type is Cycle with that cycle's CycCnt and whose cut-offs jump back to the block's first step by
 * name, so step order and the counter must stay in agreement. SetSampling fills the sampling slots
 * of every step built, and SetCutOffRest gives every rest step its single timed cut-off.
 */
using System;
using System.Collections.Generic;

using LantaDor.Sequence.Schedule;


namespace LantaDor.Sequence.Technique.BAT
{
    /// <summary>
    /// Serializable settings object for a charge/discharge cycling test; it holds no schedule
    /// itself, and ConvertToSchData reads it without changing it to produce one.
    /// </summary>
    [Serializable]
    public class TechCCCC
    {
        /// <summary>
        /// Direction of the first step. Byte-backed, so a cast can hold a value that is neither
        /// member; ConvertToSchData then matches no branch and returns a schedule with an empty
        /// step list.
        /// </summary>
        public enum eFirstStep : byte { Charging = 0, DisCharging }
        /// <summary>
        /// Only Cathode changes the output: it flips the sign of every control value and swaps
        /// MoreThan/LessThan on voltage cut-offs. FullCel and any other value use the same
        /// convention, with positive charge and negative discharge.
        /// </summary>
        public eElectrode Electrode { get; set; }
        public eFirstStep FirstStep { get; set; }
        /// <summary>
        /// Not a count of half steps. Together with FirstStep it picks whether a conditioning step
        /// (control type CNDI) comes first: Charging with true, or DisCharging with false, gives no
        /// conditioning step; the other two pairs add one in the FirstStep direction and then start
        /// each cycle in the opposite direction.
        /// </summary>
        public bool HalfCycle { get; set; }

        /// <summary>
        /// When true, adds one timed rest step. Depending on the layout it is the very first step
        /// or comes right after the conditioning step; it is built inside the i == 0 pass in the
        /// conditioning layouts, so it only appears when CycleList has an entry.
        /// </summary>
        public bool RestEnable { get; set; }
        public TimeSpan RestTime { get; set; }


        /// <summary>
        /// Each entry produces one looped block of steps in list order. Entry 0 also supplies the
        /// sampling settings for the extra rest step, so RestEnable with an empty list makes the
        /// converter throw in the layouts that read it before the loop.
        /// </summary>
        public List<BatCycle> CycleList { get; set; }

        /// <summary>
        /// Defaults describe a charge-first layout without a conditioning step, no extra rest, and
        /// exactly one cycle built with BatCycle(0).
        /// </summary>
        public TechCCCC()
        {
            Electrode = eElectrode.FullCel;
            FirstStep = eFirstStep.Charging;
            HalfCycle = true;

            RestEnable = false;
            // Hours, minutes, seconds: a one-minute rest, used only once RestEnable is turned on.
            RestTime = new TimeSpan(0, 1, 0);

            CycleList = new List<BatCycle>();
            // Seeding one entry keeps CycleList[0] valid for the code that reads the first cycle's
            // sampling settings.
            CycleList.Add(new BatCycle(0));
        }

        /// <summary>
        /// Copies one cycle's sampling settings into fixed slots: 0 for elapsed time, 1 for dV/dt,
        /// 2 for dI/dt, each triggering on MoreThan. The list must already hold at least three
        /// entries, or the List indexer throws ArgumentOutOfRangeException; entries past index 2
        /// are left untouched.
        /// </summary>
        public static void SetSampling(List<SampCond> list, BatSampCond samp)
        {
            // Slot 0 uses TimeValue only, as a TimeSpan interval; it has no Value or DeltaT.
            list[0].Enable = samp.TimeEnable;
            list[0].Condition = eCondition.MoreThan;
            list[0].TimeValue = samp.Time;

            // Slot 1 pairs a threshold Value with the DeltaT window the change is measured over.
            list[1].Enable = samp.DvDtEnable;
            list[1].Condition = eCondition.MoreThan;
            list[1].Value = samp.DvDtValue;
            list[1].DeltaT = samp.DvDtTime;

            // Slot 2 uses the same Value/DeltaT pair as slot 1, fed from the current-change
            // settings.
            list[2].Enable = samp.DiDtEnable;
            list[2].Condition = eCondition.MoreThan;
            list[2].Value = samp.DiDtValue;
            list[2].DeltaT = samp.DiDtTime;

        }

        /// <summary>
        /// Makes the first cut-off a timed end: once step time is greater than restTime, control
        /// goes to nextStep. Callers pass a step name such as "2STEP" when the rest is the last
        /// step of a looped block; the default "Next Step" just moves on.
        /// </summary>
        public static void SetCutOffRest(CutOffConds cutoffconds, TimeSpan restTime, string nextStep = "Next Step")
        {
            cutoffconds.TurnStep = nextStep;
            cutoffconds.CutOff1.Type = eCutoffType.StepTime;
            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
            cutoffconds.CutOff1.TimeValue = restTime;
            // And2 false keeps the second condition from being combined with CutOff1, so the time
            // limit alone ends the step.
            cutoffconds.And2 = false;
        }

        /// <summary>
        /// Builds the schedule from tech; a null tech throws at the first FirstStep read.
        /// Intermediate steps use loop type Next and send every cut-off to "Next Step". Only the
        /// closing step of each cycle block uses loop type Cycle with CycCnt and a named jump
        /// target. Each branch repeats the same charge and discharge step blocks: charging checks
        /// five cut-offs (time, voltage, Ah, minus-dV, temperature) and discharging three (time,
        /// voltage, Ah), so a change to one block has to be repeated in every branch.
        /// </summary>
        public static SchData ConvertToSchData(TechCCCC tech)
        {
            SchData data = new SchData();

            // Cycle mode is set for all four layouts, including a result with no steps.
            data.Mode = eSchMode.Cycle;
            data.SchStepList = new List<SchStep>();
            SchStep step;
            CutOffConds cutoffconds;
            // Step numbers start at 1. Every added step takes the current number and then bumps
            // it; a skipped rest bumps nothing, so the names stay contiguous.
            int stepNo = 1;
            // Holds the name of the first step of the current cycle block, which is the jump
            // target for that block's closing step; it is reassigned before each use.
            string nextStepName = "1STEP";

            // Layout without a conditioning step, charge first: [extra rest], then per cycle
            // charge, [charge rest], discharge, [discharge rest]. Example: RestEnable true, one
            // cycle with charge rest on, discharge rest off and CycCnt 5 gives 1STEP rest, 2STEP
            // charge, 3STEP rest, 4STEP discharge looping 5 times back to "2STEP".
            if (tech.FirstStep == eFirstStep.Charging)
            {
                if (tech.HalfCycle)
                {
                    // Here the extra rest opens the schedule, ahead of every cycle block.
                    if (tech.RestEnable)
                    {
                        step = new SchStep(string.Format("{0}STEP", stepNo));
                        step.Control.Type = eCtrlType.Rest;

                        cutoffconds = new CutOffConds();
                        SetCutOffRest(cutoffconds, tech.RestTime);
                        step.CutOffCondsList.Add(cutoffconds);

                        // Reads entry 0 before the loop, so an empty CycleList throws
                        // ArgumentOutOfRangeException here.
                        SetSampling(step.SampCondList, tech.CycleList[0].SampCond);

                        data.SchStepList.Add(step);

                        stepNo++;
                    }

                    for (int i = 0; i < tech.CycleList.Count; i++)
                    {
                        // The charge step opens this block, so its name becomes the target the
                        // block's closing step jumps back to.
                        nextStepName = string.Format("{0}STEP", stepNo);

                        step = new SchStep(nextStepName);

                        // Maps the charge type to the control type one-to-one. A type outside
                        // these four leaves Control.Type unassigned by this code.
                        switch (tech.CycleList[i].Charging.ChargeType)
                        {
                            case eChargeType.Amp: step.Control.Type = eCtrlType.Current; break;
                            case eChargeType.C_Rate: step.Control.Type = eCtrlType.C_Rate; break;
                            case eChargeType.Power: step.Control.Type = eCtrlType.Power; break;
                            case eChargeType.Load: step.Control.Type = eCtrlType.Load; break;
                        }

                        // Charge current is positive unless the electrode is Cathode, where it is
                        // negated; the discharge step uses the opposite signs.
                        step.Control.Value = tech.Electrode != eElectrode.Cathode ? tech.CycleList[i].Charging.Value : -tech.CycleList[i].Charging.Value;
                        step.Control.IRange = 0;
                        // The charge step never closes the block in this layout, so it just
                        // advances.
                        step.Control.Loop.Type = eLoopType.Next;

                        // Each enabled limit adds its own CutOffConds entry, so a step can end on
                        // whichever enabled condition is met; if none is enabled, no entry is
                        // added here.
                        if (tech.CycleList[i].Charging.LimitTimeEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = "Next Step";
                            cutoffconds.CutOff1.Type = eCutoffType.StepTime;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.TimeValue = tech.CycleList[i].Charging.LimitTime;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].Charging.CutoffVEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = "Next Step";
                            cutoffconds.CutOff1.Type = eCutoffType.Voltage;
                            // When charging, voltage rises for a non-cathode setup (MoreThan) and
                            // falls for Cathode (LessThan); discharge uses the reverse pair.
                            cutoffconds.CutOff1.Condition = tech.Electrode != eElectrode.Cathode ? eCondition.MoreThan : eCondition.LessThan;
                            cutoffconds.CutOff1.Value = tech.CycleList[i].Charging.LimitVolt;
                            cutoffconds.And2 = false;


                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].Charging.LimitCapEnable)
                        {
                            cutoffconds = new CutOffConds();
                            cutoffconds.TurnStep = "Next Step";
                            cutoffconds.CutOff1.Type = eCutoffType.Ah;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            // Capacity is compared as a magnitude, so a negative LimitCap from the
                            // settings still gives a positive MoreThan threshold.
                            cutoffconds.CutOff1.Value = Math.Abs(tech.CycleList[i].Charging.LimitCap);
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        // Minus-dV and temperature limits are only offered on charge steps;
                        // discharge steps never get them.
                        if (tech.CycleList[i].Charging.LimitMinusdVEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = "Next Step";
                            cutoffconds.CutOff1.Type = eCutoffType.MinusdV;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = tech.CycleList[i].Charging.LimitMinusdV;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].Charging.LimitTempEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = "Next Step";
                            cutoffconds.CutOff1.Type = eCutoffType.Temp;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = tech.CycleList[i].Charging.LimitTemp;
                            cutoffconds.And2 = false;


                            step.CutOffCondsList.Add(cutoffconds);
                        }
                        SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                        data.SchStepList.Add(step);

                        // stepNo has not changed since the assignment at the top of the loop, so
                        // this keeps the charge step as the jump target.
                        nextStepName = string.Format("{0}STEP", stepNo);
                        stepNo++;
                        // Charge-side rest sits between charge and discharge and just advances;
                        // the rest time comes from the cycle's own settings.
                        if (tech.CycleList[i].Charging.RestEnable)
                        {
                            step = new SchStep(string.Format("{0}STEP", stepNo));
                            step.Control.Type = eCtrlType.Rest;

                            cutoffconds = new CutOffConds();
                            SetCutOffRest(cutoffconds, tech.CycleList[i].Charging.RestTime);
                            step.CutOffCondsList.Add(cutoffconds);

                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                            data.SchStepList.Add(step);

                            stepNo++;
                        }
                        // The discharge step closes the block unless a discharge rest follows it.
                        step = new SchStep(string.Format("{0}STEP", stepNo));

                        switch (tech.CycleList[i].DisCharging.ChargeType)
                        {
                            case eChargeType.Amp: step.Control.Type = eCtrlType.Current; break;
                            case eChargeType.C_Rate: step.Control.Type = eCtrlType.C_Rate; break;
                            case eChargeType.Power: step.Control.Type = eCtrlType.Power; break;
                            case eChargeType.Load: step.Control.Type = eCtrlType.Load; break;
                        }
                        // Discharge is negative unless the electrode is Cathode, mirroring the
                        // charge sign.
                        step.Control.Value = tech.Electrode != eElectrode.Cathode ? -tech.CycleList[i].DisCharging.Value : tech.CycleList[i].DisCharging.Value;
                        step.Control.IRange = 0;
                        // If a discharge rest follows, that rest closes the block, so this step
                        // advances with Count 0; otherwise this step loops CycCnt times.
                        step.Control.Loop.Type = tech.CycleList[i].DisCharging.RestEnable ? eLoopType.Next : eLoopType.Cycle;
                        step.Control.Loop.Count = tech.CycleList[i].DisCharging.RestEnable ? 0 : tech.CycleList[i].CycCnt;
                        // With no rest after it, every discharge cut-off jumps back to the charge
                        // step name; with a rest, the cut-offs just move on.
                        string next = tech.CycleList[i].DisCharging.RestEnable ? "Next Step" : nextStepName;

                        if (tech.CycleList[i].DisCharging.LimitTimeEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.StepTime;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.TimeValue = tech.CycleList[i].DisCharging.LimitTime;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].DisCharging.CutoffVEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.Voltage;
                            // Discharge voltage limit: non-cathode ends on falling voltage
                            // (LessThan), Cathode on rising (MoreThan).
                            cutoffconds.CutOff1.Condition = tech.Electrode != eElectrode.Cathode ? eCondition.LessThan : eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = tech.CycleList[i].DisCharging.CutoffV;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].DisCharging.LimitCapEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.Ah;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = Math.Abs(tech.CycleList[i].DisCharging.LimitCap);
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }


                        SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                        data.SchStepList.Add(step);

                        stepNo++;
                        // Closing rest of the block: loop type Cycle with CycCnt, and its timed
                        // cut-off returns to the block's charge step.
                        if (tech.CycleList[i].DisCharging.RestEnable)
                        {
                            step = new SchStep(string.Format("{0}STEP", stepNo));
                            step.Control.Type = eCtrlType.Rest;
                            step.Control.Loop.Type = eLoopType.Cycle;
                            step.Control.Loop.Count = tech.CycleList[i].CycCnt;

                            cutoffconds = new CutOffConds();

                            // Passing nextStepName instead of the default makes the timed end of
                            // this rest jump back to the block's first step.
                            SetCutOffRest(cutoffconds, tech.CycleList[i].DisCharging.RestTime, nextStepName);
                            step.CutOffCondsList.Add(cutoffconds);
                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                            data.SchStepList.Add(step);

                            stepNo++;
                        }


                    }
                }
                else
                {
                    // Conditioning layout, charge first: 1STEP conditioning charge (CNDI), [CNDR
                    // rest], [extra rest], then per cycle discharge, [rest], charge, [rest].
                    // Example: one cycle, charge rest and RestEnable on, discharge rest off,
                    // CycCnt 3 gives 1STEP CNDI, 2STEP CNDR, 3STEP rest, 4STEP discharge, 5STEP
                    // charge, 6STEP rest looping 3 times to "4STEP".
                    for (int i = 0; i < tech.CycleList.Count; i++)
                    {
                        // Only the first cycle's pass builds the conditioning steps; later passes
                        // go straight to the cycle block.
                        if (i == 0)
                        {
                            step = new SchStep(string.Format("{0}STEP", stepNo));
                            // The conditioning step keeps control type CNDI and records the charge
                            // type through Control.Option instead; an unmatched type leaves Option
                            // unassigned by this code.
                            step.Control.Type = eCtrlType.CNDI;

                            switch (tech.CycleList[i].Charging.ChargeType)
                            {
                                case eChargeType.Amp: step.Control.Option = eRefOption.Amps; break;
                                case eChargeType.C_Rate: step.Control.Option = eRefOption.C_Rate; break;
                                case eChargeType.Power: step.Control.Option = eRefOption.Power; break;
                                case eChargeType.Load: step.Control.Option = eRefOption.Load; break;
                            }

                            step.Control.Value = tech.Electrode != eElectrode.Cathode ? tech.CycleList[i].Charging.Value : -tech.CycleList[i].Charging.Value;
                            step.Control.IRange = 0;
                            step.Control.Loop.Type = eLoopType.Next;

                            if (tech.CycleList[i].Charging.LimitTimeEnable)
                            {
                                cutoffconds = new CutOffConds();

                                cutoffconds.TurnStep = "Next Step";
                                cutoffconds.CutOff1.Type = eCutoffType.StepTime;
                                cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                                cutoffconds.CutOff1.TimeValue = tech.CycleList[i].Charging.LimitTime;
                                cutoffconds.And2 = false;

                                step.CutOffCondsList.Add(cutoffconds);
                            }

                            if (tech.CycleList[i].Charging.CutoffVEnable)
                            {
                                cutoffconds = new CutOffConds();

                                cutoffconds.TurnStep = "Next Step";
                                cutoffconds.CutOff1.Type = eCutoffType.Voltage;
                                cutoffconds.CutOff1.Condition = tech.Electrode != eElectrode.Cathode ? eCondition.MoreThan : eCondition.LessThan;
                                cutoffconds.CutOff1.Value = tech.CycleList[i].Charging.LimitVolt;
                                cutoffconds.And2 = false;


                                step.CutOffCondsList.Add(cutoffconds);
                            }

                            if (tech.CycleList[i].Charging.LimitCapEnable)
                            {
                                cutoffconds = new CutOffConds();
                                cutoffconds.TurnStep = "Next Step";
                                cutoffconds.CutOff1.Type = eCutoffType.Ah;
                                cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                                cutoffconds.CutOff1.Value = Math.Abs(tech.CycleList[i].Charging.LimitCap);
                                cutoffconds.And2 = false;

                                step.CutOffCondsList.Add(cutoffconds);
                            }

                            if (tech.CycleList[i].Charging.LimitMinusdVEnable)
                            {
                                cutoffconds = new CutOffConds();

                                cutoffconds.TurnStep = "Next Step";
                                cutoffconds.CutOff1.Type = eCutoffType.MinusdV;
                                cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                                cutoffconds.CutOff1.Value = tech.CycleList[i].Charging.LimitMinusdV;
                                cutoffconds.And2 = false;

                                step.CutOffCondsList.Add(cutoffconds);
                            }

                            if (tech.CycleList[i].Charging.LimitTempEnable)
                            {
                                cutoffconds = new CutOffConds();

                                cutoffconds.TurnStep = "Next Step";
                                cutoffconds.CutOff1.Type = eCutoffType.Temp;
                                cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                                cutoffconds.CutOff1.Value = tech.CycleList[i].Charging.LimitTemp;
                                cutoffconds.And2 = false;


                                step.CutOffCondsList.Add(cutoffconds);
                            }

                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                            data.SchStepList.Add(step);

                            stepNo++;

                            // Driven by the same Charging.RestEnable flag as the charge rest
                            // inside the cycle block, so enabling it adds a rest in both places.
                            if (tech.CycleList[i].Charging.RestEnable)
                            {
                                step = new SchStep(string.Format("{0}STEP", stepNo));
                                step.Control.Type = eCtrlType.CNDR;

                                cutoffconds = new CutOffConds();
                                SetCutOffRest(cutoffconds, tech.CycleList[i].Charging.RestTime);
                                step.CutOffCondsList.Add(cutoffconds);

                                SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                                data.SchStepList.Add(step);

                                stepNo++;
                            }

                            // Set before the extra rest is added; the assignment just before the
                            // discharge step replaces it with the number current at that point.
                            nextStepName = string.Format("{0}STEP", stepNo);

                            // The extra rest follows the conditioning steps here, not at the top,
                            // and is skipped entirely when CycleList is empty.
                            if (tech.RestEnable)
                            {
                                step = new SchStep(string.Format("{0}STEP", stepNo));
                                step.Control.Type = eCtrlType.Rest;

                                cutoffconds = new CutOffConds();
                                SetCutOffRest(cutoffconds, tech.RestTime);
                                step.CutOffCondsList.Add(cutoffconds);

                                SetSampling(step.SampCondList, tech.CycleList[0].SampCond);

                                data.SchStepList.Add(step);

                                stepNo++;
                            }
                        }

                        // In this layout the discharge step opens the block, so its name is the
                        // loop target.
                        nextStepName = string.Format("{0}STEP", stepNo);

                        step = new SchStep(nextStepName);

                        switch (tech.CycleList[i].DisCharging.ChargeType)
                        {
                            case eChargeType.Amp: step.Control.Type = eCtrlType.Current; break;
                            case eChargeType.C_Rate: step.Control.Type = eCtrlType.C_Rate; break;
                            case eChargeType.Power: step.Control.Type = eCtrlType.Power; break;
                            case eChargeType.Load: step.Control.Type = eCtrlType.Load; break;
                        }


                        step.Control.Value = tech.Electrode != eElectrode.Cathode ? -tech.CycleList[i].DisCharging.Value : tech.CycleList[i].DisCharging.Value;
                        step.Control.IRange = 0;
                        // The opening discharge step always advances with Count 0; the closing
                        // step carries the loop count.
                        step.Control.Loop.Type = eLoopType.Next;
                        step.Control.Loop.Count = 0;

                        if (tech.CycleList[i].DisCharging.LimitTimeEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = "Next Step";
                            cutoffconds.CutOff1.Type = eCutoffType.StepTime;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.TimeValue = tech.CycleList[i].DisCharging.LimitTime;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].DisCharging.CutoffVEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = "Next Step";
                            cutoffconds.CutOff1.Type = eCutoffType.Voltage;
                            cutoffconds.CutOff1.Condition = tech.Electrode != eElectrode.Cathode ? eCondition.LessThan : eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = tech.CycleList[i].DisCharging.CutoffV;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].DisCharging.LimitCapEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = "Next Step";
                            cutoffconds.CutOff1.Type = eCutoffType.Ah;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = Math.Abs(tech.CycleList[i].DisCharging.LimitCap);
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }


                        SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                        data.SchStepList.Add(step);

                        // stepNo has not moved since the discharge step took its name, so this
                        // keeps the same target.
                        nextStepName = string.Format("{0}STEP", stepNo);
                        stepNo++;
                        // A discharge rest here is mid-block, so it just advances with Count 0.
                        if (tech.CycleList[i].DisCharging.RestEnable)
                        {
                            step = new SchStep(string.Format("{0}STEP", stepNo));
                            step.Control.Type = eCtrlType.Rest;
                            step.Control.Loop.Type = eLoopType.Next;
                            step.Control.Loop.Count = 0;

                            cutoffconds = new CutOffConds();

                            SetCutOffRest(cutoffconds, tech.CycleList[i].DisCharging.RestTime);
                            step.CutOffCondsList.Add(cutoffconds);

                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                            data.SchStepList.Add(step);

                            stepNo++;
                        }





                        // The charge step closes the block unless a charge rest follows it.
                        step = new SchStep(string.Format("{0}STEP", stepNo));
                        switch (tech.CycleList[i].Charging.ChargeType)
                        {
                            case eChargeType.Amp: step.Control.Type = eCtrlType.Current; break;
                            case eChargeType.C_Rate: step.Control.Type = eCtrlType.C_Rate; break;
                            case eChargeType.Power: step.Control.Type = eCtrlType.Power; break;
                            case eChargeType.Load: step.Control.Type = eCtrlType.Load; break;
                        }
                        step.Control.Value = tech.Electrode != eElectrode.Cathode ? tech.CycleList[i].Charging.Value : -tech.CycleList[i].Charging.Value;
                        // With a charge rest after it this step advances; without one it loops
                        // CycCnt times and its cut-offs jump back to the discharge step.
                        step.Control.Loop.Type = tech.CycleList[i].Charging.RestEnable ? eLoopType.Next : eLoopType.Cycle;
                        step.Control.Loop.Count = tech.CycleList[i].Charging.RestEnable ? 0 : tech.CycleList[i].CycCnt;
                        string next = tech.CycleList[i].Charging.RestEnable ? "Next Step" : nextStepName;

                        if (tech.CycleList[i].Charging.LimitTimeEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.StepTime;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.TimeValue = tech.CycleList[i].Charging.LimitTime;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].Charging.CutoffVEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.Voltage;
                            cutoffconds.CutOff1.Condition = tech.Electrode != eElectrode.Cathode ? eCondition.MoreThan : eCondition.LessThan;
                            cutoffconds.CutOff1.Value = tech.CycleList[i].Charging.LimitVolt;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].Charging.LimitCapEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.Ah;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = Math.Abs(tech.CycleList[i].Charging.LimitCap);
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].Charging.LimitMinusdVEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.MinusdV;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = tech.CycleList[i].Charging.LimitMinusdV;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].Charging.LimitTempEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.Temp;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = tech.CycleList[i].Charging.LimitTemp;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }


                        SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                        data.SchStepList.Add(step);

                        stepNo++;
                        // Closing rest of this block: it loops CycCnt times and its timed end
                        // returns to the block's discharge step.
                        if (tech.CycleList[i].Charging.RestEnable)
                        {
                            step = new SchStep(string.Format("{0}STEP", stepNo));
                            step.Control.Type = eCtrlType.Rest;
                            step.Control.Loop.Type = eLoopType.Cycle;
                            step.Control.Loop.Count = tech.CycleList[i].CycCnt;

                            cutoffconds = new CutOffConds();

                            SetCutOffRest(cutoffconds, tech.CycleList[i].Charging.RestTime, nextStepName);
                            step.CutOffCondsList.Add(cutoffconds);
                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                            data.SchStepList.Add(step);

                            stepNo++;
                        }


                    }

                }
            }
            else if (tech.FirstStep == eFirstStep.DisCharging)
            {
                // Conditioning layout, discharge first: 1STEP conditioning discharge (CNDI), [CNDR
                // rest], [extra rest], then per cycle charge, [rest], discharge, [rest]. Example:
                // no rests and CycCnt 2 gives 1STEP CNDI, 2STEP charge, 3STEP discharge looping
                // twice to "2STEP".
                if (tech.HalfCycle)
                {
                    for (int i = 0; i < tech.CycleList.Count; i++)
                    {
                        if (i == 0)
                        {
                            step = new SchStep(string.Format("{0}STEP", stepNo));
                            // As in the charge-first conditioning step, the discharge type goes
                            // into Control.Option while the type stays CNDI.
                            step.Control.Type = eCtrlType.CNDI;

                            switch (tech.CycleList[i].DisCharging.ChargeType)
                            {
                                case eChargeType.Amp: step.Control.Option = eRefOption.Amps; break;
                                case eChargeType.C_Rate: step.Control.Option = eRefOption.C_Rate; break;
                                case eChargeType.Power: step.Control.Option = eRefOption.Power; break;
                                case eChargeType.Load: step.Control.Option = eRefOption.Load; break;
                            }

                            step.Control.Value = tech.Electrode != eElectrode.Cathode ? -tech.CycleList[i].DisCharging.Value : tech.CycleList[i].DisCharging.Value;
                            step.Control.IRange = 0;
                            // Without a CNDR rest the conditioning step gets loop type Cycle with
                            // Count 1; with one it advances with Count 0. Its cut-offs still go to
                            // "Next Step" either way.
                            step.Control.Loop.Type = tech.CycleList[i].DisCharging.RestEnable ? eLoopType.Next : eLoopType.Cycle;
                            step.Control.Loop.Count = tech.CycleList[i].DisCharging.RestEnable ? 0 : 1;

                            if (tech.CycleList[i].DisCharging.LimitTimeEnable)
                            {
                                cutoffconds = new CutOffConds();

                                cutoffconds.TurnStep = "Next Step";
                                cutoffconds.CutOff1.Type = eCutoffType.StepTime;
                                cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                                cutoffconds.CutOff1.TimeValue = tech.CycleList[i].DisCharging.LimitTime;
                                cutoffconds.And2 = false;

                                step.CutOffCondsList.Add(cutoffconds);
                            }

                            if (tech.CycleList[i].DisCharging.CutoffVEnable)
                            {
                                cutoffconds = new CutOffConds();

                                cutoffconds.TurnStep = "Next Step";
                                cutoffconds.CutOff1.Type = eCutoffType.Voltage;
                                cutoffconds.CutOff1.Condition = tech.Electrode != eElectrode.Cathode ? eCondition.LessThan : eCondition.MoreThan;
                                cutoffconds.CutOff1.Value = tech.CycleList[i].DisCharging.CutoffV;
                                cutoffconds.And2 = false;

                                step.CutOffCondsList.Add(cutoffconds);
                            }

                            if (tech.CycleList[i].DisCharging.LimitCapEnable)
                            {
                                cutoffconds = new CutOffConds();

                                cutoffconds.TurnStep = "Next Step";
                                cutoffconds.CutOff1.Type = eCutoffType.Ah;
                                cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                                cutoffconds.CutOff1.Value = Math.Abs(tech.CycleList[i].DisCharging.LimitCap);
                                cutoffconds.And2 = false;

                                step.CutOffCondsList.Add(cutoffconds);
                            }

                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                            data.SchStepList.Add(step);

                            stepNo++;

                            // Driven by DisCharging.RestEnable, the same flag that adds the
                            // discharge rest inside each cycle block.
                            if (tech.CycleList[i].DisCharging.RestEnable)
                            {
                                step = new SchStep(string.Format("{0}STEP", stepNo));

                                step.Control.Type = eCtrlType.CNDR;
                                step.Control.Loop.Type = eLoopType.Next;
                                step.Control.Loop.Count = 0;

                                cutoffconds = new CutOffConds();
                                SetCutOffRest(cutoffconds, tech.CycleList[i].DisCharging.RestTime);
                                step.CutOffCondsList.Add(cutoffconds);

                                SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                                data.SchStepList.Add(step);

                                stepNo++;
                            }

                            // Names the step after any CNDR rest; the charge block below sets its
                            // own target and does not read this value.
                            nextStepName = string.Format("{0}STEP", stepNo);

                            if (tech.RestEnable)
                            {
                                step = new SchStep(string.Format("{0}STEP", stepNo));
                                step.Control.Type = eCtrlType.Rest;

                                cutoffconds = new CutOffConds();
                                SetCutOffRest(cutoffconds, tech.RestTime);
                                step.CutOffCondsList.Add(cutoffconds);

                                SetSampling(step.SampCondList, tech.CycleList[0].SampCond);

                                data.SchStepList.Add(step);

                                stepNo++;
                            }



                        }
                        // The charge step opens each block here and takes whatever number the
                        // counter has reached, after the conditioning steps on the first pass.
                        step = new SchStep(string.Format("{0}STEP", stepNo));

                        switch (tech.CycleList[i].Charging.ChargeType)
                        {
                            case eChargeType.Amp: step.Control.Type = eCtrlType.Current; break;
                            case eChargeType.C_Rate: step.Control.Type = eCtrlType.C_Rate; break;
                            case eChargeType.Power: step.Control.Type = eCtrlType.Power; break;
                            case eChargeType.Load: step.Control.Type = eCtrlType.Load; break;
                        }
                        step.Control.Value = tech.Electrode != eElectrode.Cathode ? tech.CycleList[i].Charging.Value : -tech.CycleList[i].Charging.Value;
                        step.Control.IRange = 0;
                        step.Control.Loop.Type = eLoopType.Next;

                        if (tech.CycleList[i].Charging.LimitTimeEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = "Next Step";
                            cutoffconds.CutOff1.Type = eCutoffType.StepTime;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.TimeValue = tech.CycleList[i].Charging.LimitTime;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].Charging.CutoffVEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = "Next Step";
                            cutoffconds.CutOff1.Type = eCutoffType.Voltage;
                            cutoffconds.CutOff1.Condition = tech.Electrode != eElectrode.Cathode ? eCondition.MoreThan : eCondition.LessThan;
                            cutoffconds.CutOff1.Value = tech.CycleList[i].Charging.LimitVolt;
                            cutoffconds.And2 = false;


                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].Charging.LimitCapEnable)
                        {
                            cutoffconds = new CutOffConds();
                            cutoffconds.TurnStep = "Next Step";
                            cutoffconds.CutOff1.Type = eCutoffType.Ah;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = Math.Abs(tech.CycleList[i].Charging.LimitCap);
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].Charging.LimitMinusdVEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = "Next Step";
                            cutoffconds.CutOff1.Type = eCutoffType.MinusdV;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = tech.CycleList[i].Charging.LimitMinusdV;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].Charging.LimitTempEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = "Next Step";
                            cutoffconds.CutOff1.Type = eCutoffType.Temp;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = tech.CycleList[i].Charging.LimitTemp;
                            cutoffconds.And2 = false;


                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                        data.SchStepList.Add(step);

                        // Records the charge step as the loop target after it is added; stepNo
                        // still equals its number.
                        nextStepName = string.Format("{0}STEP", stepNo);
                        stepNo++;
                        // Mid-block charge rest; it only advances.
                        if (tech.CycleList[i].Charging.RestEnable)
                        {
                            step = new SchStep(string.Format("{0}STEP", stepNo));
                            step.Control.Type = eCtrlType.Rest;


                            cutoffconds = new CutOffConds();
                            SetCutOffRest(cutoffconds, tech.CycleList[i].Charging.RestTime);
                            step.CutOffCondsList.Add(cutoffconds);

                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                            data.SchStepList.Add(step);

                            stepNo++;
                        }


                        // The discharge step closes the block unless a discharge rest follows it.
                        step = new SchStep(string.Format("{0}STEP", stepNo));

                        switch (tech.CycleList[i].DisCharging.ChargeType)
                        {
                            case eChargeType.Amp: step.Control.Type = eCtrlType.Current; break;
                            case eChargeType.C_Rate: step.Control.Type = eCtrlType.C_Rate; break;
                            case eChargeType.Power: step.Control.Type = eCtrlType.Power; break;
                            case eChargeType.Load: step.Control.Type = eCtrlType.Load; break;
                        }
                        step.Control.Value = tech.Electrode != eElectrode.Cathode ? -tech.CycleList[i].DisCharging.Value : tech.CycleList[i].DisCharging.Value;
                        step.Control.IRange = 0;
                        // Same closing rule as the charge-first layout: a following rest takes the
                        // loop type Cycle and CycCnt, otherwise this step does and its cut-offs
                        // return to the charge step.
                        step.Control.Loop.Type = tech.CycleList[i].DisCharging.RestEnable ? eLoopType.Next : eLoopType.Cycle;
                        step.Control.Loop.Count = tech.CycleList[i].DisCharging.RestEnable ? 0 : tech.CycleList[i].CycCnt;
                        string next = tech.CycleList[i].DisCharging.RestEnable ? "Next Step" : nextStepName;
                        if (tech.CycleList[i].DisCharging.LimitTimeEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.StepTime;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.TimeValue = tech.CycleList[i].DisCharging.LimitTime;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].DisCharging.CutoffVEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.Voltage;
                            cutoffconds.CutOff1.Condition = tech.Electrode != eElectrode.Cathode ? eCondition.LessThan : eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = tech.CycleList[i].DisCharging.CutoffV;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].DisCharging.LimitCapEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.Ah;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = Math.Abs(tech.CycleList[i].DisCharging.LimitCap);
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                        data.SchStepList.Add(step);

                        stepNo++;
                        // Closing rest: loops CycCnt times and jumps back to the block's charge
                        // step.
                        if (tech.CycleList[i].DisCharging.RestEnable)
                        {
                            step = new SchStep(string.Format("{0}STEP", stepNo));
                            step.Control.Type = eCtrlType.Rest;
                            step.Control.Loop.Type = eLoopType.Cycle;
                            step.Control.Loop.Count = tech.CycleList[i].CycCnt;

                            cutoffconds = new CutOffConds();

                            SetCutOffRest(cutoffconds, tech.CycleList[i].DisCharging.RestTime, nextStepName);
                            step.CutOffCondsList.Add(cutoffconds);
                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                            data.SchStepList.Add(step);

                            stepNo++;
                        }

                    }
                }
                else
                {
                    // Layout without a conditioning step, discharge first: [extra rest], then per
                    // cycle discharge, [rest], charge, [rest]. Example: RestEnable true, two
                    // cycles without per-phase rests gives 1STEP rest, 2STEP discharge, 3STEP
                    // charge looping to "2STEP", 4STEP discharge, 5STEP charge looping to "4STEP".
                    if (tech.RestEnable)
                    {
                        step = new SchStep(string.Format("{0}STEP", stepNo));
                        step.Control.Type = eCtrlType.Rest;

                        cutoffconds = new CutOffConds();
                        SetCutOffRest(cutoffconds, tech.RestTime);
                        step.CutOffCondsList.Add(cutoffconds);

                        // Reads entry 0 before the loop, so RestEnable with an empty CycleList
                        // throws here.
                        SetSampling(step.SampCondList, tech.CycleList[0].SampCond);

                        data.SchStepList.Add(step);

                        stepNo++;
                    }

                    for (int i = 0; i < tech.CycleList.Count; i++)
                    {
                        step = new SchStep(string.Format("{0}STEP", stepNo));



                        switch (tech.CycleList[i].DisCharging.ChargeType)
                        {
                            case eChargeType.Amp: step.Control.Type = eCtrlType.Current; break;
                            case eChargeType.C_Rate: step.Control.Type = eCtrlType.C_Rate; break;
                            case eChargeType.Power: step.Control.Type = eCtrlType.Power; break;
                            case eChargeType.Load: step.Control.Type = eCtrlType.Load; break;
                        }

                        step.Control.Value = tech.Electrode != eElectrode.Cathode ? -tech.CycleList[i].DisCharging.Value : tech.CycleList[i].DisCharging.Value;
                        step.Control.IRange = 0;
                        step.Control.Loop.Type = eLoopType.Next;
                        // Every cut-off of the opening discharge step advances; the variable is
                        // reused later for the closing charge step.
                        string next = "Next Step";

                        if (tech.CycleList[i].DisCharging.LimitTimeEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.StepTime;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.TimeValue = tech.CycleList[i].DisCharging.LimitTime;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].DisCharging.CutoffVEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.Voltage;
                            cutoffconds.CutOff1.Condition = tech.Electrode != eElectrode.Cathode ? eCondition.LessThan : eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = tech.CycleList[i].DisCharging.CutoffV;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].DisCharging.LimitCapEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.Ah;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = Math.Abs(tech.CycleList[i].DisCharging.LimitCap);
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }


                        SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                        data.SchStepList.Add(step);

                        // The discharge step just added opens the block, so its name is the loop
                        // target.
                        nextStepName = string.Format("{0}STEP", stepNo);
                        stepNo++;
                        // Mid-block discharge rest that only advances to the charge step.
                        if (tech.CycleList[i].DisCharging.RestEnable)
                        {
                            step = new SchStep(string.Format("{0}STEP", stepNo));
                            step.Control.Type = eCtrlType.Rest;

                            cutoffconds = new CutOffConds();

                            SetCutOffRest(cutoffconds, tech.CycleList[i].DisCharging.RestTime);
                            step.CutOffCondsList.Add(cutoffconds);

                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                            data.SchStepList.Add(step);

                            stepNo++;
                        }


                        step = new SchStep(string.Format("{0}STEP", stepNo));
                        switch (tech.CycleList[i].Charging.ChargeType)
                        {
                            case eChargeType.Amp: step.Control.Type = eCtrlType.Current; break;
                            case eChargeType.C_Rate: step.Control.Type = eCtrlType.C_Rate; break;
                            case eChargeType.Power: step.Control.Type = eCtrlType.Power; break;
                            case eChargeType.Load: step.Control.Type = eCtrlType.Load; break;
                        }
                        step.Control.Value = tech.Electrode != eElectrode.Cathode ? tech.CycleList[i].Charging.Value : -tech.CycleList[i].Charging.Value;
                        step.Control.IRange = 0;
                        // The charge step closes the block unless a charge rest follows; then it
                        // advances and the rest carries Cycle and CycCnt instead.
                        step.Control.Loop.Type = tech.CycleList[i].Charging.RestEnable ? eLoopType.Next : eLoopType.Cycle;
                        step.Control.Loop.Count = tech.CycleList[i].Charging.RestEnable ? 0 : tech.CycleList[i].CycCnt;
                        // Without a following rest, every charge cut-off jumps back to the block's
                        // discharge step.
                        next = tech.CycleList[i].Charging.RestEnable ? "Next Step" : nextStepName;

                        if (tech.CycleList[i].Charging.LimitTimeEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.StepTime;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.TimeValue = tech.CycleList[i].Charging.LimitTime;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].Charging.CutoffVEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.Voltage;
                            cutoffconds.CutOff1.Condition = tech.Electrode != eElectrode.Cathode ? eCondition.MoreThan : eCondition.LessThan;
                            cutoffconds.CutOff1.Value = tech.CycleList[i].Charging.LimitVolt;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].Charging.LimitCapEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.Ah;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = Math.Abs(tech.CycleList[i].Charging.LimitCap);
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].Charging.LimitMinusdVEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.MinusdV;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = tech.CycleList[i].Charging.LimitMinusdV;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }

                        if (tech.CycleList[i].Charging.LimitTempEnable)
                        {
                            cutoffconds = new CutOffConds();

                            cutoffconds.TurnStep = next;
                            cutoffconds.CutOff1.Type = eCutoffType.Temp;
                            cutoffconds.CutOff1.Condition = eCondition.MoreThan;
                            cutoffconds.CutOff1.Value = tech.CycleList[i].Charging.LimitTemp;
                            cutoffconds.And2 = false;

                            step.CutOffCondsList.Add(cutoffconds);
                        }


                        SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                        data.SchStepList.Add(step);

                        stepNo++;
                        // Closing rest of this block: it loops CycCnt times and its timed end
                        // returns to the discharge step.
                        if (tech.CycleList[i].Charging.RestEnable)
                        {
                            step = new SchStep(string.Format("{0}STEP", stepNo));
                            step.Control.Type = eCtrlType.Rest;
                            step.Control.Loop.Type = eLoopType.Cycle;
                            step.Control.Loop.Count = tech.CycleList[i].CycCnt;

                            cutoffconds = new CutOffConds();

                            SetCutOffRest(cutoffconds, tech.CycleList[i].Charging.RestTime, nextStepName);
                            step.CutOffCondsList.Add(cutoffconds);
                            SetSampling(step.SampCondList, tech.CycleList[i].SampCond);

                            data.SchStepList.Add(step);

                            stepNo++;
                        }

                    }
                }
            }


            // Returns the schedule even when no branch or loop added a step, in which case
            // SchStepList is empty.
            return data;
        }
    }
}
