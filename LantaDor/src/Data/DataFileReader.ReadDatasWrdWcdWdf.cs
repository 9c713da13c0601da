/*
 * Reads one record per call from several battery-test data formats and turns it into report rows
 * or raw records. In the WRD and WDF readers each accepted record yields a general row with
 * derived power, load, charge and energy totals and a dQ/dV ratio. Running cycle aggregates are
 * kept in fields shared by both readers; when the cycle index changes or the input ends,
 * SetWrdCycleData emits the finished cycle. WCD and SM reads dispatch on the header version
 * string, and WCD rows are converted between coulomb and Ah units when the file's unit differs
 * from _UnitC. ZSharp text is scanned for a "[Data]" marker, after which each call parses one tab-
 * or comma-separated impedance line. Overloads without out parameters only append records to
 * _rdList.
 */
using System;
using System.Linq;
using System.Globalization;
using WbcsData;

namespace LantaDor.Data
{
    #region 정보포맷 종류 밑 구조
    /// <summary>
    /// EIS-WBCS(ZSharp) 데이터 파일
    /// </summary>
    #endregion
    public partial class DataFileReader
    {
        #region WRD 파일 읽기
        /// <summary>
        /// WRD 데이터 읽기
        /// </summary>
        ///<param name="ourgd">정보로그</param>
        ///<param name="ourcd">충방</param>
        int ReadWrdDatas_2(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd)
        {
            // Both outputs start null so the caller can tell which kind of row, if any, this call
            // produced; ourcd is set only on a call that closes a cycle.
            ourgd = null;
            ourcd = null;

            try
            {
                UnitRawData urd;

                // 바이너리 데이터 읽기에 실패하면 다 읽은 것이므로 종료 처리한다.
                if (ReadBinary(out urd) < 0)
                {
                    // _CycDataCnt is zero when no record was added since the last cycle reset, so
                    // no empty cycle row is made for a file that ends just after a cycle change.
                    if (_CycDataCnt > 0)
                    {
                        ourcd = SetWrdCycleData();
                    }
                    // The header's count is only raised, never lowered: a header saying 100 with
                    // 120 records processed becomes 120, while 80 processed leaves it at 100.
                    if (_DataCount > _dataHeaderValues.DataCount)
                        _dataHeaderValues.DataCount = _DataCount;
                    // ourgd stays null on this path even when ourcd holds the last cycle, so the
                    // caller must check ourcd before stopping on -1.
                    return -1;
                }
                // A record whose test time is not later than the last accepted one returns -2
                // before any field changes, so repeated or backward time stamps never reach the
                // aggregates; previous 10.0 and current 10.0 gives -2.
                if (_preRawData != null && _preRawData.TestTime >= urd.TestTime)
                    return -2;
                // Only records that pass the time check become Lasturd and the comparison base for
                // the next call.
                Lasturd = urd;
                _preRawData = urd;
                // On a new step index the per-step charge sums restart and the entry voltage is
                // kept; if the record before this one had zero current, that voltage becomes the
                // open-circuit value _Ocp.
                if (_StepNo != urd.StepIndex)
                {
                    _StepNo = urd.StepIndex;
                    _PrevVolt = urd.Voltage;
                    _prevStepQP = 0;
                    _prevStepQM = 0;
                    if (_PrevCurr == 0)
                        _Ocp = _PrevVolt;
                }

                // TotalStep counts steps across the whole test; its change resets _FirstStepV, the
                // voltage base for the dQ/dV ratio below, and raises _ChangeStep for CalcDq.
                if (_PrevTotalStep != urd.TotalStep)
                {
                    _FirstStepV = urd.Voltage;
                    _PrevTotalStep = urd.TotalStep;
                    _ChangeStep = true;
                }

                // 현재 사이클 번호와 이전 사이클 번호를 비교하여 다르면 현재 사이클 집계 처리를 완료
                // 하고 리포트 사이클 데이터를 저장한다. 그리고 사이클 집계 처리를 위한 변수를 초기화 한다.
                if (_PrevCycNo != urd.CycleIndex)
                {
                    // The finished cycle's row is built from the aggregates before the resets that
                    // follow, so this call has to stay ahead of them.
                    if (_CycDataCnt > 0)
                    {
                        ourcd = SetWrdCycleData();
                    }

                    _PrevCycNo = urd.CycleIndex;

                    // Max and min voltage restart at this record's voltage, so the Math.Max and
                    // Math.Min updates later compare against a real reading instead of zero.
                    _CycDataCnt = 0;
                    _CycChgDataCnt = 0;
                    _CycDchgDataCnt = 0;
                    _PrevMaxV = urd.Voltage;
                    _PrevMinV = urd.Voltage;
                    _PrevChgVAvg = 0;
                    _PrevDchgVAvg = 0;
                    _PrevVAvg = 0;
                    _PrevChgLastV = 0;
                    _PrevDchgLastV = 0;
                    // With these bases at zero, the first Dq of a new cycle equals the absolute
                    // ChargeQ of its first record, or the absolute DischargeQ when current is
                    // negative.
                    _prevChgQ = 0;
                    _prevDchgQ = 0;
                    _prevAbsQ = 0;
                    _prevStepQP = 0;
                    _prevStepQM = 0;
                }

                // 각 데이터 처리
                double Dq = urd.Current >= 0 ? Math.Abs(urd.ChargeQ - _prevChgQ) : Math.Abs(urd.DischargeQ - _prevDchgQ);
                // Dq above is the change of the charge counter for the present direction since the
                // last record, with zero current counted as charge. AccQ adds this record's net
                // charge to _PrevAccQ: _PrevAccQ 2.0, ChargeQ 0.5 and DischargeQ 0 give 2.5.
                double AccQ = _PrevAccQ + (Math.Abs(urd.ChargeQ) - Math.Abs(urd.DischargeQ));
                double AccWh = _PrevAccEgy + (Math.Abs(urd.ChargeE) - Math.Abs(urd.DischargeE));
                // DqDv holds the voltage change since the start of the total step and DV holds
                // CalcDq's charge value; the row's DVDQ gets DV divided by DqDv, a charge-per-volt
                // ratio.
                double DqDv = Math.Abs(urd.Voltage - _FirstStepV);
                double DV = CalcDq(_ChangeStep, urd.Current, urd.ChargeQ, urd.DischargeQ);

                // WBCS에서는 전력값을 직접 제공하지 않는다. 아래는 전류값과 전압값으로 구한 계산값일 뿐이다.
                double Power = urd.Current * urd.Voltage;

                // Load is voltage over current, set to 0 at zero current to avoid dividing by
                // zero; 3.6 V at 2 A gives 1.8, and discharge gives a negative value.
                double Load = urd.Current == 0 ? 0 : urd.Voltage / urd.Current;

                // Power keeps the sign of the current, so DchgPwr is negative during discharge and
                // both are 0 at rest.
                double ChgPwr = urd.Current > 0 ? Power : 0;
                double DchgPwr = urd.Current < 0 ? Power : 0;

                // Step charge is summed per direction; rest records with zero current add to
                // neither sum.
                if (urd.Current > 0)
                {
                    _prevStepQP += Math.Abs(Dq);
                }
                else if (urd.Current < 0)
                {
                    _prevStepQM += Math.Abs(Dq);
                }

                // 충전인지 방전인지 구분하여 데이터를 등록한다.
                SetChgDchgValue(urd.Current, urd.Voltage, Power, Dq);

                // 정보로그 리포트 데이터를 작성한다.
                ourgd = new UnitReportGeneralData();
                ourgd.FileNo = 0; // WBCS의 경우는 Next가 없다.
                ourgd.TestTime = urd.TestTime;
                ourgd.CycleNo = urd.CycleIndex;
                ourgd.CycleTime = urd.CycleTime;
                ourgd.StepNo = urd.StepIndex;
                ourgd.CtrlType = urd.CtrlType;
                ourgd.TotalStep = urd.TotalStep;
                ourgd.StepTime = urd.StepTime;
                ourgd.Current = urd.Current;
                ourgd.Voltage = urd.Voltage;
                ourgd.Auxiliary = urd.Auxiliary;
                ourgd.Auxs = urd.Auxs;
                ourgd.Temperature = urd.Temperature;
                // Ocp comes from the raw record, not from the _Ocp field tracked at step changes.
                ourgd.Ocp = urd.Ocp;
                ourgd.Range = urd.IRangeString;
                // Rest follows the record's cell status flag, while the WDF reader infers it from
                // zero current.
                ourgd.Rest = urd.CellStatus == DataFile.eCellStatus.REST;
                ourgd.Power = Power;
                ourgd.Load = Load;
                ourgd.AccQ = AccQ;
                // CalcAbsQ receives the current and both charge magnitudes; its result is also
                // kept in _prevAbsQ for the next call.
                ourgd.AbsQ = CalcAbsQ(urd.Current, Math.Abs(urd.ChargeQ), Math.Abs(urd.DischargeQ));

                // StepAbsQ reports the running sum for the present direction within the step, or 0
                // at rest.
                ourgd.StepAbsQ = urd.Current == 0 ? 0 : (urd.Current > 0 ? _prevStepQP : _prevStepQM);
                // AccAbsQ adds both magnitudes, so discharge raises it instead of lowering it as
                // in AccQ.
                ourgd.AccAbsQ = _PrevAccAbsQ + (Math.Abs(urd.ChargeQ) + Math.Abs(urd.DischargeQ));
                ourgd.AccWh = AccWh;
                ourgd.ChgPwr = ChgPwr;
                ourgd.DchgPwr = DchgPwr;

                ourgd.ChgQ = urd.ChargeQ;
                ourgd.DchgQ = urd.DischargeQ;
                ourgd.ChgWh = urd.ChargeE;
                ourgd.DchgWh = urd.DischargeE;

                // The guard matters on the first record of a total step, where the voltage equals
                // _FirstStepV and DqDv is 0.
                ourgd.DVDQ = DqDv == 0 ? 0 : DV / DqDv;
                ourgd.CtrlStatus = urd.CtrlStatus;
                ourgd.CtrlValue = urd.CtrlValue;
                // The conversion runs after every field is set, so it acts on the finished row.
                if (_UnitC)
                    ourgd.ConvertUnitC();

                //=================================================================
                _DataCount++;
                // State for the next call is stored only after the row is built, so every value
                // above used the previous record's numbers.
                _CycDataCnt++;
                _PrevVolt = urd.Voltage;
                _PrevCurr = urd.Current;

                // The raw cumulative readings, not the Dq values, become the bases for the next
                // Dq.
                _prevChgQ = urd.ChargeQ;
                _prevDchgQ = urd.DischargeQ;
                _prevAbsQ = ourgd.AbsQ;
                _PrevChgEgy = urd.ChargeE;
                _PrevDchgEgy = urd.DischargeE;
                _PrevMaxV = Math.Max(_PrevMaxV, urd.Voltage);
                _PrevMinV = Math.Min(_PrevMinV, urd.Voltage);
                // Records at zero current raise _CycDataCnt but neither direction count; _PrevVAvg
                // below is a running voltage sum over the cycle, not yet divided by any count.
                if (urd.Current > 0)
                {
                    _CycChgDataCnt++;
                }
                else if (urd.Current < 0)
                {
                    _CycDchgDataCnt++;
                }
                _PrevVAvg += urd.Voltage;
            }
            catch (Exception)
            {
                // Any exception returns -1, the same code as end of data, so the return value
                // cannot tell a read error from the end of the file.
                return -1;
            }

            // On 0 ourgd holds the new row, and ourcd may also hold the cycle that this record
            // closed.
            return 0;
        }
        /// <summary>
        /// WRD 데이터 읽기
        /// </summary>
        /// <returns>성공 여부</returns>
        int ReadWrdDatas_2()
        {
            try
            {
                UnitRawData urd;

                if (ReadBinary(out urd) < 0)
                {
                    return -1;
                }

                // Raw-only variant: the record goes to _rdList with no time check, aggregation or
                // report row.
                _rdList.Add(new UnitRawDataBase(true, urd));

                Lasturd = urd;
            }
            catch (Exception)
            {
                return -1;
            }

            return 0;
        }
        /// <summary>
        /// Same raw-only path as the overload above, but the record is read with ReadBinary1
        /// instead of ReadBinary.
        /// </summary>
        int ReadWrdDatas_21()
        {
            try
            {
                UnitRawData urd;

                if (ReadBinary1(out urd) < 0)
                {
                    return -1;
                }

                _rdList.Add(new UnitRawDataBase(true, urd));
                Lasturd = urd;
            }
            catch (Exception)
            {
                return -1;
            }

            return 0;
        }
        /// <summary>
        /// WRD 데이터 읽기
        /// </summary>
        ///<param name="ourgd">정보로그</param>
        ///<param name="ourcd">충방</param>
        int ReadWrdDatas_3(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd)
        {
            // The body repeats ReadWrdDatas_2 with outputs line for line and uses the same
            // aggregate fields, so a change to one reader needs the same change in the other.
            ourgd = null;
            ourcd = null;

            try
            {
                UnitRawData urd;

                // 바이너리 데이터 읽기에 실패하면 다 읽은 것이므로 종료 처리한다.
                if (ReadBinary(out urd) < 0)
                {
                    if (_CycDataCnt > 0)
                    {
                        ourcd = SetWrdCycleData();
                    }
                    if (_DataCount > _dataHeaderValues.DataCount)
                        _dataHeaderValues.DataCount = _DataCount;
                    return -1;
                }
                // As in ReadWrdDatas_2, -2 leaves all state untouched, so the caller can keep
                // calling after a rejected record.
                if (_preRawData != null && _preRawData.TestTime >= urd.TestTime)
                    return -2;
                Lasturd = urd;
                _preRawData = urd;

                if (_StepNo != urd.StepIndex)
                {
                    _StepNo = urd.StepIndex;
                    _PrevVolt = urd.Voltage;
                    _prevStepQP = 0;
                    _prevStepQM = 0;
                    if (_PrevCurr == 0)
                        _Ocp = _PrevVolt;
                }

                if (_PrevTotalStep != urd.TotalStep)
                {
                    _FirstStepV = urd.Voltage;
                    _PrevTotalStep = urd.TotalStep;
                    _ChangeStep = true;
                }

                // 현재 사이클 번호와 이전 사이클 번호를 비교하여 다르면 현재 사이클 집계 처리를 완료
                // 하고 리포트 사이클 데이터를 저장한다. 그리고 사이클 집계 처리를 위한 변수를 초기화 한다.
                if (_PrevCycNo != urd.CycleIndex)
                {
                    // The finished cycle is emitted before the resets below clear its aggregates.
                    if (_CycDataCnt > 0)
                    {
                        ourcd = SetWrdCycleData();
                    }

                    _PrevCycNo = urd.CycleIndex;

                    _CycDataCnt = 0;
                    _CycChgDataCnt = 0;
                    _CycDchgDataCnt = 0;
                    _PrevMaxV = urd.Voltage;
                    _PrevMinV = urd.Voltage;
                    _PrevChgVAvg = 0;
                    _PrevDchgVAvg = 0;
                    _PrevVAvg = 0;
                    _PrevChgLastV = 0;
                    _PrevDchgLastV = 0;
                    _prevChgQ = 0;
                    _prevDchgQ = 0;
                    _prevAbsQ = 0;
                    _prevStepQP = 0;
                    _prevStepQM = 0;
                }

                // 각 데이터 처리
                double Dq = urd.Current >= 0 ? Math.Abs(urd.ChargeQ - _prevChgQ) : Math.Abs(urd.DischargeQ - _prevDchgQ);
                double AccQ = _PrevAccQ + (Math.Abs(urd.ChargeQ) - Math.Abs(urd.DischargeQ));
                double AccWh = _PrevAccEgy + (Math.Abs(urd.ChargeE) - Math.Abs(urd.DischargeE));
                double DqDv = Math.Abs(urd.Voltage - _FirstStepV);
                double DV = CalcDq(_ChangeStep, urd.Current, urd.ChargeQ, urd.DischargeQ);

                // WBCS에서는 전력값을 직접 제공하지 않는다. 아래는 전류값과 전압값으로 구한 계산값일 뿐이다.
                double Power = urd.Current * urd.Voltage;

                double Load = urd.Current == 0 ? 0 : urd.Voltage / urd.Current;

                double ChgPwr = urd.Current > 0 ? Power : 0;
                double DchgPwr = urd.Current < 0 ? Power : 0;

                if (urd.Current > 0)
                {
                    _prevStepQP += Math.Abs(Dq);
                }
                else if (urd.Current < 0)
                {
                    _prevStepQM += Math.Abs(Dq);
                }

                // 충전인지 방전인지 구분하여 데이터를 등록한다.
                SetChgDchgValue(urd.Current, urd.Voltage, Power, Dq);

                // 정보로그 리포트 데이터를 작성한다.
                ourgd = new UnitReportGeneralData();
                ourgd.FileNo = 0; // WBCS의 경우는 Next가 없다.
                ourgd.TestTime = urd.TestTime;
                ourgd.CycleNo = urd.CycleIndex;
                ourgd.CycleTime = urd.CycleTime;
                ourgd.StepNo = urd.StepIndex;
                ourgd.CtrlType = urd.CtrlType;
                ourgd.TotalStep = urd.TotalStep;
                ourgd.StepTime = urd.StepTime;
                ourgd.Current = urd.Current;
                ourgd.Voltage = urd.Voltage;
                ourgd.Auxiliary = urd.Auxiliary;
                ourgd.Auxs = urd.Auxs;
                ourgd.Temperature = urd.Temperature;
                ourgd.Ocp = urd.Ocp;
                ourgd.Range = urd.IRangeString;
                ourgd.Rest = urd.CellStatus == DataFile.eCellStatus.REST;
                ourgd.Power = Power;
                ourgd.Load = Load;
                ourgd.AccQ = AccQ;
                ourgd.AbsQ = CalcAbsQ(urd.Current, Math.Abs(urd.ChargeQ), Math.Abs(urd.DischargeQ));

                ourgd.StepAbsQ = urd.Current == 0 ? 0 : (urd.Current > 0 ? _prevStepQP : _prevStepQM);
                ourgd.AccAbsQ = _PrevAccAbsQ + (Math.Abs(urd.ChargeQ) + Math.Abs(urd.DischargeQ));
                ourgd.AccWh = AccWh;
                ourgd.ChgPwr = ChgPwr;
                ourgd.DchgPwr = DchgPwr;

                ourgd.ChgQ = urd.ChargeQ;
                ourgd.DchgQ = urd.DischargeQ;
                ourgd.ChgWh = urd.ChargeE;
                ourgd.DchgWh = urd.DischargeE;

                // Zero when the voltage has not moved from _FirstStepV, which is always the case
                // on the first record after a total-step change.
                ourgd.DVDQ = DqDv == 0 ? 0 : DV / DqDv;
                ourgd.CtrlStatus = urd.CtrlStatus;
                ourgd.CtrlValue = urd.CtrlValue;
                if (_UnitC)
                    ourgd.ConvertUnitC();

                //=================================================================
                _DataCount++;
                _CycDataCnt++;
                _PrevVolt = urd.Voltage;
                _PrevCurr = urd.Current;

                _prevChgQ = urd.ChargeQ;
                _prevDchgQ = urd.DischargeQ;
                // _prevAbsQ takes the row's value after any unit conversion above.
                _prevAbsQ = ourgd.AbsQ;
                _PrevChgEgy = urd.ChargeE;
                _PrevDchgEgy = urd.DischargeE;
                _PrevMaxV = Math.Max(_PrevMaxV, urd.Voltage);
                _PrevMinV = Math.Min(_PrevMinV, urd.Voltage);
                if (urd.Current > 0)
                {
                    _CycChgDataCnt++;
                }
                else if (urd.Current < 0)
                {
                    _CycDchgDataCnt++;
                }
                _PrevVAvg += urd.Voltage;
            }
            catch (Exception)
            {
                return -1;
            }

            return 0;
        }
        /// <summary>
        /// WRD 데이터 읽기
        /// </summary>
        /// <returns>성공 여부</returns>
        int ReadWrdDatas_3()
        {
            try
            {
                UnitRawData urd;

                if (ReadBinary(out urd) < 0)
                {
                    return -1;
                }

                // Raw-only read through ReadBinary, appending the record to _rdList.
                _rdList.Add(new UnitRawDataBase(true, urd));
                Lasturd = urd;
            }
            catch (Exception)
            {
                return -1;
            }

            return 0;
        }
        /// <summary>
        /// Raw-only read through ReadBinary1, the same path as ReadWrdDatas_21.
        /// </summary>
        int ReadWrdDatas_31()
        {
            try
            {
                UnitRawData urd;

                if (ReadBinary1(out urd) < 0)
                {
                    return -1;
                }

                _rdList.Add(new UnitRawDataBase(true, urd));
                Lasturd = urd;
            }
            catch (Exception)
            {
                return -1;
            }

            return 0;
        }
        #endregion

        #region WCD 파일 읽기
        /// <summary>
        /// WCD 데이터 읽기
        /// </summary>
        private int ReadWcdDatas(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd)
        {
            int nRunValue = -1;
            ourgd = null;
            ourcd = null;
            // Versions are compared as exact strings, so "1.2" or a string with spaces falls
            // through to -1.
            switch (_dataHeaderBase.Version)
            {
                case "1.1.0.0": // 초기 WCD 파일
                    nRunValue = ReadWcdDatasI(out ourgd, out ourcd);
                    break;
                case "1.2.0.0": // EFS WCD 파일 버전 1.2.0.0
                case "1.3.0.0": // EFS WCD 파일 버전 1.3.0.0
                case "1.4.0.0": // EFS WCD 파일 버전 1.4.0.0
                case "1.5.0.0": // EFS WCD 파일 버전 1.5.0.0
                    nRunValue = ReadWcdDatasII(out ourgd, out ourcd);
                    break;
                case "1.0.0.0": // 초기 WCD 파일
                    break;
            }
            return nRunValue;
        }
        /// <summary>
        /// Wcd 버전 1
        /// </summary>
        private int ReadWcdDatasI(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd)
        {
            ourgd = null;
            ourcd = null;
            // Read returns an already built row object; its runtime type decides whether it
            // becomes ourgd or ourcd, and any other type ends with -1.
            object data = Read();
            if (data != null)
            {
                if (data is UnitReportGeneralData)
                {
                    ourgd = (UnitReportGeneralData)data;

                    // Units are converted only when the file's unit flag (UnitCoulomb) differs
                    // from the requested one (_UnitC); when both agree the row is left as stored.
                    if (!_UnitC && _dataHeaderValues.UnitCoulomb)
                        ourgd.ConvertUnitAhr();
                    if (_UnitC && !_dataHeaderValues.UnitCoulomb)
                        ourgd.ConvertUnitC();
                }
                else if (data is UnitReportCycleData)
                {
                    ourcd = (UnitReportCycleData)data;

                    if (!_UnitC && _dataHeaderValues.UnitCoulomb)
                        ourcd.ConvertUnitAhr();
                    if (_UnitC && !_dataHeaderValues.UnitCoulomb)
                        ourcd.ConvertUnitC();
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                // A null object from Read is taken as the end of data.
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// Wcd 버전 2
        /// </summary>
        private int ReadWcdDatasII(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd)
        {
            ourgd = null;
            ourcd = null;
            int nRunValue = -1;
            try
            {
                // _GenData moves the reader from the general-row section to the cycle-row section:
                // general rows are read until ReadWcdBinary fails once, and every later call reads
                // cycle rows. Nothing here sets it back.
                if (!_GenData)
                {
                    GridGenRowData ggrd;
                    if (ReadWcdBinary(out ggrd))
                    {
                        ourgd = new UnitReportGeneralData(ggrd);
                        if (!_UnitC && _dataHeaderValues.UnitCoulomb)
                            ourgd.ConvertUnitAhr();

                        if (_UnitC && !_dataHeaderValues.UnitCoulomb)
                            ourgd.ConvertUnitC();
                    }
                    else
                    {
                        // The call that switches sections returns 0 with both outputs null, so the
                        // caller has to accept a success with no row.
                        _GenData = true;
                    }
                    nRunValue = 0;
                }
                else
                {
                    GridCycRowData gcrd;
                    if (ReadWcdBinary(out gcrd))
                    {
                        ourcd = new UnitReportCycleData(gcrd);
                        if (!_UnitC && _dataHeaderValues.UnitCoulomb)
                            ourcd.ConvertUnitAhr();

                        if (_UnitC && !_dataHeaderValues.UnitCoulomb)
                            ourcd.ConvertUnitC();
                        // In the cycle section a failed read leaves nRunValue at -1, which ends
                        // the read.
                        nRunValue = 0;
                    }
                }
            }
            catch (Exception)
            {
                return -1;
            }

            return nRunValue;
        }
        #endregion

        #region WDF 파일 읽기

        /// <summary>
        /// Appends the next WDF record to _rdList; a null record is skipped with 0, and only a read
        /// failure or exception returns -1.
        /// </summary>
        int ReadWdfDatas()
        {
            try
            {
                object data;
                if (ReadWdfData(out data) < 0)
                {
                    return -1;
                }

                if (data != null)
                {
                    _rdList.Add(new UnitRawDataBase(true, data));
                }
            }
            catch (Exception)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Reads one WDF record and builds a general row, integrating charge and energy from
        /// current and elapsed cycle time and counting total steps from step-time resets. Cycle
        /// aggregates use the same fields as the WRD reader, and SetWrdCycleData closes each cycle.
        /// Returns 0 with a row, 0 with no general row for a null record, -2 when test time does
        /// not increase and -1 at the end or on an exception.
        /// </summary>
        int ReadWdfDatas(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd, out SMData.UnitSMEisData oused)
        {
            ourgd = null;
            ourcd = null;
            oused = null;

            try
            {
                SMData.UnitWdfDcData urd;
                if (ReadWdfData(out urd, out oused) < 0)
                {
                    // The open cycle is closed at end of input; unlike the WRD readers, the
                    // header's data count is not updated here.
                    if (_CycDataCnt > 0)
                    {
                        ourcd = SetWrdCycleData();
                    }
                    return -1;
                }
                // A null data record returns 0 so the caller keeps reading; oused from ReadWdfData
                // may still hold a row.
                if (urd == null)
                    return 0;
                // The time check uses _PrevTestTime, and an equal or earlier time returns -2
                // before any aggregate changes.
                if (_PrevTestTime >= urd.TestTime)
                    return -2;


                _PrevTestTime = urd.TestTime;


                // WDF 파일 포맷에서는 Total Step 값을 직접 구할 수 없으니 현재 데이터의 Total Step 값이
                // 이전 데이터의 Total Step 값과 비교하여 다르면 이전 데이터의 Total Step 값으로 1을 더한다.
                if (_StepNo != urd.nTaskNo)
                {
                    // _FirstStepData marks the first record of the task for CalcAvgI, and the
                    // per-step charge sums restart.
                    _FirstStepData = true;
                    _StepNo = urd.nTaskNo;
                    _prevStepQP = 0;
                    _prevStepQM = 0;
                }
                // Total step is counted here. The first record (no step counted yet), or step time
                // going backwards, means a new step started. Example: step times 00:10, 00:20, 00:05
                // count a new step at the third.
                if (_PrevTotalStep < 0 || _PrevStepTime > urd.TaskTime)
                {
                    // With _PrevTotalStep at -1, the first record raises it to 0, and each later
                    // step-time reset adds one.
                    _FirstStepV = urd.voltage;
                    _PrevTotalStep++;
                    _ChangeStep = true;
                }
                // Step time is stored for every record, so the reset check always compares two
                // consecutive records.
                _PrevStepTime = urd.TaskTime;

                // 현재 사이클 번호와 이전 사이클 번호를 비교하여 다르면 현재 사이클 집계 처리를 완료
                // 하고 리포트 사이클 데이터를 저장한다. 그리고 사이클 집계 처리를 위한 변수를 초기화 한다.
                if (_PrevCycNo != urd.nCycle)
                {
                    if (_CycDataCnt > 0)
                    {
                        ourcd = SetWrdCycleData();
                    }

                    _PrevCycNo = urd.nCycle;
                    _StepNo = urd.nTaskNo;

                    // The cycle clock base restarts at zero, so the first HourTime of a cycle is
                    // the record's whole CycleTime in hours; energy bases are also zeroed here,
                    // which the WRD reset does not do.
                    _PrevCycTime = new TimeSpan(0);
                    _CycDataCnt = 0;
                    _CycChgDataCnt = 0;
                    _CycDchgDataCnt = 0;
                    _prevChgQ = 0;
                    _prevDchgQ = 0;
                    _prevAbsQ = 0;
                    _PrevChgEgy = 0;
                    _PrevDchgEgy = 0;
                    _PrevMaxV = urd.voltage;
                    _PrevMinV = urd.voltage;
                    _PrevChgVAvg = 0;
                    _PrevDchgVAvg = 0;
                    _PrevVAvg = 0;
                    _PrevChgLastV = 0;
                    _PrevDchgLastV = 0;
                    // _FirstCycData tells CalcAvgI that the next record is the first of a cycle.
                    _FirstCycData = true;
                    _prevStepQP = 0;
                    _prevStepQM = 0;
                }

                // 각 데이터 처리
                double HourTime = (urd.CycleTime - _PrevCycTime).TotalHours;
                // HourTime above is the cycle time elapsed since the last record, in hours: cycle
                // times 00:10:00 then 00:10:36 give 0.01.
                double Power = urd.voltage * urd.ampere;
                double Load = urd.ampere == 0 ? 0 : urd.voltage / urd.ampere;

                // CalcAvgI gets the current, the previous current and both first-record flags; Dq
                // is its result times HourTime, so 2 over 0.01 hours gives 0.02, signed like
                // curqI.
                double curqI = CalcAvgI(_FirstStepData, _FirstCycData, urd.ampere, _PrevCurr);
                double Dq = curqI * HourTime;
                // Each total grows only in its own direction, and discharge adds |Dq|: _prevDchgQ
                // 1.00 and Dq -0.02 at negative current give 1.02.
                double dblChargeQ = urd.ampere > 0 ? _prevChgQ + Dq : _prevChgQ;
                double dblDchargeQ = urd.ampere < 0 ? _prevDchgQ + Math.Abs(Dq) : _prevDchgQ;
                // Energy per record is Dq times voltage; dblDischargeEgy grows at positive current
                // and is stored as ChgWh, while dblAccmulatedDischargingEnergy grows at negative
                // current and is stored as DchgWh.
                double dblChgEnergy = Dq * urd.voltage;
                double dblDischargeEgy = urd.ampere > 0 ? _PrevChgEgy + dblChgEnergy : _PrevChgEgy;
                double dblAccmulatedDischargingEnergy = urd.ampere < 0 ? _PrevDchgEgy + Math.Abs(dblChgEnergy) : _PrevDchgEgy;
                // AccQ, AbsQ and AccAbsQ use the integrated totals, not file readings, so any
                // error in Dq carries into every later record of the cycle.
                double AccQ = _PrevAccQ + (dblChargeQ - dblDchargeQ);
                double AbsQ = CalcAbsQ(urd.ampere, dblChargeQ, dblDchargeQ);
                double AccAbsQ = _PrevAccAbsQ + (dblChargeQ + dblDchargeQ);
                double AccWh = _PrevAccEgy + (dblDischargeEgy - dblAccmulatedDischargingEnergy);
                double ChgPwr = urd.ampere > 0 ? Power : 0;
                double DchgPwr = urd.ampere < 0 ? Power : 0;
                // DVDQ holds |V - _FirstStepV| and DQDV is CalcDq's result divided by it, with 0
                // when the voltage has not moved; the row's DVDQ field receives DQDV.
                double DVDQ = Math.Abs(urd.voltage - _FirstStepV);
                double dblDeltaVDeltaCap = CalcDq(_ChangeStep, urd.ampere, dblChargeQ, dblDchargeQ);
                double DQDV = DVDQ == 0 ? 0 : dblDeltaVDeltaCap / DVDQ;

                if (urd.ampere > 0)
                {
                    _prevStepQP += Math.Abs(Dq);
                }
                else if (urd.ampere < 0)
                {
                    _prevStepQM += Math.Abs(Dq);
                }

                // 현재 시간 정보를 이전 시간 정보로 기억시킨다.
                _PrevCycTime = urd.CycleTime;

                // 현재 사이클에서 이전 정보를 기억시킨다.
                _PrevCurr = urd.ampere;
                // The integrated totals become the bases for the next record, so the running sums
                // depend on every record being processed in order.
                _prevChgQ = dblChargeQ;
                _prevDchgQ = dblDchargeQ;
                _prevAbsQ = AbsQ;
                _PrevChgEgy = dblDischargeEgy;
                _PrevDchgEgy = dblAccmulatedDischargingEnergy;

                _PrevMaxV = Math.Max(_PrevMaxV, urd.voltage);
                _PrevMinV = Math.Min(_PrevMinV, urd.voltage);

                // _PrevCurr already holds this record's current when SetChgDchgValue runs, unlike
                // in the WRD readers, while _PrevVolt still holds the previous voltage.
                SetChgDchgValue(urd.ampere, urd.voltage, Power, Dq);

                // The first-record flags are cleared after use, so CalcAvgI sees them
                // only on the first record of a step or cycle.
                _FirstCycData = false;
                _FirstStepData = false;
                // _CycDataCnt is raised before the row is built, and a later cycle change or end
                // of input uses it to decide whether to emit a cycle row.
                _DataCount++;
                _CycDataCnt++;


                // 정보로그 리포트 데이터를 작성한다.
                ourgd = new UnitReportGeneralData();
                // FileNo comes from nBatStep, while WRD rows always use 0.
                ourgd.FileNo = urd.nBatStep;
                ourgd.TestTime = urd.TestTime;
                ourgd.CycleNo = urd.nCycle;
                ourgd.CycleTime = urd.CycleTime;
                ourgd.StepNo = urd.nTaskNo;
                // TotalStep is the counter derived above, not a value read from the file.
                ourgd.TotalStep = _PrevTotalStep;
                ourgd.StepTime = urd.TaskTime;
                ourgd.Current = urd.ampere;
                ourgd.Voltage = urd.voltage;
                // A null or empty Aux throws here, and the catch turns it into -1 after the
                // aggregates above were already updated.
                ourgd.Auxiliary = urd.Aux[0];
                ourgd.Auxs = urd.Aux;
                ourgd.Temperature = urd.temperature;
                ourgd.Ocp = urd.fOCP;
                ourgd.Range = urd.Setting;
                // Rest is inferred from zero current.
                ourgd.Rest = urd.ampere == 0;
                ourgd.Power = Power;
                ourgd.Load = Load;
                ourgd.AccQ = AccQ;
                ourgd.AbsQ = AbsQ;
                ourgd.StepAbsQ = urd.ampere == 0 ? 0 : (urd.ampere > 0 ? _prevStepQP : _prevStepQM);
                ourgd.AccAbsQ = AccAbsQ;
                ourgd.AccWh = AccWh;
                ourgd.ChgPwr = ChgPwr;
                ourgd.DchgPwr = DchgPwr;

                ourgd.ChgQ = dblChargeQ;
                ourgd.DchgQ = dblDchargeQ;
                ourgd.ChgWh = dblDischargeEgy;
                ourgd.DchgWh = dblAccmulatedDischargingEnergy;

                ourgd.DVDQ = DQDV;
                if (_UnitC)
                    ourgd.ConvertUnitC();

                // _ChangeStep stays true for one record only. _PrevVolt takes the raw voltage, the
                // previous voltage of the next record's trapezoid in SetChgDchgValue.
                _ChangeStep = false;
                _PrevVolt = urd.voltage;
            }
            catch (Exception)
            {
                return -1;
            }
            return 0;
        }
        #endregion

        #region EFS SM 파일 읽기
        /// <summary>
        /// SM 데이터 읽기(버전 0)
        /// </summary>
        private int ReadSmDatas()
        {
            // Only versions "0", "1" and "2" read data; any other version string returns -1.
            int result = -1;
            switch (_dataHeaderBase.Version)
            {
                case "0": // XP EMC
                    result = ReadSmDatas0();
                    break;
                case "1": // XP 제품과 9자리 단위까지 표현한 전용 CPU
                case "2": // XP 25.어미브 예제
                    result = ReadSmDatas1();
                    break;
            }
            return result;
        }
        /// <summary>
        /// SM 데이터 읽기(버전 0)
        /// </summary>
        private int ReadSmDatas(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd, out SMData.UnitSMEisData oused, bool timeCorrection = true)
        {
            // Same dispatch as the raw overload; timeCorrection is passed through unchanged.
            int result = -1;
            ourgd = null;
            ourcd = null;
            oused = null;
            switch (_dataHeaderBase.Version)
            {
                case "0": // XP EMC
                    result = ReadSmDatas0(out ourgd, out ourcd, out oused, timeCorrection);
                    break;
                case "1": // XP 제품과 9자리 단위까지 표현한 전용 CPU
                case "2": // XP 25.어미브 예제
                    result = ReadSmDatas1(out ourgd, out ourcd, out oused, timeCorrection);
                    break;
            }
            return result;
        }

        #endregion


        #region ZSharp EIS 파일 읽기
        /// <summary>
        /// ZSharp 파일 데이터 읽기
        /// </summary>
        private int ReadZSharpDatas()
        {
            // Until a data line is found, calls scan header lines into _ZSharpHeader; after that,
            // _FindZSharpData makes each call read one line.
            int nRunValue = -1;
            char cs = '\t';
            if (_FindZSharpData)
            {
                // In data mode, a line that ZSharpData does not mark as data returns -1, as does
                // the end of the stream.
                if (!_streamReader.EndOfStream)
                {
                    string rl = _streamReader.ReadLine();
                    ZSharpData zd = new ZSharpData(rl);
                    if (zd.IsData)
                    {
                        _rdList.Add(new UnitRawDataBase(true, zd));
                        nRunValue = 0;
                    }
                }
                return nRunValue;
            }
            while (!_streamReader.EndOfStream)
            {
                // Every line up to and including the one after "[Data]" is kept in _ZSharpHeader,
                // but the first data line itself is not.
                string readline = _streamReader.ReadLine();
                _ZSharpHeader.Add(readline);
                if (readline == "[Data]")
                {
                    readline = _streamReader.ReadLine();
                    // A "[Data]" on the last line ends the scan with -1.
                    if (readline == null) break;
                    _ZSharpHeader.Add(readline);
                    // The line after "[Data]" is treated as the column header: if tab splitting
                    // gives fewer than three fields but comma splitting gives at least three, the
                    // comma is chosen.
                    if (readline.Split(cs).Length < 3)
                    {
                        if (readline.Split(',').Length >= 3)
                            cs = ',';
                    }
                    // The following line is parsed as the first record, with null at end of stream
                    // turned into an empty string; if it is not data, the scan goes on looking for
                    // another "[Data]".
                    readline = _streamReader.ReadLine() ?? string.Empty;
                    ZSharpData zsd = new ZSharpData(readline);
                    if (zsd.IsData)
                    {
                        _rdList.Add(new UnitRawDataBase(true, zsd));
                        nRunValue = 0;
                        _FindZSharpData = true;
                        break;
                    }
                }
            }
            return nRunValue;
        }
        /// <summary>
        /// ZSharp 파일 데이터 읽기
        /// </summary>
        private int ReadZSharpDatas(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd, out SMData.UnitSMEisData oused)
        {
            int nRunValue = -1;
            ourgd = null;
            ourcd = null;
            oused = null;

            int freqno = 0;
            double freq = 0;
            double Impedance = 0;
            double ph = 0;
            double zreal = 0;
            double zimg1 = 0;
            double zimg2 = 0;
            double zmod = 0;
            double zmod1 = 0;
            double zmod2 = 0;
            double zph1 = 0;
            double zph2 = 0;
            char cs = '\t';
            // Z100 files are read one tab-separated line per call with no "[Data]" search; other
            // types scan for "[Data]" first and then read one line per call.
            if (_zsharpType == eZSharpType.Z100)
            {
                if (!_streamReader.EndOfStream)
                {
                    // -2 is returned for a line that was read but is not a ten-field data row,
                    // such as the header row whose first field is "Frequency"; 0 is returned only
                    // once the row is parsed.
                    nRunValue = -2;
                    string readline = _streamReader.ReadLine();
                    string[] ss = readline.Split('\t');
                    if (ss.Length == 10 && ss[0].Trim() != "Frequency")
                    {
                        // The first column is the frequency (the header row names it so), the next
                        // two are Zre and Zim, and the last goes to the test time. Fields are read
                        // with '.' decimals; a field that does not parse becomes 0.
                        if (!double.TryParse(ss[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Impedance)) Impedance = 0;
                        // By position, fields 0 through 9 fill Impedance, ph, zreal, zimg1, zimg2,
                        // zmod1, zmod2, zmod, zph1 and freq, and zph1 is not passed to
                        // UnitSMEisData.
                        if (!double.TryParse(ss[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out ph)) ph = 0;
                        if (!double.TryParse(ss[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zreal)) zreal = 0;
                        if (!double.TryParse(ss[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zimg1)) zimg1 = 0;
                        if (!double.TryParse(ss[4].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zimg2)) zimg2 = 0;
                        if (!double.TryParse(ss[5].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zmod1)) zmod1 = 0;
                        if (!double.TryParse(ss[6].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zmod2)) zmod2 = 0;
                        if (!double.TryParse(ss[7].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zmod)) zmod = 0;
                        if (!double.TryParse(ss[8].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zph1)) zph1 = 0;
                        if (!double.TryParse(ss[8].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zph1)) zph1 = 0;
                        if (!double.TryParse(ss[9].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out freq)) freq = 0;
                        // The record number is the pre-incremented _zsharpDataIndex, so an index
                        // starting at 0 numbers the first row 1.
                        oused = new SMData.UnitSMEisData(++_zsharpDataIndex, freq, Impedance, ph, zreal, zimg1, zimg2, zmod, zmod1, zmod2);
                        nRunValue = 0;
                    }
                }
            }
            else
            {
                if (_FindZSharpData)
                {
                    if (!_streamReader.EndOfStream)
                    {
                        string readline = _streamReader.ReadLine();
                        string[] rs = readline.Split(cs);
                        // The separator is checked again on each line because cs starts as a tab
                        // on every call.
                        if (rs.Length < 3)
                        {
                            rs = readline.Split(',');
                            if (rs.Length >= 3)
                                cs = ',';
                        }
                        bool isErr = false;
                        // Three or four columns hold frequency, Zre and Zim. "NaN" in any letter
                        // case ends the read with -1.
                        if (rs.Length == 3 || rs.Length == 4)
                        {
                            if (rs[0].Trim().ToUpper() == "NAN" || rs[1].Trim().ToUpper() == "NAN" || rs[2].Trim().ToUpper() == "NAN")
                                return -1;

                            // Here a field that fails to parse ends the read with -1, while the
                            // Z100 path turns it into 0.
                            if (!double.TryParse(rs[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out freq)) isErr = true;
                            if (!double.TryParse(rs[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Impedance)) isErr = true;
                            if (!double.TryParse(rs[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out ph)) isErr = true;

                            if (isErr)
                                return -1;
                            oused = new SMData.UnitSMEisData(++_zsharpDataIndex, freq, Impedance, ph);
                            nRunValue = 0;
                        }
                        else if (rs.Length >= 11)
                        {
                            // With eleven or more columns, the first is an integer record number
                            // used as given instead of _zsharpDataIndex, and columns from the
                            // eleventh on are ignored; rows of 5 to 10 columns match neither
                            // branch and return -1.
                            if (!int.TryParse(rs[0].Trim(), out freqno)) isErr = true;
                            if (!double.TryParse(rs[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out freq)) isErr = true;
                            if (!double.TryParse(rs[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Impedance)) isErr = true;
                            if (!double.TryParse(rs[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out ph)) isErr = true;
                            if (!double.TryParse(rs[4].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zreal)) isErr = true;
                            if (!double.TryParse(rs[5].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zimg1)) isErr = true;
                            if (!double.TryParse(rs[6].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zimg2)) isErr = true;
                            if (!double.TryParse(rs[7].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zmod)) isErr = true;
                            if (!double.TryParse(rs[8].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zmod1)) isErr = true;
                            if (!double.TryParse(rs[9].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zmod2)) isErr = true;

                            if (isErr)
                                return -1;
                            oused = new SMData.UnitSMEisData(freqno, freq, Impedance, ph, zreal, zimg1, zimg2, zmod, zmod1, zmod2);
                            nRunValue = 0;
                        }
                    }
                }
                else
                {
                    // First-call scan: lines are skipped until "[Data]", the next line decides the
                    // separator, and the line after it is the first data row.
                    while (!_streamReader.EndOfStream)
                    {
                        string rl = _streamReader.ReadLine();
                        if (rl == "[Data]")
                        {
                            rl = _streamReader.ReadLine();
                            if (rl == null) break;
                            string[] rls = rl.Split(cs);
                            if (rls.Length < 3)
                            {
                                rls = rl.Split(',');
                                if (rls.Length >= 3)
                                    cs = ',';
                            }
                            rl = _streamReader.ReadLine() ?? string.Empty;
                            rls = rl.Split(cs);
                            bool isErr = false;
                            if (rls.Length == 3 || rls.Length == 4)
                            {
                                // Only an exact "NaN" stops the scan here, while data mode also
                                // catches other letter cases; the loop exits with -1 and data mode
                                // is not entered, so the next call continues scanning from the
                                // current position.
                                if (rls[0].Trim() == "NaN") break;
                                if (!double.TryParse(rls[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out freq)) isErr = true;
                                if (!double.TryParse(rls[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Impedance)) isErr = true;
                                if (!double.TryParse(rls[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out ph)) isErr = true;

                                if (!isErr)
                                {
                                    oused = new SMData.UnitSMEisData(++_zsharpDataIndex, freq, Impedance, ph);
                                    nRunValue = 0;
                                }
                                // Data mode starts after the first row even if that row failed to
                                // parse, in which case this call returns -1 with oused null.
                                _FindZSharpData = true;
                                return nRunValue;
                            }

                            // After "[Data]", rows of 5 to 10 columns match neither branch, and
                            // the scan moves on to later lines.
                            if (rls.Length >= 11)
                            {

                                if (!int.TryParse(rls[0].Trim(), out freqno)) isErr = true;
                                if (!double.TryParse(rls[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out freq)) isErr = true;
                                if (!double.TryParse(rls[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Impedance)) isErr = true;
                                if (!double.TryParse(rls[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out ph)) isErr = true;
                                if (!double.TryParse(rls[4].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zreal)) isErr = true;
                                if (!double.TryParse(rls[5].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zimg1)) isErr = true;
                                if (!double.TryParse(rls[6].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zimg2)) isErr = true;
                                if (!double.TryParse(rls[7].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zmod)) isErr = true;
                                if (!double.TryParse(rls[8].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zmod1)) isErr = true;
                                if (!double.TryParse(rls[9].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out zmod2)) isErr = true;

                                if (!isErr)
                                {
                                    oused = new SMData.UnitSMEisData(freqno, freq, Impedance, ph, zreal, zimg1, zimg2, zmod, zmod1, zmod2);
                                    nRunValue = 0;
                                }
                                _FindZSharpData = true;
                                break;
                            }
                        }
                    }
                }
            }
            // -1 here means the stream ended or the scan stopped without a parsed row.
            return nRunValue;
        }
        #endregion
    }
}
