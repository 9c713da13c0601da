/*
 * Turns structs into raw bytes and back through Marshal, and objects into bytes and back through
 * BinaryFormatter. It also compresses byte arrays with Deflate, maps a language index to a
 * culture, and formats numbers with engineering prefixes. The struct helpers work on the exact
 * Marshal.SizeOf byte count, so they suit the Pack = 1 file structs. The helpers keep no state
 * between calls.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace CommonLib
{
    /// <summary>
    /// 장비 채널의 운전 상태. 이름이 같은 항목은 DataFile.eDevRunStatus 와 같은 번호를 쓴다 (int 로 변환되어 저장됨).
    /// </summary>
    public enum eCoDevRunStatus
    {
        Paused = 6,
        Stopped = 7,
        Finished = 8,
        None = 11,
        Idle = 12,
        Unknwon = 13,
        CHANNEL_EO = 0x80,
        eStatusCompleteBit = 0x100,
        eNormalEndBit = 0x200,
    }

    /// <summary>
    /// Step 제어 방식. StepIndex 의 bit 8~15 에 저장되므로 1 byte 크기.
    /// </summary>
    public enum eCoCtrlType : byte
    {
        CC_N = 0,
        IRCHARGE = 1,
    }

    /// <summary>
    /// 제어 상태 (4 byte)
    /// </summary>
    public enum eCoCtrlStatus : int
    {
    }

    /// <summary>
    /// Struct(Marshal) 와 BinaryFormatter 직렬화
    /// </summary>
    public static class CoSerialize
    {
        /// <summary>
        /// byte 배열을 struct 로 변환. 배열이 struct 크기보다 작으면 예외 (파일의 끝).
        /// </summary>
        public static T ByteArrToStruct<T>(byte[] buffer)
        {
            // Only the first size bytes are read, so a longer buffer works, and the rest of it is
            // ignored.
            int size = Marshal.SizeOf(typeof(T));
            if (buffer == null || buffer.Length < size)
                throw new ArgumentException("buffer is shorter than the structure");

            // Pinning stops the GC from moving the array while PtrToStructure reads from its raw
            // address.
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                // Freed in finally, so the pin is released even when marshalling throws.
                handle.Free();
            }
        }

        public static byte[] StructureToByteArray(object obj)
        {
            int size = Marshal.SizeOf(obj);
            byte[] buffer = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                // fDeleteOld is false because the unmanaged block is newly allocated and holds no
                // earlier structure to release.
                Marshal.StructureToPtr(obj, ptr, false);
                Marshal.Copy(ptr, buffer, 0, size);
            }
            finally
            {
                // The unmanaged block is released even if StructureToPtr or Copy throws, and the
                // managed copy is returned afterwards.
                Marshal.FreeHGlobal(ptr);
            }
            return buffer;
        }

        public static byte[] ToByteArray(this object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        public static T ToObject<T>(this byte[] buffer)
        {
            // Without an explicit binder, deserialization always resolves types through this
            // binder.
            return ToObject<T>(buffer, new LantaDor.Data.PreMergeToMergedDeserializationBinder());
        }

        public static T ToObject<T>(this byte[] buffer, SerializationBinder binder)
        {
            using (MemoryStream ms = new MemoryStream(buffer))
            {
                BinaryFormatter bf = new BinaryFormatter();
                // A null binder leaves the formatter's default type resolution in place.
                if (binder != null) bf.Binder = binder;
                return (T)bf.Deserialize(ms);
            }
        }

        /// <summary>
        /// BinaryFormatter 로 직렬화한 크기
        /// </summary>
        public static int GetSize(object obj)
        {
            // The size is found by serializing the whole object, so the cost grows with the object
            // graph.
            return ToByteArray(obj).Length;
        }
    }

    public static class CoCompress
    {
        public static byte[] DeflateCompress(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Compress))
                {
                    // The DeflateStream must be disposed before ms.ToArray, because disposing
                    // writes the final compressed block.
                    ds.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }

        public static byte[] DeflateDeCompress(byte[] data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (DeflateStream ds = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
                {
                    // CopyTo reads until the compressed stream ends, so the output size need not
                    // be known in advance.
                    ds.CopyTo(output);
                }
                return output.ToArray();
            }
        }
    }

    public static class CoCulture
    {
        /// <summary>
        /// 언어 Index (0: 한국어, 1: 영어)
        /// </summary>
        public static CultureInfo GetCultureInfo(int langIndex)
        {
            switch (langIndex)
            {
                case 0: return new CultureInfo("ko-KR");
                case 1: return new CultureInfo("en-US");
                // Any index other than 0 or 1, negative ones included, gets the invariant culture.
                default: return CultureInfo.InvariantCulture;
            }
        }
    }

    public static class CoTypeString
    {
        /// <summary>
        /// Indexed by exp + 4, where exp is the power of 1000, so exp -4 gives "p", exp 0 gives no
        /// prefix and exp 3 gives "G".
        /// </summary>
        static readonly string[] _prefix = { "p", "n", "u", "m", "", "k", "M", "G" };

        /// <summary>
        /// 공학 표기 (예: 0.001, "", "A", 0 => "1mA")
        /// </summary>
        public static string ToEngineeringNotation(double value, string separator, string unit, int digits)
        {
            int exp = 0;
            if (value != 0 && !double.IsNaN(value) && !double.IsInfinity(value))
            {
                // For example, 0.001 gives Log10 = -3, then -3 / 3 = -1, so exp is -1. Dividing by
                // 1000^-1 gives a mantissa of 1, and prefix index 3 gives "m". Zero, NaN and
                // infinities keep exp 0.
                exp = (int)Math.Floor(Math.Log10(Math.Abs(value)) / 3);
                // The clamp keeps exp + 4 within 0..7, the bounds of _prefix.
                exp = Math.Max(-4, Math.Min(3, exp));
            }
            double mantissa = Math.Round(value / Math.Pow(1000, exp), digits);
            return DoubleToString(mantissa, digits) + separator + _prefix[exp + 4] + unit;
        }

        /// <summary>
        /// 소수점 이하 digits 자리까지, 뒤의 0 은 생략
        /// </summary>
        public static string DoubleToString(double value, int digits)
        {
            // For digits 3 the format is "0.###", so 1.2300 prints as "1.23". The invariant
            // culture always uses '.' as the decimal separator.
            return value.ToString("0." + new string('#', Math.Max(0, digits)), CultureInfo.InvariantCulture);
        }
    }
}
