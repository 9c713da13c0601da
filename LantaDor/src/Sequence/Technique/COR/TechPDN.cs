using System;
using System.Collections.Generic;
using LantaDor.Sequence.Technique.BAT;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence.Technique.COR {
    /// <summary>
    /// 기법 : [COR] - PDN
    /// </summary>
    [Serializable]
    public class TechPDN {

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
        /// Technique: 종료 전압
        /// </summary>
        public double FinalPotential { get; set; }

        /// <summary>
        /// Technique: 종료 전압 기준 - Vref, RE, Saturated, SCE, AgCl, Eoc
        /// </summary>
        public eRefOption FinalOption { get; set; }

        /// <summary>
        /// Technique: 전위 주사 속도 : [mV/s]
        /// </summary>
        public double ScanRate { get; set; }

        /// <summary>
        /// Technique: 측정 주기 : [sec]
        /// </summary>
        public double SamplePeriod { get; set; }

        /// <summary>
        /// Technique: 전류 측정 범위
        /// </summary>
        public int IRangeIndex { get; set; }

        /// <summary>
        /// PDN 기본 Tech 생성
        /// </summary>
        public TechPDN() {
            // The delay step defaults to 100 s with a dV/dt stability limit of 1E-3.
            InitialDelay = new InitialDelay();
            InitialDelay.Enable = true;
            InitialDelay.Duration = new TimeSpan(0, 1, 40);
            InitialDelay.Stability = 1E-3;

            // Defaults sweep from -0.5 V to 1.5 V against Eoc at 5 mV/s, with SamplePeriod 5E-3.
            InitPotential = -0.5;
            InitOption = eRefOption.Eoc;
            FinalPotential = 1.5;
            FinalOption = eRefOption.Eoc;
            ScanRate = 5;
            SamplePeriod = 5E-3;
            IRangeIndex = 0; // Range #0 ~ #4 : 5 ranges
        }

        /// <summary>
        /// Edif Schedule Data로 클래스 전환
        /// </summary>
        /// <param name="techPDN"></param>
        /// <returns></returns>
        public static SchData ConvertToSchData(TechPDN techPDN) {
            // Builds an optional delay, then one CSTEPV scan from InitPotential to FinalPotential.
            // Unlike CPR, there is no reverse scan and no current cutoff.
            SchData schData = new SchData();
            schData.Mode = eSchMode.Potentiostat;
            schData.SchStepList = new List<SchStep>();

            SchStep schStep; 
            CutOffConds cutOffConds;
            int iNum = 1;

            // Initiail delay
            if (techPDN.InitialDelay.Enable) {
                schStep = new SchStep(string.Format("{0}STEP", iNum)); 
                schStep.Control.Type = eCtrlType.CNDR;           // Galvanostat (CNDR)   Control Current = 0 (uA),
                cutOffConds = new CutOffConds();    // Step Time < 100 (sec) : wait                     
                cutOffConds.And2 = false;
                cutOffConds.TurnStep = "Next Step";   
                cutOffConds.CutOff1.Type = eCutoffType.StepTime;
                cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
                cutOffConds.CutOff1.TimeValue = techPDN.InitialDelay.Duration;   
                schStep.CutOffCondsList.Add(cutOffConds);

                // The sign flip changes the caller's InitialDelay in place. A zero Stability
                // leaves only the time cutoff.
                if (techPDN.InitialDelay.Stability < 0.0)
                    techPDN.InitialDelay.Stability *= -1.0;
                if (techPDN.InitialDelay.Stability > 0.0) {
                    // END: end of step if dVdt is less than 0.000300 V/s for 1.000 sec, cutoff time 100 sec
                    cutOffConds = new CutOffConds();
                    cutOffConds.And2 = false;
                    cutOffConds.TurnStep = "Next Step";        // Step / Event 수행 / 종료 / 반복 / pause( __ Keyword 포함 )
                    cutOffConds.CutOff1.Type = eCutoffType.dVdt;
                    cutOffConds.CutOff1.Condition = eCondition.LessThan;    // <
                    cutOffConds.CutOff1.Value = techPDN.InitialDelay.Stability;
                    cutOffConds.CutOff1.DeltaT = new TimeSpan(0, 0, 1);
                    schStep.CutOffCondsList.Add(cutOffConds);
                }
                schData.SchStepList.Add(schStep);
                iNum++;
            }

            // VSCAN : -0.5 [V] (OC) / -0.5 (OC) / 0.5 (OC), dE/dt = 0.005 (V/s), SI = 0.005 (s), IA = 100 (mA), Range = 2mA
            schStep = new SchStep(string.Format("{0}STEP", iNum));
            schStep.Control.Type = eCtrlType.CSTEPV;
            schStep.Control.Value = techPDN.InitPotential;
            schStep.Control.Value2 = techPDN.InitPotential;
            schStep.Control.Value3 = techPDN.FinalPotential;
            // SamplePeriod reaches the instrument only through Value4, because all sample
            // conditions are disabled below.
            schStep.Control.Value4 = techPDN.SamplePeriod;
            schStep.Control.Option = techPDN.InitOption;
            schStep.Control.Option2 = techPDN.InitOption;
            schStep.Control.Option3 = (Byte)techPDN.FinalOption;
            // Only the magnitude of ScanRate is sent.
            schStep.Control.ScanValue = Math.Abs(techPDN.ScanRate);   // <Unit : (mV/Sec)>
            schStep.Control.Segment = 1;
            schStep.Control.IRange = techPDN.IRangeIndex;

            // VSTEP의 마지막 전위가 형성될때까지 CutOff
            cutOffConds = new CutOffConds(true);
            cutOffConds.And2 = false;
            // The scan is the last step, so reaching its end finishes the schedule.
            cutOffConds.TurnStep = "End";
            cutOffConds.CutOff1.Type = eCutoffType.StepEnd;
            cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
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
