/*
 * Parses one record of a binary data buffer in the constructor and keeps the result in public
 * fields: a point count, a column count, the list of column ids and one BioLogicUnitData entry per
 * point. The constructor reads the header, picks the id width and the data start from the version,
 * checks the point count against the bytes left, then walks every point and every column id in
 * order with one running offset. Because of that single offset, each id's case must advance by
 * exactly its stored width. GetColName and GetDatas do no parsing; they only read column_ids and
 * UnitDataList, which the constructor has already filled, and return a label list and value rows
 * that line up entry for entry. The three switches cover different sets of ids, so an id can be
 * decoded yet be labelled "No Def." or returned as 0.
 */
using System;
using System.Collections.Generic;

namespace ExtData
{
    /// <summary>
    /// Decodes one data record of the binary file into per-point values, starting at the byte
    /// offset given to the constructor. The record holds a point count, a column list and the point
    /// data.
    /// </summary>
    public class ModuleData
    {
        /// <summary>
        /// Record start. The fixed data offsets for versions 0, 2 and 3 are measured from here.
        /// </summary>
        int _baseIndex;

        /// <summary>
        /// Taken from the first four bytes of the record. After the constructor's check it is at
        /// most the byte count from the data start to the buffer end, which also keeps it below
        /// int.MaxValue, so the int loop counter over the points cannot overflow.
        /// </summary>
        public uint n_datapoints;
        /// <summary>
        /// A single byte, so a record lists at most 255 ids. It sizes column_ids and bounds the
        /// inner loop for every point; with 0 the points consume no bytes and each entry keeps only
        /// default values.
        /// </summary>
        public byte n_columns;
        /// <summary>
        /// Ids in file order. Both decoding and the GetColName and GetDatas output follow this
        /// order.
        /// </summary>
        public ushort[] column_ids;

        /// <summary>
        /// One entry per point, in file order. Fields whose id is not listed keep their default of
        /// zero.
        /// </summary>
        public List<BioLogicUnitData> UnitDataList = new List<BioLogicUnitData>();

        /// <summary>
        /// temp is the whole buffer and index is the record's first byte; version selects the id
        /// width (one byte only for version 0) and whether data starts at a fixed offset. Nothing
        /// is returned: results go into the public fields. Any read past the buffer end throws out
        /// of the constructor, so no partly built instance reaches the caller.
        /// </summary>
        public ModuleData(byte[] temp, int index, uint version)
        {
            // Kept before index moves, because the fixed data offsets below are added to this
            // start, not to the position after the column list.
            _baseIndex = index;
            // BitConverter reads in the machine's byte order. This throws if fewer than 4 bytes
            // remain at index.
            n_datapoints = BitConverter.ToUInt32(temp, index);
            // The column count byte follows the four-byte point count, at record start + 4.
            index += 4;
            // Read as an unsigned byte, so values run from 0 to 255 and need no sign check.
            n_columns = temp[index];
            // index now points at the first column id, record start + 5.
            index++;
            // Version 0 stores each column id in a single byte. The column list takes n_columns
            // bytes, so the header is 5 + n_columns bytes.
            if (version == 0)
            {
                // Sized from n_columns for both id widths, so column_ids.Length always equals
                // n_columns, which sets the entry count of GetColName and of every GetDatas row.
                column_ids = new ushort[n_columns];
                // Runs n_columns times; index is post-incremented in the body, so after the loop
                // it sits n_columns bytes past the count byte.
                for (int i = 0; i < n_columns; i++)
                {
                    // Each byte widens to a ushort, so in version 0 only ids 0 to 255 can occur;
                    // ids such as 468 are reachable only with the two-byte form.
                    column_ids[i] = temp[index++];
                }
            }
            else
            {
                // Other versions store each id as two bytes, so the header is 5 + 2 * n_columns
                // bytes. For example, 10 columns take 25 bytes ahead of the data offset.
                column_ids = new ushort[n_columns];
                // Same count as the one-byte branch, but each pass consumes two bytes.
                for (int i = 0; i < n_columns; i++)
                {
                    // Uses the machine's byte order: on a little-endian machine the bytes 0x04
                    // 0x00 give id 4. Throws if fewer than two bytes remain.
                    column_ids[i] = BitConverter.ToUInt16(temp, index);
                    // Two bytes per id; with 3 columns the list ends at record start + 11, which
                    // is where data starts for versions other than 0, 2 and 3.
                    index += 2;
                }
            }

            // For versions 3, 2 and 0, point data starts at a fixed offset from the record start,
            // not right after the column list. For any other version, data starts directly after
            // the column ids.
            if (version == 3)
                index = _baseIndex + 406;
            else if (version == 2)
                index = _baseIndex + 405;
            else if (version == 0)
                index = _baseIndex + 100;

            // Rejects a data start past the end of the array, and any point count above the bytes
            // left. The count check assumes each point takes at least one byte. Field reads that
            // still run past the end throw from BitConverter.
            if (index < 0 || index > temp.Length || n_datapoints > (uint)(temp.Length - index))
                throw new ArgumentOutOfRangeException("temp", "Data point count exceeds the record length.");

            // Points are packed one after another with no separator. Their layout follows
            // column_ids order. For ids {1, 4, 6, 8}, each point takes 1 + 8 + 4 + 4 = 17 bytes,
            // so with version 3 the second point starts at base + 406 + 17.
            for (int i = 0; i < n_datapoints; i++)
            {
                // A new object for each point, so values from one point never carry into the next;
                // any field whose id is absent stays at its default.
                BioLogicUnitData bluData = new BioLogicUnitData();
                // Reset for every point, so each point reads its own flag byte.
                Boolean fFlag = false;
                // index is shared across all columns and all points, so the bytes one column
                // consumes decide where the next column and the next point begin.
                for (int j = 0; j < n_columns; j++)
                {
                    // Each case stores one field and advances index by that field's stored width:
                    // 1 byte for the flag group, 2 for I_Range and Ns, 4 for floats and four-byte
                    // integers, 8 for doubles.
                    switch (column_ids[j])
                    {
                        // Trace for ids {4, 1, 2} with a point starting at p: id 4 reads the
                        // double at p to p+7, id 1 reads the flag byte at p+8 and sets fFlag, id 2
                        // reads nothing, and the next point starts at p+9.
                        case 1:
                        case 2:
                        case 3:
                        case 21:
                        case 31:
                        case 65:
                            // Ids 1, 2, 3, 21, 31 and 65 share one byte per point, read at the
                            // position of the first of them in the list. Listing several of them
                            // still uses only that one byte.
                            if (!fFlag)
                            {
                                // Bit layout: bits 0-1 mode, bit 2 ox_red, bit 3 error, bit 4
                                // control_changes, bit 5 Ns_changes, bit 6 counter_inc (as the
                                // LantaDor reader reads it). Example: 0x55 gives mode 1, ox_red 1,
                                // error 0, control_changes 1, Ns_changes 0, counter_inc 1.
                                bluData.mode = (byte)(temp[index] & 3);
                                // Shifts and masks the same byte taken at index; index is not
                                // moved until all six flags are extracted.
                                bluData.ox_red = (byte)((temp[index] >> 2) & 1);
                                bluData.error = (byte)((temp[index] >> 3) & 1);
                                bluData.control_changes = (byte)((temp[index] >> 4) & 1);
                                bluData.Ns_changes = (byte)((temp[index] >> 5) & 1);
                                bluData.counter_inc = (byte)((temp[index] >> 6) & 1);
                                // The flag byte counts once per point, however many flag ids the
                                // column list holds.
                                index++;
                                // Later flag ids in the same point skip the read and do not
                                // advance index.
                                fFlag = true;
                            }
                            // break leaves only the switch; the for loop goes on with the next
                            // column id.
                            break;
                        case 4:
                            // Eight bytes from index in machine byte order; throws if fewer than
                            // eight remain.
                            bluData.time = BitConverter.ToDouble(temp, index);
                            index += 8;
                            break;
                        case 5:
                            // Four-byte float; id 5 fills control_v_i, while ids 19 and 20 fill
                            // the separate control_V and control_I fields.
                            bluData.control_v_i = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 6:
                            // Ewe at id 6 and AbsEwe at id 33 are separate floats; with ids {4, 6}
                            // each point takes 8 + 4 = 12 bytes.
                            bluData.Ewe = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 7:
                            // Id 7 fills dq and id 23 fills dQ; these are separate fields, both
                            // stored as doubles.
                            bluData.dq = BitConverter.ToDouble(temp, index);
                            index += 8;
                            break;
                        case 8:
                            bluData.I = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 9:
                            bluData.Ece = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        // Ids 11 and 76 both fill ArI. Id 11 is stored 8 bytes wide and id 76 is
                        // stored 4 bytes wide, widened to double on assignment.
                        case 11:
                            // An eight-byte ArI; id 76 below fills the same field from a four-byte
                            // value.
                            bluData.ArI = BitConverter.ToDouble(temp, index);
                            index += 8;
                            break;
                        case 13:
                            // Q_Qo holds id 13 as a double; id 434 fills the separate float field
                            // _Q_Qo_.
                            bluData.Q_Qo = BitConverter.ToDouble(temp, index);
                            index += 8;
                            break;
                        case 16:
                            bluData.Analog_IN_1 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 17:
                            bluData.Analog_IN_2 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 19:
                            bluData.control_V = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 20:
                            bluData.control_I = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 23:
                            bluData.dQ = BitConverter.ToDouble(temp, index);
                            index += 8;
                            break;
                        case 24:
                            // cycle_number is an eight-byte double, not an integer, so it advances
                            // by 8.
                            bluData.cycle_number = BitConverter.ToDouble(temp, index);
                            index += 8;
                            break;
                        case 32:
                            // Ids 32 to 38 are consecutive four-byte floats: with all seven listed
                            // they take 28 bytes per point.
                            bluData.freq = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 33:
                            bluData.AbsEwe = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 34:
                            bluData.AbsI = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 35:
                            bluData.Phase_Z = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 36:
                            bluData.AbsZ = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 37:
                            bluData.Re_Z = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 38:
                            bluData.MIm_Z = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 39:
                            // I_Range and Ns are two-byte values, so they advance the index by 2,
                            // not 4.
                            bluData.I_Range = BitConverter.ToUInt16(temp, index);
                            index += 2;
                            break;
                        case 50:
                            bluData.Nodef_0x0032 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 70:
                            // Ids 70 and 74 are decoded into P and Energy, but GetColName labels
                            // them "No Def." and GetDatas returns 0 for them, so their values are
                            // reachable only through UnitDataList.
                            bluData.P = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 73:
                            bluData.Nodef_0x0049 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 74:
                            bluData.Energy = BitConverter.ToDouble(temp, index);
                            index += 8;
                            break;
                        case 75:
                            bluData.Analog_OUT = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 76:
                            // Float widened to double into ArI. If a list holds both 11 and 76,
                            // the one later in column order overwrites the other for that point.
                            bluData.ArI = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 77:
                            bluData.ArEwe = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 78:
                            bluData.Cs_2 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 96:
                            // Ids 96 to 101 are six consecutive float fields, 24 bytes per point
                            // when all are listed.
                            bluData.AbsEce = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 97:
                            bluData.Nodef_0x0061 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 98:
                            bluData.Phase_Zce = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 99:
                            bluData.AbsZce = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 100:
                            bluData.Re_Zce = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 101:
                            bluData.MIm_Zce = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 123:
                            // Ids 123 to 126 are four eight-byte fields, 32 bytes per point when
                            // all are listed.
                            bluData.Energy_charge = BitConverter.ToDouble(temp, index);
                            index += 8;
                            break;
                        case 124:
                            bluData.Energy_discharge = BitConverter.ToDouble(temp, index);
                            index += 8;
                            break;
                        case 125:
                            bluData.Capacitance_charge = BitConverter.ToDouble(temp, index);
                            index += 8;
                            break;
                        case 126:
                            bluData.Capacitance_discharge = BitConverter.ToDouble(temp, index);
                            index += 8;
                            break;
                        case 131:
                            bluData.Ns = BitConverter.ToUInt16(temp, index);
                            index += 2;
                            break;
                        case 134:
                            bluData.Nodef_0x0086 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 135:
                            bluData.Nodef_0x0087 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 163:
                            bluData.AbsEstack = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 168:
                            bluData.Rcmp = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 169:
                            bluData.Cs = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 172:
                            bluData.Cp = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 173:
                            bluData.Cp_2 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 241:
                            // From here to id 392 the cases come in pairs, one field suffixed 1
                            // and one suffixed 2, each a four-byte float.
                            bluData.AbsE1 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 242:
                            bluData.AbsE2 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 271:
                            bluData.Phase_Z1 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 272:
                            bluData.Phase_Z2 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 301:
                            bluData.AbsZ1 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 302:
                            bluData.AbsZ2 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 331:
                            bluData.Re_Z1 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 332:
                            bluData.Re_Z2 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 361:
                            bluData.MIm_Z1 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 362:
                            bluData.MIm_Z2 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 391:
                            bluData.ArE1 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 392:
                            bluData.ArE2 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 422:
                            // Ids 422 to 426 and 430 to 433 are float groups of five and four
                            // fields.
                            bluData.Phase_Zstack = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 423:
                            bluData.AbsZstack = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 424:
                            bluData.Re_Zstack = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 425:
                            bluData.MIm_Zstack = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 426:
                            bluData.ArEstack = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 430:
                            bluData.Phase_Zwe_ce = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 431:
                            bluData.AbsZwe_ce = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 432:
                            bluData.Re_Zwe_ce = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 433:
                            bluData.MIM_Zwe_ce = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 434:
                            bluData._Q_Qo_ = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 435:
                            bluData.dQ_C = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 441:
                            bluData.ArEce = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 462:
                            // Temperature is a four-byte float like most ids from 400 up; in that
                            // range only 467 is a double, and 468 and 469 are integers.
                            bluData.Temperature = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 467:
                            // Eight bytes, so a point carrying id 467 is four bytes longer than
                            // one carrying a float id in its place.
                            bluData.Q_charge_discharge = BitConverter.ToDouble(temp, index);
                            index += 8;
                            break;
                        case 468:
                            // half_cycle and z_cycle are unsigned four-byte integers, not floats.
                            bluData.half_cycle = BitConverter.ToUInt32(temp, index);
                            index += 4;
                            break;
                        case 469:
                            // Four-byte unsigned integer; byte order follows the machine like
                            // every other read.
                            bluData.z_cycle = BitConverter.ToUInt32(temp, index);
                            index += 4;
                            break;
                        case 471:
                            bluData.ArEce2 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 473:
                            bluData.THD_Ewe = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 474:
                            bluData.THD_I = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 476:
                            bluData.NSD_Ewe = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 477:
                            bluData.NSD_I = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 479:
                            bluData.NSR_Ewe = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 480:
                            bluData.NSR_I = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 486:
                            // Ids 486 to 491 and 492 to 497 form two runs of six float fields
                            // each, with suffixes h2 to h7.
                            bluData.AbsEwe_h2 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 487:
                            bluData.AbsEwe_h3 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 488:
                            bluData.AbsEwe_h4 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 489:
                            bluData.AbsEwe_h5 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 490:
                            bluData.AbsEwe_h6 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 491:
                            bluData.AbsEwe_h7 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 492:
                            bluData.AbsI_h2 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 493:
                            bluData.AbsI_h3 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 494:
                            bluData.AbsI_h4 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 495:
                            bluData.AbsI_h5 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 496:
                            bluData.AbsI_h6 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            break;
                        case 497:
                            bluData.AbsI_h7 = BitConverter.ToSingle(temp, index);
                            index += 4;
                            // Ids above 497 reach the default case below, as do unlisted ids
                            // between the cases.
                            break;
                        // Ids without a case here advance nothing. The next column is then read
                        // from the offset where this id's data would have started.
                        default:
                            // Example: with ids {4, 500, 6}, time is read at p, id 500 consumes
                            // nothing, and id 6 is then read at p+8, right after the time value.
                            break;
                    }
                }
                // Added even when no listed id matched, so the list always ends up with
                // n_datapoints entries.
                UnitDataList.Add(bluData);

            }
        }

        /// <summary>
        /// Returns one label per entry of column_ids in the same order, so labels line up with the
        /// entries of each GetDatas row.
        /// </summary>
        public List<string> GetColName()
        {
            // A new list on each call, so callers may change it without touching the record.
            List<string> colnamelist = new List<string>();
            // column_ids is always set by the constructor, so it is never null here; with no
            // columns the result is empty.
            foreach (ushort colid in column_ids)
            {
                // Labels come only from the id, not from the decoded values, so the same record
                // always yields the same labels.
                switch (colid)
                {
                    // Each flag id gets its own label, though all of them come from the one shared
                    // byte per point.
                    case 1:
                        colnamelist.Add("mode");
                        break;
                    case 2:
                        colnamelist.Add("ox/red");
                        break;
                    case 3:
                        colnamelist.Add("error");
                        break;
                    case 21:
                        colnamelist.Add("control changes");
                        break;
                    case 31:
                        colnamelist.Add("Ns changes");
                        break;
                    case 65:
                        colnamelist.Add("counter inc.");
                        break;
                    case 4:
                        colnamelist.Add("time(s)");
                        break;
                    case 5:
                        colnamelist.Add("control_V/I(V/mA)");
                        break;
                    case 6:
                        colnamelist.Add("Ewe(V)");
                        break;
                    case 7:
                        colnamelist.Add("dq(mAh)");
                        break;
                    case 8:
                        colnamelist.Add("I(mA)");
                        break;
                    case 9:
                        colnamelist.Add("Ece(V)");
                        break;
                    // Ids 11 and 76 get the same label, since both map to ArI.
                    case 11:
                        // The unit text inside a label is the only unit information given;
                        // GetDatas returns the stored values without conversion.
                        colnamelist.Add("<I>(mA)");
                        break;
                    case 13:
                        colnamelist.Add("(Q-Qo)(mAh)");
                        break;
                    case 19:
                        colnamelist.Add("control_V(V)");
                        break;
                    case 20:
                        colnamelist.Add("control_I(mA)");
                        break;
                    case 24:
                        colnamelist.Add("cycle number");
                        break;
                    case 32:
                        colnamelist.Add("freq(Hz)");
                        break;
                    case 33:
                        colnamelist.Add("|Ewe|(V)");
                        break;
                    case 34:
                        colnamelist.Add("|I|(A)");
                        break;
                    case 35:
                        colnamelist.Add("Phase(Z)(deg)");
                        break;
                    case 36:
                        colnamelist.Add("|Z|(Ohm)");
                        break;
                    case 37:
                        colnamelist.Add("Re(Z)(Ohm)");
                        break;
                    case 38:
                        colnamelist.Add("-Im(Z)(Ohm)");
                        break;
                    case 39:
                        colnamelist.Add("I Range");
                        break;
                    case 76:
                        colnamelist.Add("<I>(mA)");
                        break;
                    case 77:
                        colnamelist.Add("<Ewe>(V)");
                        break;
                    case 78:
                        colnamelist.Add("Cs^-2(uF^-2)");
                        break;
                    case 96:
                        colnamelist.Add("|Ece|(V)");
                        break;
                    case 97:
                        colnamelist.Add("No def.(0x0061)");
                        break;
                    case 98:
                        colnamelist.Add("Phase(Zce)(deg)");
                        break;
                    case 99:
                        colnamelist.Add("|Zce|(Ohm)");
                        break;
                    case 100:
                        colnamelist.Add("Re(Zce)(Ohm)");
                        break;
                    case 101:
                        colnamelist.Add("-Im(Zce)(Ohm)");
                        break;
                    case 131:
                        colnamelist.Add("Ns");
                        break;
                    case 169:
                        colnamelist.Add("Cs(uF)");
                        break;
                    case 172:
                        colnamelist.Add("Cp(uF)");
                        break;
                    case 173:
                        colnamelist.Add("Cp^-2(uF^-2)");
                        break;
                    // Ids without a label, including some the constructor decodes, still produce
                    // an entry so the label count equals the column count.
                    default:
                        // Example: ids {4, 70} give the labels ["time(s)", "No Def."].
                        colnamelist.Add("No Def.");
                        break;
                }
            }

            // Its Count equals column_ids.Length, since every id adds exactly one entry.
            return colnamelist;
        }

        /// <summary>
        /// Builds one row per point with exactly column_ids.Length entries. Values are boxed in
        /// their field's own type (byte for flags, float, double, ushort), so callers must convert
        /// each entry by its actual type.
        /// </summary>
        public List<List<object>> GetDatas()
        {
            // Built fresh on each call; the boxed values are copies, so editing the rows does not
            // change UnitDataList.
            List<List<object>> dataslist = new List<List<object>>();
            // Rows follow UnitDataList, so row k is the k-th point in file order; an empty list
            // gives an empty result.
            foreach (BioLogicUnitData bludata in UnitDataList)
            {
                // One row per point, filled in column_ids order, so entry j matches label j from
                // GetColName.
                List<object> datalist = new List<object>();
                foreach (ushort colid in column_ids)
                {
                    // This switch has its own id list, separate from those of the constructor and
                    // GetColName; an id must appear here for its decoded value to be returned.
                    switch (colid)
                    {
                        // The shared flag byte expands here into one separate value per flag id
                        // listed.
                        case 1:
                            // mode holds bits 0 and 1 of the flag byte, so it is 0 to 3; the other
                            // five flags are 0 or 1.
                            datalist.Add(bludata.mode);
                            break;
                        case 2:
                            datalist.Add(bludata.ox_red);
                            break;
                        case 3:
                            datalist.Add(bludata.error);
                            break;
                        case 21:
                            datalist.Add(bludata.control_changes);
                            break;
                        case 31:
                            datalist.Add(bludata.Ns_changes);
                            break;
                        case 65:
                            datalist.Add(bludata.counter_inc);
                            break;
                        case 4:
                            datalist.Add(bludata.time);
                            break;
                        case 5:
                            datalist.Add(bludata.control_v_i);
                            break;
                        case 6:
                            datalist.Add(bludata.Ewe);
                            break;
                        case 7:
                            datalist.Add(bludata.dq);
                            break;
                        case 8:
                            datalist.Add(bludata.I);
                            break;
                        case 9:
                            datalist.Add(bludata.Ece);
                            break;
                        // Ids 11 and 76 both return ArI, whichever width it was stored at.
                        case 11:
                            // When a list holds both 11 and 76, both entries show the same value,
                            // the one decoded last.
                            datalist.Add(bludata.ArI);
                            break;
                        case 13:
                            datalist.Add(bludata.Q_Qo);
                            break;
                        case 19:
                            datalist.Add(bludata.control_V);
                            break;
                        case 20:
                            datalist.Add(bludata.control_I);
                            break;
                        case 24:
                            datalist.Add(bludata.cycle_number);
                            break;
                        case 32:
                            datalist.Add(bludata.freq);
                            break;
                        case 33:
                            datalist.Add(bludata.AbsEwe);
                            break;
                        case 34:
                            datalist.Add(bludata.AbsI);
                            break;
                        case 35:
                            datalist.Add(bludata.Phase_Z);
                            break;
                        case 36:
                            datalist.Add(bludata.AbsZ);
                            break;
                        case 37:
                            datalist.Add(bludata.Re_Z);
                            break;
                        case 38:
                            datalist.Add(bludata.MIm_Z);
                            break;
                        case 39:
                            datalist.Add(bludata.I_Range);
                            break;
                        case 50:
                            // Id 50 returns its decoded value here, but GetColName labels it "No
                            // Def."; ids 73, 134 and 135 behave the same way.
                            datalist.Add(bludata.Nodef_0x0032);
                            break;
                        case 73:
                            datalist.Add(bludata.Nodef_0x0049);
                            break;
                        case 76:
                            datalist.Add(bludata.ArI);
                            break;
                        case 77:
                            datalist.Add(bludata.ArEwe);
                            break;
                        case 96:
                            datalist.Add(bludata.AbsEce);
                            break;
                        case 97:
                            datalist.Add(bludata.Nodef_0x0061);
                            break;
                        case 98:
                            datalist.Add(bludata.Phase_Zce);
                            break;
                        case 99:
                            datalist.Add(bludata.AbsZce);
                            break;
                        case 100:
                            datalist.Add(bludata.Re_Zce);
                            break;
                        case 101:
                            datalist.Add(bludata.MIm_Zce);
                            break;
                        case 131:
                            datalist.Add(bludata.Ns);
                            break;
                        case 134:
                            datalist.Add(bludata.Nodef_0x0086);
                            break;
                        case 135:
                            datalist.Add(bludata.Nodef_0x0087);
                            break;
                        case 169:
                            datalist.Add(bludata.Cs);
                            break;
                        case 172:
                            datalist.Add(bludata.Cp);
                            break;
                        case 173:
                            datalist.Add(bludata.Cp_2);
                            break;
                        // Ids without a case give a boxed int 0, which keeps each row aligned with
                        // the labels.
                        default:
                            // Example: with ids {4, 70} and a time of 1.5, a row is [1.5, 0].
                            datalist.Add(0);
                            break;
                    }
                }
                // Added even when every entry is the default 0, so the row count equals
                // UnitDataList.Count.
                dataslist.Add(datalist);
            }
            // The outer list has one row per point, and each row has column_ids.Length entries.
            return dataslist;
        }
    }
}
