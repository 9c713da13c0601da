using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using CommonLib;
using ExtData;
using LantaDor.Data;
using LantaDor.Data.BZMData;
using LantaDor.Data.SMData;
using Xunit;

namespace LantaDor.Tests
{
    public class BioLogicTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "bio_" + Guid.NewGuid().ToString("N"));

        public BioLogicTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        // Binary column ids with the matching .mpt headers ("control/V/mA" and "mode" are unknown to the text reader).
        static readonly ushort[] Ids = { 1, 4, 5, 6, 8, 32, 33, 34, 35, 36, 37, 38, 39, 76, 77, 131, 469 };
        static readonly string[] Heads = { "mode", "time/s", "control/V/mA", "Ewe/V", "I/mA", "freq/Hz", "|Ewe|/V", "|I|/A",
            "Phase(Z)/deg", "|Z|/Ohm", "Re(Z)/Ohm", "-Im(Z)/Ohm", "I Range", "<I>/mA", "<Ewe>/V", "Ns", "cycle number" };
        // Two impedance points of a PEIS technique (Ns 1, mode 2) and one OCV point (Ns 0, mode 1, freq 0).
        static readonly object[][] Rows = {
            new object[] { (byte)2, 1.0, 0.5f, 3.7f, 10f, 1000f, 0.01f, 0.0002f, -30f, 2f, 1.5f, 0.9f, (ushort)3, 5f, 3.6f, (ushort)1, 4u },
            new object[] { (byte)2, 2.0, 0.5f, 3.8f, 20f, 100f, 0.01f, 0.0002f, -60f, 4f, 2f, 3f, (ushort)3, 6f, 3.5f, (ushort)1, 4u },
            new object[] { (byte)1, 3.0, 0.5f, 3.9f, 30f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, (ushort)2, 7f, 3.4f, (ushort)0, 4u },
        };
        const int RecordSize = 65;

        static void Put(BinaryWriter w, object v)
        {
            switch (v)
            {
                case byte b: w.Write(b); break;
                case double d: w.Write(d); break;
                case float f: w.Write(f); break;
                case ushort u: w.Write(u); break;
                case uint i: w.Write(i); break;
            }
        }

        static void WriteModule(BinaryWriter w, string name, uint version, byte[] data)
        {
            w.Write(Encoding.ASCII.GetBytes("MODULE" + name.PadRight(10) + new string(' ', 25)));
            w.Write(data.Length);
            w.Write(version);
            w.Write(Encoding.ASCII.GetBytes("01/02/24"));
            w.Write(data);
        }

        // Banner, a settings module holding the technique table at file offset 6289 (121-byte entries:
        // index, control type at +37), then a version-2 data module (points at +405) of Rows.
        string Mpr(string device, bool marker = true)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("BIO-LOGIC MODULAR FILE\x1a".PadRight(0x34)));
            // The settings length's low byte lands at file offset 93, the byte the readers take as the device.
            var set = new byte[0x1A00 | (device.StartsWith("SP") ? 0x58 : 0x07)];
            byte[] types = { 2, 8 };
            for (int k = 0; k < types.Length; k++)
            {
                set[6289 - 109 + 121 * k] = (byte)k;
                set[6289 - 109 + 121 * k + 37] = types[k];
            }
            WriteModule(w, "VMP Set", 0, set);
            var d = new BinaryWriter(new MemoryStream());
            d.Write((uint)Rows.Length);
            d.Write((byte)Ids.Length);
            foreach (var id in Ids) d.Write(id);
            d.Write(new byte[405 - 5 - 2 * Ids.Length]);
            foreach (var r in Rows)
                foreach (var v in r) Put(d, v);
            WriteModule(w, marker ? "VMP data" : "VMP dat", 2, ((MemoryStream)d.BaseStream).ToArray());
            return Save("a.mpr", ms.ToArray());
        }

        // Text export: an SP device ends the header at its Device line; VMP and BCS read the ctrl_type
        // line (technique per Ns). The SP layout has no Ns column.
        string Mpt(string device)
        {
            bool sp = device.StartsWith("SP");
            var cols = Enumerable.Range(0, Heads.Length).Where(i => !(sp && Heads[i] == "Ns")).ToArray();
            var lines = new List<string> { "EC-Lab ASCII FILE", null, "Device : " + device };
            if (!sp) lines.Add("ctrl_type  OCV  PEIS");
            lines.Add(string.Join("\t", cols.Select(i => Heads[i])));
            lines[1] = "Nb header lines : " + lines.Count;
            foreach (var r in Rows)
                lines.Add(string.Join("\t", cols.Select(i => Convert.ToString(r[i], CultureInfo.InvariantCulture))));
            return Save("a.mpt", Encoding.ASCII.GetBytes(string.Join("\r\n", lines) + "\r\n"));
        }

        string Save(string name, byte[] bytes)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        string Make(string ext, string device) => ext == ".mpr" ? Mpr(device) : Mpt(device);

        static T InGerman<T>(Func<T> f)
        {
            var old = CultureInfo.CurrentCulture;
            try { CultureInfo.CurrentCulture = new CultureInfo("de-DE"); return f(); }
            finally { CultureInfo.CurrentCulture = old; }
        }

        // VMP keeps the rows whose Ns names an impedance technique and builds Z from |Z| and phase, with
        // Idc from I and Vdc from Ewe; SP keeps every row and takes Z, Idc and Vdc from their own columns.
        [Theory]
        [InlineData(".mpr", "VMP3", 2, 1.7320508, -1.0, 0.01, 3.7)]
        [InlineData(".mpr", "SP-150", 3, 1.5, -0.9, 0.005, 3.6)]
        [InlineData(".mpt", "VMP3", 2, 1.7320508, -1.0, 0.01, 3.7)]
        [InlineData(".mpt", "SP-150", 3, 1.5, -0.9, 0.005, 3.6)]
        public void DataFileReader_ReadsImpedanceRows(string ext, string device, int count, double zre, double zim, double idc, double vdc)
        {
            var reader = new DataFileReader();
            Assert.True(reader.Open(Make(ext, device)));
            var eis = new List<UnitSMEisData>();
            while (reader.ReadDatas(out _, out _, out UnitSMEisData e, true) != -1)
                if (e != null) eis.Add(e);
            reader.Close();

            Assert.Equal(count, eis.Count);
            Assert.Equal(new[] { 1000.0, 100.0 }, eis.Take(2).Select(x => x.Frequency));
            Assert.Equal(zre, eis[0].Zre, 5);
            Assert.Equal(zim, eis[0].Zim, 5);
            Assert.Equal(2, eis[0].Zmag);
            Assert.Equal(-30, eis[0].ZPhase);
            Assert.Equal(idc, eis[0].Idc, 6);
            Assert.Equal(vdc, eis[0].Vdc, 5);
            Assert.Equal(TimeSpan.FromSeconds(2), eis[1].TestTime);
        }

        [Fact]
        public void OpenRead_Mpr_KeepsImpedanceRecords()
        {
            var ext = new ExtBioLogicData();
            Assert.True(ext.OpenRead(Mpr("VMP3")));

            Assert.Equal(14, ext.ColDatas.Length);
            Assert.Equal(new object[] { 1000f, 100f }, ext.ColDatas[0].Data);
            Assert.Equal(1.7320508, (float)ext.ColDatas[1].Data[0], 5);
            Assert.Equal(1.0, (float)ext.ColDatas[2].Data[0], 5);
            Assert.Equal(new object[] { 1.0, 2.0 }, ext.ColDatas.Single(c => c.Name == "Time(s)").Data);
            Assert.Equal(new object[] { 10f, 20f }, ext.ColDatas.Single(c => c.Name == "Idc(mA)").Data);
            Assert.Equal(new object[] { 4.0, 4.0 }, ext.ColDatas.Single(c => c.Name == "Cycle").Data);
            Assert.Equal(405 + 3 * RecordSize, ext.SizeofHD);
            Assert.Equal(405, ext.ByteSizeofHeader);
            Assert.Equal(RecordSize, ext.LengthOfaData);
            Assert.Equal(2, ext.SizeofData);
        }

        // SP returns every known column unfiltered; VMP and BCS keep the impedance rows in 14 fixed columns.
        [Theory]
        [InlineData("SP-150", 3)]
        [InlineData("VMP3", 2)]
        [InlineData("BCS-815", 2)]
        public void OpenRead_Mpt_ReadsColumns(string device, int rows)
        {
            var ext = new ExtBioLogicData();
            Assert.True(ext.OpenRead(Mpt(device)));

            Assert.Equal(rows, ext.SizeofData);
            Assert.Equal(device.StartsWith("SP") ? 4 : 5, ext.SizeofHD);
            Assert.Equal(14, ext.ColDatas.Length);
            Assert.Equal(device.StartsWith("SP") ? 1.5 : 1.7320508, (float)ext.ColDatas.Single(c => c.Name == "Real Z(Ohm)").Data[0], 5);
            Assert.Equal(new object[] { 1000f, 100f, 0f }.Take(rows), ext.ColDatas.Single(c => c.Name == "Frequency(Hz)").Data);
            // VMP and BCS put Ewe under "Vdc(V)"; SP has its own "<Ewe>/V" column.
            Assert.Equal(device.StartsWith("SP") ? new object[] { 3.6f, 3.5f, 3.4f } : new object[] { 3.7f, 3.8f },
                ext.ColDatas.Single(c => c.Name == "Vdc(V)").Data);
            Assert.Equal(new object[] { (ushort)3, (ushort)3, (ushort)2 }.Take(rows), ext.ColDatas.Single(c => c.Name == "IRange").Data);
        }

        [Fact]
        public void OpenRead_RejectsOtherExtensionAndMissingMarker()
        {
            var ext = new ExtBioLogicData();
            Assert.False(ext.OpenRead(Save("a.txt", System.IO.File.ReadAllBytes(Mpt("VMP3")))));
            Assert.False(ext.OpenRead(Mpr("VMP3", marker: false)));
            Assert.Null(ext.ColDatas);
        }

        // Columns: Ns or cycle, freq, Re Z, -Im Z, Vdc, Vac, Idc, |Iac|, time.
        [Theory]
        [InlineData(".mpr", "VMP3", 2, new[] { 1, 1000, 1.5, 0.9, 3.6, double.NaN, 5, double.NaN, 1 })]
        [InlineData(".mpt", "VMP3", 2, new[] { 1, 1000, 1.7320508, 1, 3.7, double.NaN, 10, double.NaN, 1 })]
        [InlineData(".mpt", "SP-150", 3, new[] { 0, 1000, 1.5, 0.9, 3.6, 0.01, 5, 0.0002, 1 })]
        [InlineData(".zmf", "", 2, new[] { 1, 1000, 1.5, 0.9, 3.6, 0, 0.005, 0, 1 })]
        public void OpenRead2_ReturnsImpedanceTable(string ext, string device, int rows, double[] first)
        {
            double[,] t = new ExtBioLogicData().OpenRead2(ext == ".zmf" ? Zmf() : Make(ext, device));

            Assert.Equal(rows, t.GetLength(0));
            Assert.Equal(9, t.GetLength(1));
            for (int i = 0; i < 9; i++) Assert.Equal(first[i], t[0, i], 5);
            Assert.Equal(100, t[1, 1], 5);
        }

        string Zmf()
        {
            var bytes = new List<byte>(new byte[Marshal.SizeOf<stResHeader>()]);
            bytes[0] = 2;   // version 2.0.0.0
            for (int i = 0; i < 2; i++)
            {
                var d = new stDefBzaTestData(0)
                {
                    TestTime = i + 1, nCycle = 1, fFreq = i == 0 ? 1000 : 100, real = 1.5, img = -0.9, Vdc = 3.6, Idc = 0.005
                };
                bytes.AddRange(CoSerialize.StructureToByteArray(d));
            }
            return Save("a.zmf", bytes.ToArray());
        }

        // Version 0 stores one-byte ids and points at +100; version 3 points at +406; others right after
        // the id list. Every id advances by its own width (id 5 is a 4-byte float), and the flag ids share
        // one byte at the first flag's position, counter_inc at bit 6 as 001 reads it.
        [Theory]
        [InlineData(0u, 100)]
        [InlineData(3u, 406)]
        [InlineData(1u, 0)]
        public void ModuleData_DecodesPoints(uint version, int dataStart)
        {
            ushort[] ids = { 4, 5, 1, 2, 3, 21, 31, 6, 39, 131 };
            var w = new BinaryWriter(new MemoryStream());
            w.Write(new byte[7]);
            w.Write(2u);
            w.Write((byte)ids.Length);
            foreach (var id in ids)
                if (version == 0) w.Write((byte)id); else w.Write(id);
            if (dataStart > 0) w.Write(new byte[7 + dataStart - w.BaseStream.Position]);
            for (int i = 0; i < 2; i++)
            {
                w.Write(10.0 + i); w.Write(0.25f); w.Write((byte)(i == 0 ? 0x7D : 0x02)); w.Write(3.5f + i); w.Write((ushort)41); w.Write((ushort)(i + 1));
            }

            var md = new ModuleData(((MemoryStream)w.BaseStream).ToArray(), 7, version);

            Assert.Equal(ids, md.column_ids);
            Assert.Equal(2, md.UnitDataList.Count);
            var p = md.UnitDataList[0];
            Assert.Equal((10.0, 0.25f, 3.5f, (ushort)41, (ushort)1), (p.time, p.control_v_i, p.Ewe, p.I_Range, p.Ns));
            Assert.Equal(new byte[] { 1, 1, 1, 1, 1, 1 }, new[] { p.mode, p.ox_red, p.error, p.control_changes, p.Ns_changes, p.counter_inc });
            var q = md.UnitDataList[1];
            Assert.Equal((11.0, 4.5f, (byte)2, (byte)0, (ushort)2), (q.time, q.Ewe, q.mode, q.ox_red, q.Ns));
        }

        [Fact]
        public void ReadTxt_PlainTable_ScalesByUnitUnderAnyCulture()
        {
            string path = Save("iv.txt", Encoding.ASCII.GetBytes("E/V\tI/mA\r\n0.1\t2.5\r\n0.2\t-0.125\r\n"));
            var txt = InGerman(() => { var t = new ReadTxtDataForIVMan(); Assert.True(t.OpenRead(path)); return t; });

            Assert.False(txt.BasData);
            Assert.Equal(2, txt.ColNo);
            Assert.Equal(new[] { "E/V", "I/mA" }, txt.ColNames);
            Assert.Equal(new[,] { { 0.1, 0.0025 }, { 0.2, -0.000125 } }, txt.Datas);
        }

        // With both the scan rate and the sampling interval, a time column (interval / rate per point) comes
        // first; with the scan rate alone there is no time base and the table is read as it is.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReadTxt_Voltammetry_AddsTimeColumn(bool interval)
        {
            string text = "Experiment Type: Cyclic Voltammetry\r\nScan rate: 100 (mV/s)\r\n" + (interval ? "Sample Interval: 1 mV\r\n" : "")
                + "Potential/V, Current/A\r\n0.5, 1e-6\r\n0.501, 2e-6\r\n";
            string path = Save("cv.txt", Encoding.ASCII.GetBytes(text));
            var txt = InGerman(() => { var t = new ReadTxtDataForIVMan(); Assert.True(t.OpenRead(path)); return t; });

            Assert.Equal(interval, txt.BasData);
            Assert.Equal(interval ? 3 : 2, txt.ColNo);
            int c = interval ? 1 : 0;
            Assert.Equal(0.501, txt.Datas[1, c], 10);
            Assert.Equal(2e-6, txt.Datas[1, c + 1], 12);
            if (interval)
            {
                Assert.Equal(0.1, txt.ScanRate, 10);
                Assert.Equal(0.001, txt.SamplingInterval, 10);
                Assert.Equal(0.01, txt.Datas[0, 0], 10);
                Assert.Equal(0.02, txt.Datas[1, 0], 10);
            }
        }
    }
}
