/*
 * Holds the settings of a sweep repeated at several scan rates and converts them into a cycle-mode
 * schedule. ConvertToSchData adds an optional delay step, an optional deposition step and an
 * always-present initial potential step. It then adds one CSTEPV sweep per enabled
 * TechVSVscanItem, in list order, with a CYCLE step between consecutive sweeps. The first sweep
 * starts from the initial potential and later ones from the middle potential; each carries its
 * row's scan rate, cycle-derived segment count and current range. Any sweep ends the run when
 * current exceeds LimitAmp; otherwise each turns to the next step at its end.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence.Technique.BAT
{
    [Serializable]
    public class TechVSCV
    {
        // initial delay
        public InitialDelay InitialDelay { get; set; }

        // 무부하 상태 quiet time second
        public TimeSpan QuietTime { get; set; }

        // pre process of either voltage or amp
        public Deposition Deposition { get; set; }
        
        // step
        public double InitPotential { get; set; }
        public eRefOption InitOption { get; set; }
        
        public double MidPotential { get; set; }
        public eRefOption MidOption { get; set; }

        public double FinalPotential { get; set; }
        public eRefOption FinalOption { get; set; }

        public List<TechVSVscanItem> ScanrateItemList { get; set; }

        public double LimitAmp { get; set; }

        public double StepPotential { get; set; }

        public TechVSCV()
        {
            this.InitialDelay = new
                InitialDelay();
            this.InitialDelay.Enable = true;
            this.InitialDelay.Duration = new TimeSpan(0, 1, 40);
            // The delay defaults to 1 min 40 s with a 0.001 stability threshold.
            this.InitialDelay.Stability = 0.001;

            this.Deposition = new Deposition();
            this.Deposition.Enable = false;
            this.Deposition.Potential = 0.0;
            this.Deposition.Option = eRefOption.Eoc;
            this.Deposition.Duration = new TimeSpan(0, 0, 0);

            this.QuietTime = new TimeSpan(0, 0, 2);

            this.InitPotential = 0.0;
            this.InitOption = eRefOption.Eoc;

            this.MidPotential = 0.0;
            this.MidOption = eRefOption.Eref;

            this.FinalPotential = 0.0;
            this.FinalOption = eRefOption.Eref;

            this.ScanrateItemList = new List<TechVSVscanItem>();
            // Twelve scan-rate rows are created, all at 100 mV/s, one cycle and range 1. Only the
            // first is enabled, so a default schedule has a single sweep.
            for (int i = 0; i < 12; ++i)
            {
                if (i == 0)
                {
                    ScanrateItemList.Add(new TechVSVscanItem(true, 100, 1, 1));
                }
                else
                {
                    ScanrateItemList.Add(new TechVSVscanItem(false, 100, 1, 1));
                }
            }

            this.LimitAmp = 2.0;

            // The step potential defaults to 1 mV and is passed to each sweep in Value4.
            this.StepPotential = 0.001;
        }

        // 장비가 인식하는 형태로 전압, 전류 및 시간 조건까지 변환해주는 코드
        public static SchData ConvertToSchData(TechVSCV techVSVscan)
        {
            SchData schData = new SchData();
            schData.Mode = eSchMode.Cycle;
            schData.SchStepList = new List<SchStep>();

            SchStep schStep;
            // start step name index
            int stepIndex = 1;
            #region step 1. init delay
            // Initial Delay
            if (techVSVscan.InitialDelay.Enable == true)
            {
                schStep = new SchStep(string.Format("{0}STEP", stepIndex));
                schStep.Control.Type = eCtrlType.CNDR;

                // The time cutoff to the next step is always present; a positive Stability adds a
                // separate one-second dV/dt test.
                CutOffConds cutoffCond = new CutOffConds(false);
                cutoffCond.And2 = false;
                cutoffCond.TurnStep = "Next Step";
                cutoffCond.CutOff1.Type = eCutoffType.StepTime;
                cutoffCond.CutOff1.Condition = eCondition.MoreThan;
                cutoffCond.CutOff1.TimeValue = techVSVscan.InitialDelay.Duration;
                schStep.CutOffCondsList.Add(cutoffCond);
                // A negative stability is flipped in the caller's object itself, so -0.001 is
                // stored as 0.001; zero skips the dV/dt entry.
                if (techVSVscan.InitialDelay.Stability < 0.0)
                {
                    techVSVscan.InitialDelay.Stability *= -1.0;
                }
                if (techVSVscan.InitialDelay.Stability > 0.0)
                {
                    cutoffCond = new CutOffConds(false);
                    cutoffCond.And2 = false;
                    cutoffCond.TurnStep = "Next Step";
                    cutoffCond.CutOff1.Type = eCutoffType.dVdt;
                    cutoffCond.CutOff1.Condition = eCondition.LessThan;
                    cutoffCond.CutOff1.Value = techVSVscan.InitialDelay.Stability;
                    cutoffCond.CutOff1.DeltaT = new TimeSpan(0, 0, 1);
                    schStep.CutOffCondsList.Add(cutoffCond);
                }

                schData.SchStepList.Add(schStep);
                stepIndex++;
            }
            #endregion
            #region step 2. deposition
            // Deposition
            if (techVSVscan.Deposition.Enable)
            {
                schStep = new SchStep(string.Format("{0}STEP", stepIndex));
                schStep.Control.Type = eCtrlType.CNDV;
                schStep.Control.Value = techVSVscan.Deposition.Potential;
                schStep.Control.Option = techVSVscan.Deposition.Option;
                // The deposition and initial steps use range index 0 rather than a row's AmpRange.
                schStep.Control.IRange = 0;

                CutOffConds cutOffCond = new CutOffConds(false);
                cutOffCond.And2 = false;
                cutOffCond.TurnStep = "Next Step";
                cutOffCond.CutOff1.Type = eCutoffType.StepTime;
                cutOffCond.CutOff1.Condition = eCondition.MoreThan;
                cutOffCond.CutOff1.TimeValue = techVSVscan.Deposition.Duration;
                schStep.CutOffCondsList.Add(cutOffCond);

                schData.SchStepList.Add(schStep);
                stepIndex++;
            }
            #endregion
            #region step 3. initial potential
            // Initial Potential
            schStep = new SchStep(string.Format("{0}STEP", stepIndex));
            // This step is always added and holds InitPotential for QuietTime. If no scan row is
            // enabled, the schedule ends here, and its Next Step target has no following step,
            // which GetTurnStepIndex resolves to -1.
            schStep.Control.Type = eCtrlType.CNDV;
            schStep.Control.Value = techVSVscan.InitPotential;
            schStep.Control.Option = techVSVscan.InitOption;
            schStep.Control.IRange = 0;

            CutOffConds initCutoffCond = new CutOffConds(false);
            initCutoffCond.And2 = false;   
            initCutoffCond.TurnStep = "Next Step";
            initCutoffCond.CutOff1.Type = eCutoffType.StepTime;
            initCutoffCond.CutOff1.Condition = eCondition.MoreThan;
            initCutoffCond.CutOff1.TimeValue = techVSVscan.QuietTime;
            schStep.CutOffCondsList.Add(initCutoffCond);

            schData.SchStepList.Add(schStep);
            stepIndex++;
            #endregion
            #region 4. multi segment
            // Disabled rows are dropped before numbering, so i counts only enabled rows, in their
            // list order.
            List<TechVSVscanItem> segItem = 
                (from x in techVSVscan.ScanrateItemList
                 where x.Enable == true
                 select x).ToList();

            for(int i = 0; i < segItem.Count; ++i)
            {
                schStep = new SchStep(string.Format("{0}STEP", stepIndex));
                schStep.Control.Type = eCtrlType.CSTEPV;
                
                // Only the first sweep starts from InitPotential and InitOption; later sweeps
                // start from MidPotential with MidOption.
                schStep.Control.Value = i == 0 ?  //0 segment index
                                        techVSVscan.InitPotential : techVSVscan.MidPotential;

                schStep.Control.Option = i == 0 ? //0 segment index
                                        techVSVscan.InitOption : techVSVscan.MidOption;

                schStep.Control.Value2 = techVSVscan.MidPotential;
                schStep.Control.Option2 = techVSVscan.MidOption;

                schStep.Control.Value3 = techVSVscan.FinalPotential;
                schStep.Control.Option3 = (Byte)techVSVscan.FinalOption;

                schStep.Control.Value4 = techVSVscan.StepPotential;
                               
                // The scan rate is copied as given, without the Abs used by the PIV and SCV
                // converters.
                schStep.Control.ScanValue = segItem[i].Scanrate;

                // The first sweep gets Cycle * 2 + 1 segments and later ones Cycle * 2: a first
                // row with Cycle 1 gives 3, and a later row with Cycle 2 gives 4.
                schStep.Control.Segment = i == 0 ? segItem[i].Cycle * 2 + 1 : segItem[i].Cycle * 2;

                // Each sweep uses its own row's current range index.
                schStep.Control.IRange = segItem[i].AmpRange;

                // This entry is not Fixed here, unlike in PIV and SCV. On the last sweep, its Next
                // Step target has no following step.
                CutOffConds cutOffCond = new CutOffConds(false);
                cutOffCond.TurnStep = "Next Step";
                cutOffCond.CutOff1.Type = eCutoffType.StepEnd;
                cutOffCond.And2 = false;
                schStep.CutOffCondsList.Add(cutOffCond);
                
                // Only an upper bound on current, LimitAmp as given, ends the run from any sweep.
                cutOffCond = new CutOffConds(false);
                cutOffCond.TurnStep = "End";		// End Step
                cutOffCond.CutOff1.Type = eCutoffType.Current;
                cutOffCond.CutOff1.Condition = eCondition.MoreThan;
                cutOffCond.CutOff1.Value = techVSVscan.LimitAmp;
                cutOffCond.And2 = false;

                schStep.CutOffCondsList.Add(cutOffCond);

                // sampling off
                schStep.SampCondList[0].Enable = false;
                // Together with index 0, all five sampling triggers are turned off for this sweep.
                schStep.SampCondList[1].Enable = false;
                schStep.SampCondList[2].Enable = false;
                schStep.SampCondList[3].Enable = false;
                schStep.SampCondList[4].Enable = false;

                schData.SchStepList.Add(schStep);
                stepIndex++;

                // A CYCLE step is inserted only between sweeps, never after the last; three
                // enabled rows give sweep, CYCLE, sweep, CYCLE, sweep, which is five steps.
                if(i + 1 < segItem.Count)
                {
                    schStep = new SchStep(string.Format("{0}STEP", stepIndex));
                    schStep.Control.Type = eCtrlType.CYCLE;
                    cutOffCond = new CutOffConds(false);
                    cutOffCond.TurnStep = "Next Step";
                    cutOffCond.CutOff1.Type = eCutoffType.StepEnd;
                    cutOffCond.And2 = false;
                    schStep.CutOffCondsList.Add(cutOffCond);

                    // The CYCLE step also has every sampling trigger disabled and turns to the
                    // next step at its end.
                    schStep.SampCondList[0].Enable = false;
                    schStep.SampCondList[1].Enable = false;
                    schStep.SampCondList[2].Enable = false;
                    schStep.SampCondList[3].Enable = false;
                    schStep.SampCondList[4].Enable = false;

                    schData.SchStepList.Add(schStep);
                    stepIndex++;
                }
            }
            #endregion
            // With the delay on and deposition off, the initial step is 2STEP and the sweeps start
            // at 3STEP.
            return schData;
        }
    }

    [Serializable]
    public class TechVSVscanItem
    {
        public bool Enable { get; set; }
        
        // mV/s
        public double Scanrate { get; set; } 
        public int Cycle { get; set; }

        public int AmpRange { get; set; }

        /// <summary>
        /// The third argument, named segment, is stored in Cycle.
        /// </summary>
        public TechVSVscanItem(bool enable, double scanrate, int segment, int ampRange)
        {
            this.Enable = enable;
            this.Scanrate = scanrate;
            this.Cycle = segment;
            this.AmpRange = ampRange;
        }
    }
}
