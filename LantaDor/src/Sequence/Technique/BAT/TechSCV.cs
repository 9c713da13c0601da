/*
 * Holds the settings of a multi-segment potential sweep and converts them into a cycle-mode
 * schedule of up to four steps. ConvertToSchData appends, in order: an optional CNDR delay step,
 * an optional CNDV deposition step held for its duration, a CNDV step at the initial potential
 * held for QuietTime, and one CSTEPV sweep through initial, middle and final potentials. Each
 * earlier step turns to the next by time. Only the sweep ends the run, at step end or when current
 * exceeds LimitCurrent. A single counter names the steps, so with every option on they are 1STEP
 * to 4STEP.
 */
using System;

using System.Collections.Generic;

using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence.Technique.BAT
{
    [Serializable]
    public class TechSCV
    {
        // initial delay
        public InitialDelay InitialDelay { get; set; }

        // pre process of either voltage or amp
        public Deposition Deposition { get; set; }
        
        // 무부하 상태 quiet time second
        public TimeSpan QuietTime { get; set; }
        
        // step
        public double InitPotential { get; set; }
        public eRefOption InitOption { get; set; }
        
        public double MidPotential { get; set; }
        public eRefOption MidOption { get; set; }

        public double FinalPotential { get; set; }
        public eRefOption FinalOption { get; set; }

        public double ScanRate { get; set; } //mV/s

        public int Segment { get; set; }

        public double SamplePeriod { get; set; }    // second

        public double LimitCurrent { get; set; }    // A

        public int IRangeIndex { get; set; }

        public TechSCV()
        {
            this.InitialDelay = new
                InitialDelay();
            this.InitialDelay.Enable = true;
            // The delay defaults to 1 min 40 s with stability 0.001; deposition starts disabled at
            // 0 V against Eoc.
            this.InitialDelay.Duration = new TimeSpan(0, 1, 40);
            this.InitialDelay.Stability = 0.001;
                
            this.Deposition = new Deposition();
            this.Deposition.Enable = false;
            this.Deposition.Potential = 0.0;
            this.Deposition.Option = eRefOption.Eoc;
            this.Deposition.Duration = new TimeSpan(0, 0, 0);

            // A two-second quiet time holds the initial potential before the sweep starts.
            this.QuietTime = new TimeSpan(0, 0, 2);

            this.InitPotential = 0.0;
            this.InitOption = eRefOption.Eoc;

            this.MidPotential = 0.0;
            this.MidOption = eRefOption.Eref;

            this.FinalPotential = 0.0;
            this.FinalOption = eRefOption.Eref;
            
            this.ScanRate = 100.0;

            this.Segment = 3;

            // The default sample period is 2 ms; the converter passes it in Value4, where the
            // other sweep techniques put a step potential.
            this.SamplePeriod = 0.002;

            this.LimitCurrent = 2.0;
            this.IRangeIndex = 1;
        }


        // 장비가 인식하는 형태로 전압, 전류 및 시간 조건까지 변환해주는 코드
        public static SchData ConvertToSchData(TechSCV techSCV)
        {
            SchData schData = new SchData();
            schData.Mode = eSchMode.Cycle;
            schData.SchStepList = new List<SchStep>();

            SchStep schStep;
            // start step name index
            int stepIndex = 1;

            // Initial Delay
            if (techSCV.InitialDelay.Enable == true)
            {
                schStep = new SchStep(string.Format("{0}STEP", stepIndex));
                schStep.Control.Type = eCtrlType.CNDR;

                // Duration alone always turns to the next step; a positive Stability adds a
                // separate dV/dt test over one second.
                CutOffConds cutoffCond = new CutOffConds(false);
                cutoffCond.And2 = false;
                cutoffCond.TurnStep = "Next Step";
                cutoffCond.CutOff1.Type = eCutoffType.StepTime;
                cutoffCond.CutOff1.Condition = eCondition.MoreThan;
                cutoffCond.CutOff1.TimeValue = techSCV.InitialDelay.Duration;
                schStep.CutOffCondsList.Add(cutoffCond);
                // The sign flip writes back into the caller's InitialDelay, so -0.002 is stored as
                // 0.002; zero adds no dV/dt entry.
                if (techSCV.InitialDelay.Stability < 0.0)
                {
                    techSCV.InitialDelay.Stability *= -1.0;
                }
                if (techSCV.InitialDelay.Stability > 0.0)
                {
                    cutoffCond = new CutOffConds(false);
                    cutoffCond.And2 = false;
                    cutoffCond.TurnStep = "Next Step";
                    cutoffCond.CutOff1.Type = eCutoffType.dVdt;
                    cutoffCond.CutOff1.Condition = eCondition.LessThan;
                    cutoffCond.CutOff1.Value = techSCV.InitialDelay.Stability;
                    cutoffCond.CutOff1.DeltaT = new TimeSpan(0, 0, 1);
                    schStep.CutOffCondsList.Add(cutoffCond);
                }

                schData.SchStepList.Add(schStep);
                stepIndex++;
            }

            // Deposition
            if (techSCV.Deposition.Enable)
            {
                // Deposition holds Deposition.Potential against its own reference option for
                // Duration before moving on, using the same current range index as the sweep.
                schStep = new SchStep(string.Format("{0}STEP", stepIndex));
                schStep.Control.Type = eCtrlType.CNDV;
                
                schStep.Control.Value = techSCV.Deposition.Potential;                
                schStep.Control.Option = techSCV.Deposition.Option;
                schStep.Control.IRange = techSCV.IRangeIndex;

                CutOffConds depositionCutOffCond = new CutOffConds(false);
                depositionCutOffCond.And2 = false;
                depositionCutOffCond.TurnStep = "Next Step";
                depositionCutOffCond.CutOff1.Type = eCutoffType.StepTime;
                depositionCutOffCond.CutOff1.Condition = eCondition.MoreThan;
                depositionCutOffCond.CutOff1.TimeValue = techSCV.Deposition.Duration;
                schStep.CutOffCondsList.Add(depositionCutOffCond);

                schData.SchStepList.Add(schStep);
                stepIndex++;
            }

            // Initial Potential
            schStep = new SchStep(string.Format("{0}STEP", stepIndex));
            // The initial potential step is always added; it holds InitPotential for QuietTime so
            // the sweep starts from that level.
            schStep.Control.Type = eCtrlType.CNDV;
            
            schStep.Control.Value = techSCV.InitPotential;
            schStep.Control.Option = techSCV.InitOption;
            schStep.Control.IRange = techSCV.IRangeIndex;

            CutOffConds initCutoffCond = new CutOffConds(false);
            initCutoffCond.And2 = false;
            initCutoffCond.TurnStep = "Next Step";
            initCutoffCond.CutOff1.Type = eCutoffType.StepTime;
            initCutoffCond.CutOff1.Condition = eCondition.MoreThan;
            initCutoffCond.CutOff1.TimeValue = techSCV.QuietTime;
            schStep.CutOffCondsList.Add(initCutoffCond);

            schData.SchStepList.Add(schStep);
            // This increment gives the sweep the following name, for example 3STEP when only the
            // delay is enabled.
            stepIndex++;

            // Segment 1, 2
            schStep = new SchStep(string.Format("{0}STEP", stepIndex));
            schStep.Control.Type = eCtrlType.CSTEPV;

            // Start, middle and final potentials go in Value, Value2 and Value3 with matching
            // options, while Value4 carries SamplePeriod.
            schStep.Control.Value = techSCV.InitPotential;
            schStep.Control.Value2 = techSCV.MidPotential;
            schStep.Control.Value3 = techSCV.FinalPotential;
            schStep.Control.Value4 = techSCV.SamplePeriod;

            schStep.Control.Option = techSCV.InitOption;
            schStep.Control.Option2 = techSCV.MidOption;
            // The cast is needed because Option3 is a byte.
            schStep.Control.Option3 = (Byte)techSCV.FinalOption;

            // Abs turns a negative scan rate such as -100 into 100.
            schStep.Control.ScanValue = Math.Abs(techSCV.ScanRate);
            // The segment count comes from the settings unchanged (default 3).
            schStep.Control.Segment = techSCV.Segment;

            schStep.Control.IRange = techSCV.IRangeIndex;

            // This Fixed StepEnd entry sends control to End once all segments are done.
            CutOffConds cutOffCond = new CutOffConds(true);
            cutOffCond.And2 = false;
            cutOffCond.TurnStep = "End";
            cutOffCond.CutOff1.Type = eCutoffType.StepEnd;
            cutOffCond.CutOff1.Condition = eCondition.MoreThan;
            schStep.CutOffCondsList.Add(cutOffCond);

            // Only one current entry is added: current above LimitCurrent as given, with no Abs
            // and no negative bound.
            cutOffCond = new CutOffConds(false);
            cutOffCond.And2 = false;
            cutOffCond.TurnStep = "End";
            cutOffCond.CutOff1.Type = eCutoffType.Current;
            cutOffCond.CutOff1.Condition = eCondition.MoreThan;
            cutOffCond.CutOff1.Value = techSCV.LimitCurrent;
            schStep.CutOffCondsList.Add(cutOffCond);

            // sampling off
            schStep.SampCondList[0].Enable = false;
            // Together with index 0, this turns off all five sampling triggers that the SchStep
            // constructor created.
            schStep.SampCondList[1].Enable = false;
            schStep.SampCondList[2].Enable = false;
            schStep.SampCondList[3].Enable = false;
            schStep.SampCondList[4].Enable = false;

            schData.SchStepList.Add(schStep);

            // Returns between two and four steps, depending on the delay and deposition flags.
            return schData;
        }
    }
}
