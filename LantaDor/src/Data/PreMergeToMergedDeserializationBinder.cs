namespace LantaDor.Data
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// 파일(헤더, 스케줄)의 역직렬화에 쓰는 바인더. 이전 어셈블리 이름을 현재 어셈블리로 바꾸고,
    /// 이 라이브러리의 직렬화 형식과 그 안의 기본 형식(primitive, string, DateTime, TimeSpan, List, 배열)만 허용한다.
    /// </summary>
    public sealed class PreMergeToMergedDeserializationBinder : SerializationBinder
    {
        /// <param name="assemblyName">어셈블 이름</param>
        /// <param name="typeName">TYPE 이름</param>
        /// <returns>TYPE 리턴, 허용되지 않은 TYPE 이면 SerializationException</returns>
        public override Type BindToType(string assemblyName, string typeName)
        {
            string exeAssembly = Assembly.GetExecutingAssembly().FullName;
            string exeAssemblyName = exeAssembly.Split(',')[0];

            if (assemblyName.StartsWith(exeAssemblyName))
            {
                assemblyName = exeAssembly;
            }

            Type type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));

            // null 을 리턴하면 BinaryFormatter 가 기본 방식으로 아무 TYPE 이나 찾으므로 예외로 거부한다.
            if (type == null || !IsAllowed(type))
            {
                throw new SerializationException(String.Format("Type not allowed: {0}, {1}", typeName, assemblyName));
            }
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }

            if (type.IsGenericType)
            {
                foreach (Type arg in type.GetGenericArguments())
                {
                    if (!IsAllowed(arg))
                    {
                        return false;
                    }
                }
                type = type.GetGenericTypeDefinition();
            }

            if (type.Assembly == Assembly.GetExecutingAssembly())
            {
                return type.IsSerializable;
            }

            return type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(List<>);
        }
    }

}
