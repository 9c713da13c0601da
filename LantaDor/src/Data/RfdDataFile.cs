/*
 * Defines the binary layouts of a result file (three header generations and one record struct) and
 * static helpers that move them through marshalled byte copies. ReadHeader peeks at the leading
 * short to pick a layout and converts any generation into the newest RfdHeader, turning stored
 * year offsets into full years. WriterHeader does the reverse and always stamps version 2.
 * ReadData and WriteData handle one ResultData record at the stream's current position, so the
 * header must be read or written first to place the stream at the records. UnitRfdData wraps a
 * record with properties that update both a private copy and the wrapped struct, and UnitBaseData
 * flattens another test-data struct into TimeSpan and double fields.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using CommonLib;
using WbcsData;
namespace LantaDor.Data
{
    public class RfdDataFile
    {
        #region "Rdf File"
        /// <summary>
        /// Version 2 header, the only layout WriterHeader produces. Its years hold offsets from
        /// 1900 on disk but full years in memory after ReadHeader. Field order and array sizes fix
        /// the byte layout, so reordering them breaks existing files.
        /// </summary>
        [Serializable]
        public struct RfdHeader
        {
            public short Ver;
            public short syear;/* start year */
            public short smonth;/* start month */
            public short sday;/* start day */
            public short shh;/* start hour */
            public short smm;/* start minute */
            public float ssec;/* start second */
            public short eyear;/* finish year. */
            public short emonth;/* finish month */
            public short eday;/* finish day */
            public short ehh;/* finish hour */
            public short emm;/* finish minute */
            public float esec;/* finish second */
            public float weight;/* 활물질중량 */
            public float crate;/* rate*/
            /// <summary>
            /// Fixed 80-byte buffers; a header built in code must size each array exactly as
            /// SizeConst states, or marshalling it to bytes fails.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public sbyte[] schfilename;/* schdule file name. */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public sbyte[] sampleno;/* sample number. */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public sbyte[] tester;/* tester ID*/
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public sbyte[] CycMaker;/* cycler maker*/
            public int smillitm;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
            public sbyte[] memo; /* memo */
        } ;

        /// <summary>
        /// Oldest layout, with no Ver field, so its first short is syear. ReadHeader treats any
        /// leading value other than 1 or 2 as this layout.
        /// </summary>
        [Serializable]
        public struct OldRfdHeader
        {
            public short syear;/* start year */
            public short smonth;/* start month */
            public short sday;/* start day */
            public short shh;/* start hour */
            public short smm;/* start minute */
            public float ssec;/* start second */

            public short eyear;/* finish year. */
            public short emonth;/* finish month */
            public short eday;/* finish day */
            public short ehh;/* finish hour */
            public short emm;/* finish minute */
            public float esec;/* finish second */

            public float weight;/* 활물질중량 */
            /// <summary>
            /// Only 14 bytes here, against 80 in the later layouts; ReadHeader copies these 14 and
            /// leaves the rest zero.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
            public sbyte[] schfilename;/* schdule file name. */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public sbyte[] sampleno;/* sample number. */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public sbyte[] tester;/* tester ID*/
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public sbyte[] CycMaker;/* cycler maker*/
            public int smillitm;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
            public sbyte[] memo; /* memo */
        } ;
        /// <summary>
        /// Version 1 layout: the same as RfdHeader without crate, so everything after weight sits
        /// four bytes earlier than in version 2.
        /// </summary>
        [Serializable]
        public struct RfdHeaderV1
        {
            public short Ver;
            public short syear;/* start year */
            public short smonth;/* start month */
            public short sday;/* start day */
            public short shh;/* start hour */
            public short smm;/* start minute */
            public float ssec;/* start second */

            public short eyear;/* finish year. */
            public short emonth;/* finish month */
            public short eday;/* finish day */
            public short ehh;/* finish hour */
            public short emm;/* finish minute */
            public float esec;/* finish second */

            public float weight;/* 활물질중량 */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public sbyte[] schfilename;/* schdule file name. */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public sbyte[] sampleno;/* sample number. */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public sbyte[] tester;/* tester ID*/
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public sbyte[] CycMaker;/* cycler maker*/
            public int smillitm;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
            public sbyte[] memo; /* memo */
        };
        /// <summary>
        /// One record. Every field is 4 bytes, so the marshalled size is 112 bytes with no padding,
        /// and that is the stride used by GetRecordCount.
        /// </summary>
        [Serializable]
        public struct ResultData
        {
            public float timepoint;
            public float current;
            public float voltage;
            public float voltage2;
            public float voltage3;
            public float capacity;
            public float power;

            public float load;
            public float voltrate;
            public float voltrate2;
            public float temp;

            public float chgcapacity;
            public float discapacity;
            public float nou;/* number of cycle */
            public float chgcapacityunit;
            public float discapacityunit;
            public uint CheckSum;
            //V1추가
            public float chgpower;
            public float dispower;
            public float aux2voltage;
            public float chgenergy;
            public float disenergy;
            public float ch_disenergy;
            public float timeduration;
            public uint cycleno;
            public uint stepno;
            public int outtype; //외부출력(1~10)
            public float outvalue; //외부출력(ushor)
        };


        /// <summary>
        /// Copies a record into private fields and exposes only current, voltage, the two auxiliary
        /// voltages and temperature as doubles.
        /// </summary>
        public class UnitRfdData
        {
            /// <summary>
            /// Public field holding the record; the setters below write into it as well, so it can
            /// be written back with WriteData after editing.
            /// </summary>
            public ResultData RfdData;
            float timepoint;
            float current;
            float voltage;
            float voltage2;
            float voltage3;
            float capacity;
            float power;

            float load;
            float voltrate;
            float voltrate2;
            float temp;

            float chgcapacity;
            float discapacity;
            float nou;/* number of cycle */
            float chgcapacityunit;
            float discapacityunit;
            uint CheckSum;
            //V1추가
            float chgpower;
            float dispower;
            float aux2voltage;
            float chgenergy;
            float disenergy;
            float ch_disenergy;
            float timeduration;
            uint cycleno;
            uint stepno;
            int outtype; //외부출력(1~10)
            float outvalue; //외부출력(ushor)
            public double Current
            {
                get { return current; }
                // The double is narrowed to float first, so the getter returns the float-rounded
                // value, not the value assigned.
                set { RfdData.current = current = (float)value; }
            }
            public double Voltage
            {
                get { return voltage; }
                set { RfdData.voltage = voltage = (float)value; }
            }
            public double Auxiliary
            {
                get { return voltage2; }
                set { RfdData.voltage2 = voltage2 = (float)value; }
            }
            /// <summary>
            /// The getter returns three values, and the third is always 0. The setter reads only
            /// indexes 0 and 1, so an array shorter than two throws.
            /// </summary>
            public double[] Auxs
            {
                get { return new double[] { voltage2,voltage3, 0 }; }
                set { RfdData.voltage2 = voltage2 = (float)value[0];RfdData.voltage3 = voltage3 = (float)value[1]; }
            }
            public double Temperature
            {
                get { return temp; }
                set { RfdData.temp = temp = (float)value; }
            }

            /// <summary>
            /// The struct is copied by value, so later changes to the caller's ResultData do not
            /// reach this object.
            /// </summary>
            public UnitRfdData(RfdDataFile.ResultData rfdData)
            {
                RfdData = rfdData;
                timepoint = rfdData.timepoint;
                current = rfdData.current;
                voltage = rfdData.voltage;
                voltage2 = rfdData.voltage2;
                voltage3 = rfdData.voltage3; //UI에 Display Aux 3 추가
                capacity = rfdData.capacity;
                power = rfdData.power;

                load = rfdData.load;
                voltrate = rfdData.voltrate;
                voltrate2 = rfdData.voltrate2;
                temp = rfdData.temp;

                chgcapacity = rfdData.chgcapacity;
                discapacity = rfdData.discapacity;
                nou = rfdData.nou;/* number of cycle */
                chgcapacityunit = rfdData.chgcapacityunit;
                discapacityunit = rfdData.discapacityunit;
                CheckSum = rfdData.CheckSum;
                //V1추가
                chgpower = rfdData.chgpower;
                dispower = rfdData.dispower;
                aux2voltage = rfdData.aux2voltage;
                chgenergy = rfdData.chgenergy;
                disenergy = rfdData.disenergy;
                ch_disenergy = rfdData.ch_disenergy;
                timeduration = rfdData.timeduration;
                cycleno = rfdData.cycleno;
                stepno = rfdData.stepno;
                outtype = rfdData.outtype; //외부출력(1~10)
                outvalue = rfdData.outvalue; //외부출력(ushor)
            }
        }

        #region "파일"
        /// <summary>
        /// Returns false on any read failure instead of throwing. On success the stream is left
        /// just past the header, ready for ReadData.
        /// </summary>
        public static bool ReadHeader(Stream fs, ref RfdHeader header)
        {
            try
            {
                byte[] byData = null;
                BinaryReader br = new BinaryReader(fs);
                br.BaseStream.Seek(0, SeekOrigin.Begin);
                // Reading the leading short can throw EndOfStreamException when the file holds
                // fewer than 2 bytes, which the catch turns into false.
                Int16 iVer = br.ReadInt16();
                // Rewinds so the chosen layout is read from offset 0, including the version short
                // itself.
                br.BaseStream.Seek(0, SeekOrigin.Begin);
                if (iVer == 2)
                {
                    int nSize = Marshal.SizeOf(typeof(RfdHeader));
                    byData = new byte[nSize];
                    if (br.Read(byData, 0, nSize) != nSize)
                    {
                        return false;
                    }
                    header = CoSerialize.ByteArrToStruct<RfdHeader>(byData);
                    // Stored years are offsets from 1900; all three branches add 1900 so callers
                    // always see full years.
                    header.syear += 1900;
                    header.eyear += 1900;
                }
                else if (iVer == 1)
                {
                    // Reads the shorter version 1 layout and copies it field by field into the
                    // version 2 struct.
                    int nSize = Marshal.SizeOf(typeof(RfdHeaderV1));
                    byData = new byte[nSize];
                    if (br.Read(byData, 0, nSize) != nSize)
                    {
                        return false;
                    }

                    var oldHeader = CoSerialize.ByteArrToStruct<RfdHeaderV1>(byData);
                    header.Ver = 1;
                    header.syear = oldHeader.syear;
                    header.smonth = oldHeader.smonth;
                    header.sday = oldHeader.sday;
                    header.shh = oldHeader.shh;
                    header.smm = oldHeader.smm;
                    header.ssec = oldHeader.ssec;
                    header.eyear = oldHeader.eyear;
                    header.emonth = oldHeader.emonth;
                    header.eday = oldHeader.eday;
                    header.ehh = oldHeader.ehh;
                    header.emm = oldHeader.emm;
                    header.esec = oldHeader.esec;
                    header.weight = oldHeader.weight;
                    // Older layouts carry no crate, so it is set to 0.
                    header.crate = 0;
                    header.smillitm = oldHeader.smillitm;
                    // Fresh arrays at the version 2 sizes keep the result marshallable by
                    // WriterHeader, whatever layout was read.
                    header.schfilename = new sbyte[80];
                    header.sampleno = new sbyte[10];
                    header.tester = new sbyte[8];
                    header.CycMaker = new sbyte[16];
                    header.memo = new sbyte[100];
                    Array.Copy(oldHeader.schfilename, header.schfilename, 80);
                    Array.Copy(oldHeader.sampleno, header.sampleno, 10);
                    Array.Copy(oldHeader.tester, header.tester, 8);
                    Array.Copy(oldHeader.CycMaker, header.CycMaker, 16);
                    Array.Copy(oldHeader.memo, header.memo, 100);
                    header.syear += 1900;
                    header.eyear += 1900;
                }
                else
                {
                    // Fallback for any other leading value, which an old header's stored start
                    // year supplies.
                    int nSize = Marshal.SizeOf(typeof(OldRfdHeader));
                    byData = new byte[nSize];
                    if (br.Read(byData, 0, nSize) != nSize)
                    {
                        return false;
                    }

                    var oldHeader = CoSerialize.ByteArrToStruct<OldRfdHeader>(byData);
                    header.Ver = 0;
                    header.syear = oldHeader.syear;
                    header.smonth = oldHeader.smonth;
                    header.sday = oldHeader.sday;
                    header.shh = oldHeader.shh;
                    header.smm = oldHeader.smm;
                    header.ssec = oldHeader.ssec;
                    header.eyear = oldHeader.eyear;
                    header.emonth = oldHeader.emonth;
                    header.eday = oldHeader.eday;
                    header.ehh = oldHeader.ehh;
                    header.emm = oldHeader.emm;
                    header.esec = oldHeader.esec;
                    header.weight = oldHeader.weight;
                    header.crate = 0;
                    header.smillitm = oldHeader.smillitm;
                    header.schfilename = new sbyte[80];
                    header.sampleno = new sbyte[10];
                    header.tester = new sbyte[8];
                    header.CycMaker = new sbyte[16];
                    header.memo = new sbyte[100];
                    // Copies 14 bytes into the 80-byte buffer; the remaining 66 bytes stay zero.
                    Array.Copy(oldHeader.schfilename, header.schfilename, 14);
                    Array.Copy(oldHeader.sampleno, header.sampleno, 10);
                    Array.Copy(oldHeader.tester, header.tester, 8);
                    Array.Copy(oldHeader.CycMaker, header.CycMaker, 16);
                    Array.Copy(oldHeader.memo, header.memo, 100);
                    header.syear += 1900;
                    header.eyear += 1900;
                }
            }
            catch (EndOfStreamException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The header is passed by value, so the year shift and version stamp do not change the
        /// caller's copy. Bytes go to the stream's current position, so the caller positions the
        /// stream, normally at offset 0.
        /// </summary>
        public static bool WriterHeader(FileStream fs, RfdHeader header)
        {
            try
            {
                header.Ver = 2;
                // Reverses ReadHeader: a full year N is stored as N - 1900, so reading and writing
                // again keeps the value.
                header.syear -= 1900;
                header.eyear -= 1900;
                // Serialization fails inside the try if an sbyte array length differs from its
                // SizeConst, and the method then returns false.
                byte[] byData = CoSerialize.StructureToByteArray(header);
                fs.Write(byData, 0, byData.Length);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns 0 on success and -1 on a short read, meaning the end of data or a record still
        /// being written. It returns -2 on an exception. On failure, data keeps its previous value.
        /// </summary>
        public static int ReadData(Stream fs, ref ResultData data)
        {
            int nSize = Marshal.SizeOf(typeof(ResultData));
            byte[] byData = new byte[nSize];
            try
            {
                BinaryReader br = new BinaryReader(fs);
                // A short read still consumes bytes, so after -1 the stream no longer sits on a
                // record boundary.
                if (br.Read(byData, 0, nSize) != nSize)
                {
                    return -1;
                }
                data = CoSerialize.ByteArrToStruct<ResultData>(byData);
            }
            catch (Exception)
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Appends one 112-byte record at the current position; returns false on any serialization
        /// or write failure.
        /// </summary>
        public static bool WriteData(FileStream fs, ResultData data)
        {
            byte[] byData;
            try
            {
                byData = CoSerialize.StructureToByteArray(data);
                fs.Write(byData, 0, byData.Length);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Counts whole records after the header size that matches the version. With a version 2
        /// header and 1000 bytes after it, this gives 8 records (896 bytes), and the remaining 104
        /// bytes are ignored.
        /// </summary>
        private int GetRecordCount(FileStream fs, short version)
        {
            BinaryReader br = new BinaryReader(fs);
            if (version == 0)
            {
                var headerSize = Marshal.SizeOf(typeof(OldRfdHeader));
                var byteSize = Marshal.SizeOf(typeof(ResultData));
                var fileSize = br.BaseStream.Length;
                // A file shorter than its header counts as empty rather than yielding a negative
                // count.
                if (fileSize < headerSize)
                    return 0;
                fileSize -= headerSize;
                return (int)(fileSize / byteSize);
            }
            else if (version == 1)
            {
                var headerSize = Marshal.SizeOf(typeof(RfdHeaderV1));
                var byteSize = Marshal.SizeOf(typeof(ResultData));
                var fileSize = br.BaseStream.Length;
                if (fileSize < headerSize)
                    return 0;
                fileSize -= headerSize;
                return (int)(fileSize / byteSize);
            }
            else if (version == 2)
            {
                var headerSize = Marshal.SizeOf(typeof(RfdHeader));
                var byteSize = Marshal.SizeOf(typeof(ResultData));
                var fileSize = br.BaseStream.Length;
                if (fileSize < headerSize)
                    return 0;
                fileSize -= headerSize;
                return (int)(fileSize / byteSize);
            }
            // An unknown version yields 0 records.
            return 0;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Holds one sample as TimeSpans and doubles; only Dc samples have their values filled in.
    /// </summary>
    public class UnitBaseData
    {
        public enum eDataType { Dc, Eis };
        public eDataType DataType;

        public TimeSpan TestTime;
        public int BatchSchFileNo;
        public TimeSpan FileTime;
        public int CycleNo;
        public TimeSpan CycleTime;
        public int StepNo;
        public TimeSpan StepTime;
        public double Amp;
        public double Volt;
        public double Ocp;
        public double Temperature;
        /// <summary>
        /// Always three entries; for an Eis sample they stay 0.
        /// </summary>
        public double[] Aux = new double[3];
        public double SumQByCycle;
        public double AbsQByCycle;
        public string Setting;

        /// <summary>
        /// mType 0 fills every field from the normal data; any other mType sets only DataType, and
        /// the rest keep their defaults.
        /// </summary>
        public UnitBaseData(SMData.stDefTestData0 data)
        {
            if (data.mType == 0)
            {
                DataType = eDataType.Dc;
                // Seconds become ticks of 100 ns: 1.5 s gives 15,000,000 ticks. The cast to Int64
                // truncates any fraction of a tick.
                TestTime = TimeSpan.FromTicks((Int64)(data.mData.mNormal.TestTime * 1E+7));
                // The 16-bit casts narrow before widening into int, so BatchSchFileNo and StepNo
                // stay within 0 to 65535 and CycleNo within -32768 to 32767.
                BatchSchFileNo = (UInt16)data.mData.mNormal.nBatStep;
                FileTime = TimeSpan.FromTicks((Int64)(data.mData.mNormal.FileTime * 1E+7));
                CycleNo = (Int16)data.mData.mNormal.nCycle;
                CycleTime = TimeSpan.FromTicks((Int64)(data.mData.mNormal.CycleTime * 1E+7));
                StepNo = (UInt16)data.mData.mNormal.nTaskNo;
                StepTime = TimeSpan.FromTicks((Int64)(data.mData.mNormal.TaskTime * 1E+7));
                Amp = data.mData.mNormal.Ampere;
                Volt = data.mData.mNormal.Voltage;
                Ocp = data.mData.mNormal.fOCP;
                Temperature = data.mData.mNormal.Temperature;
                unsafe
                {
                    // Only the first three AUX values are copied, matching the size of Aux.
                    for (int i = 0; i < 3; i++)
                        Aux[i] = data.mData.mNormal.AUX[i];
                }
                SumQByCycle = data.mData.mNormal.ACapacity;
                AbsQByCycle = data.mData.mNormal.Energy;
                // Setting is the text form of a CookedSettings built from IR alone, with the other
                // four arguments null.
                Setting = new SMData.CookedSettings(data.mData.mNormal.IR, null, null, null, null).ToString();
            }
            else
                DataType = eDataType.Eis;
        }
        /// <summary>
        /// Same mapping as the other constructor, but the step, cycle and task numbers are assigned
        /// without 16-bit casts.
        /// </summary>
        public UnitBaseData(SMData.stDefTestData1 data)
        {
            if (data.mType == 0)
            {
                DataType = eDataType.Dc;
                TestTime = TimeSpan.FromTicks((Int64)(data.mData.mNormal.TestTime * 1E+7));
                BatchSchFileNo = data.mData.mNormal.nBatStep;
                FileTime = TimeSpan.FromTicks((Int64)(data.mData.mNormal.FileTime * 1E+7));
                CycleNo = data.mData.mNormal.nCycle;
                CycleTime = TimeSpan.FromTicks((Int64)(data.mData.mNormal.CycleTime * 1E+7));
                StepNo = data.mData.mNormal.nTaskNo;
                StepTime = TimeSpan.FromTicks((Int64)(data.mData.mNormal.TaskTime * 1E+7));
                Amp = data.mData.mNormal.Ampere;
                Volt = data.mData.mNormal.Voltage;
                Ocp = data.mData.mNormal.fOCP;
                Temperature = data.mData.mNormal.Temperature;
                unsafe
                {
                    for (int i = 0; i < 3; i++)
                        Aux[i] = data.mData.mNormal.AUX[i];
                }
                SumQByCycle = data.mData.mNormal.ACapacity;
                AbsQByCycle = data.mData.mNormal.Energy;
                Setting = new SMData.CookedSettings(data.mData.mNormal.IR, null, null, null, null).ToString();
            }
            else
                DataType = eDataType.Eis;
        }
    }
}
