/*
 * Holds one impedance measurement point and builds it from several device record layouts, a grid
 * row, or plain values. Each constructor copies the times, counters, frequency and impedance, and
 * turns second counts into TimeSpan ticks. It then calls SetExtValue, which derives admittance and
 * series/parallel RC and RL model values from Zre, Zim and Frequency, so those three must be
 * assigned first. The upper-case write-only properties push an edited value into the local field,
 * into the raw record held by RawDataBase and, when attached, into ZSharpData and ZmfData.
 * CookedSettings unpacks a packed float of settings into range, gain, filter and speed values and
 * formats them as the Setting text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using LantaDor.Data.BZMData;


namespace LantaDor.Data.SMData
{
    /// <summary>
    /// Eis data class
    /// </summary>
    public class UnitSMEisData
    {
        /// <summary>
        /// Test time. [sec]
        /// </summary>
        public TimeSpan TestTime { get; set; }

        /// <summary>
        /// Step data file number
        /// </summary>
        public int FileNo { get; set; }

        /// <summary>
        /// File time [sec]
        /// </summary>
        public TimeSpan FileTime { get; set; }

        /// <summary>
        /// Cycle number
        /// </summary>
        public int CycleNo { get; set; }

        /// <summary>
        /// Cycle time [sec]
        /// </summary>
        public TimeSpan CycleTime { get; set; }

        /// <summary>
        /// Step number
        /// </summary>
        public int StepNo { get; set; }

        /// <summary>
        /// Step time. [sec]
        /// </summary>
        public TimeSpan StepTime { get; set; }
        
        /// <summary>
        /// Frequency [Hz]
        /// </summary>
        public double Frequency { get; set; }

        /// <summary>
        /// Temperature [deg] -269 ~ 747
        /// </summary>
        public double Temperature { get; set; }
        
        /// <summary>
        /// Aux data
        /// </summary>
        public double[] Aux { get; set; }
        
        /// <summary>
        /// Vdc [Volt]
        /// </summary>
        public double Vdc { get; set; }
        
        /// <summary>
        /// Idc [Amps]
        /// </summary>
        public double Idc { get; set; }
        
        /// <summary>
        /// Vac [Volt]
        /// </summary>
        public double Vac { get; set; }
        
        /// <summary>
        /// Iac [Amps]
        /// </summary>
        public double Iac { get; set; }
        
        /// <summary>
        /// Zre [Ohm]
        /// </summary>
        public double Zre { get; set; }
        
        /// <summary>
        /// Zim [Ohm]
        /// </summary>
        public double Zim { get; set; }
        
        /// <summary>
        /// Zmag [Ohm]
        /// </summary>
        public double Zmag { get; set; }
        
        /// <summary>
        /// Zphase [deg] = Impedency Phase
        /// </summary>
        public double ZPhase { get; set; }

        /// <summary>
        /// Per-channel impedance arrays. Every constructor allocates them with 12 entries, but only
        /// the stDefBzaTestData constructor fills them with measured values; all other constructors
        /// leave them at zero.
        /// </summary>
        public double[] AuxZre { get; set; }
        public double[] AuxZim { get; set; }
        public double[] AuxZmag { get; set; }
        public double[] AuxZPh { get; set; }

        /// <summary>
        /// Yre [Ohm^-1]
        /// </summary>
        public double Yre { get; set; }
        
        /// <summary>
        /// Yim [Ohm^-1]
        /// </summary>
        public double Yim { get; set; }
        
        /// <summary>
        /// Ymag [Ohm^-1]
        /// </summary>
        public double Ymag { get; set; }
        
        /// <summary>
        /// Yphase [deg]
        /// </summary>
        public double YPhase { get; set; }

        // RC model.
        /// <summary>
        /// Rs [Ohm] RC series, A.C resistance [Ohm]
        /// </summary>
        public double Rs_RC { get; set; }
        
        /// <summary>
        /// Cs [F] RC series capacitance [F]
        /// </summary>
        public double Cs_RC { get; set; }
        
        /// <summary>
        /// Rp [Ohm] RC parallel resistance [Ohm]
        /// </summary>
        public double Rp_RC { get; set; }
        
        /// <summary>
        /// Cp [F] RC parallel capacitance [F]
        /// </summary>
        public double Cp_RC { get; set; }

        //RL model
        /// <summary>
        /// Rs [Ohm] RL series resistance [Ohm]
        /// </summary>
        public double Rs_RL { get; set; }
        
        /// <summary>
        /// Ls [H] RL series inductance [H]
        /// </summary>
        public double Ls_RL { get; set; }
        
        /// <summary>
        /// Absolute Q Value. [Ratio]
        /// </summary>
        public double AbsQ_RL { get; set; }

        /// <summary>
        /// Measurement setting value, '10.00'=AutoRange,'10.15'=range10V with FLT1(average-1).
        ///                         '10.15'= [0]=Auto(AcGain), [1]=AcCurrentGain, [2]=AcVoltageGain
        ///                                  [],[3]=AcFlt1,[4]=Acflt2,[5]=DcFlt1,[6]=Dcflt2
        /// </summary>
        public string Setting { get; set; }
        /// <summary>
        /// Eoc is filled only by the stDefBzaTestData and GridEisRowData constructors and is zero
        /// otherwise. No constructor here gives AbsQ or StepAbsQ any value other than zero.
        /// </summary>
        public double Eoc { get; set; }
        public double AbsQ { get; set; }
        public double StepAbsQ { get; set; }
        /// <summary>
        /// Write-only setter for editing a point after it is loaded: it updates Zre, the matching
        /// field in the raw record, and any attached ZSharpData or ZmfData, so all copies stay in
        /// step. It does not re-run SetExtValue, so Zmag, ZPhase, the admittance values and the
        /// model values keep their old values.
        /// </summary>
        public double ZRE
        {
            set
            {
                this.Zre = value;
                // Only the first matching record type is written. If RawData is none of the three
                // types, only the local field and the attached objects change. RawDataBase must be
                // non-null here, and no constructor in this class assigns it, so it has to be set
                // before any upper-case setter is used.
                if (this.RawDataBase.RawData is LantaDor.Data.SMData.WEM_File_Data)
                {
                    // When the record is a struct, the cast yields a local copy. Assigning temp
                    // back to RawData is what makes the edit stick in that case; without that line
                    // the change would be lost.
                    Data.SMData.WEM_File_Data temp = (Data.SMData.WEM_File_Data)this.RawDataBase.RawData;
                    // The float cast narrows the value, so the raw record keeps about seven
                    // significant digits while Zre keeps full double precision.
                    temp.mData.mData.mEis.Zre = (float)value;

                    this.RawDataBase.RawData = temp;
                }
                else if (this.RawDataBase.RawData is stDefTestData1)
                {
                    stDefTestData1 temp = (stDefTestData1)this.RawDataBase.RawData;
                    temp.mData.mEis.Zre = (float)value;

                    this.RawDataBase.RawData = temp;
                }
                else if (this.RawDataBase.RawData is stDefTestData0)
                {
                    stDefTestData0 temp = (stDefTestData0)this.RawDataBase.RawData;
                    temp.mData.mEis.Zre = (float)value;

                    this.RawDataBase.RawData = temp;
                }         

                // Both attached objects are optional and are skipped when null. They use their own
                // member names for the same quantity (Zre and real here).
                if (this.ZSharpData != null)
                    this.ZSharpData.Zre = value;

                if (this.ZmfData != null)
                    this.ZmfData.RawData.real = value;
            }
        } 
        /// <summary>
        /// Same update path as ZRE for the imaginary part. The attached objects name it Zimg and
        /// img.
        /// </summary>
        public double ZIM
        {
            set
            {
                this.Zim = value;
                if (this.RawDataBase.RawData is LantaDor.Data.SMData.WEM_File_Data)
                {
                    Data.SMData.WEM_File_Data temp = (Data.SMData.WEM_File_Data)this.RawDataBase.RawData;
                    temp.mData.mData.mEis.Zim = (float)value;

                    this.RawDataBase.RawData = temp;
                }
                else if (this.RawDataBase.RawData is stDefTestData1)
                {
                    stDefTestData1 temp = (stDefTestData1)this.RawDataBase.RawData;
                    temp.mData.mEis.Zim = (float)value;

                    this.RawDataBase.RawData = temp;
                }
                else if (this.RawDataBase.RawData is stDefTestData0)
                {
                    stDefTestData0 temp = (stDefTestData0)this.RawDataBase.RawData;
                    temp.mData.mEis.Zim = (float)value;

                    this.RawDataBase.RawData = temp;
                }

                if (this.ZSharpData != null)
                    this.ZSharpData.Zimg = value;

                if (this.ZmfData != null)
                    this.ZmfData.RawData.img = value;
            }
        } 
        /// <summary>
        /// Same three-way raw-record update as ZRE, applied to the DC voltage.
        /// </summary>
        public double VDC
        {
            set
            {
                this.Vdc = value;
                if (this.RawDataBase.RawData is LantaDor.Data.SMData.WEM_File_Data)
                {
                    Data.SMData.WEM_File_Data temp = (Data.SMData.WEM_File_Data)this.RawDataBase.RawData;
                    temp.mData.mData.mEis.Vdc = (float)value;

                    this.RawDataBase.RawData = temp;
                }
                else if (this.RawDataBase.RawData is stDefTestData1)
                {
                    stDefTestData1 temp = (stDefTestData1)this.RawDataBase.RawData;
                    temp.mData.mEis.Vdc = (float)value;

                    this.RawDataBase.RawData = temp;
                }
                else if (this.RawDataBase.RawData is stDefTestData0)
                {
                    stDefTestData0 temp = (stDefTestData0)this.RawDataBase.RawData;
                    temp.mData.mEis.Vdc = (float)value;

                    this.RawDataBase.RawData = temp;
                }           

                if (this.ZSharpData != null)
                    this.ZSharpData.Vdc = value;
                if(this.ZmfData != null)
                    this.ZmfData.RawData.Vdc = value;
            }
        } 
        /// <summary>
        /// Same update path as ZRE, applied to the DC current.
        /// </summary>
        public double IDC
        {
            set
            {
                this.Idc = value;
                if (this.RawDataBase.RawData is LantaDor.Data.SMData.WEM_File_Data)
                {
                    Data.SMData.WEM_File_Data temp = (Data.SMData.WEM_File_Data)this.RawDataBase.RawData;
                    temp.mData.mData.mEis.Idc = (float)value;

                    this.RawDataBase.RawData = temp;
                }
                else if (this.RawDataBase.RawData is stDefTestData1)
                {
                    stDefTestData1 temp = (stDefTestData1)this.RawDataBase.RawData;
                    temp.mData.mEis.Idc = (float)value;

                    this.RawDataBase.RawData = temp;
                }
                else if (this.RawDataBase.RawData is stDefTestData0)
                {
                    stDefTestData0 temp = (stDefTestData0)this.RawDataBase.RawData;
                    temp.mData.mEis.Idc = (float)value;

                    this.RawDataBase.RawData = temp;
                }         

                if (this.ZSharpData != null)
                    this.ZSharpData.Idc = value;
                if (this.ZmfData != null)
                    this.ZmfData.RawData.Idc = value;
            }
        } 
        /// <summary>
        /// Same update path as ZRE. ZSharpData stores this value under Temp.
        /// </summary>
        public double TEMPERATURE
        {
            set
            {
                this.Temperature = value;
                if (this.RawDataBase.RawData is LantaDor.Data.SMData.WEM_File_Data)
                {
                    Data.SMData.WEM_File_Data temp = (Data.SMData.WEM_File_Data)this.RawDataBase.RawData;
                    temp.mData.mData.mEis.Temperature = (float)value;

                    this.RawDataBase.RawData = temp;
                }
                else if (this.RawDataBase.RawData is stDefTestData1)
                {
                    stDefTestData1 temp = (stDefTestData1)this.RawDataBase.RawData;
                    temp.mData.mEis.Temperature = (float)value;

                    this.RawDataBase.RawData = temp;
                }
                else if (this.RawDataBase.RawData is stDefTestData0)
                {
                    stDefTestData0 temp = (stDefTestData0)this.RawDataBase.RawData;
                    temp.mData.mEis.Temperature = (float)value;

                    this.RawDataBase.RawData = temp;
                }           

                if (this.ZSharpData != null)
                    this.ZSharpData.Temp = value;
                if (this.ZmfData != null)
                    this.ZmfData.RawData.Temperature = value;
            }
        } 
        /// <summary>
        /// Unlike the setters above, the AUX setters update only the local Aux array and the raw
        /// record, not ZSharpData or ZmfData. Aux must have at least one element, and AUX2 and AUX3
        /// need two and three, or the write throws IndexOutOfRangeException.
        /// </summary>
        public unsafe double AUX1
        {
            set
            {
                this.Aux[0] = value;
                if (this.RawDataBase.RawData is LantaDor.Data.SMData.WEM_File_Data)
                {
                    Data.SMData.WEM_File_Data temp = (Data.SMData.WEM_File_Data)this.RawDataBase.RawData;
                    temp.mData.mData.mEis.AUX[0] = (float)value;

                    this.RawDataBase.RawData = temp;
                }
                else if (this.RawDataBase.RawData is stDefTestData1)
                {
                    stDefTestData1 temp = (stDefTestData1)this.RawDataBase.RawData;
                    temp.mData.mEis.AUX[0] = (float)value;

                    this.RawDataBase.RawData = temp;
                }
                else if (this.RawDataBase.RawData is stDefTestData0)
                {
                    stDefTestData0 temp = (stDefTestData0)this.RawDataBase.RawData;
                    temp.mData.mEis.AUX[0] = (float)value;

                    this.RawDataBase.RawData = temp;
                }           
            }
        } 
        /// <summary>
        /// Writes index 1 of Aux and of the raw record's AUX buffer.
        /// </summary>
        public unsafe double AUX2
        {
            set
            {
                this.Aux[1] = value;
                if (this.RawDataBase.RawData is LantaDor.Data.SMData.WEM_File_Data)
                {
                    Data.SMData.WEM_File_Data temp = (Data.SMData.WEM_File_Data)this.RawDataBase.RawData;
                    temp.mData.mData.mEis.AUX[1] = (float)value;

                    this.RawDataBase.RawData = temp;
                }
                else if (this.RawDataBase.RawData is stDefTestData1)
                {
                    stDefTestData1 temp = (stDefTestData1)this.RawDataBase.RawData;
                    temp.mData.mEis.AUX[1] = (float)value;

                    this.RawDataBase.RawData = temp;
                }
                else if (this.RawDataBase.RawData is stDefTestData0)
                {
                    stDefTestData0 temp = (stDefTestData0)this.RawDataBase.RawData;
                    temp.mData.mEis.AUX[1] = (float)value;

                    this.RawDataBase.RawData = temp;
                }           
            }
        } 
        /// <summary>
        /// Writes index 2. Iac is not updated here, even though several constructors copy AUX[2]
        /// into Iac.
        /// </summary>
        public unsafe double AUX3
        {
            set
            {
                this.Aux[2] = value;
                if (this.RawDataBase.RawData is LantaDor.Data.SMData.WEM_File_Data)
                {
                    Data.SMData.WEM_File_Data temp = (Data.SMData.WEM_File_Data)this.RawDataBase.RawData;
                    temp.mData.mData.mEis.AUX[2] = (float)value;

                    this.RawDataBase.RawData = temp;
                }
                else if (this.RawDataBase.RawData is stDefTestData1)
                {
                    stDefTestData1 temp = (stDefTestData1)this.RawDataBase.RawData;
                    temp.mData.mEis.AUX[2] = (float)value;

                    this.RawDataBase.RawData = temp;
                }
                else if (this.RawDataBase.RawData is stDefTestData0)
                {
                    stDefTestData0 temp = (stDefTestData0)this.RawDataBase.RawData;
                    temp.mData.mEis.AUX[2] = (float)value;

                    this.RawDataBase.RawData = temp;
                }           
            }
        }
        /// <summary>
        /// EIS 결과 Raw data
        /// </summary>
        public ZSharpData ZSharpData;
        /// <summary>
        /// Null unless assigned from outside. The ZRE, ZIM, VDC, IDC and TEMPERATURE setters check
        /// for null before mirroring into it.
        /// </summary>
        public LantaDor.Data.BZMData.ZmfData ZmfData;

        /// <summary>
        /// Data Raw data
        /// </summary>
        public UnitRawDataBase RawDataBase;









        /// <summary>
        /// Eis data constructor
        /// </summary>
        //EIS_NODTY_HEAD
        public unsafe UnitSMEisData(LantaDor.Data.SMData.stDefTestEISData eData)
        {
            // Second counts become ticks of 100 ns: 2.5 s times 1e7 gives 25,000,000 ticks. The
            // long cast truncates any fraction below one tick.
            this.TestTime = TimeSpan.FromTicks((long)(eData.TestTime * 1e7));
            this.FileNo = eData.nBatStep;
            this.FileTime = TimeSpan.FromTicks((long)(eData.FileTime * 1e7));
            this.CycleNo = eData.nCycle;
            this.CycleTime = TimeSpan.FromTicks((long)(eData.CycleTime * 1e7));
            this.StepNo = eData.nTaskNo;
            this.StepTime = TimeSpan.FromTicks((long)(eData.TaskTime * 1e7));

            // Frequency, Zre and Zim must be assigned before the SetExtValue call further down,
            // because every admittance and model value is derived from them.
            this.Frequency = eData.fFreq;
            this.Temperature = eData.Temperature;
            // This layout carries three auxiliary values. The switch copies them by index one at a
            // time.
            this.Aux = new double[3];
            for (int i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case 0: this.Aux[i] = eData.AUX[0]; break;
                    case 1: this.Aux[i] = eData.AUX[1]; break;
                    case 2: this.Aux[i] = eData.AUX[2]; break;
                    default:
                        break;
                }
                
            }

            this.Vdc = eData.Vdc;
            this.Idc = eData.Idc;

            this.Zre = eData.Zre;
            this.Zim = eData.Zim;

            this.Vac = 0.0;
            // This layout has no AC current field, so Iac takes the third auxiliary value and Vac
            // is left at zero.
            this.Iac = eData.AUX[2];

            // EIS LCR 값이 넘어오지 않아 C#에서 계산
            System.Numerics.Complex c = new Complex(this.Zre, this.Zim);
            // Magnitude and phase come from the complex impedance. Phase is in radians in [-π, π],
            // so the result lies in [-180, 180] degrees; for example, 3 − 4j gives magnitude 5 and
            // about −53.13°.
            this.Zmag = c.Magnitude;
            this.ZPhase = c.Phase * 180 / Math.PI;

            // The packed settings float is decoded by CookedSettings and stored only as its
            // formatted text.
            this.Setting = new CookedSettings(eData.fSNB).ToString();
            this.Eoc = 0.0;
            this.AbsQ = 0.0;
            this.StepAbsQ = 0.0;

            // calc extry data from EIS
            SetExtValue();

            // init value = 0
            this.AuxZre = new double[12];
            // These layouts have no per-channel impedance, so all 12 slots stay zero. This keeps
            // every instance's AuxZ arrays at the same length.
            this.AuxZim = new double[12];
            this.AuxZmag = new double[12];
            this.AuxZPh = new double[12];
            for (int i = 0; i < 12; i++)
            {
                this.AuxZre[i] = 0.0;
                this.AuxZim[i] = 0.0;
                this.AuxZmag[i] = 0.0;
                this.AuxZPh[i] = 0.0;
            }
        }

        /// <summary>
        /// BZA machine Eis data constructor
        /// </summary>
        //EIS_NODTY_HEAD
        public UnitSMEisData(LantaDor.Data.BZMData.stDefBzaTestData eData)
        {
            // This record has no file number or file time, so FileNo is 0 and FileTime repeats
            // TestTime.
            this.TestTime = TimeSpan.FromTicks((long)(eData.TestTime * 1e7));
            this.FileNo = 0;
            this.FileTime = TimeSpan.FromTicks((long)(eData.TestTime * 1e7));
            this.CycleNo = eData.nCycle;
            this.CycleTime = TimeSpan.FromTicks((long)(eData.CycleTime * 1e7));
            this.StepNo = eData.nTaskNo;
            this.StepTime = TimeSpan.FromTicks((long)(eData.TaskTime * 1e7));

            this.Frequency = eData.fFreq;
            this.Temperature = eData.Temperature;
            // Aux is sized 12 here instead of 3 and left at zero. AUX1 to AUX3 still work because
            // they only touch indexes 0 to 2.
            this.Aux = new double[12];
            for (int i = 0; i < 12; i++)
            {
                this.Aux[i] = 0;
            }

            this.Vdc = eData.Vdc;
            this.Idc = eData.Idc;

            // The impedance fields in this record are named real and img, not Zre and Zim.
            this.Zre = eData.real;
            this.Zim = eData.img;

            this.Vac = 0.0;
            this.Iac = 0.0;

            // EIS LCR 값이 넘어오지 않아 C#에서 계산
            System.Numerics.Complex c = new Complex(this.Zre, this.Zim);
            this.Zmag = c.Magnitude;
            this.ZPhase = c.Phase * 180 / Math.PI;

            // Setting is built from the DC voltage range and AC current range in engineering
            // notation, joined by a slash, not from CookedSettings.
            this.Setting = CommonLib.CoTypeString.ToEngineeringNotation(eData.vdcrng, "", "V", 0) + "/" + CommonLib.CoTypeString.ToEngineeringNotation(eData.iacrng, "", "A", 0);
            // Only this device record supplies an open-circuit value for Eoc.
            this.Eoc = eData.Veoc;
            this.AbsQ = 0.0;
            this.StepAbsQ = 0.0;

            // calc extry data from EIS
            SetExtValue();

            // The 12 channels are read from 3 groups of 4. Magnitude and phase are computed per
            // channel the same way as for the main impedance.
            this.AuxZre = new double[12];
            this.AuxZim = new double[12];
            this.AuxZmag = new double[12];
            this.AuxZPh = new double[12];
            System.Numerics.Complex auxCom;
            for (int i = 0; i < 12; i++)
            {
                // i / 4 selects the group and i % 4 the entry within it. For example, i = 5 reads
                // mdata[1].mdata[1], and i = 11 reads mdata[2].mdata[3].
                this.AuxZre[i] = eData.mdata[i / 4].mdata[i % 4].Zre;
                this.AuxZim[i] = eData.mdata[i / 4].mdata[i % 4].Zim;

                auxCom = new Complex(this.AuxZre[i],this.AuxZim[i]);
                this.AuxZmag[i] = auxCom.Magnitude;
                this.AuxZPh[i] = auxCom.Phase * 180 / Math.PI;
            }                        
        }

        /// <summary>
        /// EIS data constructor
        /// </summary>
        //EIS_DATA_S10_HEAD
        public unsafe UnitSMEisData(LantaDor.Data.SMData.stDefTestEISData0 eData)
        {
            // Same steps as the stDefTestEISData constructor, except that Eoc, AbsQ and StepAbsQ
            // are not assigned and so stay at their default of zero.
            this.TestTime = TimeSpan.FromTicks((long)(eData.TestTime * 1e7));
            // The ushort and Int16 casts keep only the low 16 bits if the source field is wider. A
            // cycle count of 40000 through Int16 would read as −25536.
            this.FileNo = (ushort)eData.nBatStep;
            this.FileTime = TimeSpan.FromTicks((long)(eData.FileTime * 1e7));
            this.CycleNo = (Int16)eData.nCycle;
            this.CycleTime = TimeSpan.FromTicks((long)(eData.CycleTime * 1e7));
            this.StepNo = (ushort)eData.nTaskNo;
            this.StepTime = TimeSpan.FromTicks((long)(eData.TaskTime * 1e7));

            this.Frequency = eData.fFreq;
            this.Temperature = eData.Temperature;
            this.Aux = new double[3];
            for (int i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case 0: this.Aux[i] = eData.AUX[0]; break;
                    case 1: this.Aux[i] = eData.AUX[1]; break;
                    case 2: this.Aux[i] = eData.AUX[2]; break;
                    default:
                        break;
                }

            }

            this.Vdc = eData.Vdc;
            this.Idc = eData.Idc;

            this.Zre = eData.Zre;
            this.Zim = eData.Zim;

            this.Vac = 0.0;
            // Like the stDefTestEISData constructor, this layout has no AC current field, so Iac
            // reuses the third auxiliary value.
            this.Iac = eData.AUX[2];

            // EIS LCR 값이 넘어오지 않아 C#에서 계산
            System.Numerics.Complex c = new Complex(this.Zre, this.Zim);
            this.Zmag = c.Magnitude;
            this.ZPhase = c.Phase * 180 / Math.PI;

            this.Setting = new CookedSettings(eData.fSNB).ToString();

            // calc extry data from EIS
            SetExtValue();

            // init value = 0
            this.AuxZre = new double[12];
            this.AuxZim = new double[12];
            this.AuxZmag = new double[12];
            this.AuxZPh = new double[12];
            for (int i = 0; i < 12; i++)
            {
                this.AuxZre[i] = 0.0;
                this.AuxZim[i] = 0.0;
                this.AuxZmag[i] = 0.0;
                this.AuxZPh[i] = 0.0;
            }

        }

        /// <summary>
        /// EIS data constructor
        /// </summary>
        //EIS_DATA_S11_HEAD
        public unsafe UnitSMEisData(LantaDor.Data.SMData.stDefTestEISData1 eData)
        {
            // Same steps as the stDefTestEISData constructor. The counters are assigned without
            // the 16-bit casts used for stDefTestEISData0.
            this.TestTime = TimeSpan.FromTicks((long)(eData.TestTime * 1e7));
            this.FileNo = eData.nBatStep;
            this.FileTime = TimeSpan.FromTicks((long)(eData.FileTime * 1e7));
            this.CycleNo = eData.nCycle;
            this.CycleTime = TimeSpan.FromTicks((long)(eData.CycleTime * 1e7));
            this.StepNo = eData.nTaskNo;
            this.StepTime = TimeSpan.FromTicks((long)(eData.TaskTime * 1e7));

            this.Frequency = eData.fFreq;
            this.Temperature = eData.Temperature;
            this.Aux = new double[3];
            for (int i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case 0: this.Aux[i] = eData.AUX[0]; break;
                    case 1: this.Aux[i] = eData.AUX[1]; break;
                    case 2: this.Aux[i] = eData.AUX[2]; break;
                    default:
                        break;
                }

            }

            this.Vdc = eData.Vdc;
            this.Idc = eData.Idc;

            this.Zre = eData.Zre;
            this.Zim = eData.Zim;

            this.Vac = 0.0;
            this.Iac = eData.AUX[2];

            // EIS LCR 값이 넘어오지 않아 C#에서 계산
            System.Numerics.Complex c = new Complex(this.Zre, this.Zim);
            this.Zmag = c.Magnitude;
            this.ZPhase = c.Phase * 180 / Math.PI;

            this.Setting = new CookedSettings(eData.fSNB).ToString();

            // calc extry data from EIS
            SetExtValue();

            // init value = 0
            this.AuxZre = new double[12];
            this.AuxZim = new double[12];
            this.AuxZmag = new double[12];
            this.AuxZPh = new double[12];
            for (int i = 0; i < 12; i++)
            {
                this.AuxZre[i] = 0.0;
                this.AuxZim[i] = 0.0;
                this.AuxZmag[i] = 0.0;
                this.AuxZPh[i] = 0.0;
            }

        }

        /// <summary>
        /// EIS data constructor
        /// </summary>
        //EIS_DATA_S12_HEAD
        public unsafe UnitSMEisData(LantaDor.Data.SMData.stDefTestEISData2 eData)
        {
            // Same steps as the stDefTestEISData1 constructor, except that this layout carries
            // real Vac and Iac fields.
            this.TestTime = TimeSpan.FromTicks((long)(eData.TestTime * 1e7));
            this.FileNo = eData.nBatStep;
            this.FileTime = TimeSpan.FromTicks((long)(eData.FileTime * 1e7));
            this.CycleNo = eData.nCycle;
            this.CycleTime = TimeSpan.FromTicks((long)(eData.CycleTime * 1e7));
            this.StepNo = eData.nTaskNo;
            this.StepTime = TimeSpan.FromTicks((long)(eData.TaskTime * 1e7));

            this.Frequency = eData.fFreq;
            this.Temperature = eData.Temperature;
            this.Aux = new double[3];
            for (int i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case 0: this.Aux[i] = eData.AUX[0]; break;
                    case 1: this.Aux[i] = eData.AUX[1]; break;
                    case 2: this.Aux[i] = eData.AUX[2]; break;
                    default:
                        break;
                }

            }

            this.Vdc = eData.Vdc;
            this.Idc = eData.Idc;

            this.Zre = eData.Zre;
            this.Zim = eData.Zim;

            // Vac and Iac come straight from the record here, instead of zero and AUX[2].
            this.Vac = eData.Vac;
            this.Iac = eData.Iac;

            // EIS LCR 값이 넘어오지 않아 C#에서 계산
            System.Numerics.Complex c = new Complex(this.Zre, this.Zim);
            this.Zmag = c.Magnitude;
            this.ZPhase = c.Phase * 180 / Math.PI;

            this.Setting = new CookedSettings(eData.fSNB).ToString();

            // calc extry data from EIS
            SetExtValue();

            // init value = 0
            this.AuxZre = new double[12];
            this.AuxZim = new double[12];
            this.AuxZmag = new double[12];
            this.AuxZPh = new double[12];
            for (int i = 0; i < 12; i++)
            {
                this.AuxZre[i] = 0.0;
                this.AuxZim[i] = 0.0;
                this.AuxZmag[i] = 0.0;
                this.AuxZPh[i] = 0.0;
            }

        }


        /// <summary>
        /// GridEisRowData constructor
        /// </summary>
        public UnitSMEisData(GridEisRowData gerd)
        {
            // Times and counters are already TimeSpan and int in the grid row, so they are copied
            // with no tick conversion.
            this.TestTime = gerd.TestTime;
            this.FileNo = gerd.FileNo;
            this.FileTime = gerd.FileTime;
            this.CycleNo = gerd.CycNo;
            this.CycleTime = gerd.CycTime;
            this.StepNo = gerd.StepNo;
            this.StepTime = gerd.StepTime;

            this.Frequency = gerd.Frequency;
            this.Zre = gerd.Zre;
            this.Zim = gerd.Zim;
            // Magnitude and phase are taken from the row as stored, not recomputed, so they match
            // whatever the grid held even if Zre and Zim were edited separately.
            this.Zmag = gerd.Zmag;
            this.ZPhase = gerd.Zphase;

            this.Vdc = gerd.Vdc;
            this.Idc = gerd.Idc;
            this.Vac = gerd.Vac;
            this.Iac = gerd.Iac;

            this.Eoc = gerd.Eoc;
            this.Temperature = gerd.Temperature;

            // Aux holds the same array instance that gerd.Auxs returns, and its length depends on
            // that row. AUX1 to AUX3 need at least three entries.
            this.Aux = gerd.Auxs;
            this.Setting = gerd.Setting;

            // Admittance and model values are recomputed from the copied Zre, Zim and Frequency,
            // so any such values held in the grid row are not carried over.
            SetExtValue();

            this.AuxZre = new double[12];
            this.AuxZim = new double[12];
            this.AuxZmag = new double[12];
            this.AuxZPh = new double[12];
            for (int i = 0; i < 12; i++)
            {
                this.AuxZre[i] = 0.0;
                this.AuxZim[i] = 0.0;
                this.AuxZmag[i] = 0.0;
                this.AuxZPh[i] = 0.0;
            }
        }

        /// <summary>
        /// simple UnitSMEisData constructor
        /// </summary>
        /// <param name="index"></param>
        /// <param name="freq"></param>
        /// <param name="zre"></param>
        /// <param name="zimg"></param>
        public UnitSMEisData(int index, double freq, double zre, double zimg)
        {
            // index is treated as seconds. Widening to long before multiplying avoids int
            // overflow: index 300 times 10,000,000 is 3e9, which exceeds int.MaxValue. All four
            // time fields get the same span.
            long t = (long)index * 10000000;
            this.TestTime = new TimeSpan(t);
            this.FileNo = 0;
            this.FileTime = new TimeSpan(t);
            this.CycleNo = 0;
            this.CycleTime = new TimeSpan(t);
            this.StepNo = 0;
            this.StepTime = new TimeSpan(t);

            this.Frequency = freq;
            this.Zre = zre;
            this.Zim = zimg;
            // Only frequency and impedance are given, so Vdc, Idc, Temperature, Vac, Iac and Eoc
            // stay zero, and Aux is three zeros.
            System.Numerics.Complex comp = new Complex(this.Zre, this.Zim);
            this.Zmag = comp.Magnitude;
            this.ZPhase = comp.Phase * 180 / Math.PI;
            this.Setting = string.Empty;

            this.Aux = new double[3];

            SetExtValue();

            this.AuxZre = new double[12];
            this.AuxZim = new double[12];
            this.AuxZmag = new double[12];
            this.AuxZPh = new double[12];
            for (int i = 0; i < 12; i++)
            {
                this.AuxZre[i] = 0.0;
                this.AuxZim[i] = 0.0;
                this.AuxZmag[i] = 0.0;
                this.AuxZPh[i] = 0.0;
            }
        }


        /// <summary>
        /// UnitSMEisData constructor
        /// </summary>
        /// <param name="index">Data index number</param>
        /// <param name="timesec">Test time</param>
        /// <param name="freq"></param>
        /// <param name="zre"></param>
        /// <param name="zimg"></param>
        /// <param name="zmag"></param>
        /// <param name="zpha"></param>
        /// <param name="idc"></param>
        /// <param name="vdc"></param>
        /// <param name="temp"></param>
        public UnitSMEisData(int index, double timesec, double freq, double zre, double zimg, double zmag, double zpha, double idc, double vdc, double temp)
        {
            // One time value fills all four time fields. For example, timesec = 1.25 gives
            // 12,500,000 ticks each.
            long t = (long)(timesec * 1e7);
            this.TestTime = new TimeSpan(t);
            this.FileNo = 0;
            this.FileTime = new TimeSpan(t);
            this.CycleNo = 0;
            this.CycleTime = new TimeSpan(t);
            this.StepNo = 0;
            this.StepTime = new TimeSpan(t);

            this.Frequency = freq;
            this.Zre = zre;
            this.Zim = zimg;
            // Magnitude and phase are taken as given rather than derived from zre and zimg. The
            // admittance and model values, however, are still derived from zre, zimg and freq.
            this.Zmag = zmag;
            this.ZPhase = zpha;
            this.Setting = string.Empty;

            this.Aux = new double[3];
            this.Idc = idc;
            this.Vdc = vdc;
            this.Temperature = temp;

            SetExtValue();

            this.AuxZre = new double[12];
            this.AuxZim = new double[12];
            this.AuxZmag = new double[12];
            this.AuxZPh = new double[12];
            for (int i = 0; i < 12; i++)
            {
                this.AuxZre[i] = 0.0;
                this.AuxZim[i] = 0.0;
                this.AuxZmag[i] = 0.0;
                this.AuxZPh[i] = 0.0;
            }
        }

        /// <summary>
        /// UnitSMEisData constructor
        /// </summary>
        /// <param name="index">Data index number</param>
        /// <param name="timesec">Test time</param>
        /// <param name="freq"></param>
        /// <param name="zre"></param>
        /// <param name="zimg"></param>
        /// <param name="zmag"></param>
        /// <param name="zpha"></param>
        /// <param name="idc"></param>
        /// <param name="vdc"></param>
        /// <param name="temp"></param>
        public UnitSMEisData(int index, int cycle, double timesec, double freq, double zre, double zimg, double zmag, double zpha, double idc, double vdc, double temp)
        {
            long t = (long)(timesec * 1e7);
            this.TestTime = new TimeSpan(t);
            this.FileNo = 0;
            this.FileTime = new TimeSpan(t);
            // Same as the previous constructor, except that CycleNo takes the cycle argument.
            this.CycleNo = cycle;
            this.CycleTime = new TimeSpan(t);
            this.StepNo = 0;
            this.StepTime = new TimeSpan(t);

            this.Frequency = freq;
            this.Zre = zre;
            this.Zim = zimg;
            this.Zmag = zmag;
            this.ZPhase = zpha;
            this.Setting = string.Empty;

            this.Aux = new double[3];
            this.Idc = idc;
            this.Vdc = vdc;
            this.Temperature = temp;

            SetExtValue();

            this.AuxZre = new double[12];
            this.AuxZim = new double[12];
            this.AuxZmag = new double[12];
            this.AuxZPh = new double[12];
            for (int i = 0; i < 12; i++)
            {
                this.AuxZre[i] = 0.0;
                this.AuxZim[i] = 0.0;
                this.AuxZmag[i] = 0.0;
                this.AuxZPh[i] = 0.0;
            }
        }

        /// <summary>
        /// UnitSMEisData constructor
        /// 
        /// </summary>
        /// <param name="index"></param>
        /// <param name="testt"></param>
        /// <param name="fn"></param>
        /// <param name="filet"></param>
        /// <param name="cn"></param>
        /// <param name="cyct"></param>
        /// <param name="sn"></param>
        /// <param name="stept"></param>
        /// <param name="freq"></param>
        /// <param name="zre"></param>
        /// <param name="zimg"></param>
        /// <param name="zmag"></param>
        /// <param name="zpha"></param>
        /// <param name="idc"></param>
        /// <param name="vdc"></param>
        /// <param name="temp"></param>
        public UnitSMEisData(int index, double testt, int fn, double filet, int cn, double cyct, int sn, double stept,
                             double freq, double zre, double zimg, double zmag, double zpha, double idc, double vdc, double iac, double vac,
                             double a1, double a2, double a3, double temp, string setting)
        {
            // Each of the four second counts is converted to 100 ns ticks separately, so the four
            // time fields can differ, unlike in the shorter constructors.
            long tt = (long)(testt * 1e7);
            long ft = (long)(filet * 1e7);
            long ct = (long)(cyct * 1e7);
            long st = (long)(stept * 1e7);
            this.TestTime = new TimeSpan(tt);
            this.FileNo = fn;
            this.FileTime = new TimeSpan(ft);
            this.CycleNo = cn;
            this.CycleTime = new TimeSpan(ct);
            this.StepNo = sn;
            this.StepTime = new TimeSpan(st);

            this.Frequency = freq;
            this.Zre = zre;
            this.Zim = zimg;
            this.Zmag = zmag;
            this.ZPhase = zpha;
            this.Setting = string.Empty;

            this.Aux = new double[3];
            this.Idc = idc;
            this.Vdc = vdc;
            this.Temperature = temp;
            this.Iac = iac;
            this.Vac = vac;
            // The three auxiliary values become a fresh three-element array, which replaces the
            // one allocated above.
            this.Aux = new double[] { a1, a2, a3 };
            // The caller's setting text replaces the empty string assigned above.
            this.Setting = setting;

            SetExtValue();

            this.AuxZre = new double[12];
            this.AuxZim = new double[12];
            this.AuxZmag = new double[12];
            this.AuxZPh = new double[12];
            for (int i = 0; i < 12; i++)
            {
                this.AuxZre[i] = 0.0;
                this.AuxZim[i] = 0.0;
                this.AuxZmag[i] = 0.0;
                this.AuxZPh[i] = 0.0;
            }
        }

        /// <summary>
        /// Derives admittance and equivalent-circuit values from Zre, Zim and Frequency. Every
        /// constructor calls it after those are set, so callers never need to. The ZRE and ZIM
        /// setters do not call it, so derived values go stale after such edits.
        /// </summary>
        private void SetExtValue()
        {
            // Admittance is set to zero only when both components are zero; a purely real 5 + 0j
            // gives Y = 0.2.
            if (Zre == 0 && Zim == 0)
            {
                this.Yre = 0;
                this.Yim = 0;
            }
            else
            {
                // Y = 1/Z = (Zre − jZim)/|Z|². For Z = 3 + 4j, |Z|² = 25, so Yre = 0.12 and Yim =
                // −0.16.
                this.Yre = this.Zre / (Math.Pow(this.Zre, 2) + Math.Pow(this.Zim, 2));
                this.Yim = (-1 * this.Zim) / (Math.Pow(this.Zre, 2) + Math.Pow(this.Zim, 2));
            }

            // For the 3 + 4j example, Ymag = 0.2 and YPhase ≈ −53.13°, the negated impedance
            // phase. When Z is zero, both end up at zero.
            System.Numerics.Complex comp = new Complex(this.Yre, this.Yim);
            this.Ymag = comp.Magnitude;
            this.YPhase = comp.Phase * 180 / Math.PI;

            // RC Model
            this.Rs_RC = this.Zre;
            // The series capacitance is −1/(2πf·Zim). For Zim = −4 Ω at 1000 Hz it is about 39.8
            // µF. Frequency or Zim at zero yields infinity or NaN, not an exception.
            this.Cs_RC = 1 / (2 * Math.PI * this.Frequency * -1 * this.Zim);
            // A zero Yre (Z = 0 or purely imaginary) gives infinity. Example: Yre = 0.12 gives
            // ≈ 8.33 Ω.
            this.Rp_RC = 1 / this.Yre;
            // The parallel capacitance is Yim/(2πf). For Z = 3 − 4j, Yim = 0.16, which at 1000 Hz
            // gives about 25.5 µF.
            this.Cp_RC = this.Yim / (2 * Math.PI * this.Frequency);

            // RL
            this.Rs_RL = this.Zre;
            // The series inductance is Zim/(2πf). For Zim = 4 Ω at 1000 Hz it is about 0.64 mH. It
            // is negative when the reactance is capacitive.
            this.Ls_RL = this.Zim / (2 * Math.PI * this.Frequency);
            // The quality factor is |Zim/Zre|, so 3 + 4j gives about 1.33. Zre = 0 gives infinity,
            // or NaN when Zim is also zero.
            this.AbsQ_RL = Math.Abs(this.Zim / this.Zre);
        }

    }


	/// <summary>
	/// CookedSettings
	/// </summary>
	public class CookedSettings
	{
        /// <summary>
        /// The constructor sets this to 10 and nothing else changes it, so the voltage range always
        /// reads 10 V.
        /// </summary>
        public double VchRangeInValue = 10.0;
		/// <summary>
		/// Index of the voltage range in the optional VchRanges list. It returns 0 when no list was
		/// given and −1 when the list has no matching entry.
		/// </summary>
		public int VchRange
		{
			get {
				int result = 0;
                if (VchRanges == null)
                    return result;

                // List.IndexOf uses exact double equality, so an entry must equal the stored value
                // bit for bit to match.
                result = VchRanges.IndexOf(VchRangeInValue);

				return result;
			}
		}
		public int CASpeed;
		public int VchGain;
		public int VchFilter;
        /// <summary>
        /// Shows the filter by name when a name list was given and the index is in range; otherwise
        /// it shows the number itself.
        /// </summary>
        private string VchFilterInText
        {
            get
            {
                if (VchFilters != null && VchFilter >= 0 && VchFilter < VchFilters.Count)
                    return VchFilters[VchFilter];
                else
                    return VchFilter.ToString();
            }
        }

        /// <summary>
        /// Current range in amps, built from a mantissa digit and an exponent pair in the packed
        /// value. It is zero when the mantissa digit is 0.
        /// </summary>
        public double IchRangeInValue;
		public int IchRange
		{
			get
			{
                int result = 0;
                if (IchRanges == null)
                    return result;

                // Same lookup rules as VchRange. Because IchRangeInValue is a computed product, a
                // list literal such as 0.002 may not compare equal to it.
                result = IchRanges.IndexOf(IchRangeInValue);

                return result;
			}
		}
		/// <summary>
		/// Power of ten used by ToString. It comes from the fourth digit, kept in 0..3 by
		/// subtracting 4 from digits 4 and above.
		/// </summary>
		public int IchGain;
		/// <summary>
		/// Same fallback rule as VchFilterInText, but for the current filter list.
		/// </summary>
		private string IchFilterInText
        {
            get {
                if (IchFilters != null && IchFilter >= 0 && IchFilter < IchFilters.Count)
                    return IchFilters[IchFilter];
                else
                    return IchFilter.ToString();
            }
        }
		/// <summary>
		/// The packed value has one filter digit, so the current filter always copies the voltage
		/// filter.
		/// </summary>
		public int IchFilter;

        /// <summary>
        /// Optional lookup lists from the caller. They stay null if none are given or if parsing
        /// throws before they are stored.
        /// </summary>
        List<double> VchRanges, IchRanges;
        List<string> VchFilters, IchFilters;
        /// <summary>
        /// Decodes a packed settings float by formatting it as exactly eight characters and reading
        /// single digits by position. Values below 10000 are raised to 10000 so the text never has
        /// leading spaces. Values that round to 100000 or more give a longer string and fall back
        /// to the 10000.00 pattern.
        /// </summary>
        public CookedSettings(float value, List<double> vchRanges = null, List<string> vchFilters = null, List<double> ichRanges = null, List<string> ichFilters = null)
        {
            // 방어코드 추가.
            if (value < 10000.0)
                value = 10000.0f;

            // The alignment 08 means width 8, padded with spaces. After the clamp, 10000.00 up to
            // 99999.99 fill it exactly, with the decimal separator at index 5, which is never
            // read.
            string txt = string.Format("{0,08:F2}", value);

            // 방어코드 추가.
            if (txt.Length != 8)
                txt = "10000.00";


            // Any parse failure is swallowed. Fields set before the failure keep their values, and
            // the rest stay at their defaults.
            try
            {
                VchRangeInValue = 10.0;

                // Worked example: 70352.14 formats as 70352.14. Digit 0 is 7, digits 1 and 2 are
                // 03, digit 3 is 5, digit 4 is 2, digit 6 is 1 and digit 7 is 4.
                int _V_Vol_GainRate_Value = Convert.ToInt32(txt.Substring(0, 1));  //GainRate; (at CA control, not used at display)      
                // Digits 1 to 5 map to gains 0 to 4, and 6 to 9 map to 0 to 3. In the example, 7
                // gives VchGain 1. A leading 0 is excluded by the clamp.
                VchGain = (_V_Vol_GainRate_Value > 5) ? _V_Vol_GainRate_Value - 6 : _V_Vol_GainRate_Value - 1;

                int _I_GainRate_Value = Convert.ToInt32(txt.Substring(3, 1));   //GainRate(at CA control, not used at display)
                // In the example, digit 5 gives IchGain 1. Digits 0 to 3 pass through unchanged.
                IchGain = (_I_GainRate_Value < 4) ? _I_GainRate_Value : (_I_GainRate_Value - 4);

                // The two digits form a negative power of ten. In the example, 03 gives an
                // exponent of −3.
                int iRangeExponent = -1 * Convert.ToInt32(txt.Substring(1, 2));//Range unit;(10 power!)
                // The mantissa digit times the power of ten. In the example, 2 × 10⁻³ gives 0.002
                // A.
                IchRangeInValue = Convert.ToDouble(txt.Substring(4, 1)) * Math.Pow(10, iRangeExponent);

                // In the example, digit 6 gives filter 1, which also becomes IchFilter.
                VchFilter = Convert.ToInt32(txt.Substring(6, 1));
                IchFilter = VchFilter;

                // In the example, digit 7 gives speed 4.
                CASpeed = Convert.ToInt32(txt.Substring(7, 1));

                // The lists are stored only after all digits parse, so a parse failure leaves the
                // range and filter lookups on their null fallbacks.
                VchRanges = vchRanges;
                VchFilters = vchFilters;
                IchRanges = ichRanges;
                IchFilters = ichFilters;
            }
            catch (Exception)
            {

            }
        }

		/// <summary>
		/// string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
            // Gains are shown as powers of ten, so gain 1 prints X10 and gain −1 prints X0.1. In
            // the worked example the text starts CA4|10V;X10| and ends ;X10|FLT1, with the current
            // range between them in engineering notation.
            return String.Format("CA{0}|{1}V;X{2}|{3};X{4}|FLT{5}", CASpeed, VchRangeInValue, Math.Pow(10, VchGain), CommonLib.CoTypeString.ToEngineeringNotation(IchRangeInValue, "", "A", 0), Math.Pow(10, IchGain), VchFilter);            
        }

    }
}
