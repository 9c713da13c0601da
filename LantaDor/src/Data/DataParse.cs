/*
 * Splits battery test samples into per-cycle lists and reduces one list to summary figures:
 * charge, energy, power, voltage extremes, averages and last voltages. The time-based reducers
 * take hour deltas between consecutive entries, so a list should hold one cycle in CycleTime order
 * for the deltas to stay non-negative. Charge and discharge are told apart only by the sign of
 * Current, and zero-current samples count for neither. All methods are static and keep no state
 * between calls.
 */
using CommonLib;
using System;
using System.Collections.Generic;
using LantaDor.Data.SMData;

namespace LantaDor.Data
{
    public class DataParse
    {
        /// <summary>
        /// Builds one list per distinct CycleIndex, keeping input order inside each list; an empty
        /// input gives an empty dictionary.
        /// </summary>
        public static Dictionary<int, List<UnitRawData>> GetDataByCycle(List<UnitRawData> list)
        {
            Dictionary<int, List<UnitRawData>> dataList = new Dictionary<int, List<UnitRawData>>();
            foreach (UnitRawData data in list)
            {
                if (dataList.ContainsKey(data.CycleIndex))
                    dataList[data.CycleIndex].Add(data);
                else
                {
                    dataList.Add(data.CycleIndex, new List<UnitRawData>());
                    dataList[data.CycleIndex].Add(data);
                }
            }

            return dataList;
        }
        /// <summary>
        /// Same grouping for graph points keyed by their uint Cycle, creating each key's list on
        /// first sight.
        /// </summary>
        public static Dictionary<uint, GraphDataList> GetDataByCycle(GraphDataList list)
        {
            Dictionary<uint, GraphDataList> dataList = new Dictionary<uint, GraphDataList>();
            foreach (GraphDataFormat data in list)
            {
                if (!dataList.ContainsKey(data.Cycle))
                {
                    dataList.Add(data.Cycle, new GraphDataList());
                }

                dataList[data.Cycle].Add(data);
            }

            return dataList;
        }

        /// <summary>
        /// Rectangle-rule integral of Current over CycleTime hours that keeps the sign, so charge
        /// and discharge offset each other. The first delta runs from zero hours. Example: 2 A at
        /// 0.5 h, then -1 A at 1.0 h gives 2×0.5 + (-1)×0.5 = 0.5.
        /// </summary>
        public static double GetQ(List<UnitRawData> list)
        {
            double retQ = 0;
            double lastT = 0;

            foreach (UnitRawData data in list)
            {
                double time = data.CycleTime.TotalHours - lastT;
                lastT = data.CycleTime.TotalHours;

                retQ += time == 0 ? 0 : data.Current * time;
            }
            return retQ;
        }

        /// <summary>
        /// Trapezoid-rule integral over positive-current samples: each step averages this current
        /// with the previous sample's (starting at 0) and multiplies by the hour delta. Example: 0
        /// A, then 2 A 0.1 h later adds (2+0)/2×0.1 = 0.1.
        /// </summary>
        public static double GetChargeQ(List<UnitRawData> list)
        {
            double retQ = 0;


            double lastI = 0, lastT = 0;

            foreach (UnitRawData data in list)
            {
                double time = data.CycleTime.TotalHours - lastT;
                double I = (data.Current + lastI) / 2;

                // Updated for every sample, not only charging ones, so after a rest or discharge
                // the next delta and average start from that last sample.
                lastT = data.CycleTime.TotalHours;
                lastI = data.Current;

                if (data.Current > 0)
                {
                    retQ += time == 0 ? 0 : I * time;//sum

                }

            }


            return retQ;
        }

        /// <summary>
        /// Mirror of GetChargeQ for negative current; the average is not made absolute, so the sum
        /// is negative when the averaged currents are.
        /// </summary>
        public static double GetDisChargeQ(List<UnitRawData> list)
        {
            double retQ = 0;


            double lastI = 0, lastT = 0;

            foreach (UnitRawData data in list)
            {
                double time = data.CycleTime.TotalHours - lastT;
                double I = (data.Current + lastI) / 2;

                lastT = data.CycleTime.TotalHours;
                lastI = data.Current;

                if (data.Current < 0)
                {
                    retQ += time == 0 ? 0 : I * time;


                }

            }


            return retQ;
        }

        /// <summary>
        /// Rectangle-rule energy, Current × Voltage × hour delta, over positive-current samples,
        /// with the delta taken from the previous sample of any sign.
        /// </summary>
        public static double GetChargeWh(List<UnitRawData> list)
        {
            double retWh = 0;
            double lastT = 0;

            foreach (UnitRawData data in list)
            {
                double time = data.CycleTime.TotalHours - lastT;
                lastT = data.CycleTime.TotalHours;
                //sum

                if (data.Current > 0)
                {
                    retWh += time == 0 ? 0 : data.Current * data.Voltage * time;

                }

            }
            return retWh;
        }
        /// <summary>
        /// Same for negative current; the product keeps its sign, so with positive voltage the
        /// result is negative.
        /// </summary>
        public static double GetDisChargeWh(List<UnitRawData> list)
        {
            double retWh = 0;
            double lastT = 0;

            foreach (UnitRawData data in list)
            {
                double time = data.CycleTime.TotalHours - lastT;
                lastT = data.CycleTime.TotalHours;


                if (data.Current < 0)
                {
                    retWh += time == 0 ? 0 : data.Current * data.Voltage * time;
                }

            }
            return retWh;
        }

        /// <summary>
        /// Returns the absolute power of the last positive-current sample, not a maximum or mean,
        /// and 0 when none charge. Example: 2 A×3.5 V, then 1 A×3.6 V gives 3.6.
        /// </summary>
        public static double GetChargePwr(List<UnitRawData> list)
        {
            double retPwr = 0;

            foreach (UnitRawData data in list)
            {
                if (data.Current > 0)
                {
                    //电功率=电压×电流
                    retPwr = data.Current * data.Voltage;
                }
            }

            return Math.Abs(retPwr);
        }

        /// <summary>
        /// Same for the last negative-current sample; Math.Abs makes its product positive.
        /// </summary>
        public static double GetDischargePwr(List<UnitRawData> list)
        {
            double retPwr = 0;

            foreach (UnitRawData data in list)
            {
                if (data.Current < 0)
                {
                    //电功率=电压×电流
                    retPwr = data.Current * data.Voltage;
                }
            }

            return Math.Abs(retPwr);
        }

        /// <summary>
        /// Net signed energy over all samples, using GetQ's rectangle rule with Voltage in the
        /// product.
        /// </summary>
        public static double GetWh(List<UnitRawData> list)
        {
            double retWh = 0;

            double lastT = 0;



            foreach (UnitRawData data in list)
            {
                double time = data.CycleTime.TotalHours - lastT;

                lastT = data.CycleTime.TotalHours;


                retWh += time == 0 ? 0 : data.Current * data.Voltage * time;



            }


            return retWh;
        }

        /// <summary>
        /// Returns 0 for an empty list; otherwise seeds with the first voltage so any value, even
        /// negative, can win.
        /// </summary>
        public static double GetMaxV(List<UnitRawData> list)
        {
            if (list.Count == 0)
                return 0;
            double maxV = list[0].Voltage;

            foreach (UnitRawData data in list)
            {
                maxV = Math.Max(maxV, data.Voltage);
            }

            return maxV;
        }

        public static double GetMinV(List<UnitRawData> list)
        {
            if (list.Count == 0)
                return 0;
            double minV = list[0].Voltage;

            foreach (UnitRawData data in list)
            {
                minV = Math.Min(minV, data.Voltage);
            }
            return minV;
        }

        /// <summary>
        /// Plain sample mean of Voltage over positive-current samples, not weighted by time; 0 when
        /// none charge.
        /// </summary>
        public static double GetChargeVAvg(List<UnitRawData> list)
        {
            if (list.Count == 0)
                return 0;
            double sumV = 0;
            int num = 0;

            foreach (UnitRawData data in list)
            {
                if (data.Current > 0)
                {
                    sumV += data.Voltage;
                    num++;
                }

            }
            return num == 0 ? 0 : sumV / num;
        }

        public static double GetDisChargeVAvg(List<UnitRawData> list)
        {
            if (list.Count == 0)
                return 0;
            double sumV = 0;
            int num = 0;

            foreach (UnitRawData data in list)
            {
                if (data.Current < 0)
                {
                    sumV += data.Voltage;
                    num++;
                }

            }
            return num == 0 ? 0 : sumV / num;
        }

        public static double GetVAvg(List<UnitRawData> list)
        {
            if (list.Count == 0)
                return 0;
            double sumV = 0;
            int num = 0;

            foreach (UnitRawData data in list)
            {
                sumV += data.Voltage;
                num++;

            }
            // The empty-list return above keeps num above 0 here.
            return sumV / num;
        }

        /// <summary>
        /// Voltage of the last positive-current sample, or 0 when there is none or the list is
        /// empty.
        /// </summary>
        public static double GetChargeLastV(List<UnitRawData> list)
        {
            if (list.Count == 0)
                return 0;
            double lastV = 0;

            foreach (UnitRawData data in list)
            {
                if (data.Current > 0)
                {
                    lastV = data.Voltage;
                }
            }
            return lastV;
        }

        /// <summary>
        /// Same for the last negative-current sample.
        /// </summary>
        public static double GetDisChargeLastV(List<UnitRawData> list)
        {
            if (list.Count == 0)
                return 0;
            double lastV = 0;

            foreach (UnitRawData data in list)
            {
                if (data.Current < 0)
                {
                    lastV = data.Voltage;
                }
            }
            return lastV;
        }


    }
}
