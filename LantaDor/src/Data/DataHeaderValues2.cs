/*
 * Same combined view as DataHeaderValues, minus the current-range label list and the Serializable
 * attribute. It is built empty or from a DataFileHeader and DataHeader, uses DateTime.MaxValue to
 * mark unknown times, and its Get...String methods turn times and status into text.
 */
using System;
using System.Collections.Generic;

using CommonLib;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Data
{
    public class DataHeaderValues2
    {
        private SeqDataSet _seqDataSet;
        private List<SeqHistory> _SeqDHistoryList;

        public DateTime LastUpdate { get; set; }

        public string Model { get; set; }
        public string SIFVersion { get; set; }
        public string SerialNo { get; set; }
        public string OrderNo { get; set; }
        public string DeviceType { get; set; }
        public string AppVer { get; set; }
        public string FirmVer { get; set; }

        public bool UnitCoulomb { get; set; }
        public uint BaseTick { get; set; }

        public string FileName { get; set; }
        public DateTime StartTime { get; set; }
        public DataFile.eFormat Format { get; set; }

        public DateTime PauseTime { get; set; }
        public DateTime EndTime { get; set; }

        public long DataCount { get; set; }

        public eCoDevRunStatus LastRunStatus { get; set; }
        public SeqDataSet seqDataSet { get { return this._seqDataSet; } set { this._seqDataSet = value; } }

        public List<SeqHistory> SeqDHistoryList { get { return this._SeqDHistoryList; } set { this._SeqDHistoryList = value; } }

        public DataHeaderValues2()
        {
            Model = "";
            SIFVersion = "";
            SerialNo = "";
            OrderNo = "";
            DeviceType = "";
            AppVer = "";
            FirmVer = "";

            UnitCoulomb = false;
            BaseTick = 0;

            FileName = "";
            // MaxValue marks "not set"; GetStartTimeString, GetEndTimeString and
            // GetPauseTimeString return an empty string for it.
            StartTime = DateTime.MaxValue;
            Format = DataFile.eFormat.RawData;

            this._seqDataSet = new SeqDataSet();

            EndTime = DateTime.MaxValue;
            PauseTime = DateTime.MaxValue;

            DataCount = 0;

            // The status is carried across the two enums by its number, through int.
            LastRunStatus = (eCoDevRunStatus)(int)DataFile.eDevRunStatus.None;

            this.SeqDHistoryList = new List<SeqHistory>();

            // Fills DataFile.MAX_SEQ_HISTORY empty entries so that every history slot exists
            // before any slot is read or replaced.
            for (int i = 0; i < DataFile.MAX_SEQ_HISTORY; i++)
            {
                this.SeqDHistoryList.Add(new SeqHistory());
            }
        }

        /// <summary>
        /// Does not chain to the parameterless constructor. Fields not assigned below, such as
        /// SeqDHistoryList and LastUpdate, keep the language defaults.
        /// </summary>
        public DataHeaderValues2(DataFileHeader dfh, DataHeader dh)
        {
            Model = dfh.Model;
            SIFVersion = dfh.SIFVersion;
            SerialNo = dfh.SerialNo;
            OrderNo = dfh.OrderNo;
            DeviceType = dfh.DeviceType;
            AppVer = dfh.AppVer;
            FirmVer = dfh.FirmVer;

            UnitCoulomb = dfh.UnitCoulomb;
            BaseTick = dfh.BaseTick;

            FileName = dfh.FileName;
            StartTime = dfh.StartTime;
            Format = dfh.Format;
            this._seqDataSet = dfh.SeqDataSet;

            // A negative tick count means "not written" and becomes MaxValue. Any other count is
            // converted, so 0 gives DateTime.MinValue and a visible end time.
            EndTime = dh.EndTime < 0 ? DateTime.MaxValue : new DateTime(dh.EndTime);
            PauseTime = dh.PauseTime < 0 ? DateTime.MaxValue : new DateTime(dh.PauseTime);
            DataCount = dh.DataCount;
            LastRunStatus = dh.LastRunStatus;
        }

        #region 함수

        public string GetStartTimeString()
        {
            // The "/" and ":" in the format are replaced by the current culture's separators.
            return this.StartTime < DateTime.MaxValue ? this.StartTime.ToString("yyyy/MM/dd HH:mm:ss") : string.Empty;
        }

        public string GetEndTimeString()
        {
            string strTime = string.Empty;

            if (this.EndTime < DateTime.MaxValue)
            {
                strTime = this.EndTime.ToString("yyyy/MM/dd HH:mm:ss");
            }

            return strTime;
        }

        public string GetPauseTimeString()
        {
            string strTime = string.Empty;

            if (this.PauseTime < DateTime.MaxValue)
            {
                strTime = this.PauseTime.ToString("yyyy/MM/dd HH:mm:ss");
            }

            return strTime;
        }

        /// <summary>
        /// With bExist false, LastRunStatus is ignored and the result depends on EndTime alone:
        /// MaxValue gives Unknwon and anything else gives Finish. With bExist true, the default,
        /// the stored status name is returned.
        /// </summary>
        public string GetLastStatusString(bool bExist = true)
        {
            eCoDevRunStatus st = this.LastRunStatus;

            if (bExist == false)
            {
                if (this.EndTime == DateTime.MaxValue)
                {
                    st = (eCoDevRunStatus)(int)DataFile.eDevRunStatus.Unknwon;
                }
                else
                {
                    st = (eCoDevRunStatus)(int)DataFile.eDevRunStatus.Finish;
                }
            }

            return st.ToString();
        }

        public string GetTimeString()
        {
            // Example: a set start time and an unset end time give the formatted start followed by
            // " ~ " and nothing after it.
            return string.Format("{0} ~ {1}", GetStartTimeString(), GetEndTimeString());
        }
        #endregion
    }
}
