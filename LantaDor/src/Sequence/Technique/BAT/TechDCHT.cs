/*
 * Describes a single constant-current battery step and converts it into a one-step cycle schedule.
 * The constructor seeds defaults and three enabled sampling conditions. ConvertToSchData maps the
 * amplitude option to a control type and signs the current from the electrode. It adds a time
 * cutoff and a voltage cutoff when each is enabled, then copies the sampling conditions into the
 * step.
 */
using System;
using System.Collections.Generic;
using CommonLib;
using LantaDor.Sequence.Technique.BAT;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence.Technique.BAT
{
    [Serializable]
    public class TechDCHT
    {
        public eElectrode Electrode { get; set; }
        public double Amp { get; set; }
        public eRefOption AmpOption { get; set; }

        public int IRangeIndex { get; set; }

        public bool CutoffTimeEnable { get; set; }
        public TimeSpan CutoffTime { get; set; }

        public bool CutoffVoltEnable { get; set; }
        public double CutoffVolt { get; set; }

        public List<SampCond> SamplingCondList { get; set; }
        public TechDCHT()
        {
            this.Electrode = eElectrode.FullCel;
            this.Amp = 0.1;
            this.AmpOption = eRefOption.Amps;
            this.IRangeIndex = 0;
            this.CutoffTimeEnable = true;
            // TimeSpan(0, 1, 40) is 1 minute 40 seconds, so the default time cutoff is 100 s.
            this.CutoffTime = new TimeSpan(0, 1, 40);
            this.CutoffVoltEnable = true;
            this.CutoffVolt = 3.8;

            // The list holds time, dV/dt and dI/dt conditions in that order, all enabled.
            // ConvertToSchData copies them by position into the step's own sampling list.
            SampCond samp1 = new SampCond(true, eSampType.Time);
            samp1.TimeValue = new TimeSpan(0, 0, 1);
            SampCond samp2 = new SampCond(true, eSampType.dVdt);
            samp2.Value = 0.001;
            samp2.DeltaT = new TimeSpan(0);
            SampCond samp3 = new SampCond(true, eSampType.dIdt);
            samp3.Value = 0.001;
            samp3.DeltaT = new TimeSpan(0);

            this.SamplingCondList = new List<SampCond>();
            this.SamplingCondList.Add(samp1);
            this.SamplingCondList.Add(samp2);
            this.SamplingCondList.Add(samp3);
        }

        public static SchData ConvertToSchData(TechDCHT tech)
        {
            SchData ret = new SchData();
            ret.Mode = eSchMode.Cycle;
            ret.SchStepList = new List<SchStep>();

            SchStep oneScheduleStep;
            CutOffConds cutOff;

            int stepNo = 1;
            oneScheduleStep = new SchStep(string.Format("{0}STEP", stepNo));
            // An AmpOption outside these four leaves Control.Type as SchStep set it.
            if (tech.AmpOption == eRefOption.Amps) oneScheduleStep.Control.Type = eCtrlType.Current;
            else if (tech.AmpOption == eRefOption.C_Rate) oneScheduleStep.Control.Type = eCtrlType.C_Rate;
            else if (tech.AmpOption == eRefOption.Power) oneScheduleStep.Control.Type = eCtrlType.Power;
            else if (tech.AmpOption == eRefOption.Load) oneScheduleStep.Control.Type = eCtrlType.Load;
            // Only Cathode keeps the amplitude positive. FullCel and every other electrode negate
            // it, so the default 0.1 becomes -0.1.
            oneScheduleStep.Control.Value = tech.Electrode == eElectrode.Cathode ? tech.Amp : -tech.Amp;
            oneScheduleStep.Control.IRange = tech.IRangeIndex;
            oneScheduleStep.Control.Loop.Type = eLoopType.Next;
            if (tech.CutoffTimeEnable)
            {
                cutOff = new CutOffConds(false);
                cutOff.CutOff1.Type = eCutoffType.StepTime;
                cutOff.CutOff1.Condition = eCondition.MoreThan;
                cutOff.CutOff1.TimeValue = tech.CutoffTime;
                cutOff.And2 = false;
                oneScheduleStep.CutOffCondsList.Add(cutOff);
            }
            if (tech.CutoffVoltEnable)
            {
                cutOff = new CutOffConds(false);
                cutOff.CutOff1.Type = eCutoffType.Voltage;
                // The comparison direction follows the current's sign. With the default FullCel
                // electrode the step ends once voltage is less than 3.8, while a Cathode step ends
                // when voltage is more than 3.8.
                cutOff.CutOff1.Condition = tech.Electrode == eElectrode.Cathode ? eCondition.MoreThan : eCondition.LessThan;
                cutOff.CutOff1.Value = tech.CutoffVolt;
                cutOff.And2 = false;
                oneScheduleStep.CutOffCondsList.Add(cutOff);
            }
            for (int i = 0; i < tech.SamplingCondList.Count; i++)
            {
                // Overwrites slots by index, so the step's list must have at least as many entries
                // as SamplingCondList or the indexer throws. Slots past the copied ones keep
                // whatever SchStep created.
                oneScheduleStep.SampCondList[i] = tech.SamplingCondList[i];
            }
            ret.SchStepList.Add(oneScheduleStep);
            return ret;
        }
    }

}
