using System;
using System.Collections.Generic;
using LantaDor.Sequence.Technique.BAT;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence.Technique.COR {
    /// <summary>
    /// 기법 : [COR] - CPR 설정
    /// </summary>
    [Serializable]
    public class TechCPR {

        /// <summary>
        /// Technique: Initial Delay를 사용하는 경우 Initial Criteria  Enable 필수
        /// </summary>
        public InitialDelay InitialDelay { get; set; }

        /// <summary>
        /// Technique: 초기 전압
        /// </summary>
        public double InitPotential { get; set; }

        /// <summary>
        /// Technique: 초기 전압 기준 - Vref, RE, Saturated, SCE, AgCl, Eoc
        /// </summary>
        public eRefOption InitOption { get; set; }

        /// <summary>
        /// Technique: 중간 전압
        /// </summary>
        public double MidPotential { get; set; }

        /// <summary>
        /// Technique: 중간 전압 기준 - Vref, RE, Saturated, SCE, AgCl, Eoc
        /// </summary>
        public eRefOption MidOption { get; set; }

        /// <summary>
        /// Technique: 종료 전압
        /// </summary>
        public double FinalPotential { get; set; }

        /// <summary>
        /// Technique: 종료 전압 기준 - Vref, RE, Saturated, SCE, AgCl, Eoc
        /// </summary>
        public eRefOption FinalOption { get; set; }

        /// <summary>
        /// Technique: 전위 주사 안정전위 Forward 속도 : mV/s
        /// </summary>
        public double ForwardScanRate { get; set; }

        /// <summary>
        /// Technique: 전위 주사 역방향 속도 : mV/s
        /// </summary>
        public double ReverseScanRate { get; set; }

        /// <summary>
        /// Technique: 측정 주기
        /// </summary>
        public double SamplePeriod { get; set; }

        /// <summary>
        /// Technique: 측정 제한 전류 (절대값 설정)
        /// </summary>
        public double LimitCurrent { get; set; }

        /// <summary>
        /// Technique: 전류 측정 범위
        /// </summary>
        public int IRangeIndex { get; set; }

        /// <summary>
        /// CPR 기본 Tech 생성
        /// </summary>
        public TechCPR() {
            // These are the same delay defaults as the other techniques: 100 s with a dV/dt
            // stability limit of 1E-3.
            InitialDelay = new InitialDelay();
            InitialDelay.Enable = true;
            InitialDelay.Duration = new TimeSpan(0, 1, 40);
            InitialDelay.Stability = 1E-3;

            // Defaults sweep from -0.5 V to 1.5 V at 5 mV/s, then back to 0 V at 2.5 mV/s, all
            // against Eoc.
            InitPotential = -0.5;
            InitOption = eRefOption.Eoc;
            MidPotential = 1.5;
            MidOption = eRefOption.Eoc;
            FinalPotential = 0;
            FinalOption = eRefOption.Eoc;
            ForwardScanRate = 5;
            ReverseScanRate = 2.5;
            SamplePeriod = 5E-3;
            LimitCurrent = 2.0;
            IRangeIndex = 0;
        }

        /// <summary>
        /// Edif Schedule Data로 클래스 전환
        /// </summary>
        /// <param name="techCPR"></param>
        /// <returns></returns>
        public static SchData ConvertToSchData(TechCPR techCPR) {
            // Builds an optional delay, a forward scan from Init to Mid, and a reverse scan from
            // Mid to Final. The forward step's cutoffs lead to "Next Step", so a forward scan
            // stopped by the current limit still hands over to the reverse scan.
            SchData schData = new SchData();
            schData.Mode = eSchMode.Potentiostat;
            schData.SchStepList = new List<SchStep>();

            SchStep schStep; 
            CutOffConds cutOffConds;
            int iNum = 1;

            // Initiail delay
            if (techCPR.InitialDelay.Enable) {
                schStep = new SchStep(string.Format("{0}STEP", iNum));
                schStep.Control.Type = eCtrlType.CNDR;           // Galvanostat (CNDR)   Control Current = 0 (uA),
                cutOffConds = new CutOffConds();    // Step Time < 100 (sec) : wait                     
                cutOffConds.And2 = false;
                cutOffConds.TurnStep = "Next Step";
                cutOffConds.CutOff1.Type = eCutoffType.StepTime;
                cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
                cutOffConds.CutOff1.TimeValue = techCPR.InitialDelay.Duration;
                schStep.CutOffCondsList.Add(cutOffConds);

                // The sign flip changes the caller's InitialDelay in place. A zero Stability
                // leaves the delay with only its time cutoff.
                if (techCPR.InitialDelay.Stability < 0.0)
                    techCPR.InitialDelay.Stability *= -1.0;
                if (techCPR.InitialDelay.Stability > 0.0) {
                    // END: end of step if dVdt is less than 0.000300 V/s for 1.000 sec, cutoff time 100 sec
                    cutOffConds = new CutOffConds();
                    cutOffConds.And2 = false;
                    cutOffConds.TurnStep = "Next Step";        // Step / Event 수행 / 종료 / 반복 / pause( __ Keyword 포함 )
                    cutOffConds.CutOff1.Type = eCutoffType.dVdt;
                    cutOffConds.CutOff1.Condition = eCondition.LessThan;    // <
                    cutOffConds.CutOff1.Value = techCPR.InitialDelay.Stability;
                    cutOffConds.CutOff1.DeltaT = new TimeSpan(0, 0, 1);
                    schStep.CutOffCondsList.Add(cutOffConds);
                }
                schData.SchStepList.Add(schStep);
                iNum++;
            }

            // VSTEP : -0.5 [V] (OC) / 1.5 (OC) / 1.5 (OC), dE/dt = 0.005 (V/s), SI = 0.005 (s), IA = 100 (mA), Range = 2mA
            schStep = new SchStep(string.Format("{0}STEP", iNum));
            schStep.Control.Type = eCtrlType.CSTEPV;
            schStep.Control.Value = techCPR.InitPotential;
            schStep.Control.Value2 = techCPR.InitPotential;
            schStep.Control.Value3 = techCPR.MidPotential;
            // Value4 carries SamplePeriod unchanged, with no scan-rate conversion as in LSV. All
            // sample conditions for this step are disabled below.
            schStep.Control.Value4 = techCPR.SamplePeriod;
            schStep.Control.Option = techCPR.InitOption;
            schStep.Control.Option2 = techCPR.InitOption;
            schStep.Control.Option3 = (Byte)techCPR.MidOption;
            // Only the magnitude of ForwardScanRate reaches the step.
            schStep.Control.ScanValue = Math.Abs(techCPR.ForwardScanRate);   // <Unit : (mV/Sec)>
            schStep.Control.Segment = 1;
            schStep.Control.IRange = techCPR.IRangeIndex;
            // step의 마지막 전위가 형성될때까지 CutOff

            // End of Step : 현재 Step이 종료 (현재 Step의 마지막 부분)
            cutOffConds = new CutOffConds(true);
            cutOffConds.And2 = false;
            cutOffConds.TurnStep = "Next Step";
            cutOffConds.CutOff1.Type = eCutoffType.StepEnd;
            schStep.CutOffCondsList.Add(cutOffConds);

            // Current : 전류 값에 도달할 때
            cutOffConds = new CutOffConds();
            cutOffConds.TurnStep = "Next Step";
            cutOffConds.CutOff1.Type = eCutoffType.Current;
            cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
            cutOffConds.CutOff1.Value = techCPR.LimitCurrent;
            schStep.CutOffCondsList.Add(cutOffConds);

            // All five sample conditions are off, so SamplePeriod reaches this step only through
            // Value4.
            schStep.SampCondList[0].Enable = false;
            schStep.SampCondList[1].Enable = false;
            schStep.SampCondList[2].Enable = false;
            schStep.SampCondList[3].Enable = false;
            schStep.SampCondList[4].Enable = false;

            schData.SchStepList.Add(schStep);

            iNum++;

            // VSTEP : 1.5 [V] (OC) / 1.5 (OC) / 0 (OC), dE/dt = 0.0025 (V/s), SI = 0.005 (s), IA = 100 (mA), Range = 2mA
            schStep = new SchStep(string.Format("{0}STEP", iNum));
            schStep.Control.Type = eCtrlType.CSTEPV;
            // The reverse scan starts at MidPotential, the same value the forward step ends at, so
            // the two segments join.
            schStep.Control.Value = techCPR.MidPotential;
            schStep.Control.Value2 = techCPR.MidPotential;
            schStep.Control.Value3 = techCPR.FinalPotential;
            schStep.Control.Value4 = techCPR.SamplePeriod;
            schStep.Control.Option = techCPR.MidOption;
            schStep.Control.Option2 = techCPR.MidOption;
            schStep.Control.Option3 = (Byte)techCPR.FinalOption;
            // Only the magnitude of ReverseScanRate reaches the step.
            schStep.Control.ScanValue = Math.Abs(techCPR.ReverseScanRate);   // <Unit : (mV/Sec)>
            schStep.Control.Segment = 1;
            schStep.Control.IRange = techCPR.IRangeIndex;
            
            // step의 마지막 전위가 형성될때까지 CutOff
            cutOffConds = new CutOffConds(true);
            cutOffConds.And2 = false;
            // This is the last step, so its cutoffs use "End" rather than "Next Step".
            cutOffConds.TurnStep = "End";
            cutOffConds.CutOff1.Type = eCutoffType.StepEnd;
            cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
            schStep.CutOffCondsList.Add(cutOffConds);

            cutOffConds = new CutOffConds();
            cutOffConds.TurnStep = "End";
            cutOffConds.CutOff1.Type = eCutoffType.Current;
            cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
            cutOffConds.CutOff1.Value = techCPR.LimitCurrent;
            cutOffConds.And2 = false;
            schStep.CutOffCondsList.Add(cutOffConds);

            schStep.SampCondList[0].Enable = false;
            schStep.SampCondList[1].Enable = false;
            schStep.SampCondList[2].Enable = false;
            schStep.SampCondList[3].Enable = false;
            schStep.SampCondList[4].Enable = false;

            schData.SchStepList.Add(schStep);

            return schData;
        }   
    }
}
