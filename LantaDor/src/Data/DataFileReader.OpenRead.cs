/*
 * Loads a recorded test data file into parallel per-sample arrays that callers read through the
 * public properties. OpenRead opens the file, copies header values, takes the report settings from
 * the first sequence entry, then pulls records from ReadDatas until it returns -1, appending
 * general samples and EIS samples to one shared set of lists and turning them into arrays at the
 * end. ReadDataV1000, ReadDataV1100 and ReadDataV1200 fill the same properties from older layouts:
 * they read objects with Read, and the last two switch to ReadBinary once a DataHeader object
 * appears. ReadWcdBinary reads one fixed-size binary cycle row from _mainStream, and Close closes
 * that stream. The Calc and SetChgDchgValue helpers read and update cycle fields such as
 * _FirstStepQ, _prevAbsQ, _PrevVolt and the _Prev and _Cyc counters and sums, which keep their
 * values from one call to the next.
 */
namespace LantaDor.Data {
    using CommonLib;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using LantaDor;
    using LantaDor.Data.SMData;
    using LantaDor.Sequence;
    using LantaDor.Sequence.Schedule;

    public partial class DataFileReader
    {
        /// <summary>
        /// OpenRead builds a new header object on each successful open and copies only Version,
        /// Format and StartTime into it.
        /// </summary>
        public DataFileHeader DataFileHeader { get; private set; }
        /// <summary>
        /// OpenRead leaves Tail unchanged. The ReadDataV readers assign it whenever they read a
        /// DataFileTail object.
        /// </summary>
        public DataFileTail Tail { get; private set; }
        /// <summary>
        /// Holds the report of the first sequence entry only. OpenRead changes this shared object
        /// in place, replacing zero area, weight and capacity with 1.
        /// </summary>
        public TestReport Report { get; private set; }
        /// <summary>
        /// Holds one technique name per sequence entry, in list order. It is an empty array when
        /// the header has no sequence set.
        /// </summary>
        public string[] Techniques { get; private set; }
        /// <summary>
        /// Holds cycle report records in the order ReadDatas returned them. These records add no
        /// rows to the sample arrays, so their indexes are independent of TestTime.
        /// </summary>
        public UnitReportCycleData[] QReport { get; private set; }
        /// <summary>
        /// Each EIS record stored here also adds one row to every sample array, so EisReport[k] is
        /// generally not sample k.
        /// </summary>
        public UnitSMEisData[] EisReport { get; private set; }
        public DateTime EndTime { get; set; }

        /// <summary>
        /// All three time arrays hold seconds, taken from TimeSpan.TotalSeconds, so fractional
        /// seconds are kept.
        /// </summary>
        public double[] TestTime { get; private set; }
        public double[] StepTime { get; private set; }
        public double[] CycleTime { get; private set; }
        /// <summary>
        /// Step numbers are shifted to start at one: a stored StepNo or StepIndex of 0 becomes 1.
        /// Cycle numbers are copied unchanged.
        /// </summary>
        public int[] StepIndex { get; private set; }
        public int[] CycleIndex { get; private set; }

        /// <summary>
        /// For EIS rows this holds the EIS record's Setting string instead of a current range.
        /// </summary>
        public string[] CurrentRanges { get; private set; }
        public double[] Potentials { get; private set; }
        public double[] Currents { get; private set; }
        /// <summary>
        /// OpenRead fills all three aux arrays from Auxs[0..2] and writes 0 for EIS rows. The
        /// ReadDataV readers fill only AuxPotentials0 and leave the other two as they were.
        /// </summary>
        public double[] AuxPotentials0 { get; private set; }
        public double[] AuxPotentials1 { get; private set; }
        public double[] AuxPotentials2 { get; private set; }
        public double[] Temperatures { get; private set; }
        public double[] OpenCircuitPotentials { get; private set; }
        /// <summary>
        /// OpenRead writes false for EIS rows. For UnitRawData records the value is true only when
        /// CellStatus is REST.
        /// </summary>
        public bool[] Rest { get; private set; }
        /// <summary>
        /// OpenRead writes NaN into the x-series arrays for EIS rows. In the ReadDataV readers only
        /// UnitReportGeneralData adds to them, so mixed files give shorter arrays. For example, 3
        /// raw records and 2 general records give a TestTime of length 5 but an xPowers of length
        /// 2.
        /// </summary>
        public double[] xPowers { get; private set; }
        public double[] xLoads { get; private set; }
        public double[] xAccumulateQ { get; private set; }
        public double[] xAbsQ { get; private set; }
        public double[] xAccumulateAbsQ { get; private set; }
        public double[] xAccumulateEnergy { get; private set; }
        public double[] xChargePower { get; private set; }
        public double[] xDischargePower { get; private set; }
        public double[] xChargeQ { get; private set; }
        public double[] xDischargeQ { get; private set; }
        public double[] xChargeEnergy { get; private set; }
        public double[] xDischargeEnergy { get; private set; }

        /// <summary>
        /// Returns false only when Open fails; otherwise it reads to the end and returns true. The
        /// header must contain a sequence set with at least one entry: First throws on an empty
        /// list, and a null set fails on member access.
        /// </summary>
        public bool OpenRead(string filename)
        {
            // The header fields read below come from _dataHeaderBase and _dataHeaderValues, so
            // they must be populated by the time Open returns true.
            if (!Open(filename)) return false;
            this.DataFileHeader = new DataFileHeader();
            this.DataFileHeader.Version = this._dataHeaderBase.Version;
            this.DataFileHeader.Format = this._dataHeaderValues.Format;
            this.DataFileHeader.StartTime = this._dataHeaderValues.StartTime;

            // Only the first sequence entry supplies Report, even when the file holds several
            // techniques.
            var seqData = _dataHeaderValues.seqDataSet.SeqDataList.First();
            if (this.DataFileHeader != null)
                Report = seqData.Report;
            // Unlike Report, the technique list covers every sequence entry.
            Techniques = GetTechnique(_dataHeaderValues);
            EndTime = _dataHeaderValues.EndTime;

            #region Empty Data
            // TestReport must be a reference type, because C# rejects setting a member through a
            // struct property. So these defaults are written into the object still held by the
            // header's sequence data.
            if (Report.ElectrodeArea == 0)
                Report.ElectrodeArea = 1;
            if (Report.CellWeight == 0)
                Report.CellWeight = 1;
            if (Report.CellCapacity == 0)
                Report.CellCapacity = 1;
            if (Report.CellInfor == null)
                Report.CellInfor = new TestCellInfor();
            #endregion
            // One temporary list per output array. Each record type appends to a fixed set of
            // lists, and the arrays are built only after the loop ends.
            List<double> t_testTime = new List<double>();
            List<double> t_stepTime = new List<double>();
            List<double> t_cycleTime = new List<double>();
            List<int> t_stepNo = new List<int>();
            List<int> t_cycleNo = new List<int>();
            List<string> t_range = new List<string>();
            List<double> t_v = new List<double>();
            List<double> t_i = new List<double>();
            List<double> t_aux0 = new List<double>();
            List<double> t_aux1 = new List<double>();
            List<double> t_aux2 = new List<double>();
            List<double> t_temp = new List<double>();
            List<double> t_ocp = new List<double>();
            List<bool> t_rest = new List<bool>();
            List<double> t_pwr = new List<double>();
            List<double> t_load = new List<double>();
            List<double> t_accQ = new List<double>();
            List<double> t_absQ = new List<double>();
            List<double> t_accAbsQ = new List<double>();
            List<double> t_accWh = new List<double>();
            List<double> t_chgPwr = new List<double>();
            List<double> t_dchgPwr = new List<double>();
            List<double> t_chgQ = new List<double>();
            List<double> t_dchgQ = new List<double>();
            List<double> t_chgWh = new List<double>();
            List<double> t_dchgWh = new List<double>();

            List<UnitReportCycleData> t_QReport = new List<UnitReportCycleData>();
            List<UnitSMEisData> t_EisReport = new List<UnitSMEisData>();

            UnitReportGeneralData rawData;
            UnitReportCycleData reportData;
            UnitSMEisData smEisData;

            // The do-while runs the body once more for the call that returns -1, so any record
            // handed back with -1 is still kept. A return of -2 makes the body ignore all three
            // outputs, but the loop keeps reading.
            int ret;

            do
            {
                // A single call can produce a general sample, a cycle report and an EIS record at
                // once. Each non-null one is handled below, so one call may add two sample rows.
                ret = ReadDatas(out rawData, out reportData, out smEisData, true);

                #region Data
                if (ret != -2 && rawData != null)
                {
                    t_testTime.Add(rawData.TestTime.TotalSeconds);
                    t_stepTime.Add(rawData.StepTime.TotalSeconds);
                    t_cycleTime.Add(rawData.CycleTime.TotalSeconds);
                    // The +1 shifts step numbers to start at one, matching what the ReadDataV
                    // readers store.
                    t_stepNo.Add(rawData.StepNo + 1);
                    t_cycleNo.Add(rawData.CycleNo);
                    t_range.Add(rawData.Range);
                    t_v.Add(rawData.Voltage);
                    t_i.Add(rawData.Current);
                    // Auxs must have at least three elements, or this indexing throws.
                    t_aux0.Add(rawData.Auxs[0]);
                    t_aux1.Add(rawData.Auxs[1]);
                    t_aux2.Add(rawData.Auxs[2]);
                    t_temp.Add(rawData.Temperature);
                    t_ocp.Add(rawData.Ocp);
                    t_rest.Add(rawData.Rest);
                    t_pwr.Add(rawData.Power);
                    t_load.Add(rawData.Load);
                    t_accQ.Add(rawData.AccQ);
                    t_absQ.Add(rawData.AbsQ);
                    t_accAbsQ.Add(rawData.AccAbsQ);
                    t_accWh.Add(rawData.AccWh);
                    t_chgPwr.Add(rawData.ChgPwr);
                    t_dchgPwr.Add(rawData.DchgPwr);
                    t_chgQ.Add(rawData.ChgQ);
                    t_dchgQ.Add(rawData.DchgQ);
                    t_chgWh.Add(rawData.ChgWh);
                    t_dchgWh.Add(rawData.DchgWh);
                }

                // Cycle reports go only to QReport and add nothing to the per-sample lists.
                if (ret != -2 && reportData != null)
                    t_QReport.Add(reportData);

                // An EIS record adds a sample to every list: its range, not-rest and NaN in the
                // x-series lists, so index i refers to the same sample in all arrays.
                if (ret != -2 && smEisData != null)
                {
                    // The EIS object is kept whole in EisReport as well, because its own fields
                    // are only partly copied into the sample columns.
                    t_EisReport.Add(smEisData);
                    // The range and rest columns are filled first here. All lists still end the
                    // record at the same length, because each list gains exactly one value.
                    t_range.Add(smEisData.Setting);
                    t_rest.Add(false);
                    foreach (var x in new[] { t_pwr, t_load, t_accQ, t_absQ, t_accAbsQ, t_accWh, t_chgPwr, t_dchgPwr, t_chgQ, t_dchgQ, t_chgWh, t_dchgWh })
                        x.Add(double.NaN);
                    t_testTime.Add(smEisData.TestTime.TotalSeconds);
                    t_stepTime.Add(smEisData.StepTime.TotalSeconds);
                    t_cycleTime.Add(smEisData.CycleTime.TotalSeconds);
                    t_stepNo.Add(smEisData.StepNo + 1);
                    t_cycleNo.Add(smEisData.CycleNo);
                    // Vdc, Idc and Eoc fill the potential, current and open-circuit columns, so
                    // EIS rows can be plotted beside ordinary samples.
                    t_v.Add(smEisData.Vdc);
                    t_i.Add(smEisData.Idc);
                    // The aux columns get 0 rather than NaN, unlike the x-series columns above.
                    t_aux0.Add(0);
                    t_aux1.Add(0);
                    t_aux2.Add(0);
                    t_temp.Add(smEisData.Temperature);
                    t_ocp.Add(smEisData.Eoc);
                }

                #endregion

            } while (ret != -1);

            // Each array replaces the previous one, so a second OpenRead discards data from an
            // earlier file.
            TestTime = t_testTime.ToArray();
            StepTime = t_stepTime.ToArray();
            CycleTime = t_cycleTime.ToArray();
            StepIndex = t_stepNo.ToArray();
            CycleIndex = t_cycleNo.ToArray();
            CurrentRanges = t_range.ToArray();
            Potentials = t_v.ToArray();
            Currents = t_i.ToArray();
            AuxPotentials0 = t_aux0.ToArray();
            AuxPotentials1 = t_aux1.ToArray();
            AuxPotentials2 = t_aux2.ToArray();
            Temperatures = t_temp.ToArray();
            OpenCircuitPotentials = t_ocp.ToArray();
            Rest = t_rest.ToArray();
            xPowers = t_pwr.ToArray();
            xLoads = t_load.ToArray();
            xAccumulateQ = t_accQ.ToArray();
            xAbsQ = t_absQ.ToArray();
            xAccumulateAbsQ = t_accAbsQ.ToArray();
            xAccumulateEnergy = t_accWh.ToArray();
            xChargePower = t_chgPwr.ToArray();
            xDischargePower = t_dchgPwr.ToArray();
            xChargeQ = t_chgQ.ToArray();
            xDischargeQ = t_dchgQ.ToArray();
            xChargeEnergy = t_chgWh.ToArray();
            xDischargeEnergy = t_dchgWh.ToArray();
            QReport = t_QReport.ToArray();
            EisReport = t_EisReport.ToArray();
            return true;
        }

        /// <summary>
        /// File Schedule에서 Technique 찾기
        /// </summary>
        /// <param name="dhv"></param>
        /// <returns></returns>
        string[] GetTechnique(DataHeaderValues dhv)
        {
            // Each entry's Type, cast to int, indexes SeqComm.TechTypeString. A Type value beyond
            // that table's length throws.
            List<string> strTechs = new List<string>();

            // A null sequence set yields an empty array instead of throwing.
            if (dhv.seqDataSet == null)
                return strTechs.ToArray();

            SeqDataSet sds = dhv.seqDataSet;

            for (int i = 0; i < sds.SeqDataList.Count; i++)
            {
                strTechs.Add(SeqComm.TechTypeString[(int)sds.SeqDataList[i].Type]);
            }

            return strTechs.ToArray();
        }

        /// <summary>
        /// Version 1000 file data import
        /// </summary>
        private void ReadDataV1000()
        {
            // Reads objects one at a time with Read and keeps going until a null or an
            // unrecognized object reaches the final else, which breaks. Null reaches that branch
            // too, because an is test on null is false.
            object o = null;

            List<double> t_testTime = new List<double>();
            List<double> t_stepTime = new List<double>();
            List<double> t_cycleTime = new List<double>();
            List<int> t_stepNo = new List<int>();
            List<int> t_cycleNo = new List<int>();
            List<string> t_range = new List<string>();
            List<double> t_v = new List<double>();
            List<double> t_i = new List<double>();
            List<double> t_aux = new List<double>();
            List<double> t_temp = new List<double>();
            List<double> t_ocp = new List<double>();
            List<bool> t_rest = new List<bool>();
            List<double> t_pwr = new List<double>();
            List<double> t_load = new List<double>();
            List<double> t_accQ = new List<double>();
            List<double> t_absQ = new List<double>();
            List<double> t_accAbsQ = new List<double>();
            List<double> t_accWh = new List<double>();
            List<double> t_chgPwr = new List<double>();
            List<double> t_dchgPwr = new List<double>();
            List<double> t_chgQ = new List<double>();
            List<double> t_dchgQ = new List<double>();
            List<double> t_chgWh = new List<double>();
            List<double> t_dchgWh = new List<double>();

            do
            {
                o = Read();

                // UnitRawData adds nothing to the x-series lists, so those lists count only
                // UnitReportGeneralData records.
                if (o is UnitRawData)
                {
                    UnitRawData rd = (UnitRawData)o;

                    t_testTime.Add(rd.TestTime.TotalSeconds);
                    t_stepTime.Add(rd.StepTime.TotalSeconds);
                    t_cycleTime.Add(rd.CycleTime.TotalSeconds);
                    t_stepNo.Add(rd.StepIndex + 1);
                    t_cycleNo.Add(rd.CycleIndex);
                    t_range.Add(rd.IRangeString);
                    t_v.Add(rd.Voltage);
                    t_i.Add(rd.Current);
                    t_aux.Add(rd.Auxiliary);
                    t_temp.Add(rd.Temperature);
                    t_ocp.Add(rd.Ocp);
                    // Rest is derived from the cell status, true only for REST.
                    t_rest.Add(rd.CellStatus == DataFile.eCellStatus.REST);
                }
                else if (o is UnitReportGeneralData)
                {
                    UnitReportGeneralData rd = (UnitReportGeneralData)o;
                    t_testTime.Add(rd.TestTime.TotalSeconds);
                    t_stepTime.Add(rd.StepTime.TotalSeconds);
                    t_cycleTime.Add(rd.CycleTime.TotalSeconds);
                    t_stepNo.Add(rd.StepNo + 1);
                    t_cycleNo.Add(rd.CycleNo);
                    t_range.Add(rd.Range);
                    t_v.Add(rd.Voltage);
                    t_i.Add(rd.Current);
                    // This layout has a single Auxiliary value, stored as AuxPotentials0.
                    t_aux.Add(rd.Auxiliary);
                    t_temp.Add(rd.Temperature);
                    t_ocp.Add(rd.Ocp);
                    t_rest.Add(rd.Rest);
                    t_pwr.Add(rd.Power);
                    t_load.Add(rd.Load);
                    t_accQ.Add(rd.AccQ);
                    t_absQ.Add(rd.AbsQ);
                    t_accAbsQ.Add(rd.AccAbsQ);
                    t_accWh.Add(rd.AccWh);
                    t_chgPwr.Add(rd.ChgPwr);
                    t_dchgPwr.Add(rd.DchgPwr);
                    t_chgQ.Add(rd.ChgQ);
                    t_dchgQ.Add(rd.DchgQ);
                    t_chgWh.Add(rd.ChgWh);
                    t_dchgWh.Add(rd.DchgWh);
                }
                else if (o is DataFileTail)
                {
                    // Reading continues after a tail. If several tails appear, the last one read
                    // is kept.
                    Tail = (DataFileTail)o;
                }
                else
                {
                    break;
                }

            } while (o != null);

            // AuxPotentials1 and AuxPotentials2 are not assigned here and keep whatever values
            // they held before.
            TestTime = t_testTime.ToArray();
            StepTime = t_stepTime.ToArray();
            CycleTime = t_cycleTime.ToArray();
            StepIndex = t_stepNo.ToArray();
            CycleIndex = t_cycleNo.ToArray();
            CurrentRanges = t_range.ToArray();
            Potentials = t_v.ToArray();
            Currents = t_i.ToArray();
            AuxPotentials0 = t_aux.ToArray();
            Temperatures = t_temp.ToArray();
            OpenCircuitPotentials = t_ocp.ToArray();
            Rest = t_rest.ToArray();
            xPowers = t_pwr.ToArray();
            xLoads = t_load.ToArray();
            xAccumulateQ = t_accQ.ToArray();
            xAbsQ = t_absQ.ToArray();
            xAccumulateAbsQ = t_accAbsQ.ToArray();
            xAccumulateEnergy = t_accWh.ToArray();
            xChargePower = t_chgPwr.ToArray();
            xDischargePower = t_dchgPwr.ToArray();
            xChargeQ = t_chgQ.ToArray();
            xDischargeQ = t_dchgQ.ToArray();
            xChargeEnergy = t_chgWh.ToArray();
            xDischargeEnergy = t_dchgWh.ToArray();
        }

        /// <summary>
        /// Version 1100 파일 데이터 불러오기
        /// </summary>
        private void ReadDataV1100()
        {
            object o = null;

            List<double> t_testTime = new List<double>();
            List<double> t_stepTime = new List<double>();
            List<double> t_cycleTime = new List<double>();
            List<int> t_stepNo = new List<int>();
            List<int> t_cycleNo = new List<int>();
            List<string> t_range = new List<string>();
            List<double> t_v = new List<double>();
            List<double> t_i = new List<double>();
            List<double> t_aux = new List<double>();
            List<double> t_temp = new List<double>();
            List<double> t_ocp = new List<double>();
            List<bool> t_rest = new List<bool>();
            List<double> t_pwr = new List<double>();
            List<double> t_load = new List<double>();
            List<double> t_accQ = new List<double>();
            List<double> t_absQ = new List<double>();
            List<double> t_accAbsQ = new List<double>();
            List<double> t_accWh = new List<double>();
            List<double> t_chgPwr = new List<double>();
            List<double> t_dchgPwr = new List<double>();
            List<double> t_chgQ = new List<double>();
            List<double> t_dchgQ = new List<double>();
            List<double> t_chgWh = new List<double>();
            List<double> t_dchgWh = new List<double>();

            // Starts in the object phase. Once a DataHeader is read it becomes true and is never
            // reset, so every later record must come from ReadBinary.
            bool bDataStart = false;

            // The loop ends only through a break: an unrecognized or null object, a read error, or
            // a missing tail after the end of binary data.
            do
            {
                if (!bDataStart)
                {
                    // Before the DataHeader, the stream is read as objects, exactly as in
                    // ReadDataV1000.
                    o = Read();

                    if (o is UnitRawData)
                    {
                        UnitRawData rd = (UnitRawData)o;

                        t_testTime.Add(rd.TestTime.TotalSeconds);
                        t_stepTime.Add(rd.StepTime.TotalSeconds);
                        t_cycleTime.Add(rd.CycleTime.TotalSeconds);
                        t_stepNo.Add(rd.StepIndex + 1);
                        t_cycleNo.Add(rd.CycleIndex);
                        t_range.Add(rd.IRangeString);
                        t_v.Add(rd.Voltage);
                        t_i.Add(rd.Current);
                        t_aux.Add(rd.Auxiliary);
                        t_temp.Add(rd.Temperature);
                        t_ocp.Add(rd.Ocp);
                        t_rest.Add(rd.CellStatus == DataFile.eCellStatus.REST);
                    }
                    else if (o is UnitReportGeneralData)
                    {
                        UnitReportGeneralData rd = (UnitReportGeneralData)o;
                        t_testTime.Add(rd.TestTime.TotalSeconds);
                        t_stepTime.Add(rd.StepTime.TotalSeconds);
                        t_cycleTime.Add(rd.CycleTime.TotalSeconds);
                        t_stepNo.Add(rd.StepNo + 1);
                        t_cycleNo.Add(rd.CycleNo);
                        t_range.Add(rd.Range);
                        t_v.Add(rd.Voltage);
                        t_i.Add(rd.Current);
                        t_aux.Add(rd.Auxiliary);
                        t_temp.Add(rd.Temperature);
                        t_ocp.Add(rd.Ocp);
                        t_rest.Add(rd.Rest);
                        t_pwr.Add(rd.Power);
                        t_load.Add(rd.Load);
                        t_accQ.Add(rd.AccQ);
                        t_absQ.Add(rd.AbsQ);
                        t_accAbsQ.Add(rd.AccAbsQ);
                        t_accWh.Add(rd.AccWh);
                        t_chgPwr.Add(rd.ChgPwr);
                        t_dchgPwr.Add(rd.DchgPwr);
                        t_chgQ.Add(rd.ChgQ);
                        t_dchgQ.Add(rd.DchgQ);
                        t_chgWh.Add(rd.ChgWh);
                        t_dchgWh.Add(rd.DchgWh);
                    }
                    else if (o is DataFileTail)
                    {
                        Tail = (DataFileTail)o;
                    }
                    else if (o is DataHeader)
                    {
                        // The header object itself is not stored. Seeing it only switches the loop
                        // to binary records.
                        DataHeader dataHeader = (DataHeader)o;
                        bDataStart = true;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    // In the binary phase only UnitRawData samples are produced, so the x-series
                    // lists stop growing.
                    UnitRawData rd;
                    // ReadBinary returns 0 for a sample, -1 at the end of the stream and -2/-3 on a
                    // read error.
                    int ret = ReadBinary(out rd);

                    // Each successful binary record adds one row, with the same column mapping as
                    // the object-phase UnitRawData branch.
                    if (ret == 0)
                    {
                        t_testTime.Add(rd.TestTime.TotalSeconds);
                        t_stepTime.Add(rd.StepTime.TotalSeconds);
                        t_cycleTime.Add(rd.CycleTime.TotalSeconds);
                        t_stepNo.Add(rd.StepIndex + 1);
                        t_cycleNo.Add(rd.CycleIndex);
                        t_range.Add(rd.IRangeString);
                        t_v.Add(rd.Voltage);
                        t_i.Add(rd.Current);
                        t_aux.Add(rd.Auxiliary);
                        t_temp.Add(rd.Temperature);
                        t_ocp.Add(rd.Ocp);
                        t_rest.Add(rd.CellStatus == DataFile.eCellStatus.REST);
                    }
                    else if (ret == -1)
                    {
                        // 레코드 뒤의 DataFileTail 은 보관하고, 없으면 끝
                        var tail = Read() as DataFileTail;
                        // After a tail is stored, the loop calls ReadBinary again. Another -1 then
                        // looks for another tail, and the loop stops when there is none.
                        if (tail == null) break;
                        Tail = tail;
                    }
                    else // -2, -3: 읽기 오류
                    {
                        break;
                    }
                }
            } while (true);

            TestTime = t_testTime.ToArray();
            StepTime = t_stepTime.ToArray();
            CycleTime = t_cycleTime.ToArray();
            StepIndex = t_stepNo.ToArray();
            CycleIndex = t_cycleNo.ToArray();
            CurrentRanges = t_range.ToArray();
            Potentials = t_v.ToArray();
            Currents = t_i.ToArray();
            // As in ReadDataV1000, only the first aux array is rebuilt.
            AuxPotentials0 = t_aux.ToArray();
            Temperatures = t_temp.ToArray();
            OpenCircuitPotentials = t_ocp.ToArray();
            Rest = t_rest.ToArray();
            xPowers = t_pwr.ToArray();
            xLoads = t_load.ToArray();
            xAccumulateQ = t_accQ.ToArray();
            xAbsQ = t_absQ.ToArray();
            xAccumulateAbsQ = t_accAbsQ.ToArray();
            xAccumulateEnergy = t_accWh.ToArray();
            xChargePower = t_chgPwr.ToArray();
            xDischargePower = t_dchgPwr.ToArray();
            xChargeQ = t_chgQ.ToArray();
            xDischargeQ = t_dchgQ.ToArray();
            xChargeEnergy = t_chgWh.ToArray();
            xDischargeEnergy = t_dchgWh.ToArray();
        }

        /// <summary>
        /// Version 1200 파일 데이터 불러오기
        /// </summary>
        private void ReadDataV1200()
        {
            // Runs the same two-phase loop as ReadDataV1100, with object records first and binary
            // records after a DataHeader, so a change to one reader may need the same change in
            // the other.
            object o = null;

            List<double> t_testTime = new List<double>();
            List<double> t_stepTime = new List<double>();
            List<double> t_cycleTime = new List<double>();
            List<int> t_stepNo = new List<int>();
            List<int> t_cycleNo = new List<int>();
            List<string> t_range = new List<string>();
            List<double> t_v = new List<double>();
            List<double> t_i = new List<double>();
            List<double> t_aux = new List<double>();
            List<double> t_temp = new List<double>();
            List<double> t_ocp = new List<double>();
            List<bool> t_rest = new List<bool>();
            List<double> t_pwr = new List<double>();
            List<double> t_load = new List<double>();
            List<double> t_accQ = new List<double>();
            List<double> t_absQ = new List<double>();
            List<double> t_accAbsQ = new List<double>();
            List<double> t_accWh = new List<double>();
            List<double> t_chgPwr = new List<double>();
            List<double> t_dchgPwr = new List<double>();
            List<double> t_chgQ = new List<double>();
            List<double> t_dchgQ = new List<double>();
            List<double> t_chgWh = new List<double>();
            List<double> t_dchgWh = new List<double>();

            bool bDataStart = false;

            do
            {
                // Object phase: raw, general, tail and header objects are handled as in
                // ReadDataV1100.
                if (!bDataStart)
                {
                    o = Read();

                    if (o is UnitRawData)
                    {
                        UnitRawData rd = (UnitRawData)o;

                        t_testTime.Add(rd.TestTime.TotalSeconds);
                        t_stepTime.Add(rd.StepTime.TotalSeconds);
                        t_cycleTime.Add(rd.CycleTime.TotalSeconds);
                        t_stepNo.Add(rd.StepIndex + 1);
                        t_cycleNo.Add(rd.CycleIndex);
                        t_range.Add(rd.IRangeString);
                        t_v.Add(rd.Voltage);
                        t_i.Add(rd.Current);
                        t_aux.Add(rd.Auxiliary);
                        t_temp.Add(rd.Temperature);
                        t_ocp.Add(rd.Ocp);
                        t_rest.Add(rd.CellStatus == DataFile.eCellStatus.REST);
                    }
                    else if (o is UnitReportGeneralData)
                    {
                        UnitReportGeneralData rd = (UnitReportGeneralData)o;
                        t_testTime.Add(rd.TestTime.TotalSeconds);
                        t_stepTime.Add(rd.StepTime.TotalSeconds);
                        t_cycleTime.Add(rd.CycleTime.TotalSeconds);
                        t_stepNo.Add(rd.StepNo + 1);
                        t_cycleNo.Add(rd.CycleNo);
                        t_range.Add(rd.Range);
                        t_v.Add(rd.Voltage);
                        t_i.Add(rd.Current);
                        t_aux.Add(rd.Auxiliary);
                        t_temp.Add(rd.Temperature);
                        t_ocp.Add(rd.Ocp);
                        t_rest.Add(rd.Rest);
                        t_pwr.Add(rd.Power);
                        t_load.Add(rd.Load);
                        t_accQ.Add(rd.AccQ);
                        t_absQ.Add(rd.AbsQ);
                        t_accAbsQ.Add(rd.AccAbsQ);
                        t_accWh.Add(rd.AccWh);
                        t_chgPwr.Add(rd.ChgPwr);
                        t_dchgPwr.Add(rd.DchgPwr);
                        t_chgQ.Add(rd.ChgQ);
                        t_dchgQ.Add(rd.DchgQ);
                        t_chgWh.Add(rd.ChgWh);
                        t_dchgWh.Add(rd.DchgWh);
                    }
                    else if (o is DataFileTail)
                    {
                        Tail = (DataFileTail)o;
                    }
                    else if (o is DataHeader)
                    {
                        DataHeader dataHeader = (DataHeader)o;
                        bDataStart = true;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    UnitRawData rd;
                    // Return codes are read as in ReadDataV1100: 0 for a sample, -1 for the end of
                    // binary data, anything else for an error.
                    int ret = ReadBinary(out rd);

                    if (ret == 0)
                    {
                        t_testTime.Add(rd.TestTime.TotalSeconds);
                        t_stepTime.Add(rd.StepTime.TotalSeconds);
                        t_cycleTime.Add(rd.CycleTime.TotalSeconds);
                        t_stepNo.Add(rd.StepIndex + 1);
                        t_cycleNo.Add(rd.CycleIndex);
                        t_range.Add(rd.IRangeString);
                        t_v.Add(rd.Voltage);
                        t_i.Add(rd.Current);
                        t_aux.Add(rd.Auxiliary);
                        t_temp.Add(rd.Temperature);
                        t_ocp.Add(rd.Ocp);
                        t_rest.Add(rd.CellStatus == DataFile.eCellStatus.REST);
                    }
                    else if (ret == -1)
                    {
                        // 레코드 뒤의 DataFileTail 은 보관하고, 없으면 끝
                        var tail = Read() as DataFileTail;
                        if (tail == null) break;
                        Tail = tail;
                    }
                    else // -2, -3: 읽기 오류
                    {
                        break;
                    }
                }
            } while (true);

            // AuxPotentials1 and AuxPotentials2 keep their earlier values here as well.
            TestTime = t_testTime.ToArray();
            StepTime = t_stepTime.ToArray();
            CycleTime = t_cycleTime.ToArray();
            StepIndex = t_stepNo.ToArray();
            CycleIndex = t_cycleNo.ToArray();
            CurrentRanges = t_range.ToArray();
            Potentials = t_v.ToArray();
            Currents = t_i.ToArray();
            AuxPotentials0 = t_aux.ToArray();
            Temperatures = t_temp.ToArray();
            OpenCircuitPotentials = t_ocp.ToArray();
            Rest = t_rest.ToArray();
            xPowers = t_pwr.ToArray();
            xLoads = t_load.ToArray();
            xAccumulateQ = t_accQ.ToArray();
            xAbsQ = t_absQ.ToArray();
            xAccumulateAbsQ = t_accAbsQ.ToArray();
            xAccumulateEnergy = t_accWh.ToArray();
            xChargePower = t_chgPwr.ToArray();
            xDischargePower = t_dchgPwr.ToArray();
            xChargeQ = t_chgQ.ToArray();
            xDischargeQ = t_dchgQ.ToArray();
            xChargeEnergy = t_chgWh.ToArray();
            xDischargeEnergy = t_dchgWh.ToArray();
        }

        /// <summary>
        /// Reads the next _cell from the saved measurements _file
        /// </summary>
        /// <returns>Returns true if this measurements was read
        /// or false if no more samples available</returns>
        public bool ReadWcdBinary(out GridCycRowData ogcrd)
        {
            // The start position is saved so that a failed read can rewind to the start of the row
            // and a later call can read it again.
            long oPos = _mainStream.Position;
            ogcrd = null;

            try
            {
                ogcrd = new GridCycRowData();

                // The reader is not disposed, because disposing a BinaryReader also closes the
                // underlying stream, which later reads still need.
                BinaryReader brd = new BinaryReader(_mainStream);
                // A leading boolean marks the end of the rows. When it is true, the method returns
                // false, and the stream stays just past that flag byte instead of being rewound.
                ogcrd.End = brd.ReadBoolean(); // if true then data ended
                if (ogcrd.End)
                    return false;
                else
                {
                    // The row layout is a bool, a long, an int, then 13 doubles, read
                    // little-endian by BinaryReader. That is 1 + 8 + 4 + 104 = 117 bytes per row.
                    // Changing the order or adding a field breaks the reading of every later row.
                    ogcrd.Index = brd.ReadInt64();
                    ogcrd.CycNo = brd.ReadInt32();

                    ogcrd.ChgQ = brd.ReadDouble();
                    ogcrd.DchgQ = brd.ReadDouble();
                    ogcrd.AccQ = brd.ReadDouble();
                    ogcrd.ChgE = brd.ReadDouble();
                    ogcrd.DchgE = brd.ReadDouble();
                    ogcrd.AccE = brd.ReadDouble();
                    ogcrd.CEff = brd.ReadDouble();
                    ogcrd.EEff = brd.ReadDouble();
                    ogcrd.MaxV = brd.ReadDouble();
                    ogcrd.ChgLV = brd.ReadDouble();
                    ogcrd.DchgLV = brd.ReadDouble();
                    ogcrd.ChgQs = brd.ReadDouble();
                    ogcrd.DchgQs = brd.ReadDouble();
                }
            }
            catch (Exception)
            {
                // A row cut short, for example by EndOfStreamException, rewinds the stream to the
                // row start. ogcrd then holds a partly filled object rather than null.
                _mainStream.Position = oPos;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing when _mainStream is null. The field is not cleared afterwards.
        /// </summary>
        public void Close()
        {
            if (_mainStream != null)
                _mainStream.Close();
        }

        #region CalcAvgI
        /// <summary>
        /// Returns the current alone for the first sample of a step or cycle, or when the sign
        /// flips between samples; otherwise it returns the mean of the two. For example, 2.0 after
        /// 1.0 gives 1.5, and 2.0 after -1.0 gives 2.0. A zero current is not a sign flip, so 0
        /// after 1.0 gives 0.5.
        /// </summary>
        private double CalcAvgI(bool firstStepData, bool firstCycData, double current, double precurr)
        {
            return (firstStepData | firstCycData || (current > 0 && precurr < 0 || current < 0 && precurr > 0))
                                ? current : (current + precurr) / 2;
        }
        #endregion

        #region CalcPrevV
        /// <summary>
        /// Uses the same first-sample and sign-flip test as CalcAvgI. It returns the present
        /// voltage in those cases and the previous voltage otherwise. For example, with current 1,
        /// previous current 1, voltage 4.1 and previous voltage 4.0 mid-step, it returns 4.0.
        /// </summary>
        private double CalcPrevV(bool firstStepData, bool firstCycData, double current, double prevcurr, double voltage, double prevvolt)
        {
            return (firstStepData | firstCycData || (current > 0 && prevcurr < 0 || current < 0 && prevcurr > 0))
                            ? voltage : prevvolt;
        }
        #endregion

        #region CalcDq
        /// <summary>
        /// Charge counts as positive and discharge as negative. A zero current takes the discharge
        /// branch, so it returns -dchgQ. For example, current -0.5 with dchgQ 0.2 returns -0.2.
        /// </summary>
        private double CalcDq(bool changeStep, double current, double chgQ, double dchgQ)
        {
            double returnvalue = 0;

            // Both branches return the same value. The only effect of a step change is that
            // _FirstStepQ is overwritten with that value.
            if (changeStep)
            {
                _FirstStepQ = current > 0 ? chgQ : -dchgQ;
                returnvalue = _FirstStepQ;
            }
            else
            {
                returnvalue = current > 0 ? chgQ : -dchgQ;
            }

            return returnvalue;
        }
        #endregion

        #region CalcAbsQ
        /// <summary>
        /// Picks charge Q for positive current and discharge Q for negative current. At zero
        /// current it reuses _prevAbsQ, which this method reads but never updates.
        /// </summary>
        private double CalcAbsQ(double current, double chgQ, double dchgQ)
        {
            double returnvalue = 0;

            if (current > 0)
                returnvalue = chgQ;
            else if (current < 0)
                returnvalue = dchgQ;
            else
                returnvalue = _prevAbsQ;

            return returnvalue;
        }
        #endregion

        #region SetChgDchgValue(QReport에서 사용됨)
        /// <summary>
        /// Adds the mean of this voltage and _PrevVolt, weighted by |q|. For example, voltage 4.0,
        /// _PrevVolt 3.8 and q -0.01 add 3.9 × 0.01 = 0.039. A three-argument call binds to the
        /// other overload, because C# prefers a candidate that needs no default, so the q = 0
        /// default applies only when q is named.
        /// </summary>
        private void SetChgDchgValue(double current, double voltage, double power, double q = 0)
        {
            // _PrevVolt is read here but not written, so the caller must update it after each
            // sample for the next mean to use the right previous voltage.
            double v = (voltage + _PrevVolt) / 2 * Math.Abs(q);

            if (current > 0)
            {
                _CycChgDataCnt++;
                _PrevChgVAvg += v;
                _PrevChgLastV = voltage;
                _PrevChgPwr = power;
            }
            else if (current < 0)
            {
                _CycDchgDataCnt++;
                _PrevDchgVAvg += v;
                _PrevDchgLastV = voltage;
                _PrevDchgPwr = power;
            }

            // A zero current leaves both counters unchanged and adds only to _PrevVAvg.
            _PrevVAvg += v;
        }
        #endregion
        /// <summary>
        /// This adds plain voltages. SetWrdCycleData divides the sums by charge, so a reader that
        /// builds cycle summaries calls the four-argument overload instead.
        /// </summary>
        private void SetChgDchgValue(double current, double voltage, double power)
        {
            // Charge and discharge samples are counted separately. The last voltage and power of
            // each direction are also kept, overwriting earlier values.
            if (current > 0)
            {
                _CycChgDataCnt++;
                _PrevChgVAvg += voltage;
                _PrevChgLastV = voltage;
                _PrevChgPwr = power;
            }
            else if (current < 0)
            {
                _CycDchgDataCnt++;
                _PrevDchgVAvg += voltage;
                _PrevDchgLastV = voltage;
                _PrevDchgPwr = power;
            }

            // The overall sum grows for every sample, including zero-current ones. For example,
            // current 0 with voltage 3.7 adds 3.7 here and changes no counter.
            _PrevVAvg += voltage;
        }
    }
}
