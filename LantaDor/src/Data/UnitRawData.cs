/*
 * In-memory form of one measurement record, with times held as DateTime and TimeSpan and status
 * codes as DataFile enums. SetData fills it from a current stUnitFileData record or from an older
 * stUnitFileDataOld record. The stUnitFileData constructor turns it back into a record, so the two
 * types convert field by field in both directions, except for the record's Id.
 */
using System;
using WbcsData;
using CommonLib;
using LantaDor.Data;

namespace LantaDor.Data
{
    [System.Serializable]
    public class UnitRawData
    {
        public int Index { get; set; }
            
        public DateTime WriteTime { get; set; }
        public int Channel { get; set; }
        public TimeSpan TestTime { get; set; }
        public TimeSpan StepTime { get; set; }
        public TimeSpan CycleTime { get; set; }

        public int StepIndex { get; set; }
        public eCoCtrlType CtrlType { get; set; }
        public int TotalStep { get; set; }
        public int CycleIndex { get; set; }

                                
        public DataFile.eDevRunStatus RunStatus { get; set; }
        public DataFile.eRunningStatus RunningStatus { get; set; }

        public DataFile.eCellStatus CellStatus { get; set; }
       
        public int IRange { get; set; }
        public string IRangeString { get; set; }
        public double Voltage { get; set; }
        public double Current { get; set; }
        public double ChargeQ { get; set; }
        public double DischargeQ { get; set; }
        public double ChargeE { get; set; }
        public double DischargeE { get; set; }
        public double Auxiliary { get; set; }
        /// <summary>
        /// Three auxiliary slots are allocated, but file records carry only one, so SetData fills
        /// index 0 and Auxiliary with it.
        /// </summary>
        public double[] Auxs { get; set; } = new double[3];
        public double Temperature { get; set; }
        public double Ocp { get; set; }

        /// <summary>
        /// CtrlType and CtrlStatus keep the CommonLib enum types of the record, with no conversion.
        /// </summary>
        public eCoCtrlStatus CtrlStatus { get; set; }
        public double CtrlValue { get; set; }

        /// <summary>
        /// Each tick field becomes a DateTime or TimeSpan through new. A WriteTimeTick outside
        /// DateTime's range throws ArgumentOutOfRangeException, and the fields assigned before it
        /// stay changed.
        /// </summary>
        public void SetData(stUnitFileData sufd)
        {
            // The uint Index, and below it TotalStep and CycleIndex, are cast to int. In an
            // unchecked context a value above int.MaxValue wraps to a negative number; for
            // example, 2147483648 becomes -2147483648.
            this.Index = (int)sufd.Index;
            this.WriteTime = new DateTime(sufd.WriteTimeTick);
            this.Channel = sufd.Channel;
            this.TestTime = new TimeSpan(sufd.TestTimeTick);
            this.StepTime = new TimeSpan(sufd.StepTimeTick);
            this.CycleTime = new TimeSpan(sufd.CycleTimeTick);

            this.StepIndex = sufd.StepIndex;
            this.CtrlType = sufd.CtrlType;
            this.TotalStep = (int)sufd.TotalStep;
            this.CycleIndex = (int)sufd.CycleIndex;
                                
            // The status bytes are cast straight to the DataFile enums, so a byte with no named
            // member still becomes that number.
            this.RunStatus = (DataFile.eDevRunStatus)sufd.RunStatus;
            this.RunningStatus = (DataFile.eRunningStatus)sufd.RunningStatus;
            this.CellStatus = (DataFile.eCellStatus)sufd.CellStatus;

            // IRange is widened from the record's byte to int, so any stored value from 0 to 255
            // fits.
            this.IRange = sufd.IRange;
            this.IRangeString = sufd.IRangeString;
            this.Voltage = sufd.Voltage;
            this.Current = sufd.Current;
            this.ChargeQ = sufd.ChargeQ;
            this.DischargeQ = sufd.DischargeQ;
            this.ChargeE = sufd.ChargeE;
            this.DischargeE = sufd.DischargeE;
            // Aux fills both Auxiliary and slot 0 of Auxs; the other slots keep whatever they
            // held.
            this.Auxiliary = this.Auxs[0] = sufd.Aux;
            this.Temperature = sufd.Temperature;
            this.Ocp = sufd.Ocp;

            this.CtrlStatus = sufd.CtrlStatus;
            this.CtrlValue = sufd.CtrlValue;
        }

        /// <summary>
        /// Same mapping for stUnitFileDataOld records, except that CtrlType is not read from the
        /// record and is always set to CC_N.
        /// </summary>
        public void SetData(stUnitFileDataOld sufd)
        {
            this.Index = (int)sufd.Index;
            this.WriteTime = new DateTime(sufd.WriteTimeTick);
            this.Channel = sufd.Channel;
            this.TestTime = new TimeSpan(sufd.TestTimeTick);
            this.StepTime = new TimeSpan(sufd.StepTimeTick);
            this.CycleTime = new TimeSpan(sufd.CycleTimeTick);

            this.StepIndex = sufd.StepIndex;
            this.CtrlType = eCoCtrlType.CC_N;
            this.TotalStep = (int)sufd.TotalStep;
            this.CycleIndex = (int)sufd.CycleIndex;
                                
            this.RunStatus = (DataFile.eDevRunStatus)sufd.RunStatus;
            this.RunningStatus = (DataFile.eRunningStatus)sufd.RunningStatus;
            this.CellStatus = (DataFile.eCellStatus)sufd.CellStatus;

            this.IRange = sufd.IRange;
            this.IRangeString = sufd.IRangeString;
            this.Voltage = sufd.Voltage;
            this.Current = sufd.Current;
            this.ChargeQ = sufd.ChargeQ;
            this.DischargeQ = sufd.DischargeQ;
            this.ChargeE = sufd.ChargeE;
            this.DischargeE = sufd.DischargeE;
            this.Auxiliary = this.Auxs[0] = sufd.Aux;
            this.Temperature = sufd.Temperature;
            this.Ocp = sufd.Ocp;

            this.CtrlStatus = sufd.CtrlStatus;
            this.CtrlValue = sufd.CtrlValue;
        }
    }
}
