/*
 * Parses one delimited text line into numeric fields and can write those fields back out with the
 * same separator. The constructor picks a separator, then recognizes a short row of three or four
 * fields (Freq, Zre, Zimg) or a long row of eleven or more (Point through IRange). IsData reports
 * whether the row parsed and Type records which form it was. ToLine rebuilds Line from the current
 * field values, so fields changed in between, for example through UnitRawDataBase, appear in the
 * output.
 */
namespace LantaDor.Data
{
    using System;
    using System.Globalization;

    public class ZSharpData
    {
        /// <summary>
        /// 초기화시 결정
        /// <para>true  - 장비에서 가져온 생성(2022.01.06 변경)</para>
        /// <para>false - ZIM+ 장비에서 가져온 데이터</para>
        /// </summary>
        public bool Type;
        /// <summary>
        /// The separator is chosen once by the constructor and reused by ToLine, so a rebuilt line
        /// keeps the input's separator.
        /// </summary>
        private char _delimiter;

        public bool IsData = false;
        public string Line;
        #region types = true
        /// <summary>
        /// Long-form columns are read from indices 0 to 10 in the order these fields are declared,
        /// and ToLine writes them back in that same order.
        /// </summary>
        public int Point = 0;
        public double Time = 0;
        public double Freq = 0;
        public double Zre = 0;
        public double Zimg = 0;
        public double Zmag = 0;
        public double Zphase = 0;
        public double Idc = 0;
        public double Vdc = 0;
        public double Temp = 0;
        public double IRange = 0;
        #endregion



        public ZSharpData(string line)
        {
            Line = line;
            
            _delimiter = GetDelimiter(line);
            string[] s = line.Split(_delimiter);
            IsData = true;

            if (s.Length == 3 || s.Length == 4) // s.Length = 4 since 2022.07.19
            {
                // Double.TryParse with the invariant culture accepts the text NaN, so this check
                // is what rejects such rows; a fourth field, when present, is neither checked nor
                // kept.
                if (s[0].Trim().ToUpper() == "NAN"
                    || s[1].Trim().ToUpper() == "NAN" 
                    || s[2].Trim().ToUpper() == "NAN"
                    ) 
                {
                    IsData = false;
                }

                // Every parse is attempted even after one fails, and a failed TryParse leaves its
                // field at 0. Example: "1000,0.5,-0.2" gives Freq 1000, Zre 0.5, Zimg -0.2 and
                // Type false.
                if (Double.TryParse(s[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Freq) == false) IsData = false;
                if (Double.TryParse(s[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Zre) == false) IsData = false;
                if (Double.TryParse(s[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Zimg) == false) IsData = false;
                if (IsData)
                {
                    Type = false;
                }
            }
            else if (s.Length > 10)
            {
                // Point is parsed as an integer with the current culture, unlike the
                // invariant-culture parses that follow; fields after index 10 are ignored.
                if (Int32.TryParse(s[0].Trim(), out Point) == false) IsData = false;
                if (Double.TryParse(s[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Time) == false) IsData = false;
                if (Double.TryParse(s[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Freq) == false) IsData = false;
                if (Double.TryParse(s[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Zre) == false) IsData = false;
                if (Double.TryParse(s[4].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Zimg) == false) IsData = false;
                if (Double.TryParse(s[5].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Zmag) == false) IsData = false;
                if (Double.TryParse(s[6].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Zphase) == false) IsData = false;
                if (Double.TryParse(s[7].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Idc) == false) IsData = false;
                if (Double.TryParse(s[8].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Vdc) == false) IsData = false;
                if (Double.TryParse(s[9].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Temp) == false) IsData = false;

                if (Double.TryParse(s[10].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out IRange) == false) IsData = false;

                if (IsData)
                {
                    Type = true;
                }
            }
            else
            {
                // Rows of 1, 2 or 5 to 10 fields are not data, and Type stays false.
                IsData = false;
            }
        }

        /// <summary>
        /// Comma is tried before tab, and the first that yields at least three fields wins; if
        /// neither does, a single space is used, and runs of spaces then produce empty fields that
        /// fail to parse.
        /// </summary>
        private char GetDelimiter(string line)
        {
            char[] delimiters = new char[] { ',', '\t' };
            foreach (char delimiter in delimiters)
            {
                string[] s = line.Split(delimiter);
                if (s.Length >= 3)
                {
                    return delimiter;
                }
            }

            return ' ';
        }

        public void ToLine()
        {
            // Values use the invariant culture's default number format, so input text such as
            // 1.000E+03 comes back as 1000; a row that failed to parse has Type false and is
            // written in the short form.
            if (Type)
            {
                Line = string.Format(CultureInfo.InvariantCulture, "{0}{11}{1}{11}{2}{11}{3}{11}{4}{11}{5}{11}{6}{11}{7}{11}{8}{11}{9}{11}{10}"
                                        , Point    // 0
                                        , Time     // 1
                                        , Freq     // 2
                                        , Zre      // 3
                                        , Zimg     // 4
                                        , Zmag     // 5
                                        , Zphase   // 6
                                        , Idc      // 7
                                        , Vdc      // 8
                                        , Temp     // 9
                                        , IRange   // 10
                                        , _delimiter
                    );
            }
            else
            {
                Line = string.Format(CultureInfo.InvariantCulture, "{0}{3}{1}{3}{2}"
                    , Freq
                    , Zre
                    , Zimg
                    , _delimiter);
            }
        }
    }
}
