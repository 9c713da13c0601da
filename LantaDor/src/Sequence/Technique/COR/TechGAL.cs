using System;
using System.Collections.Generic;
using System.Linq;
using LantaDor.Sequence.Technique.BAT;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence.Technique.COR {
    /// <summary>
    /// 기법 : GAL, Init Low ~ Init High
    /// </summary>
    [Serializable]
    public class TechGAL {

        /// <summary>
        /// Technique: Initial Delay를 사용하는 경우 Initial Criteria Enable 필수
        /// </summary>
        public InitialDelay InitialDelay { get; set; }

        /// <summary>
        /// Technique: 초기 전류
        /// [单位 : A]
        /// </summary>
        public double InitCurrent { get; set; }

        /// <summary>
        /// Technique: 초기 값 지속 시간
        /// [单位 : sec]
        /// </summary>
        public TimeSpan InitDuration { get; set; }

        /// <summary>
        /// Technique: 초기 측정 주기
        /// [单位: sec]
        /// </summary>
        public TimeSpan InitSamplePeriod { get; set; }

        /// <summary>
        /// Technique: 종료 전류
        /// [单位 : A]
        /// </summary>
        public double FinalCurrent { get; set; }

        /// <summary>
        /// Technique: 종료 값 지속 시간
        /// [单位 : sec]
        /// </summary>
        public TimeSpan FinalDuration { get; set; }

        /// <summary>
        /// Technique: 종료 측정 주기
        /// [単位 : msec]
        /// </summary>
        public TimeSpan FinalSamplePeriod { get; set; }

        /// <summary>
        /// Technique: 제한 전압 (절대값 설정)
        /// [单位 : V]
        /// </summary>
        public double LimitPotential { get; set; }

        /// <summary>
        /// Technique: 전류 시측정 범위
        /// </summary>
        public int IRangeIndex { get; set; }

        /// <summary>
        /// GAL 기본 Tech 생성
        /// </summary>
        public TechGAL() {
            // The delay step defaults to 100 s with a dV/dt stability limit of 1E-3.
            InitialDelay = new InitialDelay();
            InitialDelay.Enable = true;
            InitialDelay.Duration = new TimeSpan(0, 1, 40);
            InitialDelay.Stability = 1E-3;

            // Defaults step from 0 A held for 100 ms to -1 A held for 100 ms, sampling every 10
            // ms, with a 10 V limit.
            InitCurrent = 0.0;
            InitDuration = new TimeSpan(0, 0, 0, 0, 100);
            InitSamplePeriod = new TimeSpan(0, 0, 0, 0, 10);
            FinalCurrent = -1.0;
            FinalDuration = new TimeSpan(0, 0, 0, 0, 100);   
            FinalSamplePeriod = new TimeSpan(0, 0, 0, 0, 10);   // msec
            LimitPotential = 10.0;  // 10V
            IRangeIndex = 0;  // range 0 ~ 4 까지 5개 정의
        }

        /// <summary>
        /// Edif Schedule Data로 클래스 전환
        /// </summary>
        /// <param name="techGAL"></param>
        /// <returns></returns>
        public static SchData ConvertToSchData(TechGAL techGAL) {
            // Builds an optional delay, a step at InitCurrent, then a step at FinalCurrent. Each
            // current step ends on its duration or when Voltage exceeds LimitPotential.
            SchData schData = new SchData();
            schData.Mode = eSchMode.Potentiostat;
            schData.SchStepList = new List<SchStep>();

            SchStep schStep; 
            CutOffConds cutOffConds;
            int iNum = 1;

            // Initiail delay
            if (techGAL.InitialDelay.Enable) {
                schStep = new SchStep(string.Format("{0}STEP", iNum));
                schStep.Control.Type = eCtrlType.CNDR;           // Galvanostat (CNDR)   Control Current = 0 (uA),
                cutOffConds = new CutOffConds();    // Step Time < 100 (sec) : wait                     
                cutOffConds.And2 = false;
                cutOffConds.TurnStep = "Next Step";
                cutOffConds.CutOff1.Type = eCutoffType.StepTime;
                cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
                cutOffConds.CutOff1.TimeValue = techGAL.InitialDelay.Duration;
                schStep.CutOffCondsList.Add(cutOffConds);

                // The sign flip changes the caller's InitialDelay in place. A zero Stability
                // leaves only the time cutoff.
                if (techGAL.InitialDelay.Stability < 0.0)
                    techGAL.InitialDelay.Stability *= -1.0;
                if (techGAL.InitialDelay.Stability > 0.0) {
                    // END: end of step if dVdt is less than 0.000300 V/s for 1.000 sec, cutoff time 100 sec
                    cutOffConds = new CutOffConds();
                    cutOffConds.And2 = false;
                    cutOffConds.TurnStep = "Next Step";        // Step / Event 수행 / 종료 / 반복 / pause( __ Keyword 포함 )
                    cutOffConds.CutOff1.Type = eCutoffType.dVdt;
                    cutOffConds.CutOff1.Condition = eCondition.LessThan;    // <
                    cutOffConds.CutOff1.Value = techGAL.InitialDelay.Stability;
                    cutOffConds.CutOff1.DeltaT = new TimeSpan(0, 0, 1);
                    schStep.CutOffCondsList.Add(cutOffConds);
                }
                schData.SchStepList.Add(schStep);
                iNum++;
            }

            // set Init Low - Init High
            schStep = new SchStep(string.Format("{0}STEP", iNum)); 
            schStep.Control.Type = eCtrlType.Current;
            schStep.Control.Value = techGAL.InitCurrent;
            schStep.Control.IRange = techGAL.IRangeIndex;   
            cutOffConds = new CutOffConds(); 
            cutOffConds.And2 = false;
            cutOffConds.TurnStep = "Next Step";
            cutOffConds.CutOff1.Type = eCutoffType.StepTime;
            cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
            cutOffConds.CutOff1.TimeValue = techGAL.InitDuration;
            schStep.CutOffCondsList.Add(cutOffConds);

            // potential 제한하는 경우 cutoff 조건 사용한다.
            cutOffConds = new CutOffConds(); 
            cutOffConds.And2 = false;
            // In the first current step, reaching LimitPotential moves on to the final current
            // step instead of ending the schedule.
            cutOffConds.TurnStep = "Next Step";
            cutOffConds.CutOff1.Type = eCutoffType.Voltage;
            cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
            cutOffConds.CutOff1.Value = techGAL.LimitPotential;
            schStep.CutOffCondsList.Add(cutOffConds);

            // 측정 데이타 보낼 시점: Sample Interval 이상 만큼 방향변경/포텐셜 변화 또는 CutOff 조건 만족 시
            // Unit : uA, mV, msec
            schStep.SampCondList[0].Enable = true;
            schStep.SampCondList[0].Condition = eCondition.MoreThan;
            schStep.SampCondList[0].TimeValue = techGAL.InitSamplePeriod;

            // 측정 데이터의 전류값에 대해..
            schStep.SampCondList[1].Enable = false;

            // 기준 전위에 대해..
            schStep.SampCondList[2].Enable = false;

            // OCV 전위에 대해..
            schStep.SampCondList[3].Enable = false;

            // time from start of Scan
            schStep.SampCondList[4].Enable = false;

            schData.SchStepList.Add(schStep);
            iNum++;

            // set Final Low 
            schStep = new SchStep(string.Format("{0}STEP", iNum));
            schStep.Control.Type = eCtrlType.Current;
            schStep.Control.Value = techGAL.FinalCurrent;
            schStep.Control.IRange = techGAL.IRangeIndex;
            
            cutOffConds = new CutOffConds(); 
            cutOffConds.And2 = false;
            cutOffConds.TurnStep = "Next Step";        // Step / Event 수행 / 종료 / 반복 / pause( __ Keyword 포함 )
            cutOffConds.CutOff1.Type = eCutoffType.StepTime;
            cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
            cutOffConds.CutOff1.TimeValue = techGAL.FinalDuration;   
            schStep.CutOffCondsList.Add(cutOffConds);

            cutOffConds = new CutOffConds(); 
            cutOffConds.And2 = false;
            // In the final step, reaching LimitPotential ends the schedule.
            cutOffConds.TurnStep = "End";
            cutOffConds.CutOff1.Type = eCutoffType.Voltage;
            cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
            cutOffConds.CutOff1.Value = techGAL.LimitPotential; 
            schStep.CutOffCondsList.Add(cutOffConds);

            // 측정 데이타 보낼 시점: Sample Interval 이상 만큼 방향변경/포텐셜 변화 또는 CutOff 조건 만족 시
            // Unit : uA, mV, msec
            schStep.SampCondList[0].Enable = true;
            schStep.SampCondList[0].Condition = eCondition.MoreThan;
            schStep.SampCondList[0].TimeValue = techGAL.FinalSamplePeriod;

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
