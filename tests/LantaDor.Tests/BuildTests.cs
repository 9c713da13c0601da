/*
 * Writes a WRD data file through DataFileWriter and reads it back through DataFileReader to check
 * the round trip. It checks the header version, the first sequence step type and the voltage,
 * current and cycle of every streamed general row. The writer's calls run in order: Create, header
 * properties, WriteHeader, WriteData per row, DataFinalize, Close. Only then is the reader opened.
 */
using CommonLib;
using LantaDor.Data;
using LantaDor.Sequence;
using LantaDor.Sequence.Schedule;
using Xunit;

namespace LantaDor.Tests
{
    public class BuildTests
    {
        [Fact]
        public void Wrd15WrittenByWriterReadsBackThroughReader()
        {
            // A fresh GUID-named folder keeps runs apart, and the finally block deletes it even
            // when an assertion fails partway.
            string dir = Path.Combine(Path.GetTempPath(), "ld_build_" + Guid.NewGuid().ToString("N"));
            string path = Path.Combine(dir, "a.wrd");
            try
            {
                var writer = new DataFileWriter(1, DataFileReader.eFileType.WRD);
                Assert.True(writer.Create(path));
                // Both header properties are assigned before WriteHeader is called, so the header
                // written to the file carries the version and the single CCCC step.
                writer.DataHeaderBase = new DataHeaderBase { Version = "1.5.0.0" };
                var header = new DataHeaderValues { StartTime = new DateTime(2024, 5, 1, 10, 0, 0) };
                header.IRangeString.Add("1A");
                header.seqDataSet.SeqDataList.Add(new SeqData { Type = eSeqType.CCCC, Report = new TestReport { Name = "me" } });
                writer.DataHeaderValues = header;
                Assert.True(writer.WriteHeader());
                // Three rows: two in cycle 1 at 1 A, then one in cycle 2 at -0.5 A; StepIndex and
                // TotalStep reuse the cycle number.
                double[] volts = { 3.6, 3.7, 3.8 };
                double[] amps = { 1.0, 1.0, -0.5 };
                int[] cycles = { 1, 1, 2 };
                for (int i = 0; i < 3; i++)
                {
                    var urd = new UnitRawData
                    {
                        TestTime = TimeSpan.FromSeconds(10 * (i + 1)), StepTime = TimeSpan.FromSeconds(10 * (i + 1)),
                        CycleTime = TimeSpan.FromSeconds(10 * (i + 1)), StepIndex = cycles[i], TotalStep = cycles[i],
                        CycleIndex = cycles[i], Voltage = volts[i], Current = amps[i], IRangeString = "1A",
                    };
                    Assert.True(writer.WriteData(urd));
                }
                // DataFinalize with Finished comes after the last WriteData and before Close.
                writer.DataFinalize(eCoDevRunStatus.Finished);
                writer.Close();

                var reader = new DataFileReader();
                Assert.True(reader.Open(path));
                Assert.Equal("1.5.0.0", reader.DataHeaderBase.Version);
                Assert.Equal(eSeqType.CCCC, reader.DataHeaderValues.seqDataSet.SeqDataList[0].Type);
                var rows = new List<UnitReportGeneralData>();
                // Reads until ReadDatas returns -1; cycle rows are ignored here, and only non-null
                // general rows are kept.
                while (reader.ReadDatas(out UnitReportGeneralData g, out UnitReportCycleData c, true) != -1)
                {
                    if (g != null) rows.Add(g);
                }
                reader.Close();
                // Comparing whole arrays checks that all three rows come back in order with
                // nothing dropped or added.
                Assert.Equal(volts, rows.Select(r => r.Voltage).ToArray());
                Assert.Equal(amps, rows.Select(r => r.Current).ToArray());
                Assert.Equal(cycles, rows.Select(r => r.CycleNo).ToArray());
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
