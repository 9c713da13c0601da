using System;
using System.Collections.Generic;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence.Technique.COR {
    /// <summary>
    /// 기법 : OCV Rest
    /// </summary>
    [Serializable]
    public class TechECO {
        /// <summary>
        /// Technique: Stability (Step) 여부
        /// </summary>
        public bool bStability;

        /// <summary>
        /// Technique: Stability (Step) 
        /// </summary>
        public double Stability { get; set; }

        /// <summary>
        /// Technique: 측정 주기
        /// </summary>
        public TimeSpan SamplePeriod { get; set; }

        /// <summary>
        /// Technique: Total 측정 시간: OCCP (Open Circuit Chorpo Poteniometry Time)
        /// </summary>
        public TimeSpan TotalTime { get; set; }

        /// <summary>
        /// ECO 기본 Tech 생성
        /// </summary>
        public TechECO() {
            // Defaults: no stability cutoff, 500 ms sampling, and a total rest of 3 min 20 s = 200
            // s.
            bStability = false;
            Stability = 0.0;
            SamplePeriod = new TimeSpan(0,0,0,0,500);
            TotalTime = new TimeSpan(0, 0, 3, 20, 0);
        }

        /// <summary>
        /// Edif Schedule Data로 클래스 전환
        /// </summary>
        /// <param name="techECO"></param>
        /// <returns></returns>
        public static SchData ConvertToSchData(TechECO techECO) {
            // Builds a single Rest step that ends the schedule after TotalTime, or earlier on dVdt
            // when bStability is set. This technique has no initial delay step.
            SchData schData = new SchData();
            schData.Mode = eSchMode.Potentiostat;
            schData.SchStepList = new List<SchStep>();

            SchStep schStep; 
            CutOffConds cutOffConds;
            int iNum = 1;

            schStep = new SchStep(string.Format("{0}STEP", iNum)); 
            schStep.Control.Type = eCtrlType.Rest;              

            cutOffConds = new CutOffConds(); 
            cutOffConds.And2 = false;
            cutOffConds.TurnStep = "End";
            cutOffConds.CutOff1.Type = eCutoffType.StepTime;
            cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
            cutOffConds.CutOff1.TimeValue = techECO.TotalTime;
            schStep.CutOffCondsList.Add(cutOffConds);

            // Only bStability turns on the dVdt cutoff; Stability alone has no effect. Math.Abs
            // handles a negative Stability without changing the caller's object.
            if (techECO.bStability) {
                cutOffConds = new CutOffConds(); 
                cutOffConds.And2 = false;
                cutOffConds.TurnStep = "End";        // Step / Event 수행 / 종료 / 반복 / pause( __ Keyword 포함 )
                cutOffConds.CutOff1.Type = eCutoffType.dVdt;
                cutOffConds.CutOff1.Condition = eCondition.LessThan;    // <
                cutOffConds.CutOff1.Value = Math.Abs(techECO.Stability);
                cutOffConds.CutOff1.DeltaT = new TimeSpan(0, 0, 1);
                schStep.CutOffCondsList.Add(cutOffConds);
            }

            // 측정 데이타 보낼 시점: Sample Interval 이상 만큼 방향변경/포텐셜 변화 또는 CutOff 조건 만족 시
            // Unit : uA, mV, msec
            schStep.SampCondList[0].Enable = true;
            schStep.SampCondList[0].Condition = eCondition.MoreThan;
            schStep.SampCondList[0].TimeValue = techECO.SamplePeriod;

            schStep.SampCondList[1].Enable = false;
            schStep.SampCondList[2].Enable = false;
            schStep.SampCondList[3].Enable = false;
            schStep.SampCondList[4].Enable = false;

            schData.SchStepList.Add(schStep);

            return schData;
        }   
    }
}
