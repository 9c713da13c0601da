/*
 * Plain holder for three integer properties, nIndex, nErrorPoint and nSkipBytes, with no behavior.
 */
namespace LantaDor.Data.SMData
{
    public class UnitErrorLog
    {
        public int nIndex { get; set; }

        public int nErrorPoint { get; set; }

        public int nSkipBytes { get; set; }
    }
}
