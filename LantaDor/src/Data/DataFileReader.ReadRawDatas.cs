/*
 * Reads measurement records one at a time from an open data stream and turns each into a record
 * object, picking a reader by file type and then by the header's version string. ReadRawDatas is
 * the public dispatcher; ReadData and ReadTestBinary are separate public readers that work on the
 * same stream. Several readers fold each record into running totals held in instance fields:
 * previous cycle, step, time, voltage, current, charge and energy. Those fields carry over between
 * calls, so records must be read in file order through one instance, and a change of cycle number
 * resets the per-cycle totals. Failure shows up as a null or negative result, and several readers
 * first move the stream back to where the record began.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using CommonLib;
using LantaDor.Data.SMData;
using WbcsData;

namespace LantaDor.Data
{
    public partial class DataFileReader
    {
        /// <summary>
        /// Reads one SM record and builds a report row with running charge, energy and step totals.
        /// It returns 0 on success, and also 0 when the read yields no record. It returns -1 on a
        /// read failure or any exception, and -2 when timeCorrection is on and the test time did
        /// not move forward.
        /// </summary>
        private int ReadSmDatas1(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd, out UnitSMEisData oused, bool timeCorrection = true)
        {
            // Out values are nulled up front so that every return, including the catch path,
            // leaves them defined.
            ourgd = null;
            ourcd = null;
            oused = null;
            try
            {
                UnitSMData usmd;
                // On a failed read, samples already counted for the open cycle are still turned
                // into a cycle summary in ourcd before -1 is returned, so the cycle in progress is
                // not dropped.
                if (ReadUnitSmData(out usmd, out oused) < 0)
                {
                    if (_CycDataCnt > 0)
                        ourcd = SetWrdCycleData();
                    return -1;
                }
                // A successful read with no record returns 0 with all outputs null, so callers
                // must test ourgd rather than the return code.
                if (usmd == null)
                    return 0;

                // This check runs before any state changes and before _PrevTestTime is updated. A
                // repeated or earlier timestamp therefore leaves every running total untouched.
                if (timeCorrection && _PrevTestTime >= usmd.TestTime)
                    return -2;

                _PrevTestTime = usmd.TestTime;

                // A new task number starts a step. The per-step charge sums restart, and
                // _FirstStepData tells CalcAvgI and CalcPrevV that no previous sample of this step
                // exists.
                if (_StepNo != usmd.nTaskNo)
                {
                    _FirstStepData = true;
                    _StepNo = usmd.nTaskNo;
                    _prevStepQP = 0;
                    _prevStepQM = 0;
                }

                // A step boundary is taken on the very first record (no step counted yet) or
                // whenever task time runs backwards. This also catches a step that repeats with the
                // same task number, which the nTaskNo test above would miss.
                if (_PrevTotalStep < 0 || _PrevStepTime > usmd.TaskTime)
                {
                    _FirstStepV = usmd.voltage;
                    _PrevTotalStep++;
                    _ChangeStep = true;
                }
                _PrevStepTime = usmd.TaskTime;

                // On a new cycle number the finished cycle's summary is emitted first, if it has
                // samples, and then every per-cycle accumulator restarts. Min and max voltage are
                // seeded with this record's voltage so that the first comparison below keeps it.
                if (_PrevCycNo != usmd.nCycle)
                {
                    if (_CycDataCnt > 0)
                        ourcd = SetWrdCycleData();

                    _PrevCycNo = usmd.nCycle;
                    _StepNo = usmd.nTaskNo;
                    _PrevCycTime = new TimeSpan(0);
                    _CycDataCnt = 0;
                    _CycChgDataCnt = 0;
                    _CycDchgDataCnt = 0;
                    _prevQ = 0;
                    _prevChgQ = 0;
                    _prevDchgQ = 0;
                    _prevAbsQ = 0;
                    _PrevChgEgy = 0;
                    _PrevDchgEgy = 0;
                    _PrevMaxV = usmd.voltage;
                    _PrevMinV = usmd.voltage;
                    _PrevChgVAvg = 0;
                    _PrevDchgVAvg = 0;
                    _PrevVAvg = 0;
                    _PrevChgLastV = 0;
                    _PrevDchgLastV = 0;
                    _FirstCycData = true;
                    _prevStepQP = 0;
                    _prevStepQM = 0;
                }

                double dt = (usmd.CycleTime - _PrevCycTime).TotalHours;

                double p = usmd.voltage * usmd.ampere;
                double r = usmd.ampere == 0 ? 0 : usmd.voltage / usmd.ampere;
                double dv = CalcAvgI(_FirstStepData, _FirstCycData, usmd.ampere, _PrevCurr);
                CalcPrevV(_FirstStepData, _FirstCycData, usmd.ampere, _PrevCurr, usmd.voltage, _PrevVolt);

                // Charge comes from the device's own capacity reading rather than from current
                // times time. The difference from the last reading takes the sign of the current.
                // Example: capacity 1.20 then 1.25 with ampere -0.5 gives _dq -0.05, which adds
                // 0.05 to _dchgq. With zero current the >= test counts any capacity change as
                // charge.
                double _dq = usmd.ACapacity - _prevQ;
                _dq = usmd.ampere >= 0 ? Math.Abs(_dq) : -Math.Abs(_dq);
                double _chgq = usmd.ampere >= 0 ? (_prevChgQ + Math.Abs(_dq)) : _prevChgQ;
                double _dchgq = usmd.ampere < 0 ? (_prevDchgQ + Math.Abs(_dq)) : _prevDchgQ;
                // Energy is the charge step times the present voltage. Discharge energy is added
                // as a magnitude: _dq -0.05 at 3.6 V gives _egy -0.18, which adds 0.18 to _dchgwh.
                // Charge energy uses ampere > 0, so a rest sample adds no energy.
                double _egy = _dq * usmd.voltage;
                double _chgwh = usmd.ampere > 0 ? _PrevChgEgy + _egy : _PrevChgEgy;
                double _dchgwh = usmd.ampere < 0 ? _PrevDchgEgy + Math.Abs(_egy) : _PrevDchgEgy;
                // These add the cycle-to-date net charge and energy to the _PrevAccQ, _PrevAccAbsQ
                // and _PrevAccEgy baselines. None of these baselines is assigned in this method.
                double _accq = _PrevAccQ + (_chgq - _dchgq);
                double _absq = CalcAbsQ(usmd.ampere, _chgq, _dchgq);
                double _accabsq = _PrevAccAbsQ + (_chgq + _dchgq);
                double _accwh = _PrevAccEgy + (_chgwh - _dchgwh);
                double _chgpwr = usmd.ampere > 0 ? p : 0;
                // Discharge power keeps the sign of p, so it is negative while charge power is
                // positive.
                double _dchgpwr = usmd.ampere < 0 ? p : 0;
                double _maxv = Math.Max(_PrevMaxV, usmd.voltage);
                double _minv = Math.Min(_PrevMinV, usmd.voltage);
                // The voltage swing since the step's first sample divides the CalcDq result. A
                // zero swing, as on the first sample of a step, reports 0 instead of dividing by
                // zero.
                double dvlastav = Math.Abs(usmd.voltage - _FirstStepV);
                double _dvdq = CalcDq(_ChangeStep, usmd.ampere, _chgq, _dchgq);
                double _dvdqavg = dvlastav == 0 ? 0 : _dvdq / dvlastav;

                // Per-step charge is split by direction. Rest samples add to neither sum, and
                // StepAbsQ below reports 0 for them.
                if (usmd.ampere > 0)
                {
                    _prevStepQP += Math.Abs(_dq);
                }
                else if (usmd.ampere < 0)
                {
                    _prevStepQM += Math.Abs(_dq);
                }

                // Unlike the WRD readers, this call also passes the signed capacity step.
                SetChgDchgValue(usmd.ampere, usmd.voltage, p, _dq);

                // The previous-sample state is committed only after every derived value above is
                // computed, because each of those reads the prior values.
                _PrevCycTime = usmd.CycleTime;
                _PrevCurr = usmd.ampere;
                _prevChgQ = _chgq;
                _prevDchgQ = _dchgq;
                _prevAbsQ = _absq;
                _PrevChgEgy = _chgwh;
                _PrevDchgEgy = _dchgwh;
                _PrevMaxV = _maxv;
                _PrevMinV = _minv;
                _prevQ = usmd.ACapacity;
                _FirstCycData = false;
                _FirstStepData = false;
                _DataCount++;
                _CycDataCnt++;

                // TotalStep comes from the local boundary counter, not from the file. Auxiliary
                // reads Aux[0], so an empty Aux array throws and ends in the -1 path. Auxs holds
                // the same array reference.
                ourgd = new UnitReportGeneralData();
                ourgd.FileNo = usmd.nBatStep;
                ourgd.TestTime = usmd.TestTime;
                ourgd.CycleNo = usmd.nCycle;
                ourgd.CycleTime = usmd.CycleTime;
                ourgd.StepNo = usmd.nTaskNo;
                ourgd.TotalStep = _PrevTotalStep;
                ourgd.StepTime = usmd.TaskTime;
                ourgd.Current = usmd.ampere;
                ourgd.Voltage = usmd.voltage;
                ourgd.Auxiliary = usmd.Aux[0];
                ourgd.Auxs = usmd.Aux;
                ourgd.Temperature = usmd.temperature;
                ourgd.Ocp = usmd.fOCP;
                ourgd.Range = usmd.Setting;
                // Rest is true exactly when the current is zero.
                ourgd.Rest = usmd.ampere == 0;
                ourgd.Power = p;
                ourgd.Load = r;
                ourgd.AccQ = _accq;
                ourgd.AbsQ = _absq;
                ourgd.StepAbsQ = usmd.ampere == 0 ? 0 : usmd.ampere > 0 ? _prevStepQP : _prevStepQM;
                ourgd.AccAbsQ = _accabsq;
                ourgd.AccWh = _accwh;
                ourgd.ChgPwr = _chgpwr;
                ourgd.DchgPwr = _dchgpwr;
                ourgd.ChgQ = _chgq;
                ourgd.DchgQ = _dchgq;
                ourgd.ChgWh = _chgwh;
                ourgd.DchgWh = _dchgwh;
                ourgd.DVDQ = _dvdqavg;

                // _ChangeStep stays set for only one record after a boundary, so CalcDq sees it
                // once per step.
                _ChangeStep = false;
                _PrevVolt = usmd.voltage;
                // Unit conversion runs last, after every field of the row is filled.
                if (_UnitC)
                    ourgd.ConvertUnitC();
            }
            catch (Exception e)
            {
                // Any exception, including one from the helpers, returns -1. Fields already
                // updated before the throw keep their new values.
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Returns one record whose type depends on _FileType. It returns null for a type with no
        /// case or when the chosen reader finds no record.
        /// </summary>
        public object ReadRawDatas()
        {
            object rawdata = null;
            switch (_FileType)
            {
                case eFileType.WRD:
                    rawdata = ReadWrdRawDatas();
                    break;
                case eFileType.RFD:
                    rawdata = ReadRfdData();
                    break;
                case eFileType.SDO:
                case eFileType.SDE:
                case eFileType.SEO:
                    rawdata = ReadSmRawDatas();
                    break;
                case eFileType.ZMF:
                    rawdata = ReadZmfRawData();
                    break;
                case eFileType.ZSharp:
                    rawdata = ReadZSharpRawData();
                    break;
            }
            return rawdata;
        }
        /// <summary>
        /// Picks a WRD reader by header version. Versions 1.2 to 1.5 share one reader, "Import"
        /// shares the 1.6 reader, and any other version returns null.
        /// </summary>
        private object ReadWrdRawDatas()
        {
            object rawdata = null;
            switch (_dataHeaderBase.Version)
            {
                case "1.0.0.0":
                    rawdata = ReadWrdRawDatas1000();
                    break;
                case "1.1.0.0":
                    rawdata = ReadWrdRawDatas1100();
                    break;
                case "1.2.0.0":
                case "1.3.0.0":
                case "1.4.0.0":
                case "1.5.0.0":
                    rawdata = ReadWrdRawDatas1300();
                    break;
                case "1.6.0.0":
                case "Import":
                    rawdata = ReadWrdRawDatas1600();
                    break;
            }
            return rawdata;
        }

        private object ReadWrdRawDatas1000()
        {
            UnitRawData urd = null;
            try
            {
                if (ReadObject(out urd) < 0)
                    return null;

                // Step tracking here sets _FirstStepData on a new step index. Unlike ReadSmDatas1,
                // the total step count is taken from the file, and the start voltage is captured
                // whenever it changes.
                _CurrCycle = urd.CycleIndex;
                if (_StepNo != urd.StepIndex)
                {
                    _FirstStepData = true;
                    _StepNo = urd.StepIndex;
                }

                if (_PrevTotalStep != urd.TotalStep)
                {
                    _FirstStepV = urd.Voltage;
                    _PrevTotalStep = urd.TotalStep;
                    _ChangeStep = true;
                }

                // On a new cycle only the time, counters and charge and energy sums restart. Min
                // and max voltage and capacity state are not used on this path.
                if (_PrevCycNo != urd.CycleIndex)
                {
                    _PrevCycNo = urd.CycleIndex;
                    _StepNo = urd.StepIndex;
                    _PrevCycTime = new TimeSpan(0);
                    _CycDataCnt = 0;
                    _CycChgDataCnt = 0;
                    _CycDchgDataCnt = 0;
                    _prevChgQ = 0;
                    _prevDchgQ = 0;
                    _PrevChgEgy = 0;
                    _PrevDchgEgy = 0;
                    _FirstCycData = true;
                }

                // The time step is in hours. After a cycle reset _PrevCycTime is zero, so the
                // first sample of a cycle integrates from the cycle start. Example: CycleTime
                // 00:00:36 gives dt 0.01.
                double dt = (urd.CycleTime - _PrevCycTime).TotalHours;

                double p = urd.Voltage * urd.Current;
                // The charge step is the CalcAvgI average current times dt. An average of 2 A over
                // 0.01 h adds 0.02 Ah to _chgq. A zero present current adds to neither side.
                double dq = CalcAvgI(_FirstStepData, _FirstCycData, urd.Current, _PrevCurr) * dt;
                double _chgq = urd.Current > 0 ? _prevChgQ + dq : _prevChgQ;
                double _dchgq = urd.Current < 0 ? _prevDchgQ + Math.Abs(dq) : _prevDchgQ;
                double _egy = dq * urd.Voltage;
                double _chgwh = urd.Current > 0 ? _PrevChgEgy + _egy : _PrevChgEgy;
                double _dchgwh = urd.Current < 0 ? _PrevDchgEgy + Math.Abs(_egy) : _PrevDchgEgy;

                // The sample is committed as previous state before SetChgDchgValue and the
                // counters, so the next record integrates from this one.
                _PrevCycTime = urd.CycleTime;
                _PrevCurr = urd.Current;
                _prevChgQ = _chgq;
                _prevDchgQ = _dchgq;
                _PrevChgEgy = _chgwh;
                _PrevDchgEgy = _dchgwh;
                SetChgDchgValue(urd.Current, urd.Voltage, p);

                _FirstCycData = false;
                _FirstStepData = false;
                _DataCount++;
                _CycDataCnt++;

                // The computed totals are written into the record that is returned, so callers see
                // them as if the file held them.
                urd.ChargeQ = _chgq;
                urd.DischargeQ = _dchgq;
                urd.ChargeE = _chgwh;
                urd.DischargeE = _dchgwh;
            }
            catch (Exception e)
            {
                return null;
            }
            return urd;
        }

        private object ReadWrdRawDatas1100()
        {
            UnitRawData urd = null;
            try
            {
                if (ReadBinary(out urd) < 0)
                    return null;
                Lasturd = urd;

                _CurrCycle = urd.CycleIndex;
                if (_StepNo != urd.StepIndex)
                {
                    _FirstStepData = true;
                    _StepNo = urd.StepIndex;
                }

                if (_PrevTotalStep != urd.TotalStep)
                {
                    _FirstStepV = urd.Voltage;
                    _PrevTotalStep = urd.TotalStep;
                    _ChangeStep = true;
                }

                if (_PrevCycNo != urd.CycleIndex)
                {
                    _PrevCycNo = urd.CycleIndex;
                    _StepNo = urd.StepIndex;
                    _PrevCycTime = new TimeSpan(0);
                    _CycDataCnt = 0;
                    _CycChgDataCnt = 0;
                    _CycDchgDataCnt = 0;
                    _prevChgQ = 0;
                    _prevDchgQ = 0;
                    _PrevChgEgy = 0;
                    _PrevDchgEgy = 0;
                    _FirstCycData = true;
                }

                double dt = (urd.CycleTime - _PrevCycTime).TotalHours;

                double p = urd.Voltage * urd.Current;
                double dq = CalcAvgI(_FirstStepData, _FirstCycData, urd.Current, _PrevCurr) * dt;
                double _chgq = urd.Current > 0 ? _prevChgQ + dq : _prevChgQ;
                double _dchgq = urd.Current < 0 ? _prevDchgQ + Math.Abs(dq) : _prevDchgQ;
                double _egy = dq * urd.Voltage;
                double _chgwh = urd.Current > 0 ? _PrevChgEgy + _egy : _PrevChgEgy;
                double _dchgwh = urd.Current < 0 ? _PrevDchgEgy + Math.Abs(_egy) : _PrevDchgEgy;

                _PrevCycTime = urd.CycleTime;
                _PrevCurr = urd.Current;
                _prevChgQ = _chgq;
                _prevDchgQ = _dchgq;
                _PrevChgEgy = _chgwh;
                _PrevDchgEgy = _dchgwh;
                SetChgDchgValue(urd.Current, urd.Voltage, p);

                _FirstCycData = false;
                _FirstStepData = false;
                _DataCount++;
                _CycDataCnt++;

                urd.ChargeQ = _chgq;
                urd.DischargeQ = _dchgq;
                urd.ChargeE = _chgwh;
                urd.DischargeE = _dchgwh;
            }
            catch (Exception e)
            {
                return null;
            }
            return urd;
        }

        /// <summary>
        /// Versions 1.2 to 1.5 return the record as read. No totals are computed here; only Lasturd
        /// and the current cycle are updated.
        /// </summary>
        private object ReadWrdRawDatas1300()
        {
            UnitRawData urd = null;
            try
            {
                if (ReadBinary(out urd) < 0)
                    return null;
                Lasturd = urd;
                _CurrCycle = urd.CycleIndex;
            }
            catch (Exception e)
            {
                return null;
            }
            return urd;
        }

        /// <summary>
        /// Version 1.6 and imported files follow the same path: the record is returned as read,
        /// with only Lasturd and the cycle tracked.
        /// </summary>
        private object ReadWrdRawDatas1600()
        {
            UnitRawData urd = null;
            try
            {
                if (ReadBinary(out urd) < 0)
                    return null;
                Lasturd = urd;
                _CurrCycle = urd.CycleIndex;
            }
            catch (Exception e)
            {
                return null;
            }
            return urd;
        }

        /// <summary>
        /// Picks an SM layout by header version. Versions "1" and "2" both read the version-1
        /// layout, and any other version returns null.
        /// </summary>
        private object ReadSmRawDatas()
        {
            object rawdata = null;
            switch (_dataHeaderBase.Version)
            {
                case "0":
                    rawdata = ReadSmRawDatas0();
                    break;
                case "1":
                    rawdata = ReadSmRawDatas1();
                    break;
                case "2":
                    rawdata = ReadSmRawDatas1();
                    break;
            }
            return rawdata;
        }

        /// <summary>
        /// Reads one fixed-size struct whose byte count comes from Marshal.SizeOf and converts it
        /// with CoSerialize. BinaryReader.ReadBytes returns fewer bytes at the end of the stream
        /// instead of throwing, so a short tail is left to the conversion step.
        /// </summary>
        private object ReadSmRawDatas0()
        {
            object rawdata = null;
            long lasti = _mainStream.Position;
            try
            {
                // The reader is not disposed, because disposing a BinaryReader by default closes
                // the stream beneath it.
                BinaryReader br = new BinaryReader(_mainStream);
                int size = Marshal.SizeOf(typeof(stDefTestData0));
                rawdata = CoSerialize.ByteArrToStruct<stDefTestData0>(br.ReadBytes(size));
                _CurrCycle = ((stDefTestData0)rawdata).mData.mNormal.nCycle;
            }
            catch (EndOfStreamException e)
            {
                // At end of stream the position is not restored.
                return null;
            }
            catch (IOException e)
            {
                // On other failures the stream goes back to the record start, so a later call can
                // try the same record again.
                _mainStream.Position = lasti;
                return null;
            }
            catch (Exception e)
            {
                _mainStream.Position = lasti;
                return null;
            }
            return rawdata;
        }

        /// <summary>
        /// Same read and rewind pattern as the version-0 reader, using the version-1 struct layout.
        /// </summary>
        private object ReadSmRawDatas1()
        {
            object rawdata = null;
            long lasti = _mainStream.Position;
            try
            {
                BinaryReader br = new BinaryReader(_mainStream);
                int size = Marshal.SizeOf(typeof(stDefTestData1));
                rawdata = CoSerialize.ByteArrToStruct<stDefTestData1>(br.ReadBytes(size));
                _CurrCycle = ((stDefTestData1)rawdata).mData.mNormal.nCycle;
            }
            catch (EndOfStreamException e)
            {
                return null;
            }
            catch (IOException e)
            {
                _mainStream.Position = lasti;
                return null;
            }
            catch (Exception e)
            {
                _mainStream.Position = lasti;
                return null;
            }
            return rawdata;
        }

        /// <summary>
        /// Same read and rewind pattern, using the version-2 struct layout.
        /// </summary>
        private object ReadSmRawDatas2()
        {
            object rawdata = null;
            long lasti = _mainStream.Position;
            try
            {
                BinaryReader br = new BinaryReader(_mainStream);
                int size = Marshal.SizeOf(typeof(stDefTestData2));
                rawdata = CoSerialize.ByteArrToStruct<stDefTestData2>(br.ReadBytes(size));
                _CurrCycle = ((stDefTestData2)rawdata).mData.mNormal.nCycle;
            }
            catch (EndOfStreamException e)
            {
                return null;
            }
            catch (IOException e)
            {
                _mainStream.Position = lasti;
                return null;
            }
            catch (Exception e)
            {
                _mainStream.Position = lasti;
                return null;
            }
            return rawdata;
        }

        private object ReadZmfRawData()
        {
            object rawdata = null;
            long lasti = _mainStream.Position;
            try
            {
                BinaryReader br = new BinaryReader(_mainStream);
                int size;
                if (_ZmfFile.version == "1.0.0.0" || _ZmfFile.version == "1.1.0.0")
                {
                    var rd = new BZMData.stDefBzaTestData(0);
                    size = Marshal.SizeOf(typeof(BZMData.stDefBzaTestData20));
                    var begin = CoSerialize.ByteArrToStruct<BZMData.stDefBzaTestData20>(br.ReadBytes(size));
                    rd.mType = begin.mType;
                    rd.TestTime = begin.TestTime;
                    rd.nCycle = begin.nCycle;
                    rd.CycleTime = begin.CycleTime;
                    rd.nTaskNo = begin.nTaskNo;
                    rd.TaskTime = begin.TaskTime;
                    rd.iacrng = begin.iacrng;
                    rd.fFreq = begin.fFreq;
                    rd.real = begin.real;
                    rd.img = begin.img;
                    rd.Idc = begin.Idc;
                    rd.Vdc = begin.Vdc;
                    rd.Veoc = begin.Veoc;
                    rd.Temperature = begin.Temperature;
                    rawdata = rd;
                }
                else
                {
                    size = Marshal.SizeOf(typeof(BZMData.stDefBzaTestData));
                    rawdata = CoSerialize.ByteArrToStruct<BZMData.stDefBzaTestData>(br.ReadBytes(size));
                }
            }
            catch (EndOfStreamException e)
            {
                return null;
            }
            catch (IOException e)
            {
                _mainStream.Position = lasti;
                return null;
            }
            catch (Exception e)
            {
                _mainStream.Position = lasti;
                return null;
            }
            return rawdata;
        }

        /// <summary>
        /// Any exception gives null.
        /// </summary>
        private object ReadZSharpRawData()
        {
            object rawdata = null;
            try
            {
                // 목록 경로로 한 행을 읽고, 목록에 넣은 ZSharpData 를 꺼내 돌려준다
                if (ReadZSharpDatas() == 0)
                {
                    // Taking and removing the last list entry keeps _rdList from growing across
                    // calls. A non-zero result from ReadZSharpDatas leaves rawdata null.
                    rawdata = _rdList[_rdList.Count - 1].RawData;
                    _rdList.RemoveAt(_rdList.Count - 1);
                }
            }
            catch (EndOfStreamException e)
            {
                return null;
            }
            catch (IOException e)
            {
                return null;
            }
            catch (Exception e)
            {
                return null;
            }
            return rawdata;
        }

        /// <summary>
        /// Pins the array and builds a string from the sbyte pointer. The string ends at the first
        /// zero byte, so the buffer must contain one.
        /// </summary>
        private unsafe string ConvToString(sbyte[] buffer)
        {
            fixed (sbyte* b = buffer)
            {
                return new string(b);
            }
        }

        /// <summary>
        /// Reads one RFD result into a UnitRawData. A failed read returns a DataFileTail holding
        /// the record count and the end time from the header, while an exception returns null after
        /// rewinding, so callers can tell the end from an error.
        /// </summary>
        public object ReadData()
        {
            object rawData = null;

            long lasti = _mainStream.Position;

            try
            {
                RfdDataFile.ResultData rd = new RfdDataFile.ResultData();
                if (RfdDataFile.ReadData(_mainStream, ref rd) < 0)
                {
                    // The header's seconds value is cast to int, so any fractional seconds are
                    // dropped from EndTime.
                    return new DataFileTail()
                    {
                        DataCount = _DataCount,
                        EndTime = new DateTime(_RfdHeader.eyear, _RfdHeader.emonth, _RfdHeader.eday,
                                        _RfdHeader.ehh, _RfdHeader.emm, (int)_RfdHeader.esec)
                    };
                }

                // On a new step the step time restarts and the total step count increases. If the
                // previous sample was at rest, its voltage becomes the OCP carried on later
                // records.
                if (_StepNo != rd.stepno)
                {
                    _StepNo = (int)rd.stepno;
                    _StepTime = 0;
                    _TotalStep++;

                    if (_PrevCurr == 0)
                        _Ocp = _PrevVolt;
                }

                if (_PrevCycNo != rd.cycleno)
                {
                    _PrevCycNo = (int)rd.cycleno;
                    _CycleTime = 0;
                }

                // Step and cycle times grow by the gap between timepoints. After 10.0 s, a
                // timepoint of 12.5 s adds 2.5 s to both. Right after a reset, the first sample of
                // a step therefore starts at that gap, not at zero.
                _StepTime += rd.timepoint - _PrevTime;
                _CycleTime += rd.timepoint - _PrevTime;
                _PrevTime = rd.timepoint;
                _PrevVolt = rd.voltage;
                _PrevCurr = rd.current;

                UnitRawData urd = new UnitRawData();
                urd.Channel = -1;
                // Seconds become TimeSpan ticks at 10,000,000 per second, so 2.5 s becomes
                // 25,000,000 ticks. The cast drops anything below one tick.
                urd.TestTime = new TimeSpan((long)(rd.timepoint * 10000000));
                urd.StepTime = new TimeSpan((long)(_StepTime * 10000000));
                urd.CycleTime = new TimeSpan((long)(_CycleTime * 10000000));

                urd.StepIndex = (int)rd.stepno;
                urd.TotalStep = _TotalStep;
                urd.CycleIndex = (int)rd.cycleno;
                urd.RunStatus = DataFile.eDevRunStatus.Running;
                urd.RunningStatus = DataFile.eRunningStatus.Ctrl;
                // Cell status follows the sign of the current: zero is rest, positive is charge
                // and negative is discharge.
                if (rd.current == 0)
                    urd.CellStatus = DataFile.eCellStatus.REST;
                else if (rd.current > 0)
                    urd.CellStatus = DataFile.eCellStatus.CHG;
                else if (rd.current < 0)
                    urd.CellStatus = DataFile.eCellStatus.DCHG;
                // Fields that RFD records lack get the values -1, an empty string or 0.
                urd.IRange = -1;
                urd.IRangeString = "";
                urd.Voltage = rd.voltage;
                urd.Current = rd.current;
                urd.Auxiliary = rd.voltage2;
                urd.Auxs[0] = rd.voltage2;
                urd.Auxs[1] = rd.voltage3;
                urd.Auxs[2] = 0;
                urd.Temperature = rd.temp;
                urd.Ocp = _Ocp;

                rawData = urd;

                _DataCount++;
            }
            catch (Exception e)
            {
                _mainStream.Position = lasti;
                return null;
            }

            return rawData;
        }


        /// <summary>
        /// Reads one record field by field after skipping nErrSkip bytes, so the field order must
        /// match the writer's. There is no catch here, so stream errors reach the caller. A
        /// completed read returns 0.
        /// </summary>
        public int ReadTestBinary(out UnitRawData urd, int nErrSkip)
        {
            long lasti = _mainStream.Position;

            byte[] temp = new byte[200];

            urd = new UnitRawData();
            BinaryReader br = new BinaryReader(_mainStream);

            // The skipped bytes are stored in temp, and nothing after this uses them.
            Array.Clear(temp, 0, nErrSkip);

            for (int i = 0; i < nErrSkip; i++)
                temp[i] = br.ReadByte();

            urd.WriteTime = new DateTime(br.ReadInt64());
            urd.Channel = br.ReadInt32();
            urd.TestTime = new TimeSpan(br.ReadInt64());
            urd.StepTime = new TimeSpan(br.ReadInt64());
            urd.CycleTime = new TimeSpan(br.ReadInt64());

            urd.StepIndex = br.ReadInt32();
            urd.TotalStep = br.ReadInt32();
            urd.CycleIndex = br.ReadInt32();
            urd.RunStatus = (DataFile.eDevRunStatus)br.ReadByte();
            urd.RunningStatus = (DataFile.eRunningStatus)br.ReadByte();
            urd.CellStatus = (DataFile.eCellStatus)br.ReadByte();
            urd.IRange = br.ReadInt32();
            // BinaryReader.ReadString reads a length-prefixed string, so the record's total byte
            // length varies with IRangeString.
            urd.IRangeString = br.ReadString();
            urd.Voltage = br.ReadDouble();
            urd.Current = br.ReadDouble();
            urd.ChargeQ = br.ReadDouble();
            urd.DischargeQ = br.ReadDouble();
            urd.ChargeE = br.ReadDouble();
            urd.DischargeE = br.ReadDouble();
            urd.Auxiliary = br.ReadDouble();
            urd.Temperature = br.ReadDouble();
            urd.Ocp = br.ReadDouble();

            return 0;
        }
    }
}
