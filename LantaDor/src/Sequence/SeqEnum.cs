using System;

namespace LantaDor.Sequence
{
    /// <summary>
    /// 기법 종류. (int)eSeqType 가 SeqComm.TechTypeString 의 Index 이므로 같은 순서를 지킨다.
    /// </summary>
    public enum eSeqType
    {
        NORMAL, CCCC, CCCV, CV, LSV, ECA, ECP, ECC, TFL, POT,
        PDN, POL, GAL, ECO, CPR, SCV, PIV, GIV, GITT, EVS,
        PITT, OCP, PS, GS, PEIS, GEIS, OEIS, PGEIS, PPEIS, PHFR,
        GHFR, PDHFR, MPEIS, MGEIS, DT, GDN, GC, RPECT, RP, CPP,
        CPT, NPV, DPV, DPA, RNPV, DNPV, SV, SDCV, GDGEIS, GDHFR,
        VSCV, PECN, GECN, ZECN, PRM, FCV, FLSV, FPS, GRM, IPEIS,
        IGEIS, DSP, DSG, AV,
        /// <summary>Discharge Test (DT 와 같음)</summary>
        DCH = DT,
    }

    public enum eCtrlType
    {
        Rest, Current, Voltage, C_Rate, Power, Load, CCCV, CNDI, CNDR, CNDV,
        CSTEPI, CSTEPV, CYCLE, LOOP, IR, ISCAN, VSCAN, I_Density, Specific_I, LastV,
        LastVSCAN,
    }

    /// <summary>
    /// 기준 전위/값의 종류. Control.Option3 (Byte) 에도 저장된다.
    /// </summary>
    public enum eRefOption
    {
        Eref = 0, Eoc, Other, Value, Amps, C_Rate, Power, Load,
    }

    public enum eLoopType
    {
        Next, Cycle,
    }

    public enum eCutoffType
    {
        StepTime, Voltage, EocVolt, Current, AbsI, CRate, Ah, Temp, MinusdV, dVdt,
        dIdt, StepEnd, Loop,
    }

    public enum eCondition
    {
        MoreThan, LessThan,
    }

    public enum eSampType
    {
        Time, dVdt, dIdt, dTdt, dAuxVdt,
    }

    public enum eSchMode
    {
        Potentiostat, Cycle,
    }

    /// <summary>
    /// Battery.ChargeTypeString 의 행 번호
    /// </summary>
    public enum eChargeType : byte
    {
        Amp = 0, C_Rate = 1, Power = 2, Load = 3,
    }

    public enum eLimitType : byte
    {
        I, dV,
    }

    public enum eElectrode
    {
        FullCel, Cathode,
    }
}
