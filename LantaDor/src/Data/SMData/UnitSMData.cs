/*
 * Holds one reading from the older record layouts in two forms: double fields for calculation, and
 * RawData, a boxed copy of the file struct. The two constructors fill the double fields from a
 * layout 0 or layout 1 normal record, turning stored seconds into TimeSpan values and building
 * Setting from IR. Each setter then writes its double field and, when RawData holds a matching
 * boxed struct, also writes the value into it as a float. Only Auxs has a getter, so other values
 * are read through the lowercase fields.
 */
using System;

namespace LantaDor.Data.SMData
{
    /// <summary>
    /// Reading from the older record layouts. RawData holds a boxed stDefTestData0 or
    /// stDefTestData1; with anything else in it, the setters update only the double fields.
    /// </summary>
    public class UnitSMData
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
        /// Built by CookedSettings from IR alone in both constructors.
        /// </summary>
        public string Setting;

        public double Current
        {
            set
            {
                this.ampere = value;

                // A boxed struct cannot be changed through a cast, so each setter unboxes a copy,
                // edits it and stores it back. Without the reassignment the edit is lost.
                if (this.RawData is stDefTestData0)
                {
                    var tm = (stDefTestData0)this.RawData;



                    // The double is narrowed to float, so RawData can hold less precision than
                    // ampere: 0.1 is stored as about 0.100000001.
                    tm.mData.mNormal.Ampere = (float)value;
                    this.RawData = tm;
                }
                else if (this.RawData is stDefTestData1)
                {
                    var tm1 = (stDefTestData1)this.RawData;


                    tm1.mData.mNormal.Ampere = (float)value;
                    this.RawData = tm1;
                }
            }

        }

        public double Voltage
        {
            set
            {
                this.voltage = value;
                if (this.RawData is stDefTestData0)
                {
                    var tm = (stDefTestData0)this.RawData;



                    tm.mData.mNormal.Voltage = (float)value;
                    this.RawData = tm;
                }
                else if (this.RawData is stDefTestData1)
                {
                    var tm1 = (stDefTestData1)this.RawData;


                    tm1.mData.mNormal.Voltage = (float)value;
                    this.RawData = tm1;
                }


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
                // Aux becomes the caller's array itself, not a copy. Later edits to that array
                // show through Auxs but reach RawData only when the setter runs again.
                Aux = value;
                if (this.RawData is stDefTestData0)
                {
                    var tm = (stDefTestData0)this.RawData;

                    // The pointer targets the local copy tm, which cannot move, so no fixed block
                    // is needed; the copy is boxed back afterwards. Aux must hold at least three
                    // entries.
                    float* ss = &tm.mData.mNormal.AUX[0];
                    for (int i = 0; i < 3; i++)
                    {
                        ss[i] = (float)Aux[i];
                    }
                    this.RawData = tm;
                }
                else if (this.RawData is stDefTestData1)
                {
                    var tm1 = (stDefTestData1)this.RawData;

                    float* ss = &tm1.mData.mNormal.AUX[0];
                    for (int i = 0; i < 3; i++)
                    {
                       ss[i] = (float)Aux[i];
                    }
                    this.RawData = tm1;
                }
            }
        }


        public double Temperature
        {
            set
            {
                this.temperature = value;
                if (this.RawData is stDefTestData0)
                {
                    var tm = (stDefTestData0)this.RawData;



                    tm.mData.mNormal.Temperature = (float)value;
                    this.RawData = tm;
                }
                else if (this.RawData is stDefTestData1)
                {
                    var tm1 = (stDefTestData1)this.RawData;


                    tm1.mData.mNormal.Temperature = (float)value;
                    this.RawData = tm1;
                }

            }
        }

        public double Ocp
        {
            set
            {
                this.fOCP = value;
                if (this.RawData is stDefTestData0)
                {
                    var tm = (stDefTestData0)this.RawData;



                    tm.mData.mNormal.fOCP = (float)value;
                    this.RawData = tm;
                }
                else if (this.RawData is stDefTestData1)
                {
                    var tm1 = (stDefTestData1)this.RawData;


                    tm1.mData.mNormal.fOCP = (float)value;
                    this.RawData = tm1;
                }
            }
        }


        /// <summary>
        /// Starts as three zeros. The constructors fill this array in place, while the Auxs setter
        /// replaces it.
        /// </summary>
        public double[] Aux = new double[3];


        /// <summary>
        /// Null until a caller assigns it, and while null every setter updates only the double
        /// fields.
        /// </summary>
        public object RawData;

        /// <summary>
        /// Layout 0 passes cycle, step and task through 16-bit casts, while layout 1 takes them as
        /// they are. RawData is not set here, so the setters leave it untouched until a caller
        /// assigns it.
        /// </summary>
        public unsafe UnitSMData(stDefTestNormalData0 ndata)
        {
            // Stored seconds become ticks, so 1.5 gives 15,000,000 ticks, and the long cast drops
            // any fraction of a tick.
            this.TestTime = TimeSpan.FromTicks((long)(ndata.TestTime * TimeSpan.TicksPerSecond));
            // If the stored value is wider than 16 bits, only its low 16 bits survive, so 65,537
            // becomes 1.
            this.nBatStep = (ushort)ndata.nBatStep;
            this.FileTime = TimeSpan.FromTicks((long)(ndata.FileTime * TimeSpan.TicksPerSecond));
            // The signed 16-bit cast wraps values above 32,767, so 40,000 becomes -25,536.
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
                // The pointer indexes the fixed AUX buffer of the by-value parameter, a local that
                // cannot move, and each float is widened to double.
                Aux[i] = (&ndata.AUX[0])[i];
            }
            this.ACapacity = ndata.ACapacity;
            this.Energy = ndata.Energy;
            // The other four arguments are null, so only IR shapes the resulting text.
            this.Setting = new CookedSettings(ndata.IR, null, null, null, null).ToString();
        }


        /// <summary>
        /// Maps the same fields as the layout 0 constructor. Each time value is cast to double
        /// before it is scaled to ticks.
        /// </summary>
        public unsafe UnitSMData(stDefTestNormalData1 ndata)
        {
            // Seconds to ticks: 2.0 s gives 20,000,000 ticks.
            this.TestTime = TimeSpan.FromTicks((long)((double)ndata.TestTime * TimeSpan.TicksPerSecond));
            this.nBatStep = ndata.nBatStep;
            this.FileTime = TimeSpan.FromTicks((long)((double)ndata.FileTime * TimeSpan.TicksPerSecond));
            this.nCycle = ndata.nCycle;
            this.CycleTime = TimeSpan.FromTicks((long)((double)ndata.CycleTime * TimeSpan.TicksPerSecond));
            this.nTaskNo = ndata.nTaskNo;
            this.TaskTime = TimeSpan.FromTicks((long)((double)ndata.TaskTime * TimeSpan.TicksPerSecond));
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
            this.Setting = new CookedSettings(ndata.IR, null, null, null, null).ToString();
        }

    }
}
