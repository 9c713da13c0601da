/*
 * Serializable holder for a version string, a size and a raw byte block.
 */
using System;

namespace LantaDor.Data
{
    [Serializable]
    public class DataHeaderBase
    {
        public String Version;
        public int HeaderSize;
        public byte[] HeaderData;
    }
}
