/*
 * Turns raw rows from RFD, Z#, ZMF, WDF and WRD sources into report rows: per-sample general data,
 * per-cycle summaries and EIS points. The Analysis methods walk _rdList or take a single row. Each
 * row's step and cycle numbers are compared against fields held on the reader, such as _StepNo,
 * _PrevCycNo and _PrevCurr, so rows must arrive in file order and those fields must start from a
 * consistent state for each file. On a cycle change the accumulated cycle fields are first turned
 * into a cycle row and only then reset, and a final call with a null row flushes the last open
 * cycle. The WDF and WRD paths integrate averaged current over cycle time to derive capacity and
 * energy, while RFD takes the capacities the device reports; the ReadWrdDatas methods read one
 * record and append it to _rdList.
 */
using System;
using System.Collections.Generic;


using WbcsData;
using LantaDor.Data.SMData;
using LantaDor.Data.BZMData;
using static LantaDor.Data.DataFile;

using static LantaDor.Data.RfdDataFile;
using System.Numerics;

namespace LantaDor.Data
{
    /// <summary>
    /// DataCD3File.DataFile, WDF, BZM, ZMF, ZSHarp(CD2-Manual), RFD 파일을 열고 데이터 조회
    /// </summary>
    public partial class DataFileReader
    {
        #region AnalysisRfd
        /// <summary>
        /// 로우 데이터를 분석
        /// </summary>
        private bool AnalysisRfd(UnitRawDataBase urdb, out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd)
        {
            // Both outputs start null so every return path, including the catch, leaves them
            // assigned.
            ourgd = null;
            ourcd = null;

            try
            {
                // A null urdb and a RawData that is not UnitRfdData both land in the branch below,
                // which treats the row as end of input.
                UnitRfdData urd = urdb == null ? null : urdb.RawData as UnitRfdData;

                if (urd == null)
                {
                    //마지막데이터,,,아래 코드 실행 할 수있도록..
                    if (_CycDataCnt > 0)
                        ourcd = SetRfdCycleData();
                    // The header's data count is overwritten with the number of rows actually
                    // accepted, so rows dropped for non-increasing time are not counted.
                    _dataHeaderValues.DataCount = _DataCount;
                    return false;                    
                }

                // Rows whose timepoint does not exceed the last accepted one are dropped before
                // any state changes; since _PrevTime only moves forward, duplicates and
                // out-of-order rows are both discarded.
                if (_PrevTime >= urd.RfdData.timepoint)
                {
                    //timepoint가 안넘어가면 데이터를 빼고 가자
                    return false;
                }

                //WDF 타입 1번, 12번 파일의 경우 Total Step 정보가 없어, 자체 카운팅을 통해 추가함.
                if (_StepNo != (int)urd.RfdData.stepno)
                {
                    // Each change of step number restarts the step timer and adds one to
                    // _TotalStep, so a sequence of steps 1, 2, 1 counts as three transitions
                    // rather than two distinct steps.
                    _StepNo = (int)urd.RfdData.stepno;
                    _StepTime = 0f;
                    _TotalStep++;

                    //ocp - Current이전 0일때 전압을 OCP로...
                    if (_PrevCurr == 0f)
                        _Ocp = _PrevVolt;
                    // The OCP check above runs before _PrevVolt is replaced, so _Ocp takes the
                    // previous row's voltage, and only when that row had zero current.
                    _PrevVolt = urd.RfdData.voltage;
                    _prevQ = urd.RfdData.capacity;
                    // _FirstStepV anchors dStepV, the voltage moved since the step began, which is
                    // the divisor for DVDQ.
                    _FirstStepV = urd.RfdData.voltage;
                    _ChangeStep = true;
                    _prevStepQP = 0f;
                    _prevStepQM = 0f;
                }

                // The finished cycle is emitted through SetRfdCycleData while the per-cycle
                // accumulators still hold its values; clearing them first would report an empty
                // cycle.
                if (_PrevCycNo != urd.RfdData.cycleno)
                {
                    if (_CycDataCnt > 0)
                        ourcd = SetRfdCycleData();
                    _PrevCycNo = (int)urd.RfdData.cycleno;
                    _CycleTime = 0f;
                    _CycDataCnt = 0;
                    _CycChgDataCnt = 0;
                    _CycDchgDataCnt = 0;
                    // Max and min start at the new cycle's first voltage, not zero, so the
                    // Math.Max and Math.Min updates below track real extremes.
                    _PrevMaxV = urd.RfdData.voltage;
                    _PrevMinV = urd.RfdData.voltage;
                    _PrevChgVAvg = 0f;
                    _PrevDchgVAvg = 0f;
                    _PrevVAvg = 0f;
                    _PrevChgLastV = 0f;
                    _PrevDchgLastV = 0f;
                    _prevAbsQ = 0;
                    _prevStepQP = 0f;
                    _prevStepQM = 0f;
                    // With the previous capacities at zero, the first row of a cycle gets a dStepQ
                    // equal to its full reported capacity.
                    _prevChgQ = 0f;
                    _prevDchgQ = 0f;
                }

                // dStepQ is the capacity added since the previous row on the active side, e.g.
                // chgcapacity 1.25 after 1.20 gives 0.05.
                double dStepQ = urd.Current >= 0 ?
                    Math.Abs(urd.RfdData.chgcapacity - _prevChgQ) :
                    Math.Abs(urd.RfdData.discapacity - _prevDchgQ);

                double dStepV = Math.Abs(urd.RfdData.voltage - _FirstStepV);
                double dDQ = CalcDq(_ChangeStep, urd.RfdData.current, urd.RfdData.chgcapacity, Math.Abs(urd.RfdData.discapacity));
                // Accumulated capacity and energy add this row's charge minus discharge magnitudes
                // onto the _PrevAccQ and _PrevAccEgy bases.
                double dAccQ = _PrevAccQ + (Math.Abs(urd.RfdData.chgcapacity) - Math.Abs(urd.RfdData.discapacity));
                double dAccEg = _PrevAccEgy + (Math.Abs(urd.RfdData.chgenergy) - Math.Abs(urd.RfdData.disenergy));

                // Step capacities are summed separately for charge and discharge rows; a rest row
                // with zero current adds to neither.
                if (urd.RfdData.current > 0f)
                    _prevStepQP += Math.Abs(dStepQ);
                else if (urd.RfdData.current < 0f)
                    _prevStepQM += Math.Abs(dStepQ);

                // Both timers grow by the gap since the last accepted row; right after a step or
                // cycle reset the timer holds just that one gap.
                _StepTime += urd.RfdData.timepoint - _PrevTime;
                _CycleTime += urd.RfdData.timepoint - _PrevTime;

                //////////////////////
                // Make General Data
                ourgd = new UnitReportGeneralData();
                // timepoint is treated as seconds and scaled by 10,000,000 into 100-ns ticks, so
                // 2.5 s becomes 25,000,000 ticks.
                ourgd.TestTime = new TimeSpan((long)(urd.RfdData.timepoint * 10000000f));
                ourgd.CycleNo = (int)urd.RfdData.cycleno;
                ourgd.CycleTime = new TimeSpan((long)(_CycleTime * 10000000f));
                ourgd.StepNo = (int)urd.RfdData.stepno;
                ourgd.TotalStep = _TotalStep;

                ourgd.StepTime = new TimeSpan((long)(_StepTime * 10000000f));
                ourgd.Current = urd.RfdData.current;
                ourgd.Voltage = urd.RfdData.voltage;
                ourgd.Auxiliary = urd.RfdData.voltage2;
                // Auxs has three slots, and the third is always zero for RFD rows.
                ourgd.Auxs = new double[] { urd.RfdData.voltage2, urd.RfdData.voltage3, 0 };
                ourgd.Temperature = urd.RfdData.temp;
                ourgd.Ocp = _Ocp;
                ourgd.Range = "Unknown";
                // Rest is true only when current is exactly zero.
                ourgd.Rest = urd.RfdData.current == 0.0 ? true : false;
                ourgd.Power = urd.RfdData.power;
                ourgd.Load = urd.RfdData.load;
                ourgd.AccQ = dAccQ;
                // CalcAbsQ picks the absolute capacity from the current's direction and the two
                // capacity magnitudes.
                ourgd.AbsQ = CalcAbsQ(urd.RfdData.current, Math.Abs(urd.RfdData.chgcapacity), Math.Abs(urd.RfdData.discapacity));
                // StepAbsQ shows the step total for the current direction, and zero on rest rows.
                ourgd.StepAbsQ = urd.RfdData.current == 0f ? 0f : urd.RfdData.current > 0f ? _prevStepQP : _prevStepQM; ;
                ourgd.AccAbsQ = _PrevAccAbsQ + (Math.Abs(urd.RfdData.chgcapacity) + Math.Abs(urd.RfdData.discapacity));
                ourgd.AccWh = dAccEg;
                ourgd.ChgPwr = urd.RfdData.chgpower;
                ourgd.DchgPwr = urd.RfdData.dispower;
                ourgd.ChgQ = Math.Abs(urd.RfdData.chgcapacity);
                ourgd.DchgQ = Math.Abs(urd.RfdData.discapacity);
                ourgd.ChgWh = Math.Abs(urd.RfdData.chgenergy);
                ourgd.DchgWh = Math.Abs(urd.RfdData.disenergy);

                // DVDQ holds dDQ divided by the step voltage change; while voltage has not moved
                // since step start it is forced to 0 instead of dividing by zero.
                ourgd.DVDQ = dStepV == 0 ? 0.0 : (dDQ / dStepV);

                // Unit conversion runs only after every value of the row has been filled.
                if (_UnitC)
                    ourgd.ConvertUnitC();

                ourgd.RawDataBase = urdb;

                //before값 정리
                _DataCount++;
                // _CycDataCnt gates the cycle flush, so a cycle row is emitted only when at least
                // one row of that cycle was accepted.
                _CycDataCnt++;
                // These previous-row updates must follow the calculations above, which read the
                // old values.
                _PrevTime = urd.RfdData.timepoint;
                _PrevVolt = urd.RfdData.voltage;
                _PrevCurr = urd.RfdData.current;

                _prevChgQ = urd.RfdData.chgcapacity;
                _prevDchgQ = urd.RfdData.discapacity;
                _prevAbsQ = ourgd.AbsQ;
                _PrevChgEgy = urd.RfdData.chgenergy;
                _PrevDchgEgy = urd.RfdData.disenergy;
                _PrevMaxV = Math.Max(_PrevMaxV, urd.RfdData.voltage);
                _PrevMinV = Math.Min(_PrevMinV, urd.RfdData.voltage);

                // Sums and counts per direction feed the cycle values; e.g. three charge rows at
                // 4.0, 4.1 and 4.2 V leave _PrevChgVAvg at 12.3 with _CycChgDataCnt at 3.
                if (urd.RfdData.current > 0f)
                {
                    _CycChgDataCnt++;
                    _PrevChgVAvg += urd.RfdData.voltage;
                    _PrevChgLastV = urd.RfdData.voltage;
                    _PrevChgPwr = urd.RfdData.power;
                }
                else if (urd.RfdData.current < 0f)
                {
                    _CycDchgDataCnt++;
                    _PrevDchgVAvg += urd.RfdData.voltage;
                    _PrevDchgLastV = urd.RfdData.voltage;
                    _PrevDchgPwr = urd.RfdData.power;
                }

                _PrevVAvg += urd.RfdData.voltage;
            }
            catch (Exception ex)
            {
                // Any exception drops the row and returns false; outputs assigned before the
                // failure keep their values.
                return false;
            }

            // true means the row was accepted and ourgd is filled.
            return true;
        }
        #endregion

        #region Analyzer z#

        /// <summary>
        /// Converts the Z# rows in _rdList to EIS points, skipping rows of other raw types.
        /// </summary>
        private void AnalysisZSharp(out List<UnitSMEisData> ousedList)
        {
            ousedList = new List<UnitSMEisData>();

            foreach (var item in _rdList)
            {
                UnitSMEisData used;
                // The row overload returns false for non-Z# rows, so those add nothing; when it
                // returns true a point is always present.
                if (AnalysisZSharp(item, out used))
                {
                    if (used != null)
                        ousedList.Add(used);
                }
            }
        }


        private bool AnalysisZSharp(UnitRawDataBase urdb, out UnitSMEisData oused)
        {
            bool result = false;
            oused = null;

            // Only ZSharpData payloads are handled; anything else returns false with oused null.
            if (urdb.RawData is ZSharpData)
            {
                ZSharpData item = (ZSharpData)urdb.RawData;

                // Type true rows carry a full EIS record with point number, time, DC values and
                // temperature. Other rows keep only frequency and the real and imaginary
                // impedance, and get a point number from _zsharpDataIndex, which is
                // pre-incremented so that numbering starts one above its current value.
                if (item.Type)
                {
                    oused = new UnitSMEisData(item.Point,
                        item.Time, item.Freq, item.Zre, item.Zimg, item.Zmag, item.Zphase, item.Idc, item.Vdc, item.Temp);
                }
                else
                {
                    oused = new UnitSMEisData(++_zsharpDataIndex, item.Freq, item.Zre, item.Zimg);
                }

                oused.RawDataBase = urdb;
                oused.ZSharpData = item;

                result = true;
            }

            return result;
        }

        #endregion

        #region AnalysisZmf
        /// <summary>
        /// Runs every row of _rdList through the ZMF row overload, collecting each non-null output,
        /// then makes one closing call with a null row.
        /// </summary>
        private void AnalysisZmf(out List<UnitReportGeneralData> ourgdList, out List<UnitReportCycleData> ourcdList, out List<UnitSMEisData> ousedList)
        {
            ourgdList = new List<UnitReportGeneralData>();
            ourcdList = new List<UnitReportCycleData>();
            ousedList = new List<UnitSMEisData>();

            foreach (var item in _rdList)
            {
                UnitReportGeneralData ourgd;
                UnitReportCycleData ourcd;
                UnitSMEisData used;
                if (AnalysisZmf(item, out ourgd, out ourcd, out used))
                {
                    if (ourgd != null)
                        ourgdList.Add(ourgd);
                    if (ourcd != null)
                        ourcdList.Add(ourcd);
                    if (used != null)
                        ousedList.Add(used);
                }
            }

            //마지막 사이클 셋팅
            UnitReportGeneralData last_ourgd;
            // The closing call passes null to flush any pending cycle; its general and EIS outputs
            // are discarded.
            AnalysisZmf(null, out last_ourgd, out var lastcdata, out UnitSMEisData last_used);
            if (lastcdata != null) ourcdList.Add(lastcdata);
        }
        /// <summary>
        /// zmf 로우 데이터를 분석
        /// </summary>
        private bool AnalysisZmf(UnitRawDataBase urdb, out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd, out UnitSMEisData oused)
        {
            bool result = false;
            ourgd = null;
            ourcd = null;
            oused = null;

            // A null row or a non-ZMF payload returns false with all three outputs null.
            if (urdb != null && urdb.RawData is ZmfData)
            {
                ZmfData zmf = (ZmfData)urdb.RawData;

                // Each ZMF row yields both an EIS point and a general row.
                oused = new UnitSMEisData(zmf.RawData);
                oused.RawDataBase = urdb;
                oused.ZmfData = zmf;


                //WDF 타입 1번, 12번 파일의 경우 Total Step 정보가 없어, 자체 카운팅을 통해 추가함.
                if (_StepNo != zmf.RawData.nTaskNo)
                {
                    // _PrevVolt is set before the OCP check, so here _Ocp takes the new row's Vdc
                    // when the previous current was zero.
                    _StepNo = zmf.RawData.nTaskNo;
                    _StepTime = 0.0f;
                    _TotalStep++;

                    _PrevVolt = zmf.RawData.Vdc;
                    //ocp - Current이전 0일때 전압을 OCP로...
                    if (_PrevCurr == 0f)
                        _Ocp = _PrevVolt;
                    _FirstStepV = zmf.RawData.Vdc;
                    _ChangeStep = true;
                    _prevStepQP = 0f;
                    _prevStepQM = 0f;
                }

                // A cycle change is detected from the EIS point's CycleNo. Seeding _PrevCurr with
                // this row's Idc and zeroing _PrevCycTime makes the first segment a flat current
                // over the whole cycle time so far.
                if (_PrevCycNo != oused.CycleNo)
                {
                    _prevChgQ = 0f;
                    _prevDchgQ = 0f;
                    _PrevAccAbsQ = 0f;
                    _prevAbsQ = 0;

                    _PrevCurr = oused.Idc;
                    _PrevCycTime = new TimeSpan(0);
                    _PrevCycNo = oused.CycleNo;
                    _prevStepQP = 0f;
                    _prevStepQM = 0f;
                }

                //적산절대용량, 일단 이렇게 계산함.
                double dABSAHCapa = (_PrevCurr + oused.Idc) / 2 * (oused.CycleTime - _PrevCycTime).TotalHours;
                _PrevAccAbsQ += Math.Abs(dABSAHCapa);
                // _prevStepQM grows by the segment's magnitude whatever the current's sign, and
                // StepAbsQ below reports it.
                _prevStepQM += Math.Abs(dABSAHCapa);
                oused.AbsQ = Math.Abs(_PrevAccAbsQ);
                _PrevCurr = oused.Idc;
                _PrevCycTime = oused.CycleTime;


                ourgd = new UnitReportGeneralData();
                // Raw times are treated as seconds and scaled by 1e7 into ticks.
                ourgd.TestTime = TimeSpan.FromTicks((long)(zmf.RawData.TestTime * 1e+7));
                ourgd.CycleNo = zmf.RawData.nCycle;
                ourgd.CycleTime = TimeSpan.FromTicks((long)(zmf.RawData.CycleTime * 1e+7));
                ourgd.StepNo = zmf.RawData.nTaskNo;
                ourgd.TotalStep = _TotalStep;

                ourgd.StepTime = TimeSpan.FromTicks((long)(zmf.RawData.TaskTime * 1e+7));
                ourgd.Current = zmf.RawData.Idc;
                ourgd.Voltage = zmf.RawData.Vdc;
                ourgd.Auxiliary = 0;
                // Auxs flattens twelve Vdc readings from the nested mdata arrays, outer index
                // first, so mdata[i].mdata[j] lands at index i*4+j.
                ourgd.Auxs = new double[]
                {
                    zmf.RawData.mdata[0].mdata[0].Vdc,zmf.RawData.mdata[0].mdata[1].Vdc,zmf.RawData.mdata[0].mdata[2].Vdc,zmf.RawData.mdata[0].mdata[3].Vdc,
                    zmf.RawData.mdata[1].mdata[0].Vdc,zmf.RawData.mdata[1].mdata[1].Vdc,zmf.RawData.mdata[1].mdata[2].Vdc,zmf.RawData.mdata[1].mdata[3].Vdc,
                    zmf.RawData.mdata[2].mdata[0].Vdc,zmf.RawData.mdata[2].mdata[1].Vdc,zmf.RawData.mdata[2].mdata[2].Vdc,zmf.RawData.mdata[2].mdata[3].Vdc
                };
                ourgd.Temperature = zmf.RawData.Temperature;
                ourgd.Ocp = zmf.RawData.Veoc;
                // The range text joins the two range values with three decimals, e.g. 0.1 and 5
                // give "0.100|5.000".
                ourgd.Range = string.Format(@"{0:F3}|{1:F3}", zmf.RawData.iacrng, zmf.RawData.vdcrng);
                ourgd.Rest = zmf.RawData.Idc == 0.0 ? true : false;
                double dPwr = ourgd.Voltage * ourgd.Current;
                // Load is voltage over current, set to 0 at rest to avoid dividing by zero.
                double dLoad = ourgd.Current == 0.0 ? 0 : ourgd.Voltage / ourgd.Current;
                ourgd.Power = dPwr;
                ourgd.Load = dLoad;
                // Charge capacity adds the segment only while current is positive and discharge
                // adds its magnitude only while current is negative, so a rest row leaves both
                // totals unchanged.
                ourgd.ChgQ = ourgd.Current > 0f ? _prevChgQ + dABSAHCapa : _prevChgQ;
                ourgd.DchgQ = ourgd.Current < 0f ? _prevDchgQ + Math.Abs(dABSAHCapa) : _prevDchgQ;

                ourgd.AbsQ = CalcAbsQ(ourgd.Current, ourgd.ChgQ, ourgd.DchgQ);
                ourgd.StepAbsQ = _prevStepQM;
                // These running totals are the base for the next row of the same cycle.
                _prevChgQ = ourgd.ChgQ;
                _prevDchgQ = ourgd.DchgQ;
                _prevAbsQ = ourgd.AbsQ;



                if (_UnitC)
                    ourgd.ConvertUnitC();

                ourgd.RawDataBase = urdb;

                result = true;
            }

            return result;
        }

        #endregion

        #region AnalysisWdf
        /// <summary>
        /// Runs every row of _rdList through the WDF row overload, collecting each non-null output,
        /// then makes one closing call with a null row.
        /// </summary>
        private void AnalysisWdf(out List<UnitReportGeneralData> ourgdList, out List<UnitReportCycleData> ourcdList, out List<UnitSMEisData> ousedList)
        {
            ourgdList = new List<UnitReportGeneralData>();
            ourcdList = new List<UnitReportCycleData>();
            ousedList = new List<UnitSMEisData>();

            foreach (var item in _rdList)
            {
                UnitReportGeneralData ourgd;
                UnitReportCycleData ourcd;
                UnitSMEisData used;

                if (AnalysisWdf(item, out ourgd, out ourcd, out used))
                {
                    if (ourgd != null)
                        ourgdList.Add(ourgd);
                    if (ourcd != null)
                        ourcdList.Add(ourcd);
                    if (used != null)
                        ousedList.Add(used);
                }
            }

            //마지막 사이클 셋팅
            UnitReportGeneralData last_ourgd;
            // The null row makes the overload emit the last open cycle through SetWrdCycleData.
            AnalysisWdf(null, out last_ourgd, out var lastcdata, out UnitSMEisData last_used);
            if (lastcdata != null) ourcdList.Add(lastcdata);
        }

        /// <summary>
        /// wcs 로우 데이터를 분석
        /// </summary>
        private bool AnalysisWdf(UnitRawDataBase urdb, out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd, out UnitSMEisData oused)
        {
            ourgd = null;
            ourcd = null;
            oused = null;

            try
            {
                // A null urdb marks end of data: the open cycle is emitted and false is returned,
                // so the caller adds no general row.
                if (urdb == null)
                {
                    if (_CycDataCnt > 0)
                        ourcd = SetWrdCycleData();
                    return false;
                }

                UnitWdfDcData urd = null;
                // The payload is cast directly to WEM_File_Data; any other type throws, and the
                // catch returns false.
                stDefTestData mdata = ((WEM_File_Data)urdb.RawData).mData;

                // mType 0 is a normal DC sample. Any other value is an EIS record, returned as a
                // point without touching step, cycle or time state.
                if (mdata.mType == 0)
                    urd = new UnitWdfDcData(mdata.mData.mNormal);
                else
                {
                    oused = new UnitSMEisData(mdata.mData.mEis);
                    oused.RawDataBase = urdb;
                    return true;
                }

                //row 오류
                //row가 순서대로 오지 않아 AH나 TaskTime이 많이 잘못 나옴. return 문을 넣어 이전 row보다 작은 row는 표현하지 않도록 함.
                if (_PrevTestTime >= urd.TestTime)
                {
                    // Dropped rows leave every field unchanged, including _PrevTestTime.
                    return false;
                }
                _PrevTestTime = urd.TestTime;

                //데이터 소스 변경 - Step 카운트 업로드 관련 수정
                if (_StepNo != urd.nTaskNo)
                {
                    // _FirstStepData tells CalcAvgI and CalcPrevV that this row opens a step.
                    _FirstStepData = true;

                    _StepNo = urd.nTaskNo;
                    _prevStepQP = 0;
                    _prevStepQM = 0;
                }

                //WDF 타입 0번의 경우와 타입 1번 ~ 3번의 Total Step Count가 틀려서 조건 명령문을 추가함.
                if (_PrevTotalStep < 0 || _PrevStepTime > urd.TaskTime)
                {
                    // The total step counts up when the step timer falls below the previous row's
                    // value, e.g. TaskTime 30 s followed by 2 s; a negative _PrevTotalStep also
                    // counts up regardless of time.
                    _FirstStepV = urd.voltage;
                    _PrevTotalStep++;
                    _ChangeStep = true;
                }

                _PrevStepTime = urd.TaskTime;

                if (_PrevCycNo != urd.nCycle)
                {
                    if (_CycDataCnt > 0)
                        ourcd = SetWrdCycleData();

                    // The finished cycle is emitted before the accumulators below are cleared;
                    // _FirstCycData marks the next row as the first of the cycle for the averaging
                    // helpers.
                    _PrevCycNo = urd.nCycle;
                    _StepNo = urd.nTaskNo;
                    _PrevCycTime = new TimeSpan(0);

                    _CycDataCnt = 0;
                    _CycChgDataCnt = 0;
                    _CycDchgDataCnt = 0;

                    _prevChgQ = 0f;
                    _prevDchgQ = 0f;
                    _prevAbsQ = 0;

                    _PrevChgEgy = 0f;
                    _PrevDchgEgy = 0f;

                    _PrevMaxV = urd.voltage;
                    _PrevMinV = urd.voltage;
                    _PrevChgVAvg = 0f;
                    _PrevDchgVAvg = 0f;
                    _PrevVAvg = 0f;
                    _PrevChgLastV = 0f;
                    _PrevDchgLastV = 0f;
                    _FirstCycData = true;
                    _prevStepQP = 0f;
                    _prevStepQM = 0f;
                }

                // dSubTime is the cycle-time gap in hours since the previous row; after a cycle
                // reset it is the whole CycleTime measured from zero.
                double dSubTime = (urd.CycleTime - _PrevCycTime).TotalHours;
                double dPwr = urd.voltage * urd.ampere;
                double dLoad = urd.ampere == 0.0 ? 0 : urd.voltage / urd.ampere;
                double avgI = CalcAvgI(_FirstStepData, _FirstCycData, urd.ampere, _PrevCurr);
                double avgV = CalcPrevV(_FirstStepData, _FirstCycData, urd.ampere, _PrevCurr, urd.voltage, _PrevVolt);

                // ccq is signed Ah for this interval, e.g. an average of -2 A over 0.25 h gives
                // -0.5 Ah, which adds 0.5 to the discharge total; energy multiplies it by the
                // present voltage.
                double ccq = avgI * dSubTime;
                double ccq_chg = urd.ampere > 0 ? _prevChgQ + ccq : _prevChgQ;
                double ccq_dchg = urd.ampere < 0 ? _prevDchgQ + Math.Abs(ccq) : _prevDchgQ;
                double ccw = ccq * urd.voltage;
                double ccw_chg = urd.ampere > 0 ? _PrevChgEgy + ccw : _PrevChgEgy;
                double ccw_dchg = urd.ampere < 0 ? _PrevDchgEgy + Math.Abs(ccw) : _PrevDchgEgy;
                // Accumulated values add this cycle's running charge and discharge totals onto the
                // _PrevAccQ, _PrevAccAbsQ and _PrevAccEgy bases.
                double acc_q = _PrevAccQ + (ccq_chg - ccq_dchg);
                double abs_q = CalcAbsQ(urd.ampere, ccq_chg, ccq_dchg);
                double acc_abs_q = _PrevAccAbsQ + (ccq_chg + ccq_dchg);
                double acc_egy = _PrevAccEgy + (ccw_chg - ccw_dchg);
                double pwr_chg = urd.ampere > 0 ? dPwr : 0;
                double pwr_dchg = urd.ampere < 0 ? dPwr : 0;
                double dStepV = Math.Abs(urd.voltage - _FirstStepV);
                // CalcDq receives _ChangeStep so it can treat the first row after a step change
                // differently.
                double dDQ = CalcDq(_ChangeStep, urd.ampere, ccq_chg, ccq_dchg);
                double dDVDQ = dStepV == 0.0 ? 0.0 : (dDQ / dStepV);

                if (urd.ampere > 0)
                    _prevStepQP += Math.Abs(ccq);
                else if (urd.ampere < 0)
                    _prevStepQM += Math.Abs(ccq);

                //before값 정리
                _PrevCycTime = urd.CycleTime;
                _PrevCurr = urd.ampere;
                // _PrevVolt holds CalcPrevV's value for the trapezoid in SetChgDchgValue below, and
                // the raw voltage after it for the next row's CalcPrevV.
                _PrevVolt = avgV;


                _prevChgQ = ccq_chg;
                _prevDchgQ = ccq_dchg;
                _prevAbsQ = abs_q;
                _PrevChgEgy = ccw_chg;
                _PrevDchgEgy = ccw_dchg;


                _PrevMaxV = Math.Max(_PrevMaxV, urd.voltage);
                _PrevMinV = Math.Min(_PrevMinV, urd.voltage);


                // SetChgDchgValue gets this row's current, voltage, power and interval capacity
                // for the per-direction cycle values.
                SetChgDchgValue(urd.ampere, urd.voltage, dPwr, ccq);
                _PrevVolt = urd.voltage;

                // The first-row flags are cleared only after both averaging helpers have used
                // them, so only the first sample of a step or cycle is treated specially.
                _FirstCycData = false;
                _FirstStepData = false;
                _DataCount++;
                _CycDataCnt++;

                //Make General Data
                ourgd = new UnitReportGeneralData();
                // FileNo is taken from the record's nBatStep.
                ourgd.FileNo = urd.nBatStep;
                ourgd.TestTime = urd.TestTime;
                ourgd.CycleNo = urd.nCycle;
                ourgd.CycleTime = urd.CycleTime;
                ourgd.StepNo = urd.nTaskNo;
                ourgd.TotalStep = _PrevTotalStep;

                ourgd.StepTime = urd.TaskTime;
                ourgd.Current = urd.ampere;
                ourgd.Voltage = urd.voltage;
                // Auxiliary is the first Aux entry, and Auxs refers to the same array.
                ourgd.Auxiliary = urd.Aux[0];
                ourgd.Auxs = urd.Aux;
                ourgd.Temperature = urd.temperature;
                ourgd.Ocp = urd.fOCP;
                ourgd.Range = urd.Setting;
                ourgd.Rest = urd.ampere == 0.0 ? true : false;
                ourgd.Power = dPwr;
                ourgd.Load = dLoad;
                ourgd.AccQ = acc_q;
                ourgd.AbsQ = abs_q;
                ourgd.StepAbsQ = urd.ampere == 0f ? 0f : urd.ampere > 0f ? _prevStepQP : _prevStepQM;
                ourgd.AccAbsQ = acc_abs_q;
                ourgd.AccWh = acc_egy;
                ourgd.ChgPwr = pwr_chg;
                ourgd.DchgPwr = pwr_dchg;
                ourgd.ChgQ = ccq_chg;
                ourgd.DchgQ = ccq_dchg;
                ourgd.ChgWh = ccw_chg;
                ourgd.DchgWh = ccw_dchg;

                ourgd.DVDQ = dDVDQ;

                if (_UnitC)
                    ourgd.ConvertUnitC();

                ourgd.RawDataBase = urdb;
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region AnalysisPwrCycler
        /// <summary>
        /// Uses the same loop-and-flush pattern as the ZMF and WDF versions, passing true as the
        /// last argument of the AnalysisSM0 row overload for every row and for the closing null
        /// call.
        /// </summary>
        private void AnalysisSM0(out List<UnitReportGeneralData> ourgdList, out List<UnitReportCycleData> ourcdList, out List<UnitSMEisData> ousedList)
        {
            ourgdList = new List<UnitReportGeneralData>();
            ourcdList = new List<UnitReportCycleData>();
            ousedList = new List<UnitSMEisData>();

            foreach (var item in _rdList)
            {
                UnitReportGeneralData ourgd;
                UnitReportCycleData ourcd;
                UnitSMEisData used;

                if (AnalysisSM0(item, out ourgd, out ourcd, out used,true))
                {
                    if (ourgd != null)
                        ourgdList.Add(ourgd);
                    if (ourcd != null)
                        ourcdList.Add(ourcd);
                    if (used != null)
                        ousedList.Add(used);
                }
            }

            //마지막 사이클 셋팅
            UnitReportGeneralData last_ourgd;
            AnalysisSM0(null, out last_ourgd, out var lastcdata, out UnitSMEisData last_used, true);
            if (lastcdata != null) ourcdList.Add(lastcdata);
        }

        /// <summary>
        /// Mirrors AnalysisSM0 but delegates each row, and the closing null call, to the
        /// AnalysisSM1 overload.
        /// </summary>
        private void AnalysisSM1(out List<UnitReportGeneralData> ourgdList, out List<UnitReportCycleData> ourcdList, out List<UnitSMEisData> ousedList)
        {
            ourgdList = new List<UnitReportGeneralData>();
            ourcdList = new List<UnitReportCycleData>();
            ousedList = new List<UnitSMEisData>();

            foreach (var item in _rdList)
            {
                UnitReportGeneralData ourgd;
                UnitReportCycleData ourcd;
                UnitSMEisData used;

                if (AnalysisSM1(item, out ourgd, out ourcd, out used,true))
                {
                    if (ourgd != null)
                        ourgdList.Add(ourgd);
                    if (ourcd != null)
                        ourcdList.Add(ourcd);
                    if (used != null)
                        ousedList.Add(used);
                }
            }

            //마지막 사이클 셋팅
            UnitReportGeneralData last_ourgd;
            AnalysisSM1(null, out last_ourgd, out var lastcdata, out UnitSMEisData last_used, true);
            if (lastcdata != null) ourcdList.Add(lastcdata);
        }

        /// <summary>
        /// wrd 로우 데이터를 분석
        /// </summary>
        private int ReadWrdDatas_T0(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd)
        {
            // Return codes: -1 for end of data or an exception, -2 for an out-of-order row, and 0
            // for an accepted row or an empty read.
            ourgd = null;
            ourcd = null;
            try
            {
                UnitRawData urd = null;

                int readLen = 0;

                if (_dataHeaderBase.Version == "1.0.0.0")
                    readLen = this.ReadObject(out urd);
                else
                    readLen = this.ReadBinary(out urd);

                // A negative read length ends the data: the open cycle is flushed, and the header
                // count is raised only if more rows were processed than it states.
                if (readLen < 0)
                {
                    if (_CycDataCnt > 0)
                        ourcd = SetWrdCycleData();
                    if (_DataCount > _dataHeaderValues.DataCount)
                        _dataHeaderValues.DataCount = _DataCount;
                    return -1;
                }

                // A read that yields no record returns 0 with both outputs null, so the caller can
                // keep reading.
                if (urd == null)
                {
                    return 0;
                }

                //row 오류
                //row가 순서대로 오지 않아 AH나 TaskTime이 많이 잘못 나옴. -2를 return 하여 이전 row보다 작은 row는 표현하지 않도록 함.

                if (_preRawData != null && _preRawData.TestTime >= urd.TestTime)
                {
                    // A row whose TestTime does not exceed the last accepted one is skipped before
                    // any state changes.
                    return -2;
                }
                // Only accepted rows become _preRawData, and only its TestTime is compared.
                _preRawData = urd;

                //데이터 소스 변경 - Step 카운트 업로드 관련 수정
                if (_StepNo != urd.StepIndex)
                {
                    _FirstStepData = true;
                    _StepNo = urd.StepIndex;
                    _prevStepQP = 0;
                    _prevStepQM = 0;
                }

                // Here the total step comes from the record, so any change re-anchors _FirstStepV
                // and sets _ChangeStep.
                if (_PrevTotalStep != urd.TotalStep)
                {
                    _FirstStepV = urd.Voltage;
                    _PrevTotalStep = urd.TotalStep;
                    _ChangeStep = true;
                }

                if (_PrevCycNo != urd.CycleIndex)
                {
                    if (_CycDataCnt > 0)
                        ourcd = SetWrdCycleData();

                    _PrevCycNo = urd.CycleIndex;
                    _StepNo = urd.StepIndex;
                    _PrevCycTime = new TimeSpan(0);

                    _CycDataCnt = 0;
                    _CycChgDataCnt = 0;
                    _CycDchgDataCnt = 0;

                    //(우)현재 싸이클의 충전 용량(Ah), 방전 용량(Ah)
                    _prevChgQ = 0f;
                    _prevDchgQ = 0f;
                    _prevAbsQ = 0;

                    //(우)현재 싸이클의 충전 전력량(Wh), 방전 전력량(Wh)
                    _PrevChgEgy = 0f;
                    _PrevDchgEgy = 0f;

                    //(우)현재 싸이클의 충전 최대전압,최소전압
                    // 현재 싸이클의 방전 최대전압
                    _PrevMaxV = urd.Voltage;
                    _PrevMinV = urd.Voltage;

                    //(우)현재 싸이클의 충/방전 평균전압
                    _PrevChgVAvg = 0f;
                    _PrevDchgVAvg = 0f;

                    _PrevVAvg = 0f;

                    //(우)현재 싸이클의 충/방전 말기전압
                    _PrevChgLastV = 0f;
                    _PrevDchgLastV = 0f;

                    _FirstCycData = true;
                    _prevStepQP = 0f;
                    _prevStepQM = 0f;
                }

                // The integration below matches the WDF path: averaged current times the
                // cycle-time gap in hours gives the interval capacity.
                double dSubTime = (urd.CycleTime - _PrevCycTime).TotalHours;
                double dPwr = urd.Voltage * urd.Current;
                double dLoad = urd.Current == 0.0 ? 0 : urd.Voltage / urd.Current;
                double avgI = CalcAvgI(_FirstStepData, _FirstCycData, urd.Current, _PrevCurr);
                double avgV = CalcPrevV(_FirstStepData, _FirstCycData, urd.Current, _PrevCurr, urd.Voltage, _PrevVolt);

                double ccq = avgI * dSubTime;
                double ccq_chg = urd.Current > 0 ? _prevChgQ + ccq : _prevChgQ;
                double ccq_dchg = urd.Current < 0 ? _prevDchgQ + Math.Abs(ccq) : _prevDchgQ;
                double ccw = ccq * urd.Voltage;
                double ccw_chg = urd.Current > 0 ? _PrevChgEgy + ccw : _PrevChgEgy;
                double ccw_dchg = urd.Current < 0 ? _PrevDchgEgy + Math.Abs(ccw) : _PrevDchgEgy;
                double acc_q = _PrevAccQ + (ccq_chg - ccq_dchg);
                double abs_q = CalcAbsQ(urd.Current, ccq_chg, ccq_dchg);
                double acc_abs_q = _PrevAccAbsQ + (ccq_chg + ccq_dchg);
                double acc_egy = _PrevAccEgy + (ccw_chg - ccw_dchg);
                double pwr_chg = urd.Current > 0 ? dPwr : 0;
                double pwr_dchg = urd.Current < 0 ? dPwr : 0;
                double dStepV = Math.Abs(urd.Voltage - _FirstStepV);
                double dDQ = CalcDq(_ChangeStep, urd.Current, ccq_chg, ccq_dchg);
                double dDVDQ = dStepV == 0.0 ? 0.0 : (dDQ / dStepV);

                if (urd.Current > 0f)
                    _prevStepQP += Math.Abs(ccq);
                else if (urd.Current < 0f)
                    _prevStepQM += Math.Abs(ccq);

                //before값 정리
                _PrevCycTime = urd.CycleTime;
                _PrevCurr = urd.Current;
                // SetChgDchgValue 의 사다리꼴은 CalcPrevV 값을 쓴다 (원 전압은 아래에서 다음 샘플용으로)
                _PrevVolt = avgV;

                _prevChgQ = ccq_chg;
                _prevDchgQ = ccq_dchg;
                _prevAbsQ = abs_q;
                _PrevChgEgy = ccw_chg;
                _PrevDchgEgy = ccw_dchg;
                _PrevMaxV = Math.Max(_PrevMaxV, urd.Voltage);
                _PrevMinV = Math.Min(_PrevMinV, urd.Voltage);

                SetChgDchgValue(urd.Current, urd.Voltage, dPwr, ccq);

                //Make General Data
                _FirstCycData = false;
                _FirstStepData = false;
                _DataCount++;
                _CycDataCnt++;

                ourgd = new UnitReportGeneralData();
                ourgd.FileNo = 0;
                ourgd.TestTime = urd.TestTime;
                ourgd.CycleNo = urd.CycleIndex;
                ourgd.CycleTime = urd.CycleTime;
                ourgd.StepNo = urd.StepIndex;
                ourgd.TotalStep = urd.TotalStep;

                ourgd.StepTime = urd.StepTime;
                ourgd.Current = urd.Current;
                ourgd.Voltage = urd.Voltage;
                ourgd.Auxiliary = urd.Auxiliary;
                ourgd.Auxs = urd.Auxs;
                ourgd.Temperature = urd.Temperature;
                ourgd.Ocp = urd.Ocp;
                ourgd.Range = urd.IRangeString;
                // Rest follows the recorded cell status, not a zero-current test.
                ourgd.Rest = urd.CellStatus == eCellStatus.REST ? true : false;
                ourgd.Power = dPwr;
                ourgd.Load = dLoad;
                ourgd.AccQ = acc_q;
                ourgd.AbsQ = abs_q;
                ourgd.StepAbsQ = urd.Current == 0f ? 0f : urd.Current > 0f ? _prevStepQP : _prevStepQM; ;
                ourgd.AccAbsQ = acc_abs_q;
                ourgd.AccWh = acc_egy;
                ourgd.ChgPwr = pwr_chg;
                ourgd.DchgPwr = pwr_dchg;
                ourgd.ChgQ = ccq_chg;
                ourgd.DchgQ = ccq_dchg;
                ourgd.ChgWh = ccw_chg;
                ourgd.DchgWh = ccw_dchg;

                ourgd.DVDQ = dDVDQ;

                // _ChangeStep is cleared after CalcDq has used it, so only the first row after a
                // total-step change is passed as a step change.
                _ChangeStep = false;
                // 다음 샘플의 사다리꼴 평균에 쓰일 이전 샘플 전압
                _PrevVolt = urd.Voltage;

                // Conversion is applied once the general row is complete.
                if (_UnitC)
                    ourgd.ConvertUnitC();              

            }
            catch (Exception ex)
            {
                return -1;
            }

            return 0;
        }


        /// <summary>
        /// 버전 0 데이터 로우 읽기
        /// </summary>
        private int ReadWrdDatas_0()
        {
            // Reads one record with ReadObject and appends it to _rdList flagged true; a negative
            // read or an exception returns -1.
            try
            {
                UnitRawData urd;
                if (ReadObject(out urd) < 0)
                    return -1;

                _rdList.Add(new UnitRawDataBase(true, urd));
            }
            catch (Exception ex)
            {
                return -1;
            }
            return 0;
        }
        #endregion

        #region 내부 리드 함수
        private int ReadWrdDatas_1()
        {
            try
            {
                UnitRawData urd;                
                if (ReadBinary(out urd) < 0)
                    return -1;

                // Lasturd keeps the most recent record read by this method.
                Lasturd = urd;
                _rdList.Add(new UnitRawDataBase(true, urd));
            }
            catch (Exception ex)
            {
                return -1;
            }
            return 0;
        }

        private int ReadWrdDatas_11()
        {
            try
            {
                UnitRawData urd;
                // Same as ReadWrdDatas_1 but reads through ReadBinary1, and Lasturd is not
                // updated.
                if (ReadBinary1(out urd) < 0)
                    return -1;

                _rdList.Add(new UnitRawDataBase(true, urd));
            }
            catch (Exception ex)
            {
                return -1;
            }
            return 0;
        }
        #endregion
    }
}
