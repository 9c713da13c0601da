/*
 * Holds one DC test sample built from either of two normal-data record layouts, with times as
 * TimeSpan and readings as doubles. Its Current, Voltage, Temperature, Ocp and Auxs setters write
 * the double field and the float at RawData.mData.mData.mNormal in place, so the wrapper and its
 * raw record stay in step. Neither constructor touches RawData, which keeps its default value
 * until assigned.
 */
using System;

namespace LantaDor.Data.SMData
{
    public class UnitWdfDcData
    {


        public TimeSpan TestTime;
        public int nBatStep;
        public TimeSpan FileTime;
        public int nCycle;
        public TimeSpan CycleTime;
        public int nTaskNo;
        public TimeSpan TaskTime;

        public double ampere;
        public double voltage;
        public double fOCP;
        public double temperature;
        public double ACapacity;
        public double Energy;

        /// <summary>
        /// Set-only, so reads use the ampere field; the RawData copy is narrowed to float.
        /// </summary>
        public double Current
        {
            set
            {
                this.ampere = value;
                this.RawData.mData.mData.mNormal.Ampere = (float)value;
            }
        }

        public double Voltage
        {
            set
            {
                this.voltage = value;
                this.RawData.mData.mData.mNormal.Voltage = (float)value;
            }

        }

        public unsafe double[] Auxs
        {
            get
            {
                return Aux;
            }
            set
            {
                Aux = value;
                // Pins the AUX buffer in RawData and copies the first three values; the array
                // given must hold at least three.
                fixed (float* ss = &RawData.mData.mData.mNormal.AUX[0])
                {
                    for (int i = 0; i < 3; i++)
                    {
                        ss[i] = (float)Aux[i];
                    }
                }
            }
        }

        public double Temperature
        {
            set
            {
                this.temperature = value;
                this.RawData.mData.mData.mNormal.Temperature = (float)value;
            }
        }
        public double Ocp
        {
            set
            {
                this.fOCP = value;
                this.RawData.mData.mData.mNormal.fOCP = (float)value;
            }
        }


        public string Setting ;

        public double[] Aux = new double[3];


        public WEM_File_Data RawData;
        /// <summary>
        /// Maps the 0-layout record. nBatStep and nTaskNo pass through ushort and nCycle through
        /// short before widening to int, so values outside those 16-bit ranges do not survive
        /// unchanged. Capacity comes from the record's ACapacity.
        /// </summary>
        public unsafe UnitWdfDcData(stDefTestNormalData0 ndata)
        {
            // Seconds become ticks, truncated below one tick; for example, 2.25 s gives 22,500,000
            // ticks.
            this.TestTime = TimeSpan.FromTicks((long)(ndata.TestTime * TimeSpan.TicksPerSecond));
            this.nBatStep = (ushort)ndata.nBatStep;
            this.FileTime = TimeSpan.FromTicks((long)(ndata.FileTime * TimeSpan.TicksPerSecond));
            this.nCycle = (short)ndata.nCycle;
            this.CycleTime = TimeSpan.FromTicks((long)(ndata.CycleTime * TimeSpan.TicksPerSecond));
            this.nTaskNo = (ushort)ndata.nTaskNo;
            this.TaskTime = TimeSpan.FromTicks((long)(ndata.TaskTime * TimeSpan.TicksPerSecond));

            this.ampere = ndata.Ampere;
            this.voltage = ndata.Voltage;
            this.fOCP = ndata.fOCP;
            this.temperature = ndata.Temperature;
            for (int i = 0; i < 3; i++)
            {
                Aux[i] = (&ndata.AUX[0])[i];
            }
            this.ACapacity = ndata.ACapacity;
            this.Energy = ndata.Energy;

            // IR goes through CookedSettings, and only its ToString form is kept.
            this.Setting = new CookedSettings(ndata.IR, null, null, null, null).ToString();
        }


        /// <summary>
        /// Maps the other layout with no narrowing casts; capacity here comes from the record's
        /// Capacity field.
        /// </summary>
        public unsafe UnitWdfDcData(stDefTestNormalData ndata)
        {
            this.TestTime = TimeSpan.FromTicks((long)(ndata.TestTime * TimeSpan.TicksPerSecond));
            this.nBatStep = ndata.nBatStep;
            this.FileTime = TimeSpan.FromTicks((long)(ndata.FileTime * TimeSpan.TicksPerSecond));
            this.nCycle = ndata.nCycle;
            this.CycleTime = TimeSpan.FromTicks((long)(ndata.CycleTime * TimeSpan.TicksPerSecond));
            this.nTaskNo = ndata.nTaskNo;
            this.TaskTime = TimeSpan.FromTicks((long)(ndata.TaskTime * TimeSpan.TicksPerSecond));

            this.ampere = ndata.Ampere;
            this.voltage = ndata.Voltage;
            this.fOCP = ndata.fOCP;
            this.temperature = ndata.Temperature;
            for (int i = 0; i < 3; i++)
            {
                Aux[i] = (&ndata.AUX[0])[i];
            }
            this.ACapacity = ndata.Capacity;
            this.Energy = ndata.Energy;

            this.Setting = new CookedSettings(ndata.IR, null, null, null, null).ToString();
        }


    }
}
