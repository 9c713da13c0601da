/*
 * Fixed-layout record for one measurement, with times as raw ticks and statuses as bytes. Its
 * constructor builds it from a UnitRawData, and UnitRawData.SetData reads it back.
 */
using System;
using System.Runtime.InteropServices;
using CommonLib;

namespace LantaDor.Data
{
    /// <summary>
    /// Sequential layout with Pack = 1 places the fields back to back without padding when
    /// marshaled, so byte offsets follow field order and any change to a field moves every later
    /// offset.
    /// </summary>
    [StructLayout( LayoutKind.Sequential, Pack =1 )]
    [Serializable]
    public struct stUnitFileData
    {			
        public byte Id;
		public uint Index;
		public Int64 WriteTimeTick;
		public UInt16 Channel;
		public Int64 TestTimeTick;
		public Int64 StepTimeTick;
		public Int64 CycleTimeTick;

		public int StepIndex;
        public eCoCtrlType CtrlType;
		public uint TotalStep;
		public uint CycleIndex;
     
		public byte RunStatus;
		public byte RunningStatus;
		public byte CellStatus;
        public byte IRange;
        /// <summary>
        /// Marshaled as a fixed inline buffer of 8 characters, so a longer range text is cut short.
        /// </summary>
        [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 8 )]
        public string IRangeString;
        public double Voltage;
		public double Current;
		public double ChargeQ;
		public double DischargeQ;
		public double ChargeE;
		public double DischargeE;
		public double Aux;
		public double Temperature;
        public double Ocp;

        public eCoCtrlStatus CtrlStatus;
        public double CtrlValue;

        /// <summary>
        /// The casts to uint, UInt16 and byte narrow without a check in an unchecked context: a
        /// Channel of 65536 is stored as 0, and an IRange of 256 is stored as 0. Only Auxs[0] is
        /// kept, as Aux.
        /// </summary>
        public stUnitFileData( byte id, UnitRawData urd  )
        {
            this.Id = id;
            this.Index = (uint)urd.Index;
            this.WriteTimeTick = urd.WriteTime.Ticks;   
            this.Channel = (UInt16)urd.Channel;

            this.TestTimeTick = urd.TestTime.Ticks;
            this.StepTimeTick = urd.StepTime.Ticks;
            this.CycleTimeTick = urd.CycleTime.Ticks;

            this.StepIndex = urd.StepIndex;
            this.CtrlType = urd.CtrlType;
			this.TotalStep = (uint)urd.TotalStep;
			this.CycleIndex = (uint)urd.CycleIndex;
     
			this.RunStatus = (byte)urd.RunStatus;
			this.RunningStatus = (byte)urd.RunningStatus;
			this.CellStatus = (byte)urd.CellStatus;
            this.IRange = (byte)urd.IRange;
            this.IRangeString = urd.IRangeString;
            this.Voltage = urd.Voltage;
			this.Current = urd.Current;
			this.ChargeQ = urd.ChargeQ;
			this.DischargeQ = urd.DischargeQ;
			this.ChargeE = urd.ChargeE;
			this.DischargeE = urd.DischargeE;
			this.Aux = urd.Auxs[0];
			this.Temperature = urd.Temperature;
			this.Ocp = urd.Ocp;

            this.CtrlStatus = urd.CtrlStatus;
            this.CtrlValue = urd.CtrlValue;
        }
    }
}
