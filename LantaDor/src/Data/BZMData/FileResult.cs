using System;
using System.IO;
using System.Runtime.InteropServices;
using CommonLib;

namespace LantaDor.Data.BZMData
{
    /// <summary>
    /// ZMF 결과 파일 읽기.
    /// 파일 구조: 헤더(stResHeader 또는 stResHeader1100) + 고정 크기 레코드(stDefBzaTestData 또는 stDefBzaTestData20) 반복.
    /// 두 헤더 모두 맨 앞이 버전(stBzaVersion)이라 버전을 먼저 읽고 헤더 종류를 정한다.
    /// Open 후 fs 는 열린 채로 첫 레코드 위치에 있다.
    /// </summary>
    public class FileResult
    {
        public Stream fs;
        /// <summary>
        /// stResHeader 또는 stResHeader1100
        /// </summary>
        public object tmphead;
        /// <summary>
        /// 헤더 크기 (byte)
        /// </summary>
        public int len_head;
        /// <summary>
        /// 레코드 개수
        /// </summary>
        public long datacount;
        /// <summary>
        /// "1.0.0.0" 형식
        /// </summary>
        public string version;

        /// <summary>
        /// 파일을 열고 헤더를 읽는다.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="reserved">사용하지 않음 (호출부는 항상 false)</param>
        /// <returns></returns>
        public bool Open(string filename, bool reserved)
        {
            try
            {
                fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                byte[] vbuf = new byte[Marshal.SizeOf(typeof(stBzaVersion))];
                if (fs.Read(vbuf, 0, vbuf.Length) < vbuf.Length)
                {
                    fs.Close();
                    return false;
                }
                stBzaVersion ver = CoSerialize.ByteArrToStruct<stBzaVersion>(vbuf);
                version = string.Format("{0}.{1}.{2}.{3}", ver.Major, ver.Minor, ver.Revision, ver.Build);

                bool old = version == "1.0.0.0" || version == "1.1.0.0";
                len_head = old ? Marshal.SizeOf(typeof(stResHeader1100)) : Marshal.SizeOf(typeof(stResHeader));
                int len_data = old ? Marshal.SizeOf(typeof(stDefBzaTestData20)) : Marshal.SizeOf(typeof(stDefBzaTestData));

                fs.Seek(0, SeekOrigin.Begin);
                byte[] hbuf = new byte[len_head];
                if (fs.Read(hbuf, 0, hbuf.Length) < hbuf.Length)
                {
                    fs.Close();
                    return false;
                }
                if (old)
                    tmphead = CoSerialize.ByteArrToStruct<stResHeader1100>(hbuf);
                else
                    tmphead = CoSerialize.ByteArrToStruct<stResHeader>(hbuf);

                datacount = (fs.Length - len_head) / len_data;
            }
            catch (Exception)
            {
                if (fs != null) fs.Close();
                return false;
            }

            return true;
        }

        /// <summary>
        /// 현재 위치에서 레코드 1개 읽기. 파일 끝이면 false
        /// </summary>
        public bool read(ref stDefBzaTestData data)
        {
            byte[] buf = new byte[Marshal.SizeOf(typeof(stDefBzaTestData))];
            if (fs.Read(buf, 0, buf.Length) < buf.Length) return false;
            data = CoSerialize.ByteArrToStruct<stDefBzaTestData>(buf);
            return true;
        }

        /// <summary>
        /// 현재 위치에서 레코드 1개 읽기 (1.0.0.0, 1.1.0.0). 파일 끝이면 false
        /// </summary>
        public bool read(ref stDefBzaTestData20 data)
        {
            byte[] buf = new byte[Marshal.SizeOf(typeof(stDefBzaTestData20))];
            if (fs.Read(buf, 0, buf.Length) < buf.Length) return false;
            data = CoSerialize.ByteArrToStruct<stDefBzaTestData20>(buf);
            return true;
        }
    }
}
