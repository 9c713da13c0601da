/*
 * Plain data record with one public field per quantity and no methods or constructor logic, so
 * filling it and reading it are left entirely to outside code. Six byte fields come first, then a
 * long run of float and double values, with I_Range and Ns as ushort and half_cycle and z_cycle as
 * uint. Every field is public and mutable, so any holder of an instance can change any value.
 */
namespace ExtData
{
    public class BioLogicUnitData
    {
        /// <summary>
        /// None of the fields has an initializer, so a fresh instance holds zero in every field,
        /// including these byte values, until something assigns it.
        /// </summary>
        public byte mode;
        public byte ox_red;
        public byte error;
        public byte control_changes;
        public byte Ns_changes;
        public byte counter_inc;

        /// <summary>
        /// time, dq, dQ, cycle_number and the Energy and Capacitance fields are double while most
        /// others are float, so these keep roughly twice as many significant digits.
        /// </summary>
        public double time;
        public float control_v_i;
        public float Ewe;
        public double dq;
        public float I;
        public float Ece;
        public double ArI;
        public double Q_Qo;
        public float Analog_IN_1;
        public float Analog_IN_2;
        public float control_V;
        public float control_I;
        public double dQ;
        public double cycle_number;
        public float freq;
        public float AbsEwe;
        public float AbsI;
        public float Phase_Z;
        public float AbsZ;
        public float Re_Z;
        public float MIm_Z;
        public ushort I_Range;
        public float P;
        public double Energy;
        public float Analog_OUT;
        public float I_f;
        public float Ewe_f;
        public float Cs_2;
        public float AbsEce;
        public float Phase_Zce;
        public float AbsZce;
        public float Re_Zce;
        public float MIm_Zce;
        public double Energy_charge;
        public double Energy_discharge;
        public double Capacitance_charge;
        public double Capacitance_discharge;
        public ushort Ns;
        public float AbsEstack;
        public float Rcmp;
        public float Cs;
        public float Cp;
        public float Cp_2;
        public float ArEwe;
        public float AbsE1;
        public float AbsE2;
        public float Phase_Z1;
        public float Phase_Z2;
        public float AbsZ1;
        public float AbsZ2;
        public float Re_Z1;
        public float Re_Z2;
        public float MIm_Z1;
        public float MIm_Z2;
        public float ArE1;
        public float ArE2;
        public float Phase_Zstack;
        public float AbsZstack;
        public float Re_Zstack;
        public float MIm_Zstack;
        public float ArEstack;
        public float Phase_Zwe_ce;
        public float AbsZwe_ce;
        public float Re_Zwe_ce;
        public float MIM_Zwe_ce;
        public float _Q_Qo_;
        public float dQ_C;
        public float ArEce;
        public float Temperature;
        public double Q_charge_discharge;
        /// <summary>
        /// half_cycle and z_cycle are the only uint fields, so unlike the float and double fields
        /// they cannot hold negative or fractional values.
        /// </summary>
        public uint half_cycle;
        public uint z_cycle;
        public float ArEce2;
        public float THD_Ewe;
        public float THD_I;
        public float NSD_Ewe;
        public float NSD_I;
        public float NSR_Ewe;
        public float NSR_I;
        public float AbsEwe_h2;
        public float AbsEwe_h3;
        public float AbsEwe_h4;
        public float AbsEwe_h5;
        public float AbsEwe_h6;
        public float AbsEwe_h7;
        public float AbsI_h2;
        public float AbsI_h3;
        public float AbsI_h4;
        public float AbsI_h5;
        public float AbsI_h6;
        public float AbsI_h7;
        public float Nodef_0x0032;
        public float Nodef_0x0049;
        public float Nodef_0x0061;
        public float Nodef_0x0086;
        public float Nodef_0x0087;

    }
}
