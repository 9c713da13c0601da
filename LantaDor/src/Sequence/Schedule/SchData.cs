/*
 * Holds a step schedule as a mode and an ordered step list, and resolves a step's turn target name
 * into a list index.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using System.Xml.Serialization;

using LantaDor.Sequence.Technique.BAT;


namespace LantaDor.Sequence.Schedule
{
    [Serializable]
    public class SchData
    {
        // normal, cycle charge/discharge type
        public eSchMode Mode { get; set; }

        // step list
        public List<SchStep> SchStepList { get; set; }

        /// <summary>
        /// "Next Step" maps to current+1 only if that step exists, "This Step" to current, "End" to
        /// -1, and any other text to the first step whose Name matches; -1 also means no match.
        /// Example: with three steps and current 2, "Next Step" gives 3, which is not below 3, so
        /// the result is -1.
        /// </summary>
        public static int GetTurnStepIndex(List<SchStep> list, int current, string turnstep)
        {
            int index = -1;
            if (turnstep == "Next Step")
            {
                if (current + 1 < list.Count)
                {
                    index = current + 1;
                }
            }
            else if (turnstep == "This Step")
            {
                index = current;
            }
            else if (turnstep == "End")
            {
                index = -1;
            }
            else
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    if (list[i].Name.Equals(turnstep))
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }
    }
}
