/*
 * Defines the record shapes that carry test data between a packed binary record, grid rows and
 * report rows. stUnitFileDataOld packs one raw measurement into a fixed, unpadded layout.
 * UnitReportGeneralData and UnitReportCycleData are the report-side rows. Each is filled by a
 * constructor from a raw record or from a grid row class. The grid classes are plain field holders
 * whose End and Index fields carry read state, and the report classes switch their charge fields
 * between Ah and coulombs through paired ConvertUnitC and ConvertUnitAhr calls.
 */
using CommonLib;
using System;
using System.Runtime.InteropServices;

namespace LantaDor.Data
{
    #region --------------------------------------------- [struct]

    /// <summary>
    /// Sequential layout with Pack = 1 keeps the fields in declaration order with no padding
    /// between them. The marshalled size is therefore the plain sum of the field sizes, and any
    /// change to field order or type changes the binary record format.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct stUnitFileDataOld
    {
        // Dev 1
        public byte Id;                 // Kind Of Key

        // Dev 2
        public UInt32 Index;            // Data index
        /// <summary>
        /// Times are kept as Ticks, which are 100-nanosecond units, so one second of test time is
        /// stored as 10,000,000.
        /// </summary>
        public long WriteTimeTick;      // Data write time
        public UInt16 Channel;          // 채널 번호

        // Data
        public long TestTimeTick;        // Test
        public long StepTimeTick;        // Step time
        public long CycleTimeTick;       // Cycle time
        public Int32 StepIndex;          // Step
        public UInt32 TotalStep;         // Total step
        public UInt32 CycleIndex;        // Cycle
        public byte RunStatus;          // Run status
        public byte RunningStatus;      // Charge or discharge or rest
        public byte CellStatus;         // Data status

        // I-Range
        public byte IRange;               // 전류 레인지 설정
        /// <summary>
        /// ByValTStr with SizeConst 8 marshals into a fixed 8-character buffer that includes the
        /// terminating null. At most 7 characters of the range text survive, and longer strings are
        /// cut.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string IRangeString;       // Current Range (Dynamic range setting mode)

        // Signal
        public double Voltage;            // Voltage
        public double Current;            // Current
        public double ChargeQ;            // Charging capacity
        public double DischargeQ;         // Discharging Capacity
        public double ChargeE;            // Charging Energy
        public double DischargeE;         // Discharging Energy
        public double Aux;                // Auxiliary
        public double Temperature;        // Temperature
        public double Ocp;                // Open circuit potential
        public eCoCtrlStatus CtrlStatus;  // Control Status
        public double CtrlValue;          // Control Value
 

        /// <summary>
        /// Copies one raw record field by field. Narrowing casts run in the default unchecked
        /// context, so a source value that does not fit its target keeps only its low bits. For
        /// example, an index of 4,294,967,296 stored into the UInt32 Index becomes 0.
        /// </summary>
        public stUnitFileDataOld(byte id, UnitRawData urd)
        {
            Id = id;

            Index = (UInt32)urd.Index;
            WriteTimeTick = urd.WriteTime.Ticks;
            Channel = (UInt16)urd.Channel;
            TestTimeTick = urd.TestTime.Ticks;
            StepTimeTick = urd.StepTime.Ticks;
            CycleTimeTick = urd.CycleTime.Ticks;
            StepIndex = urd.StepIndex;
            TotalStep = (UInt32)urd.TotalStep;
            CycleIndex = (UInt32)urd.CycleIndex;
            // Statuses are stored as single bytes, and each cast keeps only the low byte of the
            // underlying value.
            RunStatus = (byte)urd.RunStatus;
            RunningStatus = (byte)urd.RunningStatus;
            CellStatus = (byte)urd.CellStatus;

            IRange = (byte)urd.IRange;
            IRangeString = urd.IRangeString;

            Voltage = urd.Voltage;             	//8
            Current = urd.Current;     			//8
            ChargeQ = urd.ChargeQ;     			//8
            DischargeQ = urd.DischargeQ; 		//8

            ChargeE = urd.ChargeE;     			//8
            DischargeE = urd.DischargeE; 		//8

            // Indexing element 0 throws when Auxs is null or empty, so the raw record must carry
            // at least one auxiliary value before it can be packed.
            Aux = urd.Auxs[0]; //aux데이터 중 첫번째것만 저장        //8
            Temperature = urd.Temperature;		//8

            Ocp = urd.Ocp;             			//8
            CtrlStatus = urd.CtrlStatus;		//4
            CtrlValue = urd.CtrlValue;			//8
        }
    }

    #endregion

    // Report 에서 사용하는 데이터 포멧
    // 다양한 데이터 소스를 전환되기 쉬운 포멧
    // 다양한 데이터 포멧에서 Report 데이터로 전환하는 생성자 포함
    [Serializable]
    public class UnitReportGeneralData
    {
        #region --------------------------------------------- [Property]
        /// <summary>
        /// The UnitRawData constructor sets FileNo to 0, and the grid-row constructor leaves it
        /// untouched.
        /// </summary>
        public int FileNo { get; set; }
        public TimeSpan TestTime { get; set; }
        public int CycleNo { get; set; }
        public TimeSpan CycleTime { get; set; }
        public int StepNo { get; set; }
        public eCoCtrlType CtrlType { get; set; }
        public int TotalStep { get; set; }
        public TimeSpan StepTime { get; set; }
        public double Current { get; set; }
        public double Voltage { get; set; }
        public double Auxiliary { get; set; }
        public double[] Auxs { get; set; }
        public double Temperature { get; set; }
        public double Ocp { get; set; }
        public string Range { get; set; }
        /// <summary>
        /// In the raw-record constructor, Rest is true only when the cell status equals REST; the
        /// grid-row constructor copies the flag as given.
        /// </summary>
        public bool Rest { get; set; }

        // unitgraph
        public double Power { get; set; }         // 전력
        public double Load { get; set; }          // 부하(저항)
        public double AccQ { get; set; }          // 누적용량
        public double AbsQ { get; set; }          // 절대용량
        public double AccAbsQ { get; set; }       // 누적절대용량
        public double AccWh { get; set; }         // 누적에너지
        public double ChgPwr { get; set; }        // 충전전력(에너지)
        public double DchgPwr { get; set; }       // 방전전력(에너지)
        public double ChgQ { get; set; }          // 충전용량
        public double DchgQ { get; set; }         // 방전용량
        public double StepAbsQ { get; set; }      // 스탭절대용량
        public double ChgWh { get; set; }         // 충전에너지
        public double DchgWh { get; set; }        // 방전에너지
        public bool EnDVDQ { get; set; }
        public double DVDQ { get; set; }          // dV/dQ


        // unitreport
        public eCoCtrlStatus CtrlStatus { get; set; }
        public double CtrlValue { get; set; }

        // unit IR 데이터
        public double IR { get; set; }              // 저항

        // 안전을 위해 rawDataBase 를 GUI 에 노출시킬 경우 실수가 발생할 수 있음.
        public UnitRawDataBase RawDataBase { get; set; }

        #endregion

        #region --------------------------------------------- [메소드]

        /// <summary>
        /// IR starts as NaN rather than 0 in every constructor, so a row that never receives a
        /// resistance value keeps NaN.
        /// </summary>
        public UnitReportGeneralData()
        {
            IR = Double.NaN;
        }

        /// <summary>
        /// Auxs is handed on from the raw record, as the readers do.
        /// </summary>
        public UnitReportGeneralData(UnitRawData urdata)
        {
            this.FileNo = 0;                 // 필수값이 아님
            this.TestTime = urdata.TestTime;
            this.CycleNo = urdata.CycleIndex;
            this.CycleTime = urdata.CycleTime;
            this.StepNo = urdata.StepIndex;
            this.TotalStep = urdata.TotalStep;
            this.StepTime = urdata.StepTime;
            this.Current = urdata.Current;
            this.Voltage = urdata.Voltage;
            this.Auxiliary = urdata.Auxiliary;
            this.Auxs = urdata.Auxs;
            this.Temperature = urdata.Temperature;
            this.Ocp = urdata.Ocp;
            this.Range = urdata.IRangeString;
            // Any CellStatus other than REST gives false here.
            this.Rest = (urdata.CellStatus == DataFile.eCellStatus.REST) ? true : false;
            this.CtrlStatus = urdata.CtrlStatus;
            this.CtrlValue = urdata.CtrlValue;

            IR = Double.NaN;
        }

        /// <summary>
        /// Auxs always gets three entries here. Auxiliary repeats AuxV1 so that readers of the
        /// single value keep working. IR is NaN as in the other constructors; FileNo, TotalStep and
        /// the per-direction charge fields keep their defaults.
        /// </summary>
        public UnitReportGeneralData(GridGenRowData ggrd)
        {
            IR = Double.NaN;
            // The array must exist before the writes at indices 0 to 2 below, or those writes
            // would throw NullReferenceException.
            Auxs = new double[3];

            this.TestTime = ggrd.TestTime;
            this.CycleNo = ggrd.CycNo;
            this.CycleTime = ggrd.CycTime;
            this.StepNo = ggrd.StepNo;
            this.StepTime = ggrd.StepTime;
            this.Current = ggrd.Current;
            this.Voltage = ggrd.Voltage;
            this.Auxiliary = ggrd.AuxV1;
            this.Auxs[0] = ggrd.AuxV1;
            this.Auxs[1] = ggrd.AuxV2;
            this.Auxs[2] = ggrd.AuxV3;
            this.Temperature = ggrd.Temp;
            this.Ocp = ggrd.Ocp;
            this.Range = ggrd.IRange;
            this.Rest = ggrd.Rest;
            this.Power = ggrd.Power;
            this.Load = ggrd.Load;
            this.AccQ = ggrd.AccQ;
            this.AbsQ = ggrd.AbsQ;
        }

        /// <summary>
        /// Scales the seven charge-related fields by 3600, turning Ah into coulombs
        /// (ampere-seconds), so 0.5 becomes 1800. Nothing guards against a second call, and calling
        /// it twice scales twice, so it must alternate with ConvertUnitAhr. Power, energy and Wh
        /// fields are left as they are.
        /// </summary>
        public void ConvertUnitC()
        {
            AccQ *= 3600;
            AbsQ *= 3600;
            AccAbsQ *= 3600;
            ChgQ *= 3600;
            DchgQ *= 3600;
            StepAbsQ *= 3600;
            DVDQ *= 3600;
        }

        /// <summary>
        /// Divides the same seven fields by 3600, the inverse of ConvertUnitC, so 1800 becomes 0.5.
        /// Zero stays zero and NaN stays NaN.
        /// </summary>
        public void ConvertUnitAhr()
        {
            AccQ /= 3600;
            AbsQ /= 3600;
            AccAbsQ /= 3600;
            ChgQ /= 3600;
            DchgQ /= 3600;
            StepAbsQ /= 3600;
            DVDQ /= 3600;
        }

        /// <summary>
        /// Writes through to the referenced raw object, so any other holder of the same
        /// UnitRawDataBase sees the new current. When no raw object is attached, the call does
        /// nothing.
        /// </summary>
        public void SetRawCurrent(double current)
        {
            if (RawDataBase == null)
                return;
            RawDataBase.Current = current;
        }

        /// <summary>
        /// Equality rests on Voltage alone, so two rows with the same voltage but different times
        /// count as equal. In Distinct or a HashSet, for example, only one of them is kept.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ((UnitReportGeneralData)obj).Voltage == this.Voltage;
        }

        /// <summary>
        /// Hashes the same single field that Equals compares, so rows that are equal by voltage
        /// always share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return Voltage.GetHashCode();
        }
        #endregion
    }

    // Report 에서 사용하는 데이터 포멧
    // 다양한 데이터 소스를 전환되기 쉬운 포멧
    // 다양한 데이터 포멧에서 Report 데이터로 전환하는 생성자 포함
    [Serializable]
    public class UnitReportCycleData
    {
        #region --------------------------------------------- [Property]

        public int CycleNo { get; set; }
        public double ChgQ { get; set; }
        public double DChgQ { get; set; }
        public double AccQ { get; set; }
        public double ChgEgy { get; set; }
        public double DChgEgy { get; set; }
        public double AccEgy { get; set; }
        public double CoulEff { get; set; }
        public double EgyEff { get; set; }
        public double ChgQ_Q0 { get; set; }
        public double DchgQ_Q0 { get; set; }
        public double MaxV { get; set; }
        public double MinV { get; set; }
        public double ChgVAvg { get; set; }
        public double DChgVAvg { get; set; }
        public double VAvg { get; set; }
        public double ChgLastV { get; set; }
        public double DChgLastV { get; set; }
        public double ChgQs { get; set; }         // 충전전용량
        public double DChgQs { get; set; }       // 방전전용량
        public double AccQ_Q0 { get; set; }       // unit용 누적용량
        public double ChgPwr { get; set; }        // unit 충전에너지 
        public double DchgPwr { get; set; }       // unit 방전에너지 

        #endregion

        #region --------------------------------------------- [메소드]

        public UnitReportCycleData()
        {
        }

        /// <summary>
        /// MinV, VAvg, ChgVAvg, DChgVAvg, AccQ_Q0, ChgPwr and DchgPwr have no counterpart in the
        /// grid row and stay 0. End and Index from the grid row are not carried over.
        /// </summary>
        public UnitReportCycleData(GridCycRowData gcrd)
        {
            this.CycleNo = gcrd.CycNo;
            this.ChgQ = gcrd.ChgQ;
            this.DChgQ = gcrd.DchgQ;
            this.AccQ = gcrd.AccQ;
            this.ChgEgy = gcrd.ChgE;
            this.DChgEgy = gcrd.DchgE;
            this.AccEgy = gcrd.AccE;
            this.CoulEff = gcrd.CEff;
            this.EgyEff = gcrd.EEff;
            this.ChgQ_Q0 = gcrd.ChgQ_Q0;
            this.DchgQ_Q0 = gcrd.DChgQ_Q0;
            this.MaxV = gcrd.MaxV;
            this.ChgLastV = gcrd.ChgLV;
            this.DChgLastV = gcrd.DchgLV;
            this.ChgQs = gcrd.ChgQs;
            this.DChgQs = gcrd.DchgQs;
        }

        /// <summary>
        /// Multiplies three charge pairs by 3600 to get coulombs: AccQ with AccQ_Q0, ChgQ with
        /// ChgQs, and DChgQ with DChgQs. ChgQ_Q0, DchgQ_Q0, the energy fields and the efficiencies
        /// keep their values. Like the general-data version, repeated calls compound, so it must
        /// alternate with ConvertUnitAhr.
        /// </summary>
        public void ConvertUnitC()
        {
            AccQ *= 3600;
            AccQ_Q0 *= 3600;

            ChgQ *= 3600;
            ChgQs *= 3600;

            DChgQ *= 3600;
            DChgQs *= 3600;
        }

        /// <summary>
        /// Divides the same six fields by 3600, reversing ConvertUnitC, so an AccQ of 7200 returns
        /// to 2.
        /// </summary>
        public void ConvertUnitAhr()
        {
            AccQ /= 3600;
            AccQ_Q0 /= 3600;

            ChgQ /= 3600;
            ChgQs /= 3600;

            DChgQ /= 3600;
            DChgQs /= 3600;
        }

        #endregion
    }

    /// <summary>
    /// Plain field container for one general-data row. The UnitReportGeneralData grid constructor
    /// reads it, turning AuxV1 to AuxV3 into Auxs, IRange into Range and Temp into Temperature.
    /// </summary>
    public class GridGenRowData // DataFileXls
    {
        #region ----------------------------------------------- [Propety]

        public bool End;      // 읽기 완료 여부
        public long Index;      // 데이터 순차 번호

        public TimeSpan TestTime;
        public int CycNo;
        public TimeSpan CycTime;
        public int StepNo;
        public TimeSpan StepTime;
        public double Current;
        public double Voltage;
        public double AuxV1;
        public double AuxV2;
        public double AuxV3;
        public double Temp;
        public double Ocp;
        public double Power;
        public double Load;
        public double AccQ;
        public double AbsQ;
        public string IRange;
        public bool Rest;

        #endregion

        public GridGenRowData() { }
    }

    /// <summary>
    /// Plain field container for one cycle row. The UnitReportCycleData constructor copies it, with
    /// CEff and EEff becoming CoulEff and EgyEff and ChgLV and DchgLV becoming the last-voltage
    /// fields.
    /// </summary>
    public class GridCycRowData
    {
        #region ----------------------------------------------- [Property]

        public bool End;      // 읽기 완료 여부
        public long Index;    // 데이터 순차 번호

        public int CycNo;
        public double ChgQ;
        public double DchgQ;
        public double AccQ;
        public double ChgE;
        public double DchgE;
        public double AccE;
        public double CEff;
        public double EEff;
        public double ChgQ_Q0;
        public double DChgQ_Q0;
        public double MaxV;
        public double ChgLV;
        public double DchgLV;
        public double ChgQs;
        public double DchgQs;

        #endregion

        public GridCycRowData() { }
    }

    /// <summary>
    /// Plain field container for one row keyed by Frequency. It holds Zre, Zim, Zmag and Zphase
    /// alongside the DC and AC values, Eoc, Temperature, three auxiliary slots and a Setting text.
    /// </summary>
    public class GridEisRowData
    {
        #region ----------------------------------------------- [Property]

        public bool End;      // 읽기 완료 여부
        public long Index;      // 데이터 순차 번호

        public TimeSpan TestTime;
        public int FileNo;
        public TimeSpan FileTime;
        public int CycNo;
        public TimeSpan CycTime;
        public int StepNo;
        public TimeSpan StepTime;
        public double Frequency;
        public double Zre;
        public double Zim;
        public double Zmag;
        public double Zphase;
        public double Vdc;
        public double Idc;
        public double Vac;
        public double Iac;
        public double Eoc;
        public double Temperature;
        public double[] Auxs;
        public string Setting;
        
        #endregion

        /// <summary>
        /// Auxs gets three slots here, so indices 0 to 2 can be written at once. Vac and Vdc are
        /// set to 0, which is the same as their defaults.
        /// </summary>
        public GridEisRowData() { Vac = 0; Vdc = 0; Auxs = new double[3]; }
    }
}
