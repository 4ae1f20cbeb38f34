/*
 * Lists an enum's [Description] texts in the order of its values, for the settings combo boxes.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace IxveTor
{
    public static class EnumHelper
    {
        public static string[] GetEnumDescriptions<T>()
        {
            return Enum.GetNames(typeof(T)).Select(name =>
            {
                var attr = (DescriptionAttribute)Attribute.GetCustomAttribute(typeof(T).GetField(name), typeof(DescriptionAttribute));
                return attr != null ? attr.Description : name;
            }).ToArray();
        }
    }
}
