/*
 * Declares the file-type enumerations used by DataFileReader, a converter from RFD header start
 * and end fields to DateTime values, and a static reader that pulls the header out of a .wrd file.
 * The reader accepts two layouts. One is two consecutively serialized objects, DataFileHeader then
 * DataHeader, which are merged into a DataHeaderValues. The other is a single DataHeaderBase whose
 * payload is a deflate-compressed serialized DataHeaderValues. Deserialization goes through
 * PreMergeToMergedDeserializationBinder, and both methods report failure through their return
 * value rather than by throwing.
 */
namespace LantaDor.Data
{
    #region << Using >>

    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Runtime.Serialization.Formatters.Binary;
    using LantaDor.Model;
    using WbcsData;
    using CommonLib;

    using LantaDor.Sequence;
    using LantaDor.Data.SMData;
    #endregion

    public partial class DataFileReader
    {
        #region Enum
        /// <summary>
        /// 파일 종류
        /// </summary>
        public enum eFileType
        {
            /// <summary>
            /// Members take the values 0 to 11 in declaration order, so inserting one before the
            /// end changes the numeric value of every later member.
            /// </summary>
            WRD, WCD, RFD, SDO, SDE, SEO, WDF, ZSharp, CSV, ZMF, MPR, MPT
        }

        public enum eZSharpType
        {
            NONE,
            Z100,
            ZIM,
            BZA,
            /// <summary>측정기본정보 파일</summary>
            PARA,
        }
        #endregion

        #region Method - Bool

        /// <summary> Date Time string을 DateTime으로 변경
        /// </summary>
        /// <param name="rfdHeader">rfd header</param>
        /// <param name="startdt">start date time</param>
        /// <param name="enddt">end date time</param>
        /// <returns>convert success</returns>
        private bool TryDateTime(RfdDataFile.RfdHeader rfdHeader, out DateTime startdt, out DateTime enddt)
        {
            // These are the defaults handed back on failure; if the start date builds but the end
            // date throws, startdt keeps the built value while enddt stays MaxValue.
            startdt = DateTime.MinValue;
            enddt = DateTime.MaxValue;
            try
            {
                // Only month and day are clamped to 1, and hour, minute and second are passed as
                // stored. A day that is in range but past the month's end, such as 31 in April,
                // still makes the DateTime constructor throw, which lands in the catch and returns
                // false. Example: smonth 0 and sday 15 give a start on 15 January of syear.
                if (rfdHeader.smonth < 1 || rfdHeader.smonth > 12)
                {
                    rfdHeader.smonth = 1; // 레거시 데이터에 대한 exception 처리
                }

                if (rfdHeader.sday < 1 || rfdHeader.sday > 31)
                {
                    rfdHeader.sday = 1; // 레거시 데이터에 대한 exception 처리
                }

                // 리포트에서 RFD 그룹(hdf 포맷) 와 WRD(wrd 포맷)과 호환을 위해 추가
                startdt = new DateTime(rfdHeader.syear, rfdHeader.smonth, rfdHeader.sday, rfdHeader.shh, rfdHeader.smm, (int)rfdHeader.ssec);

                if (rfdHeader.emonth < 1 || rfdHeader.emonth > 12)
                {
                    rfdHeader.emonth = 1; // 레거시 데이터에 대한 exception 처리
                }

                if (rfdHeader.eday < 1 || rfdHeader.eday > 31)
                {
                    rfdHeader.eday = 1; // 레거시 데이터에 대한 exception 처리
                }

                enddt = new DateTime(rfdHeader.eyear, rfdHeader.emonth, rfdHeader.eday, rfdHeader.ehh, rfdHeader.emm, (int)rfdHeader.esec);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Method - Static

        public static DataHeaderValues GetDataFileHeader(string filename)
        {
            FileStream fs = null;
            DataHeaderValues wrdHeader = null;
            try
            {
                // Read-only access with FileShare.ReadWrite lets the header be read while another
                // handle still has the file open for writing.
                fs = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                // Only the .wrd extension, compared case-insensitively, is parsed; any other
                // extension returns null after the stream is opened and closed.
                if (System.IO.Path.GetExtension(filename).ToLower() == ".wrd")
                {
                    BinaryFormatter binFormatter = new BinaryFormatter();
                    binFormatter.Binder = new PreMergeToMergedDeserializationBinder();

                    object obj = binFormatter.Deserialize(fs);
                    // In the two-object layout the second object must follow directly in the same
                    // stream; if it is not a DataHeader, wrdHeader stays null.
                    if (obj is DataFileHeader)
                    {
                        DataFileHeader dataHeader_pre3 = (DataFileHeader)obj;
                        
                        obj = binFormatter.Deserialize(fs);
                        if (obj is DataHeader)
                        {
                            DataHeader dataHeader2 = (DataHeader)obj;
                            int headerSize = CoSerialize.GetSize(dataHeader_pre3);
                            headerSize += CoSerialize.GetSize(dataHeader2);

                            wrdHeader = new DataHeaderValues(dataHeader_pre3, dataHeader2);
                            byte[] compressed = CoCompress.DeflateCompress(CoSerialize.ToByteArray(wrdHeader));

                            DataHeaderBase header = new DataHeaderBase();
                            header.Version = dataHeader_pre3.Version;
                            header.HeaderSize = headerSize;
                            header.HeaderData = compressed;
                        }
                    }
                    else if (obj is DataHeaderBase)
                    {
                        // In the single-object layout the payload is inflated and deserialized
                        // straight into DataHeaderValues.
                        wrdHeader = CoSerialize.ToObject<DataHeaderValues>(CoCompress.DeflateDeCompress(((DataHeaderBase)obj).HeaderData));
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including a type rejected by the binder or a truncated stream,
                // yields null, and the finally block still closes the file.
                return null;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }

            return wrdHeader;
        }
        #endregion

        public static Sequence.eSeqType[] AvailableModifyItems = new eSeqType[]
        {
            eSeqType.NORMAL     // 파형 저장
            ,eSeqType.CCCC
            ,eSeqType.CCCV
            ,eSeqType.DCH
            ,eSeqType.VSCV
        };
    }
}
