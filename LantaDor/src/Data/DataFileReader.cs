/*
 * Reads battery test data from a file or a memory stream: Open and OpenMemoryStream pick a format
 * from the extension, call that format's header reader, and record whether header values came
 * back. Every reader works on the one shared _mainStream and advances its position, so the calls
 * must follow the file's layout: header objects first, then whatever follows them. Read
 * deserializes a single object at the current position and moves the stream back if that fails,
 * which lets a caller try another interpretation at the same offset. ReadWrdHeader accepts three
 * header layouts, and RFD headers are turned into the same DataHeaderValues shape with a schedule
 * built in place. After a successful Open, the schedule's IR steps are indexed into IrStepDict.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Runtime.Serialization.Formatters.Binary;

using System.Linq;

using CommonLib;

using WbcsData;
using LantaDor.Data;

using LantaDor.Data.SMData;

namespace LantaDor.Data
{
    public partial class DataFileReader
    {
        /// <summary>
        /// Creates the formatter that Read deserializes with; _UnitC keeps its default of false.
        /// </summary>
        public DataFileReader()
        {
            _BinaryFormatter = new BinaryFormatter();
        }

        /// <summary>
        /// Same as the default constructor, but also stores the unitC flag in _UnitC.
        /// </summary>
        public DataFileReader(bool unitC)
        {
            _BinaryFormatter = new BinaryFormatter();
            _UnitC = unitC;
        }

        /// <summary>
        /// The stream that every header reader, Read, FilePosition and the Percent properties use.
        /// Open assigns a FileStream and OpenMemoryStream assigns the caller's stream, so it stays
        /// null until one of them runs.
        /// </summary>
        System.IO.Stream _mainStream;
        
        BZMData.FileResult _ZmfFile = null;

        /// <summary>
        /// Only Open sets this; OpenMemoryStream leaves it unchanged.
        /// </summary>
        string _filename;

        /// <summary>
        /// Read assigns a new Binder to this formatter on every call, so a Binder set from outside
        /// lasts only until the next Read.
        /// </summary>
        BinaryFormatter _BinaryFormatter;
        /// <summary>
        /// Set from the file extension by Open or OpenMemoryStream; an unrecognised extension
        /// becomes WRD. ReadHeader branches on it.
        /// </summary>
        eFileType _FileType;
        eZSharpType _zsharpType;

        /// <summary>
        /// RfdDataFile.ReadHeader fills this by ref while an RFD header is read; the public
        /// RfdHeader property below exposes it and can also overwrite it.
        /// </summary>
        RfdDataFile.RfdHeader _RfdHeader;

        WEM_File_ResHeader _SmFileHeader;

        public RfdDataFile.RfdHeader RfdHeader { get { return _RfdHeader; } set { _RfdHeader = value; } }

        byte[] _SmHeader;
        byte[] _WdfHeader = null;
        List<string> _ZSharpHeader = null;
        

        public byte[] SmHeader
        {
            get { return _SmHeader; }
        }

        public byte[] WdfHeader
        {
            get { return _WdfHeader; }
        }

        /// <summary>
        /// ReadWrdHeader fills this with the raw bytes from offset 0 up to HeaderSize, which is the
        /// whole header region as stored in the file. It is null until that happens.
        /// </summary>
        public byte[] ByteHeader
        {
            get { return _byteHeader; }
        }

        public List<string> ZSharpHeader
        {
            get { return _ZSharpHeader; }
        }
        byte[] _byteHeader;


        #region MPR/MPT 파일을 위한 구조체
        // MPR/MPT 데이터
        byte[] _mprData = null;
        int _mprDataLength = 0;
        int _mprDataOffset = 0;
        int _mprDataIndex = 0;
        Dictionary<string, BiologicData.DataCols> _mprColDict = new Dictionary<string, BiologicData.DataCols>();

        int _mprDevice = -1;

        List<int> _mprCtrlTypeList = null;
        int _PrevCycNo = -1;
        List<string> _mptCtrlTypeList = null;

        TimeSpan _PrevTestTime = new TimeSpan(0);
        TimeSpan _PrevStepTime = new TimeSpan(0);
        #endregion

        #region WAD 특정값

        float _StepTime = 0.0f;
        float _CycleTime = 0.0f;
        int _CycDataCnt = 0;
        TimeSpan _PrevCycTime = new TimeSpan(0);
        int _CycChgDataCnt = 0;
        int _CycDchgDataCnt = 0;
        float _PrevTime = 0.0f;
        int _TotalStep = 0;
        int _PrevTotalStep = -1;
        double _PrevVolt = 0.0f;
        double _PrevCurr = 0.0f;
        double _prevQ = 0;

        bool _FirstCycData = false;
        bool _FirstStepData = false;
        bool _FirstCycle = true;
        bool _ChangeStep = false;
        int _StepNo = -1;
        double _prevChgQ = 0;
        double _prevDchgQ = 0;
        double _prevAbsQ = 0;
        double _prevStepQM = 0;
        double _prevStepQP = 0;
        double _PrevAccQ = 0;
        double _PrevChgEgy = 0;
        double _PrevDchgEgy = 0;
        double _PrevAccEgy = 0;

        double _PrevMaxV = 0;
        double _PrevMinV = 0;
        double _PrevChgVAvg = 0;
        double _PrevDchgVAvg = 0;
        double _PrevVAvg = 0;
        double _PrevChgLastV = 0;
        double _PrevDchgLastV = 0;
        double _Q0 = 0;
        double _ChQ0 = 0;
        double _DchQ0 = 0;


        double _PrevChgPwr = 0.0;
        double _PrevDchgPwr = 0.0;

        double _PrevAccAbsQ = 0.0;

        double _FirstStepV = 0;

        double _FirstStepQ = 0;

        #endregion

        #region MP 시리즈 특정값
        int _CurrCycle = 0;
        double _Ocp = 0.0;
        #endregion

        public int CurrCycle { get { return _CurrCycle; } }

        /// <summary>
        /// Holds the count of records read so far, starting from zero.
        /// </summary>
        long _DataCount = 0;

        bool _GenData;

        bool _UnitC = false;

        
        List<UnitReportGeneralData> _urgdList = null;
        List<UnitReportCycleData> _urcdList = null;
        List<UnitSMEisData> _usedList = null;

        /// <summary>
        /// Open and OpenMemoryStream set this to true only when their header reader returned
        /// non-null values.
        /// </summary>
        bool _IsHeader = false;
        public bool IsHeader { get { return _IsHeader; } }

        DataHeaderBase _dataHeaderBase;
        DataHeaderValues _dataHeaderValues;
        /// <summary>
        /// Maps a schedule step index to an object[] of { Value2 as double, Segment * 2 as int }
        /// for each IR step. Open builds it whenever the header has a seqDataSet, and
        /// OpenMemoryStream does not touch it.
        /// </summary>
        Dictionary<int, object> _irStepDict;

        /// <summary>
        /// Exposed through BatchSchs and null until assigned.
        /// </summary>
        WEM_File_Seq[] _BatchSchs;
        WEM_File_Seq0[] _WdfBatchSchs;

        bool _FindZSharpData;
        int _zsharpDataIndex;

        StreamReader _streamReader;
        int _textfiletype;

        UnitRawData _preRawData;
        /// <summary>
        /// Starts as an empty UnitRawData instead of null.
        /// </summary>
        UnitRawData Lasturd = new UnitRawData();

        public WEM_File_Seq[] BatchSchs { get { return _BatchSchs; } }

        public WEM_File_Seq0[] WdfBatchSchs { get { return _WdfBatchSchs; } }

        /// <summary>
        /// Returns 0 while no stream is open, so callers need no null check.
        /// </summary>
        public long FileLength
        {

            get
            {
                if (_mainStream != null) return _mainStream.Length;

                return 0;
            }
        }

        /// <summary>
        /// The getter returns 0 with no stream open, but the setter needs an open stream: it writes
        /// _mainStream.Position directly.
        /// </summary>
        public long FilePosition
        {
            get
            {
                if (_mainStream != null) return _mainStream.Position;

                return 0;

            }
            set
            {

                _mainStream.Position = value;
            }

        }

        /// <summary>
        /// Returns progress as a whole percentage of the stream read, truncated toward zero. For
        /// example, position 250 of 1000 gives 25, and 999 of 1000 gives 99.9, which becomes 99. An
        /// absent or empty stream returns 0 rather than dividing by a zero length.
        /// </summary>
        public int Percent
        {
            get
            {
                if (_mainStream == null || _mainStream.Length == 0) return 0;
                return (int)(((double)FilePosition / FileLength) * 100);
            }
        }

        /// <summary>
        /// Same ratio as Percent without truncation, so position 999 of 1000 gives 99.9.
        /// </summary>
        public double PercentDouble
        {
            get
            {
                if (_mainStream == null || _mainStream.Length == 0) return 0.0;
                return (((double)FilePosition / FileLength) * 100);
            }
        }

        public eFileType FileType
        {
            get
            {
                return _FileType;
            }
        }

        /// <summary>
        /// Reads through _dataHeaderBase, so this throws NullReferenceException while that field is
        /// still null, for example before any header reader has set it.
        /// </summary>
        public string Version
        {
            get
            {
                return _dataHeaderBase.Version;
            }
        }

        public DataHeaderBase DataHeaderBase
        {
            get
            {
                return _dataHeaderBase;
            }
        }

        public DataHeaderValues DataHeaderValues
        {
            get
            {
                return _dataHeaderValues;
            }
        }

        public List<UnitReportGeneralData> UrgdList
        {
            get
            {
                return _urgdList;
            }
        }
        public List<UnitReportCycleData> UrcdList
        {
            get
            {
                return _urcdList;
            }
        }
        public List<UnitSMEisData> UsedList
        {
            get
            {
                return _usedList;
            }
        }

        /// <summary>
        /// Starts empty; GetDataCount and UrdbList both report on this same list instance.
        /// </summary>
        List<UnitRawDataBase> _rdList = new List<UnitRawDataBase>();
        List<UnitErrorLog> _ErrList = new List<UnitErrorLog>();

        public List<UnitRawDataBase> UrdbList { get { return _rdList; } }

        public List<UnitErrorLog> ErrList { get { return _ErrList; } }

        public Dictionary<int, object> IrStepDict
        {
            get
            {
                return _irStepDict;
            }
        }

        /// <summary>
        /// Looks only at the first SeqData in the set. For each step of its schedule whose control
        /// type is IR, it adds an entry keyed by the step's position in SchStepList. For example,
        /// if step 3 is IR with Value2 0.5 and Segment 4, the result holds ret[3] = { 0.5, 8 }. An
        /// empty SeqDataList, a null first SeqData or a null SchData all give an empty dictionary.
        /// </summary>
        Dictionary<int, object> GetIRStepIndexDict(LantaDor.Sequence.Schedule.SeqDataSet seqDataSet)
        {
            Dictionary<int, object> ret = new Dictionary<int, object>();

            if (seqDataSet.SeqDataList.Count > 0)
            {
                LantaDor.Sequence.Schedule.SeqData seqData = seqDataSet.SeqDataList[0];

                if (seqData != null)
                {
                    if (seqData.SchData != null)
                    {
                        for (int i = 0; i < seqData.SchData.SchStepList.Count; i++)
                        {
                            if (seqData.SchData.SchStepList[i].Control.Type == LantaDor.Sequence.eCtrlType.IR)
                            {
                                double value = seqData.SchData.SchStepList[i].Control.Value2;
                                // The stored segment is twice the control's Segment value.
                                int segment = seqData.SchData.SchStepList[i].Control.Segment * 2;

                                // Keys come from distinct loop indices, so Add can never meet a
                                // duplicate key.
                                ret.Add(i, new object[] { value, segment });
                            }
                        }
                    }
                }
            }

            return ret;
        }

        public int GetDataCount() { return _rdList.Count; }

        /// <summary>
        /// FileOpen.
        /// </summary>
        /// <param name="filename">파일명</param>

        public bool Open(string filename)
        {
            // Returns true only when the header reader chosen for the extension returned non-null
            // values. Any exception, from opening the file, parsing the header or building the IR
            // map, makes it return false. In that case _mainStream may already point at the newly
            // opened file.
            bool ret = false;

            try
            {

                // Opens read-only with FileShare.ReadWrite, so the file can be read even while
                // another handle still has it open for writing.
                _mainStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                
                _filename = filename;
                
                // Path.GetExtension keeps the leading dot and ToLower makes the match
                // case-insensitive, so "Run.WRD" and "run.wrd" both map to ".wrd", and "data.z#"
                // maps to ".z#".
                switch (Path.GetExtension(filename).ToLower())
                {
                    case ".wrd":
                        _FileType = eFileType.WRD;
                        break;

                    case ".wcd":
                        _FileType = eFileType.WCD;
                        break;

                    case ".rfd":
                        _FileType = eFileType.RFD;	// ram file
                        break;

                    case ".sdo":
                        _FileType = eFileType.SDO;
                        break;

                    case ".sde":
                        _FileType = eFileType.SDE;
                        break;

                    case ".seo":
                        _FileType = eFileType.SEO;
                        break;

                    case ".wdf":
                        _FileType = eFileType.WDF;
                        break;

                    case ".z#":
                        _FileType = eFileType.ZSharp;
                        break;

                    case ".csv":
                        _FileType = eFileType.CSV;
                        break;

                    case ".zmf":
                        _FileType = eFileType.ZMF;
                        break;

                    case ".mpr":
                        _FileType = eFileType.MPR;
                        break;

                    case ".mpt":
                        _FileType = eFileType.MPT;
                        break;

                    default:
                        // 모르는 확장자는 새 reader 와 같이 WRD 로 (앞서 연 파일의 형식이 남지 않도록)
                        _FileType = eFileType.WRD;
                        break;
                }

                // Each header reader starts at offset 0 of the newly opened stream. WRD and WCD
                // share ReadWrdHeader, and SDO, SDE and SEO share ReadSmFileHeader.
                switch (_FileType)
                {
                    case eFileType.WRD:
                        _dataHeaderValues = ReadWrdHeader();
                        break;

                    case eFileType.WCD:
                        _dataHeaderValues = ReadWrdHeader();
                        break;

                    case eFileType.RFD:
                        _dataHeaderValues = ReadRfdHeaderNew();
                        break;
                    case eFileType.SDO:
                    case eFileType.SDE:
                    case eFileType.SEO:
                        _dataHeaderValues = ReadSmFileHeader();
                        break;
                    case eFileType.WDF:
                        _dataHeaderValues = ReadWdfFileHeader();
                        break;
                    case eFileType.ZSharp:
                        _dataHeaderValues = ReadZSharpFileHeader();
                        break;
                    case eFileType.MPR:
                        _dataHeaderValues = ReadMprFileHeader();
                        break;
                    case eFileType.MPT:
                        _dataHeaderValues = ReadMptFileHeader();
                        break;
                    case eFileType.CSV:
                        _dataHeaderValues = ReadTextFileHeader();
                        break;
                    case eFileType.ZMF:
                        _dataHeaderValues = ReadZmfFileHeader();
                        break;
                }


                // _IsHeader and the return value are set by the same null test, so they always
                // agree after a header read that does not throw.
                _IsHeader = _dataHeaderValues == null ? false : true;

                ret = _dataHeaderValues == null ? false : true;

                if (_IsHeader)
                {
                    // The IR map is rebuilt only when the header carries a schedule set; otherwise
                    // _irStepDict keeps whatever it held before.
                    if (_dataHeaderValues.seqDataSet != null)
                        _irStepDict = GetIRStepIndexDict(_dataHeaderValues.seqDataSet);
                }

            }
            catch (Exception)
            {

                return false;
            }


            return ret;
        }

        /// <summary>
        /// Works like Open on a caller-supplied stream, but its switch has no ".mpr" or ".mpt"
        /// case, so those extensions fall to the default WRD. It sets neither _filename nor the IR
        /// map. Parsing starts at the stream's current position, so a stream that has just been
        /// written must be rewound first.
        /// </summary>
        public bool OpenMemoryStream(string ext, MemoryStream ms)
        {


            try
            {

                _mainStream = ms;

                // A null ext throws here; the catch turns that into a false return.
                ext = ext.ToLower();

                switch (ext)
                {
                    case ".wrd":
                        _FileType = eFileType.WRD;
                        break;

                    case ".wcd":
                        _FileType = eFileType.WCD;
                        break;

                    case ".rfd":
                        _FileType = eFileType.RFD;	// ram file
                        break;

                    case ".sdo":
                        _FileType = eFileType.SDO;
                        break;

                    case ".sde":
                        _FileType = eFileType.SDE;
                        break;

                    case ".seo":
                        _FileType = eFileType.SEO;
                        break;

                    case ".wdf":
                        _FileType = eFileType.WDF;
                        break;

                    case ".z#":
                        _FileType = eFileType.ZSharp;
                        break;

                    case ".csv":
                        _FileType = eFileType.CSV;
                        break;

                    case ".zmf":
                        _FileType = eFileType.ZMF;
                        break;

                    default:
                        // 모르는 확장자는 새 reader 와 같이 WRD 로 (앞서 연 파일의 형식이 남지 않도록)
                        _FileType = eFileType.WRD;
                        break;
                }

                switch (_FileType)
                {
                    case eFileType.WRD:
                        _dataHeaderValues = ReadWrdHeader();
                        break;

                    case eFileType.WCD:
                        _dataHeaderValues = ReadWrdHeader();
                        break;

                    case eFileType.RFD:
                        _dataHeaderValues = ReadRfdHeaderNew();
                        break;
                    case eFileType.SDO:
                    case eFileType.SDE:
                    case eFileType.SEO:
                        _dataHeaderValues = ReadSmFileHeader();
                        break;
                    case eFileType.WDF:
                        _dataHeaderValues = ReadWdfFileHeader();
                        break;
                    case eFileType.ZSharp:
                        _dataHeaderValues = ReadZSharpFileHeader();
                        break;
                    case eFileType.CSV:
                        _dataHeaderValues = ReadTextFileHeader();
                        break;
                    case eFileType.ZMF:
                        _dataHeaderValues = ReadZmfFileHeader();
                        break;
                }
                _IsHeader = _dataHeaderValues == null ? false : true;

            }
            catch (Exception)
            {

                return false;
            }


            return _IsHeader;
        }


        /// <summary>
        /// Builds a DataHeader whose EndTime is the RFD end date as DateTime ticks, whose PauseTime
        /// is -1 and whose status is Finished. If the stored fields do not form a valid date, for
        /// example month 0, the DateTime constructor throws. The catch then returns the same header
        /// with EndTime -1. The (int) cast on esec drops any fractional part of the seconds.
        /// </summary>
        private DataHeader MakeRfdDataHeader()
        {

            DataHeader dataHeader = new DataHeader();
            try
            {
                dataHeader.EndTime = new DateTime(_RfdHeader.eyear, _RfdHeader.emonth,
                    _RfdHeader.eday, _RfdHeader.ehh, _RfdHeader.emm, (int)_RfdHeader.esec).Ticks;
                dataHeader.PauseTime = -1;
                dataHeader.LastRunStatus = eCoDevRunStatus.Finished;
            }
            catch (System.Exception)
            {

                dataHeader.EndTime = -1;
                dataHeader.PauseTime = -1;
                dataHeader.LastRunStatus = eCoDevRunStatus.Finished;

                return dataHeader;
            }

            return dataHeader;
        }

        /// <summary>
        /// Deserializes the next object at the stream's current position. On any exception it puts
        /// the position back where it was and returns null, so a failed attempt consumes no bytes.
        /// A successful call leaves the stream just past the object.
        /// </summary>
        public object Read()
        {
            object ret = null;

            long oldPos = _mainStream.Position;
            try
            {
                // Version 1.6 이후 데이터 변환 시의 네임스페이스 문제 해결을 위해 추가
                _BinaryFormatter.Binder = new PreMergeToMergedDeserializationBinder();

                ret = _BinaryFormatter.Deserialize(_mainStream);
            }
            catch (Exception)
            {
                _mainStream.Position = oldPos;
                return null;

            }
            return ret;
        }


        /// <summary>
        /// Read header used in wrd/wcd formats
        /// </summary>
        public DataHeaderValues ReadWrdHeader()
        {
            // Recognises three layouts by the type of the first object. One is a DataFileHeader
            // followed by a DataHeader. Another is an older DataFileHeader1 followed by a
            // DataHeader1, converted field by field into the current types. The third is a single
            // DataHeaderBase whose HeaderData holds deflate-compressed, serialized
            // DataHeaderValues. Every successful branch sets _dataHeaderBase, copies bytes 0 to
            // HeaderSize into _byteHeader and leaves the stream at HeaderSize. An unknown first
            // type, a wrong second type or any exception gives null.
            DataHeaderValues headerValues = null;
            DataHeaderValues1 headerValues1 = null;


            try
            {
                object readTmp;
                readTmp = Read();//file header

                // A null here means the first object could not be deserialized, so the method
                // returns null with the stream unmoved.
                if (readTmp != null)
                {
                    if (readTmp is DataFileHeader)
                    {
                        DataFileHeader fileHeader = (DataFileHeader)readTmp;
                        // Copies the start report's product, name, weight, capacity, area and memo
                        // into the first schedule's Report. An empty SeqDataList throws here, and
                        // the catch below then returns null.
                        fileHeader.SeqDataSet.SeqDataList[0].Report.ProductInfo = fileHeader.StartReport.ProductInfo;
                        fileHeader.SeqDataSet.SeqDataList[0].Report.Name = fileHeader.StartReport.Name;
                        fileHeader.SeqDataSet.SeqDataList[0].Report.CellWeight = fileHeader.StartReport.CellWeight;
                        fileHeader.SeqDataSet.SeqDataList[0].Report.CellCapacity = fileHeader.StartReport.CellCapacity;
                        fileHeader.SeqDataSet.SeqDataList[0].Report.ElectrodeArea = fileHeader.StartReport.ElectrodeArea;
                        fileHeader.SeqDataSet.SeqDataList[0].Report.Memo = fileHeader.StartReport.Memo;
                        object dataTmp = Read();//data(start) header
                        // If the second object is not a DataHeader, headerValues stays null, and
                        // Open then reports failure.
                        if (dataTmp is DataHeader)
                        {
                            DataHeader dataHeader = (DataHeader)dataTmp;
                            headerValues = new DataHeaderValues(fileHeader, dataHeader);

                            // Serializes and deflates the merged values so this DataHeaderBase
                            // holds the same compressed form that the third layout stores in the
                            // file and decompresses.
                            byte[] byHeader = CoCompress.DeflateCompress(CoSerialize.ToByteArray(headerValues));

                            _dataHeaderBase = new DataHeaderBase();
                            _dataHeaderBase.Version = fileHeader.Version;
                            // The position after the two objects is the byte length of the header
                            // region. If they took 4,096 bytes, for example, HeaderSize is 4096
                            // and _byteHeader receives bytes 0 to 4095.
                            _dataHeaderBase.HeaderSize = (int)_mainStream.Position;
                            _dataHeaderBase.HeaderData = byHeader;

                            // Rewinding and then reading HeaderSize bytes both captures the raw
                            // header and puts the stream back at HeaderSize.
                            _mainStream.Seek(0, SeekOrigin.Begin);
                            _byteHeader = new byte[_dataHeaderBase.HeaderSize];
                            _mainStream.Read(_byteHeader, 0, _dataHeaderBase.HeaderSize);

                        }
                    }
                    if (readTmp is DataFileHeader1)
                    {
                        DataFileHeader1 fileHeader1 = (DataFileHeader1)readTmp;
                        DataFileHeader fileHeader = new DataFileHeader();
                        fileHeader1.SeqDataSet.SeqDataList[0].Report.ProductInfo = fileHeader1.StartReport.ProductInfo;
                        fileHeader1.SeqDataSet.SeqDataList[0].Report.Name = fileHeader1.StartReport.Name;
                        fileHeader1.SeqDataSet.SeqDataList[0].Report.CellWeight = fileHeader1.StartReport.CellWeight;
                        fileHeader1.SeqDataSet.SeqDataList[0].Report.CellCapacity = fileHeader1.StartReport.CellCapacity;
                        fileHeader1.SeqDataSet.SeqDataList[0].Report.ElectrodeArea = fileHeader1.StartReport.ElectrodeArea;
                        fileHeader1.SeqDataSet.SeqDataList[0].Report.Memo = fileHeader1.StartReport.Memo;


                        fileHeader.AppVer = fileHeader1.AppVer;
                        fileHeader.BaseTick = fileHeader1.BaseTick;
                        fileHeader.DeviceType = fileHeader1.DeviceType;
                        fileHeader.FileName = fileHeader1.FileName;
                        fileHeader.FirmVer = fileHeader1.FirmVer;
                        fileHeader.Format = fileHeader1.Format;
                        fileHeader.Model = fileHeader1.Model;
                        fileHeader.OrderNo = fileHeader1.OrderNo;
                        fileHeader.SerialNo = fileHeader1.SerialNo;
                        fileHeader.SIFVersion = fileHeader1.SIFVersion;
                        fileHeader.StartTime = fileHeader1.StartTime;
                        fileHeader.UnitCoulomb = fileHeader1.UnitCoulomb;
                        fileHeader.Version = fileHeader1.Version;

                        // Rebuilds the schedule set from the old file name and range set. ToList
                        // copies the list itself, while the SeqData objects inside it are shared
                        // with fileHeader1.
                        fileHeader.SeqDataSet = new LantaDor.Sequence.Schedule.SeqDataSet(fileHeader1.SeqDataSet.FileName, fileHeader1.SeqDataSet.RangeItemSet);
                        fileHeader.SeqDataSet.SeqDataList = fileHeader1.SeqDataSet.SeqDataList.ToList();

                        readTmp = Read();//data(start) header
                        if (readTmp is DataHeader1)
                        {
                            DataHeader1 dataHeader1 = (DataHeader1)readTmp;
                            DataHeader dataHeader = new DataHeader();

                            dataHeader.ColumnList = dataHeader1.ColumnList.ToList();
                            dataHeader.DataCount = dataHeader1.DataCount;
                            dataHeader.EndTime = dataHeader1.EndTime;
                            // DataHeader1 supplies no run status or pause time, so these are set
                            // to None and -1.
                            dataHeader.LastRunStatus = eCoDevRunStatus.None;
                            dataHeader.PauseTime = -1;

                            headerValues = new DataHeaderValues(fileHeader, dataHeader);

                            byte[] byHeader = CoCompress.DeflateCompress(CoSerialize.ToByteArray(headerValues));

                            _dataHeaderBase = new DataHeaderBase();
                            _dataHeaderBase.Version = fileHeader.Version;
                            _dataHeaderBase.HeaderSize = (int)_mainStream.Position;
                            _dataHeaderBase.HeaderData = byHeader;

                            _mainStream.Seek(0, SeekOrigin.Begin);
                            _byteHeader = new byte[_dataHeaderBase.HeaderSize];
                            _mainStream.Read(_byteHeader, 0, _dataHeaderBase.HeaderSize);

                        }
                    }

                    else if (readTmp is DataHeaderBase)//data(start) header
                    {
                        // The first object is the stored DataHeaderBase itself, and HeaderData
                        // holds the compressed DataHeaderValues.
                        _dataHeaderBase = (DataHeaderBase)readTmp;

                        byte[] byHeader = CoCompress.DeflateDeCompress(_dataHeaderBase.HeaderData);

                        // When HeaderSize is exactly 1024 * 1024 (1,048,576), the decompressed
                        // bytes are not deserialized. Instead the method builds placeholder values
                        // with one empty SeqData and a blank TestReport, so SeqDataList[0].Report
                        // still exists for callers.
                        if (_dataHeaderBase.HeaderSize == (1024 * 1024))
                        {
                            headerValues = new DataHeaderValues();
                            headerValues.seqDataSet = new LantaDor.Sequence.Schedule.SeqDataSet();
                            headerValues.seqDataSet.SeqDataList.Add(new LantaDor.Sequence.Schedule.SeqData());
                            headerValues.seqDataSet.SeqDataList[0].Report = new TestReport();
                        }
                        else
                        {
                            headerValues = CoSerialize.ToObject<DataHeaderValues>(byHeader, new PreMergeToMergedDeserializationBinder());
                        }

                        _mainStream.Position = _dataHeaderBase.HeaderSize;
                        // Rewinds and copies the header bytes, so the stream ends at HeaderSize
                        // after the Read.
                        _mainStream.Seek(0, SeekOrigin.Begin);
                        _byteHeader = new byte[_dataHeaderBase.HeaderSize];
                        _mainStream.Read(_byteHeader, 0, _dataHeaderBase.HeaderSize);
                    }
                }
            }
            catch (Exception)
            {

                // Decompression or deserialization failures land here, with the stream left
                // wherever the failing call stopped.
                return null;
            }

            return headerValues;
        }

        /// <summary>
        /// Reads the next object and returns it as a DataFileTail. If Read fails, the result is
        /// null. A non-null object of another type makes the cast throw, and the catch returns
        /// null, but the stream has then already moved past that object.
        /// </summary>
        public DataFileTail ReadDataFileTail()
        {
            DataFileTail dataFileTail = null;
            try
            {
                object readTmp;

                readTmp = Read();

                if (readTmp != null || readTmp is DataFileTail)
                {
                    dataFileTail = (DataFileTail)readTmp;

                }
            }
            catch (Exception)
            {

                return null;
            }


            return dataFileTail;
        }

        /// <summary>
        /// wrd/wcd(Bin) 파일일 경우..
        /// </summary>

        private DataHeader ReadBinHeader()
        {
            // Always returns a non-null DataHeader: the deserialized one, or a new empty one when
            // the next object is missing or of another type. When the type is wrong, the position
            // is restored so that object can be read again; a failed Read has already restored it.
            DataHeader dataHeader = null;

            long oldPos = _mainStream.Position;
            object readTmp = Read();//data(start) header
            if (readTmp != null)
            {
                if (readTmp is DataHeader)
                {
                    dataHeader = (DataHeader)readTmp;
                }
                else
                {
                    _mainStream.Position = oldPos;
                    dataHeader = new DataHeader();
                }
            }
            else
            {
                dataHeader = new DataHeader();
            }
            return dataHeader;
        }


        /// <summary>
        /// Read Header댜입에  따른 Header Read
        /// </summary>
        public DataHeaderValues ReadHeader()
        {
            // Only RFD files are handled, by re-reading the header from the current position;
            // every other file type returns null.
            DataHeaderValues ret = null;

            if (_FileType == eFileType.RFD)
                ret = ReadRfdHeader();


            return ret;
        }

        /// <summary>
        /// Parses the RFD header through RfdDataFile.ReadHeader and returns null if that reports
        /// false. Its body does the same as ReadRfdHeaderNew, which is the one Open and
        /// OpenMemoryStream call; this one is reached through ReadHeader.
        /// </summary>
        private DataHeaderValues ReadRfdHeader()
        {
            DataHeaderValues headerValues = null;

            long oldPos = _mainStream.Position;

            try
            {
                if (!RfdDataFile.ReadHeader(_mainStream, ref _RfdHeader))
                    return null;

                _dataHeaderBase = new DataHeaderBase();
                // Forms the version text by appending the header's Ver to "Rfd_V1.", so Ver 3
                // gives "Rfd_V1.3".
                _dataHeaderBase.Version = string.Format("{0}{1}", @"Rfd_V1.", _RfdHeader.Ver);

                headerValues = new DataHeaderValues();
                // For a FileStream this is the name it was opened with; any other stream gives an
                // empty string.
                headerValues.FileName = _mainStream is FileStream ? ((FileStream)_mainStream).Name : "";

                DateTime endTime;
                DateTime startTime;

                TryDateTime(_RfdHeader, out startTime, out endTime);

                headerValues.StartTime = startTime;
                headerValues.EndTime = endTime;
                headerValues.PauseTime = DateTime.MaxValue;              
                headerValues.LastRunStatus = eCoDevRunStatus.Finished; 
                headerValues.Format = DataFile.eFormat.RfdData;
                // The header carries no record count, so DataCount is set to -1L instead of a
                // count.
                headerValues.DataCount = -1L;

                // Schedule File Information이 없으므로... 생성해준다.
                TestReport tr = new TestReport();
                tr.CellWeight = _RfdHeader.weight <= 0 ? 1.0f : _RfdHeader.weight;  // in order to prevent be zero when the weight is zero
                tr.Memo = ConvToString(_RfdHeader.memo);
                tr.Name = ConvToString(_RfdHeader.tester);
                tr.CRate = _RfdHeader.crate.ToString();
                tr.SchMaker = ConvToString(_RfdHeader.CycMaker);
                tr.ProductInfo = ConvToString(_RfdHeader.sampleno);

                LantaDor.Sequence.Schedule.SeqData seqData = new LantaDor.Sequence.Schedule.SeqData();
                seqData.Report = tr;

                // The set is built with the schedule file name, a null range set and exactly one
                // SeqData, so code that reads SeqDataList[0].Report finds this report.
                LantaDor.Sequence.Schedule.SeqDataSet seqDataSet = new LantaDor.Sequence.Schedule.SeqDataSet(ConvToString(_RfdHeader.schfilename), null);
                seqDataSet.SeqDataList = new List<LantaDor.Sequence.Schedule.SeqData>();
                seqDataSet.SeqDataList.Add(seqData);

                headerValues.seqDataSet = seqDataSet;


            }
            catch (Exception)
            {

                return null;
            }
            return headerValues;

        }

        /// <summary>
        /// Called by Open and OpenMemoryStream for RFD files. It fills _RfdHeader and
        /// _dataHeaderBase, sets the times from TryDateTime, PauseTime to DateTime.MaxValue, the
        /// status to Finished and DataCount to -1. It also builds a one-entry schedule set around a
        /// TestReport taken from the header. It returns null if the header cannot be parsed or
        /// anything throws.
        /// </summary>
        private DataHeaderValues ReadRfdHeaderNew()
        {
            DataHeaderValues headerValues = null;

            long oldPos = _mainStream.Position;

            try
            {
                if (!RfdDataFile.ReadHeader(_mainStream, ref _RfdHeader))
                    return null;

                _dataHeaderBase = new DataHeaderBase();
                _dataHeaderBase.Version = string.Format("{0}{1}", @"Rfd_V1.", _RfdHeader.Ver);

                headerValues = new DataHeaderValues();
                // Memory streams have no name, so FileName becomes an empty string for them.
                headerValues.FileName = _mainStream is FileStream ? ((FileStream)_mainStream).Name : "";

                DateTime endTime;
                DateTime startTime;

                TryDateTime(_RfdHeader, out startTime, out endTime);

                headerValues.StartTime = startTime;
                headerValues.EndTime = endTime;
                headerValues.PauseTime = DateTime.MaxValue;
                headerValues.LastRunStatus = eCoDevRunStatus.Finished; ;
                headerValues.Format = DataFile.eFormat.RfdData;
                headerValues.DataCount = -1L;

                // Schedule File Information이 없으므로... 생성해준다.
                TestReport tr = new TestReport();
                tr.CellWeight = _RfdHeader.weight <= 0 ? 1.0f : _RfdHeader.weight;  // in order to prevent be zero when the weight is zero
                tr.Memo = ConvToString(_RfdHeader.memo);
                tr.Name = ConvToString(_RfdHeader.tester);
                tr.CRate = _RfdHeader.crate.ToString();
                tr.SchMaker = ConvToString(_RfdHeader.CycMaker);
                tr.ProductInfo = ConvToString(_RfdHeader.sampleno);

                LantaDor.Sequence.Schedule.SeqData seqData = new LantaDor.Sequence.Schedule.SeqData();
                seqData.Report = tr;

                // The single SeqData here is what GetIRStepIndexDict inspects after Open.
                LantaDor.Sequence.Schedule.SeqDataSet seqDataSet = new LantaDor.Sequence.Schedule.SeqDataSet(ConvToString(_RfdHeader.schfilename), null);
                seqDataSet.SeqDataList = new List<LantaDor.Sequence.Schedule.SeqData>();
                seqDataSet.SeqDataList.Add(seqData);

                headerValues.seqDataSet = seqDataSet;


            }
            catch (Exception)
            {

                return null;
            }
            return headerValues;

        }
    }
}
