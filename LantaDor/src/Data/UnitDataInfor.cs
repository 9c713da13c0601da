/*
 * Describes one column by name, unit text and the .NET Type of its values; DataHeader and
 * DataHeader1 build their column tables from it.
 */
using System;

namespace LantaDor.Data
{
    [System.Serializable]
    public class UnitDataInfor
    {
        public string Name { get; set; }
        public string Unit { get; set; }
        public Type DataType { get; set; }

        public UnitDataInfor(string name, string unit, Type datatype)
        {
            this.Name = name;
            this.Unit = unit;
            this.DataType = datatype;
        }
    }
}
