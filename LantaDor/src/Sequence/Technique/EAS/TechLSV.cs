using System;
using System.Collections.Generic;
using System.Linq;
using LantaDor.Sequence.Technique.BAT;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence.Technique.EAS {
    /// <summary>
    /// 기법 : [EAS] - LSV 설정
    /// </summary>
    [Serializable]
    public class TechLSV {

        /// <summary>
        /// Technique: Initial Delay를 사용하는 경우 Initial Criteria  Enable 필수
        /// </summary>
        public InitialDelay InitialDelay { get; set; }

        /// <summary>
        /// Technique: Deposition step
        /// </summary>
        public Deposition Deposition { get; set; }

        /// <summary>
        /// Technique: 주입 후 대기 시간
        /// </summary>
        public TimeSpan QuietTime { get; set; }

        /// <summary>
        /// Technique: 초기 전압
        /// 설비에서 설정하두로 되어 있기 때문에 외부에서 변경할 필요없슴.
        /// 초기 : OC --> 마지막 : RE
        /// </summary>
        public double InitPotential { get; set; }

        /// <summary>
        /// Technique: 초기 전압 기준 - Vref, RE, Saturated, SCE, AgCl, Eoc
        /// 설비에서 설정 하두로 되어 있기 때문에 외부에서 변경할 필요없슴.
        /// </summary>
        public eRefOption InitOption { get; set; }

        /// <summary>
        /// Technique: 종료 전압
        /// </summary>
        public double FinalPotential { get; set; }

        /// <summary>
        /// Technique: 종료 전압 기준 - Vref, RE, Saturated, SCE, AgCl, Eoc
        /// </summary>
        public eRefOption FinalOption { get; set; }

        /// <summary>
        /// Technique: 전위 주사 속도
        /// 
        /// < 단위 : mV/s>
        /// </summary>
        public double ScanRate { get; set; }

        /// <summary>
        /// Technique: 측정 주기
        /// 보내는 시점 : Sample Interval 이상 만큼 방향변경/포텐셜 변화 또는 CutOff 조건 만족 시
        /// 
        /// < 단위 : sec>
        /// </summary>
        public double SamplePeriod { get; set; }

        /// <summary>
        /// Technique: 측정 제한 전류 (절대값 설정)
        /// </summary>
        public double LimitCurrent { get; set; }

        /// <summary>
        /// Technique: 전류 측정 범위
        /// 보내는 시점 : 정전압법, 정전류법, 산화환원펄스법, 정전압 스텝법, GCD, DPV, SWV, NPV, NOCV, POCV, EIS 등
        /// 
        /// -------------------------------------------------------------
        /// |                   | 0  | 1    | 2    | 3     | 4        |
        /// |------------------------------------------------------------
        /// | 사용 장비(I-Range)| auto | 2 mA | 200 µA| 20 µA | 2 µA |
        /// ------------------------------------------------------------
        /// </summary>
        public int IRangeIndex { get; set; }

        /// <summary>
        /// LSV 기본 Tech 생성
        /// </summary>
        public TechLSV() {
            // Defaults give a 100 s (1 min 40 s) delay step. ConvertToSchData also lets that step
            // end early once dV/dt stays under 1E-3 over a 1 s window.
            InitialDelay = new InitialDelay();
            InitialDelay.Enable = true;
            InitialDelay.Duration = new TimeSpan(0, 1, 40);
            InitialDelay.Stability = 1E-3;

            // Deposition is off by default, so its zero potential and zero duration are
            // placeholders until Enable is set.
            Deposition = new Deposition();
            Deposition.Enable = false;
            Deposition.Potential = 0.0;
            Deposition.Option = eRefOption.Eoc;
            Deposition.Duration = new TimeSpan(0, 0, 0);

            QuietTime = new TimeSpan(0, 0, 2);
            InitPotential = 0.0;
            InitOption = eRefOption.Eoc;
            FinalPotential = 0.0;
            FinalOption = eRefOption.Eref;
            ScanRate = 100.0;
            SamplePeriod = 0.001;
            LimitCurrent = 2.0;
            IRangeIndex = 1;  // 1 -> 2mA
        }

        /// <summary>
        /// Edif Schedule Data로 클래스 전환
        /// </summary>
        /// <param name="techLsv"></param>
        /// <returns></returns>
        public static SchData ConvertToSchData(TechLSV techLsv) {
            // Steps are built in a fixed order: optional delay, optional deposition, a quiet hold
            // at InitPotential, then the scan. Names come from iNum ("1STEP", "2STEP", ...), so
            // they shift with the optional steps. With both optional steps on, the scan is
            // "4STEP"; with neither, it is "2STEP". A null techLsv, InitialDelay or Deposition
            // throws NullReferenceException.
            SchData schData = new SchData();
            schData.Mode = eSchMode.Potentiostat;
            schData.SchStepList = new List<SchStep>();

            SchStep schStep; 
            CutOffConds cutOffConds;
            int iNum = 1;

            // Initiail delay
            if (techLsv.InitialDelay.Enable) {
                schStep = new SchStep(string.Format("{0}STEP", iNum));
                schStep.Control.Type = eCtrlType.CNDR;           // Galvanostat (CNDR)   Control Current = 0 (uA),
                cutOffConds = new CutOffConds();    // Step Time < 100 (sec) : wait                     
                cutOffConds.And2 = false;
                cutOffConds.TurnStep = "Next Step";
                cutOffConds.CutOff1.Type = eCutoffType.StepTime;
                cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
                cutOffConds.CutOff1.TimeValue = techLsv.InitialDelay.Duration;
                schStep.CutOffCondsList.Add(cutOffConds);

                // The sign flip writes back into the caller's InitialDelay, so converting changes
                // the input object. A Stability of zero adds no dVdt cutoff, and the delay then
                // ends on Duration alone.
                if (techLsv.InitialDelay.Stability < 0.0)
                    techLsv.InitialDelay.Stability *= -1.0;
                if (techLsv.InitialDelay.Stability > 0.0) {
                    // END: end of step if dVdt is less than 0.000300 V/s for 1.000 sec, cutoff time 100 sec
                    cutOffConds = new CutOffConds();
                    cutOffConds.And2 = false;
                    cutOffConds.TurnStep = "Next Step";        // Step / Event 수행 / 종료 / 반복 / pause( __ Keyword 포함 )
                    cutOffConds.CutOff1.Type = eCutoffType.dVdt;
                    cutOffConds.CutOff1.Condition = eCondition.LessThan;    // <
                    cutOffConds.CutOff1.Value = techLsv.InitialDelay.Stability;
                    cutOffConds.CutOff1.DeltaT = new TimeSpan(0, 0, 1);
                    schStep.CutOffCondsList.Add(cutOffConds);
                }
                schData.SchStepList.Add(schStep);
                iNum++;
            }

            // Deposition uses the same current range as the scan. Its duration cutoff sends the
            // schedule on to the quiet hold.
            if (techLsv.Deposition.Enable) {
                // Set Deposition
                schStep = new SchStep(string.Format("{0}STEP", iNum));
                schStep.Control.Type = eCtrlType.CNDV;        // Potentiostat (CNDV)
                schStep.Control.Value = techLsv.Deposition.Potential;
                schStep.Control.Option = techLsv.Deposition.Option;
                schStep.Control.IRange = techLsv.IRangeIndex;
                // Step Time < 1 (sec) : wait
                cutOffConds = new CutOffConds();
                cutOffConds.And2 = false;
                cutOffConds.TurnStep = "Next Step";        // Step / Event 수행 / 종료 / 반복 / pause( __ Keyword 포함 )
                cutOffConds.CutOff1.Type = eCutoffType.StepTime;
                cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
                cutOffConds.CutOff1.TimeValue = techLsv.Deposition.Duration;
                schStep.CutOffCondsList.Add(cutOffConds);
                schData.SchStepList.Add(schStep);
 
                iNum += 1;
            }

            // VSTEP : -0.5 [V] (OC) / -0.5 (OC) / 0.5 (OC), dE/dt = 0.005 (V/s), SI = 0.005 (s), IA = 100 (mA), Range = 2mA
            schStep = new SchStep(string.Format("{0}STEP", iNum));
            // This step holds the scan's start potential and reference option for QuietTime before
            // the scan step begins.
            schStep.Control.Type = eCtrlType.CNDV;
            schStep.Control.Value = techLsv.InitPotential;
            schStep.Control.Option = techLsv.InitOption;
            schStep.Control.IRange = techLsv.IRangeIndex;
            // Step Time < 2 (sec) : wait                         
            cutOffConds = new CutOffConds(); 
            cutOffConds.And2 = false;
            cutOffConds.TurnStep = "Next Step";        
            cutOffConds.CutOff1.Type = eCutoffType.StepTime;
            cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
            cutOffConds.CutOff1.TimeValue = techLsv.QuietTime;  
            schStep.CutOffCondsList.Add(cutOffConds);
            schData.SchStepList.Add(schStep);
          
            iNum += 1;

            // VSCAN : -0.5 [V] (OC) / -0.5 (OC) / 0.5 (OC), dE/dt = 0.005 (V/s), SI = 0.005 (s), IA = 100 (mA), Range = 2mA
            schStep = new SchStep(string.Format("{0}STEP", iNum));
            schStep.Control.Type = eCtrlType.VSCAN;
            // Value and Value2 both carry the start potential and Value3 the end potential. With
            // Segment = 1 this is a single sweep from start to end.
            schStep.Control.Value = techLsv.InitPotential;
            schStep.Control.Value2 = techLsv.InitPotential;
            schStep.Control.Value3 = techLsv.FinalPotential;
            schStep.Control.Option = techLsv.InitOption;
            schStep.Control.Option2 = techLsv.InitOption;
            // Option3 takes the enum as a byte, so the eRefOption value must fit in 0 to 255 to
            // arrive unchanged.
            schStep.Control.Option3 = (Byte)techLsv.FinalOption;
            // Only the magnitude of ScanRate is sent here; its sign is dropped.
            schStep.Control.ScanValue = Math.Abs(techLsv.ScanRate);   // <Unit : (mV/Sec)>
            schStep.Control.Segment = 1;
            schStep.Control.IRange = techLsv.IRangeIndex;

            // VSTEP의 마지막 전위가 형성될때까지 CutOff
            cutOffConds = new CutOffConds(true);
            cutOffConds.And2 = false;
            // Both scan cutoffs use "End", so reaching the final potential or passing LimitCurrent
            // finishes the whole schedule.
            cutOffConds.TurnStep = "End";
            cutOffConds.CutOff1.Type = eCutoffType.StepEnd;
            schStep.CutOffCondsList.Add(cutOffConds);

            cutOffConds = new CutOffConds();
            cutOffConds.And2 = false;
            cutOffConds.TurnStep = "End";
            cutOffConds.CutOff1.Type = eCutoffType.Current;
            cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
            cutOffConds.CutOff1.Value = techLsv.LimitCurrent;
            schStep.CutOffCondsList.Add(cutOffConds);

            // 측정 데이타 보낼 시점: Sample Interval 이상 만큼 방향변경/포텐셜 변화 또는 CutOff 조건 만족 시
            // Unit : uA, mV, msec
            schStep.SampCondList[0].Enable = true;
            schStep.SampCondList[0].Condition = eCondition.MoreThan;
            schStep.SampCondList[0].Type = eSampType.Time;
            // The interval is SamplePeriod divided by the scan rate in V/s (|ScanRate| / 1000),
            // times 1E7 ticks per second. With the defaults: 0.001 / (100 / 1000) = 0.01 s =
            // 100000 ticks = 10 ms. This assumes a nonzero ScanRate.
            schStep.SampCondList[0].TimeValue = new TimeSpan((Int64)(techLsv.SamplePeriod / (Math.Abs(techLsv.ScanRate) / 1000d) * 1E7));
            // 측정 데이터의 전류값에 대해..
            schStep.SampCondList[1].Enable = false;

            // 기준 전위에 대해..
            schStep.SampCondList[2].Enable = false;

            // OCV 전위에 대해..
            schStep.SampCondList[3].Enable = false;

            // time from start of Scan
            schStep.SampCondList[4].Enable = false;

            schData.SchStepList.Add(schStep);

            return schData;
        }   
    }
}
