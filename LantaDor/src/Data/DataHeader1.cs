/*
 * Serializable data header with only a record count, an end time in ticks and the same column
 * table as DataHeader; it has no pause time or last run status. DataHeaderValues1 reads it
 * alongside a DataFileHeader1.
 */
using System;
using System.Collections.Generic;

namespace LantaDor.Data
{
    [System.Serializable]
    public class DataHeader1
    {
        public long DataCount { get; set; }
        /// <summary>
        /// EndTime is a tick count, so a value of 0 converts to the earliest DateTime, not to
        /// MaxValue.
        /// </summary>
        public long EndTime { get; set; }
        public List<UnitDataInfor> ColumnList { get; set; }

        public DataHeader1()
        {
            // -1 is the unwritten marker here as well. DataHeaderValues1 maps a negative EndTime
            // to DateTime.MaxValue, while a DataCount of -1 is copied as it is.
            DataCount = -1;
            EndTime = -1;

            // These are the same twenty-two names and types, in the same order, as DataHeader's
            // list; a change to one layout is not carried over to the other.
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
