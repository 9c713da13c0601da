/*
 * Bundles one sequence's type, test report, technique settings held as object, and the schedule
 * built for it.
 */
using System;


using System.Xml.Serialization;

using LantaDor.Sequence.Technique.BAT;



namespace LantaDor.Sequence.Schedule
{
    [Serializable]
    public class SeqData
    {
        public eSeqType Type { get; set; }
        public TestReport Report { get; set; }
        public object TechData { get; set; }
        public SchData SchData { get; set; }
    }
}
