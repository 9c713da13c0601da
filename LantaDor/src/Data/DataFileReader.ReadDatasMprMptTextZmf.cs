/*
 * Reads measurement records one at a time from several formats. The formats are binary MPR frames,
 * MPT column logs, Z# text files with a "[Data]" section, comma-separated text outputs, ZMF/BZA
 * binary frames and SM raw data. Each reader fills its out parameters and returns 0 for a consumed
 * record and -1 when nothing could be read; the SM reader also returns -2 for a time step that
 * goes backwards. Cursors live on the class (_mprDataOffset, _mprDataIndex, _mprDataLength,
 * _streamReader, _ZmfFile), so every call continues where the previous one stopped. The ZMF and SM
 * readers also carry running step, cycle and charge totals across calls, so records must be fed in
 * file order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using LantaDor.Data;
using LantaDor.Data.BiologicData;
using LantaDor.Data.BZMData;
using CommonLib;

namespace LantaDor.Data
{
    public partial class DataFileReader
    {
        #region --- Member Variables


        #endregion

        #region --- Private Methods

        /// <summary>
        /// 바이오로직(MPR) 원시 데이터 Frame 한개의 데이터 처리
        /// </summary>
        /// <param name="ourgd"></param>
        /// <param name="ourcd"></param>
        /// <param name="oused"></param>
        /// <returns></returns>
        private int  ReadMprDatas(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd, out SMData.UnitSMEisData oused)
        {
            // Starts as "no frame"; ourgd and ourcd are only ever set to null in this reader, so a
            // successful call yields at most an EIS record in oused.
            int result = -1;
            ourgd = null;
            ourcd = null;
            oused = null;

            // _mprDataLength counts the frames still unread; once it reaches zero the call returns
            // -1 without moving the byte offset.
            if (_mprDataLength > 0)
            {
                // Holds the byte read for column ID 1 so that the bit-field columns (IDs 2, 3, 21,
                // 31, 65) can extract their flags from it; those columns only get meaningful
                // values if the ID 1 column is enumerated before them.
                byte _cBit = 0;
                // 컬럼 수만큼 루프
                foreach (var dc in this._mprColDict.Values)
                {
                    if (dc.ID == 1)     // cycle_mode(조건)
                    {
                        // Example: a byte of 0x2D (0010 1101) gives mode 1 (bits 0-1 = 01),
                        // oldStep 1 (bit 2), Ns 1 (bit 3), overflow 0 (bit 4),
                        // REST/CHARGE/DISCHARGE 1 (bit 5) and EOS 0 (bit 6).
                        _cBit = _mprData[_mprDataOffset];       // 연산에 사용
                        dc.AddDblData((byte)(_cBit & 3));        //i-x11111100, x-00000011
                    }
                    else if (dc.ID == 2)    // oldStep
                    {
                        byte oldStep = (byte)((_cBit >> 2) & 1);     //i-x11111011, x-00000100
                        dc.AddDblData(oldStep);
                    }
                    else if (dc.ID == 3)    // Ns
                    {
                        byte _Ns = (byte)((_cBit >> 3) & 1);     //i-x11110111, x-00001000
                        dc.AddDblData(_Ns);
                    }                    
                    else if (dc.ID == 21)    // 오버플로우(모드 Overflow)
                    {
                        byte _Ovf = (byte)((_cBit >> 4) & 1);    //i-x11101111, x-00010000
                        dc.AddDblData(_Ovf);
                    }
                    else if (dc.ID == 31)    // REST/CHARGE/DISCHARGE
                    {
                        byte _Rcd = (byte)((_cBit >> 5) & 1);    //i-x11011111, x-00100000
                        dc.AddDblData(_Rcd);
                    }
                    else if (dc.ID == 65)   // EOS_reached
                    {
                        byte _Eos = (byte)((_cBit >> 6) & 1);    //i-x10111111, x-01000000
                        dc.AddDblData(_Eos);
                    }
                    else if (dc.ValueType == typeof(float))
                        dc.AddDblData(BitConverter.ToSingle(_mprData, _mprDataOffset));
                    else if (dc.ValueType == typeof(double))
                        dc.AddDblData(BitConverter.ToDouble(_mprData, _mprDataOffset));
                    else if (dc.ValueType == typeof(byte))
                        dc.AddDblData(_mprData[_mprDataOffset]);
                    else if (dc.ValueType == typeof(ushort))
                        dc.AddDblData(BitConverter.ToUInt16(_mprData, _mprDataOffset));
                    else if (dc.ValueType == typeof(uint))
                        dc.AddDblData(BitConverter.ToUInt32(_mprData, _mprDataOffset));

                    // Every column, bit-field ones included, advances the offset by its ValueSize.
                    // The offset persists across calls, so the next call starts at the next frame.
                    _mprDataOffset += dc.ValueSize;
                }

                // make eis data                
                if ( this._mprDevice == 0)   //// SP150
                {
                    // Data[_mprDataIndex] picks this frame's value because each column gains one
                    // entry per frame. The list index therefore tracks the frame count.
                    oused = new SMData.UnitSMEisData(_mprDataIndex,
                     (double)this._mprColDict["Time(s)"].Data[_mprDataIndex],
                     (double)this._mprColDict["Frequency(Hz)"].Data[_mprDataIndex],
                     (double)this._mprColDict["Real Z(Ohm)"].Data[_mprDataIndex],
                     (double)this._mprColDict["-Imag Z(ohm)"].Data[_mprDataIndex] * (-1),
                     (double)this._mprColDict["|Z|(ohm)"].Data[_mprDataIndex],
                     (double)this._mprColDict["Phase(deg)"].Data[_mprDataIndex],
                     (double)this._mprColDict["Idc(mA)"].Data[_mprDataIndex] / 1000,
                     (double)this._mprColDict["Vdc(V)"].Data[_mprDataIndex],
                     0  // Temp 없음
                     );
                }
                else if ( this._mprDevice == 1)     // MPG2
                {
                    // Ns(ctrl_type) : 0(CV), 1(CC), 2(OCV), 3(OVC), 8(EIS_PEIS), 9(GEIS_EXPLR)
                    int _Ns = (int)(double)this._mprColDict["Ns"].Data[_mprDataIndex];
                    // Ns indexes _mprCtrlTypeList, and a record is built only when that entry is
                    // 8. For any other control type oused stays null, yet the call still returns
                    // 0, so callers get success without an EIS record.
                    if (_Ns < this._mprCtrlTypeList.Count && this._mprCtrlTypeList[_Ns] == 8)
                    {
                        // Magnitude and phase in degrees are turned into rectangular parts; for
                        // example |Z| = 2 at 60° gives Zre = 2·cos 60° = 1.0 and Zim = 2·sin 60° ≈
                        // 1.732. Math.Abs makes a negative magnitude give the same parts as a
                        // positive one.
                        double _Z = (double)this._mprColDict["|Z|(ohm)"].Data[_mprDataIndex];
                        double _P = (double)this._mprColDict["Phase(deg)"].Data[_mprDataIndex];
                        double _Zre = Math.Abs(_Z) * Math.Cos(_P * Math.PI / 180);
                        double _Zim = Math.Abs(_Z) * Math.Sin(_P * Math.PI / 180);
                        oused = new SMData.UnitSMEisData(_mprDataIndex, _Ns,
                          (double)this._mprColDict["Time(s)"].Data[_mprDataIndex],
                          (double)this._mprColDict["Frequency(Hz)"].Data[_mprDataIndex],
                          _Zre, _Zim, _Z, _P,
                          (double)this._mprColDict["I/mA"].Data[_mprDataIndex] / 1000,
                          (double)this._mprColDict["Ewe/V"].Data[_mprDataIndex], 0  // Temp 없음
                          );
                    }
                }

                // The frame is consumed only here, after both the decoding and the EIS step, so
                // the remaining count and the frame index move together.
                _mprDataLength--;
                _mprDataIndex++;
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// EIS 원시 데이터 Log 1줄 처리
        /// </summary>
        /// <remarks>
        /// Idc(mA) - Power Supply 전류(사용하지 않음?)
        /// Vdc(V) - Power Supply 전압(사용하지 않음?)
        /// </remarks>
        /// <param name="ourgd"></param>
        /// <param name="ourcd"></param>
        /// <param name="oused"></param>
        /// <returns></returns>
        private int ReadMptDatas(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd, out SMData.UnitSMEisData oused)
        {
            // Unlike the MPR reader, this one reads nothing from a stream. It walks rows of column
            // lists that were already filled, using _mprDataIndex as the row cursor.
            int result = -1;
            ourgd = null;
            ourcd = null;
            oused = null;

            if (this._mprDevice == 0)   // SP150
            {
                // The end is decided by the length of the Time(s) column alone, so the other
                // columns read below are indexed at the same row and need at least that many
                // entries.
                if (this._mprDataIndex < this._mprColDict["Time(s)"].Data.Count)
                {
                    oused = new SMData.UnitSMEisData(this._mprDataIndex,
                      (double)this._mprColDict["Time(s)"].Data[this._mprDataIndex],
                      (double)this._mprColDict["Frequency(Hz)"].Data[this._mprDataIndex],
                      (double)this._mprColDict["Real Z(Ohm)"].Data[this._mprDataIndex],
                      (double)this._mprColDict["-Imag Z(ohm)"].Data[this._mprDataIndex] * (-1),
                      (double)this._mprColDict["|Z|(ohm)"].Data[this._mprDataIndex],
                      (double)this._mprColDict["Phase(deg)"].Data[this._mprDataIndex],
                      (double)this._mprColDict["Idc(mA)"].Data[this._mprDataIndex] / 1000,
                      (double)this._mprColDict["Vdc(V)"].Data[this._mprDataIndex],
                      0  // Temp 없음
                      );
                    // In this branch the row index advances only when a record was produced. The
                    // MPG2 branch below advances it on every call.
                    this._mprDataIndex++;

                    result = 0;
                }
                else
                    result = -1;
            }
            else if (this._mprDevice == 1)  // MPG2
            {
                /// DC 부하만 장비에 인가되도록 개조해서 AC측정 데이터는 기록되지만 실제 시험한 설정정보는 없음.
                /// 개조된 전압부하장비로 시험한 파일 열 때 오류 방지처리

                if (this._mprDataIndex < this._mprColDict["Ns"].Data.Count)
                {
                    // The row's Ns value selects an entry of _mptCtrlTypeList. Only rows whose
                    // control-type name contains "EIS" produce a record; other rows still return 0
                    // with oused null, so a caller can skip them and keep reading.
                    int _Ns = (int)(double)this._mprColDict["Ns"].Data[this._mprDataIndex];

                    if (_Ns < this._mptCtrlTypeList.Count && this._mptCtrlTypeList[_Ns].Contains("EIS"))
                    {
                        // Same magnitude-and-phase conversion as in the MPR reader: |Z| = 2 at 60°
                        // gives Zre 1.0 and Zim ≈ 1.732.
                        double _Z = (double)this._mprColDict["|Z|(ohm)"].Data[this._mprDataIndex];
                        double _P = (double)this._mprColDict["Phase(deg)"].Data[this._mprDataIndex];
                        double _Zre = Math.Abs(_Z) * Math.Cos(_P * Math.PI / 180);
                        double _Zim = Math.Abs(_Z) * Math.Sin(_P * Math.PI / 180);
                        oused = new SMData.UnitSMEisData(this._mprDataIndex, _Ns,
                          (double)this._mprColDict["Time(s)"].Data[this._mprDataIndex],
                          (double)this._mprColDict["Frequency(Hz)"].Data[this._mprDataIndex],
                          _Zre, _Zim,
                          _Z, _P,
                          (double)this._mprColDict["I/mA"].Data[this._mprDataIndex] / 1000,
                          (double)this._mprColDict["Ewe/V"].Data[this._mprDataIndex],
                          0  // Temp 없음
                          );
                    }
                    // Success is reported for every row inside the column, whether or not an EIS
                    // record was built.
                    result = 0;
                }
                else
                {
                    result = -1;  // file end
                }
                // The index also increases past the end, so repeated calls after the last row keep
                // returning -1.
                this._mprDataIndex++;
            }

            return result;
        }

        /// <summary>
        /// Z# 원시 데이터 파일에서 EIS 데이터 처리
        /// </summary>
        /// <remarks>
        /// G 1 2447 73.4033277809667 292.553497916462 G -1272.67875771299 992.863269088452 1610.78773468293 142.168840331219 296.994953249329 2465
        /// G 1 2447 -1272.67875771299  992.863269088452(EIS) 주파수 없음. ERROR발생함.
        /// Type : G/C(G), DC데이터의 경우 C(탭+ 스페이스가 2개)
        /// CycleNo : 사이클번호 1
        /// StepNo : Step번호 2447
        /// TestTime : TestTime 및 Time 73.4033277809667
        /// Freq : Frequency 292.553497916462
        /// Zre : Real Z -1272.67875771299
        /// Zimg : -Imag Z 992.863269088452
        /// Zmag : (Real Z^2) + (Imag Z ^2) 1610.78773468293
        /// Zphase : Phase ( (Zre > 0 && Zimg >= 0 ? Math.Atan(Zimg / Zre) : Zre < 0 && Zimg>=0 ? (Math.PI) - Math.Atan(Math.Abs(Zimg / Zre)) : 142.168840331219
        /// ,Zre< 0 && Zimg < 0 ? (Math.PI) + Math.Atan(Math.Abs(Zimg/Zre)) :Math.PI * 2 - Math.Atan(Math.Abs(Zimg/Zre))) * (180/Math.PI))
        /// 
        /// Idc : Power Supply 전압
        /// Vdc : PGMS 전압
        /// </remarks>
        /// <param name="ourgd"></param>
        /// <param name="ourcd"></param>
        /// <param name="oused"></param>
        /// <param name="ozsd"></param>
        /// <returns></returns>
        private int ReadZSharpDatas(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd, out SMData.UnitSMEisData oused, out ZSharpData ozsd)
        {
            // Works in two phases selected by _FindZSharpData. Until the first data row is found,
            // lines are collected into _ZSharpHeader; after that, each call parses exactly one
            // line.
            int result = -1;
            ourgd = null;
            ourcd = null;
            oused = null;
            ozsd = null;

            char _cDelimiter = '\t';

            if (this._FindZSharpData == true)   // EIS Data 시작
            {
                // At end of stream the result stays -1. A line that ZSharpData does not accept as
                // data also returns -1, the same code as end of stream.
                if (this._streamReader.EndOfStream == false)
                {
                    ZSharpData _zsd = new ZSharpData(this._streamReader.ReadLine());
                    if (_zsd.IsData == true)
                    {
                        // The parsed line is handed back through ozsd for both row types, so the
                        // caller sees raw fields even for DC rows.
                        ozsd = _zsd;   // 최근 Data값 전달
                        // Rows with Type true (G rows in the remarks) keep the point number from
                        // the line. DC rows get a sequential number from _zsharpDataIndex,
                        // pre-incremented so that numbering continues one past the counter's
                        // current value.
                        if (_zsd.Type == true)   // GEIS DATA
                        {
                            oused = new SMData.UnitSMEisData(_zsd.Point, _zsd.Time, _zsd.Freq, _zsd.Zre, _zsd.Zimg, _zsd.Zmag, _zsd.Zphase, _zsd.Idc, _zsd.Vdc, _zsd.Temp);
                        }
                        else    // DC
                        {
                            oused = new SMData.UnitSMEisData(++this._zsharpDataIndex, _zsd.Freq, _zsd.Zre, _zsd.Zimg);
                        }
                        result = 0;
                    }
                }
            }
            else    // EIS Data 시작 찾음
            {
                // Scans for the data section, storing every line read in _ZSharpHeader, including
                // "[Data]" itself and the line that follows it.
                while (this._streamReader.EndOfStream == false)
                {
                    string _s = this._streamReader.ReadLine();

                    this._ZSharpHeader.Add(_s);

                    if (_s == "[Data]")
                    {
                        _s = this._streamReader.ReadLine();
                        // If the stream ends right after "[Data]", the loop stops with
                        // _FindZSharpData still false and the call returns -1.
                        if (_s == null) break;
                        this._ZSharpHeader.Add(_s);
                        if (_s.Split(_cDelimiter).Length < 3 && _s.Split(',').Length >= 3)
                        {
                            _cDelimiter = ',';
                        }
                        // A null at end of stream becomes an empty string, so ZSharpData always
                        // gets a string. If that line is not data, the loop keeps scanning for
                        // another "[Data]" line.
                        _s = this._streamReader.ReadLine() ?? string.Empty;
                        ZSharpData _zsd = new ZSharpData(_s);
                        if (_zsd.IsData == true)
                        {
                            ozsd = _zsd;        // 최근 Data값 전달
                            if (_zsd.Type == true)   // GEIS DATA
                            {
                                oused = new SMData.UnitSMEisData(_zsd.Point, _zsd.Time, _zsd.Freq, _zsd.Zre, _zsd.Zimg, _zsd.Zmag, _zsd.Zphase, _zsd.Idc, _zsd.Vdc, _zsd.Temp);
                            }
                            else    // DC
                            {
                                oused = new SMData.UnitSMEisData(++this._zsharpDataIndex, _zsd.Freq, _zsd.Zre, _zsd.Zimg);
                            }
                            result = 0;
                            // The flag is set only once a first data row has been parsed, so later
                            // calls skip the header scan and read one line each.
                            this._FindZSharpData = true;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        //출력파일(Txt) Type별 처리
        private int ReadTextDatas(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd, out SMData.UnitSMEisData oused)
        {
            // Reads one comma-separated line per call; _textfiletype picks the field layout, and
            // an unrecognised type leaves the result at -1.
            int result = -1;
            ourgd = null;
            ourcd = null;
            oused = null;

            int ctr_type = 0;
            double cycle_time = 0;
            double cur = 0;
            double volt = 0;
            double aux = 0;
            double pwr = 0;

            int oldStep;
            double testtime;
            double time;
            int Ns;
            double oldCycle;
            int NcCycle;
            double EC_num;
            double ecStepTime;
            double StepTime;
            double previousV;
            double Cap;
            double Pw;
            double Energy;
            double Ecell_V;
            double PWinPower;

            double freq=0;
            double Zre=0;
            double Zimg=0;
            double Zmag=0;
            double Zphase=0;
            string Device="";

            // Because EndOfStream is false, ReadLine returns a line here, so the Trim below has a
            // string to work on.
            if (this._streamReader.EndOfStream == false)
            {
                    // The line is split on commas only. Numbers are read with '.' decimals,
                    // whatever the current culture.
                    string _s = this._streamReader.ReadLine().Trim();
                    string[] st = _s.Split(',');

                    switch(_textfiletype)
                    {
                        // Layouts 0 and 1 share the same parsing: the line needs at least 22
                        // fields, and any fields past index 21 are ignored.
                        case 0: // CMX(Txt)
                        case 1: // ZMT
                            if (st != null && st.Length > 21)
                            {
                                // A line of fewer than 22 fields, or any field that fails to
                                // parse, rejects the whole line with -1. A
                                // header or blank line therefore returns the same code as end of
                                // stream.
                                if (!int.TryParse(st[0].Trim(), out ctr_type))
                                {
                                    return result;
                                }

                                if (!double.TryParse(st[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out cycle_time))
                                {
                                    return result;
                                }

                                if (!int.TryParse(st[2].Trim(), out oldStep))
                                {
                                    return result;
                                }

                                if (!double.TryParse(st[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out testtime))
                                {
                                    return result;
                                }

                                if (!int.TryParse(st[4].Trim(), out Ns))
                                {
                                    return result;
                                }

                                if (!double.TryParse(st[5].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out time))
                                {
                                    return result;
                                }

                                if (!int.TryParse(st[6].Trim(), out NcCycle))
                                {
                                    return result;
                                }

                                if (!double.TryParse(st[7].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out oldCycle))
                                {
                                    return result;
                                }

                                if (!double.TryParse(st[8].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out cur ))
                                {
                                    return result;
                                }

                                if (!double.TryParse(st[9].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out volt))
                                {
                                    return result;
                                }

                                if (!double.TryParse(st[10].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out aux ))
                                {
                                    return result;
                                }

                                if (!double.TryParse(st[11].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out PWinPower ))
                                {
                                    return result;
                                }

                                if (!double.TryParse(st[12].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out pwr ))
                                {
                                    return result;
                                }
                                // Field 14 (previousV) is parsed before field 13 (Cap). The order
                                // only decides which bad field triggers the early return; the
                                // outcome is -1 either way.
                                if (!double.TryParse(st[14].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out previousV ))
                                {
                                    return result;
                                }
                                if (!double.TryParse(st[13].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Cap ))
                                {
                                    return result;
                                }
                                if (!double.TryParse(st[15].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Pw))
                                {
                                    return result;
                                }
                                if (!double.TryParse(st[16].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Energy ))
                                {
                                    return result;
                                }
                                if (!double.TryParse(st[17].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out EC_num))
                                {
                                    return result;
                                }
                                if (!double.TryParse(st[18].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out ecStepTime))
                                {
                                    return result;
                                }
                                if (!double.TryParse(st[19].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out StepTime))
                                {
                                    return result;
                                }
                                if (!double.TryParse(st[20].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Ecell_V))
                                {
                                    return result;
                                }
                                // Field 21 is taken as text without any check, so even an empty
                                // device name is accepted.
                                Device = st[21].Trim();

                                // Step, Ns and cycle counts are decreased by one, so a step of 3
                                // in the file becomes 2 in the record. Energy (field 16) is passed
                                // ahead of Pw (field 15) in this argument list.
                                oused = new SMData.UnitSMEisData(ctr_type, cycle_time, oldStep - 1, testtime, Ns - 1, time, NcCycle - 1, oldCycle, cur, volt, aux, PWinPower, pwr, previousV, Cap, Energy, Pw, ecStepTime, StepTime, Ecell_V, EC_num, Device);
                                result = 0;
                            }
                            break;
                        case 2: // ZSP
                            // A ZSP line must have exactly 11 fields; indices 0 to 9 are parsed
                            // and index 10 is never read.
                            if (st != null && st.Length == 11)
                            {
                                if (!int.TryParse(st[0].Trim(), out ctr_type))
                                {
                                    return result;
                                }

                                if (!double.TryParse(st[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out cycle_time))
                                {
                                    return result;
                                }

                                if (!double.TryParse(st[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out freq))
                                {
                                    return result;
                                }

                                if (!double.TryParse(st[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Zre))
                                {
                                    return result;
                                }
                                if (!double.TryParse(st[4].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Zimg ))
                                {
                                    return result;
                                }

                                if (!double.TryParse(st[5].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Zmag ))
                                {
                                    return result;
                                }

                                if (!double.TryParse(st[6].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Zphase ))
                                {
                                    return result;
                                }
                                if (!double.TryParse(st[7].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out cur))
                                {
                                    return result;
                                }
                                if (!double.TryParse(st[8].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out volt))
                                {
                                    return result;
                                }

                                if (!double.TryParse(st[9].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out aux )) // Temperature
                                {
                                    return result;
                                }

                                // Only this layout's ten values reach the record; the cycle and
                                // step fields used by the CMX/ZMT layout are not part of this
                                // constructor call.
                                oused = new SMData.UnitSMEisData(ctr_type, cycle_time, freq, Zre, Zimg, Zmag, Zphase, cur, volt, aux);
                                result = 0;


                            }
                            break;


                    
                    }
            }
            return result;
        }

        /// <summary>
        /// ZMF(BZM) TOP 1 Frame 데이터 처리
        /// </summary>
        /// <returns></returns>
        private int  ReadZmfDatas()
        {
            // Reads one frame from _ZmfFile and appends it to _rdList wrapped in ZmfData. It
            // returns -1 when the read fails and changes no running totals.
            int result = -1;
            bool _bSts = false;
            stDefBzaTestData _bza = new stDefBzaTestData(0);
            // Versions are matched as exact strings; any other version string, including an
            // unknown one, is read with the current stDefBzaTestData layout.
            if (this._ZmfFile.version == "1.0.0.0" ||
                this._ZmfFile.version == "1.1.0.0" )
            {
                stDefBzaTestData20 _bzaa = new stDefBzaTestData20(0);
                if (this._ZmfFile.read(ref _bzaa) == true)
                {
                    _bSts = true;
                    // Copies the older frame's fields into the current structure. Fields outside
                    // this list, such as vdcrng, mdata and the auxiliary values, keep whatever the
                    // (0) constructor set.
                    _bza.mType = _bzaa.mType;
                    _bza.TestTime = _bzaa.TestTime;
                    _bza.nCycle = _bzaa.nCycle;
                    _bza.CycleTime = _bzaa.CycleTime;
                    _bza.nTaskNo = _bzaa.nTaskNo;
                    _bza.TaskTime = _bzaa.TaskTime;
                    _bza.iacrng = _bzaa.iacrng;
                    _bza.fFreq = _bzaa.fFreq;
                    _bza.real= _bzaa.real;
                    _bza.img = _bzaa.img;
                    _bza.Idc = _bzaa.Idc;
                    _bza.Vdc = _bzaa.Vdc;
                    _bza.Veoc = _bzaa.Veoc;
                    _bza.Temperature = _bzaa.Temperature;
                    // 1.0.0.0 에는 Aux가 없음
                }
            }
            else
                _bSts = this._ZmfFile.read(ref _bza);
            if (_bSts)
            {
                // The list entry is built from the copied or directly read structure, so old and
                // new versions end up stored in the same form.
                this._rdList.Add(new UnitRawDataBase(true, new ZmfData(_bza)));
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// ZMF(BZM) TOP 1 Frame 데이터에서 Eis 데이터 변환
        /// </summary>
        /// <param name="ourgd"></param>
        /// <param name="ourcd"></param>
        /// <param name="oused"></param>
        /// <returns></returns>
        private int  ReadZmfDatas(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd, out SMData.UnitSMEisData oused)
        {
            // Like the method above, but instead of storing the frame it turns it into an EIS
            // record and a general report row. Along the way it updates step, cycle and charge
            // totals that persist between calls.
            int result = -1;
            bool _bSts = false;
            ourgd = null;
            ourcd = null;
            oused = null;
            stDefBzaTestData _bza = new stDefBzaTestData(0);

            // Zmf File Version 체크
            if (this._ZmfFile.version == "1.0.0.0" ||
                this._ZmfFile.version == "1.1.0.0" )
            {
                stDefBzaTestData20 _bzaa = new stDefBzaTestData20(0);
                if (this._ZmfFile.read(ref _bzaa) == true)
                {                    
                    _bSts = true;
                    _bza.mType = _bzaa.mType;
                    _bza.TestTime = _bzaa.TestTime;
                    _bza.nCycle = _bzaa.nCycle;
                    _bza.CycleTime = _bzaa.CycleTime;
                    _bza.nTaskNo = _bzaa.nTaskNo;
                    _bza.TaskTime = _bzaa.TaskTime;
                    _bza.iacrng = _bzaa.iacrng;
                    _bza.fFreq = _bzaa.fFreq;
                    _bza.real = _bzaa.real;
                    _bza.img = _bzaa.img;
                    _bza.Idc = _bzaa.Idc;
                    _bza.Vdc = _bzaa.Vdc;
                    _bza.Veoc = _bzaa.Veoc;
                    _bza.Temperature = _bzaa.Temperature;
                    // 1.0.0.0 에는 Aux가 없음
                }
            }
            else

                _bSts = this._ZmfFile.read(ref _bza);

            if (_bSts)
            {
                // The EIS record's StepNo, CycleNo, Vdc, Idc and CycleTime drive the running
                // totals below.
                oused = new SMData.UnitSMEisData(_bza);

                // On a new step number, the step clock and step charge are reset, TotalStep is
                // counted and the step's first voltage is kept. If the previous frame's current
                // was zero, that voltage is also stored as _Ocp; _PrevCurr is read before it is
                // updated for this frame.
                if (this._StepNo != oused.StepNo)
                {
                    this._StepNo = oused.StepNo;
                    this._StepTime = 0;
                    this._TotalStep++;
                    this._PrevVolt = oused.Vdc;
                    if (this._PrevCurr == 0)
                    {
                        this._Ocp = this._PrevVolt;
                    }
                    this._FirstStepV = oused.Vdc;
                    this._ChangeStep = true;
                    this._prevStepQP = 0;
                    this._prevStepQM = 0;
                }

                // On a new cycle, the cycle charge totals are cleared, _PrevCurr is set to this
                // frame's current and the cycle clock to zero. The first frame of a cycle is
                // therefore integrated at its own current over its whole CycleTime.
                if (this._PrevCycNo != oused.CycleNo)
                {
                    this._prevChgQ = 0;
                    this._prevDchgQ = 0;
                    this._PrevAccAbsQ = 0;
                    this._prevAbsQ = 0;
                    this._PrevCurr = oused.Idc;
                    this._PrevCycTime = new TimeSpan(0);
                    this._PrevCycNo = oused.CycleNo;
                    this._prevStepQP = 0;
                    this._prevStepQM = 0;
                }
                // Trapezoid integration of current over time. For example, a previous current of
                // 1.0 and a present one of 3.0 over 0 → 1800 s gives (1.0 + 3.0)/2 × 0.5 h = 1.0
                // current-hours.
                double _dQstep = ((this._PrevCurr + oused.Idc) / 2) * (oused.CycleTime - this._PrevCycTime).TotalHours;
                // Both running sums take the absolute step value, so charge and discharge add up
                // alike; _prevStepQM is cleared on every step or cycle change.
                this._PrevAccAbsQ += Math.Abs(_dQstep);
                this._prevStepQM += Math.Abs(_dQstep);
                oused.AbsQ = Math.Abs(this._PrevAccAbsQ);


                // Saved after the integration above, so the next frame's trapezoid starts from
                // this frame's current and time.
                this._PrevCurr = oused.Idc;
                this._PrevCycTime = oused.CycleTime;

                ourgd = new UnitReportGeneralData();
                ourgd.FileNo = 0;
                // Seconds stored as double are converted to ticks, so 1.5 s becomes 15,000,000
                // ticks; the long cast drops anything finer than one tick.
                ourgd.TestTime = TimeSpan.FromTicks((long)(_bza.TestTime * TimeSpan.TicksPerSecond));
                ourgd.CycleNo = _bza.nCycle;
                ourgd.CycleTime = TimeSpan.FromTicks((long)(_bza.CycleTime * TimeSpan.TicksPerSecond));
                ourgd.StepNo = _bza.nTaskNo;
                ourgd.TotalStep = this._TotalStep;
                ourgd.StepTime = TimeSpan.FromTicks((long)(_bza.TaskTime * TimeSpan.TicksPerSecond));
                ourgd.Current = _bza.Idc;
                ourgd.Voltage = _bza.Vdc;
                ourgd.Auxiliary = 0;
                // Flattens three groups of four channel voltages in group-major order, so group g,
                // channel c lands at index g·4 + c (group 2, channel 1 → index 9, labelled 10).
                ourgd.Auxs = new double[] {
                    _bza.mdata[0].mdata[0].Vdc,        //  1
                    _bza.mdata[0].mdata[1].Vdc,        //  2
                    _bza.mdata[0].mdata[2].Vdc,        //  3
                    _bza.mdata[0].mdata[3].Vdc,        //  4
                    _bza.mdata[1].mdata[0].Vdc,        //  5
                    _bza.mdata[1].mdata[1].Vdc,        //  6
                    _bza.mdata[1].mdata[2].Vdc,        //  7
                    _bza.mdata[1].mdata[3].Vdc,        //  8
                    _bza.mdata[2].mdata[0].Vdc,        //  9
                    _bza.mdata[2].mdata[1].Vdc,        // 10
                    _bza.mdata[2].mdata[2].Vdc,        // 11
                    _bza.mdata[2].mdata[3].Vdc         // 12
                };
                ourgd.Temperature = _bza.Temperature;

                ourgd.Ocp = _bza.Veoc;
                // Two ranges, each with three decimals, are joined by a bar; for example iacrng
                // 0.1 and vdcrng 5 give "0.100|5.000" under a culture that uses '.' as the decimal
                // mark.
                ourgd.Range = string.Format("{0:F3}|{1:F3}", _bza.iacrng, _bza.vdcrng);
                ourgd.Rest = _bza.Idc == 0 ? true : false;

                double _dPower = ourgd.Voltage * ourgd.Current;
                // Load is voltage divided by current and falls back to 0 at zero current instead
                // of dividing by zero.
                double _dLoad = ourgd.Current != 0 ? ourgd.Voltage / ourgd.Current : 0;
                
                ourgd.Power = _dPower;
                ourgd.Load = _dLoad;
                // ChgQ grows by the signed trapezoid value only while the present current is
                // positive, and DchgQ by its absolute value only while it is negative. At zero
                // current both keep their previous totals.
                ourgd.ChgQ = ourgd.Current > 0 ? this._prevChgQ + _dQstep : this._prevChgQ;
                ourgd.DchgQ = ourgd.Current < 0 ? this._prevDchgQ + Math.Abs(_dQstep) : this._prevDchgQ;

                // AbsQ is derived from the present current together with both running totals, and
                // StepAbsQ reports the absolute charge gathered since the last step or cycle
                // change.
                ourgd.AbsQ = CalcAbsQ(ourgd.Current, ourgd.ChgQ, ourgd.DchgQ);
                ourgd.StepAbsQ = this._prevStepQM;
                this._prevChgQ = ourgd.ChgQ;
                this._prevDchgQ = ourgd.DchgQ;
                this._prevAbsQ = ourgd.AbsQ;
                // The unit conversion runs after the totals have been stored in the _prev fields,
                // so the carried state stays in the unconverted units.
                if (this._UnitC)
                {
                    ourgd.ConvertUnitC();
                }

                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Reads one frame in the current layout without the version check or any running totals,
        /// returning only the EIS record.
        /// </summary>
        private int  ReadBzaDatasII(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd, out SMData.UnitSMEisData oused)
        {
            int result = -1;
            ourgd = null;
            ourcd = null;
            oused = null;
            stDefBzaTestData _bza = new stDefBzaTestData(0);
            if (this._ZmfFile.read(ref _bza) == true)
            {
                oused = new SMData.UnitSMEisData(_bza);
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// SM 원시 데이터 1개 읽어서 목록에 추가
        /// </summary>
        /// <returns></returns>
        private int ReadSmDatas0()
        {
            // Any exception is caught and turned into -1, so a read error looks the same to the
            // caller as the end of data; on success the raw object is appended to _rdList.
            try
            {
                object _data;
                if (ReadUnitSmData0(out _data) < 0)
                {
                    return -1;
                }
                this._rdList.Add(new UnitRawDataBase(true, _data));
            }
            catch (Exception)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// SM 원시 데이터 1개 읽어서 목록에 추가
        /// </summary>
        /// <returns></returns>
        private int ReadSmDatas1()
        {
            // Same pattern as ReadSmDatas0, but reading through ReadUnitSmData1; an exception and
            // end of data both give -1.
            try
            {
                object _data;
                if (ReadUnitSmData1(out _data) < 0)
                {
                    return -1;
                }
                this._rdList.Add(new UnitRawDataBase(true, _data));
            }
            catch (Exception)
            {
                return -1;
            }
            return 0;
        }

        private int ReadUnitBaseData()
        {
            switch (this._FileType)
            {
                case eFileType.SDO:
                    break;
                case eFileType.SDE:
                    break;
                case eFileType.SEO:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// SM 원시 데이터 1개 처리 (General / Cycle / Eis 데이터)
        /// </summary>
        /// <param name="ourgd"></param>
        /// <param name="ourcd"></param>
        /// <param name="oused"></param>
        /// <param name="timeCorrection"></param>
        /// <returns></returns>
        private int ReadSmDatas0(out UnitReportGeneralData ourgd, out UnitReportCycleData ourcd, out SMData.UnitSMEisData oused, bool timeCorrection = true)
        {
            // Returns -1 at end of data or on an exception, 0 for a processed record or one
            // without SM data, and -2 when time correction rejects a record.
            ourgd = null;
            ourcd = null;
            oused = null;

            try
            {
                SMData.UnitSMData _smd;
                // At end of data, a cycle that still has records is summarised into ourcd, so
                // callers should check ourcd even when -1 comes back.
                if (ReadUnitSmData(out _smd, out oused) < 0)
                {
                    if (this._CycDataCnt > 0)
                    {
                        ourcd = SetWrdCycleData();
                    }
                    return -1;
                }

                // No SM record was produced; the call succeeds with ourgd null, while oused keeps
                // whatever ReadUnitSmData gave.
                if (_smd == null)
                {
                    return 0;
                }

                // 시간이 역행한 데이터
                if (timeCorrection && this._PrevTestTime >= _smd.TestTime)
                {
                    return -2;
                }

                // _FirstStepData is set true only further down in this call and cleared again near
                // its end, so on the normal path _PrevTestTime follows every accepted record.
                if (this._FirstStepData == false)
                {
                    this._PrevTestTime = _smd.TestTime;
                }

                if (this._StepNo != _smd.nTaskNo)
                {
                    this._FirstStepData = true;
                    this._StepNo = _smd.nTaskNo;
                    this._prevStepQP = 0;
                    this._prevStepQM = 0;
                }

                // A step is counted on the first record (_PrevTotalStep below zero) or whenever
                // step time goes backwards, even if the step number stays the same. For example,
                // TaskTime 120 s followed by 0.5 s starts a new counted step.
                if (this._PrevTotalStep < 0 || this._PrevStepTime > _smd.TaskTime)
                {
                    this._FirstStepV = _smd.voltage;
                    this._PrevTotalStep++;
                }
                this._PrevStepTime = _smd.TaskTime;

                // Cycle 변경
                if (this._PrevCycNo != _smd.nCycle)
                {
                    // The finished cycle is summarised before its counters are reset, because
                    // SetWrdCycleData reads them; only the record that opens the new cycle carries
                    // that summary in ourcd.
                    if (this._CycDataCnt > 0)
                    {
                        ourcd = SetWrdCycleData();
                    }
                    this._PrevCycNo = _smd.nCycle;
                    this._StepNo = _smd.nTaskNo;
                    this._PrevCycTime = new TimeSpan(0);
                    this._CycDataCnt = 0;
                    this._CycChgDataCnt = 0;
                    this._CycDchgDataCnt = 0;
                    this._prevChgQ = 0;
                    this._prevDchgQ = 0;
                    this._prevAbsQ = 0;
                    this._PrevChgEgy = 0;
                    this._PrevDchgEgy = 0;
                    this._PrevMaxV = _smd.voltage;
                    this._PrevMinV = _smd.voltage;
                    this._PrevChgVAvg = 0;
                    this._PrevDchgVAvg = 0;
                    this._PrevVAvg = 0;
                    this._PrevChgLastV = 0;
                    this._PrevDchgLastV = 0;
                    this._FirstCycData = true;
                    this._prevStepQP = 0;
                    this._prevStepQM = 0;
                }

                // Hours since the previous record of this cycle, or since the cycle start for its
                // first record. For example, 10 min → 16 min is 0.1 h, and at 2 A that adds 0.2
                // charge units (rectangle rule using only the present current).
                double _dTimeChk = (_smd.CycleTime - this._PrevCycTime).TotalHours;
                double _dPower = _smd.voltage * _smd.ampere;
                double _dLoad = _smd.ampere != 0 ? _smd.voltage / _smd.ampere : 0;
                double _dQ = _smd.ampere * _dTimeChk;
                double _dChgQ = _smd.ampere > 0 ? this._prevChgQ + _dQ : this._prevChgQ;
                double _dDchgQ = _smd.ampere < 0 ? this._prevDchgQ + Math.Abs(_dQ) : this._prevDchgQ;
                // Energy per record is charge times present voltage, so 0.2 at 4 V adds 0.8 to the
                // charge or discharge energy total, depending on the current's sign.
                double _dE = _dQ * _smd.voltage;
                double _dChgWh = _smd.ampere > 0 ? this._PrevChgEgy + _dE : this._PrevChgEgy;
                double _dDchgWh = _smd.ampere < 0 ? this._PrevDchgEgy + Math.Abs(_dE) : this._PrevDchgEgy;
                // The accumulated charge is the previous net plus this cycle's charge minus
                // discharge. AccAbsQ adds both totals instead, so it never decreases within a
                // cycle.
                double _dAccQ = this._PrevAccQ + (_dChgQ - _dDchgQ);
                double _dAbsQ = CalcAbsQ(_smd.ampere, _dChgQ, _dDchgQ);
                double _dAccAbsQ = this._PrevAccAbsQ + (_dChgQ + _dDchgQ);
                double _dAccWh = this._PrevAccEgy + (_dChgWh - _dDchgWh);
                double _dChgPwr = _smd.ampere > 0 ? _dPower : 0;
                double _dDchgPwr = _smd.ampere < 0 ? _dPower : 0;
                // The voltage change is measured from the step's first voltage, and DVDQ below is
                // _dDq divided by that change; it is 0 while the voltage has not moved.
                double _dDeltaV = Math.Abs(_smd.voltage - this._FirstStepV);
                double _dDq = CalcDq(this._ChangeStep, _smd.ampere, _dChgQ, _dDchgQ);
                double _dDvdq = _dDeltaV != 0 ? _dDq / _dDeltaV : 0;

                // Step charge is kept separately by sign, and StepAbsQ later picks the total that
                // matches the present current, or 0 at rest.
                if (_smd.ampere > 0)
                {
                    this._prevStepQP += Math.Abs(_dQ);
                }
                else if (_smd.ampere < 0)
                {
                    this._prevStepQM += Math.Abs(_dQ);
                }

                // Receives this record's values before the running fields below are overwritten
                // with them.
                SetChgDchgValue(_smd.ampere, _smd.voltage, _dPower, _dQ);

                // Carries this record's values forward; the next call's time step, charge totals
                // and min/max voltage start from them.
                this._PrevCycTime = _smd.CycleTime;
                this._PrevCurr = _smd.ampere;
                this._prevChgQ = _dChgQ;
                this._prevDchgQ = _dDchgQ;
                this._prevAbsQ = _dAbsQ;
                this._PrevChgEgy = _dChgWh;
                this._PrevDchgEgy = _dDchgWh;
                this._PrevMaxV = Math.Max(this._PrevMaxV, _smd.voltage);
                this._PrevMinV = Math.Min(this._PrevMinV, _smd.voltage);
                this._FirstCycData = false;
                this._FirstStepData = false;
                this._DataCount++;
                this._CycDataCnt++;

                ourgd = new UnitReportGeneralData();
                ourgd.FileNo = _smd.nBatStep;
                ourgd.TestTime = _smd.TestTime;
                ourgd.CycleNo = _smd.nCycle;
                ourgd.CycleTime = _smd.CycleTime;
                ourgd.StepNo = _smd.nTaskNo;
                ourgd.TotalStep = this._PrevTotalStep;
                ourgd.StepTime = _smd.TaskTime;
                ourgd.Current = _smd.ampere;
                ourgd.Voltage = _smd.voltage;
                // Aux must hold at least one value; an empty array throws here, and the catch
                // turns that into -1.
                ourgd.Auxiliary = _smd.Aux[0];
                ourgd.Auxs = _smd.Aux;
                ourgd.Temperature = _smd.temperature;
                ourgd.Ocp = _smd.fOCP;
                ourgd.Range = _smd.Setting;
                ourgd.Rest = _smd.ampere == 0 ? true : false;
                ourgd.Power = _dPower;
                ourgd.Load = _dLoad;
                ourgd.AccQ = _dAccQ;
                ourgd.AbsQ = _dAbsQ;
                ourgd.StepAbsQ = _smd.ampere == 0 ? 0 : (_smd.ampere > 0 ? this._prevStepQP : this._prevStepQM);
                ourgd.AccAbsQ = _dAccAbsQ;
                ourgd.AccWh = _dAccWh;
                ourgd.ChgPwr = _dChgPwr;
                ourgd.DchgPwr = _dDchgPwr;
                ourgd.ChgQ = _dChgQ;
                ourgd.DchgQ = _dDchgQ;
                ourgd.ChgWh = _dChgWh;
                ourgd.DchgWh = _dDchgWh;
                ourgd.DVDQ = _dDvdq;

                // _ChangeStep, set by the ZMF reader on a step change, has already been read by
                // CalcDq above and is cleared here so it affects only one record.
                this._ChangeStep = false;
                this._PrevVolt = _smd.voltage;
                if (this._UnitC)
                {
                    ourgd.ConvertUnitC();
                }
            }
            catch (Exception)
            {
                // Any exception ends the call with -1 and no cycle summary, even if some running
                // fields were already updated in this call.
                return -1;
            }
            return 0;
        }
        #endregion
    }
}
