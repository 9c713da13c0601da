/*
 * Serializable data header holding a record count, end and pause times as raw tick counts, the
 * last run status and a column table. The constructor fills the table with a fixed layout.
 * DataHeaderValues and DataHeaderValues2 read this header together with a DataFileHeader and turn
 * the tick counts into DateTime values.
 */
using System;
using System.Collections.Generic;
using CommonLib;

namespace LantaDor.Data
{
    [System.Serializable]
    public class DataHeader
    {
        public long DataCount { get; set; }
        /// <summary>
        /// EndTime is a tick count, not a DateTime. DataHeaderValues passes it to new
        /// DateTime(ticks), so 0 becomes the first instant a DateTime can hold rather than "not
        /// set".
        /// </summary>
        public long EndTime { get; set; }
        public long PauseTime { get; set; }
        public eCoDevRunStatus LastRunStatus { get; set; }
        public List<UnitDataInfor> ColumnList { get; set; }

        public DataHeader()
        {
            // -1 marks "not written yet", and DataHeaderValues turns a negative EndTime or
            // PauseTime into MaxValue.
            DataCount = -1;
            EndTime = -1;
            PauseTime = -1;

            // There are twenty-two columns, each with an empty unit. Their order follows
            // stUnitFileData from WriteTimeTick to Ocp, with CtrlType left out and with Id, Index,
            // CtrlStatus and CtrlValue not listed.
            ColumnList = new List<UnitDataInfor>();

            ColumnList.Add(new UnitDataInfor("DATE TIME", "", typeof(Int64)));
            ColumnList.Add(new UnitDataInfor("CHANNEL", "", typeof(int)));
            ColumnList.Add(new UnitDataInfor("TEST TIME", "", typeof(Int64)));
            ColumnList.Add(new UnitDataInfor("STEP TIME", "", typeof(Int64)));
            ColumnList.Add(new UnitDataInfor("CYCLE TIME", "", typeof(Int64)));
            ColumnList.Add(new UnitDataInfor("STEP INDEX", "", typeof(int)));
            ColumnList.Add(new UnitDataInfor("TOTAL STEP", "", typeof(int)));
            ColumnList.Add(new UnitDataInfor("CYCLE INDEX", "", typeof(int)));
            ColumnList.Add(new UnitDataInfor("RUN STATUS", "", typeof(byte)));
            ColumnList.Add(new UnitDataInfor("RUNNING STATUS", "", typeof(byte)));
            ColumnList.Add(new UnitDataInfor("CELL STATUS", "", typeof(byte)));
            ColumnList.Add(new UnitDataInfor("I RANGE INDEX", "", typeof(int)));
            ColumnList.Add(new UnitDataInfor("I RANGE", "", typeof(string)));
            ColumnList.Add(new UnitDataInfor("VOLTAGE", "", typeof(double)));
            ColumnList.Add(new UnitDataInfor("CURRENT", "", typeof(double)));
            ColumnList.Add(new UnitDataInfor("CHARGE Q", "", typeof(double)));
            ColumnList.Add(new UnitDataInfor("DISCHARGE Q", "", typeof(double)));
            ColumnList.Add(new UnitDataInfor("CHARGE E", "", typeof(double)));
            ColumnList.Add(new UnitDataInfor("DISCHARGE E", "", typeof(double)));
            ColumnList.Add(new UnitDataInfor("AUX. VOLTAGE", "", typeof(double)));                
            ColumnList.Add(new UnitDataInfor("TEMPERATURE", "", typeof(double)));
            ColumnList.Add(new UnitDataInfor("OCP", "", typeof(double)));
        }
    }
}
