/*
 * Reads electrochemical measurement files into column objects or into a row-per-point matrix of
 * impedance data. Extensions pick the reader: binary ".mpr" files are cut at the "MODULEVMP data"
 * marker or split into modules, tab-separated ".mpt" text is parsed line by line after a header
 * scan, and ".zmf", ".seo" and ".sde" go through the LantaDor DataFileReader. OpenRead fills
 * ColDatas, while OpenRead2 returns a double[,] whose nine columns keep the same order across
 * readers: index, frequency, real part, negated imaginary part, four value slots, and time. For
 * some device kinds, rows are kept only when their technique is impedance-type, and the real and
 * imaginary parts are derived from |Z| and phase. Every read overwrites the shared size
 * properties, so they describe only the most recent call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LantaDor;
using System.Text;
using System.Data;
using Columns = LantaDor.Data.BiologicData.DataCols;

namespace ExtData {
    /// <summary>
    /// Holds the result of the last read in its public properties; nothing clears them between
    /// calls, so a reader that leaves a property unset keeps the earlier value.
    /// </summary>
    public class ExtBioLogicData {
        /// <summary>
        /// The binary readers set this to the payload length read after the marker, and the text
        /// readers set it to the "Nb header lines" count; ReadZmpData does not set it.
        /// </summary>
        public int SizeofHD { get; set; }

        /// <summary>
        /// For the binary readers, this is the byte count in the payload before the first record
        /// (payload length minus records × record size); the text readers and ReadZmpData set it to
        /// 0.
        /// </summary>
        public int ByteSizeofHeader { get; set; }

        /// <summary>
        /// Bytes per binary record, the sum of ValueSize over the kept columns; 0 after a text or
        /// ReadZmpData read.
        /// </summary>
        public int LengthOfaData { get; set; }

        /// <summary>
        /// Number of records or rows. The "Mode" filter in ReadMprData and the impedance filter in
        /// ReadMptData and ReadMptData2 reduce it to the number of rows they kept.
        /// </summary>
        public int SizeofData { get; set; }

        /// <summary>
        /// Set by ReadMprData and ReadMptData, so only OpenRead fills it; each Columns holds one
        /// column's values in Data, in row order.
        /// </summary>
        public Columns[] ColDatas { get; set; }

        /// <summary>
        /// 16-bit column IDs that are passed to the Columns constructor and compared with
        /// Columns.ID. IDs 1, 2, 3, 21, 31 and 65 are flag columns that are decoded from bits of
        /// one byte. Some IDs the readers use (77, 131, 169, 172) are not members of this enum and
        /// appear as bare numbers.
        /// </summary>
        public enum eColumnID {
            mode = 1,                      // 0x0001
            ox_red = 2,                    // 0x0002
            error = 3,                     // 0x0003
            control_changes = 21,          // 0x0015
            Ns_changes = 31,               // 0x001F
            counter_inc = 65,              // 0x0041
            time = 4,                      // 0x0004
            control_v_i = 5,               // 0x0005
            Ewe = 6,                       // 0x0006
            dq = 7,                        // 0x0007
            I = 8,                         // 0x0008
            Ece = 9,                       // 0x0009
            ArI = 11,                      // 0x000B
            Q_Qo = 13,                     // 0x000D
            Analog_IN1 = 16,               // 0x0010
            Analog_IN2 = 17,               // 0x0011
            control_V = 19,                // 0x0013
            control_I = 20,                // 0x0014
            dQ = 23,                       // 0x0017
            cycle_number = 24,             // 0x0018
            freq = 32,                     // 0x0020
            AbsEwe = 33,                   // 0x0021
            AbsI = 34,                     // 0x0022
            PhaseZ = 35,                   // 0x0023
            AbsZ = 36,                     // 0x0024
            ReZ = 37,                      // 0x0025
            MImZ = 38,                     // 0x0026
            I_Range = 39,                  // 0x0027
            Nodef0032 = 50,                // 0x0032
            P = 70,                        // 0x0046
            Nodef0049 = 73,                // 0x0049
            Energy = 74,                   // 0x004A
            Analog_OUT = 75,               // 0x004B
            ArI2 = 76,                     // 0x004C
        }
        /// <summary>
        /// ReadMprData3 sets this to true once it finds the modular-file header text; nothing in
        /// this class sets it back to false.
        /// </summary>
        public bool BioLogicMprData = false;
        /// <summary>
        /// Rebuilt by ReadMprData3 on each read whose header matches; it holds one Module for each
        /// "MODULE" byte sequence found after offset 0x34, in file order.
        /// </summary>
        public List<Module> ModuleList { get; set; }

        /// <summary>
        /// Chooses a reader from the lowercased extension; any other extension, including none,
        /// returns false and leaves all properties unchanged.
        /// </summary>
        public bool OpenRead(String filename) {
            bool ret = false;

            string ext = Path.GetExtension(filename).ToLower();
            if (ext == ".mpr") {
                ret = ReadMprData(filename);
            }
            else if (ext == ".mpt") {
                ret = ReadMptData(filename);
            }

            return ret;
        }

        /// <summary>
        /// 測定ファイルを解析します。
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns></returns>
        public double[,] OpenRead2(String filename) {
            double[,] ret = null;

            string ext = Path.GetExtension(filename).ToLower();
            switch (ext) {
                case ".mpr": ret = ReadMprData3(filename); break;
                case ".mpt": ret = ReadMptData2(filename); break;
                case ".zmf":
                case ".seo":
                case ".sde": ret = ReadZmpData(filename); break;
            }

            return ret;
        }

        /// <summary>
        /// Biologic社のmprファイルを読み込みます。
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns></returns>
        private bool ReadMprData(String filename) {
            string startStr = "MODULEVMP data";
            // The whole file is held in memory, and every later offset is relative to the marker
            // position s.
            byte[] whole = System.IO.File.ReadAllBytes(filename);
            byte[] start = Encoding.UTF8.GetBytes(startStr);

            // 開始位置を特定する
            int s = SearchBytes(whole, start);
            if (s < 0) {
                return false;
            }
            // 開始位置以下のデータを抜き取る
            byte[] vctr_module = new byte[(whole.Length - s)];
            Array.Copy(whole, s, vctr_module, 0, vctr_module.Length);

            // The first 0x39 bytes from the marker on are a fixed prefix; vctr_readloop is
            // everything after it, and this is the payload that the record count, column list and
            // records are read from.
            int modulelength = 0x39;
            byte[] modulesub = new byte[modulelength];
            Array.Copy(vctr_module, 0, modulesub, 0, modulesub.Length);
            byte[] vctr_readloop = new byte[vctr_module.Length - modulelength];
            Array.Copy(vctr_module, modulelength, vctr_readloop, 0, vctr_readloop.Length);

            //startindex = 41
            //endindex = 45
            //at 0x29:column lekngth
            modulelength = 0x29;
            byte[] lengthmodule = new byte[4];
            Array.Copy(modulesub, modulelength, lengthmodule, 0, lengthmodule.Length);
            // The 4 bytes at offset 0x29 of the prefix give the payload length in bytes.
            // BitConverter reads them in the machine's byte order, which is little-endian on the
            // usual platforms.
            int moduleleng = BitConverter.ToInt32(lengthmodule, 0);
            // A negative length, or a length longer than the bytes that follow the prefix, stops
            // the read before any property is changed.
            if (moduleleng < 0 || moduleleng > vctr_readloop.Length) {
                return false;
            }

            //column add in one by one byte reading module data
            byte[] columndata = new byte[moduleleng];
            Array.Copy(vctr_readloop, 0, columndata, 0, columndata.Length);

            // The first 100 payload bytes are copied out for the header fields, so the payload
            // must hold at least 100 bytes after the prefix for Array.Copy to succeed.
            int moduleTop = 100;    //0x64
            byte[] module32 = new byte[moduleTop];
            Array.Copy(vctr_readloop, 0, module32, 0, module32.Length);
            //get record count
            int recordcount = BitConverter.ToInt32(module32, 0);

            modulelength = 0x4;
            byte[] sub_module32 = new byte[moduleTop - modulelength];
            Array.Copy(module32, modulelength, sub_module32, 0, sub_module32.Length);
            //get nb_val_cols
            int nb_val_col = sub_module32[0];
            modulelength = 0x1;
            byte[] sub_sub_module32 = new byte[sub_module32.Length - modulelength];
            Array.Copy(sub_module32, modulelength, sub_sub_module32, 0, sub_sub_module32.Length);

            modulelength = 0x0;
            Dictionary<String, Columns> dicCols = new Dictionary<string, Columns>();
            // Each ID advances the offset by 2, even when the column is skipped, so later IDs stay
            // aligned. Disabled IDs and repeated names are dropped; the record walk below depends
            // on dicCols.Values yielding columns in the order they were added here.
            for (int i = 0; i < nb_val_col; i++) {
                Columns cols = new Columns(BitConverter.ToUInt16(sub_sub_module32, modulelength));
                if (cols.Enable && !dicCols.ContainsKey(cols.Name)) {
                    dicCols.Add(cols.Name, cols);
                }
                modulelength += 2;
            }

            // rcount is the size of one record. Example: a 1-byte mode column, an 8-byte time
            // column and two 4-byte columns give 1 + 8 + 4 + 4 = 17.
            int rcount = 0;
            foreach (var stCols in dicCols.Values) {
                rcount += stCols.ValueSize;
            }
            // Records fill the end of the payload, so the bytes before them are the payload length
            // minus recordcount × rcount, computed in long so the product cannot overflow int.
            // Example: length 1000, 50 records of 17 bytes gives 1000 − 850 = 150.
            long modulelength2 = moduleleng - (long)rcount * recordcount;
            if (recordcount < 0 || modulelength2 < 0) {
                return false;
            }
            // records holds exactly recordcount × rcount bytes, the record area alone.
            byte[] records = new byte[columndata.Length - modulelength2];
            Array.Copy(columndata, modulelength2, records, 0, records.Length);

            modulelength = 0;
            // modulelength is now a byte cursor into records. It advances by each column's
            // ValueSize in dictionary order, whichever branch read the value, so the column sizes
            // decide the layout of every record.
            for (int i = 0; i < recordcount; i++) {
                Byte flags = 0;
                foreach (var sCol in dicCols.Values) {
                    // 頭から値をコピー
                    if (sCol.ID == (ushort)eColumnID.mode) {
                        //disclaim first byte in struct.
                        flags = records[modulelength];
                        // The mode, ox_red, error, control_changes, Ns_changes and counter_inc
                        // columns share one flag byte that only the mode column reads; the other
                        // five take their bit from flags. Example: flags = 0x2E gives mode 2,
                        // ox_red 1, error 1, control_changes 0, Ns_changes 1 and counter_inc 0. If
                        // a flag column comes before mode in dictionary order, it sees the 0 that
                        // flags was reset to at the start of the record.
                        byte eval = (byte)(flags & (1 | 2));
                        sCol.Data.Add(eval);
                    } else if (sCol.ID == (ushort)eColumnID.ox_red) {
                        byte eval = (byte)((flags >> 2) & 1);
                        sCol.Data.Add(eval);
                    } else if (sCol.ID == (ushort)eColumnID.error) {
                        byte eval = (byte)((flags >> 3) & 1);
                        sCol.Data.Add(eval);
                    } else if (sCol.ID == (ushort)eColumnID.control_changes) {
                        byte eval = (byte)((flags >> 4) & 1);
                        sCol.Data.Add(eval);
                    } else if (sCol.ID == (ushort)eColumnID.Ns_changes) {
                        byte eval = (byte)((flags >> 5) & 1);
                        sCol.Data.Add(eval);
                    } else if (sCol.ID == (ushort)eColumnID.counter_inc) {
                        byte eval = (byte)((flags >> 6) & 1);
                        sCol.Data.Add(eval);
                    } else if (sCol.ValueType == typeof(float)) {
                        sCol.Data.Add(BitConverter.ToSingle(records, modulelength));
                    } else if (sCol.ValueType == typeof(double)) {
                        sCol.Data.Add(BitConverter.ToDouble(records, modulelength));
                    } else if (sCol.ValueType == typeof(byte)) {
                        sCol.Data.Add(records[modulelength]);
                    } else if (sCol.ValueType == typeof(ushort)) {
                        sCol.Data.Add(BitConverter.ToUInt16(records, modulelength));
                    } else if (sCol.ValueType == typeof(uint)) {
                        sCol.Data.Add(BitConverter.ToUInt32(records, modulelength));
                    }

                    modulelength += (sCol.ValueSize);
                }
            }

            // The (byte) unboxing below works because the mode branch stored a byte. Rows whose
            // mode is 2 are kept; their indices go into list, in ascending order.
            var index = 0;
            if (dicCols.ContainsKey("Mode")) {
                List<int> list = new List<int>();
                foreach (object o in dicCols["Mode"].Data) {
                    if ((byte)o == 2) {
                        list.Add(index);
                    }
                    index++;
                }

                // recordcount becomes the kept-row count, so SizeofData reports filtered rows,
                // while LengthOfaData and ByteSizeofHeader still describe the raw records.
                recordcount = list.Count;
                List<Columns> ls_results = new List<Columns>();
                Columns colFeq = new Columns((ushort)eColumnID.freq); // 0x20
                index = 0;
                // From here on, this branch looks up columns by name ("Frequency(Hz)", "|Z|(ohm)",
                // "Phase(deg)", "Time(s)", "Ewe/V", "I/mA", "z cycle", "IRange"); any missing name
                // throws KeyNotFoundException.
                foreach (object o in dicCols["Frequency(Hz)"].Data) {
                    if (list.Contains(index)) {
                        colFeq.Data.Add(o);
                    }
                    index++;
                }
                ls_results.Add(colFeq);

                Columns colZre = new Columns((ushort)eColumnID.ReZ);            // 0x25
                Columns colZmIm = new Columns((ushort)eColumnID.MImZ);          // 0x26
                Columns colAbsZ = new Columns((ushort)eColumnID.AbsZ);          // 0x24
                Columns colPhase = new Columns((ushort)eColumnID.PhaseZ);       // 0x23
                Columns colTime = new Columns((ushort)eColumnID.time);          // 0x04
                Columns colEwe = new Columns(77);                               // 0x4D
                Columns colI = new Columns((ushort)eColumnID.ArI2);             // 0x4C
                Columns colAbsEwe = new Columns(169);                           // 0xA9
                Columns colAbsI = new Columns(172);                             // 0xAC
                Columns colCycle = new Columns((ushort)eColumnID.cycle_number); // 0x18
                Columns colIrange = new Columns((ushort)eColumnID.I_Range);     // 0x27
                Columns colArEwe = new Columns((ushort)eColumnID.AbsEwe);       // 0x21
                Columns colArI = new Columns((ushort)eColumnID.AbsI);           // 0x22
                // For each kept row, the real part is |Z|·cos(phase) and the negated imaginary
                // part is −|Z|·sin(phase). Example: |Z| = 10 and phase = −45° give 7.071 and
                // 7.071. The (float) unboxing needs the stored values to be floats.
                foreach (var id in list) {
                    var absZ = (float)dicCols["|Z|(ohm)"].Data[id];
                    var phaseZ = (float)dicCols["Phase(deg)"].Data[id];
                    var zre = (float)((Math.Abs(absZ) * Math.Cos(phaseZ * Math.PI / 180)));
                    var imz = (float)((Math.Abs(absZ) * Math.Sin(phaseZ * Math.PI / 180)) * -1);

                    colZre.Data.Add(zre);
                    colZmIm.Data.Add(imz);
                    colAbsZ.Data.Add(absZ);
                    colPhase.Data.Add(phaseZ);
                    colTime.Data.Add(dicCols["Time(s)"].Data[id]);
                    colEwe.Data.Add(dicCols["Ewe/V"].Data[id]);
                    colI.Data.Add(dicCols["I/mA"].Data[id]);
                    // These four output columns are filled with zeros so that every output column
                    // has one entry per kept row.
                    colAbsEwe.Data.Add((float)0);
                    colAbsI.Data.Add((float)0);
                    // The cycle column was read as uint; it is unboxed as uint before being
                    // widened to double.
                    colCycle.Data.Add((double)(uint)dicCols["z cycle"].Data[id]);
                    colIrange.Data.Add(dicCols["IRange"].Data[id]);
                    colArEwe.Data.Add((float)0);
                    colArI.Data.Add((float)0);
                }
                ls_results.Add(colZre);
                ls_results.Add(colZmIm);
                ls_results.Add(colAbsZ);
                ls_results.Add(colPhase);
                ls_results.Add(colTime);
                ls_results.Add(colEwe);
                ls_results.Add(colI);
                ls_results.Add(colAbsEwe);
                ls_results.Add(colAbsI);
                ls_results.Add(colCycle);
                ls_results.Add(colIrange);
                ls_results.Add(colArEwe);
                ls_results.Add(colArI);

                // The output order is frequency followed by the thirteen columns added above;
                // ColDatas replaces the earlier array.
                this.ColDatas = ls_results.ToArray();
            }
            else {
                // Without a "Mode" column, all decoded columns are published unfiltered, in
                // dictionary order.
                ColDatas = new Columns[dicCols.Values.Count];
                foreach (var sCol in dicCols.Values) {
                    // index is still 0 here because the "Mode" branch, which advances it, was
                    // not taken.
                    ColDatas[index++] = sCol;
                }
            }

            // These are assigned only on success, after the whole parse; an early return false
            // leaves the earlier values in place.
            SizeofHD = moduleleng;
            ByteSizeofHeader = (int)modulelength2;
            LengthOfaData = rcount;
            SizeofData = recordcount;

            return true;
        }


        /// <summary>
        /// Biologic社のmptファイルを読み込みます。
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns></returns>
        private bool ReadMptData(String filename) {
            using System.IO.StreamReader sr = System.IO.File.OpenText(filename);

            bool IsHeaderFinish = false;
            // rowindex is the 1-based number of the line being read, and it advances on every
            // line, header lines included, so it can be compared with the "Nb header lines" value.
            int rowindex = 1;
            int headerrow = 0;
            int datarowindex = 0;
            // -1 means not yet known; 0, 1 and 2 follow the order of the Device checks below.
            int devicetype = -1;

            List<String> technicType = new List<string>();
            // 行ごとにデータを読みこむ
            Dictionary<String, Columns> dicCols = new Dictionary<string, Columns>();
            while (sr.EndOfStream is false) {
                String line = sr.ReadLine();

                if (!IsHeaderFinish) {
                    // まだ、ヘッダー処理中
                    if (devicetype == -1) {
                        // デバイスの種類を特定している。
                        string[] sHeads = line.Split(':');
                        if (sHeads.Length == 2) {
                            if (sHeads[0].Trim() == "Nb header lines") {
                                // ヘッダーの行数判定に使った変数
                                headerrow = int.Parse(sHeads[1].Trim());
                                SizeofHD = headerrow;
                            }
                            else if (sHeads[0].Trim() == "Device") {
                                // The "SP" test runs first, so a device string that contains it
                                // ends the header at once and skips the ctrl_type scan. A device
                                // string matching none of the three leaves the header unfinished,
                                // so no columns or rows are ever read.
                                if (sHeads[1].Trim().Contains("SP")) {
                                    devicetype = 0;
                                    IsHeaderFinish = true;
                                }
                                else if (sHeads[1].Trim().Contains("VMP")) {
                                    devicetype = 1;
                                }
                                else if (sHeads[1].Trim().Contains("BCS")) {
                                    devicetype = 2;
                                }
                            }
                        }
                    }
                    else if (devicetype == 1 || devicetype == 2) {
                        // デバイスがVMP
                        if (line.Contains("ctrl_type")) {
                            // The line is split on single spaces, and every non-empty token after
                            // the first is kept. Example: "ctrl_type  PEIS  CA" gives ["PEIS",
                            // "CA"], so a row's Ns value of 0 maps to "PEIS" and 1 maps to "CA".
                            string[] sHeads = line.Split(' ');
                            for (int i = 1; i < sHeads.Length; i++) {
                                if (sHeads[i] != "") {
                                    technicType.Add(sHeads[i]);
                                }
                            }
                            IsHeaderFinish = true;
                        }
                    }
                }
                else {
                    // ヘッダー処理完了
                    if (headerrow == rowindex) {
                        // カラム情報の行
                        string[] sHeads = line.Split('\t');
                        for (int i = 0; i < sHeads.Length; i++) {
                            // Each Columns records its tab position in ColIndex. Unlike the binary
                            // reader, there is no duplicate check here, so two enabled columns
                            // with the same name make dicCols.Add throw.
                            Columns cols = new Columns(sHeads[i].Trim(), i);
                            if (cols.Enable) {
                                dicCols.Add(cols.Name, cols);
                            }
                        }
                    }
                    else if (rowindex >= headerrow) {
                        // データ行。
                        string[] sDatas = line.Split('\t');
                        foreach (var sCol in dicCols.Values) {
                            // Each data row must have at least as many tab fields as the largest
                            // ColIndex used, or the index throws.
                            sCol.AddData(sDatas[sCol.ColIndex]);
                        }
                        datarowindex++;
                    }
                }

                rowindex++;
            }
            // ファイルを閉じる。
            sr.Close();

            int index = 0;
            // EISのみを抽出する
            if (devicetype == 1 || devicetype == 2) {
                List<int> list = new List<int>();
                foreach (ushort o in dicCols["Ns"].Data) {
                    if (o < technicType.Count && technicType[o].Contains("EIS")) {
                        list.Add(index);
                    }
                    index++;
                }
                // datarowindex becomes the kept-row count and is published as SizeofData.
                datarowindex = list.Count;
                List<Columns> ls_results = new List<Columns>();
                Columns colFeq = new Columns((ushort)eColumnID.freq);              // 0x20
                index = 0;
                foreach (object o in dicCols["Frequency(Hz)"].Data) {
                    if (list.Contains(index)) {
                        colFeq.Data.Add(o);
                    }
                    index++;
                }
                ls_results.Add(colFeq);

                Columns colZre = new Columns((ushort)eColumnID.ReZ);               // 0x25
                Columns colZmIm = new Columns((ushort)eColumnID.MImZ);             // 0x26
                Columns colAbsZ = new Columns((ushort)eColumnID.AbsZ);             // 0x24
                Columns colPhase = new Columns((ushort)eColumnID.PhaseZ);          // 0x23
                Columns colTime = new Columns((ushort)eColumnID.time);             // 0x04
                Columns colEwe = new Columns(77);                                  // 0x4D
                Columns colI = new Columns((ushort)eColumnID.ArI2);                // 0x4C
                Columns colAbsEwe = new Columns(169);                              // 0xA9
                Columns colAbsI = new Columns(172);                                // 0xAC
                Columns colCycle = new Columns((ushort)eColumnID.cycle_number);    // 0x18
                Columns colIrange = new Columns((ushort)eColumnID.I_Range);        // 0x27
                Columns colArEwe = new Columns((ushort)eColumnID.AbsEwe);          // 0x21
                Columns colArI = new Columns((ushort)eColumnID.AbsI);              // 0x22
                // This is the same derivation as in ReadMprData: the real part is |Z|·cos(phase)
                // and the negated imaginary part is −|Z|·sin(phase), with the |Z| and phase values
                // unboxed as float.
                foreach (int id in list) {
                    var absZ = (float)dicCols["|Z|(ohm)"].Data[id];
                    var phaseZ = (float)dicCols["Phase(deg)"].Data[id];
                    var zre = (float)((Math.Abs(absZ) * Math.Cos(phaseZ * Math.PI / 180)));
                    var imz = (float)((Math.Abs(absZ) * Math.Sin(phaseZ * Math.PI / 180)) * -1);

                    colZre.Data.Add(zre);
                    colZmIm.Data.Add(imz);
                    colAbsZ.Data.Add(absZ);
                    colPhase.Data.Add(phaseZ);
                    colTime.Data.Add(dicCols["Time(s)"].Data[id]);
                    colEwe.Data.Add(dicCols["Ewe/V"].Data[id]);
                    colI.Data.Add(dicCols["I/mA"].Data[id]);
                    colAbsEwe.Data.Add((float)0);
                    colAbsI.Data.Add((float)0);
                    // The cycle value is copied as stored. This reader looks up "Cycle", whereas
                    // the binary reader looks up "z cycle".
                    colCycle.Data.Add(dicCols["Cycle"].Data[id]);
                    colIrange.Data.Add(dicCols["IRange"].Data[id]);
                    colArEwe.Data.Add((float)0);
                    colArI.Data.Add((float)0);
                }
                ls_results.Add(colZre);
                ls_results.Add(colZmIm);
                ls_results.Add(colAbsZ);
                ls_results.Add(colPhase);
                ls_results.Add(colTime);
                ls_results.Add(colEwe);
                ls_results.Add(colI);
                ls_results.Add(colAbsEwe);
                ls_results.Add(colAbsI);
                ls_results.Add(colCycle);
                ls_results.Add(colIrange);
                ls_results.Add(colArEwe);
                ls_results.Add(colArI);

                this.ColDatas = ls_results.ToArray();
            }
            else { // VMP以外
                // For device kind 0 or an unknown device, every parsed column is published in the
                // order the names appeared.
                ColDatas = new Columns[dicCols.Values.Count];
                foreach (var sCol in dicCols.Values) {
                    ColDatas[index++] = sCol;
                }
            }

            // The text form has no byte layout, so the two byte-size properties are set to 0.
            ByteSizeofHeader = 0;
            LengthOfaData = 0;
            SizeofData = datarowindex;

            return true;
        }

        /// <summary>
        /// Biologic社のmprファイルを読み込みます。
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns></returns>
        private double[,] ReadMprData2(String filename) {
            int deviceType = -1;
            int offset = 93;  //0x5D
            int position = 6289;
            int dataLength = 0x79;
            int swibyte = 0x25;
            int modeData = 0;
            List<int> swibData = new List<int>();
            double[,] retResults = null;
            string startStr = "MODULEVMP data";

            byte[] whole = System.IO.File.ReadAllBytes(filename);
            // Only these three byte values set a kind; any other value leaves -1, which takes the
            // unfiltered branch further down. A file of 93 bytes or fewer makes this index throw.
            if (whole[offset] == 0x58) {
                deviceType = 0;
            }
            else if (whole[offset] == 0x07) {
                deviceType = 1;
            }
            else if (whole[offset] == 0x57) {
                deviceType = 2;
            }

            // Entries are 0x79 bytes apart starting at 6289, and the loop continues while an
            // entry's first byte equals its running position 0, 1, 2 and so on; each entry adds
            // the byte 0x25 past its start. Example: bytes 0 at 6289 and 1 at 6410, but not 2 at
            // 6531, give two entries.
            while (whole[position] == modeData) {
                swibData.Add(whole[position + swibyte]);
                position += dataLength;
                modeData++;
            }

            byte[] start = Encoding.UTF8.GetBytes(startStr);

            // 開始位置を特定する
            int s = SearchBytes(whole, start);
            if (s < 0) {
                return null;
            }
            // 開始位置以下のデータを抜き取る
            byte[] vctr_module = new byte[(whole.Length - s)];
            Array.Copy(whole, s, vctr_module, 0, vctr_module.Length);

            // From here through the record walk, the steps match ReadMprData: skip the 57-byte
            // (0x39) prefix, read the payload length at 0x29, then read the record count, column
            // count and IDs from the payload head.
            int modulelength = 57;
            byte[] modulesub = new byte[modulelength];
            Array.Copy(vctr_module, 0, modulesub, 0, modulesub.Length);
            byte[] vctr_readloop = new byte[vctr_module.Length - modulelength];
            Array.Copy(vctr_module, modulelength, vctr_readloop, 0, vctr_readloop.Length);

            //startindex = 41
            //endindex = 45
            //at 0x29:column lekngth
            modulelength = 0x29;
            byte[] lengthmodule = new byte[4];
            Array.Copy(modulesub, modulelength, lengthmodule, 0, lengthmodule.Length);
            int moduleleng = BitConverter.ToInt32(lengthmodule, 0);
            if (moduleleng < 0 || moduleleng > vctr_readloop.Length) {
                return null;
            }

            //column add in one by one byte reading module data
            byte[] columndata = new byte[moduleleng];
            Array.Copy(vctr_readloop, 0, columndata, 0, columndata.Length);

            int moduleTop = 100;    //0x64
            byte[] module32 = new byte[moduleTop];
            Array.Copy(vctr_readloop, 0, module32, 0, module32.Length);
            //get record count
            int recordcount = BitConverter.ToInt32(module32, 0);

            modulelength = 0x4;
            byte[] sub_module32 = new byte[moduleTop - modulelength];
            Array.Copy(module32, modulelength, sub_module32, 0, sub_module32.Length);
            //get nb_val_cols
            int nb_val_col = sub_module32[0];
            modulelength = 0x1;
            byte[] sub_sub_module32 = new byte[sub_module32.Length - modulelength];
            Array.Copy(sub_module32, modulelength, sub_sub_module32, 0, sub_sub_module32.Length);

            modulelength = 0x0;
            Dictionary<String, Columns> dicCols = new Dictionary<string, Columns>();
            for (int i = 0; i < nb_val_col; i++) {
                Columns cols = new Columns(BitConverter.ToUInt16(sub_sub_module32, modulelength));
                if (cols.Enable && !dicCols.ContainsKey(cols.Name)) {
                    dicCols.Add(cols.Name, cols);
                }
                modulelength += 2;
            }

            int rcount = 0;
            foreach (var stCols in dicCols.Values) {
                rcount += stCols.ValueSize;
            }
            // The product is checked in long before being narrowed, so the int cast below cannot
            // lose data once recordBytes ≤ moduleleng is known.
            long recordBytes = (long)rcount * recordcount;
            if (recordcount < 0 || recordBytes > moduleleng) {
                return null;
            }
            int modulelength2 = moduleleng - (int)recordBytes;
            byte[] records = new byte[columndata.Length - modulelength2];
            Array.Copy(columndata, modulelength2, records, 0, records.Length);

            modulelength = 0;
            for (int i = 0; i < recordcount; i++) {
                Byte flags = 0;
                foreach (var sCol in dicCols.Values) {
                    // 頭から値をコピー
                    if (sCol.ID == (ushort)eColumnID.mode) {
                        //disclaim first byte in struct.
                        flags = records[modulelength];
                        byte eval = (byte)(flags & (1 | 2));
                        // Every value is stored through AddDblData; the (double) unboxing of
                        // column data later in this method depends on these entries being doubles.
                        sCol.AddDblData(eval);
                    }
                    else if (sCol.ID == (ushort)eColumnID.ox_red) {
                        byte eval = (byte)((flags >> 2) & 1);
                        sCol.AddDblData(eval);
                    }
                    else if (sCol.ID == (ushort)eColumnID.error) {
                        byte eval = (byte)((flags >> 3) & 1);
                        sCol.AddDblData(eval);
                    }
                    else if (sCol.ID == (ushort)eColumnID.control_changes) {
                        byte eval = (byte)((flags >> 4) & 1);
                        sCol.AddDblData(eval);
                    }
                    else if (sCol.ID == (ushort)eColumnID.Ns_changes) {
                        byte eval = (byte)((flags >> 5) & 1);
                        sCol.AddDblData(eval);
                    }
                    else if (sCol.ID == (ushort)eColumnID.counter_inc) {
                        byte eval = (byte)((flags >> 6) & 1);
                        sCol.AddDblData(eval);
                    }
                    else if (sCol.ValueType == typeof(float)) {
                        sCol.AddDblData(BitConverter.ToSingle(records, modulelength));
                    }
                    else if (sCol.ValueType == typeof(double)) {
                        sCol.AddDblData(BitConverter.ToDouble(records, modulelength));
                    }
                    else if (sCol.ValueType == typeof(byte)) {
                        sCol.AddDblData(records[modulelength]);
                    }
                    else if (sCol.ValueType == typeof(ushort)) {
                        sCol.AddDblData(BitConverter.ToUInt16(records, modulelength));
                    }
                    else if (sCol.ValueType == typeof(uint)) {
                        sCol.AddDblData(BitConverter.ToUInt32(records, modulelength));
                    }

                    modulelength += (sCol.ValueSize);
                }
            }

            var index = 0;
            if (deviceType == 1 || deviceType == 2) {
                List<int> list = new List<int>();
                foreach (object o in dicCols["Ns"].Data) {
                    // The Ns value is narrowed to int and used as an index into swibData, and the
                    // row is kept only when that entry exists and equals 8.
                    if ((int)(double)o < swibData.Count && swibData[(int)(Double)o] == 8) {
                        list.Add(index);
                    }
                    index++;
                }

                List<Columns> ls_results = new List<Columns>();
                // ID 131 is used as a bare number. This column copies Ns for the kept rows only,
                // using the same index list as the frequency column.
                Columns colNs = new Columns(131);                                 // 0x83
                index = 0;
                foreach (object o in dicCols["Ns"].Data) {
                    if (list.Contains(index)) {
                        colNs.Data.Add(o);
                    }
                    index++;
                }
                ls_results.Add(colNs);
                Columns colFeq = new Columns((ushort)eColumnID.freq);             // 0x20
                index = 0;
                foreach (object o in dicCols["Frequency(Hz)"].Data) {
                    if (list.Contains(index)) {
                        colFeq.Data.Add(o);
                    }
                    index++;
                }
                ls_results.Add(colFeq);

                Columns colZre = new Columns((ushort)eColumnID.ReZ);              // 0x25
                Columns colZmIm = new Columns((ushort)eColumnID.MImZ);            // 0x26
                Columns colAbsZ = new Columns((ushort)eColumnID.AbsZ);            // 0x24
                Columns colPhase = new Columns((ushort)eColumnID.PhaseZ);         // 0x23
                Columns colTime = new Columns((ushort)eColumnID.time);            // 0x04
                Columns colEwe = new Columns(77);                                 // 0x4D
                Columns colI = new Columns((ushort)eColumnID.ArI2);               // 0x4C
                Columns colAbsEwe = new Columns(169);                             // 0xA9
                Columns colAbsI = new Columns(172);                               // 0xAC
                Columns colCycle = new Columns((ushort)eColumnID.cycle_number);   // 0x18
                Columns colIrange = new Columns((ushort)eColumnID.I_Range);       // 0x27
                Columns colArEwe = new Columns((ushort)eColumnID.AbsEwe);         // 0x21
                Columns colArI = new Columns((ushort)eColumnID.AbsI);             // 0x22

                foreach (int id in list) {
                    var absZ = (double)dicCols["|Z|(ohm)"].Data[id];
                    var phaseZ = (double)dicCols["Phase(deg)"].Data[id];
                    var zre = (Math.Abs(absZ) * Math.Cos(phaseZ * Math.PI / 180));
                    var imz = (Math.Abs(absZ) * Math.Sin(phaseZ * Math.PI / 180)) * -1;

                    colZre.Data.Add(zre);
                    colZmIm.Data.Add(imz);
                    colAbsZ.Data.Add(absZ);
                    colPhase.Data.Add(phaseZ);
                    colTime.Data.Add(dicCols["Time(s)"].Data[id]);
                    colEwe.Data.Add(dicCols["Ewe/V"].Data[id]);
                    colI.Data.Add(dicCols["I/mA"].Data[id]);
                    colAbsEwe.Data.Add((double)0);
                    colAbsI.Data.Add((double)0);
                    colIrange.Data.Add(dicCols["IRange"].Data[id]);
                    colArEwe.Data.Add(double.NaN);
                    colArI.Data.Add(double.NaN);
                }
                // Together with Ns and frequency added earlier, the output has nine columns: Ns,
                // frequency, real part, negated imaginary part, Ewe, NaN, I, NaN and time.
                ls_results.Add(colZre);
                ls_results.Add(colZmIm);
                ls_results.Add(colEwe);
                ls_results.Add(colArEwe);
                ls_results.Add(colI);
                ls_results.Add(colArI);
                ls_results.Add(colTime);

                // Row count comes from the first column. Every value is unboxed as double, so
                // every output column must hold doubles; a column with fewer entries leaves its
                // trailing cells at 0.
                retResults = new double[ls_results[0].Data.Count, ls_results.Count];
                for (int i = 0; i < ls_results.Count; i++) {
                    for (int j = 0; j < ls_results[i].Data.Count; j++) {
                        retResults[j, i] = (double)ls_results[i].Data[j];
                    }
                }

            }
            else { // VMP以外
                var ls_results = new List<Columns>();

                // The file has no technique column here, so an "Ns" column of "0" entries is made,
                // one per frequency row. Adding it under "Ns" throws if the file already had a
                // column with that name.
                Columns colNs = new Columns(131);                                // 0x83
                for (int i = 0; i < dicCols["Frequency(Hz)"].Data.Count; i++) {
                    colNs.AddDblData("0");
                }
                dicCols.Add("Ns", colNs);
                ls_results.Add(dicCols["Ns"]);
                // Each of these names must exist in the file's columns, or the lookup throws
                // KeyNotFoundException.
                ls_results.Add(dicCols["Frequency(Hz)"]);
                ls_results.Add(dicCols["Real Z(Ohm)"]);
                ls_results.Add(dicCols["-Imag Z(ohm)"]);
                ls_results.Add(dicCols["Vdc(V)"]);
                ls_results.Add(dicCols["Vac(V)"]);
                ls_results.Add(dicCols["Idc(mA)"]);
                ls_results.Add(dicCols["|Iac|(A)"]);
                ls_results.Add(dicCols["Time(s)"]);

                retResults = new double[ls_results[0].Data.Count, ls_results.Count];
                for (int i = 0; i < ls_results.Count; i++) {
                    for (int j = 0; j < ls_results[i].Data.Count; j++) {
                        retResults[j, i] = (double)ls_results[i].Data[j];
                    }
                }
            }

            // This variant also leaves its sizes in the shared properties; SizeofData is the raw
            // record count, not the number of kept rows.
            SizeofHD = moduleleng;
            ByteSizeofHeader = modulelength2;
            LengthOfaData = rcount;
            SizeofData = recordcount;

            return retResults;
        }

        /// <summary>
        /// Biologic社のmprファイルを読み込みます。
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns></returns>
        private double[,] ReadMprData3(string filename) {
            var bytesData = System.IO.File.ReadAllBytes(filename);
            // Encoding.Default decides how the 52 header bytes become text; the title check only
            // needs its ASCII characters to decode as they are.
            var sHeader = Encoding.Default.GetString(bytesData, 0, 0x34);

            if (sHeader.Contains("BIO-LOGIC MODULAR FILE")) {
                BioLogicMprData = true;
                var offset = 0x34;
                int hit = -1;
                ModuleList = new List<Module>();
                // The search restarts one byte after each hit, so every occurrence is collected in
                // file order; each Module is built from the whole byte array at its hit offset.
                do {
                    hit = SearchBytes(bytesData, "MODULE", offset);
                    if (hit < 0) {
                        break;
                    }
                    Module module = new Module(bytesData, hit);
                    ModuleList.Add(module);

                    offset = hit + 1;
                } while (offset < bytesData.Length);

                // Only the first module whose Type is Data is used, and other modules are kept in
                // ModuleList for callers.
                var dataModule = ModuleList.Where(x => (x.Type == Module.eModuleType.Data)).FirstOrDefault();
                if (dataModule != null) {
                    ModuleData data = (ModuleData)dataModule.ModuleData;

                    var dataList = data.UnitDataList;
                    // When the frequency column exists, rows with frequency 0 are dropped; without
                    // it, all unit records are kept and column 1 takes whatever freq holds.
                    if (data.column_ids.Contains<ushort>((ushort)eColumnID.freq)) {
                        dataList = data.UnitDataList.Where(x => (x.freq != 0)).ToList();
                    }
                    var datas = new double[dataList.Count, 9];
                    for (var i = 0; i < dataList.Count; i++) {
                        // Column 0 takes ID 131 when present, otherwise the cycle number,
                        // otherwise 0; the test runs on every row, but the result is the same for
                        // all rows.
                        if (data.column_ids.Contains<ushort>(131)) {
                            datas[i, 0] = dataList[i].Ns;
                        }
                        else if (data.column_ids.Contains<ushort>((ushort)eColumnID.cycle_number)) {
                            datas[i, 0] = dataList[i].cycle_number;
                        }
                        else {
                            datas[i, 0] = 0;
                        }
                        datas[i, 1] = dataList[i].freq;
                        // A stored real or imaginary part is used when its column exists;
                        // otherwise it is derived from |Z| and phase in degrees. Example: |Z| = 2
                        // and phase = −30° give 1.732 and 1.0.
                        if (data.column_ids.Contains<ushort>((ushort)eColumnID.ReZ)) {
                            datas[i, 2] = dataList[i].Re_Z;
                        }
                        else {
                            datas[i, 2] = Math.Abs(dataList[i].AbsZ) * Math.Cos(dataList[i].Phase_Z * Math.PI / 180);
                        }
                        if (data.column_ids.Contains<ushort>((ushort)eColumnID.MImZ)) {
                            datas[i, 3] = dataList[i].MIm_Z;
                        }
                        else {
                            datas[i, 3] = Math.Abs(dataList[i].AbsZ) * Math.Sin(dataList[i].Phase_Z * Math.PI / 180) * -1;
                        }
                        datas[i, 4] = dataList[i].ArEwe;
                        // Columns 5 and 7 are NaN, and columns 4 and 6 take ArEwe and ArI.
                        datas[i, 5] = double.NaN;
                        datas[i, 6] = dataList[i].ArI;
                        datas[i, 7] = double.NaN;
                        datas[i, 8] = dataList[i].time;
                    }

                    return datas;
                }
            }

            return null;
        }

        /// <summary>
        /// Biologic社のmptファイルを読み込みます。
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns></returns>
        private double[,] ReadMptData2(String filename) {
            double[,] retResults = null;
            using System.IO.StreamReader sr = System.IO.File.OpenText(filename);

            bool IsHeaderFinish = false;
            int rowindex = 1;
            int headerrow = 0;
            int datarowindex = 0;
            int devicetype = -1;

            List<String> technicType = new List<string>();
            // 行ごとにデータを読みこむ
            Dictionary<String, Columns> dicCols = new Dictionary<string, Columns>();
            // The header scan and row parsing below repeat ReadMptData step for step, with the
            // same ordering rules: "Nb header lines" must come before Device, and the column-name
            // line is the one whose 1-based number equals the header count.
            while (sr.EndOfStream is false) {
                String line = sr.ReadLine();

                if (!IsHeaderFinish) {
                    // まだ、ヘッダー処理中
                    if (devicetype == -1) {
                        // デバイスの種類を特定している。
                        string[] sHeads = line.Split(':');
                        if (sHeads.Length == 2) {
                            if (sHeads[0].Trim() == "Nb header lines") {
                                // ヘッダーの行数判定に使った変数
                                headerrow = int.Parse(sHeads[1].Trim());
                                SizeofHD = headerrow;
                            }
                            else if (sHeads[0].Trim() == "Device") {
                                if (sHeads[1].Trim().Contains("SP")) {
                                    devicetype = 0;
                                    IsHeaderFinish = true;
                                }
                                else if (sHeads[1].Trim().Contains("VMP")) {
                                    devicetype = 1;
                                }
                                else if (sHeads[1].Trim().Contains("BCS")) {
                                    devicetype = 2;
                                }
                            }
                        }
                    }
                    else if (devicetype == 1 || devicetype == 2) {
                        // デバイスがVMP
                        if (line.Contains("ctrl_type")) {
                            string[] sHeads = line.Split(' ');
                            for (int i = 1; i < sHeads.Length; i++) {
                                if (sHeads[i] != "") {
                                    technicType.Add(sHeads[i]);
                                }
                            }
                            IsHeaderFinish = true;
                        }
                    }
                }
                else {
                    // ヘッダー処理完了
                    if (headerrow == rowindex) {
                        // カラム情報の行
                        string[] sHeads = line.Split('\t');
                        for (int i = 0; i < sHeads.Length; i++) {
                            Columns cols = new Columns(sHeads[i].Trim(), i);
                            if (cols.Enable) {
                                dicCols.Add(cols.Name, cols);
                            }
                        }
                    }
                    else if (rowindex >= headerrow) {
                        // データ行。
                        string[] sDatas = line.Split('\t');
                        foreach (var sCol in dicCols.Values) {
                            // Values go in through AddDblData, so the later (double) unboxing of
                            // Ns, |Z| and phase depends on these entries being doubles.
                            sCol.AddDblData(sDatas[sCol.ColIndex]);
                        }
                        datarowindex++;
                    }
                }

                rowindex++;
            }
            // ファイルを閉じる。
            sr.Close();

            int index = 0;
            // EISのみを抽出する
            if (devicetype == 1 || devicetype == 2) {
                List<int> list = new List<int>();
                foreach (object o in dicCols["Ns"].Data) {
                    // The Ns value is narrowed from double to int before it indexes the technique
                    // names; a row whose index is past the end of the list is left out.
                    if ((int)(double)o < technicType.Count && technicType[(int)(double)o].Contains("EIS")) {
                        list.Add(index);
                    }
                    index++;
                }
                datarowindex = list.Count;
                List<Columns> ls_results = new List<Columns>();

                Columns colNs = new Columns(131);                                  // 0x83
                index = 0;
                foreach (object o in dicCols["Ns"].Data) {
                    if (list.Contains(index)) {
                        colNs.Data.Add(o);
                    }
                    index++;
                }
                ls_results.Add(colNs);
                Columns colFeq = new Columns((ushort)eColumnID.freq);              // 0x20
                index = 0;
                foreach (object o in dicCols["Frequency(Hz)"].Data) {
                    if (list.Contains(index)) {
                        colFeq.Data.Add(o);
                    }
                    index++;
                }
                ls_results.Add(colFeq);

                Columns colZre = new Columns((ushort)eColumnID.ReZ);               // 0x25
                Columns colZmIm = new Columns((ushort)eColumnID.MImZ);             // 0x26
                Columns colAbsZ = new Columns((ushort)eColumnID.AbsZ);             // 0x24
                Columns colPhase = new Columns((ushort)eColumnID.PhaseZ);          // 0x23
                Columns colTime = new Columns((ushort)eColumnID.time);             // 0x04
                Columns colEwe = new Columns(77);                                  // 0x4D
                Columns colI = new Columns((ushort)eColumnID.ArI2);                // 0x4C
                Columns colAbsEwe = new Columns(169);                              // 0xA9
                Columns colAbsI = new Columns(172);                                // 0xAC
                Columns colCycle = new Columns((ushort)eColumnID.cycle_number);    // 0x18
                Columns colIrange = new Columns((ushort)eColumnID.I_Range);        // 0x27
                Columns colArEwe = new Columns((ushort)eColumnID.AbsEwe);          // 0x21
                Columns colArI = new Columns((ushort)eColumnID.AbsI);              // 0x22
                foreach (int id in list) {
                    var absZ = (double)dicCols["|Z|(ohm)"].Data[id];
                    var phaseZ = (double)dicCols["Phase(deg)"].Data[id];
                    var zre = (Math.Abs(absZ) * Math.Cos(phaseZ * Math.PI / 180));
                    var imz = (Math.Abs(absZ) * Math.Sin(phaseZ * Math.PI / 180)) * -1;

                    colZre.Data.Add(zre);
                    colZmIm.Data.Add(imz);
                    colAbsZ.Data.Add(absZ);
                    colPhase.Data.Add(phaseZ);
                    colTime.Data.Add(dicCols["Time(s)"].Data[id]);
                    colEwe.Data.Add(dicCols["Ewe/V"].Data[id]);
                    colI.Data.Add(dicCols["I/mA"].Data[id]);
                    colAbsEwe.Data.Add((double)0);
                    colAbsI.Data.Add((double)0);
                    colCycle.Data.Add(dicCols["Cycle"].Data[id]);
                    // Unlike ReadMptData, a missing "IRange" column is allowed here, and 0 is
                    // stored instead.
                    if (dicCols.ContainsKey("IRange")) {
                        colIrange.Data.Add(dicCols["IRange"].Data[id]);
                    }
                    else {
                        colIrange.Data.Add((ushort)0);
                    }

                    colArEwe.Data.Add(double.NaN);
                    colArI.Data.Add(double.NaN);
                }
                ls_results.Add(colZre);
                ls_results.Add(colZmIm);
                ls_results.Add(colEwe);
                ls_results.Add(colArEwe);
                ls_results.Add(colI);
                ls_results.Add(colArI);
                ls_results.Add(colTime);

                // The matrix has as many rows as the first column has entries, and any cell left
                // unwritten stays 0.
                retResults = new double[ls_results[0].Data.Count, ls_results.Count];
                for (int i = 0; i < ls_results.Count; i++) {
                    for (int j = 0; j < ls_results[i].Data.Count; j++) {
                        retResults[j, i] = (double)ls_results[i].Data[j];
                    }
                }

            }
            else { // VMP以外
                var ls_results = new List<Columns>();

                Columns colNs = new Columns(131);                               // 0x83
                // With no technique column, "0" entries are added to a new "Ns" column, one per
                // frequency row, and the file must contain each of the eight names looked up
                // below.
                for (int i = 0; i < dicCols["Frequency(Hz)"].Data.Count; i++) {
                    colNs.AddDblData("0");
                }
                dicCols.Add("Ns", colNs);
                ls_results.Add(dicCols["Ns"]);
                ls_results.Add(dicCols["Frequency(Hz)"]);
                ls_results.Add(dicCols["Real Z(Ohm)"]);
                ls_results.Add(dicCols["-Imag Z(ohm)"]);
                ls_results.Add(dicCols["Vdc(V)"]);
                ls_results.Add(dicCols["Vac(V)"]);
                ls_results.Add(dicCols["Idc(mA)"]);
                ls_results.Add(dicCols["|Iac|(A)"]);
                ls_results.Add(dicCols["Time(s)"]);

                retResults = new double[ls_results[0].Data.Count, ls_results.Count];
                for (int i = 0; i < ls_results.Count; i++) {
                    for (int j = 0; j < ls_results[i].Data.Count; j++) {
                        retResults[j, i] = (double)ls_results[i].Data[j];
                    }
                }
            }

            ByteSizeofHeader = 0;
            LengthOfaData = 0;
            // SizeofData is the kept-row count for device kinds 1 and 2, and the data-line count
            // otherwise.
            SizeofData = datarowindex;

            return retResults;
        }

        /// <summary>
        /// Reads records through DataFileReader until it returns -1, collects the impedance
        /// records, and copies them into the nine-column matrix. Only the two byte-size properties
        /// are set; SizeofHD and SizeofData keep their earlier values.
        /// </summary>
        private double[,] ReadZmpData(String filename) {
            double[,] retResults = null;
            var eisList = new List<LantaDor.Data.SMData.UnitSMEisData>();
            LantaDor.Data.DataFileReader reader = new LantaDor.Data.DataFileReader();

            // If Open fails, the method returns null.
            if (!(reader.Open(filename))) {
                return null;
            }
            LantaDor.Data.UnitReportGeneralData genData;
            LantaDor.Data.UnitReportCycleData cycleData;
            LantaDor.Data.SMData.UnitSMEisData eisData;
            int ret;
            do {
                // A result of -2 means the record is skipped. Any other result that comes with a
                // non-null eisData adds it, and the loop ends on -1.
                ret = reader.ReadDatas(out genData, out cycleData, out eisData, true);
                if ((ret != -2) && (eisData != null)) {
                    // EISレコード読み出し
                    eisList.Add(eisData);
                }
            } while (ret != -1);
            // The matrix is made even when no records were found, so an empty file gives a
            // zero-row array rather than null.
            retResults = new double[eisList.Count, 9];
            if (eisList.Count > 0) {
                // cycleno follows each record's CycleNo, so column 0 ends up holding every row's
                // own cycle number.
                var cycleno = eisList[0].CycleNo;
                for (int i = 0; i < eisList.Count; i++) {
                    if (cycleno != eisList[i].CycleNo) {
                        cycleno = eisList[i].CycleNo;
                    }
                    retResults[i, 0] = cycleno;
                    retResults[i, 1] = eisList[i].Frequency;
                    retResults[i, 2] = eisList[i].Zre;
                    // The imaginary part is negated and the AC current made positive, matching the
                    // sign convention of the other readers' columns 3 and 7.
                    retResults[i, 3] = eisList[i].Zim * -1;
                    retResults[i, 4] = eisList[i].Vdc;
                    retResults[i, 5] = eisList[i].Vac;
                    retResults[i, 6] = eisList[i].Idc;
                    retResults[i, 7] = Math.Abs(eisList[i].Iac);
                    // Column 8 is the record's TestTime converted to seconds.
                    retResults[i, 8] = eisList[i].TestTime.TotalSeconds;
                }
            }

            ByteSizeofHeader = 0;
            LengthOfaData = 0;

            return retResults;
        }



        /// <summary>
        /// バイナリを検索して、最初に存在するインデックスを返します。
        /// </summary>
        /// <param name="haystack"></param>
        /// <param name="needle"></param>
        /// <returns></returns>
        private int SearchBytes(byte[] haystack, byte[] needle) {
            var len = needle.Length;
            var limit = haystack.Length - len;
            for (var i = 0; i <= limit; i++) {
                var k = 0;
                for (; k < len; k++) {
                    if (needle[k] != haystack[i + k]) break;
                }
                if (k == len) return i;
            }
            return -1;
        }
        /// <summary>
        /// Works like the scan above but starts at startIndex and takes the needle as a UTF-8
        /// string; an ASCII text such as "MODULE" encodes to one byte per character.
        /// </summary>
        private int SearchBytes(byte[] haystack, string str, int startIndex) {
            byte[] needle = Encoding.UTF8.GetBytes(str);

            var len = needle.Length;
            // 検索するテキストの長さから、検索する文字列の長さを引いた場所が有効な開始位置となる
            var limit = haystack.Length - len;

            // 指定された開始位置から検索を開始する
            for (var i = startIndex; i <= limit; i++) {
                var k = 0;
                for (; k < len; k++) {
                    if (needle[k] != haystack[i + k]) break;
                }
                if (k == len) return i;
            }
            return -1;
        }
    }
}
