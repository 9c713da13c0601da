/*
 * Reads battery-test records one at a time and turns them into per-record report rows and
 * per-cycle summary rows. Running totals are carried between calls in instance fields, such as the
 * previous time, step, cycle, voltage sums and accumulated charge and energy. ReadRfdDatas and
 * AnalysisSM0 take one record per call and detect step and cycle changes against that stored
 * state. When the cycle number changes or input ends, they emit a cycle summary through
 * SetRfdCycleData or SetWrdCycleData before the per-cycle fields are reset, so records must be fed
 * in file order from a fresh state. WRD reading and analysis are routed by the header's version
 * string, and Analysis routes by file type. CalcDqDvData and CalcIRData are later passes over the
 * finished _urgdList, working on its TotalStep groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonLib;
using WbcsData;
using Rfd = LantaDor.Data.RfdDataFile;
using SM = LantaDor.Data.SMData;

namespace LantaDor.Data
{
    public partial class DataFileReader
    {
        #region 内部用

        /// <summary>
        /// Closes out the cycle whose last-record values are still held in the _prev fields, so it
        /// has to run before those fields are reset or overwritten by the next cycle's first
        /// record. Charge and discharge totals are folded into the accumulated totals only here,
        /// which is why per-record AccQ adds the current cycle's figures onto _PrevAccQ.
        /// </summary>
        private UnitReportCycleData SetRfdCycleData()
        {
            // Discharge values may be stored signed, so Math.Abs is taken: net charge adds charge
            // minus discharge, and the absolute total adds both. With 2.0 charged and -1.9
            // discharged, AccQ grows by 0.1 and AccAbsQ by 3.9.
            _PrevAccQ += _prevChgQ - Math.Abs(_prevDchgQ);
            _PrevAccEgy += _PrevChgEgy - Math.Abs(_PrevDchgEgy);
            _PrevAccAbsQ += _prevChgQ + Math.Abs(_prevDchgQ);

            // The first summarised cycle sets the baselines: _Q0 is the accumulated charge after
            // it, and _ChQ0 and _DchQ0 are its charge and discharge, used below as the 100 percent
            // reference.
            if (_FirstCycle)
            {
                _Q0 = _PrevAccQ;
                _ChQ0 = _prevChgQ;
                _DchQ0 = Math.Abs(_prevDchgQ);

                _FirstCycle = false;
            }

            var ourcd = new UnitReportCycleData();
            var seqData = _dataHeaderValues.seqDataSet.SeqDataList.First();

            ourcd.CycleNo = _PrevCycNo;
            ourcd.ChgQ = _prevChgQ;
            ourcd.DChgQ = Math.Abs(_prevDchgQ);
            ourcd.AccQ = _PrevAccQ;
            ourcd.ChgEgy = _PrevChgEgy;
            ourcd.DChgEgy = Math.Abs(_PrevDchgEgy);
            ourcd.AccEgy = _PrevAccEgy;
            // Efficiencies are percentages, and a zero denominator gives 0. With 2.0 charged and
            // 1.9 discharged, CoulEff is 95. A later cycle charging 1.8 against a first-cycle 2.0
            // gets ChgQ_Q0 of 90.
            ourcd.CoulEff = (_prevChgQ == 0) ? 0.0000 : ((Math.Abs(_prevDchgQ) / _prevChgQ) * 100.0000);
            ourcd.EgyEff = (_PrevChgEgy == 0) ? 0.0000 : ((Math.Abs(_PrevDchgEgy) / _PrevChgEgy) * 100.0000);
            ourcd.ChgQ_Q0 = (_ChQ0 == 0) ? 0.0000 : ((Math.Abs(_prevChgQ) / _ChQ0) * 100.0000);
            ourcd.DchgQ_Q0 = (_DchQ0 == 0) ? 0.0000 : ((Math.Abs(_prevDchgQ) / _DchQ0) * 100.0000);
            ourcd.MaxV = _PrevMaxV;
            ourcd.MinV = _PrevMinV;
            // Averages divide the per-record voltage sums by the matching record counts; a cycle
            // with no charging records reports 0 instead of dividing by zero.
            ourcd.ChgVAvg = (_CycChgDataCnt == 0) ? 0.0000 : (_PrevChgVAvg / _CycChgDataCnt);
            ourcd.DChgVAvg = (_CycDchgDataCnt == 0) ? 0.0000 : (_PrevDchgVAvg / _CycDchgDataCnt);
            ourcd.VAvg = (_CycDataCnt == 0) ? 0.0000 : (_PrevVAvg / _CycDataCnt);
            ourcd.ChgLastV = _PrevChgLastV;
            ourcd.DChgLastV = _PrevDchgLastV;
            // Specific capacity divides by the cell weight of the first sequence entry. First()
            // throws on an empty list, and inside ReadRfdDatas that lands in the catch, so the
            // call returns -1.
            ourcd.ChgQs = (seqData.Report.CellWeight == 0) ? 0.0000 : (_prevChgQ / seqData.Report.CellWeight);
            ourcd.DChgQs = (seqData.Report.CellWeight == 0) ? 0.0000 : (Math.Abs(_prevDchgQ) / seqData.Report.CellWeight);

            // Net charge since the first cycle's baseline, so the first cycle itself reports 0.
            ourcd.AccQ_Q0 = _PrevAccQ - _Q0;
            ourcd.ChgPwr = _PrevChgPwr;
            ourcd.DchgPwr = _PrevDchgPwr;

            // The conversion is applied to the finished row, after every value above has been
            // computed.
            if (_UnitC)
            {
                ourcd.ConvertUnitC();
            }

            return ourcd;
        }

        /// <summary>
        /// Same bookkeeping as SetRfdCycleData, used for WRD and SM data, with three differences.
        /// Discharge charge and energy are stored as held, without Math.Abs. The charge and
        /// discharge voltage averages divide by the cycle's charge or discharge capacity rather
        /// than by a record count. VAvg is derived from those two side averages.
        /// </summary>
        private UnitReportCycleData SetWrdCycleData()
        {
            _PrevAccQ += _prevChgQ - Math.Abs(_prevDchgQ);
            _PrevAccEgy += _PrevChgEgy - Math.Abs(_PrevDchgEgy);
            _PrevAccAbsQ += _prevChgQ + Math.Abs(_prevDchgQ);

            if (_FirstCycle)
            {
                _Q0 = _PrevAccQ;
                _ChQ0 = _prevChgQ;
                _DchQ0 = Math.Abs(_prevDchgQ);

                _FirstCycle = false;
            }

            var ourcd = new UnitReportCycleData();
            var seqData = _dataHeaderValues.seqDataSet.SeqDataList.First();

            ourcd.CycleNo = _PrevCycNo;
            ourcd.ChgQ = _prevChgQ;
            ourcd.DChgQ = _prevDchgQ;
            ourcd.AccQ = _PrevAccQ;
            ourcd.ChgEgy = _PrevChgEgy;
            ourcd.DChgEgy = _PrevDchgEgy;
            ourcd.AccEgy = _PrevAccEgy;
            ourcd.CoulEff = (_prevChgQ == 0) ? 0.0000 : ((Math.Abs(_prevDchgQ) / _prevChgQ) * 100.0000);
            ourcd.EgyEff = (_PrevChgEgy == 0) ? 0.0000 : ((Math.Abs(_PrevDchgEgy) / _PrevChgEgy) * 100.0000);
            ourcd.ChgQ_Q0 = (_ChQ0 == 0) ? 0.0000 : ((Math.Abs(_prevChgQ) / _ChQ0) * 100.0000);
            ourcd.DchgQ_Q0 = (_DchQ0 == 0) ? 0.0000 : ((Math.Abs(_prevDchgQ) / _DchQ0) * 100.0000);
            ourcd.MaxV = _PrevMaxV;
            ourcd.MinV = _PrevMinV;
            ourcd.ChgVAvg = (_prevChgQ == 0) ? 0.0000 : (_PrevChgVAvg / _prevChgQ);
            ourcd.DChgVAvg = (_prevDchgQ == 0) ? 0.0000 : (_PrevDchgVAvg / _prevDchgQ);
            // VAvg is the plain mean of the two side averages, or the one side that has samples.
            ourcd.VAvg = _CycChgDataCnt == 0 ? ourcd.DChgVAvg : _CycDchgDataCnt == 0 ? ourcd.ChgVAvg : ((ourcd.ChgVAvg + ourcd.DChgVAvg) / 2);
            ourcd.ChgLastV = _PrevChgLastV;
            ourcd.DChgLastV = _PrevDchgLastV;
            ourcd.ChgQs = (seqData.Report.CellWeight == 0) ? 0.0000 : (_prevChgQ / seqData.Report.CellWeight);
            ourcd.DChgQs = (seqData.Report.CellWeight == 0) ? 0.0000 : (_prevDchgQ / seqData.Report.CellWeight);

            ourcd.AccQ_Q0 = _PrevAccQ - _Q0;
            ourcd.ChgPwr = _PrevChgPwr;
            ourcd.DchgPwr = _PrevDchgPwr;

            if (_UnitC)
            {
                ourcd.ConvertUnitC();
            }

            return ourcd;
        }

        /// <summary>
        /// Raw read used to collect records: each successful read is wrapped unprocessed into
        /// _rdList. Returns -1 at end of data, on a read error or on any exception, otherwise 0,
        /// and touches no running state.
        /// </summary>
        private int ReadRfdDatas()
        {
            try
            {
                Rfd.ResultData data = default(Rfd.ResultData);
                if (Rfd.ReadData(_mainStream, ref data) < 0)
                    return -1;
                var rdItem = new UnitRawDataBase(true, new Rfd.UnitRfdData(data));
                _rdList.Add(rdItem);
            }
            catch (Exception)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Reads and processes one RFD record. It returns 0 with ourgd set, and ourcd set too when
        /// this record starts a new cycle. It returns -2 when the record's time is not after the
        /// previous one, leaving all state untouched so the record is skipped, and -1 at end of
        /// data or on any exception.
        /// </summary>
        private int ReadRfdDatas(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd)
        {
            ourgd = null;
            ourcd = null;

            try
            {
                Rfd.ResultData data = default(Rfd.ResultData);
                if (Rfd.ReadData(_mainStream, ref data) < 0)
                {
                    // At end of data the last cycle is still open; it is summarised only if it
                    // received records, and the final record count is written to the header.
                    if (_CycDataCnt > 0)
                    {
                        ourcd = SetRfdCycleData();
                    }

                    _dataHeaderValues.DataCount = _DataCount;

                    return -1;
                }

                // This check runs before any state changes, so a duplicate or backwards timepoint
                // cannot bump the step or cycle counters.
                if (_PrevTime >= data.timepoint) return -2;

                // A change of step number resets step time, counts a new TotalStep and stores the
                // step's first voltage, the reference for the voltage change used in DVDQ below.
                if (_StepNo != (int)data.stepno)
                {
                    _StepNo = (int)data.stepno;
                    _StepTime = 0;
                    _TotalStep++;
                    // Ocp is the last voltage of the previous step, taken only when that record
                    // was at rest, before _PrevVolt moves on to this step's first voltage.
                    if (_PrevCurr == 0)
                        _Ocp = _PrevVolt;
                    _PrevVolt = data.voltage;
                    _prevQ = data.capacity;
                    _FirstStepV = data.voltage;
                    _ChangeStep = true;
                    _prevStepQM = 0;
                    _prevStepQP = 0;
                }

                // Cycle detection follows step detection. SetRfdCycleData runs before the resets
                // and before this record overwrites the _prev fields, so the summary describes the
                // cycle that just ended. Max and min voltage restart from this record's voltage.
                if (_PrevCycNo != data.cycleno)
                {
                    if (_CycDataCnt > 0)
                    {
                        ourcd = SetRfdCycleData();
                    }

                    _PrevCycNo = (int)data.cycleno;
                    _CycleTime = 0;
                    _CycDataCnt = 0;
                    _CycChgDataCnt = 0;
                    _CycDchgDataCnt = 0;
                    _PrevMaxV = data.voltage;
                    _PrevMinV = data.voltage;
                    _PrevChgVAvg = 0;
                    _PrevDchgVAvg = 0;
                    _PrevVAvg = 0;
                    _PrevChgLastV = 0;
                    _PrevDchgLastV = 0;
                    _prevAbsQ = 0;
                    _prevStepQM = 0;
                    _prevStepQP = 0;
                }

                // Times are in seconds. After a reset, step time still gains the gap from the
                // previous step's last record: a previous record at 100 s and this one at 105 s
                // gives StepTime 5 s.
                _StepTime = _StepTime + (data.timepoint - _PrevTime);
                _CycleTime = _CycleTime + (data.timepoint - _PrevTime);
                _PrevTime = data.timepoint;

                // Holds the voltage change since the step's first record, the denominator of DVDQ.
                var capacity = Math.Abs(data.voltage - _FirstStepV);

                var dq = CalcDq(_ChangeStep, data.current, data.chgcapacity, Math.Abs(data.discapacity));
                // The record's charge and discharge values are treated as running totals for the
                // current cycle and added onto the totals closed at the end of earlier cycles.
                var accQ = _PrevAccQ + (Math.Abs(data.chgcapacity) - Math.Abs(data.discapacity));
                var accEgy = _PrevAccEgy + (Math.Abs(data.chgenergy) - Math.Abs(data.disenergy));

                // Step charge for each direction sums the absolute capacity of every charging or
                // discharging record in the step; rest records add to neither.
                if (data.current > 0)
                {
                    _prevStepQP += Math.Abs(data.capacity);
                }
                else if (data.current < 0)
                {
                    _prevStepQM += Math.Abs(data.capacity);
                }


                ourgd = new UnitReportGeneralData();

                ourgd.FileNo = 0;
                // TimeSpan ticks are 100 ns, so seconds are multiplied by 10,000,000: a timepoint
                // of 12.5 gives 125,000,000 ticks.
                ourgd.TestTime = new TimeSpan((long)(data.timepoint * 10000000));
                ourgd.CycleNo = (int)data.cycleno;
                ourgd.CycleTime = new TimeSpan((long)(_CycleTime * 10000000));
                ourgd.StepNo = (int)data.stepno;
                ourgd.TotalStep = _TotalStep;
                ourgd.StepTime = new TimeSpan((long)(_StepTime * 10000000));
                ourgd.Current = data.current;
                ourgd.Voltage = data.voltage;
                ourgd.Auxiliary = data.voltage2;
                ourgd.Auxs = new double[] { data.voltage2, data.voltage3, 0.0 };
                ourgd.Temperature = data.temp;
                ourgd.Ocp = _Ocp;
                ourgd.Range = "Unknown";
                ourgd.Rest = (data.current == 0) ? true : false;
                ourgd.Power = data.power;
                ourgd.Load = data.load;
                ourgd.AccQ = accQ;
                ourgd.AbsQ = CalcAbsQ(data.current, Math.Abs(data.chgcapacity), Math.Abs(data.discapacity));
                // Rest records report 0; other records report the sum for their own direction.
                ourgd.StepAbsQ = data.current == 0 ? 0 : data.current > 0 ? _prevStepQP : _prevStepQM;
                ourgd.AccAbsQ = _PrevAccAbsQ + (Math.Abs(data.chgcapacity) + Math.Abs(data.discapacity));
                ourgd.AccWh = accEgy;
                ourgd.ChgPwr = data.chgpower;
                ourgd.DchgPwr = data.dispower;
                ourgd.ChgQ = Math.Abs(data.chgcapacity);
                ourgd.DchgQ = Math.Abs(data.discapacity);
                ourgd.ChgWh = Math.Abs(data.chgenergy);
                ourgd.DchgWh = Math.Abs(data.disenergy);
                // A voltage change of zero, as on a step's first record, gives DVDQ 0 instead of a
                // division by zero.
                ourgd.DVDQ = (capacity == 0) ? 0.0 : (dq / capacity);

                if (_UnitC)
                {
                    ourgd.ConvertUnitC();
                }

                // State for the next call is updated only after the row is built, because the
                // row's computations read the previous record's values.
                _DataCount++;
                _CycDataCnt++;
                _PrevTime = data.timepoint;
                _PrevVolt = data.voltage;
                _PrevCurr = data.current;
                // These keep the last record's values, which SetRfdCycleData later reads as the
                // cycle's totals.
                _prevChgQ = data.chgcapacity;
                _prevDchgQ = data.discapacity;
                _prevAbsQ = ourgd.AbsQ;
                _PrevChgEgy = data.chgenergy;
                _PrevDchgEgy = data.disenergy;
                _PrevMaxV = Math.Max(_PrevMaxV, data.voltage);
                _PrevMinV = Math.Min(_PrevMinV, data.voltage);

                // Charging and discharging records feed separate voltage sums and counts for the
                // cycle averages, and keep the last voltage and power seen in each direction; rest
                // records count only in the overall sum.
                if (data.current > 0)
                {
                    _CycChgDataCnt++;
                    _PrevChgVAvg += data.voltage;
                    _PrevChgLastV = data.voltage;
                    _PrevChgPwr = data.power;
                }
                else if (data.current < 0)
                {
                    _CycDchgDataCnt++;
                    _PrevDchgVAvg += data.voltage;
                    _PrevDchgLastV = data.voltage;
                    _PrevDchgPwr = data.power;
                }

                _PrevVAvg += data.voltage;
            }
            catch (Exception)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Reads the next record straight into data without processing; returns false at end of
        /// data or on a read error.
        /// </summary>
        public bool ReadRfdData(out Rfd.ResultData data)
        {
            data = new Rfd.ResultData();

            if (Rfd.ReadData(_mainStream, ref data) < 0)
                return false;
            return true;
        }


        /// <summary>
        /// Returns the next record boxed, or null at end of data, and stores its cycle number in
        /// _CurrCycle.
        /// </summary>
        public object ReadRfdData()
        {
            Rfd.ResultData data = default(Rfd.ResultData);

            if (Rfd.ReadData(_mainStream, ref data) < 0)
                return null;
            _CurrCycle = (int)data.cycleno;
            return data;
        }

        #endregion

        private int ReadWrdDatas(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd)
        {
            var ret = -1;
            ourgd = null;
            ourcd = null;


            switch (_dataHeaderBase.Version)
            {
                case "1.0.0.0":
                case "1.1.0.0":
                    ret = ReadWrdDatas_T0(out ourgd, out ourcd);
                    break;
                case "1.2.0.0":
                case "1.3.0.0":
                case "1.4.0.0":
                case "1.5.0.0":
                    ret = ReadWrdDatas_2(out ourgd, out ourcd);
                    break;
                case "1.6.0.0":
                case "Import":
                    ret = ReadWrdDatas_3(out ourgd, out ourcd);
                    break;
            }

            return ret;
        }

        private int ReadWrdDatas()
        {
            var ret = -1;


            switch (_dataHeaderBase.Version)
            {
                case "1.0.0.0":
                    ret = ReadWrdDatas_0();
                    break;
                case "1.1.0.0":
                    ret = ReadWrdDatas_1();
                    break;
                case "1.2.0.0":
                case "1.3.0.0":
                case "1.4.0.0":
                case "1.5.0.0":
                    ret = ReadWrdDatas_2();
                    break;
                case "1.6.0.0":
                case "Import":
                    ret = ReadWrdDatas_3();
                    break;
            }

            return ret;
        }

        private int ReadWrdDatas1()
        {
            var ret = -1;


            switch (_dataHeaderBase.Version)
            {
                case "1.0.0.0":
                    ret = ReadWrdDatas_0();
                    break;
                case "1.1.0.0":
                    ret = ReadWrdDatas_11();
                    break;
                case "1.2.0.0":
                case "1.3.0.0":
                case "1.4.0.0":
                case "1.5.0.0":
                    ret = ReadWrdDatas_21();
                    break;
                case "1.6.0.0":
                case "Import":
                    ret = ReadWrdDatas_31();
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Replaces DVDQ on the last record of each step with the change in net charge (ChgQ minus
        /// DchgQ) over the change in voltage since the last record of the previous step, and sets
        /// EnDVDQ. Other records keep the values set while reading. A null list is left alone, and
        /// an empty one yields no groups.
        /// </summary>
        public void CalcDqDvData()
        {
            var urgdDict = new Dictionary<int, List<UnitReportGeneralData>>();
            if (_urgdList == null) return;
            // Groups are built in order of each TotalStep's first appearance; the loop below
            // treats consecutive entries as consecutive steps.
            foreach (var urgd in _urgdList)
            {
                if (!urgdDict.ContainsKey(urgd.TotalStep))
                {
                    var urgdItem = new List<UnitReportGeneralData>();
                    urgdDict.Add(urgd.TotalStep, urgdItem);
                }

                urgdDict[urgd.TotalStep].Add(urgd);
            }

            var dictItems = (System.Collections.IDictionaryEnumerator)urgdDict.GetEnumerator();
            var FirstStepData = true;
            double prevV = 0, prevChq = 0, prevDChq = 0;
            while (dictItems.MoveNext())
            {
                var data = (List<UnitReportGeneralData>)dictItems.Value;
                if (FirstStepData)
                {
                    // The first step has no previous step, so its reference voltage is the Ocp of
                    // its first record and its charge change is its own net charge.
                    prevV = data.First().Ocp;
                    var dV = Math.Abs(data.Last().Voltage - prevV);
                    var dQ = data.Last().ChgQ - data.Last().DchgQ;
                    data.Last().DVDQ = (dV == 0) ? 0 : (dQ / dV);
                    data.Last().EnDVDQ = true;
                    prevV = data.Last().Voltage;
                    prevChq = data.Last().ChgQ;
                    prevDChq = data.Last().DchgQ;
                    FirstStepData = false;
                    continue;
                }

                // Example: the previous step ended at 3.60 V with ChgQ 1.0 and DchgQ 0, and this
                // step ends at 3.70 V with ChgQ 1.5 and DchgQ 0. That gives dq 0.5 over 0.10 V, so
                // DVDQ is 5.0.
                var capacity = Math.Abs(data.Last().Voltage - prevV);
                var dq = data.Last().ChgQ - prevChq - (data.Last().DchgQ - prevDChq);
                data.Last().DVDQ = (capacity == 0) ? 0 : (dq / capacity);
                data.Last().EnDVDQ = true;
                prevV = data.Last().Voltage;
                prevChq = data.Last().ChgQ;
                prevDChq = data.Last().DchgQ;
            }
        }

        /// <summary>
        /// Computes IR on IRCHARGE records step by step. Their voltages are collected per TotalStep
        /// group, and once enough are collected, each further IRCHARGE record gets a value from all
        /// voltages gathered so far. Each group starts with an empty list, so readings never mix
        /// across steps.
        /// </summary>
        public void CalcIRData()
        {
            if (_urgdList == null) return;
            var datas = _urgdList.GroupBy(urgd => urgd.TotalStep).ToList();

            foreach (var data in datas)
            {
                var irData = new List<double>();
                foreach (var item in data)
                {
                    if (item.CtrlType == eCoCtrlType.IRCHARGE)
                    {
                        // The step's entry in IrStepDict holds the divisor at index 0 as a double,
                        // and at index 1, as an int, the voltage count needed before computing.
                        var arg = (object[])IrStepDict[item.StepNo];
                        var trdlyCount = (int)arg[1];
                        irData.Add(item.Voltage);
                        if (irData.Count >= trdlyCount)
                        {
                            var stdrct = (double)arg[0];
                            // Index 0 is skipped and voltages are paired as (1,2), (3,4), and so
                            // on. With 5 or 6 voltages, inc is 2. With 4.00, 3.95, 4.01, 3.96 at
                            // indexes 1 to 4 and stdrct 0.5, the result is (0.1 + 0.1) / 2 = 0.1.
                            var inc = (irData.Count - 1) / 2;
                            // With one or two voltages there is no complete pair, so the record
                            // gets no IR.
                            if (inc == 0) continue;
                            var total = 0.0;
                            var result = 0.0;
                            for (int i = 1, j = 0; j < inc; j++, i += 2)
                            {
                                total += (irData[i] - irData[i + 1]) / stdrct;
                            }

                            result = total / inc;

                            item.IR = result;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the report lists for the file type read. Most paths set _urgdList and _urcdList,
        /// ZSharp sets only _usedList, and a type not listed leaves all of them unchanged.
        /// </summary>
        public void Analysis()
        {
            switch (_FileType)
            {
                case eFileType.WRD:
                    AnalysisWrd();
                    break;
                case eFileType.RFD:
                    AnalysisRfd();
                    break;
                case eFileType.WDF:
                    AnalysisWdf();
                    break;
                case eFileType.SDE:
                case eFileType.SDO:
                case eFileType.SEO:
                    AnalysisSM();
                    break;
                case eFileType.ZSharp:
                    AnalysisZSharp();
                    break;
                case eFileType.ZMF:
                case eFileType.WCD:
                case eFileType.CSV:
                    AnalysisZmf();
                    break;
            }
        }

        /// <summary>
        /// An unlisted header version leaves the lists as they were.
        /// </summary>
        private void AnalysisWrd()
        {
            switch (_dataHeaderBase.Version)
            {
                case "1.0.0.0":
                    AnalysisWrd1000(out _urgdList, out _urcdList);
                    break;
                case "1.1.0.0":
                    AnalysisWrd1100(out _urgdList, out _urcdList);
                    break;
                case "1.2.0.0":
                case "1.3.0.0":
                case "1.4.0.0":
                case "1.5.0.0":
                    AnalysisWrd1200(out _urgdList, out _urcdList);
                    break;
                case "1.6.0.0":
                case "Import":
                    AnalysisWrd1600(out _urgdList, out _urcdList);
                    break;
            }
        }

        private void AnalysisZSharp()
        {
            AnalysisZSharp(out _usedList);
        }

        private void AnalysisZmf()
        {
            AnalysisZmf(out _urgdList, out _urcdList, out _usedList);
        }

        private void AnalysisWdf()
        {
            AnalysisWdf(out _urgdList, out _urcdList, out _usedList);
        }

        private void AnalysisRfd()
        {
            AnalysisRfd(out _urgdList, out _urcdList);
        }

        /// <summary>
        /// Version "0" goes to AnalysisSM0, and "1" and "2" share AnalysisSM1; any other version
        /// does nothing.
        /// </summary>
        private void AnalysisSM()
        {
            switch (_dataHeaderBase.Version)
            {
                case "0":
                    AnalysisSM0(out _urgdList, out _urcdList, out _usedList);
                    break;
                case "1":
                case "2":
                    AnalysisSM1(out _urgdList, out _urcdList, out _usedList);
                    break;
            }
        }


        /// <summary>
        /// Processes one version-0 SM record, integrating current over time into per-cycle charge
        /// and energy. It returns true with ourgd set for a normal record and true with oused set
        /// for an EIS record. It returns false at end of input, for a record rejected by
        /// timeCorrection, or on an exception. A null urdb marks end of input and closes the last
        /// cycle.
        /// </summary>
        private bool AnalysisSM0(UnitRawDataBase urdb, out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd, out SM.UnitSMEisData oused, bool timeCorrection = true)
        {
            ourgd = null;
            ourcd = null;
            oused = null;

            try
            {
                if (urdb == null)
                {
                    if (_CycDataCnt > 0)
                    {
                        ourcd = SetWrdCycleData();
                    }
                    return false;
                }
                SM.UnitSMData usd = null;
                // The cast throws if RawData is not a version-0 record, and the catch then returns
                // false.
                var data = (SM.stDefTestData0)urdb.RawData;
                // Non-zero mType records are EIS data. They are returned as oused without touching
                // any running state, not even _PrevTestTime, so they leave step, cycle and charge
                // totals unchanged.
                if (data.mType == 0)
                {
                    usd = new SM.UnitSMData(data.mData.mNormal);
                }
                else
                {
                    oused = new SM.UnitSMEisData(data.mData.mEis);
                    oused.RawDataBase = urdb;
                    if (timeCorrection)
                    {
                        if (_PrevTestTime >= oused.TestTime) return false;
                    }
                    return true;
                }

                // With timeCorrection on, a record not later than the previous accepted one is
                // dropped before any state changes.
                if (timeCorrection)
                {
                    if (_PrevTestTime >= usd.TestTime) return false;
                }

                _PrevTestTime = usd.TestTime;

                // A new task number only marks the step's first record and clears the step charge
                // sums; TotalStep is counted separately below.
                if (_StepNo != usd.nTaskNo)
                {
                    _FirstStepData = true;
                    _StepNo = usd.nTaskNo;
                    _prevStepQP = 0;
                    _prevStepQM = 0;
                }

                // A new TotalStep is counted when task time goes backwards, not only when the task
                // number changes, so a task repeated by a loop counts as a new step each pass. The
                // first record also counts, because no step has been counted then.
                if (_PrevTotalStep < 0 || _PrevStepTime > usd.TaskTime)
                {
                    _FirstStepV = usd.voltage;
                    _PrevTotalStep++;
                    _ChangeStep = true;
                }
                _PrevStepTime = usd.TaskTime;

                // The cycle summary is taken before the resets. Charge, discharge and energy
                // restart from zero each cycle, so per-record values are cycle-to-date.
                // _PrevCycTime restarts at zero, so a cycle's first interval is the record's own
                // CycleTime.
                if (_PrevCycNo != usd.nCycle)
                {
                    if (_CycDataCnt > 0)
                    {
                        ourcd = SetWrdCycleData();
                    }

                    _PrevCycNo = usd.nCycle;
                    _StepNo = usd.nTaskNo;
                    _PrevCycTime = new TimeSpan(0);
                    _CycDataCnt = 0;
                    _CycChgDataCnt = 0;
                    _CycDchgDataCnt = 0;
                    _prevChgQ = 0;
                    _prevDchgQ = 0;
                    _prevAbsQ = 0;
                    _PrevChgEgy = 0;
                    _PrevDchgEgy = 0;
                    _PrevMaxV = usd.voltage;
                    _PrevMinV = usd.voltage;
                    _PrevChgVAvg = 0;
                    _PrevDchgVAvg = 0;
                    _PrevVAvg = 0;
                    _PrevChgLastV = 0;
                    _PrevDchgLastV = 0;
                    _FirstCycData = true;
                    _prevStepQP = 0;
                    _prevStepQM = 0;
                }

                // Interval since the previous record in hours, from cycle times: 30 s gives about
                // 0.00833 h.
                var currSTime = (usd.CycleTime - _PrevCycTime).TotalHours;
                var power = usd.voltage * usd.ampere;
                var load = (usd.ampere == 0.0) ? 0.0 : (usd.voltage / usd.ampere);
                var currAVal = CalcAvgI(_FirstStepData, _FirstCycData, usd.ampere, _PrevCurr);
                var prevVVal = CalcPrevV(_FirstStepData, _FirstCycData, usd.ampere, _PrevCurr, usd.voltage, _PrevVolt);
                // Interval charge is the CalcAvgI value times hours, and the record's own current
                // sign picks the total it joins. For example, 2.0 over 0.5 h adds 1.0 to charge,
                // and at 3.7 V adds 3.7 to charge energy. Discharge adds absolute values so its
                // totals grow, and rest records change neither.
                var delCurrQ = currAVal * currSTime;
                var currChQ = (usd.ampere > 0.0) ? _prevChgQ + delCurrQ : _prevChgQ;
                var currDchQ = (usd.ampere < 0.0) ? _prevDchgQ + Math.Abs(delCurrQ) : _prevDchgQ;
                var delCurrW = delCurrQ * usd.voltage;
                var currChW = (usd.ampere > 0.0) ? (_PrevChgEgy + delCurrW) : _PrevChgEgy;
                var currDchW = (usd.ampere < 0.0) ? (_PrevDchgEgy + Math.Abs(delCurrW)) : _PrevDchgEgy;

                // Accumulated values add this cycle's running totals onto the sums closed by
                // SetWrdCycleData at earlier cycle ends.
                var accQ = _PrevAccQ + (currChQ - currDchQ);
                var absQ = CalcAbsQ(usd.ampere, currChQ, currDchQ);
                var accAbsQ = _PrevAccAbsQ + (currChQ + currDchQ);
                var accW = _PrevAccEgy + (currChW - currDchW);

                var chgPwr = (usd.ampere > 0.0) ? power : 0.0;
                var chgDPwr = (usd.ampere < 0.0) ? power : 0.0;

                // Voltage change since the step's first record, used as the DVDQ denominator. It
                // is 0 on the record that starts a TotalStep, which gives DVDQ 0.
                var capacity = Math.Abs(usd.voltage - _FirstStepV);
                var dq = CalcDq(_ChangeStep, usd.ampere, currChQ, currDchQ);

                var dVDQ = (capacity == 0) ? 0.0 : (dq / capacity);

                // Step sums add the absolute interval charge in the record's direction. They are
                // cleared only on a task-number or cycle change.
                if (usd.ampere > 0)
                {
                    _prevStepQP += Math.Abs(delCurrQ);
                }
                else if (usd.ampere < 0)
                {
                    _prevStepQM += Math.Abs(delCurrQ);
                }

                _PrevCycTime = usd.CycleTime;
                _PrevCurr = usd.ampere;
                // The value from CalcPrevV is the trapezoid's previous voltage in SetChgDchgValue;
                // the raw voltage is kept for the next record after that call.
                _PrevVolt = prevVVal;
                _prevChgQ = currChQ;
                _prevDchgQ = currDchQ;
                _prevAbsQ = absQ;
                _PrevChgEgy = currChW;
                _PrevDchgEgy = currDchW;
                _PrevMaxV = Math.Max(_PrevMaxV, usd.voltage);
                _PrevMinV = Math.Min(_PrevMinV, usd.voltage);


                SetChgDchgValue(usd.ampere, usd.voltage, power, delCurrQ);
                _PrevVolt = usd.voltage;

                // The flags are cleared after this record's values are computed, so CalcAvgI and
                // CalcPrevV treat the next record as a continuation of the step and cycle.
                _FirstCycData = false;
                _FirstStepData = false;
                _DataCount++;
                _CycDataCnt++;

                ourgd = new UnitReportGeneralData();

                // FileNo takes the record's nBatStep, and Ocp and Range come from the record
                // itself rather than from reader state as in the RFD path.
                ourgd.FileNo = usd.nBatStep;
                ourgd.TestTime = usd.TestTime;
                ourgd.CycleNo = usd.nCycle;
                ourgd.CycleTime = usd.CycleTime;
                ourgd.StepNo = usd.nTaskNo;
                ourgd.TotalStep = _PrevTotalStep;
                ourgd.StepTime = usd.TaskTime;
                ourgd.Current = usd.ampere;
                ourgd.Voltage = usd.voltage;
                ourgd.Auxiliary = usd.Aux[0];
                ourgd.Auxs = usd.Aux;
                ourgd.Temperature = usd.temperature;
                ourgd.Ocp = usd.fOCP;
                ourgd.Range = usd.Setting;
                ourgd.Rest = (usd.ampere == 0.0) ? true : false;
                ourgd.Power = power;
                ourgd.Load = load;
                ourgd.AccQ = accQ;
                ourgd.AbsQ = absQ;
                ourgd.StepAbsQ = usd.ampere == 0 ? 0 : usd.ampere > 0 ? _prevStepQP : _prevStepQM;
                ourgd.AccAbsQ = accAbsQ;
                ourgd.AccWh = accW;
                ourgd.ChgPwr = chgPwr;
                ourgd.DchgPwr = chgDPwr;
                ourgd.ChgQ = currChQ;
                ourgd.DchgQ = currDchQ;
                ourgd.ChgWh = currChW;
                ourgd.DchgWh = currDchW;
                ourgd.DVDQ = dVDQ;

                if (_UnitC)
                {
                    ourgd.ConvertUnitC();
                }
                ourgd.RawDataBase = urdb;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
