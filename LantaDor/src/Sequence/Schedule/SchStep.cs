/*
 * Defines one schedule step as a name, a Control, sampling and cutoff condition lists, and a
 * CBzaSet. The constructor always builds the sampling list with five entries in a fixed order,
 * which the converters address by index 0 to 4. The cutoff list starts empty for callers to fill.
 */
using System;

using System.Collections.Generic;

using System.Xml.Serialization;


namespace LantaDor.Sequence.Schedule
{
    [Serializable]
    public class SchStep
    {
        public string Name { get; set; }
        public Control Control { get; set; }
        public List<SampCond> SampCondList { get; set; }
        public List<CutOffConds> CutOffCondsList { get; set; }
        public CBzaSet BzaSet { get; set; }

        public SchStep(string name)
        {   
            Name = name;
            this.Control = new Control();
            this.SampCondList = new List<SampCond>();
            this.CutOffCondsList = new List<CutOffConds>();

            // Only the time trigger starts enabled. Keep the order Time, dVdt, dIdt, dTdt,
            // dAuxVdt, because converters switch entries off by position.
            SampCondList.Add(new SampCond(true, eSampType.Time));
            SampCondList.Add(new SampCond(false, eSampType.dVdt));
            SampCondList.Add(new SampCond(false, eSampType.dIdt));
            SampCondList.Add(new SampCond(false, eSampType.dTdt));
            SampCondList.Add(new SampCond(false, eSampType.dAuxVdt));

            BzaSet = new CBzaSet();
        }
    }

    [Serializable]
    public class CBzaSet
    {
        public double InitFreq { get; set; }
        public double FinalFreq { get; set; }

        public int Density { get; set; }
        public int Iteration { get; set; }

        public int IRangeIdx { get; set; }
        public double IRangeValue { get; set; }

        public double MaxInitDelay { get; set; }

        public int SkipCycle { get; set; }

        public bool AutoGen { get; set; }
        public string DataFileName { get; set; }

        public CBzaSet()
        {
            // Frequency defaults run from InitFreq 1000 down to FinalFreq 1.
            this.InitFreq = 1000.0;
            this.FinalFreq = 1.0;
            this.Density = 10;
            this.Iteration = 1;
            this.IRangeIdx = 2;
            this.IRangeValue = 0.2;
            this.MaxInitDelay = 12.0;
            this.SkipCycle = 1;
            this.AutoGen = true;
            this.DataFileName = string.Empty;
        }
    }
}
