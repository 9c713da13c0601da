/*
 * Pairs a tick count with a file path and prints the two as a short label.
 */
using System;
using System.IO;

namespace LantaDor.Data
{
    [Serializable]
    public class SeqHistory
    {
        public long TimeTick { get; set; }

        public string FileName { get; set; }

        #region 생성자 & 소멸자
        public SeqHistory()
        {
            this.TimeTick = 0;
            this.FileName = "";
        }

        public SeqHistory(long timetick, string filename)
        {
            this.TimeTick = timetick;
            this.FileName = filename;
        }
        #endregion

        #region 함수
        /// <summary>
        /// Only the file-name part of the path is shown, and a TimeTick of 0 leaves the brackets
        /// empty. Example: FileName "a.seq" with TimeTick 0 prints "a.seq - []".
        /// </summary>
        public override string ToString()
        {
            string strTime = string.Empty;

            string strName = System.IO.Path.GetFileName(this.FileName);

            strTime = this.TimeTick == 0 ? "" : (new DateTime(this.TimeTick)).ToString("yyyy/MM/dd HH:mm:ss");

            return string.Format("{0} - [{1}]", strName, strTime);
        }
        #endregion
    }
}
