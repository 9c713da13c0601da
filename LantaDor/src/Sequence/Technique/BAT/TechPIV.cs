/*
 * Holds the settings of a potential-stepping technique and converts them into a cycle-mode
 * schedule. ConvertToSchData emits an optional CNDR rest step, ended by time or by a dV/dt test.
 * It then adds one CSTEPV step that goes from the initial to the final potential in a single
 * segment. That step ends the run at step end or, when enabled, at either current limit. Steps are
 * named from a running counter, so the stepping step is "1STEP" when the delay is off and "2STEP"
 * when it is on.
 */
using System;

using System.Collections.Generic;

using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence.Technique.BAT
{
    [Serializable]
    public class TechPIV
    {
        // initial delay
        public InitialDelay InitialDelay { get; set; }
                
        // init step
        public double InitPotential { get; set; }
        public eRefOption InitOption { get; set; }

        // step
        public double FinalPotential { get; set; }
        public eRefOption FinalOption { get; set; }
        public double ScanRate { get; set; }
        public double StepPotential { get; set; }

        // range
        public bool EnableLimitI { get; set; }
        public double LimitI { get; set; }
        public int IRangeIndex { get; set; }

        public TechPIV()
        {
            this.InitialDelay = new
                InitialDelay();
            this.InitialDelay.Enable = true;
            // The default delay is one minute 40 seconds, with a 0.001 stability threshold.
            this.InitialDelay.Duration = new TimeSpan(0, 1, 40);
            this.InitialDelay.Stability = 0.001;

            this.InitPotential = 0.0;
            this.InitOption = eRefOption.Eoc;

            this.FinalPotential = 0.0;
            this.FinalOption = eRefOption.Eref;

            this.ScanRate = 10.0;   // mV/s

            this.StepPotential = 0.004; // V

            this.EnableLimitI = false;
            this.LimitI = 0.0;
            this.IRangeIndex = 0;
        }

        // 장비가 인식하는 형태로 전압, 전류 및 시간 조건까지 변환해주는 코드
        // time base control, current limit
        public static SchData ConvertToSchData(TechPIV techpiv)
        {
            SchData schData = new SchData();
            schData.Mode = eSchMode.Cycle;
            schData.SchStepList = new List<SchStep>();

            SchStep schStep;
            // start step name index
            int stepIndex = 1;

            // Initial Delay
            if (techpiv.InitialDelay.Enable == true)
            {
                schStep = new SchStep(string.Format("{0}STEP", stepIndex));
                schStep.Control.Type = eCtrlType.CNDR;

                // The time cutoff always gets its own entry, which turns to the next step once
                // Duration passes.
                CutOffConds cutoffCond = new CutOffConds(false);
                cutoffCond.And2 = false;
                cutoffCond.TurnStep = "Next Step";
                cutoffCond.CutOff1.Type = eCutoffType.StepTime;
                cutoffCond.CutOff1.Condition = eCondition.MoreThan;
                cutoffCond.CutOff1.TimeValue = techpiv.InitialDelay.Duration;
                schStep.CutOffCondsList.Add(cutoffCond);

                // A negative Stability is made positive in the caller's object itself, so this
                // call changes its input; for example, -0.001 becomes 0.001. Zero skips the dV/dt
                // entry.
                if (techpiv.InitialDelay.Stability < 0.0)
                {
                    techpiv.InitialDelay.Stability *= -1.0;
                }
                if (techpiv.InitialDelay.Stability > 0.0)
                {
                    // A second, separate entry also turns to the next step: dV/dt below Stability,
                    // measured over a one-second DeltaT.
                    cutoffCond = new CutOffConds(false);
                    cutoffCond.And2 = false;
                    cutoffCond.TurnStep = "Next Step";
                    cutoffCond.CutOff1.Type = eCutoffType.dVdt;
                    cutoffCond.CutOff1.Condition = eCondition.LessThan;
                    cutoffCond.CutOff1.Value = techpiv.InitialDelay.Stability;
                    cutoffCond.CutOff1.DeltaT = new TimeSpan(0, 0, 1);
                    schStep.CutOffCondsList.Add(cutoffCond);
                }

                schData.SchStepList.Add(schStep);
                // Advancing the counter here is what names the stepping step 2STEP after a delay
                // step.
                stepIndex++;
            }

            // PIV Step
            schStep = new SchStep(string.Format("{0}STEP", stepIndex));
            schStep.Control.Type = eCtrlType.CSTEPV;
            
            // Value and Value2 both carry the start potential, Value3 the final one, and Value4
            // the step size (default 0.004 V).
            schStep.Control.Value = techpiv.InitPotential;
            schStep.Control.Value2 = techpiv.InitPotential;
            schStep.Control.Value3 = techpiv.FinalPotential;
            schStep.Control.Value4 = techpiv.StepPotential;
            
            schStep.Control.Option = techpiv.InitOption;
            schStep.Control.Option2 = techpiv.InitOption;
            // Option3 is a byte field, so the final reference option is cast.
            schStep.Control.Option3 = (Byte)techpiv.FinalOption;

            // Abs keeps the scan rate positive; for example, -10 mV/s becomes 10.
            schStep.Control.ScanValue = Math.Abs(techpiv.ScanRate);

            // satisfy with segment 1 in Piv mode
            schStep.Control.Segment = 1;
            schStep.Control.IRange = techpiv.IRangeIndex;


            // set turn condition
            CutOffConds cutOffCond = new CutOffConds(true);
            // This Fixed entry sends control to End once the step finishes.
            cutOffCond.And2 = false;
            cutOffCond.TurnStep = "End";
            cutOffCond.CutOff1.Type = eCutoffType.StepEnd;
            cutOffCond.CutOff1.Condition = eCondition.MoreThan;
            schStep.CutOffCondsList.Add(cutOffCond);


            // enable current limit
            if (techpiv.EnableLimitI == true)
            {
                // Two entries bound the current on both sides by its magnitude, and each ends the
                // run: LimitI = -0.5 gives I > 0.5 and I < -0.5.
                cutOffCond = new CutOffConds(false);
                cutOffCond.And2 = false;
                cutOffCond.TurnStep = "End";
                cutOffCond.CutOff1.Type = eCutoffType.Current;
                cutOffCond.CutOff1.Value = Math.Abs(techpiv.LimitI);
                cutOffCond.CutOff1.Condition = eCondition.MoreThan;
                schStep.CutOffCondsList.Add(cutOffCond);

                cutOffCond = new CutOffConds(false);
                cutOffCond.And2 = false;
                cutOffCond.TurnStep = "End";
                cutOffCond.CutOff1.Type = eCutoffType.Current;
                cutOffCond.CutOff1.Value = Math.Abs(techpiv.LimitI) * -1;
                cutOffCond.CutOff1.Condition = eCondition.LessThan;
                schStep.CutOffCondsList.Add(cutOffCond);
            }

            // sampling off
            schStep.SampCondList[0].Enable = false;
            // The SchStep constructor enabled index 0 (time); with indexes 1 to 4, every sampling
            // trigger ends up disabled.
            schStep.SampCondList[1].Enable = false;
            schStep.SampCondList[2].Enable = false;
            schStep.SampCondList[3].Enable = false;
            schStep.SampCondList[4].Enable = false;

            schData.SchStepList.Add(schStep);

            // Returns one or two steps.
            return schData;
        }
    }
}
