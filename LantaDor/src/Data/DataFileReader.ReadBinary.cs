/*
 * Decodes one record at a time from _mainStream into in-memory records. The byte layout is chosen
 * by _dataHeaderBase.Version, except in the readers that hard-code a single struct type. Each
 * reader starts at the stream's current position and, on success, leaves the stream just past the
 * record, so a caller walks a file by calling the same reader repeatedly. Sample records go
 * through ReadBinary, ReadObject or ReadBinary1; ReadBinary1 also scans forward byte by byte past
 * implausible data and logs each skip into _ErrList. The other readers map fixed-size marshalled
 * structs for wdf, SM point-set and wcd row data. Most return integer status codes: 0 for a
 * record, 1 for an EIS record where one is offered, and negative values for end of data or
 * failure.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using CommonLib;

namespace LantaDor.Data
{
    public partial class DataFileReader
    {
        /// <summary>
        /// Reads one sample record and resynchronises past garbage. It tries the record at a
        /// candidate start, and if decoding throws or the plausibility checks fail, moves the start
        /// forward one byte and tries again until a record is accepted, the stream ends, or an I/O
        /// error occurs. Returns 0 on success (clean or recovered), -1 at end of data and -2 on an
        /// I/O error.
        /// </summary>
        public int ReadBinary1(out UnitRawData urd)
        {
            // Candidate start of the record. Each rejected attempt advances it by exactly one
            // byte.
            System.Int64 nPosTemp = _mainStream.Position;
            bool bIsError = false;
            bool isErrorData = false;
            // Starts at -1 because it is incremented at the top of every pass, so the first
            // attempt makes it 0. If three starts are rejected and the fourth is accepted, it ends
            // at 3, which equals the number of bytes skipped.
            int nSkipSize = -1;
            // One instance is reused across all attempts. Each branch rewrites the fields it
            // reads, so values from a rejected attempt are overwritten by the next attempt in the
            // same branch.
            urd = new UnitRawData();
            // The reader is not disposed, because disposing a BinaryReader by default also closes
            // the stream it wraps, and later record reads still need _mainStream.
            System.IO.BinaryReader br = new System.IO.BinaryReader(_mainStream);
            while (true)
            {
                isErrorData = false;
                nSkipSize++;
                // Rewinds to the candidate start on every pass so that bytes consumed by a
                // rejected attempt are read again from the new offset.
                _mainStream.Seek(nPosTemp, System.IO.SeekOrigin.Begin);
                try
                {
                    // Layout: int32 channel, three int64 tick counts, three int32 indices, three
                    // status bytes, int32 range, a length-prefixed string, and five doubles. That
                    // is 87 bytes plus the string; a 3-character ASCII string adds 1 prefix byte
                    // plus 3 bytes, for 91 in total.
                    if (_dataHeaderBase.Version == "1.1.0.0") //구버전
                    {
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
                        urd.IRangeString = br.ReadString();
                        urd.Voltage = br.ReadDouble();
                        urd.Current = br.ReadDouble();
                        urd.Auxiliary = br.ReadDouble();
                        urd.Temperature = br.ReadDouble();
                        urd.Ocp = br.ReadDouble();
                        // Plausibility checks run only once _rdList already holds a record, so the
                        // very first record is accepted unchecked. After that, a record must have
                        // the same channel as Lasturd, a strictly later TestTime, positive
                        // TestTime and CycleTime, indices in 0..999999, Running status, a
                        // CHG/DCHG/REST cell status, IRange in 0..9 and Ocp within ±999.9.
                        if (_rdList.Count > 0)
                        {
                            if (Lasturd.Channel != urd.Channel)
                                isErrorData = true;
                            // Equal times count as not later. For example, a last TestTime of 10 s
                            // and a new TestTime of 10 s rejects the candidate.
                            if (Lasturd.TestTime >= urd.TestTime)
                                isErrorData = true;

                            if (new TimeSpan(0) >= urd.TestTime)
                                isErrorData = true;
                            if (new TimeSpan(0) >= urd.CycleTime)
                                isErrorData = true;

                            // The bounds are inclusive: 999999 passes and 1000000 or -1 fails. The
                            // same applies to TotalStep and CycleIndex.
                            if ((0 > urd.StepIndex) || (999999 < urd.StepIndex))
                                isErrorData = true;
                            if ((0 > urd.TotalStep) || (999999 < urd.TotalStep))
                                isErrorData = true;
                            if ((0 > urd.CycleIndex) || (999999 < urd.CycleIndex))
                                isErrorData = true;

                            // Any record that does not report Running is treated like misaligned
                            // bytes and skipped over by the one-byte scan.
                            if (urd.RunStatus != DataFile.eDevRunStatus.Running)
                                isErrorData = true;
                            if ((urd.CellStatus != DataFile.eCellStatus.CHG
                                && urd.CellStatus != DataFile.eCellStatus.DCHG
                                && urd.CellStatus != DataFile.eCellStatus.REST))
                                isErrorData = true;
                            // IRange 9 passes; IRange 10 fails.
                            if ((0 > urd.IRange) || (9 < urd.IRange))
                                isErrorData = true;                     
                            if ((-999.9 > urd.Ocp) || (999.9 < urd.Ocp))
                                isErrorData = true;
                        }
                        // A rejected candidate flags the call for error logging and retries one
                        // byte later. An accepted candidate leaves the loop with the stream
                        // positioned just after it.
                        if (isErrorData)
                        {
                            bIsError = true;
                            nPosTemp++;
                            continue;
                        }
                        else
                            break;
                    }
                    else if (_dataHeaderBase.Version == "1.2.0.0") //신버전
                    {
                        // Layout: int32 Index and int64 WriteTime in front of the 1.1 fields, four
                        // extra charge/energy doubles, and an 8-byte reserved tail. That is 155
                        // bytes plus the string.
                        urd.Index = br.ReadInt32();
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
                        // The value is discarded; reading it only moves the stream past the 8
                        // reserved bytes so that the next record starts at the right offset.
                        var reservedData = br.ReadInt64();
                        if (_rdList.Count > 0)
                        {
                            // In addition to the 1.1 checks, WriteTime must also strictly
                            // increase.
                            if (Lasturd.WriteTime >= urd.WriteTime)
                                isErrorData = true;
                            if (Lasturd.Channel != urd.Channel)
                                isErrorData = true;
                            if (Lasturd.TestTime >= urd.TestTime)
                                isErrorData = true;

                            if (new TimeSpan(0) >= urd.TestTime)
                                isErrorData = true;
                            if (new TimeSpan(0) >= urd.CycleTime)
                                isErrorData = true;

                            if ((0 > urd.StepIndex) || (999999 < urd.StepIndex))
                                isErrorData = true;
                            if ((0 > urd.TotalStep) || (999999 < urd.TotalStep))
                                isErrorData = true;
                            if ((0 > urd.CycleIndex) || (999999 < urd.CycleIndex))
                                isErrorData = true;

                            if (urd.RunStatus != DataFile.eDevRunStatus.Running)
                                isErrorData = true;
                            if ((urd.CellStatus != DataFile.eCellStatus.CHG
                                && urd.CellStatus != DataFile.eCellStatus.DCHG
                                && urd.CellStatus != DataFile.eCellStatus.REST))
                                isErrorData = true;
                            if ((0 > urd.IRange) || (9 < urd.IRange))
                                isErrorData = true;                     
                            if ((-999.9 > urd.Ocp) || (999.9 < urd.Ocp))
                                isErrorData = true;
                        }
                        if (isErrorData)
                        {
                            bIsError = true;
                            nPosTemp++;
                            continue;
                        }
                        else
                            break;
                    }
                    else if (_dataHeaderBase.Version == "1.3.0.0") //신버전
                    {
                        // Layout: like 1.2 but without Index and without the reserved tail, giving
                        // 143 bytes plus the string.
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
                        if (_rdList.Count > 0)
                        {
                            // These checks use strict comparisons, so a record whose WriteTime or
                            // TestTime equals the last accepted one still passes. The 1.1 and 1.2
                            // branches reject that case.
                            if (Lasturd.WriteTime > urd.WriteTime)
                                isErrorData = true;
                            if (Lasturd.Channel != urd.Channel)
                                isErrorData = true;
                            if (Lasturd.TestTime > urd.TestTime)
                                isErrorData = true;

                            // A zero TestTime or CycleTime passes here; only negative values are
                            // rejected.
                            if (new TimeSpan(0) > urd.TestTime)
                                isErrorData = true;
                            if (new TimeSpan(0) > urd.CycleTime)
                                isErrorData = true;

                            if ((0 > urd.StepIndex) || (999999 < urd.StepIndex))
                                isErrorData = true;
                            if ((0 > urd.TotalStep) || (999999 < urd.TotalStep))
                                isErrorData = true;
                            if ((0 > urd.CycleIndex) || (999999 < urd.CycleIndex))
                                isErrorData = true;

                            if (urd.RunStatus != DataFile.eDevRunStatus.Running)
                                isErrorData = true;
                            if ((urd.CellStatus != DataFile.eCellStatus.CHG
                                && urd.CellStatus != DataFile.eCellStatus.DCHG
                                && urd.CellStatus != DataFile.eCellStatus.REST))
                                isErrorData = true;
                            if ((0 > urd.IRange) || (9 < urd.IRange))
                                isErrorData = true;                     
                            if ((-999.9 > urd.Ocp) || (999.9 < urd.Ocp))
                                isErrorData = true;
                        }
                        if (isErrorData)
                        {
                            bIsError = true;
                            nPosTemp++;
                            continue;
                        }
                        else
                            break;
                    }
                    else if (_dataHeaderBase.Version == "1.4.0.0")
                    {
                        // Layout: an int32 byte count followed by that many Deflate-compressed
                        // bytes, which are decompressed and marshalled into stUnitFileDataOld. No
                        // plausibility checks run, so a decode that succeeds is accepted at once.
                        // Failures in decompression or marshalling fall to the general catch,
                        // which advances one byte.
                        int nSize = br.ReadInt32();
                        byte[] byteArr = new byte[nSize];
                        _mainStream.Read(byteArr, 0, nSize);
                        stUnitFileDataOld sufd;
                        sufd = CoSerialize.ByteArrToStruct<stUnitFileDataOld>(CoCompress.DeflateDeCompress(byteArr));
                        urd.SetData(sufd);
                        break;
                    }
                    else if (_dataHeaderBase.Version == "1.5.0.0")
                    {
                        // Same framing as 1.4, but the payload maps to stUnitFileData and the
                        // matching SetData overload.
                        int nSize = br.ReadInt32();
                        byte[] byteArr = new byte[nSize];
                        _mainStream.Read(byteArr, 0, nSize);
                        stUnitFileData sufd;
                        sufd = CoSerialize.ByteArrToStruct<stUnitFileData>(CoCompress.DeflateDeCompress(byteArr));
                        urd.SetData(sufd);
                        break;
                    }
                    else
                    {
                        // Used for every other version. The record is a fixed block of the
                        // marshalled size of stCoSampleData. A short read returns -1 at once and
                        // writes no _ErrList entry, even if bytes were skipped earlier in this
                        // call.
                        int nSize = Marshal.SizeOf(typeof(stCoSampleData));
                        byte[] dataBytes = new byte[nSize];
                        if (_mainStream.Read(dataBytes, 0, nSize) != nSize)
                        {
                            urd = null;
                            return -1;
                        }
                        stCoSampleData scd = CoSerialize.ByteArrToStruct<stCoSampleData>(dataBytes);
                        urd.Channel = scd.Channel;
                        urd.TestTime = new TimeSpan(scd.TickCount);
                        urd.StepTime = new TimeSpan(scd.StepTickCount);
                        urd.CycleTime = new TimeSpan(scd.CycleTickCount);
                        // StepIndex packs the step number in its low byte and the control type in
                        // the next byte. For example, 0x0203 gives step 3 and CtrlType 2; bits
                        // above the low 16 are dropped.
                        urd.StepIndex = (int)(scd.StepIndex & 0xFF);
                        urd.CtrlType = (eCoCtrlType)(byte)((scd.StepIndex >> 8) & 0xFF);
                        urd.TotalStep = (int)scd.TotalStep;
                        urd.CycleIndex = (int)scd.CycleIndex;
                        urd.RunStatus = scd.RunStatus;
                        urd.RunningStatus = scd.RunningStatus;
                        urd.CellStatus = scd.CellStatus;
                        urd.IRange = scd.IRangeIndex;
                        // The text comes from the header's IRangeString table, indexed by
                        // IRangeIndex. An index outside the table throws, and the general catch
                        // then treats the start as misaligned.
                        urd.IRangeString = this.DataHeaderValues.IRangeString[scd.IRangeIndex];
                        urd.Voltage = scd.Voltage;
                        urd.Current = scd.Current;
                        urd.ChargeQ = scd.ChargeQ;
                        urd.DischargeQ = scd.DischargeQ;
                        urd.ChargeE = scd.ChargeE;
                        urd.DischargeE = scd.DischargeE;
                        // The chained assignment stores AuxVolt both in Auxiliary and in the first
                        // Auxs slot.
                        urd.Auxiliary = urd.Auxs[0] = scd.AuxVolt;
                        urd.Temperature = scd.Temperature;
                        urd.Ocp = scd.OCP;
                        urd.CtrlStatus = scd.CtrlStatus;
                        urd.CtrlValue = scd.CtrlValue;
                        break;
                    }
                }
                catch (System.IO.EndOfStreamException)
                {
                    // A read ran past the end. If the candidate start has reached the stream
                    // length there is nothing left to scan, so the method returns -1. Otherwise
                    // the start advances one byte. For example, 5 trailing bytes that never decode
                    // cost 5 further attempts before -1 is returned.
                    if (nPosTemp >= _mainStream.Length)
                    {
                        urd = null;
                        return -1;
                    }

                    nPosTemp++;
                    bIsError = true;
                    continue;
                }
                catch (System.IO.IOException)
                {
                    // An I/O error ends the scan. The stream is left at the current candidate
                    // start, not at the original position, and -2 is returned.
                    bIsError = true;
                    urd = null;
                    _mainStream.Position = nPosTemp;
                    return -2;
                }
                catch (System.Exception)
                {
                    // Any other decoding exception is treated as misalignment, and the scan moves
                    // one byte forward.
                    nPosTemp++;
                    bIsError = true;
                    continue;
                }
            }
            // Writes one log entry per call in which at least one start was rejected, however many
            // bytes were skipped.
            if (bIsError)
            {
                SMData.UnitErrorLog uel = new SMData.UnitErrorLog();
                // nIndex is 1-based: the first entry gets 1, the second gets 2.
                uel.nIndex = _ErrList.Count + 1;
                // Records the number of samples already in _rdList when the skip happened.
                uel.nErrorPoint = _rdList.Count;
                uel.nSkipBytes = nSkipSize;
                _ErrList.Add(uel);
            }
            // Both clean and recovered reads return 0; only a new _ErrList entry distinguishes
            // them.
            return 0;
        }

        /// <summary>
        /// Reads one sample record in the header's layout with a single attempt, without
        /// plausibility checks or resynchronisation. Returns 0, -1 at end of data (a thrown
        /// end-of-stream or a short block read), -2 on an I/O error and -3 on any other exception,
        /// with urd set to null on every failure.
        /// </summary>
        public int ReadBinary(out UnitRawData urd)
        {
            System.Int64 nPosTemp = _mainStream.Position;            
            urd = new UnitRawData();
            System.IO.BinaryReader br = new System.IO.BinaryReader(_mainStream);
            try
            {
                // Same field order as the 1.1 layout in ReadBinary1.
                if (_dataHeaderBase.Version == "1.1.0.0") //구버전
                {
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
                    urd.IRangeString = br.ReadString();
                    urd.Voltage = br.ReadDouble();
                    urd.Current = br.ReadDouble();
                    urd.Auxiliary = urd.Auxs[0] = br.ReadDouble(); // 1.4 이후와 같이 Auxs[0] 에도
                    urd.Temperature = br.ReadDouble();
                    urd.Ocp = br.ReadDouble();
                }
                else if (_dataHeaderBase.Version == "1.2.0.0") //신버전
                { 
                    urd.Index = br.ReadInt32();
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
                    urd.IRangeString = br.ReadString();
                    urd.Voltage = br.ReadDouble();
                    urd.Current = br.ReadDouble();
                    urd.ChargeQ = br.ReadDouble();
                    urd.DischargeQ = br.ReadDouble();
                    urd.ChargeE = br.ReadDouble();
                    urd.DischargeE = br.ReadDouble();
                    urd.Auxiliary = urd.Auxs[0] = br.ReadDouble(); // 1.4 이후와 같이 Auxs[0] 에도
                    urd.Temperature = br.ReadDouble();
                    urd.Ocp = br.ReadDouble();
                    // Read only to move past the 8 reserved bytes at the end of each 1.2 record.
                    var reservedData = br.ReadInt64();
                }
                else if (_dataHeaderBase.Version == "1.3.0.0")
                {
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
                    urd.IRangeString = br.ReadString();
                    urd.Voltage = br.ReadDouble();
                    urd.Current = br.ReadDouble();
                    urd.ChargeQ = br.ReadDouble();
                    urd.DischargeQ = br.ReadDouble();
                    urd.ChargeE = br.ReadDouble();
                    urd.DischargeE = br.ReadDouble();
                    urd.Auxiliary = urd.Auxs[0] = br.ReadDouble(); // 1.4 이후와 같이 Auxs[0] 에도
                    urd.Temperature = br.ReadDouble();
                    urd.Ocp = br.ReadDouble();
                }
                else if (_dataHeaderBase.Version == "1.4.0.0")
                {
                    // Unlike ReadBinary1, a compressed block shorter than its declared size ends
                    // reading with -1.
                    int nSize = br.ReadInt32();
                    byte[] byteArr = new byte[nSize];
                    if (_mainStream.Read(byteArr, 0, nSize) != nSize)
                    {
                        urd = null;
                        return -1;
                    }
                    stUnitFileDataOld sufd;
                    sufd = CoSerialize.ByteArrToStruct<stUnitFileDataOld>(CoCompress.DeflateDeCompress(byteArr));
                    urd.SetData(sufd);
                }
                else if (_dataHeaderBase.Version == "1.5.0.0")
                {
                    int nSize = br.ReadInt32();
                    byte[] byteArr = new byte[nSize];
                    if (_mainStream.Read(byteArr, 0, nSize) != nSize)
                    {
                        urd = null;
                        return -1;
                    }
                    stUnitFileData sufd;
                    sufd = CoSerialize.ByteArrToStruct<stUnitFileData>(CoCompress.DeflateDeCompress(byteArr));
                    urd.SetData(sufd);
                }
                // Import 도 1.6 과 같이 읽는다 (분기가 없으면 스트림이 그대로라 읽기 루프가 끝나지 않음)
                else if (_dataHeaderBase.Version == "1.6.0.0" || _dataHeaderBase.Version == "Import")
                {
                    // Same fixed stCoSampleData block and field mapping as the fallback branch of
                    // ReadBinary1.
                    int nSize = Marshal.SizeOf(typeof(stCoSampleData));                  
                    byte[] dataBytes = new byte[nSize];
                    if (_mainStream.Read(dataBytes, 0, nSize) != nSize)
                    {
                        urd = null;
                        return -1;
                    }
                    stCoSampleData scd = CoSerialize.ByteArrToStruct<stCoSampleData>(dataBytes);
                    urd.Channel = scd.Channel;
                    urd.TestTime = new TimeSpan(scd.TickCount);
                    urd.StepTime = new TimeSpan(scd.StepTickCount);
                    urd.CycleTime = new TimeSpan(scd.CycleTickCount);
                    // The low byte is the step number and the next byte is the control type, e.g.
                    // 0x0105 gives step 5 and CtrlType 1.
                    urd.StepIndex = (int)(scd.StepIndex & 0xFF);
                    urd.CtrlType = (eCoCtrlType)(byte)((scd.StepIndex >> 8) & 0xFF);
                    urd.TotalStep = (int)scd.TotalStep;
                    urd.CycleIndex = (int)scd.CycleIndex;
                    urd.RunStatus = scd.RunStatus;
                    urd.RunningStatus = scd.RunningStatus;
                    urd.CellStatus = scd.CellStatus;
                    urd.IRange = scd.IRangeIndex;
                    // An IRangeIndex outside the header's table throws and is reported as -3.
                    urd.IRangeString = this.DataHeaderValues.IRangeString[scd.IRangeIndex];
                    urd.Voltage = scd.Voltage;
                    urd.Current = scd.Current;
                    urd.ChargeQ = scd.ChargeQ;
                    urd.DischargeQ = scd.DischargeQ;
                    urd.ChargeE = scd.ChargeE;
                    urd.DischargeE = scd.DischargeE;
                    urd.Auxiliary = urd.Auxs[0] = scd.AuxVolt;
                    urd.Temperature = scd.Temperature;
                    urd.Ocp = scd.OCP;
                    urd.CtrlStatus = scd.CtrlStatus;
                    urd.CtrlValue = scd.CtrlValue;
                }
            }
            catch (System.IO.EndOfStreamException)
            {
                urd = null;
                return -1;
            }
            catch (System.IO.IOException)
            {
                urd = null;
                return -2;
            }
            catch (System.Exception)
            {
                urd = null;
                return -3;
            }
            return 0;
        }

        public int ReadObject(out UnitRawData urd)  //for Object type
        {           
            if(_dataHeaderBase.Version == "1.6.0.0")
            {
                // 1.6 레코드는 직렬화 객체가 아니므로 Read() 는 null (위치는 그대로) 이고, 아래에서 구조체로 읽는다
                stCoSampleData scd = Read() is stCoSampleData o ? o : default(stCoSampleData);

                // The value obtained from Read() is replaced by the struct decoded from these
                // bytes.
                int nSize = Marshal.SizeOf(typeof(stCoSampleData));
                byte[] dataBytes = new byte[nSize];
                if (_mainStream.Read(dataBytes, 0, nSize) != nSize)
                {
                    urd = null;
                    return -1;
                }
                scd = CoSerialize.ByteArrToStruct<stCoSampleData>(dataBytes);

                // The output is created only after a full block is read, so a short read leaves
                // urd null.
                urd = new UnitRawData();
                urd.Channel = scd.Channel;
                urd.TestTime = new TimeSpan(scd.TickCount);
                urd.StepTime = new TimeSpan(scd.StepTickCount);
                urd.CycleTime = new TimeSpan(scd.CycleTickCount);
                urd.StepIndex = (int)(scd.StepIndex & 0xFF);
                urd.CtrlType = (eCoCtrlType)(byte)((scd.StepIndex >> 8) & 0xFF);
                urd.TotalStep = (int)scd.TotalStep;
                urd.CycleIndex = (int)scd.CycleIndex;
                urd.RunStatus = scd.RunStatus;
                urd.RunningStatus = scd.RunningStatus;
                urd.CellStatus = scd.CellStatus;
                urd.IRange = scd.IRangeIndex;
                urd.IRangeString = this.DataHeaderValues.IRangeString[scd.IRangeIndex];
                urd.Voltage = scd.Voltage;
                urd.Current = scd.Current;
                urd.ChargeQ = scd.ChargeQ;
                urd.DischargeQ = scd.DischargeQ;
                urd.ChargeE = scd.ChargeE;
                urd.DischargeE = scd.DischargeE;
                urd.Auxiliary = urd.Auxs[0] = scd.AuxVolt;
                urd.Temperature = scd.Temperature;
                urd.Ocp = scd.OCP;
                urd.CtrlStatus = scd.CtrlStatus;
                urd.CtrlValue = scd.CtrlValue;
            }
            else
            {
                // For other versions the object from Read() is cast to UnitRawData; null means no
                // record is left.
                urd = (UnitRawData)Read();
                if (urd == null)
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// Data Read from wdf file
        /// </summary>
        /// <param name="odata"></param>
        /// <returns></returns>
        public int ReadWdfData(out object odata)
        {
            // Remembered so that I/O and other failures can rewind to the record start, letting
            // the caller retry. The end-of-stream path returns -1 without rewinding.
            System.Int64 nPosTemp = _mainStream.Position;
            odata = null;

            try
            {
                System.IO.BinaryReader br = new System.IO.BinaryReader(_mainStream);
                // Each record is a fixed block the marshalled size of WEM_File_Data.
                int nSize = Marshal.SizeOf(typeof(SMData.WEM_File_Data));
                byte[] dataBytes = br.ReadBytes(nSize);
                // The struct is boxed into odata; callers unbox it as SMData.WEM_File_Data.
                odata = CoSerialize.ByteArrToStruct<SMData.WEM_File_Data>(dataBytes);
            }
            catch (System.IO.EndOfStreamException)
            {
                return -1;
            }
            catch (System.IO.IOException)
            {
                _mainStream.Position = nPosTemp;
                return -2;
            }
            catch (System.Exception)
            {
                _mainStream.Position = nPosTemp;
                return -3;
            }

            return 0;

        }



       //
       // Data Read from wdf file
       //
        public int ReadWdfData(out SMData.UnitWdfDcData usd, out SMData.UnitSMEisData used)
        {
            // Returns 0 with usd for a normal record and 1 with used for an EIS record; the other
            // output stays null. Failures return -1, -2 or -3 with both outputs null, as in the
            // single-output overload.
            System.Int64 nPosTemp = _mainStream.Position;
            usd = null;
            used = null;

            try
            {
                System.IO.BinaryReader br = new System.IO.BinaryReader(_mainStream);
                int nSize = Marshal.SizeOf(typeof(SMData.WEM_File_Data));
                SMData.WEM_File_Data wfd = CoSerialize.ByteArrToStruct<SMData.WEM_File_Data>(br.ReadBytes(nSize));
                // mType selects which payload of mData holds the sample: 0 selects mNormal, and
                // any other value selects mEis.
                SMData.stDefTestData wdf = wfd.mData;

                if (wdf.mType == 0)
                {
                    usd = new SMData.UnitWdfDcData(wdf.mData.mNormal);
                    // Only DC records keep the whole WEM_File_Data in RawData; EIS records keep
                    // just the converted payload.
                    usd.RawData = wfd;
                }
                else
                {
                    used = new SMData.UnitSMEisData(wdf.mData.mEis);
                    return 1;
                }
            }
            catch (System.IO.EndOfStreamException)
            {
                usd = null;
                used = null;
                return -1;
            }
            catch (System.IO.IOException)
            {
                usd = null;
                used = null;
                _mainStream.Position = nPosTemp;
                return -2;
            }
            catch (System.Exception)
            {
                usd = null;
                used = null;
                _mainStream.Position = nPosTemp;
                return -3;
            }

            return 0;
        }

        public int ReadSMData(out UnitBaseData ubd)
        {
            // Position is saved so that -2 and -3 can rewind to the record start; -1 leaves the
            // stream where the read stopped.
            System.Int64 nPosTemp = _mainStream.Position;
            System.IO.BinaryReader br = new System.IO.BinaryReader(_mainStream);
            ubd = null;

            try
            {
                // Version "0" uses stDefTestData0, and "1" and "2" share stDefTestData1. Any other
                // version reads nothing, leaves ubd null and still returns 0, so callers must
                // check ubd as well as the code.
                switch (_dataHeaderBase.Version)
                {
                    case "0":
                        int nSize0 = Marshal.SizeOf(typeof(SMData.stDefTestData0));
                        SMData.stDefTestData0 sdtd0 = CoSerialize.ByteArrToStruct<SMData.stDefTestData0>(br.ReadBytes(nSize0));
                        ubd = new UnitBaseData(sdtd0);
                        break;
                    case "1": case "2":
                        int nSize1 = Marshal.SizeOf(typeof(SMData.stDefTestData1));
                        SMData.stDefTestData1 sdtd1 = CoSerialize.ByteArrToStruct<SMData.stDefTestData1>(br.ReadBytes(nSize1));
                        ubd = new UnitBaseData(sdtd1);
                        break;
                }
            }
            catch (System.IO.EndOfStreamException)
            {
                return -1;
            }
            catch (System.IO.IOException)
            {
                _mainStream.Position = nPosTemp;
                return -2;
            }
            catch (System.Exception)
            {
                _mainStream.Position = nPosTemp;
                return -3;
            }

            return 0;
        }

        //
        // Point Set Test Data Read
        // 
        public int ReadUnitSmData0(out object data)
        {
            // Reads one stDefTestData0 block whatever the header version, boxed into data. The
            // return codes match the other fixed-block readers.
            System.Int64 nPosTemp = _mainStream.Position;
            data = null;
            
            try
            {
                System.IO.BinaryReader br = new System.IO.BinaryReader(_mainStream);
                int nSize = 0;
                byte[] dataBytes = null;

                nSize = Marshal.SizeOf(typeof(SMData.stDefTestData0));
                dataBytes = br.ReadBytes(nSize);
                data = CoSerialize.ByteArrToStruct<SMData.stDefTestData0>(dataBytes);
            }
            catch (System.IO.EndOfStreamException)
            {
                return -1;
            }
            catch (System.IO.IOException)
            {
                _mainStream.Position = nPosTemp;
                return -2;
            }
            catch (System.Exception)
            {
                _mainStream.Position = nPosTemp;                
                return -3;
            }

            return 0;
        }
        public int ReadUnitSmData1(out object data)
        {
            // Same as ReadUnitSmData0 but for the stDefTestData1 layout.
            System.Int64 nPosTemp = _mainStream.Position;            
            data = null;

            try
            {
                System.IO.BinaryReader br = new System.IO.BinaryReader(_mainStream);
                int nSize = 0;
                byte[] dataBytes = null;

                nSize = Marshal.SizeOf(typeof(SMData.stDefTestData1));
                dataBytes = br.ReadBytes(nSize);
                data = CoSerialize.ByteArrToStruct<SMData.stDefTestData1>(dataBytes);
            }
            catch (System.IO.EndOfStreamException)
            {
                return -1;
            }
            catch (System.IO.IOException)
            {
                _mainStream.Position = nPosTemp;
                return -2;
            }
            catch (System.Exception)
            {
                _mainStream.Position = nPosTemp;
                return -3;
            }

            return 0;
        }
        /// <summary>
        /// Reads one SM point-set record in the layout selected by the header version and splits it
        /// by mType into a normal sample (returns 0) or an EIS sample (returns 1). Failures return
        /// -1, -2 or -3 with both outputs null.
        /// </summary>
        public int ReadUnitSmData(out SMData.UnitSMData usd, out SMData.UnitSMEisData used)
        {
            System.Int64 nPosTemp = _mainStream.Position;
            usd = null;
            used = null;

            try
            {
                System.IO.BinaryReader br = new System.IO.BinaryReader(_mainStream);
                int nSize = 0;

                // Inside each case, break leaves the switch and the method returns 0, while EIS
                // records return 1 directly. A version other than "0", "1" or "2" reads nothing
                // and returns 0 with both outputs null.
                switch (_dataHeaderBase.Version)
                {
                    case "0":
                        nSize = Marshal.SizeOf(typeof(SMData.stDefTestData0));
                        SMData.stDefTestData0 sdtd0 = CoSerialize.ByteArrToStruct<SMData.stDefTestData0>(br.ReadBytes(nSize));
                        if (sdtd0.mType == 0)
                        {
                            usd = new SMData.UnitSMData(sdtd0.mData.mNormal);
                            // RawData keeps the source struct so that fields not copied into
                            // UnitSMData remain reachable.
                            usd.RawData = sdtd0;
                            break;
                        }
                        used = new SMData.UnitSMEisData(sdtd0.mData.mEis);
                        return 1;
                    case "1": case "2":
                        nSize = Marshal.SizeOf(typeof(SMData.stDefTestData1));
                        SMData.stDefTestData1 sdtd1 = CoSerialize.ByteArrToStruct<SMData.stDefTestData1>(br.ReadBytes(nSize));
                        if (sdtd1.mType == 0)
                        {
                            usd = new SMData.UnitSMData(sdtd1.mData.mNormal);
                            usd.RawData = sdtd1;
                            break;
                        }
                        used = new SMData.UnitSMEisData(sdtd1.mData.mEis);
                        return 1;
                }
            }
            catch (System.IO.EndOfStreamException)
            {
                usd = null;
                used = null;
                return -1;
            }
            catch (System.IO.IOException)
            {
                usd = null;
                used = null;
                _mainStream.Position = nPosTemp;
                return -2;
            }
            catch (System.Exception)
            {
                usd = null;
                used = null;
                _mainStream.Position = nPosTemp;
                return -3;
            }

            return 0;
        }
        //
        // Ver 170 Point Set Test Data Read
        // 
        public int ReadSMData2(out SMData.UnitSMData2 usd, out SMData.UnitSMEisData used)
        {
            // Reads one fixed stDefTestData2 block whatever the header version. It returns 0 with
            // usd for a normal record and 1 with used for an EIS record, and uses the same
            // negative codes as the other readers.
            System.Int64 nPosTemp = _mainStream.Position;
            usd = null;
            used = null;

            try
            {
                System.IO.BinaryReader br = new System.IO.BinaryReader(_mainStream);
                int nSize = Marshal.SizeOf(typeof(SMData.stDefTestData2));
                SMData.stDefTestData2 sdtd2 = CoSerialize.ByteArrToStruct<SMData.stDefTestData2>(br.ReadBytes(nSize));
                if (sdtd2.mType == 0)
                {
                    usd = new SMData.UnitSMData2(sdtd2.mData.mNormal);
                    usd.RawData = sdtd2;
                }
                else
                {
                    used = new SMData.UnitSMEisData(sdtd2.mData.mEis);
                    return 1;
                }
            }
            catch (System.IO.EndOfStreamException)
            {
                usd = null;
                return -1;
            }
            catch (System.IO.IOException)
            {
                usd = null;
                _mainStream.Position = nPosTemp;
                return -2;
            }
            catch (System.Exception)
            {
                usd = null;
                _mainStream.Position = nPosTemp;
                return -3;
            }
            
            return 0;
        }

        /// <summary>
        /// Reads one wcd grid row. Returns true with a filled row, or false at the end marker or on
        /// failure.
        /// </summary>
        public bool ReadWcdBinary(out GridGenRowData oggrd)
        {
            System.Int64 nPosTemp = _mainStream.Position;
            oggrd = null;
            try
            {
                // The row object exists before any byte is read, so after a failure oggrd may hold
                // a partially filled row.
                oggrd = new GridGenRowData();
                System.IO.BinaryReader br = new System.IO.BinaryReader(_mainStream);

                // A leading boolean marks the end of the rows. When it is true, the method returns
                // false with oggrd.End set and that one byte consumed. A failed read also returns
                // false, but rewinds instead.
                oggrd.End = br.ReadBoolean();
                if (oggrd.End == true)
                    return false;
                // Row layout after the flag: int64 index, tick counts and int32 numbers totalling
                // 40 bytes, nine doubles (72 bytes), a length-prefixed range string and a trailing
                // Rest flag. That is 114 bytes plus the string, counting the leading flag.
                oggrd.Index = br.ReadInt64();
                oggrd.TestTime = new TimeSpan(br.ReadInt64());
                oggrd.CycNo = br.ReadInt32();
                oggrd.CycTime = new TimeSpan(br.ReadInt64());
                oggrd.StepNo = br.ReadInt32();
                oggrd.StepTime = new TimeSpan(br.ReadInt64());
                oggrd.Current = br.ReadDouble();
                oggrd.Voltage = br.ReadDouble();
                oggrd.AuxV1 = br.ReadDouble();
                oggrd.Temp = br.ReadDouble();
                oggrd.Ocp = br.ReadDouble();
                oggrd.Power = br.ReadDouble();
                oggrd.Load = br.ReadDouble();
                oggrd.AccQ = br.ReadDouble();
                oggrd.AbsQ = br.ReadDouble();
                oggrd.IRange = br.ReadString();
                oggrd.Rest = br.ReadBoolean();
            }
            catch (Exception)
            {
                // Rewinds to the row start so that a later call retries the same row rather than
                // starting mid-row.
                _mainStream.Position = nPosTemp;
                return false;
            }

            return true;
        }

    }
}
