/*
 * Wraps one measurement record of any of several formats behind write-only double properties, so a
 * caller can change current, voltage, auxiliary, temperature, open-circuit and impedance values
 * without knowing the record type. Each setter tests the runtime type of RawData and writes into
 * that type's own field; a null RawData or an unlisted type is left untouched. For WEM_File_Data,
 * stDefTestData0 and stDefTestData1 the record is cast to a local, edited and stored back. Their
 * mType field chooses between the mNormal block for WAVE and the mEis block otherwise, and values
 * are narrowed from double to float.
 */
namespace LantaDor.Data
{
    using LantaDor.Data.BZMData;
    using static LantaDor.Data.RfdDataFile;
    using LantaDor.Data.SMData;

    public class UnitRawDataBase
    {
        #region Property
        /// <summary>
        /// This is a stored flag only; none of the setters below read it.
        /// </summary>
        public bool Enable
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the record being edited; its runtime type, not any separate tag, selects the
        /// branch each setter takes, and setters may replace it with the edited local.
        /// </summary>
        public object RawData
        {
            get;
            set;
        }


        /// <summary>
        /// 전류 값을 Idx 에 맞는 곳에 대입
        /// </summary>
        public double Current
        {
            // UnitRawData and UnitRfdData are written through the cast in place; C# only allows
            // assigning through such a cast on a reference type, so the object held in RawData
            // itself changes. For ZmfData this writes IDC, the same field the IDC setter writes.
            set
            {
                if (RawData is UnitRawData)
                {
                    ((UnitRawData)RawData).Current = value;
                }
                else if (RawData is UnitRfdData)
                {
                    ((UnitRfdData)RawData).Current = value;
                }
                else if (RawData is WEM_File_Data)
                {
                    // The cast yields a local, and after the mType branch the local is stored back
                    // into RawData; if the record is a value type, that write-back is the only
                    // thing that keeps the change.
                    WEM_File_Data raw = (WEM_File_Data)RawData;
                    // WAVE records take the current as Ampere in mNormal, and every other mType
                    // goes to Idc in mEis. The float cast keeps 0.1 only as the nearest float, and
                    // values beyond float range become infinity.
                    if (raw.mData.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mData.mNormal.Ampere = (float)value;
                    else
                        raw.mData.mData.mEis.Idc = (float)value;
                    // Without this assignment a value-type record would keep its old Ampere or
                    // Idc, because the edit went to the local.
                    RawData = raw;
                }
                else if (RawData is stDefTestData0)
                {
                    // This is the same cast, branch and write-back, but here mType and mData sit
                    // one level higher than in WEM_File_Data.
                    stDefTestData0 raw = (stDefTestData0)RawData;
                   
                    if (raw.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mNormal.Ampere = (float)value;
                    else
                        raw.mData.mEis.Idc = (float)value;
                    RawData = raw;
                }
                else if (RawData is stDefTestData1)
                {
                    stDefTestData1 raw = (stDefTestData1)RawData;

                    // stDefTestData1 is handled exactly like stDefTestData0; being distinct types,
                    // each needs its own is-test and cast.
                    if (raw.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mNormal.Ampere = (float)value;
                    else
                        raw.mData.mEis.Idc = (float)value;
                    RawData = raw;
                }
                else if (RawData is ZmfData)
                {
                    ((ZmfData)RawData).IDC = value;
                }
            }
        }


        /// <summary>
        /// 전압 값을 Idx 에 맞는 곳에 대입
        /// </summary>
        public double Voltage
        {
            set
            {
                // This mirrors Current: WAVE records get Voltage in mNormal, others get Vdc in
                // mEis, and ZmfData gets VDC, so on a non-WAVE record this setter and VDC write
                // the same field.
                if (RawData is UnitRawData)
                {
                    ((UnitRawData)RawData).Voltage = value;
                }
                else if (RawData is UnitRfdData)
                {
                    ((UnitRfdData)RawData).Voltage = value;
                }
                else if (RawData is WEM_File_Data)
                {
                    WEM_File_Data raw = (WEM_File_Data)RawData;
                    if (raw.mData.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mData.mNormal.Voltage = (float)value;
                    else
                        raw.mData.mData.mEis.Vdc = (float)value;
                    RawData = raw;
                }
                else if (RawData is stDefTestData0)
                {
                    stDefTestData0 raw = (stDefTestData0)RawData;
                    
                    if (raw.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mNormal.Voltage = (float)value;
                    else
                        raw.mData.mEis.Vdc = (float)value;
                    RawData = raw;
                }
                else if (RawData is stDefTestData1)
                {
                    stDefTestData1 raw = (stDefTestData1)RawData;

                    if (raw.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mNormal.Voltage = (float)value;
                    else
                        raw.mData.mEis.Vdc = (float)value;
                    RawData = raw;
                }
                else if (RawData is ZmfData)
                {
                    ((ZmfData)RawData).VDC = value;
                }
            }
        }


        /// <summary>
        /// Aux 0 값을 Idx 에 맞는 곳에 대입
        /// </summary>
        public unsafe double AUX1
        {
            // UnitRfdData gets the value in both Auxiliary and Auxs[0].
            set
            {
                // UnitRawData keeps the value twice, in Auxiliary and Auxs[0]; the array write is
                // skipped when Auxs is null or empty, so only Auxiliary changes then.
                if (RawData is UnitRawData)
                {
                    ((UnitRawData)RawData).Auxiliary = value;
                    if ((((UnitRawData)RawData).Auxs != null) && (((UnitRawData)RawData).Auxs.Length > 0))
                    {
                        ((UnitRawData)RawData).Auxs[0] = value;
                    }
                }
                else if (RawData is UnitRfdData)
                {
                    ((UnitRfdData)RawData).Auxiliary = value;
                    ((UnitRfdData)RawData).Auxs[0] = value;
                }
                else if (RawData is WEM_File_Data)
                {
                    var raw = (WEM_File_Data)RawData;
                    
                    // mType selects which block's AUX[0] receives the float; the other block keeps
                    // its old value.
                    if (raw.mData.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mData.mNormal.AUX[0] = (float)value;
                    else
                        raw.mData.mData.mEis.AUX[0] = (float)value;

                    RawData = raw;
                }
                else if (RawData is stDefTestData0)
                {
                    var raw = (stDefTestData0)RawData;
                    
                    if (raw.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mNormal.AUX[0] = (float)value;
                    else
                        raw.mData.mEis.AUX[0] = (float)value;

                    RawData = raw;
                }
                else if (RawData is stDefTestData1)
                {
                    var raw = (stDefTestData1)RawData;

                    if (raw.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mNormal.AUX[0] = (float)value;
                    else
                        raw.mData.mEis.AUX[0] = (float)value;

                    RawData = raw;
                }
            }
        }

        /// <summary>
        /// Aux 1 값을 Idx 에 맞는 곳에 대입
        /// </summary>
        public unsafe double AUX2
        {
            set
            {
                // UnitRawData only gets Auxs[1], and only when the array has at least two slots.
                // For UnitRfdData the whole Auxs array is replaced by a new two-element array of
                // the current Auxiliary and the value, so call order matters. With Auxiliary 3.7
                // and value 25 the result is {3.7, 25}; setting AUX1 afterwards changes Auxiliary
                // and slot 0 but not slot 1.
                if (RawData is UnitRawData)
                {
                    // Auxiliary 는 Aux 0 이므로 여기서 바꾸지 않는다
                    if ((((UnitRawData)RawData).Auxs != null) && (((UnitRawData)RawData).Auxs.Length > 1))
                    {
                        ((UnitRawData)RawData).Auxs[1] = value;
                    }
                }
                else if (RawData is UnitRfdData)
                {
                    ((UnitRfdData)RawData).Auxs = new double[] { ((UnitRfdData)RawData).Auxiliary, value };
                }
                else if (RawData is WEM_File_Data)
                {
                    var raw = (WEM_File_Data)RawData;

                    if (raw.mData.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mData.mNormal.AUX[1] = (float)value;
                    else
                        raw.mData.mData.mEis.AUX[1] = (float)value;

                    RawData = raw;
                }
                else if (RawData is stDefTestData0)
                {
                    var raw = (stDefTestData0)RawData;
                    
                    if (raw.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mNormal.AUX[1] = (float)value;
                    else
                        raw.mData.mEis.AUX[1] = (float)value;

                    RawData = raw;
                }
                else if (RawData is stDefTestData1)
                {
                    var raw = (stDefTestData1)RawData;

                    if (raw.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mNormal.AUX[1] = (float)value;
                    else
                        raw.mData.mEis.AUX[1] = (float)value;

                    RawData = raw;
                }
            }
        }

        /// <summary>
        /// Aux 2 값을 Idx 에 맞는 곳에 대입
        /// </summary>
        public unsafe double AUX3
        {
            set
            {
                // UnitRawData gets Auxs[2] only when its array has at least three slots;
                // UnitRfdData is written at index 2 of whatever Auxs array it holds at that
                // moment.
                if (RawData is UnitRawData)
                {
                    // Auxiliary 는 Aux 0 이므로 여기서 바꾸지 않는다
                    if ((((UnitRawData)RawData).Auxs != null) && (((UnitRawData)RawData).Auxs.Length > 2))
                    {
                        ((UnitRawData)RawData).Auxs[2] = value;
                    }
                }
                else if (RawData is UnitRfdData)
                {
                    ((UnitRfdData)RawData).Auxs[2] = value;
                }
                else if (RawData is WEM_File_Data)
                {
                    var raw = (WEM_File_Data)RawData;

                    if (raw.mData.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mData.mNormal.AUX[2] = (float)value;
                    else
                        raw.mData.mData.mEis.AUX[2] = (float)value;

                    RawData = raw;
                }
                else if (RawData is stDefTestData0)
                {
                    var raw = (stDefTestData0)RawData;

                    if (raw.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mNormal.AUX[2] = (float)value;
                    else
                        raw.mData.mEis.AUX[2] = (float)value;

                    RawData = raw;
                }
                else if (RawData is stDefTestData1)
                {
                    var raw = (stDefTestData1)RawData;

                    if (raw.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mNormal.AUX[2] = (float)value;
                    else
                        raw.mData.mEis.AUX[2] = (float)value;

                    RawData = raw;
                }
            }
        }


        /// <summary>
        /// 온도 값을 Idx 에 맞는 곳에 대입
        /// </summary>
        public double TEMPERATURE
        {
            set
            {
                if (RawData is UnitRawData)
                {
                    ((UnitRawData)RawData).Temperature = value;
                }
                else if (RawData is UnitRfdData)
                {
                    ((UnitRfdData)RawData).Temperature = value;
                }
                else if (RawData is WEM_File_Data)
                {
                    WEM_File_Data raw = (WEM_File_Data)RawData;
                    // Temperature follows the same WAVE versus mEis split as Current, Voltage and
                    // the AUX setters, and ZSharpData records are left as they are by this setter.
                    if (raw.mData.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mData.mNormal.Temperature = (float)value;
                    else
                        raw.mData.mData.mEis.Temperature = (float)value;

                    RawData = raw;
                }
                else if (RawData is stDefTestData0)
                {
                    stDefTestData0 raw = (stDefTestData0)RawData;
                    if (raw.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mNormal.Temperature = (float)value;
                    else
                        raw.mData.mEis.Temperature = (float)value;

                    RawData = raw;
                }
                else if (RawData is stDefTestData1)
                {
                    stDefTestData1 raw = (stDefTestData1)RawData;
                    if (raw.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mNormal.Temperature = (float)value;
                    else
                        raw.mData.mEis.Temperature = (float)value;

                    RawData = raw;
                }
                else if (RawData is ZmfData)
                {
                    ((ZmfData)RawData).Temperature = value;
                }
            }
        }


        /// <summary>
        /// 무부하전압(Eoc) 값을 Idx 에 맞는 곳에 대입
        /// </summary>
        public double EOC
        {
            set
            {
                // UnitRawData stores the value as Ocp and ZmfData as EOC, while UnitRfdData is
                // left as is. For the three mType-carrying records only WAVE records receive fOCP.
                if (RawData is UnitRawData)
                {
                    ((UnitRawData)RawData).Ocp = value;
                }
                else if (RawData is WEM_File_Data)
                {
                    WEM_File_Data raw = (WEM_File_Data)RawData;

                    if (raw.mData.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mData.mNormal.fOCP = (float)value;
                    // The write-back runs even for non-WAVE records, storing an unchanged copy.
                    RawData = raw;
                }
                else if (RawData is stDefTestData0)
                {
                    stDefTestData0 raw = (stDefTestData0)RawData;
                    if (raw.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mNormal.fOCP = (float)value;

                    RawData = raw;
                }
                else if (RawData is stDefTestData1)
                {
                    stDefTestData1 raw = (stDefTestData1)RawData;
                    if (raw.mType == (int)LantaDor.Model.CoConstDef.eCmdType.WAVE)
                        raw.mData.mNormal.fOCP = (float)value;

                    RawData = raw;
                }
                else if (RawData is ZmfData)
                {
                    ((ZmfData)RawData).EOC = value;
                }
            }
        }


        /// <summary>
        /// zre 값을 Idx 에 맞는 곳에 대입
        /// </summary>
        public double ZRE
        {
            set
            {
                // The impedance setters do not look at mType: the value always goes to the mEis
                // block of the three mType-carrying records, even for a WAVE record. ZSharpData
                // and ZmfData are changed in place, and UnitRawData and UnitRfdData are left
                // unchanged.
                if (RawData is WEM_File_Data)
                {
                    WEM_File_Data raw = (WEM_File_Data)RawData;

                    raw.mData.mData.mEis.Zre = (float)value;
                    RawData = raw;
                }
                else if (RawData is stDefTestData0)
                {
                    stDefTestData0 raw = (stDefTestData0)RawData;
                    raw.mData.mEis.Zre = (float)value;

                    RawData = raw;
                }
                else if (RawData is stDefTestData1)
                {
                    stDefTestData1 raw = (stDefTestData1)RawData;
                    raw.mData.mEis.Zre = (float)value;

                    RawData = raw;
                }
                else if (RawData is ZSharpData)
                {
                    ((ZSharpData)RawData).Zre = value;
                }
                else if (RawData is ZmfData)
                {
                    ((ZmfData)RawData).ZRE = value;
                }
            }
        }



        /// <summary>
        /// zim 값을 Idx 에 맞는 곳에 대입
        /// </summary>
        public double ZIM
        {
            set
            {
                // On ZSharpData this writes Zimg, which ZSharpData.ToLine emits as the third field
                // of a short line or the fifth of a long one.
                if (RawData is WEM_File_Data)
                {
                    WEM_File_Data raw = (WEM_File_Data)RawData;

                    raw.mData.mData.mEis.Zim = (float)value;
                    RawData = raw;
                }
                else if (RawData is stDefTestData0)
                {
                    stDefTestData0 raw = (stDefTestData0)RawData;

                    raw.mData.mEis.Zim = (float)value;
                    RawData = raw;
                }
                else if (RawData is stDefTestData1)
                {
                    stDefTestData1 raw = (stDefTestData1)RawData;

                    raw.mData.mEis.Zim = (float)value;
                    RawData = raw;
                }
                else if (RawData is ZSharpData)
                {
                    ((ZSharpData)RawData).Zimg = value;
                }
                else if (RawData is ZmfData)
                {
                    ((ZmfData)RawData).ZIM = value;
                }

                
            }
        }


        /// <summary>
        /// vdc 값을 Idx 에 맞는 곳에 대입
        /// </summary>
        public double VDC
        {
            set
            {
                // Unlike Voltage, this writes mEis.Vdc whatever the mType, so on a WAVE record the
                // mNormal.Voltage that Voltage sets is not changed.
                if (RawData is WEM_File_Data)
                {
                    WEM_File_Data raw = (WEM_File_Data)RawData;

                    raw.mData.mData.mEis.Vdc = (float)value;
                    RawData = raw;
                }
                else if (RawData is stDefTestData0)
                {
                    stDefTestData0 raw = (stDefTestData0)RawData;

                    raw.mData.mEis.Vdc = (float)value;
                    RawData = raw;
                }
                else if (RawData is stDefTestData1)
                {
                    stDefTestData1 raw = (stDefTestData1)RawData;

                    raw.mData.mEis.Vdc = (float)value;
                    RawData = raw;
                }
                else if (RawData is ZSharpData)
                {
                    ((ZSharpData)RawData).Vdc = value;
                }
                else if (RawData is ZmfData)
                {
                    ((ZmfData)RawData).VDC = value;
                }


            }
        }


        /// <summary>
        /// idc 값을 Idx 에 맞는 곳에 대입
        /// </summary>
        public double IDC
        {
            set
            {
                // This is the mEis counterpart of Current: it writes Idc regardless of mType, and
                // for ZmfData it writes the same IDC field that Current does.
                if (RawData is WEM_File_Data)
                {
                    WEM_File_Data raw = (WEM_File_Data)RawData;

                    raw.mData.mData.mEis.Idc = (float)value;
                    RawData = raw;
                }
                else if (RawData is stDefTestData0)
                {
                    stDefTestData0 raw = (stDefTestData0)RawData;

                    raw.mData.mEis.Idc = (float)value;
                    RawData = raw;
                }
                else if (RawData is stDefTestData1)
                {
                    stDefTestData1 raw = (stDefTestData1)RawData;

                    raw.mData.mEis.Idc = (float)value;
                    RawData = raw;
                }
                else if (RawData is ZSharpData)
                {
                    ((ZSharpData)RawData).Idc = value;
                }
                else if (RawData is ZmfData)
                {
                    ((ZmfData)RawData).IDC = value;
                }
            }
        }
        #endregion
        
        #region Init
        /// <summary>
        /// Both arguments are stored as given; a null rawData is accepted and makes every setter a
        /// no-op until RawData is assigned.
        /// </summary>
        public UnitRawDataBase(bool enable, object rawData)
        {
            Enable = enable;
            RawData = rawData;
        }
        #endregion
    }
}
