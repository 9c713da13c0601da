// LantaDor 예제: 데이터 파일을 열어 Header 와 Data 를 출력한다.
// FILE 이 없으면 작은 WRD 파일을 만들어 읽는다.
using System;
using System.IO;
using CommonLib;
using LantaDor;
using LantaDor.Data;
using LantaDor.Data.SMData;
using LantaDor.Sequence;
using LantaDor.Sequence.Schedule;

class Program
{
    /// <summary>
    /// Exits with 1 when the path does not exist, and with 2 when Open fails or leaves no header.
    /// Otherwise it prints one header line, then every row, cycle summary and EIS point the reader
    /// hands back, and returns 0.
    /// </summary>
    static int Main(string[] args)
    {
        // With no argument, a five-row WRD file is written to the temp folder first and then read
        // back.
        string path = args.Length > 0 ? args[0] : WriteSample();
        if (!File.Exists(path))
        {
            Console.Error.WriteLine("error: file not found: " + path);
            return 1;
        }

        DataFileReader reader = new DataFileReader();
        // Both checks must pass before the header is dereferenced just below.
        if (!reader.Open(path) || reader.DataHeaderValues == null)
        {
            Console.Error.WriteLine("error: cannot read data file: " + path);
            return 2;
        }

        DataHeaderValues h = reader.DataHeaderValues;
        // The schedule type comes from the first sequence entry, or is "-" when there is no entry.
        string seqType = h.seqDataSet != null && h.seqDataSet.SeqDataList.Count > 0 ? h.seqDataSet.SeqDataList[0].Type.ToString() : "-";
        Console.WriteLine("file {0}  version {1}  start {2}  schedule {3}", Path.GetFileName(path), reader.DataHeaderBase == null ? "-" : reader.DataHeaderBase.Version, h.GetStartTimeString(), seqType);

        UnitReportGeneralData g;
        UnitReportCycleData c;
        UnitSMEisData e;
        int ret;
        do
        {
            // 마지막 Cycle 요약은 -1 과 함께 전달된다.
            ret = reader.ReadDatas(out g, out c, out e, true);
            // The outputs are printed before the loop test, so whatever arrives with -1 is still
            // shown. Any of the three may be null on a given call.
            if (g != null)
                Console.WriteLine("row   t={0} cycle={1} step={2} V={3:F4} I={4:F4} Q={5:F6}", g.TestTime, g.CycleNo, g.StepNo, g.Voltage, g.Current, g.AccQ);
            if (c != null)
                Console.WriteLine("cycle {0} chgQ={1:F6} dchgQ={2:F6} maxV={3:F4} minV={4:F4}", c.CycleNo, c.ChgQ, c.DChgQ, c.MaxV, c.MinV);
            if (e != null)
                Console.WriteLine("eis   f={0} Zre={1} Zim={2}", e.Frequency, e.Zre, e.Zim);
        }
        while (ret != -1);
        reader.Close();
        return 0;
    }

    /// <summary>
    /// 임의의 값 5 줄로 된 WRD 파일을 만든다.
    /// </summary>
    static string WriteSample()
    {
        // The name is fixed, so every run without an argument writes to the same file.
        string path = Path.Combine(Path.GetTempPath(), "lantador_example.wrd");
        DataFileWriter writer = new DataFileWriter(0, DataFileReader.eFileType.WRD);
        writer.Create(path);
        DataHeaderValues header = new DataHeaderValues();
        header.StartTime = DateTime.Now;
        // The rows below name their range "1A", which this list holds at index 0.
        header.IRangeString.Add("1A");
        SeqData seq = new SeqData();
        seq.Type = eSeqType.CCCC;
        seq.Report = new TestReport();
        header.seqDataSet.SeqDataList.Add(seq);
        // The header values are assigned before WriteHeader writes them.
        writer.DataHeaderValues = header;
        writer.WriteHeader();
        for (int i = 0; i < 5; i++)
        {
            UnitRawData urd = new UnitRawData();
            urd.TestTime = TimeSpan.FromSeconds(10 * (i + 1));
            urd.StepTime = urd.TestTime;
            urd.CycleTime = urd.TestTime;
            urd.StepIndex = 1;
            urd.TotalStep = 1;
            urd.CycleIndex = 1;
            urd.Voltage = 3.6 + 0.05 * i;
            urd.Current = 1.0;
            // The current is a constant 1 A, so charge is elapsed seconds over 3600: the fifth
            // row, at 50 s, holds about 0.01389 Ah.
            urd.ChargeQ = 10.0 * (i + 1) / 3600.0;
            urd.IRangeString = "1A";
            writer.WriteData(urd);
        }
        // The run is marked Finished before the file is closed.
        writer.DataFinalize(eCoDevRunStatus.Finished);
        writer.Close();
        return path;
    }
}
