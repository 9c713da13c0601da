/*
 * Header view for the reduced format: it holds fields copied from a DataFileHeader1 and a
 * DataHeader1, and keeps the sequence set as a list of SeqDataSet1. GetDataHeaderValues turns it
 * into a full DataHeaderValues so the reduced format can be shown through the same type; only the
 * first sequence set crosses over.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CommonLib;
using LantaDor.Sequence.Schedule;

namespace LantaDor.Data
{
    [Serializable]
    public class DataHeaderValues1
    {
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


        /// <summary>
        /// The initializer runs for both constructors, so the list exists even when the
        /// parameterless constructor leaves every other field at its default.
        /// </summary>
        private List<SeqDataSet1> _seqDataSetList = new List<SeqDataSet1>();
        public List<SeqDataSet1> SeqDataSetList { get { return this._seqDataSetList; } set { this._seqDataSetList = value; } }
        public DateTime EndTime { get; set; }
        public long DataCount { get; set; }

        public DataHeaderValues1()
        {

        }

        public DataHeaderValues1(DataFileHeader1 dfh, DataHeader1 dh)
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
            
            // The header's single sequence set becomes entry 0, which is the only entry
            // GetDataHeaderValues reads.
            _seqDataSetList.Add(dfh.SeqDataSet);
            // This format has no pause time, and a DataCount of -1 is copied without change.
            EndTime = dh.EndTime < 0 ? DateTime.MaxValue : new DateTime(dh.EndTime);                
            DataCount = dh.DataCount;
        }

        /// <summary>
        /// SeqDataSetList must hold at least one entry; an empty list makes the [0] lookups throw
        /// ArgumentOutOfRangeException. Fields this format lacks get fixed values: PauseTime is set
        /// to MaxValue, so GetPauseTimeString is empty, and LastRunStatus is set to Idle by number.
        /// The step list is copied with ToList, so adding or removing steps in the result leaves
        /// this object's list unchanged.
        /// </summary>
        public DataHeaderValues GetDataHeaderValues()
        {
            DataHeaderValues dhv = new DataHeaderValues();

            dhv.LastUpdate = this.LastUpdate;
            dhv.Model = this.Model;
            dhv.SIFVersion = this.SIFVersion;
            dhv.SerialNo = this.SerialNo;
            dhv.OrderNo = this.OrderNo;
            dhv.DeviceType = this.DeviceType;
            dhv.AppVer = this.AppVer;
            dhv.FirmVer = this.FirmVer;

            dhv.UnitCoulomb = this.UnitCoulomb;
            dhv.BaseTick = this.BaseTick;

            dhv.FileName = this.FileName;
            dhv.StartTime = this.StartTime;
            dhv.Format = this.Format;

            dhv.PauseTime = DateTime.MaxValue;
            dhv.EndTime = this.EndTime;
            dhv.DataCount = this.DataCount;
            dhv.LastRunStatus = (eCoDevRunStatus)(int)DataFile.eDevRunStatus.Idle;              

            dhv.seqDataSet = new SeqDataSet( this._seqDataSetList[0].FileName, this._seqDataSetList[0].RangeItemSet );
            dhv.seqDataSet.Version = this._seqDataSetList[0].Version;
            dhv.seqDataSet.SeqDataList = this._seqDataSetList[0].SeqDataList.ToList();

            // dhv keeps the five default history entries that ModifyDataHeader fills.
                
            return dhv;
        }

        #region 함수
        /// <summary>
        /// Formats StartTime as it stands, without the MaxValue test that GetEndTimeString makes.
        /// </summary>
        public string GetStartTimeString()
        {
            return this.StartTime.ToString("yyyy/MM/dd HH:mm:ss");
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

        public string GetTimeString()
        {
            return string.Format("{0} ~ {1}", GetStartTimeString(), GetEndTimeString());
        }
        #endregion
    }
}
