using System;
using System.Collections.Generic;

namespace LantaDor.Data
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    // 
    // 원시 데이터 분석 Class
    //
    ///////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// 완시 데이터 분석 Class
    /// </summary>
    public partial class DataFileReader
    {
		/// <summary>
		/// Circle data when analyzing data(원시데이터 파싱시 Cyc 계산 데이터)
		/// </summary>
		private bool AnalysisSM1(
            UnitRawDataBase urdb,
			out UnitReportGeneralData ourgd,
			out UnitReportCycleData ourcd,
            out SMData.UnitSMEisData oused,
			bool timeCorrection = true)
		{
            ourgd = null;
            ourcd = null;
            oused = null;

            try
			{
                // A null record marks the end of the data. It emits the summary of the last open
                // cycle, but only if that cycle holds at least one sample, and then returns false.
                if (urdb == null)
                {
                    //Cycle 변경을 체크하기 위해서 마지막 1번 실행
                    if (_CycDataCnt > 0) ourcd = SetWrdCycleData();
                    return false;
                }

                //Raw Data
                SMData.UnitSMData sm = null;

                // This unboxing throws if RawData is not a stDefTestData1. The catch below turns
                // that into a false return.
                SMData.stDefTestData1 d1 = (SMData.stDefTestData1)urdb.RawData;
                // Only mType 0 is treated as a normal sample. Every other value is read as an
                // impedance (EIS) record.
                if (d1.mType == 0)
                {
                    sm = new SMData.UnitSMData(d1.mData.mNormal);

                    // With time correction on, a sample whose TestTime does not move forward is
                    // rejected with false and leaves all state untouched.
                    if (timeCorrection) if (this._PrevTestTime >= sm.TestTime) return false;
                }
                else
                {
                    oused = new SMData.UnitSMEisData(d1.mData.mEis);
                    
                    oused.RawDataBase = urdb;

                    // EIS records are checked against the last normal sample's time. They never
                    // update _PrevTestTime or any cycle or step state.
                    if (timeCorrection) if (this._PrevTestTime >= oused.TestTime) return false;

                    // An EIS record returns true with ourgd null, so the caller must test oused to
                    // see that something was produced.
                    return true;
                }
                // The time is stored before any other processing, so a sample that later throws
                // still becomes the reference for the next time check.
                this._PrevTestTime = sm.TestTime;

				// A change of task number resets the per-step charge totals. It also marks the
				// next sample as the first of its step for CalcAvgI and CalcPrevV.
				if (this._StepNo != sm.nTaskNo)
				{
					this._FirstStepData = true;
					this._StepNo = sm.nTaskNo;
					this._prevStepQP = 0;
					this._prevStepQM = 0;
				}
			
				//Step이 변경될때
                if (this._PrevTotalStep < 0 || this._PrevStepTime > sm.TaskTime)
				{
					// This format has no global step index. A new step is recognised when TaskTime
					// runs backwards or on the very first sample (no step counted yet), and
					// _PrevTotalStep is counted up here to give one.
					this._FirstStepV = sm.voltage; //AccV를 Ocp 전압상태로 만들기
                    this._PrevTotalStep++;
                    this._ChangeStep = true;
				}
                this._PrevStepTime = sm.TaskTime;

			
				//Cycle이 변경될때
                if (this._PrevCycNo != sm.nCycle)
				{
					//SM에서 Cycle의 마지막 부분은 0으로 저장되는 경우가 있음에 따라 체크하는 루틴
					if (this._CycDataCnt > 0) ourcd = SetWrdCycleData();

					// SetWrdCycleData에서 아래값을 참조해서 있기 때문에 사이클 변경시 다시 Set해줌
                    this._PrevCycNo = sm.nCycle;
                    this._StepNo = sm.nTaskNo;
					// The previous cycle's summary is built from these fields before they are
					// reset. Reset _PrevCycTime to zero so the first sample's interval runs from
					// the start of the cycle. Example: a first CycleTime of 00:00:10 gives 10/3600
					// = 0.00278 h.
					this._PrevCycTime = new TimeSpan(0);
	
					this._CycDataCnt = 0;
					this._CycChgDataCnt = 0;
					this._CycDchgDataCnt = 0;
					this._prevChgQ = 0;
					this._prevDchgQ = 0;
					this._prevAbsQ = 0;
					this._PrevChgEgy = 0;
					this._PrevDchgEgy = 0;
					this._PrevMaxV = sm.voltage;
					this._PrevMinV = sm.voltage;
					this._PrevChgVAvg = 0;
					this._PrevDchgVAvg = 0;
					this._PrevVAvg = 0;
					this._PrevChgLastV = 0;
					this._PrevDchgLastV = 0;
					this._FirstCycData = true;
					this._prevStepQP = 0;
					this._prevStepQM = 0;
				}

                // The interval is measured on cycle time, in hours. Example: 00:09:50 to 00:10:00
                // gives 0.00278 h.
                double DurTime = (sm.CycleTime - _PrevCycTime).TotalHours;  // 시간(hour)
                double pwr = sm.voltage * sm.ampere;				        // 전력(W)
                // Zero current gives a load of 0 instead of a division by zero.
                double lod = (sm.ampere == 0 ? 0.0f : sm.voltage / sm.ampere);    // 부하

                double avgI = CalcAvgI(_FirstStepData, _FirstCycData, sm.ampere, _PrevCurr);
                double prevV = CalcPrevV(_FirstStepData, _FirstCycData, sm.ampere, _PrevCurr, sm.voltage, _PrevVolt);

                // Charge over one interval has the sign of the average current. Example: 2 A over
                // 0.00278 h gives 0.00556 Ah.
                double chChgQ = avgI * DurTime;			                    // 이번 스케줄 간격사이에서 발생

                // Charge grows only while current is positive and discharge only while it is
                // negative. A rest sample carries both totals forward unchanged.
                double chargeQ = sm.ampere > 0 ? _prevChgQ + chChgQ : _prevChgQ;
                double dischargeQ = sm.ampere < 0 ? _prevDchgQ + Math.Abs(chChgQ) : _prevDchgQ;

                // Interval energy uses the present voltage, not an average over the interval.
                // Example: 0.00556 Ah at 4.0 V gives 0.0222 Wh.
                double chgE = chChgQ * sm.voltage;
                double chargeE = sm.ampere > 0 ? _PrevChgEgy + chgE : _PrevChgEgy;
                double dischargeE = sm.ampere < 0 ? _PrevDchgEgy + Math.Abs(chgE) : _PrevDchgEgy;

                // _PrevAccQ is not changed in this method. Within a cycle, the running net charge
                // is added to a fixed base.
                double accQ = _PrevAccQ + (chargeQ - dischargeQ);

                double absQ = CalcAbsQ(sm.ampere, chargeQ, dischargeQ);
                // Both totals are non-negative, so this absolute total only ever grows within a
                // cycle.
                double accAbsQ = _PrevAccAbsQ + (chargeQ + dischargeQ);	//누적 절대량

                double accE = this._PrevAccEgy + (chargeE - dischargeE);                              //누적 전력	(Wh)

                double chgPwr = sm.ampere > 0 ? pwr : 0;	                //충전전력
                double dchgPwr = sm.ampere < 0 ? pwr : 0;	                //방전전력

                // refVolt is the distance from the voltage at the start of the step. When it is
                // zero, DVDQ is reported as 0 rather than infinity.
                double refVolt = Math.Abs(sm.voltage - this._FirstStepV);
                double deltaQ = CalcDq(_ChangeStep, sm.ampere, chargeQ, dischargeQ);
                double DVDQ = refVolt == 0 ? 0 : deltaQ / refVolt;                         //DVDQ

                // Per-step totals add the magnitude of each interval. StepAbsQ reports the one
                // that matches the current's sign, and 0 at rest.
                if (sm.ampere > 0) this._prevStepQP += Math.Abs(chChgQ);
                else if (sm.ampere < 0) this._prevStepQM += Math.Abs(chChgQ);

                // Previous-sample state is overwritten only after every derived value is computed.
                // DurTime, CalcAvgI and CalcPrevV all need the prior sample.
                this._PrevCycTime = sm.CycleTime;
                this._PrevCurr = sm.ampere;
                this._PrevVolt = prevV;

                this._prevChgQ = chargeQ;
                this._prevDchgQ = dischargeQ;
                this._prevAbsQ = absQ;
                this._PrevChgEgy = chargeE;
                this._PrevDchgEgy = dischargeE;

                // The max and min are seeded with the first voltage of each cycle, so they cover
                // only the current cycle.
                this._PrevMaxV = Math.Max(this._PrevMaxV, sm.voltage);
                this._PrevMinV = Math.Min(this._PrevMinV, sm.voltage);

                this.SetChgDchgValue(sm.ampere, sm.voltage, pwr, chChgQ);
                this._PrevVolt = sm.voltage;

                // The first flags are cleared here, so the next sample is averaged against this
                // one.
                this._FirstCycData = false;
                this._FirstStepData = false;
                // Only accepted normal samples are counted. Rejected and EIS records are not.
                this._DataCount++;
				this._CycDataCnt++;

                //출력값으로 데이터를 변환
                ourgd = new UnitReportGeneralData();
				ourgd.FileNo = sm.nBatStep;
				// Test Time
				ourgd.TestTime = sm.TestTime;
				// Cycle Index
				ourgd.CycleNo = sm.nCycle;
				// Cycle Time
				ourgd.CycleTime = sm.CycleTime;
				// Step Index
				ourgd.StepNo = sm.nTaskNo;
				// Global Index
				ourgd.TotalStep = _PrevTotalStep;
				// Step Time
				ourgd.StepTime =sm.TaskTime;
				// Current
				ourgd.Current = sm.ampere;
				// Voltage
				ourgd.Voltage = sm.voltage;
				// Auxiliary
				ourgd.Auxiliary = sm.Aux[0];
                // Auxiliarys
                ourgd.Auxs = sm.Aux;
				// Temperature
				ourgd.Temperature = sm.temperature;
                // Ocp
                ourgd.Ocp = sm.fOCP;
				// IRange String
                ourgd.Range = sm.Setting;
				// CellStatus
				ourgd.Rest = sm.ampere == 0;
                // Power
                ourgd.Power = pwr;
                // Load
                ourgd.Load = lod;
                // Aceumlate Q
                ourgd.AccQ = accQ;
                // Absolute |Q|
                ourgd.AbsQ = absQ;
                // Step Absolute |Q|
                ourgd.StepAbsQ = (sm.ampere == 0 ? 0 : (sm.ampere > 0 ? _prevStepQP : _prevStepQM));
                // Aceumlate Absolute |Q|
                ourgd.AccAbsQ = accAbsQ;
                // Aceumlate Wh
                ourgd.AccWh = accE;

				// Charge Power
                ourgd.ChgPwr = chgPwr;
				// Discharge Power
                ourgd.DchgPwr = dchgPwr;
				// Charge Q
                ourgd.ChgQ = chargeQ;
				// Discharge Q
                ourgd.DchgQ = dischargeQ;
				// Charge Wh
                ourgd.ChgWh = chargeE;
				// Discharge Wh
                ourgd.DchgWh = dischargeE;
				// dVdQ
                ourgd.DVDQ = DVDQ;

                //Unit C로 변경
                if (this._UnitC) ourgd.ConvertUnitC();

                ourgd.RawDataBase = urdb;
            }
			catch (Exception)
			{
				return false;
			}
	
			return true;
		}

		/// <summary>
		/// Circle data when analyzing data(원시데이터 파싱시 Cyc 계산 데이터) for 1000
		/// </summary>
		private void AnalysisWrd1000(out List<UnitReportGeneralData> ourgdList, out List<UnitReportCycleData> ourcdList)
		{
			ourgdList = new List<UnitReportGeneralData>();
			ourcdList = new List<UnitReportCycleData>();

			// A false return (a repeated or earlier TestTime, or an exception) skips that record
			// only, as in the 1200/1600 loops.
			foreach (UnitRawDataBase rd in this._rdList)
			{
				UnitReportGeneralData od;
				UnitReportCycleData oc;
				if (AnalysisWrd1000(rd, out od, out oc) == false) continue;
				if (od != null) ourgdList.Add(od);
				if (oc != null) ourcdList.Add(oc);
			}

			//Cycle 변경을 체크하기 위해서 마지막 1번 실행
			UnitReportGeneralData LastOd;
			UnitReportCycleData LastOc;
			// The null call only flushes the last cycle. Its general-data output is always null.
			AnalysisWrd1000(null, out LastOd, out LastOc);
			if (LastOc != null) ourcdList.Add(LastOc);
		}

		/// <summary>
		/// Circle data when analyzing data(원시데이터 파싱시 Cyc 계산 데이터) for 1000
		/// </summary>
        private bool AnalysisWrd1000(
            UnitRawDataBase urdb,
			out UnitReportGeneralData ourgd,
			out UnitReportCycleData ourcd)
		{
            ourgd = null;
            ourcd = null;
			
			try
			{
				// A record whose RawData is not a UnitRawData is handled like the end of data. It
				// flushes the cycle and returns false, which stops the loop.
				UnitRawData raw = urdb == null ? null : urdb.RawData as UnitRawData;
           		if (raw == null)
				{
                    //Cycle 변경을 체크하기 위해서 마지막 1번 실행
                    if (_CycDataCnt > 0) ourcd = SetWrdCycleData();
					//Data Count 수정 Data의 마지막 3줄이 0 0 0 으로 나오는 경우가 있어 data count가 달라지는 것을 방지 _CycDataCnt != _CycChgDataCnt + _CycDchgDataCnt 2010.07.07
					if (this._DataCount > this._dataHeaderValues.DataCount) this._dataHeaderValues.DataCount = this._DataCount;
					// The header DataCount is only ever raised to the number of accepted rows,
					// never lowered.
					return false;
				}
				if (this._preRawData != null)
				{
					// Test time must rise strictly. An equal or earlier time rejects the record.
					if (this._preRawData.TestTime >= raw.TestTime) return false;
				}
				// The reference time is taken before processing, so it still moves on if the
				// record later throws.
				this._preRawData = raw;

				if (this._StepNo != raw.StepIndex)
				{
					this._FirstStepData = true;
					this._StepNo = raw.StepIndex;
					this._prevStepQP = 0;
					this._prevStepQM = 0;
				}
			
				//Step이 변경될때
				if (this._PrevTotalStep != raw.TotalStep)
				{
					this._FirstStepV = raw.Voltage; //AccV를 Ocp 전압상태로 만들기
					this._PrevTotalStep = raw.TotalStep;
					this._ChangeStep = true;
				}

			
				//Cycle이 변경될때
				if (this._PrevCycNo != raw.CycleIndex)
				{
					//SM에서 Cycle의 마지막 부분은 0으로 저장되는 경우가 있음에 따라 체크하는 루틴
					if (this._CycDataCnt > 0) ourcd = SetWrdCycleData();
	
					// SetWrdCycleData에서 아래값을 참조해서 있기 때문에 사이클 변경시 다시 Set해줌
					this._PrevCycNo = raw.CycleIndex;
					this._StepNo = raw.StepIndex;
					this._PrevCycTime = new TimeSpan(0);
	
					this._CycDataCnt = 0;
					this._CycChgDataCnt = 0;
					this._CycDchgDataCnt = 0;
					this._prevChgQ = 0;
					this._prevDchgQ = 0;
					this._prevAbsQ = 0;
					this._PrevChgEgy = 0;
					this._PrevDchgEgy = 0;
					this._PrevMaxV = raw.Voltage;
					this._PrevMinV = raw.Voltage;
					this._PrevChgVAvg = 0;
					this._PrevDchgVAvg = 0;
					this._PrevVAvg = 0;
					this._PrevChgLastV = 0;
					this._PrevDchgLastV = 0;
					this._FirstCycData = true;
					this._prevStepQP = 0;
					this._prevStepQM = 0;
				}

                // The integration from here on is the same as in AnalysisSM1.
                double DurTime = (raw.CycleTime - this._PrevCycTime).TotalHours;  // 시간(hour)
                double pwr = raw.Voltage * raw.Current;				   // 전력(W)
                double lod = (raw.Current == 0 ? 0.0f : raw.Voltage / raw.Current);  // 부하

                double avgI = CalcAvgI(_FirstStepData, _FirstCycData, raw.Current, _PrevCurr);
                double prevV = CalcPrevV(_FirstStepData, _FirstCycData, raw.Current, _PrevCurr, raw.Voltage, _PrevVolt);

                double chChgQ = avgI * DurTime;			                    // 이번 스케줄 간격사이에서 발생

                double chargeQ = raw.Current > 0 ? _prevChgQ + chChgQ : _prevChgQ;
                double dischargeQ = raw.Current < 0 ? _prevDchgQ + Math.Abs(chChgQ) : _prevDchgQ;

                double chgE = chChgQ * raw.Voltage;
                double chargeE = raw.Current > 0 ? _PrevChgEgy + chgE : _PrevChgEgy;
                double dischargeE = raw.Current < 0 ? _PrevDchgEgy + Math.Abs(chgE) : _PrevDchgEgy;

                double accQ = _PrevAccQ + (chargeQ - dischargeQ);

                double absQ = CalcAbsQ(raw.Current, chargeQ, dischargeQ);
                double accAbsQ = _PrevAccAbsQ + (chargeQ + dischargeQ);	//누적 절대량

                double accE = this._PrevAccEgy + (chargeE - dischargeE);                              //누적 전력	(Wh)

                double chgPwr = raw.Current > 0 ? pwr : 0;	                //충전전력
                double dchgPwr = raw.Current < 0 ? pwr : 0;	                //방전전력

                double refVolt = Math.Abs(raw.Voltage - this._FirstStepV);
                double deltaQ = CalcDq(_ChangeStep, raw.Current, chargeQ, dischargeQ);
                double DVDQ = refVolt == 0 ? 0 : deltaQ / refVolt;                         //DVDQ

                if (raw.Current >0) this._prevStepQP += Math.Abs(chChgQ);
                else if (raw.Current < 0) this._prevStepQM += Math.Abs(chChgQ);

                this._PrevCycTime = raw.CycleTime;
                this._PrevCurr = raw.Current;
                this._PrevVolt = prevV;

                this._prevChgQ = chargeQ;
                this._prevDchgQ = dischargeQ;
                this._prevAbsQ = absQ;
                this._PrevChgEgy = chargeE;
                this._PrevDchgEgy = dischargeE;

                this._PrevMaxV = Math.Max(this._PrevMaxV, raw.Voltage);
                this._PrevMinV = Math.Min(this._PrevMinV, raw.Voltage);

                this.SetChgDchgValue(raw.Current, raw.Voltage, pwr, chChgQ);
                this._PrevVolt = raw.Voltage;

                this._FirstCycData = false;
                this._FirstStepData = false;
                this._DataCount++;
				this._CycDataCnt++;

                //출력값으로 데이터를 변환
                ourgd = new UnitReportGeneralData();
				// Test Time
				ourgd.TestTime = raw.TestTime;
				// Cycle Index
				ourgd.CycleNo = raw.CycleIndex;
				// Cycle Time
				ourgd.CycleTime = raw.CycleTime;
				// Step Index
				ourgd.StepNo = raw.StepIndex;
				// Global Index
				ourgd.TotalStep = raw.TotalStep;
				// Step Time
				ourgd.StepTime =raw.StepTime;
				// Current
				ourgd.Current = raw.Current;
				// Voltage
				ourgd.Voltage = raw.Voltage;
				// Auxiliary
				ourgd.Auxiliary = raw.Auxiliary;
                // Auxiliarys
                ourgd.Auxs = raw.Auxs;
				// Temperature
				ourgd.Temperature = raw.Temperature;
                // Ocp
                ourgd.Ocp = raw.Ocp;
				// IRange String
				ourgd.Range = raw.IRangeString;
				// CellStatus
				ourgd.Rest = (raw.CellStatus == DataFile.eCellStatus.REST) ? true : false ;
                // Power
                ourgd.Power = pwr;
                // Load
                ourgd.Load = lod;
                // Aceumlate Q
                ourgd.AccQ = accQ;
                // Absolute |Q|
                ourgd.AbsQ = absQ;
                // Step Absolute |Q|
                ourgd.StepAbsQ = (raw.Current == 0 ? 0 : (raw.Current > 0 ? _prevStepQP : _prevStepQM));
                // Aceumlate Absolute |Q|
                ourgd.AccAbsQ = accAbsQ;
                // Aceumlate Wh
                ourgd.AccWh = accE;

				// Charge Power
                ourgd.ChgPwr = chgPwr;
				// Discharge Power
                ourgd.DchgPwr = dchgPwr;
				// Charge Q
                ourgd.ChgQ = chargeQ;
				// Discharge Q
                ourgd.DchgQ = dischargeQ;
				// Charge Wh
                ourgd.ChgWh = chargeE;
				// Discharge Wh
                ourgd.DchgWh = dischargeE;
				// dVdQ
                ourgd.DVDQ = DVDQ;

				//Unit C로 변경
				if (this._UnitC) ourgd.ConvertUnitC();

                ourgd.RawDataBase = urdb;
            }
            catch (Exception)
			{
				return false;
			}
		
			return true;
		}

        /// <summary>
        /// Circle data when analyzing data(원시데이터 파싱시 Cyc 계산 데이터) for 1100
        /// </summary>
		private void AnalysisWrd1100(out List<UnitReportGeneralData> ourgdList, out List<UnitReportCycleData> ourcdList)
		{
			ourgdList = new List<UnitReportGeneralData>();
			ourcdList = new List<UnitReportCycleData>();

			// Same as AnalysisWrd1000: a false return skips that record only.
			foreach (UnitRawDataBase rd in this._rdList)
			{
				UnitReportGeneralData od;
				UnitReportCycleData oc;
				if (AnalysisWrd1100(rd, out od, out oc) == false) continue;
				if (od != null) ourgdList.Add(od);
				if (oc != null) ourcdList.Add(oc);
			}

			//Cycle 변경을 체크하기 위해서 마지막 1번 실행
			UnitReportGeneralData LastOd;
			UnitReportCycleData LastOc;
			AnalysisWrd1100(null, out LastOd, out LastOc);
			if (LastOc != null) ourcdList.Add(LastOc);
		}

		/// <summary>
		/// Circle data when analyzing data(원시데이터 파싱시 Cyc 계산 데이터) for 1100
		/// </summary>
		private bool AnalysisWrd1100(
			UnitRawDataBase urdb,
			out UnitReportGeneralData ourgd,
			out UnitReportCycleData ourcd)
		{
			ourgd = null;
			ourcd = null;
			
			try
			{
				// A missing or non-UnitRawData record ends the data, as in AnalysisWrd1000.
				UnitRawData raw = urdb == null ? null : urdb.RawData as UnitRawData;
				if (raw == null)
				{
					//Cycle 변경을 체크하기 위해서 마지막 1번 실행
					if (this._CycDataCnt > 0) ourcd = SetWrdCycleData();
					//Data Count 수정 Data의 마지막 3줄이 0 0 0 으로 나오는 경우가 있어 data count가 달라지는 것을 방지 _CycDataCnt != _CycChgDataCnt + _CycDchgDataCnt 2010.07.07
					if (this._DataCount > this._dataHeaderValues.DataCount) this._dataHeaderValues.DataCount = this._DataCount;
					return false;
				}
				if (this._preRawData != null)
				{
					if (this._preRawData.TestTime >= raw.TestTime) return false;
				}
				this._preRawData = raw;

				if (this._StepNo != raw.StepIndex)
				{
					this._FirstStepData = true;
					this._StepNo = raw.StepIndex;
					this._prevStepQP = 0;
					this._prevStepQM = 0;
				}
			
				//Step이 변경될때
				if (this._PrevTotalStep != raw.TotalStep)
				{
					this._FirstStepV = raw.Voltage; //AccV를 Ocp 전압상태로 만들기
					this._PrevTotalStep = raw.TotalStep;
					this._ChangeStep = true;
				}

			
				//Cycle이 변경될때
				if (this._PrevCycNo != raw.CycleIndex)
				{
					//SM에서 Cycle의 마지막 부분은 0으로 저장되는 경우가 있음에 따라 체크하는 루틴
					if (this._CycDataCnt > 0) ourcd = SetWrdCycleData();
	
					// SetWrdCycleData에서 아래값을 참조해서 있기 때문에 사이클 변경시 다시 Set해줌
					this._PrevCycNo = raw.CycleIndex;
					this._StepNo = raw.StepIndex;
					this._PrevCycTime = new TimeSpan(0);
	
					this._CycDataCnt = 0;
					this._CycChgDataCnt = 0;
					this._CycDchgDataCnt = 0;
					this._prevChgQ = 0;
					this._prevDchgQ = 0;
					this._prevAbsQ = 0;
					this._PrevChgEgy = 0;
					this._PrevDchgEgy = 0;
					this._PrevMaxV = raw.Voltage;
					this._PrevMinV = raw.Voltage;
					this._PrevChgVAvg = 0;
					this._PrevDchgVAvg = 0;
					this._PrevVAvg = 0;
					this._PrevChgLastV = 0;
					this._PrevDchgLastV = 0;
					this._FirstCycData = true;
					this._prevStepQP = 0;
					this._prevStepQM = 0;
				}

                double DurTime = (raw.CycleTime - this._PrevCycTime).TotalHours;  // 시간(hour)
                double pwr = raw.Voltage * raw.Current;				   // 전력(W)
                double lod = (raw.Current == 0 ? 0.0f : raw.Voltage / raw.Current);  // 부하

                double avgI = CalcAvgI(_FirstStepData, _FirstCycData, raw.Current, _PrevCurr);
                double prevV = CalcPrevV(_FirstStepData, _FirstCycData, raw.Current, _PrevCurr, raw.Voltage, _PrevVolt);

                double chChgQ = avgI * DurTime;			                    // 이번 스케줄 간격사이에서 발생

                double chargeQ = raw.Current > 0 ? _prevChgQ + chChgQ : _prevChgQ;
                double dischargeQ = raw.Current < 0 ? _prevDchgQ + Math.Abs(chChgQ) : _prevDchgQ;

                double chgE = chChgQ * raw.Voltage;
                double chargeE = raw.Current > 0 ? _PrevChgEgy + chgE : _PrevChgEgy;
                double dischargeE = raw.Current < 0 ? _PrevDchgEgy + Math.Abs(chgE) : _PrevDchgEgy;

                double accQ = _PrevAccQ + (chargeQ - dischargeQ);

                double absQ = CalcAbsQ(raw.Current, chargeQ, dischargeQ);
                double accAbsQ = _PrevAccAbsQ + (chargeQ + dischargeQ);	//누적 절대량

                double accE = this._PrevAccEgy + (chargeE - dischargeE);                              //누적 전력	(Wh)

                double chgPwr = raw.Current > 0 ? pwr : 0;	                //충전전력
                double dchgPwr = raw.Current < 0 ? pwr : 0;	                //방전전력

                double refVolt = Math.Abs(raw.Voltage - this._FirstStepV);
                double deltaQ = CalcDq(_ChangeStep, raw.Current, chargeQ, dischargeQ);
                double DVDQ = refVolt == 0 ? 0 : deltaQ / refVolt;                         //DVDQ

                if (raw.Current > 0) this._prevStepQP += Math.Abs(chChgQ);
                else if (raw.Current < 0) this._prevStepQM += Math.Abs(chChgQ);

                this._PrevCycTime = raw.CycleTime;
                this._PrevCurr = raw.Current;
                this._PrevVolt = prevV;

                this._prevChgQ = chargeQ;
                this._prevDchgQ = dischargeQ;
                this._prevAbsQ = absQ;
                this._PrevChgEgy = chargeE;
                this._PrevDchgEgy = dischargeE;

                this._PrevMaxV = Math.Max(this._PrevMaxV, raw.Voltage);
                this._PrevMinV = Math.Min(this._PrevMinV, raw.Voltage);

                this.SetChgDchgValue(raw.Current, raw.Voltage, pwr, chChgQ);
                this._PrevVolt = raw.Voltage;

                this._FirstCycData = false;
                this._FirstStepData = false;
                this._DataCount++;
				this._CycDataCnt++;

                //출력값으로 데이터를 변환
                ourgd = new UnitReportGeneralData();
				// Test Time
				ourgd.TestTime = raw.TestTime;
				// Cycle Index
				ourgd.CycleNo = raw.CycleIndex;
				// Cycle Time
				ourgd.CycleTime = raw.CycleTime;
				// Step Index
				ourgd.StepNo = raw.StepIndex;
				// Global Index
				ourgd.TotalStep = raw.TotalStep;
				// Step Time
				ourgd.StepTime =raw.StepTime;
				// Current
				ourgd.Current = raw.Current;
				// Voltage
				ourgd.Voltage = raw.Voltage;
				// Auxiliary
				ourgd.Auxiliary = raw.Auxiliary;
                // Auxiliarys
                ourgd.Auxs = raw.Auxs;
				// Temperature
				ourgd.Temperature = raw.Temperature;
                // Ocp
                ourgd.Ocp = raw.Ocp;
				// IRange String
				ourgd.Range = raw.IRangeString;
				// CellStatus
				ourgd.Rest = (raw.CellStatus == DataFile.eCellStatus.REST) ? true : false ;
                // Power
                ourgd.Power = pwr;
                // Load
                ourgd.Load = lod;
                // Aceumlate Q
                ourgd.AccQ = accQ;
                // Absolute |Q|
                ourgd.AbsQ = absQ;
                // Step Absolute |Q|
                ourgd.StepAbsQ = (raw.Current == 0 ? 0 : (raw.Current > 0 ? _prevStepQP : _prevStepQM));
                // Aceumlate Absolute |Q|
                ourgd.AccAbsQ = accAbsQ;
                // Aceumlate Wh
                ourgd.AccWh = accE;

				// Charge Power
                ourgd.ChgPwr = chgPwr;
				// Discharge Power
                ourgd.DchgPwr = dchgPwr;
				// Charge Q
                ourgd.ChgQ = chargeQ;
				// Discharge Q
                ourgd.DchgQ = dischargeQ;
				// Charge Wh
                ourgd.ChgWh = chargeE;
				// Discharge Wh
                ourgd.DchgWh = dischargeE;
				// dVdQ
                ourgd.DVDQ = DVDQ;

				//Unit C로 변경
				if (this._UnitC) ourgd.ConvertUnitC();

                ourgd.RawDataBase = urdb;
            }
            catch (Exception)
			{
				return false;
			}
		
			return true;
		}

        /// <summary>
        /// Circle data when analyzing data(원시데이터 파싱시 Cyc 계산 데이터) for 1200
        /// </summary>
		private void AnalysisWrd1200(out List<UnitReportGeneralData> ourgdList, out List<UnitReportCycleData> ourcdList)
		{
			ourgdList = new List<UnitReportGeneralData>();
			ourcdList = new List<UnitReportCycleData>();

			// Unlike the 1000 and 1100 loops, a record that returns false is skipped and the loop
			// continues.
			foreach (UnitRawDataBase rd in this._rdList)
			{
				UnitReportGeneralData od;
				UnitReportCycleData oc;
				if (AnalysisWrd(rd, out od, out oc))
				{
					if (od != null) ourgdList.Add(od);
					if (oc != null) ourcdList.Add(oc);
				}
			}

			//Cycle 변경을 체크하기 위해서 마지막 1번 실행
			UnitReportGeneralData LastOd;
			UnitReportCycleData LastOc;
			AnalysisWrd(null, out LastOd, out LastOc);
			if (LastOc != null) ourcdList.Add(LastOc);
		}

		/// <summary>
		/// Circle data when analyzing data(원시데이터 파싱시 Cyc 계산 데이터) for 1600
		/// </summary>
		private void AnalysisWrd1600(out List<UnitReportGeneralData> ourgdList, out List<UnitReportCycleData> ourcdList)
		{
			ourgdList = new List<UnitReportGeneralData>();
			ourcdList = new List<UnitReportCycleData>();

			// A rejected record is skipped and processing continues, as for 1200.
			foreach (UnitRawDataBase rd in this._rdList)
			{
				UnitReportGeneralData od;
				UnitReportCycleData oc;
				if (AnalysisWrd(rd, out od, out oc))
				{
					if (od != null) ourgdList.Add(od);
					if (oc != null) ourcdList.Add(oc);
				}
			}

			//Cycle 변경을 체크하기 위해서 마지막 1번 실행
			UnitReportGeneralData LastOd;
			UnitReportCycleData LastOc;
			AnalysisWrd(null, out LastOd, out LastOc);
			if (LastOc != null) ourcdList.Add(LastOc);
		}

		/// <summary>
		/// Circle data when analyzing data(원시데이터 파싱시 Cyc 계산 데이터)
		/// </summary>
		private bool AnalysisWrd(UnitRawDataBase urdb, out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd)
		{
            ourgd = null;
            ourcd = null;
			try
			{
				//WRD 파싱 데이터
                if (urdb == null)
				{
                    //Cycle 변경을 체크하기 위해서 마지막 1번 실행
                    if (this._CycDataCnt > 0) ourcd = SetWrdCycleData();

					//Data Count 수정 Data의 마지막 3줄이 0 0 0 으로 나오는 경우가 있어 data count가 달라지는 것을 방지 _CycDataCnt != _CycChgDataCnt + _CycDchgDataCnt 2010.07.07
					if (this._DataCount > this._dataHeaderValues.DataCount) this._dataHeaderValues.DataCount = this._DataCount;
					return false;
				}

                // If RawData is not a UnitRawData, raw is null. The access below then throws and
                // the record is reported as false.
                UnitRawData raw = urdb.RawData as UnitRawData;
                if (_preRawData != null)
                {
                    if (_preRawData.TestTime >= raw.TestTime) return false;
                }
                _preRawData = raw;

                if (this._StepNo != raw.StepIndex)
				{
					this._StepNo = raw.StepIndex;
					// When the previous current was zero, _Ocp takes the last resting voltage
					// before _PrevVolt moves on to this record's voltage.
					if(this._PrevCurr == 0) this._Ocp = this._PrevVolt;
					this._PrevVolt = raw.Voltage;
					this._prevStepQP = 0;
					this._prevStepQM = 0;

					this._FirstStepData = true;
				}
			
				//Step이 변경될때
				if (this._PrevTotalStep != raw.TotalStep)
				{
					this._FirstStepV = raw.Voltage; //AccV를 Ocp 전압상태로 만들기
					this._PrevTotalStep = raw.TotalStep;
					this._ChangeStep = true;
				}

			
				//Cycle이 변경될때
				if (this._PrevCycNo != raw.CycleIndex)
				{
					//SM에서 Cycle의 마지막 부분은 0으로 저장되는 경우가 있음에 따라 체크하는 루틴
					if (this._CycDataCnt > 0) ourcd = SetWrdCycleData();

					// This reset leaves _PrevCycTime, _StepNo and the energy totals alone, because
					// charge and energy are read from the record rather than integrated.
					this._PrevCycNo = raw.CycleIndex;
					this._FirstCycData = true;
					this._CycDataCnt = 0;
					this._CycChgDataCnt = 0;
					this._CycDchgDataCnt = 0;
					this._PrevMaxV = raw.Voltage;
					this._PrevMinV = raw.Voltage;
					this._PrevChgVAvg = 0;
					this._PrevDchgVAvg = 0;
					this._PrevVAvg = 0;
					this._PrevChgLastV = 0;
					this._PrevDchgLastV = 0;
					this._prevChgQ = 0;
					this._prevDchgQ = 0;
					this._prevStepQP = 0;
					this._prevStepQM = 0;
					this._prevAbsQ = 0;
				}

                // The record's charge values are running totals, and deltaQ is the change since
                // the previous sample. Zero current counts on the charge side. Example: ChargeQ
                // 1.250 after 1.200 gives 0.050. After a cycle change _prevChgQ is 0, so the first
                // deltaQ equals the whole ChargeQ.
                double deltaQ = raw.Current >= 0 ? Math.Abs(raw.ChargeQ - _prevChgQ) : Math.Abs(raw.DischargeQ - _prevDchgQ);
                // Trapezoid voltage times |deltaQ|, as the 4-argument SetChgDchgValue adds it.
                double qVolt = (raw.Voltage + this._PrevVolt) / 2 * Math.Abs(deltaQ);
				// Net and energy totals use the absolute values from the record, so the sign
				// convention of the stored discharge values does not matter.
				double accQ = this._PrevAccQ + (Math.Abs(raw.ChargeQ) - Math.Abs(raw.DischargeQ));
                double accE = this._PrevAccEgy + (Math.Abs(raw.ChargeE) - Math.Abs(raw.DischargeE));
				double refVolt = Math.Abs(raw.Voltage - this._FirstStepV);
                // dQ is taken from the record's totals, not from deltaQ above.
                double dQ = CalcDq(_ChangeStep, raw.Current, raw.ChargeQ, raw.DischargeQ);
                double pwr = raw.Current * raw.Voltage;
                double lod = (raw.Current == 0 ? 0.0f : raw.Voltage / raw.Current);  // 부하
                double chgPwr = raw.Current > 0 ? pwr : 0;	                //충전전력
                double dchgPwr = raw.Current < 0 ? pwr : 0;	                //방전전력

                if (raw.Current > 0) this._prevStepQP += Math.Abs(deltaQ);
                else if (raw.Current < 0) this._prevStepQM += Math.Abs(deltaQ);

				//출력값으로 데이터를 변환
                ourgd = new UnitReportGeneralData();
				// Test Time
				ourgd.TestTime = raw.TestTime;
				// Cycle Index
				ourgd.CycleNo = raw.CycleIndex;
				// Cycle Time
				ourgd.CycleTime = raw.CycleTime;
				// Step Index
				ourgd.StepNo = raw.StepIndex;
				// Control Type
				ourgd.CtrlType = raw.CtrlType;
				// Global Index
				ourgd.TotalStep = raw.TotalStep;
				// Step Time
				ourgd.StepTime = raw.StepTime;
				// Current
				ourgd.Current = raw.Current;
				// Voltage
				ourgd.Voltage = raw.Voltage;
				// Auxiliary
				ourgd.Auxiliary = raw.Auxiliary;
                // Auxiliarys
                ourgd.Auxs = raw.Auxs;
				// Temperature
				ourgd.Temperature = raw.Temperature;
                // Ocp
                ourgd.Ocp = raw.Ocp;
				// IRange String
				ourgd.Range = raw.IRangeString;
				// CellStatus
				ourgd.Rest = (raw.CellStatus == DataFile.eCellStatus.REST) ? true : false;
                // Power
                ourgd.Power = pwr;
                // Load
                ourgd.Load = lod;
                // Aceumlate |Q|
                ourgd.AccQ = accQ;
                // Absolute |Q|
                ourgd.AbsQ = raw.Current == 0 ? this._prevAbsQ : (raw.Current > 0 ? Math.Abs(raw.ChargeQ) : Math.Abs(raw.DischargeQ));
                // Step Absolute |Q|
                ourgd.StepAbsQ = (raw.Current == 0 ? 0 : (raw.Current > 0 ? _prevStepQP : _prevStepQM));
                // Aceumlate Absolute |Q|
                ourgd.AccAbsQ = this._PrevAccAbsQ + (Math.Abs(raw.ChargeQ) + Math.Abs(raw.DischargeQ));
                // Aceumlate Wh
                ourgd.AccWh = accE;

				// Charge Power
                ourgd.ChgPwr = chgPwr;
				// Discharge Power
                ourgd.DchgPwr = dchgPwr;
				// Charge Q
                ourgd.ChgQ = raw.ChargeQ;
				// Discharge Q
                ourgd.DchgQ = raw.DischargeQ;
				// Charge Wh
                ourgd.ChgWh = raw.ChargeE;
				// Discharge Wh
                ourgd.DchgWh = raw.DischargeE;
				// dVdQ
                ourgd.DVDQ = (refVolt == 0 ? 0 : dQ / refVolt);
				// CtrlStatus
				ourgd.CtrlStatus = raw.CtrlStatus;
				// CtrlValue
				ourgd.CtrlValue = raw.CtrlValue;

				//Unit C로 변경
				if (this._UnitC) ourgd.ConvertUnitC();
                ourgd.RawDataBase = urdb;

				//Cycle 계산값
				this._FirstCycData = false;
				this._FirstStepData = false;
				this._DataCount++;
				this._CycDataCnt++;

				// Here _PrevVolt is the raw voltage. No CalcPrevV smoothing is applied in this
				// format.
				this._PrevVolt = raw.Voltage;
				this._PrevCurr = raw.Current;
				this._prevChgQ = raw.ChargeQ;
				this._prevDchgQ = raw.DischargeQ;
				// Keeping AbsQ lets a rest row repeat the last absolute charge instead of showing
				// 0.
				this._prevAbsQ = ourgd.AbsQ;
				this._PrevChgEgy = raw.ChargeE;
				this._PrevDchgEgy = raw.DischargeE;
				this._PrevMaxV = Math.Max(this._PrevMaxV, raw.Voltage);             //Max 전압
				this._PrevMinV = Math.Min(this._PrevMinV, raw.Voltage);             //Min 전압

				//충방전 데이터가 아닌 상태는 GROUP하는 DATA에서 용량계산등에 오류를 가져옴
				if (raw.Current > 0)
				{
					// Charge and discharge counters and voltage sums are updated here directly
					// rather than through SetChgDchgValue. Rest samples do not enter them.
					this._CycChgDataCnt++;
					this._PrevChgVAvg += qVolt;
					this._PrevChgLastV = raw.Voltage;
					this._PrevChgPwr = pwr;
				}
				else if (raw.Current < 0)                             
				{
					this._CycDchgDataCnt++;
					this._PrevDchgVAvg += qVolt;
					this._PrevDchgLastV = raw.Voltage;
					this._PrevDchgPwr = pwr;
				}
				// This is a running sum over every accepted sample, rest included, not an average.
				this._PrevVAvg += raw.Voltage;
			}
			catch(Exception)
			{
				return false;
			}
			return true;
			
		}

        /// <summary>
        /// Circle data when analyzing data(원시데이터 파싱시 Cyc 계산 데이터) for rfd file
        /// </summary>
		private void AnalysisRfd(out List<UnitReportGeneralData> ourgdList, out List<UnitReportCycleData> ourcdList)
		{
			ourgdList = new List<UnitReportGeneralData>();
			ourcdList = new List<UnitReportCycleData>();

			// A false return skips the record and the loop continues.
			foreach (UnitRawDataBase rd in this._rdList)
			{
				UnitReportGeneralData od;
				UnitReportCycleData oc;
				if (AnalysisRfd(rd, out od, out oc))
				{
					if (od != null) ourgdList.Add(od);
					if (oc != null) ourcdList.Add(oc);
				}
			}

			//Cycle 변경을 체크하기 위해서 마지막 1번 실행
			UnitReportGeneralData LastOd;
			UnitReportCycleData LastOc;
			// The final null call only flushes the cycle summary that is still open.
			AnalysisRfd(null, out LastOd, out LastOc);
			if (LastOc != null) ourcdList.Add(LastOc);
		}

    }
}
