/*
 * Holds the settings for a three-level current-step run and converts them into schedule steps. The
 * constructor assigns defaults. ConvertToSchData emits an optional rest step, then initial, middle
 * and final steps under Current control, each ended by its time limit or by the voltage passing
 * LimitPotential. There is no deposition or quiet-time step, and the schedule mode is still set to
 * Potentiostat. As in the potential-step conversions, a negative stability is stored back on the
 * passed object as positive.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LantaDor.Sequence.Technique.EAS
{
    [Serializable()]
    public class TechECP
    {
        /// <summary>
        /// Rest-step settings; only Enable, Duration and Stability are read during conversion.
        /// </summary>
        public BAT.InitialDelay InitialDelay { get; set; }

        /// <summary>
        /// Control value of the initial Current step; no reference option is attached to the
        /// current steps.
        /// </summary>
        public double InitCurrent { get; set; }
        public TimeSpan InitDuration { get; set; }
        /// <summary>
        /// Time threshold for sampling condition 0 of the initial step; defaults to zero.
        /// </summary>
        public TimeSpan InitSamplePeriod { get; set; }

        public double MidCurrent { get; set; }
        public TimeSpan MidDuration { get; set; }
        public TimeSpan MidSamplePeriod { get; set; }

        public double FinalCurrent { get; set; }
        public TimeSpan FinalDuration { get; set; }
        public TimeSpan FinalSamplePeriod { get; set; }

        /// <summary>
        /// Used as a MoreThan Voltage cutoff on all three current steps; defaults to 10.
        /// </summary>
        public double LimitPotential { get; set; }
        /// <summary>
        /// Copied into Control.IRange of the three current steps; the rest step does not set it.
        /// </summary>
        public int IRangeIndex { get; set; }


        /// <summary>
        /// Builds InitialDelay so the conversion can read it. Defaults: rest on for 100 s with
        /// 0.001 stability, then three 250 ms steps at zero current with zero sample periods.
        /// </summary>
        public TechECP()
        {
            InitialDelay = new BAT.InitialDelay();
            InitialDelay.Enable = true;
            // 0 h 1 min 40 s, i.e. a 100 s time limit for the rest step.
            InitialDelay.Duration = new TimeSpan(0, 1, 40);
            InitialDelay.Stability = 0.001;
            
            InitCurrent = 0;
            InitDuration = new TimeSpan(0, 0, 0, 0, 250);
            InitSamplePeriod = new TimeSpan(0, 0, 0, 0, 0);

            MidCurrent = 0;
            MidDuration = new TimeSpan(0, 0, 0, 0, 250);
            MidSamplePeriod = new TimeSpan(0, 0, 0, 0, 0);

            FinalCurrent = 0;
            FinalDuration = new TimeSpan(0, 0, 0, 0, 250);
            FinalSamplePeriod = new TimeSpan(0, 0, 0, 0, 0);

            LimitPotential = 10;
            IRangeIndex = 1;
        }

        /// <summary>
        /// Returns a new SchData with steps in run order; techECP and its InitialDelay must be
        /// non-null. With the defaults it produces four steps: 1STEP rest, then 2STEP to 4STEP for
        /// the initial, middle and final currents. Without the rest step, these become 1STEP to
        /// 3STEP.
        /// </summary>
        public static Schedule.SchData ConvertToSchData(TechECP techECP)
        {
            Schedule.SchData data = new Schedule.SchData();
            data.Mode = eSchMode.Potentiostat;
            data.SchStepList = new List<Sequence.Schedule.SchStep>();
            // Step number for the generated names, advanced after each appended step except the
            // final one.
            int no = 1;

            if (techECP.InitialDelay.Enable)
            {
                Schedule.SchStep step = new Schedule.SchStep(string.Format("{0}STEP", no));
                // The rest step sets only its control type, so it has no value or current range.
                step.Control.Type = eCtrlType.CNDR;
                Schedule.CutOffConds cnds = new Schedule.CutOffConds(false);
                cnds.And2 = false;
                cnds.TurnStep = "Next Step";
                cnds.CutOff1.Type = eCutoffType.StepTime;
                cnds.CutOff1.Condition = Sequence.eCondition.MoreThan;
                cnds.CutOff1.TimeValue = techECP.InitialDelay.Duration;
                step.CutOffCondsList.Add(cnds);
                // Turns a negative stability into its magnitude on techECP itself, e.g. -0.001
                // becomes 0.001.
                if (techECP.InitialDelay.Stability < 0)
                {
                    techECP.InitialDelay.Stability *= -1;
                }
                // Zero stability adds no dV/dt condition, leaving only the Duration cutoff.
                if (techECP.InitialDelay.Stability > 0)
                {
                    cnds = new Schedule.CutOffConds(false);
                    cnds.And2 = false;
                    cnds.TurnStep = "Next Step";
                    cnds.CutOff1.Type = eCutoffType.dVdt;
                    cnds.CutOff1.Condition = Sequence.eCondition.LessThan;
                    cnds.CutOff1.Value = techECP.InitialDelay.Stability;
                    // The dV/dt comparison uses a 1 s DeltaT and, when met, advances to the next
                    // step.
                    cnds.CutOff1.DeltaT = new TimeSpan(0, 0, 1);
                    step.CutOffCondsList.Add(cnds);
                }
                data.SchStepList.Add(step);
                no++;
            }

            {
                // The initial step applies InitCurrent; no Option is set because current control
                // here uses no reference option.
                Schedule.SchStep step = new Schedule.SchStep(string.Format("{0}STEP", no));
                step.Control.Type = eCtrlType.Current;
                step.Control.Value = techECP.InitCurrent;
                step.Control.IRange = techECP.IRangeIndex;

                Schedule.CutOffConds cnds = new Schedule.CutOffConds(false);
                cnds.And2 = false;
                cnds.TurnStep = "Next Step";
                cnds.CutOff1.Type = eCutoffType.StepTime;
                cnds.CutOff1.Condition = Sequence.eCondition.MoreThan;
                cnds.CutOff1.TimeValue = techECP.InitDuration;
                step.CutOffCondsList.Add(cnds);

                // If the voltage rises above LimitPotential, the step advances to the next one
                // instead of ending the run.
                cnds = new Schedule.CutOffConds(false);
                cnds.And2 = false;
                cnds.TurnStep = "Next Step";
                cnds.CutOff1.Type = eCutoffType.Voltage;
                cnds.CutOff1.Condition = Sequence.eCondition.MoreThan;
                cnds.CutOff1.Value = techECP.LimitPotential;
                step.CutOffCondsList.Add(cnds);

                // Enables sampling condition 0 with this step's period and disables conditions 1
                // to 4. This relies on SchStep holding at least five sampling conditions.
                step.SampCondList[0].Enable = true;
                step.SampCondList[0].Condition = Sequence.eCondition.MoreThan;
                step.SampCondList[0].TimeValue = techECP.InitSamplePeriod;

                step.SampCondList[1].Enable = false;
                step.SampCondList[2].Enable = false;
                step.SampCondList[3].Enable = false;
                step.SampCondList[4].Enable = false;
                data.SchStepList.Add(step);
                no++;
            }
            {
                // The middle step has the same layout as the initial one, driven by MidCurrent,
                // MidDuration and MidSamplePeriod.
                Schedule.SchStep step = new Schedule.SchStep(string.Format("{0}STEP", no));
                step.Control.Type = eCtrlType.Current;
                step.Control.Value = techECP.MidCurrent;
                step.Control.IRange = techECP.IRangeIndex;

                Schedule.CutOffConds cnds = new Schedule.CutOffConds(false);
                cnds.And2 = false;
                cnds.TurnStep = "Next Step";
                cnds.CutOff1.Type = eCutoffType.StepTime;
                cnds.CutOff1.Condition = Sequence.eCondition.MoreThan;
                cnds.CutOff1.TimeValue = techECP.MidDuration;
                step.CutOffCondsList.Add(cnds);

                cnds = new Schedule.CutOffConds(false);
                cnds.And2 = false;
                cnds.TurnStep = "Next Step";
                cnds.CutOff1.Type = eCutoffType.Voltage;
                cnds.CutOff1.Condition = Sequence.eCondition.MoreThan;
                cnds.CutOff1.Value = techECP.LimitPotential;
                step.CutOffCondsList.Add(cnds);

                step.SampCondList[0].Enable = true;
                step.SampCondList[0].Condition = Sequence.eCondition.MoreThan;
                step.SampCondList[0].TimeValue = techECP.MidSamplePeriod;

                step.SampCondList[1].Enable = false;
                step.SampCondList[2].Enable = false;
                step.SampCondList[3].Enable = false;
                step.SampCondList[4].Enable = false;
                data.SchStepList.Add(step);
                no++;
            }
            {
                // The final step is always appended; there is no duration check here.
                Schedule.SchStep step = new Schedule.SchStep(string.Format("{0}STEP", no));
                step.Control.Type = eCtrlType.Current;
                step.Control.Value = techECP.FinalCurrent;
                step.Control.IRange = techECP.IRangeIndex;

                Schedule.CutOffConds cnds = new Schedule.CutOffConds(false);
                cnds.And2 = false;
                cnds.TurnStep = "Next Step";
                cnds.CutOff1.Type = eCutoffType.StepTime;
                cnds.CutOff1.Condition = Sequence.eCondition.MoreThan;
                cnds.CutOff1.TimeValue = techECP.FinalDuration;
                step.CutOffCondsList.Add(cnds);

                cnds = new Schedule.CutOffConds(false);
                cnds.And2 = false;
                // Only in the final step does passing LimitPotential end the schedule.
                cnds.TurnStep = "End";
                cnds.CutOff1.Type = eCutoffType.Voltage;
                cnds.CutOff1.Condition = Sequence.eCondition.MoreThan;
                cnds.CutOff1.Value = techECP.LimitPotential;
                step.CutOffCondsList.Add(cnds);

                step.SampCondList[0].Enable = true;
                step.SampCondList[0].Condition = Sequence.eCondition.MoreThan;
                step.SampCondList[0].TimeValue = techECP.FinalSamplePeriod;

                step.SampCondList[1].Enable = false;
                step.SampCondList[2].Enable = false;
                step.SampCondList[3].Enable = false;
                step.SampCondList[4].Enable = false;
                // The last append, so the step counter is not advanced.
                data.SchStepList.Add(step);
            }
            return data;
        }
    }
}
