/*
 * Persists a sequence definition as a binary-serialized object graph and validates its schedule
 * steps against current and voltage limits. Save writes the whole graph, stamping it with the
 * current format version first. Open and OpenFromDataFile rebuild the graph, from a .seq file or
 * from the header of a data file. When the stored version differs, both reset the report enable
 * flags, alpha values and standby voltage limits to fixed values. CheckSeqData walks each schedule
 * step of one SeqData and returns false with a localized message at the first step whose set
 * points break the rules or fall outside the applicable limits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using CommonLib;
using WbcsData;
using LantaDor.Data;
using LantaDor.Properties;

namespace LantaDor.Sequence.Schedule
{
    /// <summary>
    /// .seq 파일(바이너리 파일)의 구조를 갖는 구조체
    /// </summary>
    [Serializable]
    public class SeqDataSet
    {
        /// <summary>
        /// Format version written into every saved set. Open and OpenFromDataFile compare a loaded
        /// Version against it to decide whether the report fields need their fixed values
        /// reapplied.
        /// </summary>
        private const string _version = "3.1.0.0";

        /// <summary>
        /// .seq 버전
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// .seq 파일명
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Typed as object, so any serializable value can be carried here. Whatever it holds
        /// becomes part of the serialized graph that Save writes.
        /// </summary>
        public object RangeItemSet { get; set; }

        /// <summary>
        /// .seq 파일의 구조 internal
        /// </summary>
        public List<SeqData> SeqDataList { get; set; }

        /// <summary>
        /// .seq 파일구조 초기화
        /// </summary>
        public SeqDataSet()
        {
            // A new set starts at the current version, so a set created in memory and then saved
            // never triggers the reset path when it is read back.
            Version = SeqDataSet._version;
            FileName = "";
            RangeItemSet = null;
            SeqDataList = new List<SeqData>();
        }

        /// <summary>
        /// Same as the parameterless constructor, but stores the given file name and range item
        /// object instead of empty values. The step list still starts empty.
        /// </summary>
        public SeqDataSet(string filename, object rngItemSet)
        {
            Version = SeqDataSet._version;
            FileName = filename;
            RangeItemSet = rngItemSet;
            SeqDataList = new List<SeqData>();
        }

        /// <summary>
        /// filename에 seqdataset 데이터를 바이너리 파일로 저장 정상적으로 저장되면 true, 
        /// 실패하면 false 리턴
        /// </summary>
        public static bool Save(string filename, SeqDataSet seqdataset)
        {
            // Declared outside the try so the catch block can close the stream if File.Open
            // succeeded but serialization then threw.
            FileStream fs = null;
            try
            {
                // Bringing the in-memory object to the current version before serializing means a
                // file written here loads back without the reset path. It also changes the
                // caller's object, not just the saved copy.
                if (seqdataset.Version != _version)
                {
                    seqdataset.Version = _version;
                }

                // 데이터 직렬화 후 저장
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                // FileMode.Create truncates an existing file, so a failure partway through
                // Serialize can leave a partial file behind while the method returns false.
                // FileShare.Read lets other readers open the file while it is being written.
                fs = File.Open(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                // Serializes the entire object graph reachable from seqdataset, including
                // RangeItemSet and every SeqData, so every object in that graph has to be
                // serializable or this call throws and the method returns false.
                binaryFormatter.Serialize(fs, seqdataset);
                fs.Close();
            }
            catch(Exception)
            {
                // Any exception, whether from opening the file or from serializing, is collapsed
                // into a false result. The exception itself is discarded, so callers learn only
                // that saving failed.
                if (fs != null) fs.Close();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 파일명을 입력받아 해당 파일을 SeqDataSet 구조로 파일을 읽어서 
        /// 성공하면 SeqDataSet 리턴
        /// 실패하면 null 리턴
        /// </summary>
        public static SeqDataSet Open(string filename)
        {
            // Stays null unless deserialization succeeds, and null is also what every failure path
            // returns, so callers test for null only.
            SeqDataSet seqdataset = null;
            FileStream fs = null;

            try
            {
                // A missing file returns null at once, before any stream is opened, so there is
                // nothing to close on this path.
                if (!File.Exists(filename))
                {
                    return null;
                }

                // FileShare.ReadWrite lets the file be read even while another handle has it open
                // for writing, such as a concurrent Save, which shares it for reading.
                fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                // The custom binder is installed before Deserialize so that type names stored in
                // the file are resolved through it instead of through the default lookup.
                binaryFormatter.Binder = new PreMergeToMergedDeserializationBinder();
                // The cast throws InvalidCastException if the file holds a different root type.
                // The catch below turns that into a null return.
                seqdataset = (SeqDataSet)binaryFormatter.Deserialize(fs);

                // A null Version is treated as version 1.0.0.0. Since that differs from _version,
                // such a file always goes through the reset block below.
                if (seqdataset.Version == null)
                {
                    seqdataset.Version = "1.0.0.0";
                }

                /// 버전이 변하면 
                if (seqdataset.Version != _version)
                {
                    // Every SeqData in the list gets the same fixed values: all four enable flags
                    // true, every alpha 0.05, standby range 0.01 to 5. Version itself is not
                    // updated here, so each later Open of the same unsaved file applies these
                    // values again, until Save stamps the current version.
                    foreach (SeqData seqdata in seqdataset.SeqDataList)
                    {
                        // This assumes each SeqData has a non-null Report. A null Report throws
                        // here, which the catch converts into a null return for the whole file.
                        seqdata.Report.CurrEnable = true;
                        seqdata.Report.VoltEnable = true;
                        seqdata.Report.TempEnable = true;
                        seqdata.Report.AuxVEnable = true;

                        seqdata.Report.CurrAlpha = 0.05;
                        seqdata.Report.VoltAlpha = 0.05;
                        seqdata.Report.TempAlpha = 0.05;
                        seqdata.Report.AuxVAlpha = 0.05;

                        seqdata.Report.StbyVMax = 5;
                        seqdata.Report.StbyVMin = 0.01;
                    }
                }

                // Closed only on the success path inside the try. Every exception path closes the
                // stream in the catch block instead.
                fs.Close();
            }
            catch (Exception)
            {
                // Any failure, including a corrupt file, an unknown type or a wrong root type,
                // yields null, and the exception details are dropped.
                if (fs != null) fs.Close();
                return null;
            }

            return seqdataset;
        }

        /// <summary>
        /// Reads the sequence set embedded in the header of a data file rather than a .seq file. It
        /// returns null when the file is missing, cannot be opened, has no header or throws while
        /// being read. The reader is closed in the finally block on every path once it has been
        /// created.
        /// </summary>
        public static SeqDataSet OpenFromDataFile(string datafile)
        {
            // Stays null when the reader opens but reports no header, so that case also reaches
            // the caller as null without any exception.
            SeqDataSet seqdataset = null;
            DataFileReader datareader = null;

            try
            {
                // A missing data file returns null before a reader is created. The finally block
                // still runs, but datareader is null there, so nothing is closed.
                if (!File.Exists(datafile))
                {
                    return null;
                }

                datareader = new DataFileReader();
                // A false result from Open skips the header block and leaves seqdataset null, so
                // the final return passes null back without raising an exception.
                if (datareader.Open(datafile))
                {
                    // Both conditions are needed. The header flag alone does not prove
                    // DataHeaderValues was filled, and dereferencing a null header would throw.
                    if (datareader.IsHeader && datareader.DataHeaderValues != null)
                    { 
                        // The object comes straight from the reader's header, so the version
                        // adjustments below change that header object in place.
                        seqdataset = datareader.DataHeaderValues.seqDataSet;
                        if (seqdataset.Version == null)
                        {
                            seqdataset.Version = "1.0.0.0";
                        }

                        /// 버전이 변하면 
                        if (seqdataset.Version != _version)
                        {
                            // Unlike Open, only the first SeqData is reset here. An empty
                            // SeqDataList throws ArgumentOutOfRangeException at this index, and
                            // the catch turns that into null. For example, a header set holding
                            // three SeqData entries at an older version gets new values on entry 0
                            // only, and entries 1 and 2 keep their stored values.
                            seqdataset.SeqDataList[0].Report.CurrEnable = true;
                            seqdataset.SeqDataList[0].Report.VoltEnable = true;
                            seqdataset.SeqDataList[0].Report.TempEnable = true;
                            seqdataset.SeqDataList[0].Report.AuxVEnable = true;
                            
                            seqdataset.SeqDataList[0].Report.CurrAlpha = 0.05;
                            seqdataset.SeqDataList[0].Report.VoltAlpha = 0.05;
                            seqdataset.SeqDataList[0].Report.TempAlpha = 0.05;
                            seqdataset.SeqDataList[0].Report.AuxVAlpha = 0.05;

                            seqdataset.SeqDataList[0].Report.StbyVMax = 5;
                            seqdataset.SeqDataList[0].Report.StbyVMin = 0.01;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // This return still runs the finally block, so the reader is closed even when
                // reading the header or applying the defaults throws.
                return null;
            }
            finally
            {
                // The null check covers the early return for a missing file, where no reader was
                // created.
                if (datareader != null)
                {
                    datareader.Close();
                }
            }

            return seqdataset;
        }

        /// <summary>
        /// Checks the schedule steps of one SeqData in list order and stops at the first violation,
        /// returning false with errmsg set. The channel picks the slot configuration used when the
        /// report's CurrOption or VoltOption flag is set. langidx selects the culture of the
        /// resource strings used in the message. Step types without a case below pass without any
        /// check.
        /// </summary>
        public static bool CheckSeqData(int channel, SeqData seqData, int langidx, out string errmsg)
        {
            // Sets the culture of the shared Resources class, not a local value, so every later
            // Resources lookup in the process uses this language until something else changes it.
            Properties.Resources.Culture = CoCulture.GetCultureInfo(langidx);
            // errmsg is empty on success and holds one formatted message on failure. Each failure
            // message is built as "[step name] <Error text>! : <detail text>" by the shared format
            // string.
            errmsg = string.Empty;
            // ss stays null when no slot configuration exists for the channel. In that case every
            // branch that depends on CurrOption or VoltOption skips its range check instead of
            // failing.
            WbcsSlotCfg ss = null;
            // Checks that the dictionary exists and holds the key before indexing, because
            // indexing a missing key would throw KeyNotFoundException.
            if (SIStatic.SlotConfigDict != null && SIStatic.SlotConfigDict.ContainsKey(channel))
            {
                ss = SIStatic.SlotConfigDict[channel];
            }

            // An empty schedule fails here with the no-step message and no step name. This is the
            // only error message that does not use the bracketed format.
            if (seqData.SchData.SchStepList.Count == 0)
            {
                errmsg = Resources.MsgNoStep;
                return false;
            }

            // Steps are checked in list order, so when several steps are invalid only the first
            // one is reported.
            for (int i = 0; i < seqData.SchData.SchStepList.Count; i++)
            {
                switch (seqData.SchData.SchStepList[i].Control.Type)
                {
                    // For a current step, Value, Value2 and Value3 are the initial, middle and
                    // final currents. The order of checks is: middle equals final, then the range
                    // of each value, then all three equal.
                    case eCtrlType.CSTEPI:
                        {
                            double initi = seqData.SchData.SchStepList[i].Control.Value;
                            double midi = seqData.SchData.SchStepList[i].Control.Value2;
                            double fini = seqData.SchData.SchStepList[i].Control.Value3;
                            // This uses exact double equality, so 1.0 and 1.0000001 count as
                            // different and pass this check.
                            if (midi == fini)
                            {
                                errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgSameMidFinal, Resources.Error);
                                return false;
                            }

                            // With CurrOption false, the limits come from the report's own
                            // CurrentMax and CurrentMin. For example, with limits −2 to 2, values
                            // of 0.5, 1 and 3 fail on the final value of 3.
                            if (!seqData.Report.CurrOption)
                            {
                                double currmax = seqData.Report.CurrentMax;
                                double currmin = seqData.Report.CurrentMin;

                                if (initi > currmax || initi < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                                if (midi > currmax || midi < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                                if (fini > currmax || fini < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                            else if (ss != null)
                            {
                                // With CurrOption true, the limits come from the first enabled
                                // current range of the channel's slot. If no range is enabled,
                                // irng is null and no current range check is done for this step.
                                WbcsRngCfg irng = ss.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                if (irng != null)
                                {
                                    double currmax = irng.ControlMax;
                                    double currmin = irng.ControlMin;

                                    if (initi > currmax || initi < currmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                    if (midi > currmax || midi < currmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                    if (fini > currmax || fini < currmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                            }

                            // Runs only after the range checks pass, so a step that is both out of
                            // range and flat reports the range error.
                            if (initi == midi && midi == fini)
                            {
                                errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgSameInitMidFinal, Resources.Error);
                                return false;
                            }
                        }
                        break;
                    // For a voltage step, each of the three set points has its own reference
                    // option. A value is range-checked only when its option is eRefOption.Other,
                    // and values with any other option are skipped.
                    case eCtrlType.CSTEPV:
                        {
                            double initv = seqData.SchData.SchStepList[i].Control.Value;
                            double midv = seqData.SchData.SchStepList[i].Control.Value2;
                            double finv = seqData.SchData.SchStepList[i].Control.Value3;
                            eRefOption initov = seqData.SchData.SchStepList[i].Control.Option;
                            eRefOption midov = seqData.SchData.SchStepList[i].Control.Option2;
                            // Option3 is cast to eRefOption, unlike Option and Option2, which are
                            // read without a cast.
                            eRefOption finov = (eRefOption)seqData.SchData.SchStepList[i].Control.Option3;

                            // Middle and final count as the same only when both the value and the
                            // reference option match. For example, 4.2 with Other and 4.2 with
                            // another option passes this check.
                            if (midv == finv && midov==finov)
                            {
                                errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgSameMidFinal, Resources.Error);
                                return false;
                            }

                            // With VoltOption false, the report's VoltageMax and VoltageMin bound
                            // the absolute set points.
                            if (!seqData.Report.VoltOption)
                            {
                                double voltmax = seqData.Report.VoltageMax;
                                double voltmin = seqData.Report.VoltageMin;

                                if (initov == eRefOption.Other)
                                {
                                    if (initv > voltmax || initv < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                                if (midov == eRefOption.Other)
                                {
                                    if (midv > voltmax || midv < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                                if (finov == eRefOption.Other)
                                {
                                    if (finv > voltmax || finv < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                            }
                            else if (ss != null)
                            {
                                // With VoltOption true, the slot's first voltage range,
                                // VRangeArray[0], is used without checking any enable flag. This
                                // differs from the current checks, which look for the first
                                // enabled current range.
                                double voltmax = ss.VRangeArray[0].ControlMax;
                                double voltmin = ss.VRangeArray[0].ControlMin;
                                if (initov == eRefOption.Other)
                                {
                                    if (initv > voltmax || initv < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                                if (midov == eRefOption.Other)
                                {
                                    if (midv > voltmax || midv < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                                if (finov == eRefOption.Other)
                                {
                                    if (finv > voltmax || finv < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                            }

                            // Rejects a step only when all three values and all three options
                            // match. Matching values with differing options pass.
                            if ((initv == midv && midv == finv) && (initov==midov && midov==finov))
                            {
                                errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgSameInitMidFinal, Resources.Error);
                                return false;
                            }
                        }
                        break;
                    // The voltage scan step uses the same rules as the voltage step above: middle
                    // and final must differ in value or option, each Other value is range-checked,
                    // and the three set points must not be all identical.
                    case eCtrlType.VSCAN:
                        {
                            double initv = seqData.SchData.SchStepList[i].Control.Value;
                            double midv = seqData.SchData.SchStepList[i].Control.Value2;
                            double finv = seqData.SchData.SchStepList[i].Control.Value3;
                            eRefOption initov = seqData.SchData.SchStepList[i].Control.Option;
                            eRefOption midov = seqData.SchData.SchStepList[i].Control.Option2;
                            eRefOption finov = (eRefOption)seqData.SchData.SchStepList[i].Control.Option3;
                            if (midv == finv && midov == finov)
                            {
                                errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgSameMidFinal, Resources.Error);
                                return false;
                            }

                            if (!seqData.Report.VoltOption)
                            {
                                double voltmax = seqData.Report.VoltageMax;
                                double voltmin = seqData.Report.VoltageMin;

                                if (initov == eRefOption.Other)
                                {
                                    if (initv > voltmax || initv < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                                if (midov == eRefOption.Other)
                                {
                                    if (midv > voltmax || midv < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                                if (finov == eRefOption.Other)
                                {
                                    if (finv > voltmax || finv < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                            }
                            else if (ss != null)
                            {
                                double voltmax = ss.VRangeArray[0].ControlMax;
                                double voltmin = ss.VRangeArray[0].ControlMin;

                                if (initov == eRefOption.Other)
                                {
                                    if (initv > voltmax || initv < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                                if (midov == eRefOption.Other)
                                {
                                    if (midv > voltmax || midv < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                                if (finov == eRefOption.Other)
                                {
                                    if (finv > voltmax || finv < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                            }

                            if ((initv == midv && midv == finv) && (initov==midov && midov == finov))
                            {
                                errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgSameInitMidFinal, Resources.Error);
                                return false;
                            }
                        }
                        break;
                    // A constant current step checks its single Value against either the report
                    // limits or the slot's first enabled current range, depending on CurrOption.
                    case eCtrlType.Current:
                        {
                            if (!seqData.Report.CurrOption)
                            {
                                double currval = seqData.SchData.SchStepList[i].Control.Value;
                                double currmax = seqData.Report.CurrentMax;
                                double currmin = seqData.Report.CurrentMin;

                                if (currval > currmax || currval < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                            else
                            {
                                // Inside a case block, break leaves the switch, not the loop, so
                                // this step's check is skipped and the loop continues with the
                                // next step.
                                if (ss == null) break;

                                // Where does not check for a null array, so this assumes
                                // IRangeArray is set whenever a slot configuration exists.
                                WbcsRngCfg irng = ss.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                if (irng == null) break;

                                double currval = seqData.SchData.SchStepList[i].Control.Value;
                                double currmax = irng.ControlMax;
                                double currmin = irng.ControlMin;

                                if (currval > currmax || currval < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                        }
                        break;
                    // A constant voltage step checks Value against the report voltage limits or
                    // the slot's first voltage range. Unlike the voltage step cases, it checks
                    // Value with no reference option test.
                    case eCtrlType.Voltage:
                        {
                            if (!seqData.Report.VoltOption)
                            {
                                double voltval = seqData.SchData.SchStepList[i].Control.Value;
                                double voltmax = seqData.Report.VoltageMax;
                                double voltmin = seqData.Report.VoltageMin;
                                if (voltval > voltmax || voltval < voltmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                            else
                            {
                                if (ss == null) break;

                                double voltval = seqData.SchData.SchStepList[i].Control.Value;
                                // Reading index 0 assumes the slot defines at least one voltage
                                // range. An empty array throws here, and this method has no catch
                                // to turn that into a false result.
                                double voltmax = ss.VRangeArray[0].ControlMax;
                                double voltmin = ss.VRangeArray[0].ControlMin;
                                if (voltval > voltmax || voltval < voltmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                        }
                        break;
                    // A C-rate step holds a multiple of cell capacity, not a current, so it is
                    // converted before checking.
                    case eCtrlType.C_Rate:
                        {
                            if (!seqData.Report.CurrOption)
                            {
                                // The current is the C-rate multiple times CellCapacity. For
                                // example, 0.5 C on a 2.0 capacity cell gives 1.0, which is then
                                // compared with the current limits. A zero capacity gives 0, which
                                // passes whenever the minimum is at or below 0.
                                double currval = seqData.SchData.SchStepList[i].Control.Value * seqData.Report.CellCapacity;
                                double currmax = seqData.Report.CurrentMax;
                                double currmin = seqData.Report.CurrentMin;

                                if (currval > currmax || currval < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                            else
                            {
                                if (ss == null) break;

                                WbcsRngCfg irng = ss.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                if (irng == null) break;

                                double currval = seqData.SchData.SchStepList[i].Control.Value * seqData.Report.CellCapacity;
                                double currmax = irng.ControlMax;
                                double currmin = irng.ControlMin;

                                if (currval > currmax || currval < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                        }
                        break;
                    // This scan step has a single value, checked like a constant voltage step
                    // against the report voltage limits or the slot's first voltage range.
                    case eCtrlType.LastVSCAN:
                        {
                            if (!seqData.Report.VoltOption)
                            {
                                double voltval = seqData.SchData.SchStepList[i].Control.Value;
                                double voltmax = seqData.Report.VoltageMax;
                                double voltmin = seqData.Report.VoltageMin;
                                if (voltval > voltmax || voltval < voltmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                            else
                            {
                                if (ss == null) break;

                                double voltval = seqData.SchData.SchStepList[i].Control.Value;
                                double voltmax = ss.VRangeArray[0].ControlMax;
                                double voltmin = ss.VRangeArray[0].ControlMin;
                                if (voltval > voltmax || voltval < voltmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                        }
                        break;
                    // A voltage condition step checks Value only when its reference option is
                    // Other. Any other option leaves the step unchecked, on either branch.
                    case eCtrlType.CNDV:
                        {
                            if (!seqData.Report.VoltOption)
                            {
                                double voltval = seqData.SchData.SchStepList[i].Control.Value;
                                double voltmax = seqData.Report.VoltageMax;
                                double voltmin = seqData.Report.VoltageMin;
                                // The option is tested after the limits are read, so a non-Other
                                // step still passes through this branch but ends up unchecked.
                                if (seqData.SchData.SchStepList[i].Control.Option == eRefOption.Other)
                                {
                                    if (voltval > voltmax || voltval < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                            }
                            else
                            {
                                if (ss == null) break;

                                double voltval = seqData.SchData.SchStepList[i].Control.Value;
                                double voltmax = ss.VRangeArray[0].ControlMax;
                                double voltmin = ss.VRangeArray[0].ControlMin;
                                if (seqData.SchData.SchStepList[i].Control.Option == eRefOption.Other)
                                {
                                    if (voltval > voltmax || voltval < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                            }
                        }
                        break;
                    // A current condition step checks only the Amps and C_Rate options. Other
                    // options leave the step unchecked.
                    case eCtrlType.CNDI:
                        {
                            if (!seqData.Report.CurrOption)
                            {
                                double currval = seqData.SchData.SchStepList[i].Control.Value;
                                double currmax = seqData.Report.CurrentMax;
                                double currmin = seqData.Report.CurrentMin;
                                eRefOption currop = seqData.SchData.SchStepList[i].Control.Option;

                                // For example, with the C_Rate option, a Value of 2 on a 1.5
                                // capacity cell is checked as 3.0. With Amps, the Value itself is
                                // compared with the limits.
                                if (currop == eRefOption.Amps || currop == eRefOption.C_Rate)
                                {
                                    if (currop == eRefOption.C_Rate) 
                                    {
                                        currval *= seqData.Report.CellCapacity;
                                    }
                                    if (currval > currmax || currval < currmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                            }
                            else
                            {
                                if (ss == null) break;

                                WbcsRngCfg irng = ss.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                if (irng == null) break;

                                double currval = seqData.SchData.SchStepList[i].Control.Value;
                                double currmax = irng.ControlMax;
                                double currmin = irng.ControlMin;
                                eRefOption currop = seqData.SchData.SchStepList[i].Control.Option;
                                if (currop == eRefOption.Amps || currop == eRefOption.C_Rate)
                                {
                                    if (currop == eRefOption.C_Rate)
                                    {
                                        currval *= seqData.Report.CellCapacity;
                                    }
                                    if (currval > currmax || currval < currmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                            }
                        }
                        break;

                    // The current scan step applies the same three-point rules as the current
                    // step: middle differs from final, each point lies within the current limits,
                    // and the three are not all equal.
                    case eCtrlType.ISCAN:
                        {
                            double initi = seqData.SchData.SchStepList[i].Control.Value;
                            double midi = seqData.SchData.SchStepList[i].Control.Value2;
                            double fini = seqData.SchData.SchStepList[i].Control.Value3;
                            if (midi == fini)
                            {
                                errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgSameMidFinal, Resources.Error);
                                return false;
                            }
                            if (!seqData.Report.CurrOption)
                            {
                                double currmax = seqData.Report.CurrentMax;
                                double currmin = seqData.Report.CurrentMin;

                                if (initi > currmax || initi < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                                if (midi > currmax || midi < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                                if (fini > currmax || fini < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                            else if (ss != null)
                            {
                                WbcsRngCfg irng = ss.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                if (irng != null)
                                {
                                    double currmax = irng.ControlMax;
                                    double currmin = irng.ControlMin;

                                    if (initi > currmax || initi < currmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                    if (midi > currmax || midi < currmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                    if (fini > currmax || fini < currmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                            }
                            if (initi == midi && midi == fini)
                            {
                                errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgSameInitMidFinal, Resources.Error);
                                return false;
                            }
                        }
                        break;

                    // A CCCV step has a current part in Value and a constant voltage target in
                    // Value2. The current part is checked first and the voltage part second, so
                    // when both are out of range the error reported comes from the current check.
                    case eCtrlType.CCCV:
                        {
                            double currval = seqData.SchData.SchStepList[i].Control.Value;
                            double cvval = seqData.SchData.SchStepList[i].Control.Value2;
                            eRefOption currop = seqData.SchData.SchStepList[i].Control.Option;
                            // The current part is checked only for the Amps and C_Rate options.
                            // The voltage target below is checked whatever the current option is.
                            if (currop == eRefOption.Amps || currop == eRefOption.C_Rate)
                            {
                                if (currop == eRefOption.C_Rate)
                                {
                                    // A C-rate current is converted using CellCapacity before the
                                    // comparison. For example, 0.2 × 5.0 gives 1.0.
                                    currval *= seqData.Report.CellCapacity;
                                }
                                if (!seqData.Report.CurrOption)
                                {
                                    double currmax = seqData.Report.CurrentMax;
                                    double currmin = seqData.Report.CurrentMin;
                                    if (currval > currmax || currval < currmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                        return false;
                                    }
                                }
                                else if (ss != null)
                                {
                                    WbcsRngCfg irng = ss.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                    if (irng != null)
                                    {
                                        double currmax = irng.ControlMax;
                                        double currmin = irng.ControlMin;
                                        if (currval > currmax || currval < currmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                            return false;
                                        }
                                    }
                                }
                            }
                            // The CV target has no reference option test and is always compared
                            // with the voltage limits in absolute terms.
                            if (!seqData.Report.VoltOption)
                            {
                                double voltmax = seqData.Report.VoltageMax;
                                double voltmin = seqData.Report.VoltageMin;
                                if (cvval > voltmax || cvval < voltmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                            else
                            {
                                // Breaking here skips only the voltage check. The current part of
                                // this step has already been checked by this point.
                                if (ss == null) break;

                                double voltmax = ss.VRangeArray[0].ControlMax;
                                double voltmin = ss.VRangeArray[0].ControlMin;
                                if (cvval > voltmax || cvval < voltmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }

                        }
                        break;

                    // A current density step holds current per unit of electrode area, so it is
                    // converted before checking.
                    case eCtrlType.I_Density:
                        {
                            if (!seqData.Report.CurrOption)
                            {
                                // The current is the density times ElectrodeArea. For example,
                                // 0.01 over an area of 50 gives 0.5, which is then compared with
                                // the current limits.
                                double currval = seqData.SchData.SchStepList[i].Control.Value * seqData.Report.ElectrodeArea;
                                double currmax = seqData.Report.CurrentMax;
                                double currmin = seqData.Report.CurrentMin;

                                if (currval > currmax || currval < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                            else
                            {
                                if (ss == null) break;

                                WbcsRngCfg irng = ss.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                if (irng == null) break;

                                double currval = seqData.SchData.SchStepList[i].Control.Value * seqData.Report.ElectrodeArea;
                                double currmax = irng.ControlMax;
                                double currmin = irng.ControlMin;

                                if (currval > currmax || currval < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                        }
                        break;
                    // A specific current step holds current per unit of cell weight, so it is
                    // converted before checking.
                    case eCtrlType.Specific_I:
                        {
                            if (!seqData.Report.CurrOption)
                            {
                                // The current is the value times CellWeight. For example, 0.1 with
                                // a weight of 20 gives 2.0, which is then compared with the
                                // current limits.
                                double currval = seqData.SchData.SchStepList[i].Control.Value * seqData.Report.CellWeight;
                                double currmax = seqData.Report.CurrentMax;
                                double currmin = seqData.Report.CurrentMin;

                                if (currval > currmax || currval < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                            else
                            {
                                if (ss == null) break;

                                WbcsRngCfg irng = ss.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                if (irng == null) break;

                                double currval = seqData.SchData.SchStepList[i].Control.Value * seqData.Report.CellWeight;
                                double currmax = irng.ControlMax;
                                double currmin = irng.ControlMin;

                                if (currval > currmax || currval < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                        }
                        break;
                    // An IR step holds a base current in Value and a swing in Value2. Both edges
                    // of the swing must stay within the current limits.
                    case eCtrlType.IR:
                        {
                            if (!seqData.Report.CurrOption)
                            {
                                double currval = seqData.SchData.SchStepList[i].Control.Value;
                                // Taking the absolute value makes the sign of Value2 irrelevant. A
                                // swing of −0.2 and one of 0.2 produce the same check.
                                double deltacurr = Math.Abs(seqData.SchData.SchStepList[i].Control.Value2);
                                double currmax = seqData.Report.CurrentMax;
                                double currmin = seqData.Report.CurrentMin;

                                // For example, a base of 1.0 with a swing of 0.2 checks 1.2
                                // against the maximum and 0.8 against the minimum. It fails if the
                                // maximum is 1.1 even though the base current itself fits.
                                if (currval + deltacurr > currmax || currval - deltacurr < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                            else
                            {
                                if (ss == null) break;

                                WbcsRngCfg irng = ss.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                if (irng == null) break;

                                double currval = seqData.SchData.SchStepList[i].Control.Value;
                                double deltacurr = Math.Abs(seqData.SchData.SchStepList[i].Control.Value2);
                                double currmax = irng.ControlMax;
                                double currmin = irng.ControlMin;

                                if (currval + deltacurr > currmax || currval - deltacurr < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Resources.MsgOutofRange, Resources.Error);
                                    return false;
                                }
                            }
                        }
                        break;
                }
            }

            // Reached only when every step passed or was skipped. errmsg is still empty at this
            // point.
            return true;
        }
    }
}
