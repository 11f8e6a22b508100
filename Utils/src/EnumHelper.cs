/*
 * Reads an enum value's Description attribute and lists every value of an enum type in sorted
 * order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Utils
{
    public static class EnumHelper
    {
        public static string GetDescription(this Enum enumeration)
        {
            Type type = enumeration.GetType();
            // A value with no single named member, such as an undefined number or a combination of
            // flags, finds no member and yields an empty string.
            var memberInfos = type.GetMember(enumeration.ToString());
            if (memberInfos != null && memberInfos.Length > 0)
            {
                object[] attributes = memberInfos[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes != null && attributes.Length > 0)
                    return (attributes[0] as DescriptionAttribute).Description;
            }
            return string.Empty;
        }

        public static List<T> GetValueList<T>()
        {
            Type type = typeof(T);
            List<T> resultList = new List<T>();
            var values = Enum.GetValues(type);
            foreach (var v in values)
            {
                resultList.Add((T)v);
            }
            // T must be an enum type or GetValues throws; enum values sort by their underlying
            // numbers.
            resultList.Sort();

            return resultList;
        }
    }
}
