/*
 * Holds the settings of a cyclic voltammetry run and turns them into a potentiostat schedule. The
 * constructor fills in working defaults. The static ConvertToSchData reads a populated instance
 * and emits ordered steps: an optional rest, an optional deposition hold, a conditioning hold at
 * the initial potential for the quiet time, and a single voltage-scan step that ends the schedule.
 * Steps are named from a running counter, so the names stay consecutive whichever optional steps
 * are skipped. When the rest step is enabled, the conversion also rewrites a negative
 * InitialDelay.Stability on the passed object.
 */
using System;
using WbcsData;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence.Technique.BAT
{
    #region Class
    /// <summary>
    /// Cyclic Voltammetry
    /// </summary>
    [System.Serializable]
    public class TechCV
    {
        #region Prop
        /// <summary>
        /// Initial Delay
        /// </summary>
        public InitialDelay InitialDelay { get; set; }
        /// <summary>
        /// Deposition
        /// </summary>
        public Deposition Deposition { get; set; }
        /// <summary>
        /// Quiet Time (hh:mm:ss.sss or sec)
        /// </summary>
        public System.TimeSpan QuietTime { get; set; }

        /// <summary>
        /// Initial Potential (V)
        /// </summary>
        public double InitPotential { get; set; }
        /// <summary>
        /// Relative Reference Potential of Initial Potential
        /// </summary>
        public eRefOption InitOption { get; set; }

        /// <summary>
        /// Mid-Potential (V)
        /// </summary>
        public double MidPotential { get; set; }
        /// <summary>
        /// Relative Reference Potential of Mid Potential
        /// </summary>
        public eRefOption MidOption { get; set; }

        /// <summary>
        /// Final Potential
        /// </summary>
        public double FinalPotential { get; set; }
        /// <summary>
        /// Relative Reference Potential of Final Potential
        /// </summary>
        public eRefOption FinalOption { get; set; }

        /// <summary>
        /// Scan Rate (mV/sec)
        /// </summary>
        public double ScanRate { get; set; }
        /// <summary>
        /// Segment
        /// </summary>
        public int Segment { get; set; }

        /// <summary>
        /// Sample Period(sec)
        /// </summary>
        public double SamplePeriod { get; set; }

        /// <summary>
        /// Abort Current (A)
        /// </summary>
        public double LimitCurrent { get; set; }

        /// <summary>
        /// Current Range
        /// </summary>
        public int IRangeIndex { get; set; }
        #endregion

        #region ctor
        /// <summary>
        /// Defaults let a new instance convert without further setup. They are a 100 s rest
        /// (TimeSpan(0, 1, 40) is 0 h 1 min 40 s) with a 0.001 stability, deposition off and a 2 s
        /// quiet time. All three potentials are 0, the initial one relative to Eoc and the others
        /// to Eref. The scan rate is 100 over 3 segments, with a 0.001 sample period, a limit
        /// current of 2 and current range index 1.
        /// </summary>
        public TechCV()
        {
            this.InitialDelay = new InitialDelay();
            this.InitialDelay.Enable = true;
            this.InitialDelay.Duration = new System.TimeSpan(0, 1, 40);
            this.InitialDelay.Stability = 0.001;

            this.Deposition = new Deposition();
            this.Deposition.Enable = false;
            this.Deposition.Potential = 0;
            this.Deposition.Option = eRefOption.Eoc;
            this.Deposition.Duration = new System.TimeSpan(0, 0, 0);

            this.QuietTime = new TimeSpan(0, 0, 2);

            this.InitPotential = 0;
            this.InitOption = eRefOption.Eoc;

            this.MidPotential = 0;
            this.MidOption = eRefOption.Eref;

            this.FinalPotential = 0;
            this.FinalOption = eRefOption.Eref;

            this.ScanRate = 100;
            this.Segment = 3;

            this.SamplePeriod = 0.001;

            this.LimitCurrent = 2;

            this.IRangeIndex = 1;
        }
        #endregion

        #region ConvertToSchData
        /// <summary>
        /// Builds the steps in order and returns the schedule. InitialDelay and Deposition are
        /// dereferenced directly, so both must be non-null, as the constructor leaves them.
        /// </summary>
        public static SchData ConvertToSchData(TechCV techCV)
        {
            SchData schdata = new SchData();
            schdata.Mode = eSchMode.Potentiostat;
            schdata.SchStepList = new System.Collections.Generic.List<SchStep>();
            // Used only for step names such as "1STEP". It advances after each added step, so with
            // both optional steps disabled the conditioning step is "1STEP" and the scan is
            // "2STEP".
            int stepno = 1;

            SchStep step;
            CutOffConds cutoff;

            #region Initial Delay
            if (techCV.InitialDelay.Enable)
            {
                step = new SchStep(stepno.ToString() + "STEP");
                step.Control.Type = eCtrlType.CNDR;

                cutoff = new CutOffConds(false);
                cutoff.And2 = false;
                cutoff.TurnStep = "Next Step";
                cutoff.CutOff1.Type = eCutoffType.StepTime;
                cutoff.CutOff1.Condition = eCondition.MoreThan;
                cutoff.CutOff1.TimeValue = techCV.InitialDelay.Duration;
                step.CutOffCondsList.Add(cutoff);
                // A negative stability is made positive in place on the caller's object. A
                // stability of exactly 0 adds no dV/dt cutoff, leaving the rest step to end on
                // time alone.
                if (techCV.InitialDelay.Stability < 0)
                {
                    techCV.InitialDelay.Stability *= (-1.0);
                }
                if (techCV.InitialDelay.Stability > 0)
                {
                    cutoff = new CutOffConds(false);
                    cutoff.And2 = false;
                    cutoff.TurnStep = "Next Step";
                    // A separate cutoff entry, also aimed at "Next Step": dV/dt below the
                    // stability value, measured over a 1 s window.
                    cutoff.CutOff1.Type = eCutoffType.dVdt;
                    cutoff.CutOff1.Condition = eCondition.LessThan;
                    cutoff.CutOff1.Value = techCV.InitialDelay.Stability;
                    cutoff.CutOff1.DeltaT = new TimeSpan(0, 0, 1);
                    step.CutOffCondsList.Add(cutoff);
                }
                schdata.SchStepList.Add(step);
                stepno++;
            }
            #endregion

            #region Deposition
            if (techCV.Deposition.Enable)
            {
                step = new SchStep(stepno.ToString() + "STEP");
                step.Control.Type = eCtrlType.CNDV;
                step.Control.Value = techCV.Deposition.Potential;
                step.Control.Option = techCV.Deposition.Option;
                step.Control.IRange = techCV.IRangeIndex;

                cutoff = new CutOffConds(false);
                cutoff.And2 = false;
                cutoff.TurnStep = "Next Step";
                cutoff.CutOff1.Type = eCutoffType.StepTime;
                cutoff.CutOff1.Condition = eCondition.MoreThan;
                cutoff.CutOff1.TimeValue = techCV.Deposition.Duration;
                step.CutOffCondsList.Add(cutoff);

                schdata.SchStepList.Add(step);
                stepno++;
            }
            #endregion

            #region Conditioning
            // Always added. It holds the same potential and reference option the scan step starts
            // from, for QuietTime, using the shared current range.
            step = new SchStep(stepno.ToString() + "STEP");
            step.Control.Type = eCtrlType.CNDV;
            step.Control.Value = techCV.InitPotential;
            step.Control.Option = techCV.InitOption;
            step.Control.IRange = techCV.IRangeIndex;

            cutoff = new CutOffConds(false);
            cutoff.And2 = false;
            cutoff.TurnStep = "Next Step";
            cutoff.CutOff1.Type = eCutoffType.StepTime;
            cutoff.CutOff1.Condition = eCondition.MoreThan;
            cutoff.CutOff1.TimeValue = techCV.QuietTime;
            step.CutOffCondsList.Add(cutoff);

            schdata.SchStepList.Add(step);
            stepno++;
            #endregion

            #region CV Scan
            // Carries all three potentials with their options, the scan rate, segment count and
            // current range. stepno is not advanced afterwards because this is the last step.
            step = new SchStep(stepno.ToString() + "STEP");
            step.Control.Type = eCtrlType.VSCAN;
            step.Control.Value = techCV.InitPotential;
            step.Control.Option = techCV.InitOption;

            step.Control.Value2 = techCV.MidPotential;
            step.Control.Option2 = techCV.MidOption;

            step.Control.Value3 = techCV.FinalPotential;
            // Option3 receives the reference option's underlying value cast to byte, whereas
            // Option and Option2 take the enum itself.
            step.Control.Option3 = (byte)techCV.FinalOption;

            step.Control.ScanValue = techCV.ScanRate;
            step.Control.Segment = techCV.Segment;
            step.Control.IRange = techCV.IRangeIndex;

            cutoff = new CutOffConds(false);
            // Two cutoffs, both turning to "End": the step finishing on its own, or a current
            // above LimitCurrent.
            cutoff.TurnStep = "End";
            cutoff.CutOff1.Type = eCutoffType.StepEnd;
            cutoff.And2 = false;
            step.CutOffCondsList.Add(cutoff);

            cutoff = new CutOffConds(false);
            cutoff.And2 = false;
            cutoff.TurnStep = "End";
            cutoff.CutOff1.Type = eCutoffType.Current;
            cutoff.CutOff1.Condition = eCondition.MoreThan;
            cutoff.CutOff1.Value = techCV.LimitCurrent;
            step.CutOffCondsList.Add(cutoff);

            step.SampCondList[0].Enable = true;
            step.SampCondList[0].Condition = eCondition.MoreThan;
            step.SampCondList[0].Type = eSampType.Time;
            // Interval in ticks (1e7 per second) is SamplePeriod divided by ScanRate/1000. With
            // defaults, 0.001 / 0.1 = 0.01, times 1e7 gives 100000 ticks, a 10 ms interval. Only
            // slot 0 is enabled; slots 1 to 4 are written too, so SampCondList must hold at least
            // five entries.
            step.SampCondList[0].TimeValue = new TimeSpan((long)((techCV.SamplePeriod / (techCV.ScanRate / 1000.0)) * (1.0E+07)));
            step.SampCondList[1].Enable = false;
            step.SampCondList[2].Enable = false;
            step.SampCondList[3].Enable = false;
            step.SampCondList[4].Enable = false;

            schdata.SchStepList.Add(step);
            #endregion
            return schdata;
        }
        #endregion
    }

    #endregion
}
