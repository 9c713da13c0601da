/*
 * Serializable pair of a record count and an end time.
 */
using System;

namespace LantaDor.Data
{
    [System.Serializable]
    public class DataFileTail
    {
        public long DataCount { get; set; }
        public DateTime EndTime { get; set; }
    }
}
