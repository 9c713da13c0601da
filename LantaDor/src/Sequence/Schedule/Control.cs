/*
 * Serializable property bags hold the control settings of one schedule step, with every default
 * set in a constructor. Control carries a mode type plus up to four values and three reference
 * options, which the technique converters fill differently for each mode. Control's constructor
 * creates the nested CtrlLoop and RangeValue, so neither is null after construction.
 */
using System;

using System.Collections.Generic;

using System.Xml.Serialization;


namespace LantaDor.Sequence.Schedule
{
    [Serializable]
    public class Control
    {
        public eCtrlType Type { get; set; }
        // continuous charge/discharge end
        public bool Tag { get; set; }

        // isolated
        public double Value { get; set; }
        
        // scanrate
        public double ScanValue { get; set; }
                
        // current range
        public int IRange { get; set; }
        public RangeValue IRangeValue { get; set; }

        /// <summary>
        /// In the CSTEPV steps built by the converters, Value/Option give the start potential,
        /// Value2/Option2 the middle one and Value3/Option3 the final one.
        /// </summary>
        public eRefOption Option { get; set; }
        public CtrlLoop Loop { get; set; }

        // staircase, segment charge/discharge
        public double Value2 { get; set; }
        public eRefOption Option2 { get; set; }

        // staircase, segment charge/discharge
        public double Value3 { get; set; }
        /// <summary>
        /// Stored as a byte, so converters cast an eRefOption into it, unlike Option and Option2,
        /// which keep the enum type.
        /// </summary>
        public Byte Option3 { get; set; }

        // staircase, segment charge/discharge
        public int Segment { get; set; }

        // staircase, segment charge/discharge
        public double Value4 { get; set; }


        public Control()
        {
            Type = eCtrlType.Current;
            Tag = false;
            Value = 0.0;
            ScanValue = 0.0;
            IRange = 0;
            IRangeValue = new RangeValue();
            Option = eRefOption.Eref;
            Loop = new CtrlLoop();
            Value2 = 0.0;
            Option2 = eRefOption.Eref;
            Value3 = 0.0;
            Option3 = 0;
            // Defaults to three segments; the PIV converter overwrites it with 1, and the VSCV
            // converter derives it from cycle counts.
            Segment = 3;
            Value4 = 0.0;
        }
    }

    [Serializable]
    public class CtrlLoop
    {
        public eLoopType Type { get; set; }
        public int Count { get; set; }

        public CtrlLoop()
        {
            Type = eLoopType.Next;
            Count = 1;
        }
    }

    [Serializable]
    public class RangeValue
    {
        public int Index;
        public List<string> RangeList { get; set; }
        public List<double> RangeValueList { get; set; }
              
        public RangeValue()
        {
            RangeList = new List<string>();
            RangeValueList = new List<double>();
            Index = 0;
        }
    }
}
