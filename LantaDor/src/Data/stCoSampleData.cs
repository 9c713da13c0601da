using System.Runtime.InteropServices;
using CommonLib;

namespace LantaDor.Data
{
    /// <summary>
    /// WRD 1.6 File 의 Data Record (Header 다음에 압축 없이 고정 크기로 기록됨)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stCoSampleData
    {
        public int Channel;
        public long TickCount;              // Test Time (Tick)
        public long StepTickCount;          // Step Time (Tick)
        public long CycleTickCount;         // Cycle Time (Tick)
        public uint StepIndex;              // bit 0~7 : Step, bit 8~15 : eCoCtrlType
        public uint TotalStep;
        public uint CycleIndex;
        public DataFile.eDevRunStatus RunStatus;
        public DataFile.eRunningStatus RunningStatus;
        public DataFile.eCellStatus CellStatus;
        public int IRangeIndex;             // DataHeaderValues.IRangeString 의 Index
        public double Voltage;
        public double Current;
        public double ChargeQ;
        public double DischargeQ;
        public double ChargeE;
        public double DischargeE;
        public double AuxVolt;
        public double Temperature;
        public double OCP;
        public eCoCtrlStatus CtrlStatus;
        public double CtrlValue;

        /// <summary>
        /// DataFileReader.ReadBinary 의 1.6 변환의 역: Step 과 CtrlType 을 StepIndex 에 묶고, IRangeIndex 는 헤더 IRangeString 의 Index
        /// </summary>
        public stCoSampleData(UnitRawData urd, int iRangeIndex)
        {
            Channel = urd.Channel;
            TickCount = urd.TestTime.Ticks;
            StepTickCount = urd.StepTime.Ticks;
            CycleTickCount = urd.CycleTime.Ticks;
            StepIndex = (uint)(urd.StepIndex & 0xFF) | ((uint)urd.CtrlType << 8);
            TotalStep = (uint)urd.TotalStep;
            CycleIndex = (uint)urd.CycleIndex;
            RunStatus = urd.RunStatus;
            RunningStatus = urd.RunningStatus;
            CellStatus = urd.CellStatus;
            IRangeIndex = iRangeIndex;
            Voltage = urd.Voltage;
            Current = urd.Current;
            ChargeQ = urd.ChargeQ;
            DischargeQ = urd.DischargeQ;
            ChargeE = urd.ChargeE;
            DischargeE = urd.DischargeE;
            AuxVolt = urd.Auxs[0];
            Temperature = urd.Temperature;
            OCP = urd.Ocp;
            CtrlStatus = urd.CtrlStatus;
            CtrlValue = urd.CtrlValue;
        }
    }
}
