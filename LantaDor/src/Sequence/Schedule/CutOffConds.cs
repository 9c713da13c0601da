/*
 * Describes when a schedule step ends and where control turns next. CutOffCond is a single test of
 * a quantity against a value or a time, plus a DeltaT span. CutOffConds pairs two such tests with
 * an And2 flag, a Fixed flag and a TurnStep target name.
 */
using System;


using System.Xml.Serialization;



namespace LantaDor.Sequence.Schedule
{
    [Serializable]
    public class CutOffCond
    {
        public eCutoffType Type { get; set; }
        public eCondition Condition { get; set; }

        public TimeSpan TimeValue { get; set; }
        public double Value { get; set; }
        public TimeSpan DeltaT { get; set; }

        public CutOffCond()
        {
            // The default cutoff is step time above 30 seconds, with DeltaT at zero.
            Type = eCutoffType.StepTime;
            Condition = eCondition.MoreThan;
            TimeValue = new TimeSpan(0, 0, 0, 30, 0);
            Value = 0.0;
            DeltaT = new TimeSpan();
        }
    }

    [Serializable]
    public class CutOffConds
    {
        public bool Fixed { get; set; }
        public string TurnStep { get; set; }
        public CutOffCond CutOff1 { get; set; }
        public bool And2 { get; set; }

        public CutOffCond CutOff2 { get; set; }

        public CutOffConds(bool fix = false)
        {
            Fixed = fix;
            // The default turn target is the first entry of SeqComm.TurnStepString. Builders that
            // never set TurnStep, such as TechDCHT, rely on it.
            TurnStep = SeqComm.TurnStepString[0];            
            
            this.CutOff1 = new CutOffCond();
            And2 = false;
            this.CutOff2 = new CutOffCond();
        }
    }
}
