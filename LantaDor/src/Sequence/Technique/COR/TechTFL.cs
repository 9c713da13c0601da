/*
 * Describes a potential sweep between two reference-relative potentials and converts it into a
 * potentiostat schedule. It first emits the same optional settling step used by the hold
 * technique. It then emits one scanning step carrying the start and end potentials, the sample
 * period and the scan rate. That step turns to "End" when it finishes and has no sampling
 * condition enabled.
 */
using System;
using System.Collections.Generic;
using CommonLib;
using LantaDor.Sequence.Technique.BAT;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence.Technique.COR
{
    [Serializable]
    public class TechTFL
    {
        public InitialDelay InitialDelay { get; set; }
        public double InitPotential { get; set; }
        public eRefOption InitOption { get; set; }

        public double FinalPotential { get; set; }
        public eRefOption FinalOption { get; set; }

        public double ScanRate { get; set; }
        public double SamplePeriod { get; set; }
        public int IRangeIndex { get; set; }
        //생성자
        public TechTFL()
        {
            InitialDelay = new InitialDelay();
            InitialDelay.Enable = true;
            InitialDelay.Duration = new TimeSpan(0, 1, 40);
            InitialDelay.Stability = 0.001;

            // By default the sweep runs from -0.25 to 0.25 against the Eoc reference at ScanRate
            // 1. SamplePeriod is 0.002, a plain double rather than a TimeSpan.
            InitPotential = -0.25;
            InitOption = eRefOption.Eoc;
            FinalPotential = 0.25;
            FinalOption = eRefOption.Eoc;

            ScanRate = 1;
            SamplePeriod = 0.002;
            IRangeIndex = 0;
        }

        public static SchData ConvertToSchData(TechTFL techTfl)
        {
            SchData ret = new SchData();
            ret.Mode = eSchMode.Potentiostat;
            ret.SchStepList = new List<SchStep>();

            SchStep oneScheduleStep;
            CutOffConds cutOff;
            int stepNo = 1;
            // Initial Delay
            if (techTfl.InitialDelay.Enable)
            {
                oneScheduleStep = new SchStep(string.Format("{0}STEP", stepNo));
                oneScheduleStep.Control.Type = eCtrlType.CNDR;

                cutOff = new CutOffConds(false);
                cutOff.And2 = false;
                cutOff.TurnStep = "Next Step";
                cutOff.CutOff1.Type = eCutoffType.StepTime;
                cutOff.CutOff1.Condition = eCondition.MoreThan;
                cutOff.CutOff1.TimeValue = techTfl.InitialDelay.Duration;
                oneScheduleStep.CutOffCondsList.Add(cutOff);

                // Same in-place sign flip as the hold technique: a negative Stability on the
                // caller's object is made positive, and zero skips the dV/dt cutoff.
                if (techTfl.InitialDelay.Stability < 0) techTfl.InitialDelay.Stability *= -1;
                if (techTfl.InitialDelay.Stability > 0)
                {
                    cutOff = new CutOffConds(false);
                    cutOff.And2 = false;
                    cutOff.TurnStep = "Next Step";
                    cutOff.CutOff1.Type = eCutoffType.dVdt;
                    cutOff.CutOff1.Condition = eCondition.LessThan;
                    cutOff.CutOff1.Value = techTfl.InitialDelay.Stability;
                    cutOff.CutOff1.DeltaT = new TimeSpan(0, 0, 1);
                    oneScheduleStep.CutOffCondsList.Add(cutOff);
                }
                ret.SchStepList.Add(oneScheduleStep);
                stepNo++;
            }

            oneScheduleStep = new SchStep(string.Format("{0}STEP", stepNo));
            oneScheduleStep.Control.Type = eCtrlType.CSTEPV;
            oneScheduleStep.Control.Value = techTfl.InitPotential;
            // Value and Value2 both carry the start potential and Value3 carries the end
            // potential. Option3 takes the final reference cast to byte, while Option and Option2
            // take the initial enum directly.
            oneScheduleStep.Control.Value2 = techTfl.InitPotential;
            oneScheduleStep.Control.Value3 = techTfl.FinalPotential;
            oneScheduleStep.Control.Value4 = techTfl.SamplePeriod;
            oneScheduleStep.Control.Option = techTfl.InitOption;
            oneScheduleStep.Control.Option2 = techTfl.InitOption;
            oneScheduleStep.Control.Option3 = (byte)techTfl.FinalOption;
            // Only the magnitude of the rate is stored, so -5 and 5 produce the same ScanValue.
            oneScheduleStep.Control.ScanValue = Math.Abs(techTfl.ScanRate);
            oneScheduleStep.Control.Segment = 1;
            oneScheduleStep.Control.IRange = techTfl.IRangeIndex;

            // Segment is fixed at 1, and the single cutoff is StepEnd turning to "End", so the
            // schedule ends when this scan step completes.
            cutOff = new CutOffConds(true);
            cutOff.And2 = false;
            cutOff.TurnStep = "End";
            cutOff.CutOff1.Type = eCutoffType.StepEnd;
            cutOff.CutOff1.Condition = eCondition.MoreThan;
            oneScheduleStep.CutOffCondsList.Add(cutOff);

            // All five sampling slots are disabled, so SamplePeriod reaches this step only through
            // Control.Value4.
            oneScheduleStep.SampCondList[0].Enable = false;
            oneScheduleStep.SampCondList[1].Enable = false;
            oneScheduleStep.SampCondList[2].Enable = false;
            oneScheduleStep.SampCondList[3].Enable = false;
            oneScheduleStep.SampCondList[4].Enable = false;
            ret.SchStepList.Add(oneScheduleStep);
            return ret;
        }
    }
}
