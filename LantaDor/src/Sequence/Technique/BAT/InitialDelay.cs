/*
 * Two serializable settings holders: an optional settling delay with a duration and a stability
 * threshold, and an optional deposition at a potential with a reference option.
 */
using System;
using CommonLib;

namespace LantaDor.Sequence.Technique.BAT
{
    [Serializable]
    public class InitialDelay
    {
        public bool Enable { get; set; }
        public  TimeSpan Duration { get; set; }
        public double Stability { get; set; }
    }

    [Serializable]
    public class Deposition
    {
        public bool Enable { get; set; }
        public double Potential { get; set; }
        public  eRefOption Option { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
