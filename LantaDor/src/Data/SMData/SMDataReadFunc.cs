/*
 * Reads fixed-layout binary records from a stream: each reader takes Marshal.SizeOf of a struct,
 * reads that many bytes from the reader's current position and hands them to
 * CoSerialize.ByteArrToStruct. Every read advances the stream, so calls must follow the file's
 * record order. ReadBatchSch and ReadBatchSch0 chain tech, project and task reads per sequence,
 * and ReadSMDatas picks the test-data layout by a version number. The 0-suffixed methods mirror
 * the unsuffixed ones for the 0-suffixed struct types.
 */
using CommonLib;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace LantaDor.Data.SMData
{
    public class SMDataReadFunc
    {
        //读取文件头
        public static WEM_File_ResHeader1 ReadFileResHeader0(BinaryReader br)
        {
            // The byte count is the marshalled struct size, so exactly one record is consumed;
            // BinaryReader.ReadBytes returns a shorter array at end of stream.
            int len = Marshal.SizeOf(typeof(WEM_File_ResHeader1));

            byte[] bytes = br.ReadBytes(len);
            return CoSerialize.ByteArrToStruct<WEM_File_ResHeader1>(bytes);
        }
        //读取文件头
        public static WEM_File_ResHeader ReadFileResHeader(BinaryReader br)
        {
            int len = Marshal.SizeOf(typeof(WEM_File_ResHeader));

            byte[] bytes = br.ReadBytes(len);
            return CoSerialize.ByteArrToStruct<WEM_File_ResHeader>(bytes);

        }


        /// <summary>
        /// Generic form of the header readers for any struct type T, with the same
        /// size-then-convert steps.
        /// </summary>
        public static T ReadFileResHeader<T>(BinaryReader br)
        {
            int len = Marshal.SizeOf(typeof(T));

            byte[] bytes = br.ReadBytes(len);
            return CoSerialize.ByteArrToStruct<T>(bytes);

        }




        public static stDefBatchSchInfo ReadBatchInfo(BinaryReader br)
        {
            int len = Marshal.SizeOf(typeof(stDefBatchSchInfo));

            byte[] bytes = br.ReadBytes(len);
            return CoSerialize.ByteArrToStruct<stDefBatchSchInfo>(bytes);
        }

        /// <summary>
        /// Reads count back-to-back step records; a count of 0 returns an empty array, and a
        /// negative count makes the array allocation throw.
        /// </summary>
        public static stDefBatchSchStep[] ReadBatchStep(BinaryReader br, int count)
        {
            int len = Marshal.SizeOf(typeof(stDefBatchSchStep));

            stDefBatchSchStep[] steps = new stDefBatchSchStep[count];
            for (int i = 0; i < count; i++)
            {
                byte[] bytes = br.ReadBytes(len);
                steps[i] = CoSerialize.ByteArrToStruct<stDefBatchSchStep>(bytes);
            }


            return steps;
        }



        /// <summary>
        /// For each sequence, reads a tech block, then a project block, then as many task records
        /// as that project block's nTaskCount says, so these three calls cannot be reordered. Array
        /// elements are filled field by field in place without being constructed first.
        /// </summary>
        public static WEM_File_Seq0[] ReadBatchSch0(BinaryReader br, int count)
        {
            WEM_File_Seq0[] seqs = new WEM_File_Seq0[count];



            for (int i = 0; i < count; i++)
            {
                seqs[i].mTech = ReadTech0(br);
                seqs[i].mInfo = ReadProjectInfo0(br);
                seqs[i].mTask = ReadTaskInfo0(br, seqs[i].mInfo.nTaskCount);
            }


            return seqs;
        }

        /// <summary>
        /// Same sequence layout using the unsuffixed tech, project and task types.
        /// </summary>
        public static WEM_File_Seq[] ReadBatchSch(BinaryReader br, int count)
        {
            WEM_File_Seq[] seqs = new WEM_File_Seq[count];



            for (int i = 0; i < count; i++)
            {
                seqs[i].mTech = ReadTech(br);
                seqs[i].mInfo = ReadProjectInfo(br);
                seqs[i].mTask = ReadTaskInfo(br, seqs[i].mInfo.nTaskCount);
            }


            return seqs;
        }



        public static stDefineTech0 ReadTech0(BinaryReader br)
        {
            int len = Marshal.SizeOf(typeof(stDefineTech0));

            byte[] bytes = br.ReadBytes(len);
            return CoSerialize.ByteArrToStruct<stDefineTech0>(bytes);
        }

        public static stDefineTech ReadTech(BinaryReader br)
        {
            int len = Marshal.SizeOf(typeof(stDefineTech));

            byte[] bytes = br.ReadBytes(len);
            return CoSerialize.ByteArrToStruct<stDefineTech>(bytes);
        }


        public static stDefProjectInfo0 ReadProjectInfo0(BinaryReader br)
        {
            int len = Marshal.SizeOf(typeof(stDefProjectInfo0));

            byte[] bytes = br.ReadBytes(len);
            return CoSerialize.ByteArrToStruct<stDefProjectInfo0>(bytes);
        }

        public static stDefProjectInfo ReadProjectInfo(BinaryReader br)
        {
            int len = Marshal.SizeOf(typeof(stDefProjectInfo));

            byte[] bytes = br.ReadBytes(len);
            return CoSerialize.ByteArrToStruct<stDefProjectInfo>(bytes);
        }


        /// <summary>
        /// Reads count consecutive task records of one fixed size; the count comes from the
        /// preceding project block.
        /// </summary>
        public static stDefTaskInfo0[] ReadTaskInfo0(BinaryReader br, int count)
        {
            int len = Marshal.SizeOf(typeof(stDefTaskInfo0));

            stDefTaskInfo0[] tasks = new stDefTaskInfo0[count];
            for (int i = 0; i < count; i++)
            {
                byte[] bytes = br.ReadBytes(len);

                tasks[i] = CoSerialize.ByteArrToStruct<stDefTaskInfo0>(bytes);
            }


            return tasks;
        }


        public static stDefTaskInfo[] ReadTaskInfo(BinaryReader br, int count)
        {
            int len = Marshal.SizeOf(typeof(stDefTaskInfo));

            stDefTaskInfo[] tasks = new stDefTaskInfo[count];
            for (int i = 0; i < count; i++)
            {
                byte[] bytes = br.ReadBytes(len);

                tasks[i] = CoSerialize.ByteArrToStruct<stDefTaskInfo>(bytes);
            }


            return tasks;
        }

        /// <summary>
        /// Reads one test-data record laid out by ver (0, 1 or 2). Only a version-2 record of type
        /// WAVE produces usd. Versions 0 and 1 and other record types consume their bytes but leave
        /// usd null, and any other ver reads nothing. Returns false only when an exception is
        /// thrown, so a true result can still carry a null usd and callers must check both.
        /// </summary>
        public static bool ReadSMDatas(BinaryReader br, int ver, out UnitSMData2 usd)
        {
            int len = 0;
            usd = null;
            try
            {
                if (ver == 0)
                {
                    len = Marshal.SizeOf(typeof(stDefTestData0));

                    byte[] bytes = br.ReadBytes(len);


                    stDefTestData0 dt = CoSerialize.ByteArrToStruct<stDefTestData0>(bytes);
                    if (dt.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                    {
                    }




                }
                else if (ver == 1)
                {
                    len = Marshal.SizeOf(typeof(stDefTestData1));

                    byte[] bytes = br.ReadBytes(len);


                    stDefTestData1 dt = CoSerialize.ByteArrToStruct<stDefTestData1>(bytes);
                    if (dt.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                    {
                    }
                }
                else if (ver == 2)
                {
                    len = Marshal.SizeOf(typeof(stDefTestData2));

                    byte[] bytes = br.ReadBytes(len);


                    stDefTestData2 dt = CoSerialize.ByteArrToStruct<stDefTestData2>(bytes);
                    if (dt.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                    {
                        // The wrapper is built from the normal-data part, then given the whole
                        // record as RawData, replacing whatever the constructor's setters wrote
                        // there.
                        usd = new UnitSMData2(dt.mData.mNormal);
                        usd.RawData = dt;
                    }
                }

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

    }
}
