/*
 * Stores a list of sequence-programming entries to a binary workspace file and reads it back, and
 * checks each step's set values against current and voltage limits. Save writes the given
 * SeqDataSet with BinaryFormatter after stamping it with the current version string. Open reads
 * the stream through a custom binder as a SeqDataSet1, resets report defaults on every entry when
 * the stored version differs, then copies its range object and entry list into a new SeqDataSet.
 * CheckSeqData walks one entry's schedule steps in order and stops at the first step whose values
 * fall outside the chosen limits, returning its message through errmsg.
 */
using CommonLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using WbcsData;

namespace LantaDor.Sequence.Schedule
{
    /// <summary>
    /// Serializable container that Open deserializes from a workspace file. BinaryFormatter writes
    /// and reads its public properties' backing fields, so renaming or retyping a property changes
    /// which stored data can be read back. The private _version constant is the reference that Save
    /// stamps and Open compares against.
    /// </summary>
    [Serializable]
    public class SeqDataSet1
    {
        //버전을 관리하여 load 된 data 와 version 이 다른 경우, 변경된 항목에 대하여 일괄 적용 => 모든 참조 data 에 영향을 미침!!!!!!
        //target 과 data load 시 참조되는 value range, report range 를 비교하여 예기치 않은 value 가 입력되지 않는지 확인!
        //version 상위 항목 추가 시 반드시 outofrange 일괄 적용 사항 추가! 하위 항목인 경우, name/descript 등으로 data type 을 구분하여 적용(name 을 fix 하는 것으로 해결)
        private const string _version = "3.1.0.0";

        public string Version { get; set; } //version 번호
        public String FileName { get; set; }    //loaded filename
        /// <summary>
        /// Held as a plain object and never inspected here. Open passes it unchanged to the new
        /// SeqDataSet constructor, so it keeps whatever type was deserialized from the stream.
        /// </summary>
        public object RangeItemSet { get; set; }   //Range 정보 사본
        /// <summary>
        /// Holds DateTime ticks. A value of zero is treated by ToString as "never updated" and
        /// shows as an empty timestamp, so it must stay zero until a real update time is assigned.
        /// </summary>
        public long UpdateDateTimeTick { get; set; }   //workspace 저장 시 update
        /// <summary>
        /// Every entry in this list receives the report-default reset in Open when the versions
        /// differ, and Open copies the list itself, not its entries, into the returned SeqDataSet.
        /// </summary>
        public List<SeqData> SeqDataList { get; set; }   //sequence programming 항목

        /// <summary>
        /// Leaves Version, FileName and RangeItemSet null and gives an empty list, so SeqDataList
        /// is never null for an object built here.
        /// </summary>
        public SeqDataSet1()
        {
            SeqDataList = new List<SeqData>();
        }

        /// <summary>
        /// Stamps the current version, so an object built here and later compared in Open matches
        /// _version and skips the default reset.
        /// </summary>
        public SeqDataSet1(string filename, object rngItemSet)
        {
            Version = _version;
            FileName = filename;
            RangeItemSet = rngItemSet;
            SeqDataList = new List<SeqData>();
        }

        /// <summary>
        /// Returns true only after the stream has been written and closed. Any exception, including
        /// a null seqdataset, a path that cannot be opened or a serialization failure, is swallowed
        /// and reported only as false, so callers get no detail about the cause.
        /// </summary>
        public static bool Save(string filename, SeqDataSet seqdataset) //workspace 저장 (self)
        {
            FileStream fs = null;
            try
            {
                // The version is written into the caller's object before the file is opened, so
                // the object keeps the new version even when the save then fails and false is
                // returned.
                if (seqdataset.Version != _version)
                {
                    seqdataset.Version = _version;  //workspace 저장 시에도 버전 업데이트.
                }               

                // FileMode.Create truncates an existing file before anything is written;
                // FileShare.Read lets other readers open the file while it is being written.
                fs = File.Open(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                BinaryFormatter b = new BinaryFormatter();
                b.Serialize(fs, seqdataset);
                // On success the stream is closed here; the catch block closes it on the failure
                // path, so the handle is released either way.
                fs.Close();
            }
            catch (Exception)
            {
                if (fs != null)
                {
                    fs.Close();
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null in two distinct cases, a missing file and any failure while reading or
        /// converting, so a caller cannot tell them apart. On success the result is a fresh
        /// SeqDataSet built from the stored range object and entries, not the deserialized object
        /// itself.
        /// </summary>
        public static SeqDataSet Open(string filename) //workspace 파일 읽음
        {
            SeqDataSet1 seqDataSet_open = null;
            SeqDataSet seqDataSet = null;
            FileStream fs = null;
            try
            {
                // Checked up front so a missing file returns null without going through the
                // exception path.
                if (File.Exists(filename) == false)
                {
                    return null;
                }

                fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                BinaryFormatter b = new BinaryFormatter();
                // The binder is consulted for each type name read from the stream and can map it
                // to a different type, which is what lets the root object arrive as SeqDataSet1.
                b.Binder = new LantaDor.Data.PreMergeToMergedDeserializationBinder();
                // If the root object in the stream is not a SeqDataSet1 the cast throws
                // InvalidCastException, which the catch turns into a null return.
                seqDataSet_open = (SeqDataSet1)b.Deserialize(fs);

                if (seqDataSet_open.Version == null) //버전 정보 불러오기 실패
                {
                    seqDataSet_open.Version = "1.0.0.0"; //최저의 경우 값을 입력
                }
            
                if (seqDataSet_open.Version != _version)    //로드된 버전과 현재 버전이 서로 다른 경우 차이를 반영한다.
                {
                    // Overwrites the enable flags, alpha values and standby voltage limits on
                    // every entry with fixed values, discarding what was stored for them. An entry
                    // whose Report is null makes this throw, and the whole Open then returns null.
                    foreach (SeqData seqData in seqDataSet_open.SeqDataList)
                    {
                        seqData.Report.CurrEnable = true;
                        seqData.Report.VoltEnable = true;
                        seqData.Report.TempEnable = true;
                        seqData.Report.AuxVEnable = true;
                        seqData.Report.CurrAlpha = 0.05;
                        seqData.Report.VoltAlpha = 0.05;
                        seqData.Report.TempAlpha = 0.05;
                        seqData.Report.AuxVAlpha = 0.05;
                        seqData.Report.StbyVMax = 5;
                        seqData.Report.StbyVMin = 0.01;
                    }
                }

                // Closed before the result is built; if a later step throws, the catch calls Close
                // again on the already closed stream.
                fs.Close();

                // Uses the filename passed to Open, not the FileName stored in the file, so the
                // result reflects where the file was read from now. UpdateDateTimeTick is not
                // carried over by this code.
                seqDataSet = new SeqDataSet(filename, seqDataSet_open.RangeItemSet);

                // ToList makes a new list holding the same SeqData objects, so the returned set
                // and the deserialized object share entries but not the list. A null stored list
                // throws here and leads to a null return.
                seqDataSet.SeqDataList = seqDataSet_open.SeqDataList.ToList();
            }
            catch (Exception)
            {
                if (fs != null)
                {
                    fs.Close();
                }

                return null;
            }
            return seqDataSet;
        }

        /// <summary>
        /// Produces "name - [timestamp]" using only the file name without its folder. For example
        /// FileName "C:\\work\\cycle.seq" with zero ticks gives "cycle.seq - []". The "/" in the
        /// format pattern is the culture's date separator, so the shown separator follows the
        /// current culture.
        /// </summary>
        public override string ToString() //스케쥴파일 리스트 useebx text 반환 및 갱신
        {
            string fn = Path.GetFileName(FileName);
            // Zero ticks give an empty timestamp instead of the DateTime minimum value, so an
            // unsaved set shows empty brackets.
            string datetime = (UpdateDateTimeTick == 0 ? "" : (new DateTime(UpdateDateTimeTick).ToString("yyyy/MM/dd HH:mm:ss")));

            return string.Format("{0} - [{1}]", fn, datetime);
        }

        /// <summary>
        /// Validates one entry's schedule for the given channel and returns false with a localized
        /// message at the first failing step, or true when all steps pass. Current checks use the
        /// entry's own CurrentMax and CurrentMin when CurrOption is false, or the channel's first
        /// enabled current range when it is true; voltage checks use VoltageMax and VoltageMin when
        /// VoltOption is false, or the channel's first voltage range when it is true. All bounds
        /// are inclusive: a value equal to a limit passes.
        /// </summary>
        public static bool CheckSeqData(int channel, SeqData seqData, int langidx, out string errmsg) //sequence info 를 체크한다. StepTypeInfoEx.cs 참조 
        {
            // Sets the culture on the static resources class, so this changes the language of
            // every later resource lookup in the process, not only the messages built in this
            // call.
            Properties.Resources.Culture = CoCulture.GetCultureInfo(langidx);
            errmsg = string.Empty;

            WbcsSlotCfg wbcsSlot_option = null; //channel option 확인용(range 참조)
            // A channel with no slot configuration leaves wbcsSlot_option null. Every branch that
            // uses the channel's ranges then skips its range test, so in range mode such a step
            // passes unchecked.
            if (SIStatic.SlotConfigDict.ContainsKey(channel))
            {
                wbcsSlot_option = SIStatic.SlotConfigDict[channel];
            }

            // An entry with no steps fails immediately with the no-step message, before any range
            // lookups.
            if (seqData.SchData.SchStepList.Count == 0)
            {
                errmsg = Properties.Resources.MsgNoStep;
                return false;
            }

            // Steps are checked in list order and the method returns on the first failure, so
            // errmsg always names the earliest offending step and later steps are not examined.
            for (int i = 0; i < seqData.SchData.SchStepList.Count; i++)
            {
                // Control types without a case here fall through the switch with no test and are
                // treated as valid.
                switch (seqData.SchData.SchStepList[i].Control.Type)
                {
                    case eCtrlType.CSTEPI:
                        {
                            double stepiset = seqData.SchData.SchStepList[i].Control.Value;
                            double stepimid = seqData.SchData.SchStepList[i].Control.Value2;
                            double stepifinal = seqData.SchData.SchStepList[i].Control.Value3;
                            // Rating mode: the entry's own current limits apply to all three set
                            // values of this step.
                            if (seqData.Report.CurrOption == false) //Channel option - rating
                            {
                                double currmax = seqData.Report.CurrentMax;
                                double currmin = seqData.Report.CurrentMin;

                                // Inclusive test. With CurrentMax 10 and CurrentMin -10, a set
                                // value of 10 passes and 10.001 fails.
                                if (stepiset > currmax || stepiset < currmin)
                                {
                                    // Only indexes 0 and 2 appear in the format, so the text reads
                                    // "[step name] Error! : out-of-range message" using the
                                    // localized resources.
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                    return false;
                                }
                                if (stepimid > currmax || stepimid < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                    return false;
                                }
                                if (stepifinal > currmax || stepifinal < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                    return false;
                                }
                            }
                            else //Channle option - range
                            {
                                if (wbcsSlot_option != null) //current range 설정값 참조
                                {
                                    // Takes the first range with Enable set, in array order. When
                                    // no range is enabled wbcsRng is null and this step's current
                                    // values are not range-checked at all.
                                    WbcsRngCfg wbcsRng = wbcsSlot_option.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                    if (wbcsRng != null) 
                                    {
                                        double currmax = wbcsRng.ControlMax;
                                        double currmin = wbcsRng.ControlMin;

                                        if (stepiset > currmax || stepiset < currmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                        if (stepimid > currmax || stepimid < currmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                        if (stepifinal > currmax || stepifinal < currmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                    }
                                }
                            }

                            // Runs after the range tests in both modes, so a step already in range
                            // still fails when its initial, middle and final values are all equal.
                            // For example 1, 1, 1 fails here, while 1, 1, 2 passes.
                            if (stepiset == stepimid && stepimid == stepifinal)
                            {
                                // The format string has no {1}, so the out-of-range text is not
                                // shown; the message is the step name, the error word and this
                                // fixed sentence.
                                errmsg = string.Format("[{0}] {2}! : Init, mid., final are same value.", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                return false;
                            }
                            break;
                        }
                    case eCtrlType.CSTEPV:
                        {
                            double stepvset = seqData.SchData.SchStepList[i].Control.Value;
                            double stepvmid = seqData.SchData.SchStepList[i].Control.Value2;
                            double stepvfinal = seqData.SchData.SchStepList[i].Control.Value3;
                            // The three options decide which of the three voltage values are
                            // range-checked below; Option3 is cast so it can be compared directly
                            // with Option2.
                            eRefOption stepvOpt12 = seqData.SchData.SchStepList[i].Control.Option;
                            eRefOption stepvOptmid = seqData.SchData.SchStepList[i].Control.Option2;
                            eRefOption stepvOptfinal = (eRefOption)seqData.SchData.SchStepList[i].Control.Option3;
                            
                            // Checked before any range test and compares both value and option. A
                            // middle of 4.2 and final of 4.2 with the same option fails; the same
                            // numbers with different options pass this test.
                            if (stepvmid == stepvfinal && stepvOptmid == stepvOptfinal)
                            {
                                errmsg = string.Format("[{0}] {2}! : Mid and Final. value must not same.", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                return false;
                            }

                            if (seqData.Report.VoltOption == false) //voltage rating
                            {
                                double voltmax = seqData.Report.VoltageMax;
                                double voltmin = seqData.Report.VoltageMin;

                                // A value is range-checked only when its option is
                                // eRefOption.Value; values with any other option skip the voltage
                                // bounds entirely.
                                if (stepvOpt12 == eRefOption.Value)
                                {
                                    if (stepvset > voltmax || stepvset < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                        return false;
                                    }
                                }
                                if (stepvOptmid == eRefOption.Value)
                                {
                                    if (stepvmid > voltmax || stepvmid < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                        return false;
                                    }
                                }
                                if (stepvOptfinal == eRefOption.Value) 
                                {
                                    if ((stepvfinal > voltmax || stepvfinal < voltmin))
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                        return false;
                                    }
                                }
                            }
                            else //volatge range 에 따라 변경
                            {
                                if (wbcsSlot_option != null)
                                {
                                    // Voltage range mode always uses the first entry of
                                    // VRangeArray and ignores any Enable flag, unlike the current
                                    // checks, which pick the first enabled current range.
                                    double voltmax = wbcsSlot_option.VRangeArray[0].ControlMax;
                                    double voltmin = wbcsSlot_option.VRangeArray[0].ControlMin;

                                    if (stepvOpt12 == eRefOption.Value)
                                    {
                                        if (stepvset > voltmax || stepvset < voltmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                    }
                                    if (stepvOptmid == eRefOption.Value)
                                    {
                                        if (stepvmid > voltmax || stepvmid < voltmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                    }
                                    if (stepvOptfinal == eRefOption.Value)
                                    {
                                        if ((stepvfinal > voltmax || stepvfinal < voltmin))
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                    }
                                }
                            }

                            // Compares values only, ignoring options. Since equal middle and final
                            // values with equal options already failed above, this test can only
                            // trigger when all three values match but the middle and final options
                            // differ.
                            if (stepvset == stepvmid && stepvmid == stepvfinal)
                            {
                                errmsg = string.Format("[{0}] {2}! : Init, mid., final are same value.", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                return false;
                            }

                            break;
                        }
                    // Follows the same option-gated checks as CSTEPV, including the middle and
                    // final equality test, but has no test for all three values being equal.
                    case eCtrlType.VSCAN:
                        {
                            double vscanset = seqData.SchData.SchStepList[i].Control.Value;
                            double vscanmid = seqData.SchData.SchStepList[i].Control.Value2;
                            double vscanfinal = seqData.SchData.SchStepList[i].Control.Value3;
                            eRefOption vcanOpt12 = seqData.SchData.SchStepList[i].Control.Option;
                            eRefOption vcanOptmid = seqData.SchData.SchStepList[i].Control.Option2;
                            eRefOption vcanOptfinal = (eRefOption)seqData.SchData.SchStepList[i].Control.Option3;
                            
                            // Same rule as for CSTEPV: identical middle and final values with
                            // identical options fail before any range test.
                            if (vscanmid == vscanfinal && vcanOptmid == vcanOptfinal)
                            {
                                errmsg = string.Format("[{0}] {2}! : Mid and Final. value must not same.", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                return false;
                            }

                            if (seqData.Report.VoltOption == false) //voltage rating
                            {
                                double voltmax = seqData.Report.VoltageMax;
                                double voltmin = seqData.Report.VoltageMin;

                                // Only values whose option is eRefOption.Value are compared with
                                // the voltage limits.
                                if (vcanOpt12 == eRefOption.Value)
                                {
                                    if (vscanset > voltmax || vscanset < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                        return false;
                                    }
                                }
                                if (vcanOptmid == eRefOption.Value)
                                {
                                    if (vscanmid > voltmax || vscanmid < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                        return false;
                                    }
                                }
                                if (vcanOptfinal == eRefOption.Value)
                                {
                                    if ((vscanfinal > voltmax || vscanfinal < voltmin))
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                        return false;
                                    }
                                }
                            }
                            else //volatge range 에 따라 변경
                            {
                                if (wbcsSlot_option != null)
                                {
                                    // As with the other voltage steps, range mode reads the first
                                    // VRangeArray entry regardless of its Enable flag.
                                    double voltmax = wbcsSlot_option.VRangeArray[0].ControlMax;
                                    double voltmin = wbcsSlot_option.VRangeArray[0].ControlMin;

                                    if (vcanOpt12 == eRefOption.Value)
                                    {
                                        if (vscanset > voltmax || vscanset < voltmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                    }
                                    if (vcanOptmid == eRefOption.Value) 
                                    {
                                        if (vscanmid > voltmax || vscanmid < voltmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                    }
                                    if (vcanOptfinal == eRefOption.Value) 
                                    {
                                        if ((vscanfinal > voltmax || vscanfinal < voltmin))
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    // Only the single set value is tested; Value2 and Value3 are ignored for this
                    // type.
                    case eCtrlType.Current:
                        {
                            if (seqData.Report.CurrOption == false)
                            {
                                double current = seqData.SchData.SchStepList[i].Control.Value;

                                double currmax = seqData.Report.CurrentMax;
                                double currmin = seqData.Report.CurrentMin;

                                // Example: CurrentMax 5 and CurrentMin -5 reject a set value of
                                // 5.5 and accept -5.
                                if (current > currmax || current < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                    return false;
                                }
                            }
                            else //current range selection
                            {
                                if (wbcsSlot_option != null)
                                {
                                    // With no enabled current range the test is skipped and the
                                    // step passes.
                                    WbcsRngCfg wbcsRng = wbcsSlot_option.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();

                                    if (wbcsRng != null)
                                    {
                                        double current = seqData.SchData.SchStepList[i].Control.Value;
                                        double currmax = wbcsRng.ControlMax;
                                        double currmin = wbcsRng.ControlMin;

                                        if (current > currmax || current < currmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    // Tests only the single set value, with no option check, against the voltage
                    // limits of the active mode.
                    case eCtrlType.Voltage:
                        {
                            if (seqData.Report.VoltOption == false)
                            {
                                double voltage = seqData.SchData.SchStepList[i].Control.Value;

                                double voltmax = seqData.Report.VoltageMax;
                                double voltmin = seqData.Report.VoltageMin;

                                if (voltage > voltmax || voltage < voltmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                    return false;
                                }
                            }
                            else //voltage range selection
                            {
                                if (wbcsSlot_option != null)
                                {
                                    double voltage = seqData.SchData.SchStepList[i].Control.Value;
                                    // Uses the first voltage range entry whether or not it is
                                    // enabled.
                                    double voltmax = wbcsSlot_option.VRangeArray[0].ControlMax;
                                    double voltmin = wbcsSlot_option.VRangeArray[0].ControlMin;

                                    if (voltage > voltmax || voltage < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                        return false;
                                    }
                                }
                            }
                            break;
                        }
                    // The stored value is a C-rate and is converted to amps by multiplying with
                    // CellCapacity before comparison. For example 0.5 × 2.0 gives 1.0, which
                    // passes with CurrentMax 1.0 because the bound is inclusive.
                    case eCtrlType.C_Rate:
                        {
                            if (seqData.Report.CurrOption == false)
                            {
                                double c_rate = seqData.SchData.SchStepList[i].Control.Value * seqData.Report.CellCapacity;
                                double currmax = seqData.Report.CurrentMax;
                                double currmin = seqData.Report.CurrentMin;

                                if (c_rate > currmax || c_rate < currmin)
                                {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                        return false;
                                }
                            }
                            else //current range selctino
                            {
                                if (wbcsSlot_option != null)
                                {
                                    WbcsRngCfg wbcsRng = wbcsSlot_option.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                    if (wbcsRng != null)
                                    {
                                        // The same conversion is applied in range mode, so both
                                        // modes compare amps against amps.
                                        double c_rate = seqData.SchData.SchStepList[i].Control.Value * seqData.Report.CellCapacity;
                                        double currmax = wbcsRng.ControlMax;
                                        double currmin = wbcsRng.ControlMin;

                                        if (c_rate > currmax || c_rate < currmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                    }
                                }
                            
                            }
                            break;
                        }
                    // Checks the single set value against the voltage limits regardless of the
                    // step's option, unlike CNDV, which gates on the option.
                    case eCtrlType.LastVSCAN:
                        {
                            if (seqData.Report.VoltOption == false)
                            {
                                double voltage = seqData.SchData.SchStepList[i].Control.Value;

                                double voltmax = seqData.Report.VoltageMax;
                                double voltmin = seqData.Report.VoltageMin;

                                if (voltage > voltmax || voltage < voltmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                    return false;
                                }
                            }
                            else //range option에 대하여 설정값 체크
                            {
                                if (wbcsSlot_option != null)
                                {
                                    double voltage = seqData.SchData.SchStepList[i].Control.Value;
                                    double voltmax = wbcsSlot_option.VRangeArray[0].ControlMax;
                                    double voltmin = wbcsSlot_option.VRangeArray[0].ControlMin;

                                    if (voltage > voltmax || voltage < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                        return false;
                                    }
                                }
                            }
                            break;
                        }
                    // The condition voltage is range-checked only when its option is
                    // eRefOption.Value; with any other option the step passes in both modes.
                    case eCtrlType.CNDV:
                        {
                            if (seqData.Report.VoltOption == false)
                            {
                                double condv = seqData.SchData.SchStepList[i].Control.Value;
                                double voltmax = seqData.Report.VoltageMax;
                                double voltmin = seqData.Report.VoltageMin;

                                if (seqData.SchData.SchStepList[i].Control.Option == eRefOption.Value)
                                {
                                    if (condv > voltmax || condv < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                        return false;
                                    }
                                }
                            }
                            else //range option 에 따라서 range 값 확인
                            {
                                if (wbcsSlot_option != null)
                                {
                                    double condv = seqData.SchData.SchStepList[i].Control.Value;
                                    double voltmax = wbcsSlot_option.VRangeArray[0].ControlMax;
                                    double voltmin = wbcsSlot_option.VRangeArray[0].ControlMin;

                                    if (seqData.SchData.SchStepList[i].Control.Option == eRefOption.Value)
                                    {
                                        if (condv > voltmax || condv < voltmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    // The condition current is tested only when its option is Amps or C_Rate; any
                    // other option leaves the step unchecked.
                    case eCtrlType.CNDI:
                        {
                            if (seqData.Report.CurrOption == false)
                            {
                                double condi = seqData.SchData.SchStepList[i].Control.Value;
                                double currmax = seqData.Report.CurrentMax;
                                double currmin = seqData.Report.CurrentMin;
                                eRefOption option = seqData.SchData.SchStepList[i].Control.Option; //CCCV에서의 CNDI 경우, CNDI option + 값 설정에 대한 처리 필요
                                // Example: option C_Rate, value 0.2, CellCapacity 3.0 gives 0.6 A,
                                // which is then compared with the current limits; option Amps
                                // compares 0.2 directly.
                                if (option == eRefOption.Amps || option == eRefOption.C_Rate)
                                {
                                    if (option == eRefOption.C_Rate) //C_Rate로 설정된 경우(설정은 C-rate, 실제 설정 전류는 A)
                                    {
                                        condi = condi * seqData.Report.CellCapacity;
                                    }
                                    if (condi > currmax || condi < currmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                        return false;
                                    }
                                }
                            }
                            else 
                            {                               
                                if (wbcsSlot_option != null)
                                {                                    
                                    // In range mode the same option rules apply, but the limits
                                    // come from the first enabled current range, and nothing is
                                    // checked when none is enabled.
                                    WbcsRngCfg wbcsRng = wbcsSlot_option.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                    if (wbcsRng != null)
                                    {
                                        double condi = seqData.SchData.SchStepList[i].Control.Value;
                                        double currmax = wbcsRng.ControlMax;
                                        double currmin = wbcsRng.ControlMin;
                                        eRefOption option = seqData.SchData.SchStepList[i].Control.Option; //CCCV에서의 CNDI 경우, CNDI option + 값 설정에 대한 처리 필요
                                        if (option == eRefOption.Amps || option == eRefOption.C_Rate)
                                        {
                                            if (option == eRefOption.C_Rate) //C_Rate로 설정된 경우(설정은 C-rate, 실제 설정 전류는 A)
                                            {
                                                condi = condi * seqData.Report.CellCapacity;
                                            }
                                            if (condi > currmax || condi < currmin)
                                            {
                                                errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                                return false;
                                            }
                                        }
                                    }
                                }
                            }

                          
                            break;
                        }
                    // Like CSTEPI: all three values must lie within the current limits, and equal
                    // initial, middle and final values fail afterwards in both modes.
                    case eCtrlType.ISCAN:
                        {
                            double istep = seqData.SchData.SchStepList[i].Control.Value;
                            double istepmid = seqData.SchData.SchStepList[i].Control.Value2;
                            double istepfinal = seqData.SchData.SchStepList[i].Control.Value3;

                            if (seqData.Report.CurrOption == false)
                            {
                                double currmax = seqData.Report.CurrentMax;
                                double currmin = seqData.Report.CurrentMin;

                                if (istep > currmax || istep < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                    return false;
                                }
                                if (istepmid > currmax || istepmid < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                    return false;
                                }
                                if (istepfinal > currmax || istepfinal < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                    return false;
                                }
                            }
                            else
                            {
                                if (wbcsSlot_option != null)
                                {
                                    // With no enabled current range all three range tests are
                                    // skipped, but the all-equal test below still runs.
                                    WbcsRngCfg wbcsRng = wbcsSlot_option.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                    if (wbcsRng != null)
                                    {
                                        double currmax = wbcsRng.ControlMax;
                                        double currmin = wbcsRng.ControlMin;

                                        if (istep > currmax || istep < currmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                        if (istepmid > currmax || istepmid < currmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                        if (istepfinal > currmax || istepfinal < currmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                    }
                                }
                            }

                            // Example: 0.5, 0.5, 0.5 fails even though each value is within range;
                            // 0.5, 0.5, 0.6 passes.
                            if (istep == istepmid && istepmid == istepfinal)
                            {
                                errmsg = string.Format("[{0}] {2}! : Init, mid., final are same value.", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                return false;
                            }
                            break;
                        }
                    // Value is the constant-current part and Value2 the constant-voltage part. The
                    // current is tested only when the option is Amps or C_Rate, while the voltage
                    // is always tested against the voltage limits.
                    case eCtrlType.CCCV:
                        {
                            double CCCV_I = seqData.SchData.SchStepList[i].Control.Value;
                            double CCCV_V = seqData.SchData.SchStepList[i].Control.Value2;
                            eRefOption CCCV_option = seqData.SchData.SchStepList[i].Control.Option; //CCCV에서의 CNDI 경우, CNDI option + 값 설정에 대한 처리 필요
                            if (CCCV_option == eRefOption.Amps || CCCV_option == eRefOption.C_Rate)
                            {
                                if (CCCV_option == eRefOption.C_Rate) //C_Rate로 설정된 경우(설정은 C-rate, 실제 설정 전류는 A)
                                {
                                    // The conversion happens before the mode is chosen, so both
                                    // rating and range checks see amps. For example 1.0 C with
                                    // CellCapacity 2.5 is compared as 2.5 A.
                                    CCCV_I = CCCV_I * seqData.Report.CellCapacity;
                                }
                                if (seqData.Report.CurrOption == false)
                                {
                                    double currmax = seqData.Report.CurrentMax;
                                    double currmin = seqData.Report.CurrentMin;

                                    if (CCCV_I > currmax || CCCV_I < currmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                        return false;
                                    }
                                }
                                else
                                {
                                    if (wbcsSlot_option != null)
                                    {
                                        WbcsRngCfg wbcsRng = wbcsSlot_option.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                        if (wbcsRng != null)
                                        {
                                            double currmax = wbcsRng.ControlMax;
                                            double currmin = wbcsRng.ControlMin;

                                            if (CCCV_I > currmax || CCCV_I < currmin)
                                            {
                                                errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                                return false;
                                            }
                                        }
                                    }
                                }                                
                            }

                            
                            // Runs whatever the current option was, so a step whose current was
                            // skipped can still fail on its voltage.
                            if (seqData.Report.VoltOption == false)
                            {
                                double voltmax = seqData.Report.VoltageMax;
                                double voltmin = seqData.Report.VoltageMin;

                                if (CCCV_V > voltmax || CCCV_V < voltmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                    return false;
                                }
                            }
                            else
                            {
                                if (wbcsSlot_option != null)
                                {
                                    // Range mode again takes the first voltage range entry without
                                    // looking at its Enable flag.
                                    double voltmax = wbcsSlot_option.VRangeArray[0].ControlMax;
                                    double voltmin = wbcsSlot_option.VRangeArray[0].ControlMin;

                                    if (CCCV_V > voltmax || CCCV_V < voltmin)
                                    {
                                        errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                        return false;
                                    }
                                }
                            }
                            break;
                        }
                    // The stored value is multiplied by ElectrodeArea to get a current. For
                    // example 2.0 × 1.5 gives 3.0, which fails with CurrentMax 2.5.
                    case eCtrlType.I_Density:
                        {
                            if (seqData.Report.CurrOption == false)
                            {
                                double condi = seqData.SchData.SchStepList[i].Control.Value * seqData.Report.ElectrodeArea;
                                double currmax = seqData.Report.CurrentMax;
                                double currmin = seqData.Report.CurrentMin;

                                if (condi > currmax || condi < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                    return false;
                                }
                            }
                            else
                            {
                                if (wbcsSlot_option != null)
                                {
                                    WbcsRngCfg wbcsRng = wbcsSlot_option.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                    if (wbcsRng != null)
                                    {
                                        // Range mode applies the same multiplication, then
                                        // compares with the first enabled current range; with none
                                        // enabled the step passes.
                                        double condi = seqData.SchData.SchStepList[i].Control.Value * seqData.Report.ElectrodeArea;
                                        double currmax = wbcsRng.ControlMax;
                                        double currmin = wbcsRng.ControlMin;

                                        if (condi > currmax || condi < currmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                    }
                                }                               
                            }
                            break;
                        }
                    // The stored value is multiplied by CellWeight to get a current. For example
                    // 0.1 × 20 gives 2.0, which is then compared with the limits.
                    case eCtrlType.Specific_I:
                        {
                            if (seqData.Report.CurrOption == false)
                            {
                                double condi = seqData.SchData.SchStepList[i].Control.Value * seqData.Report.CellWeight;
                                double currmax = seqData.Report.CurrentMax;
                                double currmin = seqData.Report.CurrentMin;
                             
                                if (condi > currmax || condi < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                    return false;
                                }
                            }
                            else 
                            {                             
                                if (wbcsSlot_option != null)
                                {
                                    WbcsRngCfg wbcsRng = wbcsSlot_option.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                    if (wbcsRng != null)
                                    {
                                        // The same weight conversion is applied before comparing
                                        // with the first enabled current range.
                                        double condi = seqData.SchData.SchStepList[i].Control.Value * seqData.Report.CellWeight;
                                        double currmax = wbcsRng.ControlMax;
                                        double currmin = wbcsRng.ControlMin;

                                        if (condi > currmax || condi < currmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                    }
                                }                               
                            }                            
                            break;
                        }
                    // Value is a centre current and Value2 a gap; the whole band from Value minus
                    // gap to Value plus gap must lie within the current limits.
                    case eCtrlType.IR:
                        {
                            if (seqData.Report.CurrOption == false)
                            {
                                double irValue = seqData.SchData.SchStepList[i].Control.Value;
                                // The absolute value makes a negative gap count the same as a
                                // positive one.
                                double irGap = Math.Abs(seqData.SchData.SchStepList[i].Control.Value2);
                    
                                double currmax = seqData.Report.CurrentMax;
                                double currmin = seqData.Report.CurrentMin;
     
                                // Example: value 1.0 and gap -0.2 give a band of 0.8 to 1.2; it
                                // passes with limits -1.0 to 1.2 and fails if CurrentMax is 1.1.
                                if ( (irValue + irGap) > currmax || (irValue -  irGap) < currmin)
                                {
                                    errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                    return false;
                                }
                            }
                            else //range selection
                            {
                                if (wbcsSlot_option != null)
                                {
                                    WbcsRngCfg wbcsRng = wbcsSlot_option.IRangeArray.Where(x => x.Enable).ToArray().FirstOrDefault();
                                    if (wbcsRng != null)
                                    {
                                        double irValue = seqData.SchData.SchStepList[i].Control.Value;
                                        // Both ends of the band are tested, so a large gap can
                                        // fail even when the centre value itself is within range.
                                        double irGap = Math.Abs(seqData.SchData.SchStepList[i].Control.Value2); //gap 이 value 로 지정된 경우, 음수값으로 들어올 가능성 존재(음수로 들어오는 경우 모두 +화)
                                        double currmax = wbcsRng.ControlMax;
                                        double currmin = wbcsRng.ControlMin;

                                        //el(Init+Gap)>el(Max) or el (Init-Gap)<el(Min) 수식에 대한 처리
                                        if ((irValue + irGap) > currmax || (irValue - irGap) < currmin)
                                        {
                                            errmsg = string.Format("[{0}] {2}! : {1}", seqData.SchData.SchStepList[i].Name, Properties.Resources.MsgOutofRange, Properties.Resources.Error);
                                            return false;
                                        }
                                    }
                                }
                            }
                           
                            break;
                        }
                }
            }

            // Reached only when every step passed or had no test, and errmsg is then the empty
            // string set at the start.
            return true;
        }
    }
}
