using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using LantaDor.Sequence;
using LantaDor.Sequence.Schedule;
using LantaDor.Data.SMData;

namespace LantaDor.Data
{
    /// <summary>
    /// Data를 제외한 Header등의 Data를 Reading하는 Class, Read완료 후 File은 Close된다.
    /// </summary>
    public partial class DataFileReader
    {
        private DataHeaderValues ReadZmfFileHeader()
        {
            string filename = _mainStream is FileStream ? ((FileStream)_mainStream).Name : "";
            _mainStream.Close();
            _ZmfFile = new BZMData.FileResult();
            if (!_ZmfFile.Open(filename, false)) return null;

            _dataHeaderBase = new DataHeaderBase();
            DataHeaderValues dhValues = new DataHeaderValues();
            if (_ZmfFile.tmphead == null) return null;
            if (_ZmfFile.tmphead is BZMData.stResHeader)
            {
                BZMData.stResHeader head = (BZMData.stResHeader)_ZmfFile.tmphead;
                _dataHeaderBase.Version = string.Format("{0}.{1}.{2}.{3}", head.mInfo.version.Major, head.mInfo.version.Minor, head.mInfo.version.Revision, head.mInfo.version.Build);
                dhValues.Model = head.inf_sifch.GetZIMType().ToString();
                dhValues.SIFVersion = head.inf_sif.GetBoardVer();
                dhValues.SerialNo = head.inf_sif.GetSerialNumber();
                dhValues.OrderNo = "";
                dhValues.DeviceType = ((BZMData.eDeviceType)head.inf_sif.Type).ToString();
                dhValues.AppVer = string.Format("{0},{1},{2}", head.inf_sifch.GetBoardVer(), head.inf_sifch.GetFirmwareVer(), head.inf_sifch.GetSerialNumber());
                dhValues.FirmVer = head.inf_sif.GetFirmwareVer();
                dhValues.UnitCoulomb = false;
                dhValues.BaseTick = 10000;
                dhValues.FileName = filename;
                dhValues.StartTime = new DateTime(head.mInfo.rtc_begin.tick * TimeSpan.TicksPerMillisecond);
                dhValues.EndTime = new DateTime(head.mInfo.rtc_end.tick * TimeSpan.TicksPerMillisecond);
                dhValues.PauseTime = DateTime.MaxValue;
                dhValues.LastRunStatus = CommonLib.eCoDevRunStatus.CHANNEL_EO;
                dhValues.Format = DataFile.eFormat.ZmfData;
                dhValues.OrderNo = Encoding.UTF8.GetString(head.mInfo.techfile).Replace("\0", String.Empty);

#if true
                SeqDataSet seqSet = new SeqDataSet("", null);
                SeqData seqData = new SeqData();
                TestReport rpt;
                rpt = new TestReport();
                rpt.Name = Encoding.UTF8.GetString(head.mInfo.user).Replace("\0", String.Empty);
                rpt.Memo = Encoding.UTF8.GetString(head.mInfo.memo).Replace("\0", String.Empty);
                rpt.CellType = Encoding.UTF8.GetString(head.mInfo.batid).Replace("\0", String.Empty);
                rpt.CellCapacity = head.mInfo.Capa;

                seqData.Report = rpt;
                seqSet.SeqDataList.Add(seqData);
                dhValues.seqDataSet = seqSet;
#endif
            }
            else if (_ZmfFile.tmphead is BZMData.stResHeader1100)
            {
                BZMData.stResHeader1100 head = (BZMData.stResHeader1100)_ZmfFile.tmphead;
                _dataHeaderBase.Version = string.Format("{0}.{1}.{2}.{3}", head.mInfo.version.Major, head.mInfo.version.Minor, head.mInfo.version.Revision, head.mInfo.version.Build);
                dhValues.Model = head.inf_sifch.GetZIMType().ToString();
                dhValues.SIFVersion = head.inf_sif.GetBoardVer();
                dhValues.SerialNo = head.inf_sif.GetSerialNumber();
                dhValues.OrderNo = "";
                dhValues.DeviceType = ((BZMData.eDeviceType)head.inf_sif.Type).ToString();
                dhValues.AppVer = string.Format("{0},{1},{2}", head.inf_sifch.GetBoardVer(), head.inf_sifch.GetFirmwareVer(), head.inf_sifch.GetSerialNumber());
                dhValues.FirmVer = head.inf_sif.GetFirmwareVer();
                dhValues.UnitCoulomb = false;
                dhValues.BaseTick = 10000;
                dhValues.FileName = filename;
                dhValues.StartTime = new DateTime(head.mInfo.rtc_begin.tick * TimeSpan.TicksPerMillisecond);
                dhValues.EndTime = new DateTime(head.mInfo.rtc_end.tick * TimeSpan.TicksPerMillisecond);
                dhValues.PauseTime = DateTime.MaxValue;
                dhValues.LastRunStatus = CommonLib.eCoDevRunStatus.CHANNEL_EO;
                dhValues.Format = DataFile.eFormat.ZmfData;
                dhValues.OrderNo = Encoding.UTF8.GetString(head.mInfo.techfile).Replace("\0", String.Empty);

#if true
                SeqDataSet seqSet = new SeqDataSet("", null);
                SeqData seqData = new SeqData();
                TestReport rpt;
                rpt = new TestReport();
                rpt = new TestReport();
                rpt.Name = Encoding.UTF8.GetString(head.mInfo.user).Replace("\0", String.Empty);
                rpt.Memo = Encoding.UTF8.GetString(head.mInfo.memo).Replace("\0", String.Empty);
                rpt.CellType = Encoding.UTF8.GetString(head.mInfo.batid).Replace("\0", String.Empty);
                rpt.CellCapacity = head.mInfo.Capa;

                seqData.Report = rpt;
                seqSet.SeqDataList.Add(seqData);
                dhValues.seqDataSet = seqSet;
#endif
            }

            _mainStream = _ZmfFile.fs;
            _mainStream.Seek(0, SeekOrigin.Begin);
            _SmHeader = new byte[_ZmfFile.len_head];
            _mainStream.Read(_SmHeader, 0, _SmHeader.Length);

            return dhValues;
        }

        /// <summary>
        /// 원본소스기준 (2012-11-12) SBC PC 프로그램
        /// ==> stSysDefinition1_1.cs => eTechType
        /// </summary>
        private eSeqType GetSeqType(stDefProjectInfo0 prjinfo)
        {
            eSeqType retType = eSeqType.NORMAL;

            switch (prjinfo.nTechType)
            {
                case 0:
                    retType = eSeqType.NORMAL;
                    break;
                case 1:
                    retType = eSeqType.POT;
                    break;
                case 2:
                    retType = eSeqType.GAL;
                    break;
                case 3:
                    retType = eSeqType.OCP;
                    break;
                case 4:
                    retType = eSeqType.PS;
                    break;
                case 5:
                    retType = eSeqType.GS;
                    break;
                case 6:
                    retType = eSeqType.CV;
                    break;
                case 7:
                    retType = eSeqType.PEIS;
                    break;
                case 8:
                    retType = eSeqType.GEIS;
                    break;
                case 9:
                    retType = eSeqType.OEIS;
                    break;
                case 10:
                    retType = eSeqType.PGEIS;
                    break;
                case 11:
                    retType = eSeqType.PPEIS;
                    break;
                case 12:
                    retType = eSeqType.PHFR;
                    break;
                case 13:
                    retType = eSeqType.GHFR;
                    break;
                case 14:
                    retType = eSeqType.PDHFR;
                    break;
                case 15:
                    retType = eSeqType.MPEIS;
                    break;
                case 16:
                    retType = eSeqType.MGEIS;
                    break;
                case 17:
                    retType = eSeqType.CCCV;
                    break;
                case 18:
                    retType = eSeqType.CCCC;
                    break;
                case 19:
                    retType = eSeqType.DT;
                    break;
                case 20:
                    retType = eSeqType.EVS;
                    break;
                case 21:
                    retType = eSeqType.TFL;
                    break;
                case 22:
                    retType = eSeqType.POL;
                    break;
                case 23:
                    retType = eSeqType.PDN;
                    break;
                case 24:
                    retType = eSeqType.GDN;
                    break;
                case 25:
                    retType = eSeqType.CPR;
                    break;
                case 26:
                    retType = eSeqType.ECO;
                    break;
                case 27:
                    retType = eSeqType.GC;
                    break;
                case 28:
                    retType = eSeqType.RPECT;
                    break;
                case 29:
                    retType = eSeqType.RP;
                    break;
                case 30:
                    retType = eSeqType.CPP;
                    break;
                case 31:
                    retType = eSeqType.CPT;
                    break;
                case 32:
                    retType = eSeqType.ECA;
                    break;
                case 33:
                    retType = eSeqType.ECP;
                    break;
                case 34:
                    retType = eSeqType.ECC;
                    break;
                case 35:
                    retType = eSeqType.NPV;
                    break;
                case 36:
                    retType = eSeqType.DPV;
                    break;
                case 37:
                    retType = eSeqType.DPA;
                    break;
                case 38:
                    retType = eSeqType.RNPV;
                    break;
                case 39:
                    retType = eSeqType.DNPV;
                    break;
                case 40:
                    retType = eSeqType.SV;
                    break;
                case 41:
                    retType = eSeqType.LSV;
                    break;
                case 42:
                    retType = eSeqType.SDCV;
                    break;
                case 43:
                    retType = eSeqType.GDGEIS;
                    break;
                case 44:
                    retType = eSeqType.GDHFR;
                    break;
                case 45:
                    retType = eSeqType.VSCV;
                    break;
                case 46:
                    retType = eSeqType.PECN;
                    break;
                case 47:
                    retType = eSeqType.GECN;
                    break;
                case 48:
                    retType = eSeqType.ZECN;
                    break;
                case 49:
                    retType = eSeqType.PIV;
                    break;
                case 50:
                    retType = eSeqType.GIV;
                    break;
                case 51:
                    retType = eSeqType.SCV;
                    break;
                case 52:
                    retType = eSeqType.PRM;
                    break;
                case 53:
                    retType = eSeqType.FCV;
                    break;
                case 54:
                    retType = eSeqType.FLSV;
                    break;
                case 55:
                    retType = eSeqType.FPS;
                    break;
                case 56:
                    retType = eSeqType.GRM;
                    break;
                case 57:
                    retType = eSeqType.IPEIS;
                    break;
                case 58:
                    retType = eSeqType.IGEIS;
                    break;
                case 59:
                    retType = eSeqType.GITT;
                    break;
                case 60:
                    retType = eSeqType.PITT;
                    break;
                case 61:
                    retType = eSeqType.DSP;
                    break;
                case 62:
                    retType = eSeqType.DSG;
                    break;
                case 63:
                    retType = eSeqType.AV;
                    break;
                default:	// 0:NORMAL
                    retType = eSeqType.NORMAL;
                    break;
            }
            return retType;
        }
        private eSeqType GetSeqType(stDefProjectInfo prjinfo)
        {
            eSeqType retType = eSeqType.NORMAL;

            switch (prjinfo.nTechType)
            {
                case 0:
                    retType = eSeqType.NORMAL;
                    break;
                case 1:
                    retType = eSeqType.POT;
                    break;
                case 2:
                    retType = eSeqType.GAL;
                    break;
                case 3:
                    retType = eSeqType.OCP;
                    break;
                case 4:
                    retType = eSeqType.PS;
                    break;
                case 5:
                    retType = eSeqType.GS;
                    break;
                case 6:
                    retType = eSeqType.CV;
                    break;
                case 7:
                    retType = eSeqType.PEIS;
                    break;
                case 8:
                    retType = eSeqType.GEIS;
                    break;
                case 9:
                    retType = eSeqType.OEIS;
                    break;
                case 10:
                    retType = eSeqType.PGEIS;
                    break;
                case 11:
                    retType = eSeqType.PPEIS;
                    break;
                case 12:
                    retType = eSeqType.PHFR;
                    break;
                case 13:
                    retType = eSeqType.GHFR;
                    break;
                case 14:
                    retType = eSeqType.PDHFR;
                    break;
                case 15:
                    retType = eSeqType.MPEIS;
                    break;
                case 16:
                    retType = eSeqType.MGEIS;
                    break;
                case 17:
                    retType = eSeqType.CCCV;
                    break;
                case 18:
                    retType = eSeqType.CCCC;
                    break;
                case 19:
                    retType = eSeqType.DT;
                    break;
                case 20:
                    retType = eSeqType.EVS;
                    break;
                case 21:
                    retType = eSeqType.TFL;
                    break;
                case 22:
                    retType = eSeqType.POL;
                    break;
                case 23:
                    retType = eSeqType.PDN;
                    break;
                case 24:
                    retType = eSeqType.GDN;
                    break;
                case 25:
                    retType = eSeqType.CPR;
                    break;
                case 26:
                    retType = eSeqType.ECO;
                    break;
                case 27:
                    retType = eSeqType.GC;
                    break;
                case 28:
                    retType = eSeqType.RPECT;
                    break;
                case 29:
                    retType = eSeqType.RP;
                    break;
                case 30:
                    retType = eSeqType.CPP;
                    break;
                case 31:
                    retType = eSeqType.CPT;
                    break;
                case 32:
                    retType = eSeqType.ECA;
                    break;
                case 33:
                    retType = eSeqType.ECP;
                    break;
                case 34:
                    retType = eSeqType.ECC;
                    break;
                case 35:
                    retType = eSeqType.NPV;
                    break;
                case 36:
                    retType = eSeqType.DPV;
                    break;
                case 37:
                    retType = eSeqType.DPA;
                    break;
                case 38:
                    retType = eSeqType.RNPV;
                    break;
                case 39:
                    retType = eSeqType.DNPV;
                    break;
                case 40:
                    retType = eSeqType.SV;
                    break;
                case 41:
                    retType = eSeqType.LSV;
                    break;
                case 42:
                    retType = eSeqType.SDCV;
                    break;
                case 43:
                    retType = eSeqType.GDGEIS;
                    break;
                case 44:
                    retType = eSeqType.GDHFR;
                    break;
                case 45:
                    retType = eSeqType.VSCV;
                    break;
                case 46:
                    retType = eSeqType.PECN;
                    break;
                case 47:
                    retType = eSeqType.GECN;
                    break;
                case 48:
                    retType = eSeqType.ZECN;
                    break;
                case 49:
                    retType = eSeqType.PIV;
                    break;
                case 50:
                    retType = eSeqType.GIV;
                    break;
                case 51:
                    retType = eSeqType.SCV;
                    break;
                case 52:
                    retType = eSeqType.PRM;
                    break;
                case 53:
                    retType = eSeqType.FCV;
                    break;
                case 54:
                    retType = eSeqType.FLSV;
                    break;
                case 55:
                    retType = eSeqType.FPS;
                    break;
                case 56:
                    retType = eSeqType.GRM;
                    break;
                case 57:
                    retType = eSeqType.IPEIS;
                    break;
                case 58:
                    retType = eSeqType.IGEIS;
                    break;
                case 59:
                    retType = eSeqType.GITT;
                    break;
                case 60:
                    retType = eSeqType.PITT;
                    break;
                case 61:
                    retType = eSeqType.DSP;
                    break;
                case 62:
                    retType = eSeqType.DSG;
                    break;
                case 63:
                    retType = eSeqType.AV;
                    break;
                default:	// 0:NORMAL
                    retType = eSeqType.NORMAL;
                    break;
            }
            return retType;
        }
        private DataHeader MakeSmDataHeader()
        {
            DataHeader dhd = new DataHeader();
            try
            {
                dhd.ColumnList = null;
                int smSize = 0;
                if (_SmFileHeader.ver == 0)
                {
                    smSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(stDefTestData0));
                }
                else if (_SmFileHeader.ver == 1)
                {
                    smSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(stDefTestData1));
                }
                else
                {
                    smSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(stDefTestData2));
                }
                dhd.DataCount = (_mainStream.Length - _SmFileHeader.HeadSize) / smSize;
                dhd.EndTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(_SmFileHeader.LastTime).ToLocalTime().Ticks;
                dhd.PauseTime = -1;
                dhd.LastRunStatus = CommonLib.eCoDevRunStatus.CHANNEL_EO;
            }
            catch (Exception)
            {
                return null;
            }
            return dhd;
        }

        private DataHeader MakeZSharpDataHeader()
        {
            DataHeader dhd = new DataHeader();
            try
            {
                dhd.ColumnList = null;

                int smSize = 0;
                if (_SmFileHeader.ver == 0)
                {
                    smSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(stDefTestData0));
                }
                else if (_SmFileHeader.ver == 1)
                {
                    smSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(stDefTestData1));
                }
                else
                {
                    smSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(stDefTestData2));
                }
                dhd.DataCount = 0;
                dhd.EndTime = 0;
                dhd.PauseTime = 0;
                dhd.LastRunStatus = CommonLib.eCoDevRunStatus.CHANNEL_EO;
            }
            catch (Exception)
            {
                return null;
            }
            return dhd;
        }

        private DataHeader MakeTextDataHeader()
        {
            DataHeader dhd = new DataHeader();
            try
            {
                dhd.ColumnList = null;
                int smSize = 0;
                if (_SmFileHeader.ver == 0)
                {
                    smSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(stDefTestData0));
                }
                else if (_SmFileHeader.ver == 1)
                {
                    smSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(stDefTestData1));
                }
                else
                {
                    smSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(stDefTestData2));
                }
                dhd.DataCount = 0;
                dhd.EndTime = 0;
                dhd.PauseTime = 0;
                dhd.LastRunStatus = CommonLib.eCoDevRunStatus.CHANNEL_EO;
            }
            catch (Exception)
            {
                return null;
            }
            return dhd;
        }

        private DataHeader MakeZmfDataHeader()
        {
            DataHeader dhd = new DataHeader();
            try
            {
                dhd.ColumnList = null;
                int smSize = 0;
                if (_SmFileHeader.ver == 0)
                {
                    smSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(stDefTestData0));
                }
                else if (_SmFileHeader.ver == 1)
                {
                    smSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(stDefTestData1));
                }
                else
                {
                    smSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(stDefTestData2));
                }
                dhd.DataCount = _ZmfFile.datacount;
                if (_ZmfFile.tmphead is BZMData.stResHeader)
                {
                    BZMData.stResHeader head = (BZMData.stResHeader)_ZmfFile.tmphead;
                    dhd.EndTime = head.mInfo.rtc_end.tick * TimeSpan.TicksPerMillisecond;
                    dhd.PauseTime = 0;
                    dhd.LastRunStatus = CommonLib.eCoDevRunStatus.CHANNEL_EO;
                }
                else if (_ZmfFile.tmphead is BZMData.stResHeader1100)
                {
                    BZMData.stResHeader1100 head = (BZMData.stResHeader1100)_ZmfFile.tmphead;
                    dhd.EndTime = head.mInfo.rtc_end.tick * TimeSpan.TicksPerMillisecond;
                    dhd.PauseTime = 0;
                    dhd.LastRunStatus = CommonLib.eCoDevRunStatus.CHANNEL_EO;
                }

            }
            catch (Exception)
            {
                return null;
            }
            return dhd;
        }

        public int ReadDatas(bool timeCorrection = true)
        {
            int result = -1;

            switch (_FileType)
            {
                case eFileType.SDO:
                    break;
                case eFileType.SDE:
                    break;
                case eFileType.SEO:
                    break;
            }
            
            return result;
        }

        public int ReadDatas(
            out UnitReportGeneralData ourgd,
            out UnitReportCycleData ourcd,
            bool timeCorrection = true)
        {
            ourgd = null;
            ourcd = null;
            SMData.UnitSMEisData oused = null;
            int result = -1;
            switch (_FileType)
            {
                case eFileType.RFD:
                    result = ReadRfdDatas(out ourgd, out ourcd);
                    break;
                case eFileType.WRD:
                    result = ReadWrdDatas(out ourgd, out ourcd);
                    break;
                case eFileType.WCD:
                    result = ReadWcdDatas(out ourgd, out ourcd);
                    break;
                case eFileType.SDO:
                case eFileType.SDE:
                case eFileType.SEO:
                    result = ReadSmDatas(out ourgd, out ourcd, out oused, timeCorrection);
                    break;
                case eFileType.WDF:
                    result = ReadWdfDatas(out ourgd, out ourcd, out oused);
                    break;
                case eFileType.ZMF:
                    result = ReadZmfDatas(out ourgd, out ourcd, out oused);
                    break;
                case eFileType.MPR:
                    break;            
            }
            return result;
        }

        public int ReadDatasII(bool timeCorrection = true)
        {
            UnitReportGeneralData ourgd = null;
            UnitReportCycleData ourcd = null;
            SMData.UnitSMEisData oused = null;
            int result = -1;
            switch (_FileType)
            {
                case eFileType.RFD:
                    result = ReadRfdDatas(out ourgd, out ourcd);
                    break;
                case eFileType.WRD:
                    result = ReadWrdDatas(out ourgd, out ourcd);
                    break;
                case eFileType.WCD:
                    result = ReadWcdDatas(out ourgd, out ourcd);
                    break;
                case eFileType.SDO:
                case eFileType.SDE:
                case eFileType.SEO:
                    result = ReadSmDatas(out ourgd, out ourcd, out oused, timeCorrection);
                    break;
                case eFileType.WDF:
                    result = ReadWdfDatas(out ourgd, out ourcd, out oused);
                    break;
                case eFileType.ZMF:
                    result = ReadZmfDatas(out ourgd, out ourcd, out oused);
                    break;
                case eFileType.MPR:
                    break;     
            }
            if (result != -2)
            {
                if (ourgd != null)
                {
                    if (_urgdList == null) _urgdList = new List<UnitReportGeneralData>();
                    _urgdList.Add(ourgd);
                }
                if (ourcd != null)
                {
                    if (_urcdList == null) _urcdList = new List<UnitReportCycleData>();
                    _urcdList.Add(ourcd);
                }
                if (oused != null)
                {
                    if (_usedList == null) _usedList = new List<SMData.UnitSMEisData>();
                    _usedList.Add(oused);
                }
            }
            return result;

        }

        public int ReadDatas(out UnitReportGeneralData ourgd,
            out UnitReportCycleData ourcd,
            out SMData.UnitSMEisData oused,
            bool timeCorrection = true)
        {
            ourgd = null;
            ourcd = null;
            oused = null;
            int result = -1;
            switch (_FileType)
            {
                case eFileType.RFD:
                    result = ReadRfdDatas(out ourgd, out ourcd);
                    break;
                case eFileType.WRD:
                    result = ReadWrdDatas(out ourgd, out ourcd);
                    break;
                case eFileType.WCD:
                    result = ReadWcdDatas(out ourgd, out ourcd);
                    break;
                case eFileType.SDO:
                case eFileType.SDE:
                case eFileType.SEO:
                    result = ReadSmDatas(out ourgd, out ourcd, out oused, timeCorrection);
                    break;
                case eFileType.WDF:
                    result = ReadWdfDatas(out ourgd, out ourcd, out oused);
                    break;
                case eFileType.ZSharp:
                    result = ReadZSharpDatas(out ourgd, out ourcd, out oused);
                    break;
                case eFileType.MPR:
                    result = ReadMprDatas(out ourgd, out ourcd, out oused);
                    break;
                case eFileType.MPT:
                    result = ReadMptDatas(out ourgd, out ourcd, out oused);
                    break;
                case eFileType.CSV:
                    result = ReadTextDatas(out ourgd, out ourcd, out oused);
                    break;
                case eFileType.ZMF:
                    result = ReadZmfDatas(out ourgd, out ourcd, out oused);
                    break;
           }
            return result;
        }
        public int ReadDatas(out UnitReportGeneralData ourgd,
            out UnitReportCycleData ourcd,
            out SMData.UnitSMEisData oused, out ZSharpData ozsd,
            bool timeCorrection = true)
        {
            ourgd = null;
            ourcd = null;
            oused = null;
            ozsd = null;
            int result = -1;
            switch (_FileType)
            {
                case eFileType.RFD:
                    result = ReadRfdDatas(out ourgd, out ourcd);
                    break;
                case eFileType.WRD:
                    result = ReadWrdDatas(out ourgd, out ourcd);
                    break;
                case eFileType.WCD:
                    result = ReadWcdDatas(out ourgd, out ourcd);
                    break;
                case eFileType.SDO:
                case eFileType.SDE:
                case eFileType.SEO:
                    result = ReadSmDatas(out ourgd, out ourcd, out oused, timeCorrection);
                    break;
                case eFileType.WDF:
                    result = ReadWdfDatas(out ourgd, out ourcd, out oused);
                    break;
                case eFileType.ZSharp:
                    result = ReadZSharpDatas(out ourgd, out ourcd, out oused, out ozsd);
                    break;
                case eFileType.MPR:
                    result = ReadMprDatas(out ourgd, out ourcd, out oused);
                    break;
                case eFileType.MPT:
                    result = ReadMptDatas(out ourgd, out ourcd, out oused);
                    break;
                case eFileType.CSV:
                    result = ReadTextDatas(out ourgd, out ourcd, out oused);
                    break;
                case eFileType.ZMF:
                    result = ReadZmfDatas(out ourgd, out ourcd, out oused);
                    break;
            }
            return result;
        }
        public int ReadDatas()
        {
            int result = -1;
            switch (_FileType)
            {
                case eFileType.WRD:
                    result = ReadWrdDatas();
                    break;
                case eFileType.RFD:
                    result = ReadRfdDatas();
                    break;
                case eFileType.WDF:
                    result = ReadWdfDatas();
                    break;
                case eFileType.SDO:
                case eFileType.SDE:
                case eFileType.SEO:
                    result = ReadSmDatas();
                    break;
                case eFileType.ZSharp:
                    result = ReadZSharpDatas();
                    break;
                case eFileType.ZMF:
                    result = ReadZmfDatas();
                    break;
            }
            return result;
        }
        public int ReadDatas1()
        {
            int result = -1;
            switch (_FileType)
            {
                case eFileType.WRD:
                    result = ReadWrdDatas1();
                    break;
                case eFileType.RFD:
                    result = ReadRfdDatas();
                    break;
                case eFileType.WDF:
                    result = ReadWdfDatas();
                    break;
                case eFileType.SDO:
                case eFileType.SDE:
                case eFileType.SEO:
                    result = ReadSmDatas();
                    break;
                case eFileType.ZSharp:
                    result = ReadZSharpDatas();
                    break;
                case eFileType.ZMF:
                    result = ReadZmfDatas();
                    break;
            }
            return result;
        }
    }
}
