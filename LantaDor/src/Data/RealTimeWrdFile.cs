/*
 * Keeps one read-only stream on a sample file that another process may still be appending to, and
 * returns only its most recent fixed-size records. CheckOpen reopens only when the path differs
 * from the one held, while Open always reopens. Both parse the serialized header through
 * ReadHeader to learn where the records begin, and both reset the remembered length.
 * ReadData(bool) then returns records only when the file length has changed since the previous
 * call or a refresh is forced. It reads at most SIStatic.displayGraphDataCount records from the
 * tail.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using CommonLib;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using WbcsData;

namespace LantaDor.Data
{
    public class RealTimeWrdFile
    {
        /// <summary>
        /// Opened with FileShare.ReadWrite so a writer can keep appending while this reader holds
        /// the file.
        /// </summary>
        private FileStream _fs;
        /// <summary>
        /// Byte offset where records begin, taken from the deserialized header's HeaderSize.
        /// </summary>
        private int _nHeadsize;
        /// <summary>
        /// Starts at -1, which no real file length equals, so the first ReadData after opening
        /// always reads.
        /// </summary>
        private long _prevLength;
        /// <summary>
        /// Empty while nothing is open; CheckOpen compares the requested path against this to
        /// decide whether to reopen.
        /// </summary>
        private string _sFilename;
        public FileStream GrpFileStream { get { return _fs; } }
        public long PrevLength { get { return _prevLength; } set { _prevLength = value; } }
        public long nHeadsize { get { return _nHeadsize; } }
        public String sFilename { get { return _sFilename; } }

        public RealTimeWrdFile()
        {
            _fs = null;
            _prevLength = -1;
            _nHeadsize = 0;
            _sFilename = "";
        }
        public bool CheckOpen(String sGrpFile)
        {
            try
            {
                // The same path keeps the existing stream and PrevLength, so repeated calls only
                // trigger incremental reads.
                if (_sFilename != sGrpFile)
                {
                    if (_fs != null)
                    {
                        _fs.Close();
                    }
                    _fs = null;
                    _nHeadsize = 0;
                    _prevLength = -1;
                    _fs = File.Open(sGrpFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    if (_fs == null)
                    {
                        return false;
                    }
                    // The name is stored after the header parses; if parsing throws, the catch
                    // clears the name so the next call retries the open.
                    ReadHeader();
                    _sFilename = sGrpFile;
                }
            }
            catch (Exception)
            {
                if (_fs != null)
                {
                    _fs.Close();
                }
                _fs = null;
                _nHeadsize = 0;
                _prevLength = -1;
                _sFilename = "";
                return false;
            }
            return true;

        }
        public bool Open(string sGrpFile)
        {
            try
            {
                if (_fs != null)
                {
                    _fs.Close();
                }
                _fs = null;
                _nHeadsize = 0;
                _prevLength = -1;
                _sFilename = "";
                // Any failure from here jumps to the catch, which leaves the object with no
                // stream, no header size and an empty name.
                _fs = File.Open(sGrpFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                if (_fs == null)
                {
                    return false;
                }
                ReadHeader();
            }
            catch (Exception)
            {
                if (_fs != null)
                {
                    _fs.Close();
                }
                _fs = null;
                _nHeadsize = 0;
                _prevLength = -1;
                return false;
            }
            // Set only after the header parsed, so a failed Open never leaves a stale name that
            // would make CheckOpen skip reopening.
            _sFilename = sGrpFile;
            return true;
        }
        /// <summary>
        /// 파일 데이터에서 바이트 수와 그만큼의 바이트 데이터를 읽어서 압축 해제 해 반환한다.
        /// </summary>
        /// <param name="fs">파일 스트림</param>
        /// <returns>압축 해제한 데이터</returns>
        private byte[] ReadData(FileStream fs, int count)
        {
            // Reads an Int32 length prefix and then that many bytes, and inflates them with
            // Deflate. For example, a prefix of 100 reads 100 more bytes. A short read or a
            // decompression error returns null.
            var br = new BinaryReader(_fs);
            int byteSize = br.ReadInt32();
            byte[] byData = new byte[byteSize];
            byte[] result = null;
            try
            {
                if (fs.Read(byData, 0, byteSize) != byteSize)
                {
                    return null;
                }
                result = CoCompress.DeflateDeCompress(byData);
            }
            catch (Exception)
            {
                return null;
            }
            return result;
        }

        public bool CheckExistData()
        {
            // Reports data whenever the file length is anything other than exactly the header
            // size.
            if (_fs.Length - nHeadsize != 0)
            {
                return true;
            }
            return false;
        }
        public List<stCoSampleData> ReadData(bool forceupdate = false)
        {
            var result = new List<stCoSampleData>();
            if (_fs == null)
            {
                return result;
            }
            if (!_fs.CanRead)
            {
                return result;
            }
            // Both operands are evaluated; an unchanged length without forceupdate returns an
            // empty list, which callers see as nothing new.
            if ((PrevLength != _fs.Length) | (forceupdate))
            {
                PrevLength = _fs.Length;
                long dataLength = _fs.Length - nHeadsize;
                // Record size comes from the marshalled layout of stCoSampleData, so a change to
                // that struct changes the file stride.
                int size = Marshal.SizeOf(typeof(stCoSampleData));
                // Integer division drops a trailing partial record still being written. With 1000
                // data bytes and a 48-byte record this gives 20 records, and 40 bytes are left for
                // a later call.
                int dcount = (int)(dataLength / size);
                int count = 0;

                byte[] byt = new byte[size];
                if (SIStatic.displayGraphDataCount >= dcount)
                {
                    _fs.Position = nHeadsize;
                    count = dcount;
                }
                else
                {
                    // Skips the oldest records. With 800 records and a display count of 500,
                    // reading starts 300 records past the header and reads 500.
                    _fs.Position = nHeadsize + (dcount - SIStatic.displayGraphDataCount) * size;
                    count = SIStatic.displayGraphDataCount;
                }
                for (int i = 0; i < count; i++)
                {
                    // A short read is skipped without adding anything, but the loop still counts
                    // it.
                    if (_fs.Read(byt, 0, size) == size)
                    {
                        result.Add(CommonLib.CoSerialize.ByteArrToStruct<stCoSampleData>(byt));
                    }
                }
            }
            return result;

        }

        private bool ReadHeader()
        {
            // The header is a BinaryFormatter object at offset 0, deserialized through a custom
            // binder; its HeaderSize tells where records start.
            _fs.Seek(0, SeekOrigin.Begin);
            var formatter = new BinaryFormatter();
            formatter.Binder = new PreMergeToMergedDeserializationBinder();
            DataHeaderBase headerBase = (DataHeaderBase)formatter.Deserialize(_fs);
            CoSerialize.ToObject<DataHeaderValues>(CoCompress.DeflateDeCompress(headerBase.HeaderData));
            _nHeadsize = headerBase.HeaderSize;
            return true;
        }

        public void Close()
        {
            if (_fs != null)
            {
                _fs.Close();
            }
            // 닫은 뒤 같은 파일의 CheckOpen 이 다시 열도록
            _sFilename = "";
        }
    }
}
