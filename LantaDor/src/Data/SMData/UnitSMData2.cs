/*
 * Turns one version-2 normal-data record into a sample with TimeSpan times and double readings,
 * and keeps the whole raw record in RawData. The Current, Voltage, Temperature, Ocp and Auxs
 * setters each update the double value and the matching float inside RawData so both stay in step.
 * Reads go through the lowercase fields and Aux.
 */
using System;

using CommonLib;
namespace LantaDor.Data.SMData
{
    public class UnitSMData2
    {
        public TimeSpan TestTime;
        public ushort nBatStep;
        public TimeSpan FileTime;
        public short nCycle;
        public TimeSpan CycleTime;
        public ushort nTaskNo;
        public TimeSpan TaskTime;
        public double ampere;
        public double voltage;
        public double fOCP;
        public double temperature;
        public double PlusCapa;
        public double MinusCapa;
        public double PlusEnergy;
        public double MinusEnergy;

        public string Setting;
        public stDefTestData2 RawData;
        /// <summary>
        /// Copies RawData, changes the copy and stores it back, the pattern shared by the other
        /// scalar setters; the stored value is narrowed to float.
        /// </summary>
        public double Current
        {
            set
            {
                this.ampere = value;


                var tm = this.RawData;



                tm.mData.mNormal.Ampere = (float)value;
                this.RawData = tm;


            }

        }

        public double Voltage
        {
            set
            {
                this.voltage = value;


                var tm = this.RawData;



                tm.mData.mNormal.Voltage = (float)value;
                this.RawData = tm;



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

                // Pins the AUX buffer inside RawData and writes the first three values in place;
                // value needs at least three elements or indexing throws.
                fixed (float* ss = &this.RawData.mData.mNormal.AUX[0])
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


                var tm = this.RawData;



                tm.mData.mNormal.Temperature = (float)value;
                this.RawData = tm;

            }
        }

        public double Ocp
        {
            set
            {
                this.fOCP = value;


                var tm = this.RawData;



                tm.mData.mNormal.fOCP = (float)value;
                this.RawData = tm;

            }
        }

        public double[] Aux = new double[3];

        public unsafe UnitSMData2(stDefTestNormalData2 ndata2)
        {
            // Record times are seconds, and each becomes ticks with the fraction below one tick
            // cut off; for example, 1.5 s gives 15,000,000 ticks.
            this.TestTime = TimeSpan.FromTicks((long)(ndata2.TestTime * TimeSpan.TicksPerSecond));
            this.nBatStep = ndata2.nBatStep;
            this.FileTime = TimeSpan.FromTicks((long)(ndata2.FileTime * TimeSpan.TicksPerSecond));
            this.nCycle = ndata2.nCycle;
            this.CycleTime = TimeSpan.FromTicks((long)(ndata2.CycleTime * TimeSpan.TicksPerSecond));
            this.nTaskNo = ndata2.nTaskNo;
            this.TaskTime = TimeSpan.FromTicks((long)(ndata2.TaskTime * TimeSpan.TicksPerSecond));

            this.ampere = ndata2.Ampere;
            // Voltage and Temperature go through their setters, which also write into RawData
            // while it still holds its default value; ReadSMDatas overwrites RawData right after
            // construction. Ampere is stored directly.
            this.Voltage = ndata2.Voltage;
            this.fOCP = ndata2.fOCP;
            this.Temperature = ndata2.Temperature;
            for (int i = 0; i < 3; i++)
            {
                Aux[i] = (&ndata2.AUX[0])[i];
            }
            this.PlusCapa = ndata2.PlusCapa;
            this.MinusCapa = ndata2.MinusCapa;
            this.PlusEnergy = ndata2.PlusEnergy;
            this.MinusEnergy = ndata2.MinusEnergy;
            this.Setting = new CookedSettings(ndata2.IR, null, null, null, null).ToString();
        }


    }
}
