namespace LantaDor.Data
{
    using System;
    using System.Reflection;
    using System.Runtime.Serialization;

    public sealed class PreMergeToMergedDeserializationBinder : SerializationBinder
    {
        /// <param name="assemblyName">어셈블 이름</param>
        /// <param name="typeName">TYPE 이름</param>
        /// <returns>TYPE 리턴</returns>
        public override Type BindToType(string assemblyName, string typeName)
        {
            string exeAssembly = Assembly.GetExecutingAssembly().FullName;
            string exeAssemblyName = exeAssembly.Split(',')[0];

            if (assemblyName.StartsWith(exeAssemblyName))
            {
                assemblyName = exeAssembly;
            }

            return Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
        }
    }

}
