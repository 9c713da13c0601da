/*
 * Wraps one ZMF measurement record and lets callers overwrite selected values in it through
 * setter-only properties.
 */
namespace LantaDor.Data.BZMData
{
    /// <summary>
    /// ZMF 측정 레코드 1개. 값 변경은 RawData 에 바로 쓴다.
    /// </summary>
    public class ZmfData
    {
        /// <summary>
        /// A public field, not a property, so the setters below change this stored copy in place.
        /// </summary>
        public stDefBzaTestData RawData;

        public ZmfData(stDefBzaTestData data)
        {
            // The struct is copied here, so later changes do not reach the caller's variable.
            RawData = data;
        }

        public double VDC
        {
            set { RawData.Vdc = value; }
        }

        public double IDC
        {
            set { RawData.Idc = value; }
        }

        public double ZRE
        {
            // ZRE is stored in real and ZIM in img.
            set { RawData.real = value; }
        }

        public double ZIM
        {
            set { RawData.img = value; }
        }

        public double EOC
        {
            set { RawData.Veoc = value; }
        }

        public double Temperature
        {
            set { RawData.Temperature = value; }
        }
    }
}
