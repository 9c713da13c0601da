/*
 * Loads a numeric text table into a two-dimensional double array. OpenRead reads the file as full
 * text and as lines, checks the text for a BAS voltammetry header, and for BAS data derives a time
 * step from the scan rate and sample interval. It then finds the column count, the column names,
 * the row count and finally the values, each step rescanning every line. A line is a data row only
 * when every token parses as a number and the token count fits the column count. BAS rows get a
 * computed time column in front; other rows are scaled by unit prefixes found in the column names.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;

namespace ExtData
{
    public class ReadTxtDataForIVMan
    {
        string _allText;
        string[] _lines;
        Boolean _basData;
        /// <summary>
        /// In volts per second after unit conversion, or -1 when no matching header line was found.
        /// </summary>
        double _scanRate;
        /// <summary>
        /// In volts after unit conversion, or -1 when no matching header line was found.
        /// </summary>
        double _sampInterval;
        /// <summary>
        /// Time step added per BAS row and used as the time of the first row.
        /// </summary>
        double _timeBase;
        string _strScanRate;
        string _strSampInterval;

        /// <summary>
        /// Column count of the output table; for BAS data this includes the added time column.
        /// </summary>
        int _colno;
        int _datno;
        string[] _colname;
        /// <summary>
        /// Rows are data lines in file order; columns follow _colname where it fits. The Datas
        /// property hands out this same array, not a copy.
        /// </summary>
        double[,] _datas;

        public Boolean BasData { get { return _basData; } }
        public double ScanRate { get { return _scanRate; } }
        public string ScanRateString { get { return _strScanRate; } }
        public double SamplingInterval { get { return _sampInterval; } }
        public string SamplingIntervalString { get { return _strSampInterval; } }
        public double[,] Datas { get { return _datas; } }
        public string AllText { get { return _allText; } }
        public int ColNo { get { return _colno; } }
        public string[] Lines { get { return _lines; } }
        public string[] ColNames { get { return _colname; } }

        public ReadTxtDataForIVMan()
        {

        }

        public Boolean OpenRead(string filename)
        {
            try
            {
                // ファイルを全て読み込む。ただしファイルがUTF8の場合のみ。 
                _allText = File.ReadAllText(filename);

                // ファイルを全行読み込む
                _lines = File.ReadAllLines(filename);

                char[] delimStr = { ' ', ',', '\t' };
                string[] buf = _lines[0].Split(delimStr, StringSplitOptions.RemoveEmptyEntries);

                //check the file format of the text is data by BAS Cell
                _basData = CheckBasData(_allText);

                // Scan rate and sample interval are read only for BAS data; otherwise _timeBase
                // stays at its earlier value and is not used.
                if(_basData)
                {
                    _scanRate = FindScanRate(_lines);
                    _sampInterval = FindSamplingInterval(_lines);
                    // Time step between points in seconds. Example: a 1 mV interval (0.001 V) at
                    // 100 mV/s (0.1 V/s) gives 0.01 s. A header line in a form the Find methods do not
                    // match leaves its value at -1, so the step comes out negative (1 if both).
                    _timeBase = _sampInterval / _scanRate;
                }

                // These steps must run in this order: GetDataNo needs _colno, and GenerateData
                // reads _timeBase and _colname from fields set above.
                _colno = GetColNo(_basData,_lines);

                _colname = GetColName(_colno,_lines);

                _datno = GetDataNo(_basData,_lines, _colno);

                GenerateData(_basData,_colno,_datno, _lines);
            }
            catch (Exception)
            {
                // Any exception, such as a missing file, an empty file making _lines[0] fail, or
                // double.Parse rejecting a header value, ends up here as false.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches by plain substring anywhere in the text, so the four key phrases may sit on any
        /// lines and in any order.
        /// </summary>
        private Boolean CheckBasData(string text)
        {
            Boolean fBasData = false;
            string strExperimentType = "Experiment Type";
            string strCyclicVoltammetry = "Cyclic Voltammetry";
            string strLinearSweepVoltammetry = "Linear Sweep Voltammetry";
            string strScanRate = "Scan rate";
            string strSampleInterval = "Sample Interval";
            // BAS data needs "Experiment Type", one of the two voltammetry names, and both "Scan
            // rate" and "Sample Interval" anywhere in the text.
            if (text.Contains(strExperimentType))
            {
                if (text.Contains(strCyclicVoltammetry) || text.Contains(strLinearSweepVoltammetry))
                {
                    if (text.Contains(strScanRate) && text.Contains(strSampleInterval))
                    {
                        fBasData = true;
                    }
                }
            }
            return fBasData;
        }

        /// <summary>
        /// Get Scan Rate
        /// </summary>
        private double FindScanRate(string[] lines)
        {
            // Looks for a line "Scan rate: <number> <unit>" whose value has exactly two
            // space-separated parts. Example: "Scan rate: 100 (mV/s)" gives 100 / 1000 = 0.1, and
            // any unit other than the two listed leaves the number unscaled.
            double scanrate = -1;
            foreach (string l in lines)
            {
                // A line with a second colon splits into more than two parts and is skipped.
                string[] words = l.Split(':');
                if (words.Length == 2 && words[0].Trim() == "Scan rate")
                {
                    string[] buf = words[1].Trim().Split(' ');
                    if (buf.Length == 2)
                    {
                        scanrate = double.Parse(buf[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                        if (buf[1].Trim() == "(mV/s)") scanrate /= 1000;
                        else if (buf[1].Trim() == "(uV/s)") scanrate /= 1000000;

                        // Keeps the value text unconverted, for example "100 (mV/s)"; if no line
                        // matches, this field is never set.
                        _strScanRate = words[1].Trim();

                        break;
                    }
                }
            }
            return scanrate;
        }

        /// <summary>
        /// Get Sampling Interval
        /// </summary>
        private double FindSamplingInterval(string[] lines)
        {
            // Same parsing as FindScanRate, but the units are bare "mV" or "uV" with no
            // parentheses. Example: "Sample Interval: 1 mV" gives 0.001.
            double sampleInterval = -1;
            foreach (string l in lines)
            {
                string[] words = l.Split(':');
                if (words.Length == 2 && words[0].Trim() == "Sample Interval")
                {
                    string[] buf = words[1].Trim().Split(' ');
                    if (buf.Length == 2)
                    {
                        sampleInterval = double.Parse(buf[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                        if (buf[1].Trim() == "mV") sampleInterval /= 1000;
                        else if (buf[1].Trim() == "uV") sampleInterval /= 1000000;

                        _strSampInterval = words[1].Trim();
                        break;
                    }
                }
            }
            return sampleInterval;
        }

        /// <summary>
        /// Returns the token count of the first line whose tokens all parse, plus one for BAS data
        /// to make room for the time column. Example: "0.10, 2.5" gives 2, or 3 for BAS data.
        /// Returns 0 when no such line exists.
        /// </summary>
        private int GetColNo(Boolean basdata,string[] lines)
        {
            int colno = 0;
            foreach (string l in lines)
            {
                char[] delimStr = { ' ', ',', '\t' };
                string[] buf = l.Split(delimStr, StringSplitOptions.RemoveEmptyEntries);
                if (buf.Length != 0)
                {
                    Boolean fnum = true;
                    foreach (string w in buf)
                    {
                        double a;
                        // Parsing uses '.' as the decimal point whatever the current culture. A
                        // line counts as data only if every token parses.
                        if (!double.TryParse(w.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out a))
                        {
                            fnum = false;
                            break;
                        }
                    }
                    if (fnum)
                    {
                        colno = buf.Length;

                        if (basdata)
                        {
                            colno++;
                            break;
                        }
                        
                        break;
                    }
                }
            }
            return colno;
        }

        /// <summary>
        /// Splits only on commas and tabs, so names containing spaces stay whole, and returns the
        /// first line with exactly colno fields, or null. The match is by field count alone, so any
        /// line, header or data, can be returned; for BAS data the line must have one field more
        /// than the data rows.
        /// </summary>
        private string[] GetColName(int colno,string[] lines)
        {
            foreach(string l in lines)
            {
                char[] delimStr = { ',', '\t' };
                string[] buf = l.Split(delimStr, StringSplitOptions.RemoveEmptyEntries);
                if (buf.Length == colno) return buf;
            }
            return null;
        }

        /// <summary>
        /// Counts lines that GenerateData will fill, using the same all-numeric test and the same
        /// plus-one adjustment for BAS data, so the array size matches the rows written. Numeric
        /// lines with a different token count are skipped.
        /// </summary>
        private int GetDataNo(Boolean basdata,string[] lines,int colno)
        {
            int datano = 0;
            foreach (string l in lines)
            {
                char[] delimStr = { ' ', ',', '\t' };
                string[] buf = l.Split(delimStr, StringSplitOptions.RemoveEmptyEntries);
                if (buf.Length != 0)
                {
                    Boolean fnum = true;
                    foreach (string w in buf)
                    {
                        double a;
                        if (!double.TryParse(w.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out a))
                        {
                            fnum = false;
                            break;
                        }
                    }
                    if (fnum)
                    {
                        int colno2 = buf.Length;
                        if (basdata) colno2++;
                        if (colno == colno2)
                        {
                            datano++;
                        }
                    }
                }
            }
            return datano;
        }

        private void GenerateData(Boolean basdata,int colno, int datano,string[] lines)
        {
            // Every data line counted by GetDataNo fills exactly one row, so datapointno never
            // passes datano.
            _datas = new double[datano, colno];

            int datapointno = 0;
            int colpointno = 0;

            if(basdata)
            {
                // Example: with _timeBase 0.01 the rows get times 0.01, 0.02, 0.03, and so on, so
                // the first row is one step in, not zero.
                double time = _timeBase;
                foreach (string l in lines)
                {
                    colpointno = 0;
                    char[] delimStr = { ' ', ',', '\t' };
                    string[] buf = l.Split(delimStr, StringSplitOptions.RemoveEmptyEntries);
                    if (buf.Length != 0)
                    {
                        Boolean fnum = true;
                        foreach (string w in buf)
                        {
                            double a;
                            if (!double.TryParse(w.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out a))
                            {
                                fnum = false;
                                break;
                            }
                        }
                        if (fnum)
                        {
                            int colno2 = buf.Length;
                            if (basdata) colno2++;
                            if (colno == colno2)
                            {
                                _datas[datapointno, colpointno++] = time;
                                time += _timeBase;

                                // Every token already parsed in the check above, so each one is
                                // stored, filling the columns after the time column.
                                foreach (string w in buf)
                                {
                                    double a;
                                    if (double.TryParse(w.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out a))
                                    {
                                        _datas[datapointno, colpointno++] = a;
                                    }
                                }
                                datapointno++;
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (string l in lines)
                {
                    colpointno = 0;
                    char[] delimStr = { ' ', ',', '\t' };
                    string[] buf = l.Split(delimStr, StringSplitOptions.RemoveEmptyEntries);
                    if (buf.Length != 0)
                    {
                        Boolean fnum = true;
                        foreach (string w in buf)
                        {
                            double a;
                            if (!double.TryParse(w.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out a))
                            {
                                fnum = false;
                                break;
                            }
                        }
                        if (fnum)
                        {
                            int colno2 = buf.Length;
                            if (basdata) colno2++;
                            if (colno == colno2)
                            {
                                foreach (string w in buf)
                                {
                                    double a;
                                    if (double.TryParse(w.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out a))
                                    {
                                        // Scaling applies only when names were found and their
                                        // count equals the column count; otherwise the raw values
                                        // are stored.
                                        if (_colname != null && _colname.Length == colno)
                                        {
                                            // Checks run in order with case-sensitive substring
                                            // matching, and the first hit wins. Example: a column
                                            // named "I/uA" holding 5 stores 5 / 1000000 =
                                            // 0.000005, and a name with none of these prefixes
                                            // keeps the value unchanged.
                                            if (_colname[colpointno].Contains("mV") || _colname[colpointno].Contains("mA") || _colname[colpointno].Contains("mW"))
                                            {
                                                a /= 1000;
                                            }
                                            else if (_colname[colpointno].Contains("uV") || _colname[colpointno].Contains("uA") || _colname[colpointno].Contains("uW"))
                                            {
                                                a /= 1000000;
                                            }
                                            else if (_colname[colpointno].Contains("nV") || _colname[colpointno].Contains("nA") || _colname[colpointno].Contains("nW"))
                                            {
                                                a /= 1000000000;
                                            }
                                            else if (_colname[colpointno].Contains("pV") || _colname[colpointno].Contains("pA") || _colname[colpointno].Contains("pW"))
                                            {
                                                a /= 1000000000000;
                                            }
                                        }
                                        _datas[datapointno, colpointno++] = a;
                                    }
                                }
                                datapointno++;
                            }
                        }
                    }
                }
            }
        }
    }
}
