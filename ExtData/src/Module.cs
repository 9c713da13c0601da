using System;
using System.Text;

namespace ExtData
{
    /// <summary>
    /// One module of a modular binary file, read at its "MODULE" marker. After the 6-byte marker
    /// come a 10-byte short name, a 25-byte long name, the data length (Int32 at +41), the version
    /// (UInt32 at +45) and an 8-byte date (+49); the module data starts at +57.
    /// </summary>
    public class Module
    {
        public enum eModuleType
        {
            /// <summary>
            /// Any short name not listed below.
            /// </summary>
            Unknown,
            Setting,
            Data,
            Log,
        }

        public eModuleType Type;

        /// <summary>
        /// A ModuleData for a data module, a ModuleSetting for a settings module, otherwise null.
        /// </summary>
        public object ModuleData;

        /// <param name="file">Whole file.</param>
        /// <param name="offset">Index of the "MODULE" marker.</param>
        public Module(byte[] file, int offset)
        {
            string shortName = Encoding.ASCII.GetString(file, offset + 6, 10).Trim();
            uint version = BitConverter.ToUInt32(file, offset + 45);
            int dataStart = offset + 57;

            switch (shortName)
            {
                case "VMP Set":
                    Type = eModuleType.Setting;
                    ModuleData = new ModuleSetting(file, dataStart, version);
                    break;
                case "VMP data":
                    Type = eModuleType.Data;
                    ModuleData = new ModuleData(file, dataStart, version);
                    break;
                case "VMP LOG":
                    Type = eModuleType.Log;
                    break;
                default:
                    Type = eModuleType.Unknown;
                    break;
            }
        }
    }
}
