/*
 * Writes test data files of several formats through one FileStream. A caller opens a new file with
 * Create or an existing WRD file with OpenWithHeader, writes the header with WriteHeader, appends
 * records with WriteData or the WriteBinaryData overloads, calls DataFinalize to rewrite the WRD
 * header with the record count and run status, and then calls Close. For WRD the header Version
 * string picks the record layout, and 1.5/1.6 headers fill a zero-padded region of fixed size so
 * they can be rewritten in place at offset 0 ahead of the records. Other formats write serialized
 * structs, or text lines for ZSharp.
 */
using CommonLib;
using static LantaDor.Data.RfdDataFile;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using WbcsData;
using LantaDor.Data.BZMData;
using LantaDor.Data.SMData;
using LantaDor.Properties;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Data
{
    public class DataFileWriter
    {
        /// <summary>
        /// Shared by every write method; its Position decides where the next header or record
        /// lands, so each header rewrite at offset 0 must be followed by a seek to the end.
        /// </summary>
        private FileStream _fileStream;
        private BinaryFormatter _BinaryFormatter;
        /// <summary>
        /// Created only by WriteHeader(List&lt;string&gt;); ZSharp records go through it, so it
        /// stays null until that header is written, and Close closes it before the stream so
        /// buffered text reaches the file.
        /// </summary>
        private StreamWriter _streamWriter;

        /// <summary>
        /// Holds the WRD Version string that selects the record layout and HeaderSize, the byte
        /// length reserved before the first record; set by ReadHeader or the property, or created
        /// by WriteWrdHeader when null.
        /// </summary>
        private DataHeaderBase _dataHeaderBase;
        /// <summary>
        /// Decoded WRD header values (sequence history, times, counts, current range names);
        /// serialized and deflate-compressed into _dataHeaderBase.HeaderData on each 1.5/1.6 header
        /// write.
        /// </summary>
        private DataHeaderValues _dataHeaderValues;
        private RfdHeader _RfdHeader;
        private byte[] _SmHeader;
        // ZMF 1.0.0.0, 1.1.0.0 헤더면 레코드도 stDefBzaTestData20 으로 쓴다
        private bool _ZmfOld;
        private List<string> _ZSharpHeader;
        private byte[] _WdfHeader;
        /// <summary>
        /// Raw header bytes that WriteWrdHeader writes unchanged for versions other than 1.5 and
        /// 1.6.
        /// </summary>
        private byte[] _byteHeader;

        private string _lastErrorMessage = string.Empty;

        private List<UnitRawData> _urdList;

        /// <summary>
        /// Fixed in the constructor; selects the header branch of WriteHeader and the record branch
        /// of WriteData.
        /// </summary>
        private DataFileReader.eFileType _FileType;

		/// <summary>
		/// Counts only records written by the WriteBinaryData family; the other formats leave it
		/// unchanged. OpenWithHeader seeds it from the header, and DataFinalize stores it back
		/// there.
		/// </summary>
		public long DataCount { get; private set; }

        public DataHeaderBase DataHeaderBase
        {
            get { return _dataHeaderBase; }
            set { _dataHeaderBase = value; }
        }

        public DataHeaderValues DataHeaderValues
        {
            get { return _dataHeaderValues; }
            set { _dataHeaderValues = value; }
        }

        public RfdHeader RfdHeader
        {
            set { _RfdHeader = value; }
        }

        public byte[] SmHeader
        {
            set { _SmHeader = value; }
        }

        public byte[] WdfHeader
        {
            set { _WdfHeader = value; }
        }
        public byte[] ByteHeader
        {
            set { _byteHeader = value; }
        }


        public List<string> ZSharpHeader
        {
            set { _ZSharpHeader = value; }
        }
        public string LastErrorMessage
        {
            get { return _lastErrorMessage; }
        }
        public List<UnitRawData> UrdList
        {
            set { _urdList = value; }
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="type"> Data File type <br></br> defultd WRD</param>
		public DataFileWriter(int languageidx, DataFileReader.eFileType filetype = DataFileReader.eFileType.WRD)
        {
			// Resources.Culture is static, so this sets the culture of resource lookups for the
			// whole application, not just for this writer.
			Resources.Culture = CoCulture.GetCultureInfo(languageidx);
			_BinaryFormatter = new BinaryFormatter();
            _FileType = filetype;
            DataCount = 0;
        }

        /// <summary>
        /// 지정된 파일에 쓰기위한 데이터 파일을 생성
        /// </summary>
        /// <param name="filename">후킹 슈팅 데이터를 저장할 파일명</param>
        /// <returns></returns>
        public bool Create(string filename)
        {
            try
            {
                // 폴더 없는 파일명(현재 폴더)은 만들 폴더가 없다
                if (Path.GetDirectoryName(filename) != "" && !Directory.Exists(Path.GetDirectoryName(filename)))
                {
                    // Determine whether the directory exists.                    
                    // Try to create the directory.
                    Directory.CreateDirectory(Path.GetDirectoryName(filename));                   
                }
                // FileMode.Create truncates an existing file, and FileShare.ReadWrite lets others
                // read the file while it is being written. Any failure, including directory
                // creation, is reported only as false.
                _fileStream = File.Open(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);                
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 기 생성된 파일을 Open하면서 헤재를 읽어들인다.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool OpenWithHeader(string filename)
        {
            bool res = false;
            try
            {
                // FileMode.Open needs an existing file; ReadHeader then parses it from offset 0,
                // and any failure, including an unreadable header, ends in false.
                _fileStream = File.Open(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                res = ReadHeader();
                // Places the stream at the end of the header region, so the next record is written
                // right after it instead of over it.
                _fileStream.Position = _dataHeaderBase.HeaderSize;
                // 파일에 이미 있는 Data 수부터 센다 (DataFinalize 가 헤더에 기록한 값)
                DataCount = _dataHeaderValues.DataCount;
            }
            catch (Exception)
            {
                return false;
            }

            return res;
        }

        /// <summary>
        /// 파일의 끝으로 이동
        /// </summary>
        public void GotoEndofStream()
        {
            // Used after every in-place header rewrite, so that appended records never land inside
            // the header region.
            _fileStream.Seek(0, SeekOrigin.End);
        }

        /// <summary>
        /// Seq 실행일시 및 Seq 파일명 갱신
        /// </summary>
        /// <param name="seqDataSet"></param>
        /// <returns></returns>
        public bool ModifyDataHeader(SeqDataSet seqDataSet)
        {
            bool res = false;
            // Fills the first unused history slot, meaning one whose TimeTick is 0; the loop
            // expects the list to hold MAX_SEQ_HISTORY entries.
            for (int i = 0; i < DataFile.MAX_SEQ_HISTORY; i++)
            {
                if (_dataHeaderValues.SeqDHistoryList[i].TimeTick == 0)
                {
                    _dataHeaderValues.SeqDHistoryList[i].TimeTick = DateTime.Now.Ticks;
                    _dataHeaderValues.SeqDHistoryList[i].FileName = seqDataSet.FileName;
                    res = true;
                    break;
                }
            }
            if (!res)
            {
                // When every slot is used, the oldest entry at index 0 is dropped and the new one
                // is appended, so the length stays the same; e.g. with three slots [A,B,C] and new
                // D it becomes [B,C,D].
                _dataHeaderValues.SeqDHistoryList.RemoveAt(0);
                _dataHeaderValues.SeqDHistoryList.Add(new SeqHistory(DateTime.Now.Ticks, seqDataSet.FileName));
            }

            // Stored in the header values so WriteWrdHeader serializes it together with the
            // history.
            _dataHeaderValues.seqDataSet = seqDataSet;

            if (!WriteWrdHeader())
            {
                // 거절된 헤더 자리(0)에 다음 Data 가 덮어쓰지 않도록 끝으로 (닫힌 스트림은 그대로 false)
                if (_fileStream?.CanSeek == true) GotoEndofStream();
                return false;
            }

            // WriteWrdHeader leaves the position at the end of the header region; seeking to the
            // end makes later writes append after the existing records.
            GotoEndofStream();
            return true;
        }

        /// <summary>
        /// 파일 Header 쓰기
        /// </summary>
        /// <returns></returns>
        public bool WriteHeader()
        {
            bool ret = false;

            try
            {
                // The WRD branch seeks to offset 0 itself, while the other branches write at the
                // current position, which is the start of the file right after Create.
                switch (_FileType)
                {
                    case DataFileReader.eFileType.WRD:
                        {
                            ret = WriteWrdHeader();
                            break;
                        }
                    case DataFileReader.eFileType.WCD:
                        {
                            // WCD has no header writer and is reported as a failure.
                            return false;
                        }
                    case DataFileReader.eFileType.RFD:
                        {
                            ret = WriteHeader(_RfdHeader);
                            break;
                        }
                    case DataFileReader.eFileType.WDF:
                        {
                            ret = WriteHeader(_WdfHeader);
                            break;
                        }

                    case DataFileReader.eFileType.SDO:
                    case DataFileReader.eFileType.SDE:
                    case DataFileReader.eFileType.SEO:
                    case DataFileReader.eFileType.ZMF:
                        {
							ret = WriteHeader(_SmHeader);
                            if (_FileType == DataFileReader.eFileType.ZMF)
                            {
                                // Reads the leading bytes of the SM header as a version;
                                // WriteSmData reads the flag set here, so this header must be
                                // written before any ZMF record.
                                stBzaVersion v = CoSerialize.ByteArrToStruct<stBzaVersion>(_SmHeader);
                                _ZmfOld = v.Major == 1 && (v.Minor == 0 || v.Minor == 1) && v.Revision == 0 && v.Build == 0;
                            }
                            break;
                        }
                    case DataFileReader.eFileType.ZSharp:
                        {
							ret = WriteHeader(_ZSharpHeader);
							break;
                        }

                }
            }
            catch (Exception)
            {
                return false;
            }

            return ret;
        }


        /// <summary>
        /// WRD Header Write; 2016-02-23 Version 1.06 기준
        /// </summary>
        /// <returns></returns>
        private bool WriteWrdHeader()
        {
            try
            {
                if (_fileStream != null)
                {
                    // The WRD header always starts at offset 0, so the rewrites from
                    // ModifyDataHeader and DataFinalize overwrite it in place.
                    _fileStream.Seek(0, SeekOrigin.Begin);
                    // A writer that has neither read nor been given a header gets one with
                    // DataFile.VERSION and size 0, which marks the region as not yet sized.
                    if (_dataHeaderBase == null)
                    {
                        _dataHeaderBase = new DataHeaderBase();
                        _dataHeaderBase.Version = DataFile.VERSION;
                        _dataHeaderBase.HeaderSize = 0;
                    }
                    if (_dataHeaderBase.Version == "1.5.0.0" || _dataHeaderBase.Version == "1.6.0.0")
                    {
                        // The header values are compressed and carried inside the serialized base
                        // object.
                        _dataHeaderBase.HeaderData = CoCompress.DeflateCompress(_dataHeaderValues.ToByteArray());

                        byte[] zipedHeader = _dataHeaderBase.ToByteArray();
                        // A HeaderSize of 0 means this is the first write. The region is sized to
                        // the serialized length plus DataFile.MAX_HEADER_MARJIN, then serialized
                        // again so the bytes reflect the new size; e.g. 800 bytes and a margin of
                        // M reserve 800+M bytes.
                        if (_dataHeaderBase.HeaderSize == 0)
                        {
                            _dataHeaderBase.HeaderSize = zipedHeader.Length + DataFile.MAX_HEADER_MARJIN;
                            zipedHeader = _dataHeaderBase.ToByteArray();
                        }
                        else if (_dataHeaderBase.HeaderSize < zipedHeader.Length)
                        {
                            return false;
                        }
                        // Zero padding fills the rest of the region, so the first record starts at
                        // HeaderSize however long the header currently is.
                        byte[] fileHeader = new byte[_dataHeaderBase.HeaderSize];
                        Array.Clear(fileHeader, 0, fileHeader.Length);
                        Array.Copy(zipedHeader, fileHeader, zipedHeader.Length);

                        _fileStream.Write(fileHeader, 0, fileHeader.Length);
                    }
                    else
                    {
                        // Other versions write the raw ByteHeader bytes as they are, and
                        // HeaderSize becomes their length.
                        _dataHeaderBase.HeaderSize = _byteHeader.Length;
                        _fileStream.Write(_byteHeader, 0, _byteHeader.Length);
                    }
                    // Data 기록과 같이 디스크까지 (헤더만 쓴 파일도 바로 열리도록)
                    _fileStream.Flush(true);

                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
				return false;
            }

            return true;
        }

        /// <summary>
        /// RFD Header Write
        /// </summary>
        /// <returns></returns>
        public bool WriteHeader(RfdHeader header)
        {
            try
            {
                // Ver is forced to 2 and both years are stored as offsets from 1900, so a year of
                // 1900+n is written as n.
                header.Ver = 2;
                header.syear -= 1900;
                header.eyear -= 1900;
                byte[] headerBuf = CoSerialize.StructureToByteArray(header);
                _fileStream.Write(headerBuf, 0, headerBuf.Length);
            }
            catch (Exception)
            {
				return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the bytes unchanged at the current position; WriteHeader uses this for the WDF
        /// and SM-family headers.
        /// </summary>
        public bool WriteHeader(byte[] header)
        {
            try
            {
                _fileStream.Write(header, 0, header.Length);
            }
            catch (Exception)
            {
				return false;
            }

            return true;
        }

        public bool WriteHeader(List<string> header)
        {
            try
            {
                // The writer is kept for WriteZSharpData. StreamWriter buffers, so header lines
                // may not reach the file until it is flushed or closed.
                _streamWriter = new StreamWriter(_fileStream);
                foreach (string s in header)
                {
                    _streamWriter.WriteLine(s);
                }
            }
            catch (Exception)
            {
				return false;
            }

            return true;

        }

        private bool ReadHeader()
        {
            // Always deserializes from offset 0, whatever the current position is.
            _fileStream.Seek(0, SeekOrigin.Begin);
            BinaryFormatter formatter = new BinaryFormatter();   // binary stream formatter.
            formatter.Binder = new PreMergeToMergedDeserializationBinder(); // Used to deserialize objects from the files which made when r2.

            object firstHeader = formatter.Deserialize(_fileStream);
            // Legacy layout: two consecutive serialized objects, DataFileHeader followed by
            // DataHeader, with no reserved padding.
            if (firstHeader is DataFileHeader)
            {
                DataFileHeader fileHeader = (DataFileHeader)firstHeader;

                object secondHeader = formatter.Deserialize(_fileStream);
                if (secondHeader is DataHeader)
                {
                    DataHeader dataHeader = (DataHeader)secondHeader;

                    // The pair is converted to current header values. HeaderSize is taken as the
                    // stream position after the second object, which is where the first record
                    // begins.
                    _dataHeaderValues = new DataHeaderValues(fileHeader, dataHeader);

                    byte[] valbuf = CoCompress.DeflateCompress(_dataHeaderValues.ToByteArray());

                    _dataHeaderBase = new DataHeaderBase();
                    _dataHeaderBase.Version = fileHeader.Version;
                    _dataHeaderBase.HeaderSize = (int)_fileStream.Position;
                    _dataHeaderBase.HeaderData = valbuf;
                }
                else
                {
                    return false;
                }
            }
            else if (firstHeader is DataHeaderBase)
            {
                // Current layout: a single DataHeaderBase whose HeaderData holds the
                // deflate-compressed DataHeaderValues; its stored HeaderSize is kept as it is.
                _dataHeaderBase = (DataHeaderBase)firstHeader;
                byte[] valuesData = CoCompress.DeflateDeCompress(_dataHeaderBase.HeaderData);

                _dataHeaderValues = valuesData.ToObject<DataHeaderValues>();
            }
            else
            {
                return false;
            }

            return true;
        }

		public bool WriteData(object data)
		{
			try
			{
				// Dispatches on file type. The object must be the wrapper type of that format;
				// otherwise the cast throws and the method returns false.
				switch (_FileType)
				{
					case DataFileReader.eFileType.WRD:
						// 쓰기 실패를 그대로 돌려준다
						return WriteBinaryData((UnitRawData)data, _dataHeaderBase.Version);
					// RFD records are unwrapped to their ResultData and written by the overload
					// below.
					case DataFileReader.eFileType.RFD:
						if (!WriteData(((UnitRfdData)data).RfdData)) return false;
						break;
					case DataFileReader.eFileType.WDF:
						if (!WriteWdfData(data)) return false;
						break;

					case DataFileReader.eFileType.SDO:
					case DataFileReader.eFileType.SDE:
					case DataFileReader.eFileType.SEO:
					case DataFileReader.eFileType.ZMF:
						if (!WriteSmData(data)) return false;
						break;

					case DataFileReader.eFileType.ZSharp:
						if (!WriteZSharpData(data)) return false;
						break;
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// RfdResultData를 파일에 쓰기
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool WriteData(ResultData data)
        {
            try
            {
                // The struct bytes are written without a length prefix or flush, and DataCount is
                // not changed.
                byte[] buf = CoSerialize.StructureToByteArray(data);
                _fileStream.Write(buf, 0, buf.Length);
            }
            catch (Exception)
            {
				return false;
            }

            return true;
        }



        /// <summary>
        /// SDO, SDE, SEO, ZMF 파일 데이터 쓰기
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool WriteSmData(object data)
        {
            try
            {
                // Wrapper objects are unwrapped to the raw struct they carry; any other object is
                // serialized as given.
                if (data is UnitSMData)
                {
                    data = ((UnitSMData)data).RawData;
                }
                else if (data is UnitSMEisData)
                {
                    data = ((UnitSMEisData)data).RawDataBase.RawData;
                }
                else if (data is ZmfData)
                {
                    data = ((ZmfData)data).RawData;
                }
                // 읽기(DataFileReader.ReadZmfRawData)의 반대: 없는 vdcrng, Aux 는 버린다
                if (_ZmfOld && data is stDefBzaTestData d)
                {
                    data = new stDefBzaTestData20 { mType = d.mType, TestTime = d.TestTime, nCycle = d.nCycle, CycleTime = d.CycleTime, nTaskNo = d.nTaskNo, TaskTime = d.TaskTime,
                        iacrng = d.iacrng, fFreq = d.fFreq, real = d.real, img = d.img, Idc = d.Idc, Vdc = d.Vdc, Veoc = d.Veoc, Temperature = d.Temperature };
                }

                // Written without a length prefix or flush; DataCount is not changed.
                byte[] buf = CoSerialize.StructureToByteArray(data);
                _fileStream.Write(buf, 0, buf.Length);
            }
            catch (Exception)
            {
				return false;
            }

            return true;
        }
        /// <summary>
        /// WDF 파일 데이터 쓰기
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool WriteWdfData(object data)
        {
            try
            {
                // UnitWdfDcData and UnitSMEisData are unwrapped to their raw structs; anything
                // else is serialized as given.
                if (data is UnitWdfDcData)
                {
                    data = ((UnitWdfDcData)data).RawData;
                }
                else if (data is UnitSMEisData)
                {
                    data = ((UnitSMEisData)data).RawDataBase.RawData;
                }

                byte[] buf = CoSerialize.StructureToByteArray(data);
                _fileStream.Write(buf, 0, buf.Length);
            }
            catch (Exception)
            {
				return false;
            }

            return true;
        }

        public bool WriteZSharpData(object data)
        {
            try
            {
                // ToLine builds Line from the data fields. The line goes through the StreamWriter
                // created by WriteHeader(List<string>), so without that header the writer is null
                // and false is returned.
                ZSharpData zSharpData = (ZSharpData)data;
                zSharpData.ToLine();
                _streamWriter.WriteLine(zSharpData.Line);

            }
            catch (Exception)
            {
				return false;
            }

            return true;
        }

        /// <summary>
        /// GridCycRowData 파일 쓰기
        /// </summary>
        /// <param name="gcrd"></param>
        /// <returns></returns>
        public bool WriteData(GridCycRowData gcrd)
        {
            try
            {
                // Writes the End flag first. An end row stores only this one byte and returns
                // false; any other row follows the flag with Index and the values in this fixed
                // order.
                BinaryWriter bw = new BinaryWriter(_fileStream);
                bw.Write(gcrd.End);
                if (gcrd.End) return false;
                bw.Write(gcrd.Index);
                bw.Write(gcrd.CycNo);
                bw.Write(gcrd.ChgQ);
                bw.Write(gcrd.DchgQ);
                bw.Write(gcrd.AccQ);
                bw.Write(gcrd.ChgE);
                bw.Write(gcrd.DchgE);
                bw.Write(gcrd.AccE);
                bw.Write(gcrd.CEff);
                bw.Write(gcrd.EEff);
                bw.Write(gcrd.MaxV);
                bw.Write(gcrd.ChgLV);
                bw.Write(gcrd.DchgLV);
                bw.Write(gcrd.ChgQs);
                bw.Write(gcrd.DchgQs);
            }
            catch (Exception)
            {
				return false;
            }

            return true;
        }

        /// <summary>
        /// WRD version 1.1 Binary 파일에 채널 1개분 한줄의 데이터 쓰기
        /// </summary>
        /// <param name="urd"></param>
        /// <returns></returns>
        public bool WriteBinaryData1100(UnitRawData urd)
        {
            try
            {
                // Fields go out in this fixed order with no record header. Enums are written as
                // single bytes and IRangeString as a length-prefixed string, so the record size
                // varies with that string.
                BinaryWriter bw = new BinaryWriter(_fileStream);
                
                  bw.Write(urd.Channel);
                  bw.Write(urd.TestTime.Ticks);
                  bw.Write(urd.StepTime.Ticks);
                  bw.Write(urd.CycleTime.Ticks);
                  bw.Write(urd.StepIndex);
                  bw.Write(urd.TotalStep);
                  bw.Write(urd.CycleIndex);
                  bw.Write((byte)urd.RunStatus);
                  bw.Write((byte)urd.RunningStatus);
                  bw.Write((byte)urd.CellStatus);
                  bw.Write(urd.IRange);
                bw.Write(urd.IRangeString);
                bw.Write(urd.Voltage);
                  bw.Write(urd.Current);
                  bw.Write(urd.Auxiliary);
                  bw.Write(urd.Temperature);
                  bw.Write(urd.Ocp);
                // Flushed after every record so that others reading the shared file can see it.
                DataCount++;
                _fileStream.Flush();
            }
            catch (Exception)
            {
				return false;
            }

            return true;
        }

        /// <summary>
        /// WRD version 1.2 Binary 파일에 채널 1개분 한줄의 데이터 쓰기
        /// </summary>
        /// <param name="urd"></param>
        /// <returns></returns>
        public bool WriteBinaryData1200(UnitRawData urd, int index)
        {
            try
            {
                BinaryWriter bw = new BinaryWriter(_fileStream);
                // The start offset of this record is written as its last field, so each 1.2 record
                // ends with the position where it began.
                long posindex = _fileStream.Position;

                // WriteBinaryData always passes 0 here; the wall-clock write time comes next.
                bw.Write(index);
                bw.Write(DateTime.Now.Ticks);
                bw.Write(urd.Channel);
                bw.Write(urd.TestTime.Ticks);
                bw.Write(urd.StepTime.Ticks);
                bw.Write(urd.CycleTime.Ticks);
                bw.Write(urd.StepIndex);
                bw.Write(urd.TotalStep);
                bw.Write(urd.CycleIndex);
                bw.Write((byte)urd.RunStatus);
                bw.Write((byte)urd.RunningStatus);
                bw.Write((byte)urd.CellStatus);
                bw.Write(urd.IRange);
                bw.Write(urd.IRangeString);
                bw.Write(urd.Voltage);
                bw.Write(urd.Current);
                bw.Write(urd.ChargeQ);
                bw.Write(urd.DischargeQ);
                bw.Write(urd.ChargeE);
                bw.Write(urd.DischargeE);
                bw.Write(urd.Auxiliary);
                bw.Write(urd.Temperature);
                bw.Write(urd.Ocp);
                bw.Write(posindex);

                DataCount++;
                _fileStream.Flush();
            }
            catch (Exception)
            {
				return false;
            }

            return true;
        }

        /// <summary>
        /// WRD version 1.3 Binary 파일에 채널 1개분 한줄의 데이터 쓰기
        /// </summary>
        /// <param name="urd"></param>
        /// <returns></returns>
        public bool WriteBinaryData1300(UnitRawData urd)
        {
            try
            {
                BinaryWriter bw = new BinaryWriter(_fileStream);

                // Same as 1.2 but without the index and the trailing start offset; the first field
                // is the wall-clock write time.
                bw.Write(DateTime.Now.Ticks);
                bw.Write(urd.Channel);
                bw.Write(urd.TestTime.Ticks);
                bw.Write(urd.StepTime.Ticks);
                bw.Write(urd.CycleTime.Ticks);
                bw.Write(urd.StepIndex);
                bw.Write(urd.TotalStep);
                bw.Write(urd.CycleIndex);
                bw.Write((byte)urd.RunStatus);
                bw.Write((byte)urd.RunningStatus);
                bw.Write((byte)urd.CellStatus);
                bw.Write(urd.IRange);
                bw.Write(urd.IRangeString);
                bw.Write(urd.Voltage);
                bw.Write(urd.Current);
                bw.Write(urd.ChargeQ);
                bw.Write(urd.DischargeQ);
                bw.Write(urd.ChargeE);
                bw.Write(urd.DischargeE);
                bw.Write(urd.Auxiliary);
                bw.Write(urd.Temperature);
                bw.Write(urd.Ocp);

                // WriteTime 필드가 추가됨 
                DataCount++;
                _fileStream.Flush();
            }
            catch (Exception)
            {
				return false;
            }
            return true;
        }

        /// <summary>
        /// WRD version 1.4 Binary 파일에 채널 1개분 한줄의 데이터 쓰기<br></br>
        /// 2022년 04월에 Version 1.4로 업그레이드시 데이터는 변경이 거의 없으나 저장되는 값을 Byte단위로 압축하여 저장하도록 하였다.
        /// </summary>
        /// <param name="urd"></param>
        /// <returns></returns>
        public bool WriteBinaryData1400(UnitRawData urd)
        {
            try
            {
                BinaryWriter bw = new BinaryWriter(_fileStream);

                // 1.4 는 stUnitFileDataOld, 1.5 는 stUnitFileData (ReadBinary 의 버전별 구조체)
                object unitFileData = _dataHeaderBase.Version == "1.4.0.0" ? new stUnitFileDataOld(127, urd) : new stUnitFileData(127, urd);
                // The struct bytes are deflate-compressed and written after a 4-byte length
                // prefix, so each record's size can be read first; e.g. 60 compressed bytes make a
                // 64-byte record.
                byte[] rawData = CoCompress.DeflateCompress(CoSerialize.StructureToByteArray(unitFileData));
                bw.Write(rawData.Length);
                _fileStream.Write(rawData, 0, rawData.Length);

                DataCount++;
                _fileStream.Flush();
            }
            catch (Exception)
            {
				return false;
            }
            return true;
        }

        /// <summary>
        /// WRD version별 데이터 쓰기
        ///    
        /// </summary>
        /// <param name="urd"></param>
        /// <returns></returns>
        public bool WriteBinaryData(UnitRawData urd)
        {
            bool res = false;
            // 1.4 and 1.5 both go to WriteBinaryData1400, which picks the struct by version. Any
            // other version, 1.6 included, stores the index of the record's range name within the
            // header's IRangeString, or -1 if the name is absent.
            if (_dataHeaderBase.Version == "1.1.0.0")
            {
                res = WriteBinaryData1100(urd);
            }
            else if (_dataHeaderBase.Version == "1.2.0.0")
            {
                res = WriteBinaryData1200(urd, 0);
            }
            else if (_dataHeaderBase.Version == "1.3.0.0")
            {
                res = WriteBinaryData1300(urd);
            }
            else if (_dataHeaderBase.Version == "1.4.0.0" || _dataHeaderBase.Version == "1.5.0.0")
            {
                res = WriteBinaryData1400(urd);
            }
            else
            {
                // 1.6 (및 Import) 는 stCoSampleData 를 압축 없이 기록한다
                res = WriteBinaryData(new stCoSampleData(urd, _dataHeaderValues.IRangeString.IndexOf(urd.IRangeString)));
            }

            return res;

        }

        public bool WriteBinaryData(stCoSampleData sdata)
        {
            try
            {
                BinaryWriter bw = new BinaryWriter(_fileStream);

                // Written uncompressed and without a length prefix, so each record has the
                // struct's fixed size.
                byte[] data = CoSerialize.StructureToByteArray(sdata);
                _fileStream.Write(data, 0, data.Length);

                DataCount++;
                _fileStream.Flush();
            }
            catch (Exception)
            {
				return false;
            }

            return true;
        }

        /// <summary>
        /// WRD version별 데이터 쓰기
        /// </summary>
        /// <param name="urd"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public bool WriteBinaryData(UnitRawData urd, string version)
        {
            // Same selection as the single-argument overload, but it uses the given version, which
            // WriteData takes from _dataHeaderBase.
            bool res = false;
            if (version == "1.1.0.0")
            {
                res = WriteBinaryData1100(urd);
            }
            else if (version == "1.2.0.0")
            {
                res = WriteBinaryData1200(urd, 0);
            }
            else if (version == "1.3.0.0")
            {
                res = WriteBinaryData1300(urd);
            }
            else if (version == "1.4.0.0" || version == "1.5.0.0")
            {
                res = WriteBinaryData1400(urd);
            }
            else
            {
                // 1.6 (및 Import) 는 stCoSampleData 를 압축 없이 기록한다
                res = WriteBinaryData(new stCoSampleData(urd, _dataHeaderValues.IRangeString.IndexOf(urd.IRangeString)));
            }

            return res;
        }

        public bool WriteBinaryData(byte[] buff)
        {
            try
            {
                // The buffer is treated as one ready-made record: it is counted once and flushed
                // through to disk.
                _fileStream.Write(buff, 0, buff.Length);
                DataCount++;
                _fileStream.Flush(true);
            }
            catch (Exception)
            {
				return false;
            }
            return true;
        }

        /// <summary>
        /// Data 파일 Header에 마지막 기록 시간과 Data Count를 기록한다. <br></br>
        /// BackUp file만 정상적으로 닫힌것임을 알 수 있다.
        /// </summary>
        ///<param name="stat"></param>
        /// <returns></returns>
        public bool DataFinalize(eCoDevRunStatus stat )
        {
            // Reloads the header values from the file first, so values changed only in memory
            // since the last header write are replaced by the stored ones.
            ReadHeader();
            // Paused records PauseTime, Stopped changes only the status and count, and any other
            // status records EndTime; every branch stores the current DataCount.
            if (stat == eCoDevRunStatus.Paused)
            {
                _dataHeaderValues.PauseTime = DateTime.Now;
                _dataHeaderValues.DataCount = DataCount;
                _dataHeaderValues.LastRunStatus = stat;
            }
            else if (stat == eCoDevRunStatus.Stopped)
            {
                _dataHeaderValues.LastRunStatus = stat;
                _dataHeaderValues.DataCount = DataCount;
            }
            else
            {
                _dataHeaderValues.EndTime = DateTime.Now;
                _dataHeaderValues.DataCount = DataCount;
                _dataHeaderValues.LastRunStatus = stat;
            }

            // Rewrites the header region at offset 0. A header grown beyond HeaderSize is
            // rejected, and the file keeps its previous header.
            if (!WriteWrdHeader())
            {
                // 거절된 헤더 자리(0)에 다음 Data 가 덮어쓰지 않도록 끝으로
                GotoEndofStream();
                return false;
            }
            GotoEndofStream();
            return true;
        }        

        /// <summary>
        /// 파일을 다고, 메모리에 보관된 데이터를 모두 파일에 쓴 후 닫는다.
        /// </summary>
        public void Close()
        {
            // The StreamWriter is closed first so its buffered ZSharp text reaches the file. This
            // also closes the stream, and closing an already closed FileStream again does nothing.
            if (_streamWriter != null)
            {
                _streamWriter.Close();
            }
            if (_fileStream != null)
            {
                _fileStream.Close();
            }
        }





    }
}
