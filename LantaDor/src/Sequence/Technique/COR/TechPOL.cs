using System;
using System.Collections.Generic;
using LantaDor.Sequence.Technique.BAT;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Sequence.Technique.COR {
    /// <summary>
    /// 기법 : POL - 선형 주사법
    /// </summary>
    [Serializable]
    public class TechPOL {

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
        /// Technique: 전위 주사 속도  mV/s
        /// </summary>
        public double ScanRate { get; set; }

        /// <summary>
        /// Technique: 측정 주기
        /// </summary>
        public double SamplePeriod { get; set; }

        /// <summary>
        /// Technique: 전류 측정 범위
        /// </summary>
        public int IRangeIndex { get; set; }

        /// <summary>
        /// POL 기본 Tech 생성
        /// </summary>
        public TechPOL() {
            // The delay step defaults to 100 s with a dV/dt stability limit of 1E-3.
            InitialDelay = new InitialDelay();
            InitialDelay.Enable = true;
            InitialDelay.Duration = new TimeSpan(0, 1, 40);
            InitialDelay.Stability = 1E-3;

            // Defaults sweep from -20 mV to +20 mV against Eoc at 0.5 mV/s, with SamplePeriod
            // 1E-3.
            InitPotential = -0.02;
            InitOption = eRefOption.Eoc;
            FinalPotential = 0.02;
            FinalOption = eRefOption.Eoc;
            ScanRate = 0.5;
            SamplePeriod = 1E-3;
            IRangeIndex = 0; // Range #0 ~ #4 : 5 ranges
        }

        /// <summary>
        /// Edif Schedule Data로 클래스 전환
        /// </summary>
        /// <param name="techPOL"></param>
        /// <returns></returns>
        public static SchData ConvertToSchData(TechPOL techPOL) {
            // Produces at most two steps: the optional delay, then one CSTEPV scan from
            // InitPotential to FinalPotential that ends the schedule.
            SchData schData = new SchData();
            schData.Mode = eSchMode.Potentiostat;
            schData.SchStepList = new List<SchStep>();

            SchStep schStep; 
            CutOffConds cutOffConds;
            int iNum = 1;

            // Initiail delay
            if (techPOL.InitialDelay.Enable) {
                schStep = new SchStep(string.Format("{0}STEP", iNum)); 
                schStep.Control.Type = eCtrlType.CNDR;           // Galvanostat (CNDR)   Control Current = 0 (uA),
                cutOffConds = new CutOffConds();    // Step Time < 100 (sec) : wait                     
                cutOffConds.And2 = false;
                cutOffConds.TurnStep = "Next Step"; 
                cutOffConds.CutOff1.Type = eCutoffType.StepTime;
                cutOffConds.CutOff1.Condition = eCondition.MoreThan;    // <
                cutOffConds.CutOff1.TimeValue = techPOL.InitialDelay.Duration; 
                schStep.CutOffCondsList.Add(cutOffConds);

                // The sign flip changes the caller's InitialDelay in place. A zero Stability
                // leaves only the time cutoff.
                if (techPOL.InitialDelay.Stability < 0.0)
                    techPOL.InitialDelay.Stability *= -1.0;
                if (techPOL.InitialDelay.Stability > 0.0) {
                    // END: end of step if dVdt is less than 0.000300 V/s for 1.000 sec, cutoff time 100 sec
                    cutOffConds = new CutOffConds();
                    cutOffConds.And2 = false;
                    cutOffConds.TurnStep = "Next Step";      
                    cutOffConds.CutOff1.Type = eCutoffType.dVdt;
                    cutOffConds.CutOff1.Condition = eCondition.LessThan;    // <
                    cutOffConds.CutOff1.Value = techPOL.InitialDelay.Stability;
                    cutOffConds.CutOff1.DeltaT = new TimeSpan(0, 0, 1);
                    schStep.CutOffCondsList.Add(cutOffConds);
                }
                schData.SchStepList.Add(schStep);
                iNum++;
            }

            // VSCAN : -0.5 [V] (OC) / -0.5 (OC) / 0.5 (OC), dE/dt = 0.005 (V/s), SI = 0.005 (s), IA = 100 (mA), Range = 2mA
            schStep = new SchStep(string.Format("{0}STEP", iNum));
            schStep.Control.Type = eCtrlType.CSTEPV;
            schStep.Control.Value = techPOL.InitPotential;
            schStep.Control.Value2 = techPOL.InitPotential;
            schStep.Control.Value3 = techPOL.FinalPotential;
            // SamplePeriod reaches the instrument only through Value4, because all sample
            // conditions are disabled below.
            schStep.Control.Value4 = techPOL.SamplePeriod;
            schStep.Control.Option = techPOL.InitOption;
            schStep.Control.Option2 = techPOL.InitOption;
            // The byte cast requires the FinalOption value to fit in 0 to 255.
            schStep.Control.Option3 = (Byte)techPOL.FinalOption;
            // Only the magnitude of ScanRate is sent.
            schStep.Control.ScanValue = Math.Abs(techPOL.ScanRate);   // <Unit : (mV/Sec)>
            schStep.Control.Segment = 1;
            schStep.Control.IRange = techPOL.IRangeIndex;

            // VSTEP의 마지막 전위가 형성될때까지 CutOff
            cutOffConds = new CutOffConds(true);
            cutOffConds.And2 = false;
            // The end of the scan is the only cutoff; this technique sets no current limit.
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
