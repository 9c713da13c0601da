/*
 * Describes one data-sampling trigger for a step: a quantity type, an enabled flag, a comparison,
 * and a time or value threshold plus a DeltaT span.
 */
using System;


using System.Xml.Serialization;


namespace LantaDor.Sequence.Schedule
{
    [Serializable]
    public class SampCond
    {                
        public eSampType Type { get; set; }
        public bool Enable { get; set; }
        public eCondition Condition { get; set; }
        public TimeSpan TimeValue { get; set; }
        public double Value { get; set; }

        public TimeSpan DeltaT { get; set; }

        public SampCond(bool enable, eSampType type)
        {
            this.Enable = enable;
            this.Type = type;
            this.Condition = eCondition.MoreThan;
            // The default threshold is 1000 ms, that is one second.
            this.TimeValue = new TimeSpan(0, 0, 0, 0, 1000);
            this.Value = 0.0;
            this.DeltaT = new TimeSpan(0, 0, 0, 0, 0);
        }
    }

}
