using System;
using System.Collections.Generic;
using System.Globalization;

namespace LantaDor.Data.BiologicData
{
    /// <summary>
    /// One column of a binary (.mpr) data record or of a text (.mpt) export, with the values read
    /// for it. Columns are keyed by Name, so the readers find the same quantity under the same name
    /// in both formats.
    /// </summary>
    public class DataCols
    {
        /// <summary>
        /// False for an id or header the table does not know; such a column has no Name and is
        /// skipped by the readers.
        /// </summary>
        public bool Enable { get; set; }
        public ushort ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Type of the stored value: float, double, byte, ushort or uint.
        /// </summary>
        public Type ValueType { get; set; }
        /// <summary>
        /// Bytes the column takes in each binary record. The flag columns 2, 3, 21, 31 and 65 take
        /// 0, since they are bits of the byte counted by the mode column (id 1).
        /// </summary>
        public int ValueSize { get; set; }
        /// <summary>
        /// Field position in a text data line; set only by the text-header constructor.
        /// </summary>
        public int ColIndex { get; set; }
        public List<object> Data { get; set; } = new List<object>();

        /// <summary>
        /// Column of a binary record, from its column id. Sizes and types follow the widths the
        /// binary data decoder reads for each id.
        /// </summary>
        public DataCols(ushort id)
        {
            ID = id;
            Enable = true;
            switch (id)
            {
                // Flags packed in one byte, read at the mode column.
                case 1: Set("Mode", typeof(byte), 1); break;
                case 2: Set("ox_red", typeof(byte), 0); break;
                case 3: Set("error", typeof(byte), 0); break;
                case 21: Set("control_changes", typeof(byte), 0); break;
                case 31: Set("Ns_changes", typeof(byte), 0); break;
                case 65: Set("counter_inc", typeof(byte), 0); break;

                case 4: Set("Time(s)", typeof(double), 8); break;
                case 5: Set("control_v_i", typeof(float), 4); break;
                case 6: Set("Ewe/V", typeof(float), 4); break;
                case 7: Set("dq", typeof(double), 8); break;
                case 8: Set("I/mA", typeof(float), 4); break;
                case 9: Set("Ece", typeof(float), 4); break;
                case 11: Set("ArI", typeof(double), 8); break;
                case 13: Set("Q_Qo", typeof(double), 8); break;
                case 16: Set("Analog_IN_1", typeof(float), 4); break;
                case 17: Set("Analog_IN_2", typeof(float), 4); break;
                case 19: Set("control_V", typeof(float), 4); break;
                case 20: Set("control_I", typeof(float), 4); break;
                case 23: Set("dQ", typeof(double), 8); break;
                case 24: Set("Cycle", typeof(double), 8); break;
                case 32: Set("Frequency(Hz)", typeof(float), 4); break;
                case 33: Set("Vac(V)", typeof(float), 4); break;
                case 34: Set("|Iac|(A)", typeof(float), 4); break;
                case 35: Set("Phase(deg)", typeof(float), 4); break;
                case 36: Set("|Z|(ohm)", typeof(float), 4); break;
                case 37: Set("Real Z(Ohm)", typeof(float), 4); break;
                case 38: Set("-Imag Z(ohm)", typeof(float), 4); break;
                case 39: Set("IRange", typeof(ushort), 2); break;
                case 50: Set("Nodef_0x0032", typeof(float), 4); break;
                case 70: Set("P", typeof(float), 4); break;
                case 73: Set("Nodef_0x0049", typeof(float), 4); break;
                case 74: Set("Energy", typeof(double), 8); break;
                case 75: Set("Analog_OUT", typeof(float), 4); break;
                case 76: Set("Idc(mA)", typeof(float), 4); break;
                case 77: Set("Vdc(V)", typeof(float), 4); break;
                case 78: Set("Cs_2", typeof(float), 4); break;
                case 96: Set("AbsEce", typeof(float), 4); break;
                case 97: Set("Nodef_0x0061", typeof(float), 4); break;
                case 98: Set("Phase_Zce", typeof(float), 4); break;
                case 99: Set("AbsZce", typeof(float), 4); break;
                case 100: Set("Re_Zce", typeof(float), 4); break;
                case 101: Set("MIm_Zce", typeof(float), 4); break;
                case 123: Set("Energy_charge", typeof(double), 8); break;
                case 124: Set("Energy_discharge", typeof(double), 8); break;
                case 125: Set("Capacitance_charge", typeof(double), 8); break;
                case 126: Set("Capacitance_discharge", typeof(double), 8); break;
                case 131: Set("Ns", typeof(ushort), 2); break;
                case 134: Set("Nodef_0x0086", typeof(float), 4); break;
                case 135: Set("Nodef_0x0087", typeof(float), 4); break;
                case 163: Set("AbsEstack", typeof(float), 4); break;
                case 168: Set("Rcmp", typeof(float), 4); break;
                case 169: Set("Cs", typeof(float), 4); break;
                case 172: Set("Cp", typeof(float), 4); break;
                case 173: Set("Cp_2", typeof(float), 4); break;
                case 241: Set("AbsE1", typeof(float), 4); break;
                case 242: Set("AbsE2", typeof(float), 4); break;
                case 271: Set("Phase_Z1", typeof(float), 4); break;
                case 272: Set("Phase_Z2", typeof(float), 4); break;
                case 301: Set("AbsZ1", typeof(float), 4); break;
                case 302: Set("AbsZ2", typeof(float), 4); break;
                case 331: Set("Re_Z1", typeof(float), 4); break;
                case 332: Set("Re_Z2", typeof(float), 4); break;
                case 361: Set("MIm_Z1", typeof(float), 4); break;
                case 362: Set("MIm_Z2", typeof(float), 4); break;
                case 391: Set("ArE1", typeof(float), 4); break;
                case 392: Set("ArE2", typeof(float), 4); break;
                case 422: Set("Phase_Zstack", typeof(float), 4); break;
                case 423: Set("AbsZstack", typeof(float), 4); break;
                case 424: Set("Re_Zstack", typeof(float), 4); break;
                case 425: Set("MIm_Zstack", typeof(float), 4); break;
                case 426: Set("ArEstack", typeof(float), 4); break;
                case 430: Set("Phase_Zwe_ce", typeof(float), 4); break;
                case 431: Set("AbsZwe_ce", typeof(float), 4); break;
                case 432: Set("Re_Zwe_ce", typeof(float), 4); break;
                case 433: Set("MIm_Zwe_ce", typeof(float), 4); break;
                case 434: Set("_Q_Qo_", typeof(float), 4); break;
                case 435: Set("dQ_C", typeof(float), 4); break;
                case 441: Set("ArEce", typeof(float), 4); break;
                case 462: Set("Temperature", typeof(float), 4); break;
                case 467: Set("Q_charge_discharge", typeof(double), 8); break;
                case 468: Set("half_cycle", typeof(uint), 4); break;
                case 469: Set("z cycle", typeof(uint), 4); break;
                case 471: Set("ArEce2", typeof(float), 4); break;
                case 473: Set("THD_Ewe", typeof(float), 4); break;
                case 474: Set("THD_I", typeof(float), 4); break;
                case 476: Set("NSD_Ewe", typeof(float), 4); break;
                case 477: Set("NSD_I", typeof(float), 4); break;
                case 479: Set("NSR_Ewe", typeof(float), 4); break;
                case 480: Set("NSR_I", typeof(float), 4); break;
                case 486: Set("AbsEwe_h2", typeof(float), 4); break;
                case 487: Set("AbsEwe_h3", typeof(float), 4); break;
                case 488: Set("AbsEwe_h4", typeof(float), 4); break;
                case 489: Set("AbsEwe_h5", typeof(float), 4); break;
                case 490: Set("AbsEwe_h6", typeof(float), 4); break;
                case 491: Set("AbsEwe_h7", typeof(float), 4); break;
                case 492: Set("AbsI_h2", typeof(float), 4); break;
                case 493: Set("AbsI_h3", typeof(float), 4); break;
                case 494: Set("AbsI_h4", typeof(float), 4); break;
                case 495: Set("AbsI_h5", typeof(float), 4); break;
                case 496: Set("AbsI_h6", typeof(float), 4); break;
                case 497: Set("AbsI_h7", typeof(float), 4); break;
                default:
                    Enable = false;
                    break;
            }
        }

        /// <summary>
        /// Column of a text export, from its header field and field position. A known header gets
        /// the name, type and id of the matching binary column; any other header is disabled.
        /// </summary>
        public DataCols(string name, int colIndex)
            : this(TextColumnID(name))
        {
            ColIndex = colIndex;
        }

        /// <summary>
        /// Adds a value as a boxed double, so it reads back as (double)Data[i].
        /// </summary>
        public void AddDblData(double value)
        {
            Data.Add(value);
        }

        /// <summary>
        /// Adds a text field as a boxed double.
        /// </summary>
        public void AddDblData(string value)
        {
            Data.Add(double.Parse(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Adds a text field boxed as ValueType, the type the binary reader stores for the column.
        /// </summary>
        public void AddData(string value)
        {
            Data.Add(Convert.ChangeType(value, ValueType, CultureInfo.InvariantCulture));
        }

        void Set(string name, Type valueType, int valueSize)
        {
            Name = name;
            ValueType = valueType;
            ValueSize = valueSize;
        }

        /// <summary>
        /// Binary column id for a text header, given either as the .mpt header or as the column
        /// name itself. Unknown headers give 0, which the id table does not know.
        /// </summary>
        static ushort TextColumnID(string name)
        {
            switch (name)
            {
                case "time/s":
                case "Time(s)":
                    return 4;
                case "Ewe/V":
                    return 6;
                case "I/mA":
                    return 8;
                case "cycle number":
                case "Cycle":
                    return 24;
                case "freq/Hz":
                case "Frequency(Hz)":
                    return 32;
                case "|Ewe|/V":
                case "Vac(V)":
                    return 33;
                case "|I|/A":
                case "|Iac|(A)":
                    return 34;
                case "Phase(Z)/deg":
                case "Phase(deg)":
                    return 35;
                case "|Z|/Ohm":
                case "|Z|(ohm)":
                    return 36;
                case "Re(Z)/Ohm":
                case "Real Z(Ohm)":
                    return 37;
                case "-Im(Z)/Ohm":
                case "-Imag Z(ohm)":
                    return 38;
                case "I Range":
                case "IRange":
                    return 39;
                case "<I>/mA":
                case "Idc(mA)":
                    return 76;
                case "<Ewe>/V":
                case "Vdc(V)":
                    return 77;
                case "Ns":
                    return 131;
                default:
                    return 0;
            }
        }
    }
}
