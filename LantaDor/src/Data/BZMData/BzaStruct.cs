using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LantaDor.Data.BZMData
{
    /// <summary>
    /// 장치 종류. 헤더의 inf_sif.Type 값을 그대로 캐스팅해서 표시한다.
    /// </summary>
    public enum eDeviceType
    {
    }

    /// <summary>
    /// 파일 버전 (Major.Minor.Revision.Build). 두 헤더 모두 맨 앞에 위치한다.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stBzaVersion
    {
        public int Major;
        public int Minor;
        public int Revision;
        public int Build;
    }

    /// <summary>
    /// 시각 (DateTime 기준 ms)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stBzaRtc
    {
        public long tick;
    }

    /// <summary>
    /// 결과 파일 정보. version 이 맨 앞이어야 헤더 종류를 고르기 전에 버전을 읽을 수 있다.
    /// 문자열은 UTF8, 남는 부분은 0으로 채운다.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stBzaResInfo
    {
        public stBzaVersion version;
        public stBzaRtc rtc_begin;
        public stBzaRtc rtc_end;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] techfile;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] user;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] memo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] batid;
        public double Capa;
    }

    /// <summary>
    /// SIF 보드 정보 (본체: inf_sif, 채널: inf_sifch)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stBzaSifInfo
    {
        public int Type;
        /// <summary>
        /// 보드 버전 4 byte (Major, Minor, Revision, Build)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] board_ver;
        /// <summary>
        /// 펌웨어 버전 4 byte (Major, Minor, Revision, Build)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] fw_ver;
        /// <summary>
        /// 시리얼 번호 (ASCII, 남는 부분은 0)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] serial;

        public eDeviceType GetZIMType()
        {
            return (eDeviceType)Type;
        }

        public string GetBoardVer()
        {
            return string.Join(".", board_ver);
        }

        public string GetFirmwareVer()
        {
            return string.Join(".", fw_ver);
        }

        public string GetSerialNumber()
        {
            return Encoding.ASCII.GetString(serial).Replace("\0", String.Empty);
        }
    }

    /// <summary>
    /// 결과 파일 헤더 (1.0.0.0, 1.1.0.0 이후 버전)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stResHeader
    {
        public stBzaResInfo mInfo;
        public stBzaSifInfo inf_sif;
        public stBzaSifInfo inf_sifch;
    }

    /// <summary>
    /// 결과 파일 헤더 (1.0.0.0, 1.1.0.0). 뒤따르는 레코드는 stDefBzaTestData20
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stResHeader1100
    {
        public stBzaResInfo mInfo;
        public stBzaSifInfo inf_sif;
        public stBzaSifInfo inf_sifch;
    }

    /// <summary>
    /// 채널 1개의 측정값
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stBzaChData
    {
        public double Vdc;
        public double Zre;
        public double Zim;
    }

    /// <summary>
    /// 모듈 1개 (4 채널)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stBzaModuleData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public stBzaChData[] mdata;
    }

    /// <summary>
    /// 측정 레코드 (1.0.0.0, 1.1.0.0 이후 버전). 시간은 초 단위
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDefBzaTestData
    {
        public int mType;
        public double TestTime;
        public int nCycle;
        public double CycleTime;
        public int nTaskNo;
        public double TaskTime;
        public double iacrng;
        public double vdcrng;
        public double fFreq;
        public double real;
        public double img;
        public double Idc;
        public double Vdc;
        public double Veoc;
        public double Temperature;
        /// <summary>
        /// Aux 모듈 3개 x 채널 4개
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public stBzaModuleData[] mdata;

        /// <summary>
        /// 배열 할당 (인자는 사용하지 않음)
        /// </summary>
        public stDefBzaTestData(int dummy)
        {
            mdata = new stBzaModuleData[3];
            for (int m = 0; m < mdata.Length; m++)
            {
                mdata[m].mdata = new stBzaChData[4];
            }
        }
    }

    /// <summary>
    /// 측정 레코드 (1.0.0.0, 1.1.0.0). vdcrng, Aux(mdata) 가 없다.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDefBzaTestData20
    {
        public int mType;
        public double TestTime;
        public int nCycle;
        public double CycleTime;
        public int nTaskNo;
        public double TaskTime;
        public double iacrng;
        public double fFreq;
        public double real;
        public double img;
        public double Idc;
        public double Vdc;
        public double Veoc;
        public double Temperature;

        /// <summary>
        /// 인자는 사용하지 않음
        /// </summary>
        public stDefBzaTestData20(int dummy)
        {
        }
    }
}
