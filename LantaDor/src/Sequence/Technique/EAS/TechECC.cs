/*
 * Carries the same settings as TechECA and converts them into a potentiostat schedule of the same
 * shape. The one difference is that the final potential step is appended unconditionally, even
 * when FinalDuration is zero. The constructor sets defaults identical to TechECA's.
 * ConvertToSchData then walks the settings in a fixed order: optional rest, optional deposition,
 * quiet-time hold, initial, middle and final steps. Each added step takes the next number in its
 * name, so disabled optional steps renumber the rest. Because a negative stability is flipped in
 * place, converting can change the object that was passed in.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LantaDor.Sequence.Technique.EAS
{
    [Serializable()]
    public class TechECC
    {
        /// <summary>
        /// Rest-step settings; the conversion reads Enable, Duration and Stability, where Stability
        /// drives an optional dV/dt cutoff.
        /// </summary>
        public BAT.InitialDelay InitialDelay { get; set; }
        /// <summary>
        /// Deposition settings; the conversion reads Enable, Potential, Option and Duration to
        /// build a constant-potential step.
        /// </summary>
        public BAT.Deposition Deposition { get; set; }
        /// <summary>
        /// Duration of the CNDV hold at InitPotential that precedes the initial step in every
        /// schedule; defaults to 2 s.
        /// </summary>
        public TimeSpan QuietTime { get; set; }

        /// <summary>
        /// Control value for both the quiet-time hold and the initial voltage step, read against
        /// InitOption.
        /// </summary>
        public double InitPotential { get; set; }
        public eRefOption InitOption { get; set; }
        public TimeSpan InitDuration { get; set; }
        /// <summary>
        /// Goes into sampling condition 0 of the initial step with a MoreThan comparison; defaults
        /// to zero.
        /// </summary>
        public TimeSpan InitSamplePeriod { get; set; }

        public double MidPotential { get; set; }
        public eRefOption MidOption { get; set; }
        public TimeSpan MidDuration { get; set; }
        public TimeSpan MidSamplePeriod { get; set; }

        public double FinalPotential { get; set; }
        public eRefOption FinalOption { get; set; }
        /// <summary>
        /// Always becomes the final step's time cutoff, including when it is zero.
        /// </summary>
        public TimeSpan FinalDuration { get; set; }
        public TimeSpan FinalSamplePeriod { get; set; }

        /// <summary>
        /// Copied as the MoreThan current cutoff on the initial, middle and final steps; defaults
        /// to 2.
        /// </summary>
        public double LimitCurrent { get; set; }

        /// <summary>
        /// Written to Control.IRange on the deposition, quiet-time and three potential steps, but
        /// not on the rest step.
        /// </summary>
        public int IRangeIndex { get; set; }


        /// <summary>
        /// Instantiates the two nested settings objects, which the conversion dereferences without
        /// checks. The defaults match TechECA: rest on for 100 s with 0.001 stability, deposition
        /// off, 2 s quiet time, and 250 ms steps at 0 V against Eref.
        /// </summary>
        public TechECC()
        {
            InitialDelay = new BAT.InitialDelay();
            InitialDelay.Enable = true;
            // Hours, minutes, seconds: 0, 1, 40 gives a 100 s rest-step time limit.
            InitialDelay.Duration = new TimeSpan(0, 1, 40);
            InitialDelay.Stability = 0.001;

            Deposition = new BAT.Deposition();
            Deposition.Enable = false;
            Deposition.Potential = 0;
            Deposition.Option = eRefOption.Eoc;
            Deposition.Duration = new TimeSpan(0, 0, 0);

            QuietTime = new TimeSpan(0, 0, 2);

            InitPotential = 0;
            InitOption = eRefOption.Eref;
            InitDuration = new TimeSpan(0, 0, 0, 0, 250);
            InitSamplePeriod = new TimeSpan(0, 0, 0, 0, 0);

            MidPotential = 0;
            MidOption = eRefOption.Eref;
            MidDuration = new TimeSpan(0, 0, 0, 0, 250);
            MidSamplePeriod = new TimeSpan(0, 0, 0, 0, 0);

            FinalPotential = 0;
            FinalOption = eRefOption.Eref;
            FinalDuration = new TimeSpan(0, 0, 0, 0, 250);
            FinalSamplePeriod = new TimeSpan(0, 0, 0, 0, 0);

            LimitCurrent = 2;

            IRangeIndex = 1;
        }

        /// <summary>
        /// Returns a new SchData whose step list follows run order. techECC, InitialDelay and
        /// Deposition must be non-null. With the defaults it yields five steps, 1STEP to 5STEP.
        /// Enabling deposition makes six, with the deposition step as 2STEP and the rest shifted by
        /// one.
        /// </summary>
        public static Schedule.SchData ConvertToSchData(TechECC techECC)
        {
            Schedule.SchData data = new Schedule.SchData();
            data.Mode = eSchMode.Potentiostat;
            data.SchStepList = new List<Sequence.Schedule.SchStep>();
            // Step counter used only to build the names; it advances after each appended step
            // except the last.
            int no = 1;

            if (techECC.InitialDelay.Enable)
            {
                Schedule.SchStep step = new Schedule.SchStep(string.Format("{0}STEP", no));
                // The rest step carries only its control type; it gets no value, reference option
                // or current range.
                step.Control.Type = eCtrlType.CNDR;
                Schedule.CutOffConds cnds = new Schedule.CutOffConds(false);
                cnds.And2 = false;
                cnds.TurnStep = "Next Step";
                cnds.CutOff1.Type = eCutoffType.StepTime;
                cnds.CutOff1.Condition = Sequence.eCondition.MoreThan;
                cnds.CutOff1.TimeValue = techECC.InitialDelay.Duration;
                step.CutOffCondsList.Add(cnds);
                // Stores the magnitude back on techECC.InitialDelay, so -0.005 becomes 0.005 both
                // in the cutoff and on the caller's object.
                if (techECC.InitialDelay.Stability < 0)
                {
                    techECC.InitialDelay.Stability *= -1;
                }
                // Skipped when stability is zero; the rest step then ends only on its Duration.
                if (techECC.InitialDelay.Stability > 0)
                {
                    // Separate condition entry: dV/dt below the stability value over a 1 s window
                    // also advances to the next step.
                    cnds = new Schedule.CutOffConds(false);
                    cnds.And2 = false;
                    cnds.TurnStep = "Next Step";
                    cnds.CutOff1.Type = eCutoffType.dVdt;
                    cnds.CutOff1.Condition = Sequence.eCondition.LessThan;
                    cnds.CutOff1.Value = techECC.InitialDelay.Stability;
                    cnds.CutOff1.DeltaT = new TimeSpan(0, 0, 1);
                    step.CutOffCondsList.Add(cnds);
                }
                data.SchStepList.Add(step);
                no++;
            }
            if (techECC.Deposition.Enable)
            {
                // Constant-potential deposition step, added whenever Enable is true, even with the
                // default zero duration.
                Schedule.SchStep step = new Schedule.SchStep(string.Format("{0}STEP", no));
                step.Control.Type = eCtrlType.CNDV;
                step.Control.Value = techECC.Deposition.Potential;
                step.Control.Option = techECC.Deposition.Option;
                step.Control.IRange = techECC.IRangeIndex;

                Schedule.CutOffConds cnds = new Schedule.CutOffConds(false);
                cnds.And2 = false;
                cnds.TurnStep = "Next Step";
                cnds.CutOff1.Type = eCutoffType.StepTime;
                cnds.CutOff1.Condition = Sequence.eCondition.MoreThan;
                cnds.CutOff1.TimeValue = techECC.Deposition.Duration;
                step.CutOffCondsList.Add(cnds);
                data.SchStepList.Add(step);
                no++;
            }

            {
                // Unconditional CNDV hold at the initial potential and reference for QuietTime; it
                // has no current cutoff and sets no sampling condition.
                Schedule.SchStep step = new Schedule.SchStep(string.Format("{0}STEP", no));
                step.Control.Type = eCtrlType.CNDV;
                step.Control.Value = techECC.InitPotential;
                step.Control.Option = techECC.InitOption;
                step.Control.IRange = techECC.IRangeIndex;

                Schedule.CutOffConds cnds = new Schedule.CutOffConds(false);
                cnds.And2 = false;
                cnds.TurnStep = "Next Step";
                cnds.CutOff1.Type = eCutoffType.StepTime;
                cnds.CutOff1.Condition = Sequence.eCondition.MoreThan;
                cnds.CutOff1.TimeValue = techECC.QuietTime;
                step.CutOffCondsList.Add(cnds);
                data.SchStepList.Add(step);
                no++;
            }
            {
                Schedule.SchStep step = new Schedule.SchStep(string.Format("{0}STEP", no));
                // Initial step under Voltage control at the same potential the quiet hold used.
                step.Control.Type = eCtrlType.Voltage;
                step.Control.Value = techECC.InitPotential;
                step.Control.Option = techECC.InitOption;
                step.Control.IRange = techECC.IRangeIndex;

                Schedule.CutOffConds cnds = new Schedule.CutOffConds(false);
                cnds.And2 = false;
                cnds.TurnStep = "Next Step";
                cnds.CutOff1.Type = eCutoffType.StepTime;
                cnds.CutOff1.Condition = Sequence.eCondition.MoreThan;
                cnds.CutOff1.TimeValue = techECC.InitDuration;
                step.CutOffCondsList.Add(cnds);

                // The current limit here goes to Next Step, so the run continues even when the
                // current passes LimitCurrent.
                cnds = new Schedule.CutOffConds(false);
                cnds.And2 = false;
                cnds.TurnStep = "Next Step";
                cnds.CutOff1.Type = eCutoffType.Current;
                cnds.CutOff1.Condition = Sequence.eCondition.MoreThan;
                cnds.CutOff1.Value = techECC.LimitCurrent;
                step.CutOffCondsList.Add(cnds);

                // Sampling condition 0 is turned on with InitSamplePeriod, and conditions 1 to 4
                // are turned off. This indexing requires SchStep to supply at least five sampling
                // conditions.
                step.SampCondList[0].Enable = true;
                step.SampCondList[0].Condition = Sequence.eCondition.MoreThan;
                step.SampCondList[0].TimeValue = techECC.InitSamplePeriod;

                step.SampCondList[1].Enable = false;
                step.SampCondList[2].Enable = false;
                step.SampCondList[3].Enable = false;
                step.SampCondList[4].Enable = false;
                data.SchStepList.Add(step);
                no++;
            }
            {
                // The middle step repeats the initial step's layout using the Mid potential,
                // reference, duration and sample period.
                Schedule.SchStep step = new Schedule.SchStep(string.Format("{0}STEP", no));
                step.Control.Type = eCtrlType.Voltage;
                step.Control.Value = techECC.MidPotential;
                step.Control.Option = techECC.MidOption;
                step.Control.IRange = techECC.IRangeIndex;

                Schedule.CutOffConds cnds = new Schedule.CutOffConds(false);
                cnds.And2 = false;
                cnds.TurnStep = "Next Step";
                cnds.CutOff1.Type = eCutoffType.StepTime;
                cnds.CutOff1.Condition = Sequence.eCondition.MoreThan;
                cnds.CutOff1.TimeValue = techECC.MidDuration;
                step.CutOffCondsList.Add(cnds);

                cnds = new Schedule.CutOffConds(false);
                cnds.And2 = false;
                cnds.TurnStep = "Next Step";
                cnds.CutOff1.Type = eCutoffType.Current;
                cnds.CutOff1.Condition = Sequence.eCondition.MoreThan;
                cnds.CutOff1.Value = techECC.LimitCurrent;
                step.CutOffCondsList.Add(cnds);

                step.SampCondList[0].Enable = true;
                step.SampCondList[0].Condition = Sequence.eCondition.MoreThan;
                step.SampCondList[0].TimeValue = techECC.MidSamplePeriod;

                step.SampCondList[1].Enable = false;
                step.SampCondList[2].Enable = false;
                step.SampCondList[3].Enable = false;
                step.SampCondList[4].Enable = false;
                data.SchStepList.Add(step);
                no++;
            }
            {
                // Appended with no duration check, unlike TechECA, so a zero FinalDuration still
                // yields a final step with a zero time cutoff.
                Schedule.SchStep step = new Schedule.SchStep(string.Format("{0}STEP", no));
                step.Control.Type = eCtrlType.Voltage;
                step.Control.Value = techECC.FinalPotential;
                step.Control.Option = techECC.FinalOption;
                step.Control.IRange = techECC.IRangeIndex;

                Schedule.CutOffConds cnds = new Schedule.CutOffConds(false);
                cnds.And2 = false;
                cnds.TurnStep = "Next Step";
                cnds.CutOff1.Type = eCutoffType.StepTime;
                cnds.CutOff1.Condition = Sequence.eCondition.MoreThan;
                cnds.CutOff1.TimeValue = techECC.FinalDuration;
                step.CutOffCondsList.Add(cnds);

                cnds = new Schedule.CutOffConds(false);
                cnds.And2 = false;
                // Passing LimitCurrent in the final step ends the schedule rather than moving on.
                cnds.TurnStep = "End";
                cnds.CutOff1.Type = eCutoffType.Current;
                cnds.CutOff1.Condition = Sequence.eCondition.MoreThan;
                cnds.CutOff1.Value = techECC.LimitCurrent;
                step.CutOffCondsList.Add(cnds);

                step.SampCondList[0].Enable = true;
                step.SampCondList[0].Condition = Sequence.eCondition.MoreThan;
                step.SampCondList[0].TimeValue = techECC.FinalSamplePeriod;

                step.SampCondList[1].Enable = false;
                step.SampCondList[2].Enable = false;
                step.SampCondList[3].Enable = false;
                step.SampCondList[4].Enable = false;
                // The step counter is not advanced after this append because it is the last one.
                data.SchStepList.Add(step);
            }
            return data;
        }
    }
}
