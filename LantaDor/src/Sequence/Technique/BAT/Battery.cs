/*
 * Holds default parameter sets for a battery charge/discharge cycle and renders short text
 * summaries of them. A BatCycle owns one BatDischarging, one BatCharging and one BatSampCond. Its
 * type argument is passed down so both halves pick the same preset: 0 gives the CCCC values and
 * any other number gives CCCV. Each half's ToString looks up a label in Battery.ChargeTypeString
 * by the numeric value of its ChargeType, so that table and the eChargeType order must agree.
 */
using System;
using CommonLib;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence.Technique.BAT
{
    public class Battery
    {
        /// <summary>
        /// Each row pairs a label with a unit, and the ToString methods below use only column 0.
        /// The row is picked by casting ChargeType to byte, so a value of 1 selects "C-Rate" and
        /// any value above 3 would throw IndexOutOfRangeException.
        /// </summary>
        public static string[,] ChargeTypeString = { { "Amp", "A" }, { "C-Rate", "C" }, { "Power", "Watt" }, { "Load", "Ω" } };
    }

    [Serializable]
    public class BatCycle
    {
        public string ID { get; set; }
        public int CycCnt { get; set; }
        public BatDischarging DisCharging { get; set; }
        public BatCharging Charging { get; set; }
        public BatSampCond SampCond { get; set; }
        /// <summary>
        /// Any type other than 0 selects the CCCV presets for both discharging and charging. ID is
        /// left null and the cycle count starts at 1.
        /// </summary>
        public BatCycle(int type = 0)
        {
            this.CycCnt = 1;
            this.DisCharging = new BatDischarging(type);
            this.Charging = new BatCharging(type);
            this.SampCond = new BatSampCond();
        }
    }

    [Serializable]
    public class BatDischarging
    {
        public eChargeType ChargeType { get; set; }
        public double Value { get; set; }

        public bool LimitTimeEnable { get; set; }
        public TimeSpan LimitTime { get; set; }

        public bool LimitVoltEnable { get; set; }
        public double LimitVolt { get; set; }

        public bool LimitIEnable { get; set; }
        public eLimitType LimitType { get; set; }
        public double LimitI { get; set; }
        public double LimitC { get; set; }
        /// <summary>
        /// Neither initializer sets LimitCRate, so it stays at 0 unless a caller assigns it.
        /// </summary>
        public double LimitCRate { get; set; }

        public bool LimitCapEnable { get; set; }
        public double LimitCap { get; set; }

        // Discharging
        public bool CutoffVEnable { get; set; }
        public double CutoffV { get; set; }

        public bool PulseEnable { get; set; }
        public bool RestEnable { get; set; }
        public TimeSpan RestTime { get; set; }

        /// <summary>
        /// Every property except LimitCRate is set by either initializer, so calling InitCCCC or
        /// InitCCCV later resets the object to that preset.
        /// </summary>
        public BatDischarging(int type = 0)
        {
            if (type == 0) InitCCCC();
            else InitCCCV();
        }
        public void InitCCCC()
        {
            this.ChargeType = eChargeType.Amp;
            this.Value = 0.01;
            this.LimitTimeEnable = false;
            this.LimitTime = new TimeSpan(0, 1, 0);
            this.LimitVoltEnable = false;
            this.LimitVolt = 0.8;
            this.LimitIEnable = false;
            this.LimitType = eLimitType.I;
            this.LimitI = 0;
            this.LimitC = 1;
            this.LimitCapEnable = false;
            this.LimitCap = 0;
            this.CutoffVEnable = true;
            this.CutoffV = 0.8;
            this.PulseEnable = false;

            this.RestEnable = true;
            this.RestTime = new TimeSpan(0, 1, 0);
        }
        /// <summary>
        /// Identical to InitCCCC except that LimitVolt and CutoffV are 3.0 instead of 0.8. Both
        /// presets enable the voltage cutoff by default.
        /// </summary>
        public void InitCCCV()
        {
            this.ChargeType = eChargeType.Amp;
            this.Value = 0.01;
            this.LimitTimeEnable = false;
            this.LimitTime = new TimeSpan(0, 1, 0);
            this.LimitVoltEnable = false;
            this.LimitVolt = 3.0;
            this.LimitIEnable = false;
            this.LimitType = eLimitType.I;
            this.LimitI = 0;
            this.LimitC = 1;
            this.LimitCapEnable = false;
            this.LimitCap = 0;
            this.CutoffVEnable = true;
            this.CutoffV = 3.0;
            this.PulseEnable = false;

            this.RestEnable = true;
            this.RestTime = new TimeSpan(0, 1, 0);
        }
        /// <summary>
        /// Builds "label=value" and appends ", volt=" with CutoffV only when CutoffVEnable is set.
        /// For a ChargeType whose numeric value is 0, the label is "Amp", and the preset value 0.01
        /// is formatted by CoTypeString with 4 as its second argument.
        /// </summary>
        public override string ToString()
        {
            string temp = string.Empty;
            temp += string.Format("{0}={1}", Battery.ChargeTypeString[(byte)this.ChargeType, 0], CoTypeString.DoubleToString(this.Value, 4));
            if (this.CutoffVEnable)
            {
                temp += ", ";
                temp += string.Format("{0}={1}", "volt", CoTypeString.DoubleToString(this.CutoffV, 4));
            }
            return temp;
        }
    }

    [Serializable]
    public class BatCharging
    {
        public eChargeType ChargeType { get; set; }
        public double Value { get; set; }

        public bool LimitTimeEnable { get; set; }
        public TimeSpan LimitTime { get; set; }

        public bool LimitVoltEnable { get; set; }
        public double LimitVolt { get; set; }

        //Charging

        public bool LimitMinusdVEnable { get; set; }
        public eLimitType LimitType { get; set; }
        public double LimitMinusdV { get; set; }
        public double LimitC { get; set; }

        public bool LimitTempEnable { get; set; }
        public double LimitTemp { get; set; }

        public bool LimitCapEnable { get; set; }
        public double LimitCap { get; set; }

        public bool CutoffVEnable { get; set; }
        public double CutoffV { get; set; }

        public bool RestEnable { get; set; }
        public TimeSpan RestTime { get; set; }

        /// <summary>
        /// Same selection rule as BatDischarging: 0 gives InitCCCC and any other value gives
        /// InitCCCV.
        /// </summary>
        public BatCharging(int type = 0)
        {
            if (type == 0) InitCCCC();
            else InitCCCV();
        }
        public void InitCCCC()
        {
            this.ChargeType = eChargeType.Amp;
            this.Value = 0.01;
            this.LimitTimeEnable = false;
            this.LimitTime = new TimeSpan(0, 1, 0);
            this.LimitVoltEnable = true;
            this.LimitVolt = 1.4;
            this.LimitMinusdVEnable = true;
            this.LimitType = eLimitType.I;
            this.LimitMinusdV = 0.01;
            this.LimitC = 1;
            this.LimitTempEnable = false;
            this.LimitTemp = 45;
            this.LimitCapEnable = false;
            this.LimitCap = 0;
            this.CutoffVEnable = false;
            this.CutoffV = 1.4;
            this.RestEnable = true;
            this.RestTime = new TimeSpan(0, 1, 0);
        }
        /// <summary>
        /// Differs from InitCCCC only in LimitVolt and CutoffV, which are 4.20 instead of 1.4, and
        /// in LimitMinusdV, which is 0.001 instead of 0.01. Both presets enable the voltage and
        /// minus-dV limits and disable the cutoff voltage.
        /// </summary>
        public void InitCCCV()
        {
            this.ChargeType = eChargeType.Amp;
            this.Value = 0.01;
            this.LimitTimeEnable = false;
            this.LimitTime = new TimeSpan(0, 1, 0);
            this.LimitVoltEnable = true;
            this.LimitVolt = 4.20;
            this.LimitMinusdVEnable = true;
            this.LimitType = eLimitType.I;
            this.LimitMinusdV = 0.001;
            this.LimitC = 1;
            this.LimitTempEnable = false;
            this.LimitTemp = 45;
            this.LimitCapEnable = false;
            this.LimitCap = 0;
            this.CutoffVEnable = false;
            this.CutoffV = 4.20;
            this.RestEnable = true;
            this.RestTime = new TimeSpan(0, 1, 0);
        }
        /// <summary>
        /// Unlike the discharging summary, the voltage appended here is LimitVolt, gated by
        /// CutoffVEnable. Both presets leave CutoffVEnable false, so a freshly built object prints
        /// only the charge part, such as "Amp=0.01" when ChargeType maps to row 0.
        /// </summary>
        public override string ToString()
        {
            string temp = string.Empty;
            temp += string.Format("{0}={1}", Battery.ChargeTypeString[(byte)this.ChargeType, 0], CoTypeString.DoubleToString(this.Value, 4));
            if (this.CutoffVEnable)
            {
                temp += ", ";
                temp += string.Format("{0}={1}", "volt", CoTypeString.DoubleToString(this.LimitVolt, 4));
            }
            return temp;
        }
    }

    [Serializable]
    public class BatSampCond
    {
        public bool TimeEnable { get; set; }
        public TimeSpan Time { get; set; }

        public bool DvDtEnable { get; set; }
        public double DvDtValue { get; set; }
        public TimeSpan DvDtTime { get; set; }

        public bool DiDtEnable { get; set; }
        public double DiDtValue { get; set; }
        public TimeSpan DiDtTime { get; set; }

        /// <summary>
        /// By default sampling is on elapsed time every second. The dV/dt and dI/dt triggers are
        /// off but preset to 0.001 over a zero-length window.
        /// </summary>
        public BatSampCond()
        {
            this.TimeEnable = true;
            this.Time = new TimeSpan(0, 0, 1);
            this.DvDtEnable = false;
            this.DvDtValue = 0.001;
            this.DvDtTime = new TimeSpan(0);
            this.DiDtEnable = false;
            this.DiDtValue = 0.001;
            this.DiDtTime = new TimeSpan(0);
        }
    }
}
