/*
 * Checks that DataFileReader turns Z# text files, Z100 exports and three CSV layouts into EIS rows
 * whose frequency, real and imaginary parts match F, R and I. It also checks that DataFileWriter
 * and ZSharpData write Z# rows back unchanged. Each test builds its input as text lines in its own
 * temp folder, using Write, Row11, Row3, ZSharpFile and Csv22, then drives the reader through
 * ReadEis or ReadEisZsd and compares with AssertRows. Each Z# file is read four ways: the
 * three-out and four-out ReadDatas overloads, ReadDatas plus Analysis into UsedList, and
 * ReadRawDatas. The last test reruns several tests under a comma-decimal culture.
 */
using System.Globalization;
using LantaDor.Data;
using LantaDor.Data.SMData;
using Xunit;

namespace LantaDor.Tests
{
    public class ZSharpCsvTests : IDisposable
    {
        /// <summary>
        /// Row i of each file carries F[i], R[i] and I[i]; the same strings go into the files and,
        /// parsed with InvariantCulture, into the expected values, so comparisons can be exact.
        /// </summary>
        static readonly string[] F = { "1000.5", "100.25", "10.125" };
        static readonly string[] R = { "0.0125", "0.025", "0.0375" };
        static readonly string[] I = { "-0.0035", "-0.0045", "-0.0055" };

        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own empty folder, made by
        /// the constructor and removed with its contents by Dispose.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "zsc_" + Guid.NewGuid().ToString("N"));

        public ZSharpCsvTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        string Write(string name, params string[] lines)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// Eleven fields in the order Point,Time,Freq,Zre,Zimg,Zmag,Zphase,Idc,Vdc,Temp,IRange; for
        /// i = 2 this gives Point 3, Freq 10.125 and IRange 2, as the parse test checks.
        /// </summary>
        static string Row11(int i, char d) =>
            string.Join(d, (i + 1).ToString(), (i + 1) + ".5", F[i], R[i], I[i], "0.013", "-15.6", "0.001", "3.7", "25.5", "2");

        static string Row3(int i, char d) => string.Join(d, F[i], R[i], I[i]);

        /// <summary>
        /// The reader takes the serial from the [SIF Board] block and the start time from the
        /// Started line, read month first (07/01 gives 1 July), and keeps the lines up to and
        /// including the column line as the Z# header.
        /// </summary>
        static string[] ZSharpFile(Func<int, string> row, string columns) => new[]
        {
            "[SIF Board]", "Serial Number: S123", "Firmware Version: 1.2", "",
            "[Parameters]", "Current Range(A): 1", "Started: 07/01/2023 10:20:30", "",
            "[Data]", columns, row(0), row(1), row(2)
        };

        static void AssertRows(IList<UnitSMEisData> rows)
        {
            Assert.Equal(3, rows.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(double.Parse(F[i], CultureInfo.InvariantCulture), rows[i].Frequency);
                Assert.Equal(double.Parse(R[i], CultureInfo.InvariantCulture), rows[i].Zre);
                Assert.Equal(double.Parse(I[i], CultureInfo.InvariantCulture), rows[i].Zim);
            }
        }

        static DataFileReader Open(string path)
        {
            var r = new DataFileReader();
            Assert.True(r.Open(path));
            return r;
        }

        // Reads with the three-out overload; -2 (not a data row) is passed over, -1 ends.
        static List<UnitSMEisData> ReadEis(string path, int calls = int.MaxValue)
        {
            var r = Open(path);
            var list = new List<UnitSMEisData>();
            // With the default count the loop stops at the first -1; with an explicit count it
            // makes exactly that many calls and ignores -1, so only the rows returned matter.
            for (int k = 0; k < calls; k++)
            {
                int rc = r.ReadDatas(out UnitReportGeneralData g, out UnitReportCycleData c, out UnitSMEisData e, false);
                if (e != null) list.Add(e);
                if (rc == -1 && calls == int.MaxValue) break;
            }
            r.Close();
            return list;
        }

        static List<UnitSMEisData> ReadEisZsd(DataFileReader r, List<ZSharpData> zsds)
        {
            var list = new List<UnitSMEisData>();
            // Every call before -1 must yield an EIS row; a null would still be added and break
            // the row count.
            while (r.ReadDatas(out UnitReportGeneralData g, out UnitReportCycleData c, out UnitSMEisData e, out ZSharpData z, false) != -1)
            {
                list.Add(e);
                zsds.Add(z);
            }
            return list;
        }

        [Theory]
        [InlineData(',', 11)]
        [InlineData('\t', 3)]
        public void ReadZSharp_AllOverloadsGiveFreqZreZim(char d, int fields)
        {
            Func<int, string> row = fields == 11 ? i => Row11(i, d) : i => Row3(i, d);
            string path = Write("a.z#", ZSharpFile(row, fields == 11 ? "Point,Time,Freq,Zre,Zimg,Zmag,Zphase,Idc,Vdc,Temp,IRange" : "Freq\tZre\tZimg"));

            AssertRows(ReadEis(path));

            var r = Open(path);
            Assert.Equal(new DateTime(2023, 7, 1, 10, 20, 30), r.DataHeaderValues.StartTime);
            Assert.Contains("SIF : S123", r.DataHeaderValues.SerialNo);
            var zsds = new List<ZSharpData>();
            AssertRows(ReadEisZsd(r, zsds));
            Assert.Contains("Started: 07/01/2023 10:20:30", r.ZSharpHeader);
            Assert.Equal("[Data]", r.ZSharpHeader[r.ZSharpHeader.Count - 2]);
            r.Close();

            // ReadDatas() without outs only collects records, and Analysis must run before
            // UsedList holds the EIS rows.
            r = Open(path);
            while (r.ReadDatas() != -1) { }
            r.Analysis();
            AssertRows(r.UsedList);
            r.Close();

            r = Open(path);
            var raws = new List<UnitSMEisData>();
            // ReadRawDatas yields each row as a ZSharpData until null; wrapping its three values
            // in UnitSMEisData lets AssertRows be reused.
            for (object o; (o = r.ReadRawDatas()) != null;) { var z = Assert.IsType<ZSharpData>(o); raws.Add(new UnitSMEisData(0, z.Freq, z.Zre, z.Zimg)); }
            AssertRows(raws);
            r.Close();
        }

        [Theory]
        [InlineData("Task: GEIS", "IDC: 0.1")]
        [InlineData("[GEIS]", "Phase Correction=0")]
        public void ReadZ100_TabRowsGiveFreqZreZim(string block, string last)
        {
            // Ten tab fields; the seventh is fixed at 7 so the Temperature check shows which
            // column feeds it.
            Func<int, string> row = i => string.Join('\t', F[i], R[i], I[i], "0.013", "-15.6", "3.7", "7", "8", "9", (i + 10).ToString());
            // A block opener, one setting line and a blank line precede the column line; unlike
            // ZSharpFile there is no [Data] tag.
            var lines = new List<string> { block, last, "", "Frequency\tZre\tZim\t|Z|\tPhase\tVdc\tc7\tc8\tc9\tTime" };
            lines.AddRange(Enumerable.Range(0, 3).Select(row));
            var rows = ReadEis(Write("z100.z#", lines.ToArray()));
            AssertRows(rows);
            Assert.All(rows, e => Assert.Equal(7, e.Temperature));
        }

        [Fact]
        public void ZSharpData_ParsesRowsAndWritesThemBack()
        {
            foreach (string line in new[] { Row11(0, ','), Row11(1, '\t'), Row3(2, ','), Row3(0, '\t') })
            {
                var z = new ZSharpData(line);
                Assert.True(z.IsData);
                // Clearing Line makes ToLine rebuild it from the parsed fields, so separator,
                // field count and number text such as 1000.5 and -0.0035 must come back exactly.
                z.Line = null;
                z.ToLine();
                Assert.Equal(line, z.Line);
            }
            var t = new ZSharpData(Row11(2, '\t'));
            Assert.Equal((3, 10.125, 0.0375, -0.0055, 2.0), (t.Point, t.Freq, t.Zre, t.Zimg, t.IRange));
        }

        /// <summary>
        /// A section tag, a column line, a six-field row (neither 3 nor 11 fields) and a row
        /// starting with NaN must all be rejected.
        /// </summary>
        [Theory]
        [InlineData("[Data]")]
        [InlineData("Freq,Zre,Zimg")]
        [InlineData("1,2.5,1000,0.1,-0.2,0.3")]
        [InlineData("NaN,0.1,0.2")]
        public void ZSharpData_NotDataLine_IsDataFalse(string line)
        {
            Assert.False(new ZSharpData(line).IsData);
        }

        [Fact]
        public void ReadZSharp_ShortRowEndsReadWithoutThrow()
        {
            string[] lines = ZSharpFile(i => Row11(i, ','), "Point,Time,Freq,Zre,Zimg,Zmag,Zphase,Idc,Vdc,Temp,IRange");
            // A six-field row after the three good rows must end reading in both overloads without
            // throwing, leaving exactly three rows.
            string path = Write("short.z#", lines.Append("4,4.5,1.5,0.1,-0.1,0.2").ToArray());
            AssertRows(ReadEis(path));
            var r = Open(path);
            AssertRows(ReadEisZsd(r, new List<ZSharpData>()));
            r.Close();
        }

        [Fact]
        public void CopyZSharp_WritesFileThatReadsBackTheSame()
        {
            string src = Write("src.z#", ZSharpFile(i => Row11(i, '\t'), "Point\tTime\tFreq\tZre\tZimg\tZmag\tZphase\tIdc\tVdc\tTemp\tIRange"));
            string dst = Path.Combine(_dir, "dst.z#");
            var r = Open(src);
            var zsds = new List<ZSharpData>();
            ReadEisZsd(r, zsds);
            r.Close();

            var w = new DataFileWriter(1, DataFileReader.eFileType.ZSharp);
            // The header list is taken after the reader was closed, so it stays usable after
            // Close.
            w.ZSharpHeader = r.ZSharpHeader;
            Assert.True(w.Create(dst));
            Assert.True(w.WriteHeader());
            foreach (var z in zsds) Assert.True(w.WriteData(z));
            // WriteData also accepts text and returns false for a non-row; the line-by-line
            // comparison below shows nothing was written for it.
            Assert.False(w.WriteData("not a row"));
            w.Close();

            Assert.Equal(File.ReadAllLines(src), File.ReadAllLines(dst));
            AssertRows(ReadEis(dst));
        }

        /// <summary>
        /// Twenty-two fields with frequency, Zre and Zim at positions 8 to 10.
        /// </summary>
        static string Csv22(int i) => string.Join(',', (i + 1).ToString(), "0.5", "1", "0.5", "1", "0.5", "1", "0.5",
            F[i], R[i], I[i], "0.013", "-15.6", "3.7", "0.001", "0.01", "0.0001", "25.5", "0", "0", "0", "S");

        [Theory]
        [InlineData("===============")]
        [InlineData("EIS Data Report")]
        [InlineData("ZSP")]
        public void ReadCsv_ThreeLayoutsGiveEisRows_ShortRowSkipped(string first)
        {
            // The ZSP layout has no cell or column lines and 11-field rows; the other two openers
            // share the Cell line and 22-column header.
            bool zsp = first == "ZSP";
            Func<int, string> row = zsp
                ? i => string.Join(',', (i + 1).ToString(), "0.5", F[i], R[i], I[i], "0.013", "-15.6", "0.001", "3.7", "25.5", "x")
                : Csv22;
            var lines = new List<string> { first };
            if (!zsp) lines.AddRange(new[] { "Cell 1", string.Join(',', Enumerable.Range(0, 22).Select(k => "c" + k)) });
            lines.Add(row(0));
            // This ten-field row between data rows must be skipped without ending the read.
            lines.Add(string.Join(',', Enumerable.Range(0, 10)));
            lines.Add(row(1));
            lines.Add(row(2));
            // Eight calls exceed the seven lines of the longest file, so every line is reached
            // whatever the reader returns on the short row.
            AssertRows(ReadEis(Write("a.csv", lines.ToArray()), 8));
        }

        [Fact]
        public void CommaDecimalCulture_ReadsAndWritesWithDots()
        {
            // de-DE uses a decimal comma while the files hold dots, so these tests pass only if
            // reading and writing ignore the current culture; the finally restores it.
            var old = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                ReadZSharp_AllOverloadsGiveFreqZreZim('\t', 3);
                ReadZSharp_AllOverloadsGiveFreqZreZim(',', 11);
                ReadZ100_TabRowsGiveFreqZreZim("Task: GEIS", "IDC: 0.1");
                ZSharpData_ParsesRowsAndWritesThemBack();
                CopyZSharp_WritesFileThatReadsBackTheSame();
                ReadCsv_ThreeLayoutsGiveEisRows_ShortRowSkipped("EIS Data Report");
                ReadCsv_ThreeLayoutsGiveEisRows_ShortRowSkipped("ZSP");
            }
            finally
            {
                CultureInfo.CurrentCulture = old;
            }
        }
    }
}
