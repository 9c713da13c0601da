/*
 * Describes a potentiostatic hold and turns it into a potentiostat schedule of two or three steps.
 * ConvertToSchData optionally emits a settling step from InitialDelay, then an initial-potential
 * step and a final-potential step. Each potential step ends on elapsed time or on a current cutoff
 * at LimitCurrent, and samples through slot 0 only. Step names are numbered from one in the order
 * added: "1STEP" to "3STEP" with the delay, and "1STEP" and "2STEP" without it.
 */
using System;
using System.Collections.Generic;
using CommonLib;
using LantaDor.Sequence.Technique.BAT;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence.Technique.COR
{
    [Serializable]
    public class TechPOT
    {
        //변수 선언 : 초기상태
        public InitialDelay InitialDelay { get; set; }
        public double InitPotential { get; set; }
        public eRefOption InitOption { get; set; }
        public TimeSpan InitDuration { get; set; }
        public TimeSpan InitSamplePeriod { get; set; }
        //변수 선언 : 실험상태
        public double FinalPotential { get; set; }
        public eRefOption FinalOption { get; set; }
        public TimeSpan FinalDuration { get; set; }
        public TimeSpan FinalSamplePeriod { get; set; }

        //변수 선언 : 공용
        public double LimitCurrent { get; set; }
        public int IRangeIndex { get; set; }
        //생성자
        public TechPOT()
        {
            InitialDelay = new InitialDelay();
            InitialDelay.Enable = true;
            // 1 minute 40 seconds, so the settling step is capped at 100 s.
            InitialDelay.Duration = new TimeSpan(0, 1, 40);
            InitialDelay.Stability = 0.001;

            InitPotential = 0;
            InitOption = eRefOption.Eref;
            // 0.1 s × 1000 gives a 100 ms hold at the initial potential. The sample period below
            // works out to 10 ms the same way.
            InitDuration = new TimeSpan(0, 0, 0, 0, (int)(0.1 * 1000));
            InitSamplePeriod = new TimeSpan(0, 0, 0, 0, (int)(0.01 * 1000));

            FinalPotential = 0;
            FinalOption = eRefOption.Eref;
            FinalDuration = new TimeSpan(0, 0, 0, 0, (int)(0.1 * 1000));
            FinalSamplePeriod = new TimeSpan(0, 0, 0, 0, (int)(0.01 * 1000));

            LimitCurrent = 2;
            IRangeIndex = 0;
        }

        public static SchData ConvertToSchData(TechPOT techPOT)
        {
            SchData ret = new SchData();
            ret.Mode = eSchMode.Potentiostat;
            ret.SchStepList = new List<SchStep>();

            SchStep oneScheduleStep;
            CutOffConds cutOff;
            int stepNo = 1;
            // Initial Delay
            if (techPOT.InitialDelay.Enable)
            {
                oneScheduleStep = new SchStep(string.Format("{0}STEP", stepNo));
                // The settling step sets only the control type, with no value or current range. It
                // gets the time cutoff plus an optional dV/dt cutoff.
                oneScheduleStep.Control.Type = eCtrlType.CNDR;

                cutOff = new CutOffConds(false);
                cutOff.And2 = false;
                cutOff.TurnStep = "Next Step";
                cutOff.CutOff1.Type = eCutoffType.StepTime;
                cutOff.CutOff1.Condition = eCondition.MoreThan;
                cutOff.CutOff1.TimeValue = techPOT.InitialDelay.Duration;
                oneScheduleStep.CutOffCondsList.Add(cutOff);

                // Flips a negative threshold in place, which changes the caller's InitialDelay:
                // -0.002 becomes 0.002. A threshold of exactly 0 adds no dV/dt cutoff.
                if (techPOT.InitialDelay.Stability < 0)
                    techPOT.InitialDelay.Stability *= -1;
                if (techPOT.InitialDelay.Stability > 0)
                {
                    cutOff = new CutOffConds(false);
                    cutOff.And2 = false;
                    cutOff.TurnStep = "Next Step";
                    cutOff.CutOff1.Type = eCutoffType.dVdt;
                    cutOff.CutOff1.Condition = eCondition.LessThan;
                    cutOff.CutOff1.Value = techPOT.InitialDelay.Stability;
                    // The dV/dt cutoff uses condition LessThan against Stability, with DeltaT
                    // fixed at 1 s.
                    cutOff.CutOff1.DeltaT = new TimeSpan(0, 0, 1);
                    oneScheduleStep.CutOffCondsList.Add(cutOff);
                }
                ret.SchStepList.Add(oneScheduleStep);
                stepNo++;
            }


            oneScheduleStep = new SchStep(string.Format("{0}STEP", stepNo));
            oneScheduleStep.Control.Type = eCtrlType.Voltage;
            oneScheduleStep.Control.Value = techPOT.InitPotential;
            oneScheduleStep.Control.Option = techPOT.InitOption;
            oneScheduleStep.Control.IRange = techPOT.IRangeIndex;

            cutOff = new CutOffConds(false);
            cutOff.And2 = false;
            cutOff.TurnStep = "Next Step";
            cutOff.CutOff1.Type = eCutoffType.StepTime;
            cutOff.CutOff1.Condition = eCondition.MoreThan;
            cutOff.CutOff1.TimeValue = techPOT.InitDuration;
            oneScheduleStep.CutOffCondsList.Add(cutOff);

            cutOff = new CutOffConds(false);
            cutOff.And2 = false;
            cutOff.TurnStep = "Next Step";
            cutOff.CutOff1.Type = eCutoffType.Current;
            cutOff.CutOff1.Condition = eCondition.MoreThan;
            // Both the InitDuration time cutoff and the current cutoff at LimitCurrent turn to
            // "Next Step", so tripping the current limit here does not end the run.
            cutOff.CutOff1.Value = techPOT.LimitCurrent;
            oneScheduleStep.CutOffCondsList.Add(cutOff);

            // The code indexes five sampling slots, so the step must have at least five. Slot 0 is
            // enabled with the sample period as its TimeValue, and slots 1 to 4 are disabled.
            oneScheduleStep.SampCondList[0].Enable = true;
            oneScheduleStep.SampCondList[0].Condition = eCondition.MoreThan;
            oneScheduleStep.SampCondList[0].TimeValue = techPOT.InitSamplePeriod;

            oneScheduleStep.SampCondList[1].Enable = false;
            oneScheduleStep.SampCondList[2].Enable = false;
            oneScheduleStep.SampCondList[3].Enable = false;
            oneScheduleStep.SampCondList[4].Enable = false;
            ret.SchStepList.Add(oneScheduleStep);
            stepNo++;

            // Main Step
            oneScheduleStep = new SchStep(string.Format("{0}STEP", stepNo));
            // The final step reuses IRangeIndex and LimitCurrent but takes its potential,
            // reference option, duration and sample period from the Final properties.
            oneScheduleStep.Control.Type = eCtrlType.Voltage;
            oneScheduleStep.Control.Value = techPOT.FinalPotential;
            oneScheduleStep.Control.Option = techPOT.FinalOption;
            oneScheduleStep.Control.IRange = techPOT.IRangeIndex;

            cutOff = new CutOffConds(false);
            cutOff.And2 = false;
            cutOff.TurnStep = "Next Step";
            cutOff.CutOff1.Type = eCutoffType.StepTime;
            cutOff.CutOff1.Condition = eCondition.MoreThan;
            cutOff.CutOff1.TimeValue = techPOT.FinalDuration;
            oneScheduleStep.CutOffCondsList.Add(cutOff);

            cutOff = new CutOffConds(false);
            cutOff.And2 = false;
            // Unlike the initial step, tripping the current limit here turns to "End". Reaching
            // FinalDuration still turns to "Next Step", although this is the last step in the
            // list.
            cutOff.TurnStep = "End";
            cutOff.CutOff1.Type = eCutoffType.Current;
            cutOff.CutOff1.Condition = eCondition.MoreThan;
            cutOff.CutOff1.Value = techPOT.LimitCurrent;
            oneScheduleStep.CutOffCondsList.Add(cutOff);

            oneScheduleStep.SampCondList[0].Enable = true;
            oneScheduleStep.SampCondList[0].Condition = eCondition.MoreThan;
            oneScheduleStep.SampCondList[0].TimeValue = techPOT.FinalSamplePeriod;

            oneScheduleStep.SampCondList[1].Enable = false;
            oneScheduleStep.SampCondList[2].Enable = false;
            oneScheduleStep.SampCondList[3].Enable = false;
            oneScheduleStep.SampCondList[4].Enable = false;
            ret.SchStepList.Add(oneScheduleStep);
            return ret;
        }
    }
}
