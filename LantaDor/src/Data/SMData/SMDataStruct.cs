using System.Runtime.InteropServices;

namespace LantaDor.Data.SMData
{
    // File layouts of the Smart Manager (.sdo/.sde/.seo) and WDF files.
    //
    // Every struct read from or written to a file is Pack = 1, so the field order, the field
    // types and the array sizes below ARE the byte layout: Marshal.SizeOf of each struct is the
    // number of bytes one read consumes. Changing any of them shifts every later read.
    //
    // Strings are fixed, zero-terminated ANSI buffers (sbyte[] with ByValArray). The record
    // structs (stDefTestData*, WEM_File_Data and the normal/EIS data they hold) contain no
    // managed arrays: their AUX channels are fixed buffers, so the records stay blittable and the
    // explicit-layout unions are legal.
    //
    // File:   header | stDefBatchSchInfo | stDefBatchSchStep x nSteps (only if nBatchOn > 0)
    //         | for each of nSteps: stDefineTech(0), stDefProjectInfo(0), stDefTaskInfo(0) x nTaskCount
    //         | ... up to HeadSize | records (stDefTestData0 for header ver 0, stDefTestData1 for
    //         ver 1 and 2, WEM_File_Data in WDF; stDefTestData2 only through ReadSMData2)
    //
    // Sizes (Marshal.SizeOf): WEM_File_ResHeader0 596, WEM_File_ResHeader1 604,
    // WEM_File_ResHeader 648, stDefBatchSchInfo 12, stDefBatchSchStep 268, stDefineTech0 100,
    // stDefineTech 228, stDefProjectInfo0 116, stDefProjectInfo 264, stDefTaskInfo0 52,
    // stDefTaskInfo 128, stDefTestData0 72, stDefTestData1 66, stDefTestData2 74,
    // stDefTestData 66, WEM_File_Data 66.

    #region File headers

    /// <summary>
    /// Oldest WDF header. Times are a 32-bit time_t (seconds since 1970-01-01).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WEM_File_ResHeader0
    {
        /// <summary>File format version.</summary>
        public int ver;
        /// <summary>Byte size of the whole header block; the records start at this offset.</summary>
        public int HeadSize;
        /// <summary>Test start, seconds since 1970 (32-bit time_t).</summary>
        public int StartTime;
        /// <summary>Last record, seconds since 1970 (32-bit time_t).</summary>
        public int LastTime;
        /// <summary>Schedule (sequence) file path.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public sbyte[] sSeqFile;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public sbyte[] Memo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public sbyte[] Tester;
    }

    /// <summary>
    /// WDF header with a 64-bit time_t; otherwise as WEM_File_ResHeader0. A layout-0 header read
    /// as this one joins its two 32-bit times into one huge value, which fails the time probe.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WEM_File_ResHeader1
    {
        public int ver;
        public int HeadSize;
        /// <summary>Test start, seconds since 1970 (64-bit time_t).</summary>
        public long StartTime;
        /// <summary>Last record, seconds since 1970 (64-bit time_t).</summary>
        public long LastTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public sbyte[] sSeqFile;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public sbyte[] Memo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public sbyte[] Tester;
    }

    /// <summary>
    /// SM file header. ver selects the record layout: 0 stDefTestData0, 1 and 2 stDefTestData1
    /// (the DataFileReader record readers group "1" and "2"); stDefTestData2 is read by
    /// ReadSMData2, and only the uncalled MakeSmDataHeader sizes ver 2 records by it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WEM_File_ResHeader
    {
        public int ver;
        public int HeadSize;
        /// <summary>Firmware versions of the device, shown as four digits.</summary>
        public int VerUSB;
        public int VerFPGA;
        public int VerDSP;
        /// <summary>Device serial number.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public sbyte[] cSerial;
        /// <summary>Test start, seconds since 1970 (64-bit time_t).</summary>
        public long StartTime;
        /// <summary>Last record, seconds since 1970 (64-bit time_t).</summary>
        public long LastTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public sbyte[] sSeqFile;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public sbyte[] Memo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public sbyte[] Tester;
    }

    #endregion

    #region Batch schedule

    /// <summary>Batch schedule: how many sequences (steps) follow in the header.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDefBatchSchInfo
    {
        /// <summary>Greater than 0 when nSteps stDefBatchSchStep entries follow.</summary>
        public int nBatchOn;
        /// <summary>Number of sequences in the batch.</summary>
        public int nSteps;
        public int nRepeat;
    }

    /// <summary>One entry of the batch schedule.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDefBatchSchStep
    {
        public int nStepNo;
        public int nRepeat;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public sbyte[] sSeqFile;
    }

    /// <summary>Technique definition of one sequence (older layout).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDefineTech0
    {
        public int nTechType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public sbyte[] sTechName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public float[] fParam;
    }

    /// <summary>Technique definition of one sequence.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDefineTech
    {
        public int nTechType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public sbyte[] sTechName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public float[] fParam;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] nParam;
    }

    /// <summary>The sample (cell) under test.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDefSampleInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public sbyte[] sName;
        /// <summary>Active mass.</summary>
        public float Mass;
        /// <summary>Nominal capacity.</summary>
        public float Capacity;
        /// <summary>Electrode area.</summary>
        public float ActiveArea;
    }

    /// <summary>Project (sequence) information, older layout.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDefProjectInfo0
    {
        /// <summary>Technique number 0..63 (see GetSeqType).</summary>
        public int nTechType;
        /// <summary>Number of stDefTaskInfo0 entries that follow.</summary>
        public int nTaskCount;
        public stDefSampleInfo mSampleInfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public sbyte[] sProjectName;
    }

    /// <summary>Project (sequence) information.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDefProjectInfo
    {
        /// <summary>Technique number 0..63 (see GetSeqType).</summary>
        public int nTechType;
        /// <summary>Number of stDefTaskInfo entries that follow.</summary>
        public int nTaskCount;
        public int nRepeat;
        public stDefSampleInfo mSampleInfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public sbyte[] sProjectName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
        public sbyte[] sComment;
    }

    /// <summary>One task (control step) of a sequence, older layout.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDefTaskInfo0
    {
        public int nTaskNo;
        public int nCtrlType;
        public float fCtrlValue;
        public int nCutoffCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] fCutoff;
        public float fSampleTime;
    }

    /// <summary>One task (control step) of a sequence.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDefTaskInfo
    {
        public int nTaskNo;
        public int nCtrlType;
        public int nCtrlOption;
        public float fCtrlValue;
        public float fCtrlValue2;
        public int nCutoffCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] nCutoffType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public float[] fCutoff;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] nCutoffAction;
        public float fSampleTime;
        public float fSampleDelta;
    }

    /// <summary>
    /// One sequence of the header as held in memory (not read in one piece): technique, project
    /// info and its nTaskCount tasks.
    /// </summary>
    public struct WEM_File_Seq0
    {
        public stDefineTech0 mTech;
        public stDefProjectInfo0 mInfo;
        public stDefTaskInfo0[] mTask;
    }

    /// <summary>Same as WEM_File_Seq0 with the newer layouts.</summary>
    public struct WEM_File_Seq
    {
        public stDefineTech mTech;
        public stDefProjectInfo mInfo;
        public stDefTaskInfo[] mTask;
    }

    #endregion

    #region Records
    // Times are seconds (float). Layout 0 keeps step, cycle and task as 32-bit integers; the
    // later layouts narrow them to 16 bits (ushort, short, ushort). The normal and EIS data of
    // one layout have the same size, so the union is exactly one of them.

    /// <summary>DC (normal) data of record layout 0. 68 bytes.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct stDefTestNormalData0
    {
        public float TestTime;
        public uint nBatStep;
        public float FileTime;
        public int nCycle;
        public float CycleTime;
        public uint nTaskNo;
        public float TaskTime;
        public float Ampere;
        public float Voltage;
        public float fOCP;
        public float Temperature;
        public fixed float AUX[3];
        public float ACapacity;
        public float Energy;
        /// <summary>Packed range/filter settings, decoded by CookedSettings.</summary>
        public float IR;
    }

    /// <summary>DC (normal) data of record layout 1. 62 bytes.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct stDefTestNormalData1
    {
        public float TestTime;
        public ushort nBatStep;
        public float FileTime;
        public short nCycle;
        public float CycleTime;
        public ushort nTaskNo;
        public float TaskTime;
        public float Ampere;
        public float Voltage;
        public float fOCP;
        public float Temperature;
        public fixed float AUX[3];
        public float ACapacity;
        public float Energy;
        public float IR;
    }

    /// <summary>DC (normal) data of record layout 2, charge and discharge kept apart. 70 bytes.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct stDefTestNormalData2
    {
        public float TestTime;
        public ushort nBatStep;
        public float FileTime;
        public short nCycle;
        public float CycleTime;
        public ushort nTaskNo;
        public float TaskTime;
        public float Ampere;
        public float Voltage;
        public float fOCP;
        public float Temperature;
        public fixed float AUX[3];
        public float PlusCapa;
        public float MinusCapa;
        public float PlusEnergy;
        public float MinusEnergy;
        public float IR;
    }

    /// <summary>DC (normal) data of a WDF record. 62 bytes.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct stDefTestNormalData
    {
        public float TestTime;
        public ushort nBatStep;
        public float FileTime;
        public short nCycle;
        public float CycleTime;
        public ushort nTaskNo;
        public float TaskTime;
        public float Ampere;
        public float Voltage;
        public float fOCP;
        public float Temperature;
        public fixed float AUX[3];
        public float Capacity;
        public float Energy;
        public float IR;
    }

    /// <summary>Impedance data of record layout 0. 68 bytes.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct stDefTestEISData0
    {
        public float TestTime;
        public uint nBatStep;
        public float FileTime;
        public int nCycle;
        public float CycleTime;
        public uint nTaskNo;
        public float TaskTime;
        public float fFreq;
        public float Temperature;
        public fixed float AUX[3];
        public float Vdc;
        public float Idc;
        public float Zre;
        public float Zim;
        /// <summary>Packed settings, decoded by CookedSettings.</summary>
        public float fSNB;
    }

    /// <summary>Impedance data of record layout 1. 62 bytes.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct stDefTestEISData1
    {
        public float TestTime;
        public ushort nBatStep;
        public float FileTime;
        public short nCycle;
        public float CycleTime;
        public ushort nTaskNo;
        public float TaskTime;
        public float fFreq;
        public float Temperature;
        public fixed float AUX[3];
        public float Vdc;
        public float Idc;
        public float Zre;
        public float Zim;
        public float fSNB;
    }

    /// <summary>Impedance data of record layout 2, with Vac and Iac. 70 bytes.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct stDefTestEISData2
    {
        public float TestTime;
        public ushort nBatStep;
        public float FileTime;
        public short nCycle;
        public float CycleTime;
        public ushort nTaskNo;
        public float TaskTime;
        public float fFreq;
        public float Temperature;
        public fixed float AUX[3];
        public float Vdc;
        public float Idc;
        public float Zre;
        public float Zim;
        public float Vac;
        public float Iac;
        public float fSNB;
    }

    /// <summary>Impedance data of a WDF record. 62 bytes.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct stDefTestEISData
    {
        public float TestTime;
        public ushort nBatStep;
        public float FileTime;
        public short nCycle;
        public float CycleTime;
        public ushort nTaskNo;
        public float TaskTime;
        public float fFreq;
        public float Temperature;
        public fixed float AUX[3];
        public float Vdc;
        public float Idc;
        public float Zre;
        public float Zim;
        public float fSNB;
    }

    /// <summary>Union of layout 0: mNormal when mType is 0, otherwise mEis.</summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct stDefTestUnion0
    {
        [FieldOffset(0)] public stDefTestNormalData0 mNormal;
        [FieldOffset(0)] public stDefTestEISData0 mEis;
    }

    /// <summary>Union of layout 1: mNormal when mType is 0, otherwise mEis.</summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct stDefTestUnion1
    {
        [FieldOffset(0)] public stDefTestNormalData1 mNormal;
        [FieldOffset(0)] public stDefTestEISData1 mEis;
    }

    /// <summary>Union of layout 2: mNormal when mType is 0, otherwise mEis.</summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct stDefTestUnion2
    {
        [FieldOffset(0)] public stDefTestNormalData2 mNormal;
        [FieldOffset(0)] public stDefTestEISData2 mEis;
    }

    /// <summary>Union of a WDF record: mNormal when mType is 0, otherwise mEis.</summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct stDefTestUnion
    {
        [FieldOffset(0)] public stDefTestNormalData mNormal;
        [FieldOffset(0)] public stDefTestEISData mEis;
    }

    /// <summary>SM record, header ver 0.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDefTestData0
    {
        /// <summary>0: DC data (CoConstDef.eCmdType.WAVE), otherwise impedance data.</summary>
        public int mType;
        public stDefTestUnion0 mData;
    }

    /// <summary>SM record, header ver 1.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDefTestData1
    {
        public int mType;
        public stDefTestUnion1 mData;
    }

    /// <summary>SM record of layout 2 (ReadSMData2, SMDataReadFunc.ReadSMDatas).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDefTestData2
    {
        public int mType;
        public stDefTestUnion2 mData;
    }

    /// <summary>Record of a WDF file.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stDefTestData
    {
        public int mType;
        public stDefTestUnion mData;
    }

    /// <summary>One data record as stored in a WDF file.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WEM_File_Data
    {
        public stDefTestData mData;
    }

    #endregion
}
