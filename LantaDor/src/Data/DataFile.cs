/*
 * Turns charge/discharge test records into report rows and export text. Raw UnitRawData records
 * are grouped by cycle through DataParse and folded into running charge and energy totals. That
 * gives either one general row per record or one summary row per cycle. Both kinds can be filtered
 * by cycle number and given in ampere-hours or, multiplied by 3600, ampere-seconds. The formatting
 * methods render a row as invariant-culture strings or as an object array, with index, cycle and
 * step numbers shown one-based. ReadHeader deserializes a DataHeader from a stream, and that
 * header's column list tells ReadBinary how to read each record; GetGeneralUnitTextArray keeps
 * static state between calls, so its rows must arrive in record order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;
using System.Globalization;

namespace LantaDor.Data
{
    /// <summary>
    /// Carries a file's name and header; all the conversion and formatting work is in static
    /// members that need no instance.
    /// </summary>
    public class DataFile
    {
        public const string VERSION = "1.6.0.0";
        public const int MAX_HEADER_SIZE = 1048576;
        public const int MAX_SEQ_HISTORY = 5;
        public const int MAX_HEADER_MARJIN = 2000;
        public const int MAX_PATH = 260;
        #region Enum Define
        public enum eFormat
        {
            RawData,
            ReportData,
            RfdData,
            SmData,
            WdfData,
            ZSharpData,
            ZmfData,
            BiologicData
        }

        /// <summary>
        /// The underlying type is byte so that ReadBinary can unbox a byte column straight into
        /// this enum; a column of any other type would make that cast throw.
        /// </summary>
        public enum eCellStatus : byte
        {
            IDLE,
            REST,
            STBY,
            CHG,
            DCHG,
            FAIL,
            SAFETY,
            NONE
        }

        /// <summary>
        /// Byte-backed for the same reason as eCellStatus: ReadBinary unboxes a byte column into
        /// it.
        /// </summary>
        public enum eDevRunStatus : byte
        {
            FirstInit,
            FirstDelay,
            Delay,
            Init,
            Ready,
            Running,
            Pause,
            Stop,
            Finish,
            Safety,
            ReRun,
            None,
            Idle,
            Unknwon
        }

        /// <summary>
        /// Byte-backed so ReadBinary can unbox a byte column into it.
        /// </summary>
        public enum eRunningStatus : byte
        {
            Ctrl,
            CellOnDelay,
            RangeDelay
        }

        public enum eDataFormat : int
        {
            General,
            Cycle,
            Eis
        }

        public enum eExcelFormat : int
        {
            Excel2003,
            Excel2007
        }

        public enum eDataStringType : int
        {
            Number,
            Time,
            Exponent
        }

        public enum eDelimiter : int
        {
            Tab,
            Comma,
            Space
        }
        #endregion
        #region Properties
        public string Name { get; set; }
        public DataFileHeader Header { get; set; }
        #endregion
        #region Static Methods
        /// <summary>
        /// Builds one general report row per raw record, carrying charge (current × hours) and
        /// energy (power × hours) totals. Some totals run over the whole list, some reset per cycle
        /// and one resets per step. Records are expected in time order within each cycle, because
        /// every increment uses the gap to the previous record's CycleTime.
        /// </summary>
        public static List<UnitReportGeneralData> GetGeneralDataList(List<object> dataList, List<uint> cycFilter = null, bool unitCoulomb = false)
        {
            List<UnitReportGeneralData> urgdList = new List<UnitReportGeneralData>();

            // The grouping is enumerated in whatever order the returned dictionary yields its
            // cycles; the whole-run totals below depend on that order.
            var dic = DataParse.GetDataByCycle(dataList.Select(s => (UnitRawData)s).ToList());
            IDictionaryEnumerator cycleIndexEnum = dic.GetEnumerator();

            TimeSpan prevCycleTime;
            // accQ, accPosQ, accWh and preQ are declared outside the cycle loop, so they keep
            // accumulating across cycles; accQ is signed, while accPosQ sums absolute increments.
            double accQ = 0.0f;
            double accPosQ = 0.0f;
            double preQ = 0.0f;
            double accWh = 0.0f;
            double cycleQ = 0.0f;

            while (cycleIndexEnum.MoveNext())
            {
                List<UnitRawData> dataCycleList = (List<UnitRawData>)cycleIndexEnum.Value;

                IEnumerator dataEnum = dataCycleList.GetEnumerator();

                if (dataCycleList.Count > 0)
                {
                    // Restarting the time base at zero for each cycle makes the first record's
                    // increment cover its whole CycleTime since the cycle began.
                    prevCycleTime = new TimeSpan(0);

                    // Charge and energy split by sign restart with each cycle, so ChgQ, DchgQ,
                    // ChgWh and DchgWh are per-cycle values.
                    double preQ_pos = 0;
                    double preQ_neg = 0;
                    double preWh_pos = 0;
                    double preWh_neg = 0;
                    int prevStepIndex = 0;
                    int prevCycleIndex = 0;
                    while (dataEnum.MoveNext())
                    {
                        UnitRawData ud = (UnitRawData)dataEnum.Current;
                        // cycleQ is cleared whenever the step or cycle index changes, so StepAbsQ
                        // holds the absolute charge of the current step only.
                        if (ud.StepIndex != prevStepIndex || ud.CycleIndex != prevCycleIndex)
                        {

                            prevStepIndex = ud.StepIndex;
                            prevCycleIndex = ud.CycleIndex;
                            cycleQ = 0.0f;
                        }


                        // Example: the previous record is at 0:00:00 and this one at 0:00:36, so
                        // dt = 0.01 h. A current of 2 A then adds dCurQ = 0.02 Ah, which becomes
                        // 72 when unitCoulomb is set.
                        double dt = (ud.CycleTime - prevCycleTime).TotalHours;

                        double curP = ud.Current * ud.Voltage;
                        // Load is voltage over current, with 0 instead of a division by zero while
                        // no current flows.
                        double curL = ud.Current == 0 ? 0 : ud.Voltage / ud.Current;

                        double dCurQ = ud.Current * dt;
                        double dWh = curP * dt;

                        accQ += dCurQ;       // q = q + cur * dt
                        accPosQ += Math.Abs(dCurQ);
                        cycleQ += Math.Abs(dCurQ);
                        accWh += dWh;
                        // A zero current falls on the charge side. It adds nothing, because its
                        // increment is zero.
                        if (ud.Current >= 0)
                        {
                            preQ_pos += dCurQ;
                            preWh_pos += dWh;
                        }
                        else
                        {
                            preQ_neg += dCurQ;
                            preWh_neg += dWh;
                        }
                        // preQ tracks the magnitude of whichever side matches the current's sign.
                        // It changes only while current flows outside REST, so rest records repeat
                        // the last active value.
                        if (ud.CellStatus != DataFile.eCellStatus.REST && ud.Current != 0)
                        {
                            preQ = Math.Abs(ud.Current > 0 ? preQ_pos : preQ_neg);
                        }
                        UnitReportGeneralData urgd = new UnitReportGeneralData(ud);
                        urgd.Power = curP;
                        urgd.Load = curL;
                        // Charge fields are scaled by 3600 only when unitCoulomb is set. Energy
                        // stays in watt-hours either way.
                        urgd.AccQ = unitCoulomb ? (accQ * 3600) : accQ;
                        urgd.AbsQ = unitCoulomb ? (preQ * 3600) : preQ;
                        urgd.StepAbsQ = unitCoulomb ? (cycleQ * 3600) : cycleQ;
                        urgd.AccAbsQ = unitCoulomb ? (accPosQ * 3600) : accPosQ;
                        urgd.AccWh = accWh;
                        urgd.ChgPwr = ud.Current > 0 ? curP : 0;
                        urgd.DchgPwr = Math.Abs(ud.Current < 0 ? curP : 0);
                        urgd.ChgQ = unitCoulomb ? (preQ_pos * 3600) : preQ_pos;
                        urgd.DchgQ = Math.Abs(unitCoulomb ? (preQ_neg * 3600) : preQ_neg);
                        urgd.ChgWh = preWh_pos;
                        urgd.DchgWh = Math.Abs(preWh_neg);
                        // The filter is applied after the totals are updated, so cumulative values
                        // in kept rows still include records from cycles that were left out.
                        if (cycFilter == null)
                        {
                            urgdList.Add(urgd);
                        }
                        else if (cycFilter.Contains((UInt32)urgd.CycleNo))
                        {
                            urgdList.Add(urgd);
                        }
                        // Remembering this record's CycleTime gives the next record its dt.
                        prevCycleTime = ud.CycleTime;
                    }
                }
            }

            return urgdList;
        }

        /// <summary>
        /// Builds one summary row per cycle from DataParse's per-cycle charge, energy and voltage
        /// figures, plus running accumulated charge and energy. It also gives percentages of the
        /// first cycle's charge and discharge.
        /// </summary>
        public static List<UnitReportCycleData> GetCycleDataList(List<object> dataList, double weight, List<uint> cycFilter = null, bool unitCoulomb = false)
        {
            List<UnitReportCycleData> urcdList = new List<UnitReportCycleData>();

            var dic = DataParse.GetDataByCycle(dataList.Select(s => (UnitRawData)s).ToList());
            double firstQ = 0.0f;
            double firstChgQ = 0.0f;
            double firstDchgQ = 0.0f;
            // The first-cycle reference values are taken only when there are at least two cycles.
            // With a single cycle, ChgQ_Q0 and DchgQ_Q0 stay 0 and AccQ_Q0 equals AccQ.
            if (dic.Count > 1)
            {
                List<UnitRawData> firstCycleList = dic.First().Value;
                firstQ = DataParse.GetQ(firstCycleList);
                firstChgQ = DataParse.GetChargeQ(firstCycleList);
                firstDchgQ = DataParse.GetDisChargeQ(firstCycleList);
            }
            IDictionaryEnumerator e = dic.GetEnumerator();
            double accQ = 0;
            double accWh = 0;
            while (e.MoveNext())
            {
                // The grouping key is used directly as the row's zero-based cycle number.
                int cycleIndex = (int)e.Key;
                List<UnitRawData> dataCycleList = (List<UnitRawData>)e.Value;
                double chgQ = DataParse.GetChargeQ(dataCycleList);
                double dischgQ = DataParse.GetDisChargeQ(dataCycleList);
                accQ += DataParse.GetQ(dataCycleList);
                double chgEgy = DataParse.GetChargeWh(dataCycleList);
                double dischgEgy = DataParse.GetDisChargeWh(dataCycleList);
                accWh += DataParse.GetWh(dataCycleList);

                // Example: charge 2.0 Ah and discharge −1.9 Ah give a coulombic efficiency of 1.9
                // / 2.0 × 100 = 95. A cycle with no charge reports 0 instead of dividing by zero.
                double coulEff = chgQ == 0.0f ? 0.0f : (Math.Abs(dischgQ)) / chgQ * 100;
                double egyEff = chgEgy == 0.0f ? 0.0f : Math.Abs(dischgEgy) / chgEgy * 100;
                double dQ0 = firstDchgQ == 0.0f ? 0.0f : Math.Abs(dischgQ / firstDchgQ) * 100;
                double cQ0 = firstChgQ == 0.0f ? 0.0f : Math.Abs(chgQ / firstChgQ) * 100;
                double maxV = DataParse.GetMaxV(dataCycleList);
                double minV = DataParse.GetMinV(dataCycleList);
                double chgVAvg = DataParse.GetChargeVAvg(dataCycleList);
                double dChgVAvg = DataParse.GetDisChargeVAvg(dataCycleList);
                double vAvg = DataParse.GetVAvg(dataCycleList);
                double chgLastV = DataParse.GetChargeLastV(dataCycleList);
                double dChgLastV = DataParse.GetDisChargeLastV(dataCycleList);
                // Specific capacity divides by the given weight; a weight of 0 yields 0 rather
                // than infinity.
                double chgQs = weight == 0.0f ? 0.0f : chgQ / weight;
                double dChgQs = weight == 0.0f ? 0.0f : dischgQ / weight;

                // Subtracting the first cycle's net charge makes this the charge accumulated since
                // the end of cycle one.
                double accQ_Q0 = accQ - firstQ;

                double chgPwr = DataParse.GetChargePwr(dataCycleList);
                double dchgPwr = DataParse.GetDischargePwr(dataCycleList);


                UnitReportCycleData urcd = new UnitReportCycleData();
                urcd.CycleNo = cycleIndex;
                urcd.ChgQ = unitCoulomb ? (chgQ * 3600) : chgQ;
                urcd.DChgQ = Math.Abs(unitCoulomb ? (dischgQ * 3600) : dischgQ);
                urcd.AccQ = unitCoulomb ? (accQ * 3600) : accQ;
                urcd.ChgEgy = chgEgy;
                urcd.DChgEgy = Math.Abs(dischgEgy);
                urcd.AccEgy = accWh;
                urcd.CoulEff = coulEff;
                urcd.EgyEff = egyEff;
                urcd.ChgQ_Q0 = cQ0;
                urcd.DchgQ_Q0 = dQ0;
                urcd.MaxV = maxV;
                urcd.MinV = minV;
                urcd.ChgVAvg = chgVAvg;
                urcd.DChgVAvg = dChgVAvg;
                urcd.VAvg = vAvg;
                urcd.ChgLastV = chgLastV;
                urcd.DChgLastV = dChgLastV;
                urcd.ChgQs = unitCoulomb ? (chgQs * 3600) : chgQs;
                urcd.DChgQs = Math.Abs(unitCoulomb ? (dChgQs * 3600) : dChgQs);
                urcd.AccQ_Q0 = unitCoulomb ? (accQ_Q0 * 3600) : accQ_Q0;
                urcd.ChgPwr = chgPwr;
                urcd.DchgPwr = dchgPwr;
                // As in the general list, filtering happens after accumulation, so AccQ and AccEgy
                // in kept rows include filtered-out cycles.
                if (cycFilter == null)
                {
                    urcdList.Add(urcd);
                }
                else if (cycFilter.Contains((UInt32)urcd.CycleNo))
                {
                    urcdList.Add(urcd);
                }
            }
            return urcdList;
        }

        /// <summary>
        /// Renders a TimeSpan in one of three styles picked by an integer, always with invariant
        /// culture so the decimal separator is a dot.
        /// </summary>
        public static string GetTimeSpanString(TimeSpan ts, int timeFormat)
        {
            string timeSpan = string.Empty;
            switch (timeFormat)
            {
                // Example: 1 day 2 h 3 min 4.5 s becomes "1:02:03:04.500"; days are not
                // zero-padded.
                case 0:
                    timeSpan = string.Format(CultureInfo.InvariantCulture, "{0}:{1:D2}:{2:D2}:{3:D2}.{4:D3}",
                        ts.Days, ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);
                    break;
                // Example: 90.5 s becomes "90.50000".
                case 1:
                    timeSpan = string.Format(CultureInfo.InvariantCulture, "{0:F5}", ts.TotalSeconds);
                    break;
                // Example: 90.5 s becomes "9.050E+001".
                case 2:
                    timeSpan = string.Format(CultureInfo.InvariantCulture, "{0:E3}", ts.TotalSeconds);
                    break;
                // Any other code falls back to the same plain-seconds form as code 1.
                default:
                    timeSpan = string.Format(CultureInfo.InvariantCulture, "{0:F5}", ts.TotalSeconds);
                    break;
            }
            return timeSpan;
        }
        /// <summary>
        /// These statics carry state between calls of GetGeneralUnitTextArray. They hold the last
        /// step seen, whether a new step has just begun, and that step's voltages. Interleaving
        /// rows from different files or threads would mix their samples.
        /// </summary>
        static int _prevStep = -1;
        static bool _newStep = false;
        static List<double> _vData = new List<double>();
        public static string[] GetGeneralUnitTextArray(int index, UnitReportGeneralData urgd, eDelimiter delimiter,
            Dictionary<int, object> irstep, int timeFormat = 1)
        {
            bool isHppc = false;
            double r = 0.0f;
            // Starting from −1 means the first row ever seen is treated as the start of a new
            // step.
            if (_prevStep != urgd.StepNo)
            {
                _newStep = true;
                _prevStep = urgd.StepNo;
            }
            // For listed steps, the irstep entry is an object array: a double divisor at position
            // 0 and an int sample count at position 1. The casts throw if the entry has a
            // different shape.
            if (irstep != null)
            {
                if (irstep.ContainsKey(urgd.StepNo))
                {
                    object[] os = (object[])irstep[urgd.StepNo];
                    int sampleNo = (int)os[1];

                    // Voltages are cleared only when a listed step is reached after a step change,
                    // so each listed step collects its own samples.
                    if (_newStep)
                    {
                        _vData.Clear();
                        _newStep = false;
                    }
                    _vData.Add(urgd.Voltage);

                    // Until the step has the required number of samples, the resistance column
                    // stays empty. After that it is recomputed from all samples on every row.
                    if (_vData.Count >= sampleNo)
                    {
                        double l = (double)os[0];
                        // Pairs start at index 1, skipping the first sample. Example: voltages
                        // 3.70, 3.68, 3.60, 3.67, 3.59 with divisor 0.8 give n = 2, pairs
                        // (3.68−3.60)/0.8 = 0.1 and (3.67−3.59)/0.8 = 0.1, so r = 0.1.
                        int n = (_vData.Count - 1) / 2;

                        double sum = 0;
                        int j = 1;
                        for (int i = 0; i < n; i++)
                        {
                            sum += ((_vData[j] - _vData[(j + 1)]) / l);
                            j = j + 2;
                        }
                        // With a single sample n is 0 and this division is 0/0 (NaN). isHppc then
                        // stays false, so the NaN is never written.
                        r = sum / n;
                        isHppc = n > 0;
                    }
                }
            }

            List<string> str = new List<string>();

            string numberFormat = "{0:E5}";

            // Index, cycle and step are stored zero-based and shown one-based.
            str.Add((index + 1).ToString(CultureInfo.InvariantCulture));
            str.Add(DataFile.GetTimeSpanString(urgd.TestTime, timeFormat));
            str.Add((urgd.CycleNo + 1).ToString(CultureInfo.InvariantCulture));
            str.Add(DataFile.GetTimeSpanString(urgd.CycleTime, timeFormat));
            str.Add((urgd.StepNo + 1).ToString(CultureInfo.InvariantCulture));
            str.Add(DataFile.GetTimeSpanString(urgd.StepTime, timeFormat));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urgd.Current));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urgd.Voltage));

            // An empty string keeps the column count the same on rows without a resistance value.
            if (isHppc)
            {
                str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, r));
            }
            else
            {
                str.Add("");
            }
            // Auxs must have at least three entries or this throws.
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urgd.Auxs[0]));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urgd.Auxs[1]));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urgd.Auxs[2]));
            str.Add(String.Format(CultureInfo.InvariantCulture, "{0:F2}", urgd.Temperature));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urgd.Ocp));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urgd.Power));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urgd.Load));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urgd.AccQ));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urgd.AbsQ));
            str.Add(urgd.Range);
            return str.ToArray();
        }

        /// <summary>
        /// Renders a cycle summary row as text. It writes only part of the row's fields: min
        /// voltage, the voltage averages, AccQ_Q0 and the power figures are not written.
        /// </summary>
        public static string[] GetCycleUnitTextArray(int index, UnitReportCycleData urcd)
        {
            List<string> str = new List<string>();
            string numberFormat = "{0:E5}";
            str.Add((index + 1).ToString(CultureInfo.InvariantCulture));
            str.Add((urcd.CycleNo + 1).ToString(CultureInfo.InvariantCulture));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urcd.ChgQ));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urcd.DChgQ));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urcd.AccQ));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urcd.ChgEgy));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urcd.DChgEgy));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urcd.AccEgy));
            str.Add(String.Format(CultureInfo.InvariantCulture, "{0:F3}", urcd.CoulEff));
            str.Add(String.Format(CultureInfo.InvariantCulture, "{0:F3}", urcd.EgyEff));
            str.Add(String.Format(CultureInfo.InvariantCulture, "{0:F3}", urcd.ChgQ_Q0));
            str.Add(String.Format(CultureInfo.InvariantCulture, "{0:F3}", urcd.DchgQ_Q0));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urcd.MaxV));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urcd.ChgLastV));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urcd.DChgLastV));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urcd.ChgQs));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, urcd.DChgQs));
            return str.ToArray();
        }
        /// <summary>
        /// Renders an impedance row as text with one-based index, file, cycle and step numbers.
        /// Frequency uses three decimals, temperature one, and other values five-digit exponent
        /// form.
        /// </summary>
        public static string[] GetEisUnitTextArray(int index, Data.SMData.UnitSMEisData used, int timeFormat = 1)
        {
            List<string> str = new List<string>();
            string numberFormat = "{0:E5}";
            str.Add((index + 1).ToString(CultureInfo.InvariantCulture));
            str.Add(GetTimeSpanString(used.TestTime, timeFormat));
            str.Add((used.FileNo + 1).ToString(CultureInfo.InvariantCulture));
            str.Add(GetTimeSpanString(used.FileTime, timeFormat));
            str.Add((used.CycleNo + 1).ToString(CultureInfo.InvariantCulture));
            str.Add(GetTimeSpanString(used.CycleTime, timeFormat));
            str.Add((used.StepNo + 1).ToString(CultureInfo.InvariantCulture));
            str.Add(GetTimeSpanString(used.StepTime, timeFormat));
            str.Add(String.Format(CultureInfo.InvariantCulture, "{0:F3}", used.Frequency));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Zre));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Zim));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Zmag));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.ZPhase));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Vdc));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Idc));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Vac));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Iac));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Eoc));
            str.Add(String.Format(CultureInfo.InvariantCulture, "{0:F1}", used.Temperature));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Aux[0]));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Aux[1]));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Aux[2]));
            str.Add(used.Setting);
            return str.ToArray();
        }

        /// <summary>
        /// Same columns as the overload above, except that temperature is written with two
        /// decimals.
        /// </summary>
        public static string[] GetEisUnitTextArray(int index, Data.SMData.UnitSMEisData used, eFormat format, int timeFormat = 1)
        {
            List<string> str = new List<string>();
            string numberFormat = "{0:E5}";
            string numberFormat2 = numberFormat;
            str.Add((index + 1).ToString(CultureInfo.InvariantCulture));
            str.Add(GetTimeSpanString(used.TestTime, timeFormat));
            str.Add((used.FileNo + 1).ToString(CultureInfo.InvariantCulture));
            str.Add(GetTimeSpanString(used.FileTime, timeFormat));
            str.Add((used.CycleNo + 1).ToString(CultureInfo.InvariantCulture));
            str.Add(GetTimeSpanString(used.CycleTime, timeFormat));
            str.Add((used.StepNo + 1).ToString(CultureInfo.InvariantCulture));
            str.Add(GetTimeSpanString(used.StepTime, timeFormat));
            str.Add(String.Format(CultureInfo.InvariantCulture, "{0:F3}", used.Frequency));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Zre));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Zim));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Zmag));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.ZPhase));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat2, used.Vdc));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Idc));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Vac));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Iac));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat2, used.Eoc));
            str.Add(String.Format(CultureInfo.InvariantCulture, "{0:F2}", used.Temperature));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Aux[0]));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Aux[1]));
            str.Add(String.Format(CultureInfo.InvariantCulture, numberFormat, used.Aux[2]));
            str.Add(used.Setting);
            return str.ToArray();
        }
        /// <summary>
        /// Gives the same general columns as the text form but as raw values, with TimeSpans left
        /// unformatted. There is no resistance column, so indices after voltage do not line up with
        /// the text array.
        /// </summary>
        public static object[] GetUnitObjArray(int index, UnitReportGeneralData urgd)
        {
            List<object> str = new List<object>();
            str.Add(index + 1);
            str.Add(urgd.TestTime);
            str.Add(urgd.CycleNo + 1);
            str.Add(urgd.CycleTime);
            str.Add(urgd.StepNo + 1);
            str.Add(urgd.StepTime);
            str.Add(urgd.Current);
            str.Add(urgd.Voltage);
            str.Add(urgd.Auxs[0]);
            str.Add(urgd.Auxs[1]);
            str.Add(urgd.Auxs[2]);
            str.Add(urgd.Temperature);
            str.Add(urgd.Ocp);
            str.Add(urgd.Power);
            str.Add(urgd.Load);
            str.Add(urgd.AccQ);
            str.Add(urgd.AbsQ);
            str.Add(urgd.Range);
            return str.ToArray();
        }

        /// <summary>
        /// The cycle object row starts with the one-based cycle number and has no running index
        /// column.
        /// </summary>
        public static object[] GetUnitObjArray(int index, UnitReportCycleData urcd)
        {
            List<object> str = new List<object>();
            str.Add(urcd.CycleNo + 1);
            str.Add(urcd.ChgQ);
            str.Add(urcd.DChgQ);
            str.Add(urcd.AccQ);
            str.Add(urcd.ChgEgy);
            str.Add(urcd.DChgEgy);
            str.Add(urcd.AccEgy);
            str.Add(urcd.CoulEff);
            str.Add(urcd.EgyEff);
            str.Add(urcd.ChgQ_Q0);
            str.Add(urcd.DchgQ_Q0);
            str.Add(urcd.MaxV);
            str.Add(urcd.ChgLastV);
            str.Add(urcd.DChgLastV);
            str.Add(urcd.ChgQs);
            str.Add(urcd.DChgQs);
            return str.ToArray();
        }
        /// <summary>
        /// The impedance object row has no Vac or Iac entries, so its positions differ from the
        /// text form after Idc.
        /// </summary>
        public static object[] GetUnitObjArray(int index, Data.SMData.UnitSMEisData used)
        {
            List<object> str = new List<object>();
            str.Add(index + 1);
            str.Add(used.TestTime);
            str.Add((used.FileNo + 1));
            str.Add((used.FileTime));
            str.Add((used.CycleNo + 1));
            str.Add((used.CycleTime));
            str.Add((used.StepNo + 1));
            str.Add((used.StepTime));
            str.Add((used.Frequency));
            str.Add((used.Zre));
            str.Add((used.Zim));
            str.Add((used.Zmag));
            str.Add((used.ZPhase));
            str.Add((used.Vdc));
            str.Add((used.Idc));
            str.Add((used.Eoc));
            str.Add((used.Temperature));
            str.Add((used.Aux[0]));
            str.Add((used.Aux[1]));
            str.Add((used.Aux[2]));
            str.Add(used.Setting);
            return str.ToArray();
        }
        /// <summary>
        /// Collects the general rows from a mixed report list and skips other types. Charge fields
        /// are rescaled when the file's stored unit (dhv.UnitCoulomb) differs from the requested
        /// one.
        /// </summary>
        public static List<UnitReportGeneralData> GetGeneralDataListInReportList(List<object> objList, DataHeaderValues dhv, bool unitCoulomb)
        {
            List<UnitReportGeneralData> urgdList = new List<UnitReportGeneralData>();

            for (int i = 0; i < objList.Count; i++)
            {
                if (objList[i] is UnitReportGeneralData)
                {
                    UnitReportGeneralData urgd = (UnitReportGeneralData)objList[i];
                    // Example: a stored AccQ of 72 (ampere-seconds) requested in ampere-hours
                    // becomes 72 / 3600 = 0.02. When both flags agree, values pass through
                    // unchanged.
                    if (dhv.UnitCoulomb && !unitCoulomb)
                    {
                        urgd.AbsQ /= 3600;
                        urgd.AccAbsQ /= 3600;
                        urgd.AccQ /= 3600;
                        urgd.ChgQ /= 3600;
                        urgd.DchgQ /= 3600;
                        urgd.StepAbsQ /= 3600;
                        urgd.DVDQ /= 3600;
                    }
                    else if (!dhv.UnitCoulomb && unitCoulomb)
                    {
                        urgd.AbsQ *= 3600;
                        urgd.AccAbsQ *= 3600;
                        urgd.AccQ *= 3600;
                        urgd.ChgQ *= 3600;
                        urgd.DchgQ *= 3600;
                        urgd.StepAbsQ *= 3600;
                        urgd.DVDQ *= 3600;
                    }
                    urgdList.Add((UnitReportGeneralData)objList[i]);
                }
            }
            return urgdList;
        }
        /// <summary>
        /// Cycle counterpart of the method above: it keeps only cycle rows and rescales their
        /// charge fields by 3600 in the needed direction.
        /// </summary>
        public static List<UnitReportCycleData> GetCycleDataListInReportList(List<object> objList, DataHeaderValues dhv, bool unitCoulomb)
        {
            List<UnitReportCycleData> urcdList = new List<UnitReportCycleData>();
            for (int i = 0; i < objList.Count; i++)
            {
                if (objList[i] is UnitReportCycleData)
                {
                    UnitReportCycleData urcd = (UnitReportCycleData)objList[i];
                    if (dhv.UnitCoulomb && !unitCoulomb)
                    {
                        urcd.AccQ /= 3600;
                        urcd.AccQ_Q0 /= 3600;
                        urcd.ChgQ /= 3600;
                        urcd.ChgQs /= 3600;
                        urcd.DChgQ /= 3600;
                        urcd.DChgQs /= 3600;
                    }
                    else if (!dhv.UnitCoulomb && unitCoulomb)
                    {
                        urcd.AccQ *= 3600;
                        urcd.AccQ_Q0 *= 3600;
                        urcd.ChgQ *= 3600;
                        urcd.ChgQs *= 3600;
                        urcd.DChgQ *= 3600;
                        urcd.DChgQs *= 3600;
                    }
                    urcdList.Add(urcd);
                }
            }
            return urcdList;
        }
        /// <summary>
        /// Reads one record into urd using the header's column list. It returns 0 on success, −2 at
        /// end of stream or on an unexpected error, and −1 on an I/O error.
        /// </summary>
        public static int ReadBinary(FileStream fs, DataHeader binheader, out UnitRawData urd)
        {
            long prevPos = fs.Position;
            try
            {
                urd = new UnitRawData();
                BinaryReader br = new BinaryReader(fs);
                // At end of stream, urd is an empty record rather than null, so callers should
                // check the return code first.
                if (fs.Length == fs.Position)
                {
                    return -2;
                }
                // Columns must be read in header order and with their declared types, because the
                // stream holds no separators or field tags.
                for (int i = 0; i < binheader.ColumnList.Count; i++)
                {
                    object obj = null;
                    if (binheader.ColumnList[i].DataType == typeof(int))
                    {
                        obj = br.ReadInt32();
                    }
                    else if (binheader.ColumnList[i].DataType == typeof(long))
                    {
                        obj = br.ReadInt64();
                    }
                    else if (binheader.ColumnList[i].DataType == typeof(byte))
                    {
                        obj = br.ReadByte();
                    }
                    else if (binheader.ColumnList[i].DataType == typeof(string))
                    {
                        obj = br.ReadString();
                    }
                    else if (binheader.ColumnList[i].DataType == typeof(double))
                    {
                        obj = br.ReadDouble();
                    }
                    // A column whose name is not matched is still read, which keeps the stream
                    // aligned for the columns after it.
                    switch (binheader.ColumnList[i].Name)
                    {
                        case "CHANNEL":
                            urd.Channel = (int)obj;
                            break;
                        case "TEST TIME":
                            // Time columns are stored as tick counts (100 ns units) and rebuilt
                            // into TimeSpans.
                            urd.TestTime = new TimeSpan((long)obj);
                            break;
                        case "STEP TIME":
                            urd.StepTime = new TimeSpan((long)obj);
                            break;
                        case "CYCLE TIME":
                            urd.CycleTime = new TimeSpan((long)obj);
                            break;
                        case "STEP INDEX":
                            urd.StepIndex = (int)obj;
                            break;
                        case "TOTAL STEP":
                            urd.TotalStep = (int)obj;
                            break;
                        case "CYCLE INDEX":
                            urd.CycleIndex = (int)obj;
                            break;
                        case "RUN STATUS":
                            // Each case's cast must match the column's declared type. A mismatch
                            // throws, ends up in the general catch, and returns −2.
                            urd.RunStatus = (eDevRunStatus)obj;
                            break;
                        case "RUNNING STATUS":
                            urd.RunningStatus = (eRunningStatus)obj;
                            break;
                        case "CELL STATUS":
                            urd.CellStatus = (eCellStatus)obj;
                            break;
                        case "I RANGE INDEX":
                            urd.IRange = (int)obj;
                            break;
                        case "I RANGE":
                            urd.IRangeString = (string)obj;
                            break;
                        case "VOLTAGE":
                            urd.Voltage = (double)obj;
                            break;
                        case "CURRENT":
                            urd.Current = (double)obj;
                            break;
                        case "AUX. VOLTAGE":
                            urd.Auxiliary = (double)obj;
                            break;
                        case "TEMPERATURE":
                            urd.Temperature = (double)obj;
                            break;
                        case "OCP":
                            urd.Ocp = (double)obj;
                            break;
                    }
                }
                return 0;
            }
            catch (IOException)
            {
                // On an I/O error the stream is rewound to where this record began, so a retry
                // re-reads the whole record instead of resuming mid-record.
                urd = null;
                fs.Position = prevPos;
                return -1;
            }
            catch (Exception)
            {
                // Other errors leave the stream wherever reading stopped.
                urd = null;
                return -2;

            }
        }

        /// <summary>
        /// Deserializes the header at the stream's current position, leaving the stream after it
        /// where records begin. It returns null on any failure, so callers must check before
        /// passing the result to ReadBinary.
        /// </summary>
        public static DataHeader ReadHeader(FileStream fs)
        {
            DataHeader header = null;
            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                // The binder decides which type each serialized type name resolves to during
                // deserialization.
                bf.Binder = new PreMergeToMergedDeserializationBinder();
                header = (DataHeader)bf.Deserialize(fs);
            }
            catch (Exception)
            {
                // Any error, including a stream that holds no DataHeader, comes back as null
                // rather than an exception.
                return null;
            }
            return header;
        }
        #endregion
    }
}
