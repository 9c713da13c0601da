/*
 * Reads the header section of several battery and impedance data formats (two binary header
 * layouts, a text report with bracketed sections, Biologic mpr and mpt files, and comma-separated
 * text) and turns each into a DataHeaderValues. Every reader also replaces the shared
 * _dataHeaderBase and leaves format-specific state in fields of this partial class, such as raw
 * header bytes, batch schedules, collected header lines, a column dictionary or a text-type flag.
 * The binary and text readers that use _mainStream start at its current position and may leave it
 * either rewound or part-way through. The mpr and mpt readers instead open the file at _filename
 * themselves. Each built header gets PauseTime set to DateTime.MaxValue, a completed/normal-end
 * run status, and a SeqDataSet holding at least one SeqData.
 */
using CommonLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LantaDor.Data.BiologicData;
using LantaDor.Data.SMData;
using LantaDor.Sequence;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Data
{
    public partial class DataFileReader
    {
        /// <summary>
        /// Tries header layout 1 first and then layout 0, and fills the header from whichever probe
        /// succeeds. The two branches differ only in the header struct type. If neither probe
        /// succeeds, it returns null and leaves _dataHeaderBase, _WdfBatchSchs and _WdfHeader
        /// unchanged.
        /// </summary>
        private DataHeaderValues ReadWdfFileHeader()
        {
            DataHeaderValues header = null;
            // The reader is not disposed, so _mainStream stays open for later use by this class.
            System.IO.BinaryReader reader = new System.IO.BinaryReader(_mainStream);
            if (IsWdfResHeader1(reader))
            {
                // The probe has already consumed bytes, so the stream is rewound before the real
                // read.
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
                WEM_File_ResHeader1 fileHeader = SMDataReadFunc.ReadFileResHeader<WEM_File_ResHeader1>(reader);
                stDefBatchSchInfo batchInfo = SMDataReadFunc.ReadBatchInfo(reader);
                // A stored step count of 0 becomes 1, so at least one schedule entry is always
                // read and one SeqData is always produced.
                batchInfo.nSteps = (ushort)Math.Max(batchInfo.nSteps, 1);
                // The step block is read only when nBatchOn is nonzero. Reading it keeps the
                // schedule read that follows aligned, but nothing from it is kept.
                if (batchInfo.nBatchOn > 0)
                    SMDataReadFunc.ReadBatchStep(reader, batchInfo.nSteps);
                _WdfBatchSchs = SMDataReadFunc.ReadBatchSch0(reader, batchInfo.nSteps);

                _dataHeaderBase = new DataHeaderBase();
                header = new DataHeaderValues();

                _dataHeaderBase.Version = string.Format("{0}", fileHeader.ver);
                header.FileName = _mainStream is System.IO.FileStream ? ((System.IO.FileStream)_mainStream).Name : "";
                // This layout carries no firmware numbers, so the text always reads "USB0000,
                // FPGA0000, DSP0000".
                header.FirmVer = string.Format("USB{0:D4}, FPGA{1:D4}, DSP{2:D4}",
                                                 0, 0, 0);
                header.AppVer = "Smart Manager";
                // Times are seconds since the Unix epoch (UTC), converted to local time with the
                // offset in force at the stored time. A stored 3600 gives 01:00 UTC in local time.
                header.StartTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(fileHeader.StartTime).ToLocalTime();
                header.EndTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(fileHeader.LastTime).ToLocalTime();
                header.PauseTime = DateTime.MaxValue;
                header.LastRunStatus = eCoDevRunStatus.eStatusCompleteBit | eCoDevRunStatus.eNormalEndBit;
                header.Format = DataFile.eFormat.WdfData;
                // -1 leaves the record count unset at header time.
                header.DataCount = -1;

                SeqDataSet seqData = new SeqDataSet(ConvToString(fileHeader.sSeqFile), null);
                for (int i = 0; i < _WdfBatchSchs.Length; ++i)
                {
                    TestReport report = new TestReport();
                    // A mass of zero or below is stored as a cell weight of 1. For example, -0.5
                    // or 0 gives 1, and 0.8 stays 0.8.
                    report.CellWeight = _WdfBatchSchs[i].mInfo.mSampleInfo.Mass <= 0 ? 1 : _WdfBatchSchs[i].mInfo.mSampleInfo.Mass;
                    report.Memo = ConvToString(fileHeader.Memo);
                    report.Name = ConvToString(fileHeader.Tester);
                    // Capacity is copied unscaled here, while the Smart Manager reader multiplies
                    // it by 0.001.
                    report.CellCapacity = _WdfBatchSchs[i].mInfo.mSampleInfo.Capacity;
                    report.CRate = string.Empty;
                    report.ElectrodeArea = _WdfBatchSchs[i].mInfo.mSampleInfo.ActiveArea;
                    report.SchMaker = string.Empty;

                    SeqData seqdata = new SeqData();
                    seqdata.Report = report;
                    seqdata.Type = GetSeqType(_WdfBatchSchs[i].mInfo);
                    seqData.SeqDataList.Add(seqdata);
                }
                header.seqDataSet = seqData;

                // The first HeadSize bytes of the stream are kept verbatim in _WdfHeader. The size
                // is checked against the stream length first, so a negative or oversized value
                // throws instead of allocating.
                _mainStream.Seek(0, SeekOrigin.Begin);
                if (fileHeader.HeadSize < 0 || fileHeader.HeadSize > _mainStream.Length)
                    throw new InvalidDataException("Invalid header size.");
                _WdfHeader = new byte[fileHeader.HeadSize];
                _mainStream.Read(_WdfHeader, 0, _WdfHeader.Length);
            }
            else if (IsWdfResHeader0(reader))
            {
                // This rewind undoes the bytes consumed by the layout-0 probe before the struct is
                // read for real.
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
                WEM_File_ResHeader0 fileHeader = SMDataReadFunc.ReadFileResHeader<WEM_File_ResHeader0>(reader);
                stDefBatchSchInfo batchInfo = SMDataReadFunc.ReadBatchInfo(reader);
                // Same clamp as layout 1: zero steps is read as one.
                batchInfo.nSteps = (ushort)Math.Max(batchInfo.nSteps, 1);
                if (batchInfo.nBatchOn > 0)
                    SMDataReadFunc.ReadBatchStep(reader, batchInfo.nSteps);
                _WdfBatchSchs = SMDataReadFunc.ReadBatchSch0(reader, batchInfo.nSteps);

                _dataHeaderBase = new DataHeaderBase();
                header = new DataHeaderValues();

                _dataHeaderBase.Version = string.Format("{0}", fileHeader.ver);
                header.FileName = _mainStream is System.IO.FileStream ? ((System.IO.FileStream)_mainStream).Name : "";
                header.FirmVer = string.Format("USB{0:D4}, FPGA{1:D4}, DSP{2:D4}",
                                                 0, 0, 0);
                header.AppVer = "Smart Manager";
                header.StartTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(fileHeader.StartTime).ToLocalTime();
                header.EndTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(fileHeader.LastTime).ToLocalTime();
                header.PauseTime = DateTime.MaxValue;
                header.LastRunStatus = eCoDevRunStatus.eStatusCompleteBit | eCoDevRunStatus.eNormalEndBit;
                header.Format = DataFile.eFormat.WdfData;
                header.DataCount = -1;

                SeqDataSet seqData = new SeqDataSet(ConvToString(fileHeader.sSeqFile), null);
                for (int i = 0; i < _WdfBatchSchs.Length; ++i)
                {
                    TestReport report = new TestReport();
                    // Non-positive mass falls back to 1, as in the layout-1 branch.
                    report.CellWeight = _WdfBatchSchs[i].mInfo.mSampleInfo.Mass <= 0 ? 1 : _WdfBatchSchs[i].mInfo.mSampleInfo.Mass;
                    report.Memo = ConvToString(fileHeader.Memo);
                    report.Name = ConvToString(fileHeader.Tester);
                    report.CellCapacity = _WdfBatchSchs[i].mInfo.mSampleInfo.Capacity;
                    report.CRate = string.Empty;
                    report.ElectrodeArea = _WdfBatchSchs[i].mInfo.mSampleInfo.ActiveArea;
                    report.SchMaker = string.Empty;

                    SeqData seqdata = new SeqData();
                    seqdata.Report = report;
                    seqdata.Type = GetSeqType(_WdfBatchSchs[i].mInfo);
                    seqData.SeqDataList.Add(seqdata);
                }
                header.seqDataSet = seqData;

                // Raw header copy with the same bounds check as layout 1. A HeadSize of 0 gives an
                // empty array.
                _mainStream.Seek(0, SeekOrigin.Begin);
                if (fileHeader.HeadSize < 0 || fileHeader.HeadSize > _mainStream.Length)
                    throw new InvalidDataException("Invalid header size.");
                _WdfHeader = new byte[fileHeader.HeadSize];
                _mainStream.Read(_WdfHeader, 0, _WdfHeader.Length);
            }
            // Stays null when the stream matched neither layout.
            return header;
        }
        /// <summary>
        /// Probes layout 1 by reading the struct from the reader's current position, without
        /// rewinding first. It then converts both stored times. DateTime.AddSeconds throws when the
        /// result falls outside the DateTime range, so a header with implausible times is rejected
        /// along with one that cannot be read at all. Any exception gives false.
        /// </summary>
        private bool IsWdfResHeader1(System.IO.BinaryReader br)
        {
            WEM_File_ResHeader1 fileHeader;
            try
            {
                fileHeader = SMDataReadFunc.ReadFileResHeader<WEM_File_ResHeader1>(br);
                // The converted values are discarded; these calls exist only to trigger the range
                // exception.
                new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(fileHeader.StartTime).ToLocalTime();
                new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(fileHeader.LastTime).ToLocalTime();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same probe for layout 0. It runs after the layout-1 probe has moved the reader, so it
        /// rewinds to the start before reading.
        /// </summary>
        private bool IsWdfResHeader0(System.IO.BinaryReader br)
        {
            try
            {
                br.BaseStream.Seek(0, SeekOrigin.Begin);
                WEM_File_ResHeader0 fileHeader = SMDataReadFunc.ReadFileResHeader<WEM_File_ResHeader0>(br);
                // Same time-range check as the layout-1 probe; out-of-range seconds make
                // AddSeconds throw, and the catch turns that into false.
                new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(fileHeader.StartTime).ToLocalTime();
                new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(fileHeader.LastTime).ToLocalTime();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads the Smart Manager header with no layout probe, starting at the stream's current
        /// position. It keeps the parsed struct in _SmFileHeader and the schedules in _BatchSchs.
        /// Unlike the layout-0/1 reader, the step count is passed on without clamping to 1.
        /// </summary>
        private DataHeaderValues ReadSmFileHeader()
        {
            BinaryReader reader = new BinaryReader(_mainStream);
            _SmFileHeader = SMDataReadFunc.ReadFileResHeader(reader);
            stDefBatchSchInfo batchInfo = SMDataReadFunc.ReadBatchInfo(reader);
            // As in the other binary reader, the step block is present only with nBatchOn above
            // zero and is read only to advance past it.
            if (batchInfo.nBatchOn > 0)
                SMDataReadFunc.ReadBatchStep(reader, batchInfo.nSteps);
            _BatchSchs = SMDataReadFunc.ReadBatchSch(reader, batchInfo.nSteps);

            _dataHeaderBase = new DataHeaderBase();
            DataHeaderValues header = new DataHeaderValues();

            _dataHeaderBase.Version = string.Format("{0}", _SmFileHeader.ver);
            header.FileName = _mainStream is System.IO.FileStream ? ((System.IO.FileStream)_mainStream).Name : "";
            // Each version is zero-padded to four digits. For example, VerUSB 12, VerFPGA 3 and
            // VerDSP 105 give "USB0012, FPGA0003, DSP0105".
            header.FirmVer = string.Format("USB{0:D4}, FPGA{1:D4}, DSP{2:D4}",
                                             _SmFileHeader.VerUSB, _SmFileHeader.VerFPGA, _SmFileHeader.VerDSP);
            header.SerialNo = ConvToString(_SmFileHeader.cSerial);
            header.AppVer = "Smart Manager";
            // Same Unix-seconds-to-local conversion as the other binary reader. A time outside the
            // DateTime range throws here, because nothing was probed beforehand.
            header.StartTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(_SmFileHeader.StartTime).ToLocalTime();
            header.EndTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(_SmFileHeader.LastTime).ToLocalTime();
            header.PauseTime = DateTime.MaxValue;
            header.LastRunStatus = eCoDevRunStatus.eStatusCompleteBit | eCoDevRunStatus.eNormalEndBit;
            header.Format = DataFile.eFormat.SmData;
            header.DataCount = -1;

            SeqDataSet seqData = new SeqDataSet(ConvToString(_SmFileHeader.sSeqFile), null);
            for (int i = 0; i < _BatchSchs.Length; ++i)
            {
                TestReport report = new TestReport();
                // Non-positive mass becomes 1, matching the other binary reader.
                report.CellWeight = _BatchSchs[i].mInfo.mSampleInfo.Mass <= 0 ? 1 : _BatchSchs[i].mInfo.mSampleInfo.Mass;
                report.Memo = ConvToString(_SmFileHeader.Memo);
                report.Name = ConvToString(_SmFileHeader.Tester);
                // The stored capacity is scaled by 0.001, so a stored 2500 becomes 2.5.
                report.CellCapacity = _BatchSchs[i].mInfo.mSampleInfo.Capacity * 0.001;
                report.CRate = string.Empty;
                report.ElectrodeArea = _BatchSchs[i].mInfo.mSampleInfo.ActiveArea;
                report.SchMaker = string.Empty;

                SeqData seqdata = new SeqData();
                seqdata.Report = report;
                seqdata.Type = GetSeqType(_BatchSchs[i].mInfo);
                seqData.SeqDataList.Add(seqdata);
            }
            header.seqDataSet = seqData;

            // The stream is rewound and the first HeadSize bytes are copied into _SmHeader, after
            // checking that the size fits within the stream.
            _mainStream.Seek(0, SeekOrigin.Begin);
            if (_SmFileHeader.HeadSize < 0 || _SmFileHeader.HeadSize > _mainStream.Length)
                throw new InvalidDataException("Invalid header size.");
            _SmHeader = new byte[_SmFileHeader.HeadSize];
            _mainStream.Read(_SmHeader, 0, _SmHeader.Length);

            return header;
        }
        /// <summary>
        /// Parses a line-oriented text header until a section that ends the header has been
        /// consumed. [SIF Board] and [ZIM Board] blocks supply serial, board and firmware versions.
        /// [Parameters], [GEIS]/[PEIS] and "Task:" blocks supply measurement settings. Every line
        /// read, including blank terminators, is appended to _ZSharpHeader in order. _streamReader
        /// is left positioned just after the last header line consumed.
        /// </summary>
        private DataHeaderValues ReadZSharpFileHeader()
        {
            string SIFserial = string.Empty;
            string SIFversion = string.Empty;
            string SIFfirmware = string.Empty;
            string ZIMserial = string.Empty;
            string ZIMversion = string.Empty;
            string ZIMfirmware = string.Empty;
            string delay = string.Empty;
            string delayT = string.Empty;
            string delayS = string.Empty;
            string dc = string.Empty;
            string ac = string.Empty;
            string frequency = string.Empty;
            string density = string.Empty;
            string start = string.Empty;
            string end = string.Empty;
            string skipCycle = string.Empty;
            string iteration = string.Empty;
            string range = string.Empty;
            string OCV = string.Empty;
            string version = string.Empty;
            string interval = string.Empty;
            string polarity = string.Empty;

            // A new StreamReader replaces any earlier one and reads from _mainStream's current
            // position.
            _streamReader = new StreamReader(_mainStream);
            _ZSharpHeader = new List<string>();

            char splitter = ':';
            bool bContin = false;
            // bContin is set only by the [Parameters], [GEIS]/[PEIS] or Task blocks. Board blocks
            // and unrecognised lines keep the outer loop going.
            while (!bContin)
            {
                string genericstr = _streamReader.ReadLine().Trim();
                _ZSharpHeader.Add(genericstr);
                // A board block runs up to the first blank line. Lines that split into more or
                // fewer than two parts on ':' are stored in _ZSharpHeader but otherwise ignored.
                if (genericstr == "[SIF Board]")
                {
                    string SIFline;
                    while (true)
                    {
                        SIFline = _streamReader.ReadLine().Trim();
                        _ZSharpHeader.Add(SIFline);
                        if (SIFline == "")
                            break;
                        string[] sifTokens = SIFline.Split(splitter);
                        if (sifTokens.Length == 2)
                        {
                            // Keys are matched case-insensitively, so "Serial Number" and "serial
                            // number" both match.
                            switch (sifTokens[0].Trim().ToLower())
                            {
                                case "serial number":
                                    SIFserial = sifTokens[1].Trim();
                                    break;
                                case "board version":
                                    SIFversion = sifTokens[1].Trim();
                                    break;
                                case "firmware version":
                                    SIFfirmware = sifTokens[1].Trim();
                                    break;
                            }
                        }
                    }
                }
                if (genericstr == "[ZIM Board]")
                {
                    while (true)
                    {
                        string line = _streamReader.ReadLine().Trim();
                        _ZSharpHeader.Add(line);
                        if (line == "")
                            break;
                        string[] tokens = line.Split(splitter);
                        if (tokens.Length == 2)
                        {
                            // Same key handling as the SIF block, with results kept separately for
                            // the ZIM board.
                            switch (tokens[0].Trim().ToLower())
                            {
                                case "serial number":
                                    ZIMserial = tokens[1].Trim();
                                    break;
                                case "board version":
                                    ZIMversion = tokens[1].Trim();
                                    break;
                                case "firmware version":
                                    ZIMfirmware = tokens[1].Trim();
                                    break;
                            }
                        }
                    }
                }
                // The blank line that ends [Parameters] also ends the whole header. Keys here are
                // matched case-sensitively and allow more than two colon-separated parts.
                if (genericstr == "[Parameters]")
                {
                    while (true)
                    {
                        var line = _streamReader.ReadLine().Trim();
                        _ZSharpHeader.Add(line);
                        if (line == "")
                        {
                            bContin = true;
                            break;
                        }
                        var split = line.Split(splitter);
                        if (split.Length >= 2)
                        {
                            switch (split[0].Trim())
                            {
                                case "Current Range(A)":
                                    range = split[1].Trim();
                                    break;
                                case "Initial Frequency(Hz)":
                                    start = split[1].Trim();
                                    break;
                                case "Final Frequency(Hz)":
                                    end = split[1].Trim();
                                    break;
                                case "Density(pts/decade)":
                                    density = split[1].Trim();
                                    break;
                                case "Iteration":
                                    iteration = split[1].Trim();
                                    break;
                                case "Initial Delay Time(s)":
                                    delay = split[1].Trim();
                                    break;
                                case "Skip Cycle":
                                    skipCycle = split[1].Trim();
                                    break;
                                case "Started":
                                    // The start time itself contains colons, so everything after
                                    // the first colon is kept instead of split[1]. "Started:
                                    // 10:15:30" gives "10:15:30", where split[1] would give only
                                    // "10".
                                    version = line.Substring(line.IndexOf(splitter)+1).Trim();
                                    break;
                                case "Value":
                                    OCV = split[1].Trim();
                                    break;
                            }
                        }
                    }
                }
                // Lines here are key=value pairs. Reading continues until the "Phase Correction"
                // line, whose value is stored as OCV and ends the header. No blank-line terminator
                // is used in this block.
                if (genericstr == "[GEIS]" || genericstr == "[PEIS]")
                {
                    _zsharpType = eZSharpType.Z100;

                    while (!bContin)
                    {
                        var line = _streamReader.ReadLine().Trim();
                        _ZSharpHeader.Add(line);
                        var split = line.Split('=');
                        if (split.Length >= 2)
                        {
                            var section = split[0].Trim();
                            if (section == "Phase Correction")
                            {
                                OCV = split[1].Trim();
                                bContin = true;
                            }
                        }
                    }
                }
                // This check runs on every outer line, including a section title. A line of the
                // form "Task: <mode>" opens a block of colon-separated settings that ends at the
                // first blank line, which also ends the header.
                string[] tokensETC = genericstr.Split(':');
                if (tokensETC.Length == 2)
                {
                    if (tokensETC[0].Trim() == "Task")
                    {
                        var mode = tokensETC[1].Trim();
                        _zsharpType = eZSharpType.Z100;
                        while (true)
                        {
                            string line = _streamReader.ReadLine().Trim();
                            _ZSharpHeader.Add(line);
                            if (line == "")
                            {
                                bContin = true;
                                break;
                            }
                            var tokens = line.Split(splitter);
                            if (tokens.Length >= 2)
                            {
                                // Several keys share a target. DURATION overwrites delayT, PSEUDO
                                // overwrites dc and PSEUDO_VAC overwrites ac. When both keys of a
                                // pair appear, the later line wins.
                                switch (tokens[0].Trim())
                                {
                                    case "DELAY":
                                        delay = tokens[1].Trim();
                                        break;
                                    case "DELAY_T":
                                        delayT = tokens[1].Trim();
                                        break;
                                    case "DELAY_S":
                                        delayS = tokens[1].Trim();
                                        break;
                                    case "IDC":
                                        dc = tokens[1].Trim();
                                        break;
                                    case "IAC":
                                        ac = tokens[1].Trim();
                                        break;
                                    case "FREQ":
                                        frequency = tokens[1].Trim();
                                        break;
                                    case "SPEED":
                                        density = tokens[1].Trim();
                                        break;
                                    case "INTERVAL":
                                        // INTERVAL values may contain colons, so the whole text
                                        // after the first colon is kept.
                                        interval = line.Substring(line.IndexOf(splitter) + 1).Trim();
                                        break;
                                    case "DURATION":
                                        delayT = tokens[1].Trim();
                                        break;
                                    case "PSEUDO":
                                        dc = tokens[1].Trim();
                                        break;
                                    case "PSEUDO_VAC":
                                        ac = tokens[1].Trim();
                                        break;
                                    case "IRANGE":
                                        range = tokens[1].Trim();
                                        break;
                                    case "IPOLARITY":
                                        polarity = tokens[1].Trim();
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            _dataHeaderBase = new DataHeaderBase();
            DataHeaderValues header = new DataHeaderValues();

            _dataHeaderBase.Version = "None";
            header.FileName = _mainStream is System.IO.FileStream ? ((System.IO.FileStream)_mainStream).Name : "";
            // Board details are combined into one string each. For example, SIF firmware "1.2" and
            // a missing ZIM block give "SIF : 1.2, ZIM : ".
            header.FirmVer = string.Format("SIF : {0}, ZIM : {1}", SIFfirmware, ZIMfirmware);
            header.Model = "BZA";
            header.SIFVersion = string.Format("SIF : {0}, ZIM : {1}", SIFversion, ZIMversion);
            header.SerialNo = string.Format("SIF : {0}, ZIM : {1}", SIFserial, ZIMserial);
            DateTime time = DateTime.MinValue;
            // Parsed with the invariant culture; StartTime is set only when parsing succeeds.
            if (DateTime.TryParse(version, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out time))
                header.StartTime = time;
            header.EndTime = DateTime.MaxValue;
            header.PauseTime = DateTime.MaxValue;
            header.LastRunStatus = eCoDevRunStatus.eStatusCompleteBit | eCoDevRunStatus.eNormalEndBit;
            header.Format = DataFile.eFormat.ZSharpData;

            SeqDataSet seqData = new SeqDataSet("", null);
            {
                TestReport report = new TestReport();
                // Only the OCV or phase-correction value is carried into the report, as "OCV :
                // <value>".
                report.Memo = string.Format("OCV : {0}", OCV);

                SeqData seqdata = new SeqData();
                seqdata.Report = report;
                seqData.SeqDataList.Add(seqdata);
            }
            header.seqDataSet = seqData;

            // Resets the ZSharp data-tracking fields before the header is returned.
            _FindZSharpData = false;
            _zsharpDataIndex = 0;

            return header;
        }

        /// <summary>
        /// Reads the whole file at _filename into memory and locates the data through fixed offsets
        /// plus a search for the text signature. The result is left in several fields. _mprDevice
        /// comes from one byte, _mprCtrlTypeList from a run of device records, _mprColDict holds
        /// the enabled columns, _mprDataLength is the row count and _mprData holds the raw row
        /// bytes. _mprDataOffset and _mprDataIndex are reset to 0.
        /// </summary>
        private DataHeaderValues ReadMprFileHeader()
        {
            // Biologic.mpr 파일 처리 방법
            //   데이터가 시작하는 위치는 "MODULEVMP data" 문자열을 Ascii 텍스트로 찾으면 나온다.

            int nScanOffset = 93;
            int nDeviceOffset = 6289;
            int nDeviceSize = 121;
            int nDeviceTypeOffset = 37;
            int nCheckSize = 0;
            string sSignature = "MODULEVMP data";

            byte[] mprFile = File.ReadAllBytes(_filename);

            //88:SP-200, 7:VMP-300
            byte[] mprDevice = new byte[] { mprFile[nScanOffset] };
            // Any other byte value leaves _mprDevice unchanged.
            if (mprDevice[0] == 0x58)
                _mprDevice = 0;
            else if (mprDevice[0] == 0x07)
                _mprDevice = 1;

            _mprCtrlTypeList = new List<int>();
            // Device records are 121 bytes apart from offset 6289. A record is read only while its
            // first byte equals its own index 0, 1, 2 and so on. For example, with first bytes 0,
            // 1 and 7, two ctrl-type bytes are collected.
            while (mprFile[nDeviceOffset] == nCheckSize)
            {
                byte[] deviceType = new byte[] { mprFile[nDeviceOffset + nDeviceTypeOffset] };
                _mprCtrlTypeList.Add(deviceType[0]);
                nDeviceOffset += nDeviceSize;

                nCheckSize++;
            }

            // MODULEVMP 시그니처 위치를 찾는다.
            byte[] mprSig = System.Text.Encoding.UTF8.GetBytes(sSignature);
            // The first occurrence is used, and a file without the signature throws.
            int nMprSigOffset = SearchBytes(mprFile, mprSig);
            if (nMprSigOffset < 0)
                throw new InvalidDataException("Data signature not found.");

            // MODULEVMP 시그니처까지 배열을 잘라낸다.
            byte[] mprData = new Byte[mprFile.Length - nMprSigOffset];
            Array.Copy(mprFile, nMprSigOffset, mprData, 0, mprData.Length);

            // MODULEVMP 시그니처 이후 데이터를 잘라낸다.
            int nPos = 0x39; //57
            // The first 0x39 bytes from the signature form a fixed block, and everything after it
            // is treated as the module body.
            byte[] mprSigIgnore = new Byte[nPos];
            Array.Copy(mprData, 0, mprSigIgnore, 0, mprSigIgnore.Length);

            byte[] mprHeader = new Byte[mprData.Length - nPos];
            Array.Copy(mprData, nPos, mprHeader, 0, mprHeader.Length);

            // Count 배열 잘라서 Integer 로 변환하여 얻는다.
            nPos = 0x29; //41
            byte[] mprCount = new Byte[4];
            Array.Copy(mprSigIgnore, nPos, mprCount, 0, mprCount.Length);

            // BitConverter reads in the platform's byte order. The count is the body length and
            // must fit inside the bytes that follow the fixed block.
            int nMprCount = BitConverter.ToInt32(mprCount, 0);
            if (nMprCount < 0 || nMprCount > mprHeader.Length)
                throw new InvalidDataException("Invalid data count.");

            // 나머지 헤더 부분을 잘라낸다.
            byte[] mprAll = new Byte[nMprCount];
            // mprAll is the module body cut to its declared length. Any bytes after it are
            // dropped.
            Array.Copy(mprHeader, 0, mprAll, 0, mprAll.Length);

            // Count, ColSize, ColCount 값이 있는 부분을 잘라낸다.
            int nCountLen = 100;
            byte[] mprCount_ColSize_ColCnt = new Byte[nCountLen];
            // Array.Copy throws here if fewer than 100 bytes follow the fixed block.
            Array.Copy(mprHeader, 0, mprCount_ColSize_ColCnt, 0, mprCount_ColSize_ColCnt.Length);

            // The first 4 bytes of the body are the number of data rows.
            _mprDataLength = BitConverter.ToInt32(mprCount_ColSize_ColCnt, 0);

            nPos = 0x04; //4
            byte[] mprColSize_ColCnt = new Byte[nCountLen - nPos];
            Array.Copy(mprCount_ColSize_ColCnt, nPos, mprColSize_ColCnt, 0, mprColSize_ColCnt.Length);

            // The byte at body offset 4 is the column count, so at most 255 columns can be
            // declared.
            int nColumnCount = mprColSize_ColCnt[0];

            // 이후 내용은 ColCount,와 col_id_list(column size * column count) 만큼 반복된다.
            nPos = 0x01; //1
            byte[] mprColSize_ColCnt_Data = new Byte[mprColSize_ColCnt.Length - nPos];
            Array.Copy(mprColSize_ColCnt, nPos, mprColSize_ColCnt_Data, 0, mprColSize_ColCnt_Data.Length);

            _mprDataOffset = 0;
            _mprDataIndex = 0;

            nPos = 0x00;

            // col_id_list는 어떤 데이터가 있는지 정보가 들어있다.
            _mprColDict = new Dictionary<string, DataCols>();

            // Column ids are 16-bit values packed from body offset 5. Disabled ids are skipped,
            // and a repeated name keeps only its first column. nPos still advances for every id.
            for (int i = 0; i < nColumnCount; i++)
            {
                DataCols Col = new DataCols(BitConverter.ToUInt16(mprColSize_ColCnt_Data, nPos));
                if (Col.Enable)
                {
                    if (!_mprColDict.ContainsKey(Col.Name))
                        _mprColDict.Add(Col.Name, Col);
                }

                nPos += 2;
            }

            int nSize = 0;
            // The sum of enabled column value sizes is the byte width of one row.
            foreach (DataCols col in _mprColDict.Values)
            {
                nSize += col.ValueSize;
            }
            // mark 위치 부터 mprCount_ColSize_ColCnt 데이터 끝 까지의 데이터
            long nDataBytes = (long)nSize * _mprDataLength;
            // The product is checked as a long so that the int calculation below cannot overflow.
            // The check also ensures the rows fit in the body.
            if (_mprDataLength < 0 || nDataBytes > nMprCount)
                throw new InvalidDataException("Invalid data length.");
            // Rows are taken from the end of the body. For example, a body of 1000 bytes with
            // 20-byte rows and 40 rows puts the data at offset 200, and _mprData gets the last 800
            // bytes.
            int nDataOffset = nMprCount - (nSize * _mprDataLength);
            _mprData = new Byte[mprAll.Length - nDataOffset];
            Array.Copy(mprAll, nDataOffset, _mprData, 0, _mprData.Length);

            _dataHeaderBase = new DataHeaderBase();
            DataHeaderValues header = new DataHeaderValues();

            _dataHeaderBase.Version = "None";
            header.FileName = _filename;
            header.FirmVer = "";
            header.Model = "Biologic mpr Data";
            header.SIFVersion = "";
            header.SerialNo = "";
            header.StartTime = DateTime.MinValue;
            header.EndTime = DateTime.MaxValue;
            header.PauseTime = DateTime.MaxValue;
            header.LastRunStatus = eCoDevRunStatus.eStatusCompleteBit | eCoDevRunStatus.eNormalEndBit;
            header.Format = DataFile.eFormat.BiologicData;

            SeqDataSet seqData = new SeqDataSet("", null);
            {
                TestReport report = new TestReport();
                report.Memo = string.Empty;

                SeqData seqdata = new SeqData();
                seqdata.Report = report;
                seqData.SeqDataList.Add(seqdata);
            }
            header.seqDataSet = seqData;

            return header;
        }

        /// <summary>
        /// Reads the whole mpt text file at _filename in one pass. Early lines find the header line
        /// count, the device and, for VMP/BCS devices, the ctrl_type list. The line numbered "Nb
        /// header lines" (counting from 1) holds the tab-separated column names. Every later line
        /// is a data row, with each enabled column's value appended to its DataCols through
        /// AddDblData.
        /// </summary>
        private DataHeaderValues ReadMptFileHeader()
        {
            using StreamReader sr = File.OpenText(_filename);

            // 아래 부분 신규 VMP3 EIS 헤더에 대한 업데이트 부분
            bool bVarsFetched = false;
            int nCount = 1;
            int nHeaderLine = 0;
            int nDataStatCount = 0;

            _mptCtrlTypeList = new List<string>();
            _mprColDict = new Dictionary<string, DataCols>();
            while (!sr.EndOfStream)
            {
                string lineStr = sr.ReadLine();

                if (!bVarsFetched)
                {
                    // Device detection runs only while _mprDevice is -1. An SP device ends this
                    // phase at once. VMP and BCS set 1, and the phase then waits for the ctrl_type
                    // line on later lines.
                    if (_mprDevice == -1)       // Device 종류 파악
                    {
                        string[] tokens = lineStr.Split(':');
                        if (tokens.Length == 2)
                        {
                            if (tokens[0].Trim() == "Nb header lines")
                            {
                                nHeaderLine = int.Parse(tokens[1].Trim());
                            }
                            else if (tokens[0].Trim() == "Device")
                            {
                                if (tokens[1].Trim().Contains("SP"))
                                {
                                    _mprDevice = 0;
                                    bVarsFetched = true;
                                }
                                else if (tokens[1].Trim().Contains("VMP"))
                                {
                                    _mprDevice = 1;
                                }
                                else if (tokens[1].Trim().Contains("BCS"))
                                {
                                    _mprDevice = 1;
                                }
                            }
                        }
                    }
                    else if (_mprDevice == 1 || _mprDevice == 2)
                    {
                        if (lineStr.Contains("ctrl_type"))
                        {
                            // The first space-separated token is the label, and the values follow
                            // it. Empty tokens from repeated spaces are dropped.
                            string[] tokens = lineStr.Split(' ');
                            for (int i = 1; i < tokens.Length; ++i)
                            {
                                if (tokens[i] != "")
                                    _mptCtrlTypeList.Add(tokens[i]);
                            }
                            bVarsFetched = true;
                        }
                    }
                }
                else if (nHeaderLine == nCount)
                {
                    var strcolumns = lineStr.Split('\t');
                    var strcolumnscount = strcolumns.Length;

                    for (var idx = 0; idx < strcolumns.Length; ++idx)
                    {
                        var Col = new BiologicData.DataCols(strcolumns[idx].Trim(), idx);
                        if (Col.Enable)
                        {
                            // Dictionary.Add throws if two enabled columns share a name.
                            _mprColDict.Add(Col.Name, Col);
                        }
                    }
                }
                else if (nHeaderLine <= nCount)
                {
                    var strcolumns = lineStr.Split('\t');

                    foreach (var col in this._mprColDict.Values)
                    {
                        // Each column reads the field at the index it had in the column-name line.
                        // A row with fewer fields makes this indexing throw.
                        col.AddDblData(strcolumns[col.ColIndex]);
                    }
                    nDataStatCount++;
                }

                nCount++;
            }

            sr.Close();

            _dataHeaderBase = new DataHeaderBase();
            DataHeaderValues header = new DataHeaderValues();

            _dataHeaderBase.Version = "None";
            header.FileName = _filename;
            header.FirmVer = "";
            header.Model = "Biologic mpt Data";
            header.SIFVersion = "";
            header.SerialNo = "";
            header.StartTime = DateTime.MinValue;
            header.EndTime = DateTime.MaxValue;
            header.PauseTime = DateTime.MaxValue;
            header.LastRunStatus = eCoDevRunStatus.eStatusCompleteBit | eCoDevRunStatus.eNormalEndBit;
            header.Format = DataFile.eFormat.BiologicData;

            SeqDataSet seqData = new SeqDataSet("", null);
            {
                TestReport report = new TestReport();
                report.Memo = string.Empty;

                SeqData seqdata = new SeqData();
                seqdata.Report = report;
                seqData.SeqDataList.Add(seqdata);
            }
            header.seqDataSet = seqData;

            return header;
        }

        /// <summary>
        /// Naive search for the first index where needle matches haystack byte for byte, or -1 if
        /// there is none. A needle longer than the haystack makes the limit negative, so the loop
        /// never runs. An empty needle matches at 0.
        /// </summary>
        private int SearchBytes(byte[] haystack, byte[] needle)
        {
            int len = needle.Length;

            for (int i = 0, limit = haystack.Length - len; i <= limit; i++)
            {
                int k = 0;
                for (; k < len; k++)
                {
                    if (needle[k] != haystack[i + k])
                        break;
                }

                // k reaches len only when no byte differed.
                if (k == len)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Classifies a text file by its first trimmed line and records the result in
        /// _textfiletype. Types 0 and 1 skip ahead through the header. Type 2 consumes only the
        /// first line. _streamReader is replaced and left at the position reached.
        /// </summary>
        private DataHeaderValues ReadTextFileHeader()
        {
            _streamReader = new StreamReader(_mainStream);
            string line = _streamReader.ReadLine().Trim();
            if (line == "===============")
            {
                _textfiletype = 0;
                // Lines are discarded until one has at least six comma-separated fields. For
                // example, "Freq,Zre,Zim,Z,Phase,Time" stops the loop. That line is consumed as
                // well, so the reader is left after it.
                do
                {
                    line = _streamReader.ReadLine().Trim();
                } while (line.Split(',').Length <= 5);
            }
            else if (line == "EIS Data Report")
            {
                _textfiletype = 1;
                do
                {
                    line = _streamReader.ReadLine().Trim();
                } while (line.Split(',').Length <= 5);
            }
            else
            {
                _textfiletype = 2;
                // 일단 해더 파싱 없음
            }
            _dataHeaderBase = new DataHeaderBase();
            DataHeaderValues header = new DataHeaderValues();

            _dataHeaderBase.Version = "None";
            header.FileName = _mainStream is System.IO.FileStream ? ((System.IO.FileStream)_mainStream).Name : "";
            header.FirmVer = "None";
            header.Model = "None";
            header.SIFVersion = "None";
            header.SerialNo = "None";
            header.StartTime = DateTime.MinValue;
            header.EndTime = DateTime.MaxValue;
            header.PauseTime = DateTime.MaxValue;
            header.LastRunStatus = eCoDevRunStatus.eStatusCompleteBit | eCoDevRunStatus.eNormalEndBit;
            // Comma-separated text files report the ZSharpData format.
            header.Format = DataFile.eFormat.ZSharpData;

            SeqDataSet seqData = new SeqDataSet("", null);
            {
                TestReport report = new TestReport();
                // The single report only marks the source as CSV; no header values are parsed for
                // these files.
                report.Memo = string.Format("CSV Data");

                SeqData seqdata = new SeqData();
                seqdata.Report = report;
                seqData.SeqDataList.Add(seqdata);
            }
            header.seqDataSet = seqData;

            return header;
        }

    }
}
