/*
 * Converts between enum members and display strings: StringValueOf returns a member's
 * DescriptionAttribute text, or its name when it has none, and EnumValueOf walks every member
 * name, comparing each member's display string with the given value.
 */
using System;
using System.ComponentModel;

namespace Alvario.Modules.Logging.Helper
{
    public class EnumUtils
    {
        public EnumUtils()
        {
        }

        /// <summary>
        /// Получить значение Enum
        /// </summary>
        public static object EnumValueOf(String value, Type enumType)
        {
            foreach (string name in Enum.GetNames(enumType))
            {
                // The comparison is exact and case-sensitive, and the first match in Enum.GetNames
                // order wins; a null value matches nothing and ends at the throw.
                if (StringValueOf((Enum)Enum.Parse(enumType, name)).Equals(value))
                {
                    return Enum.Parse(enumType, name);
                }
            }
            throw new ArgumentException("The value provided is not valid for this enum.");
        }

        /// <summary>
        /// Получить строковое значение
        /// </summary>
        public static string StringValueOf(Enum value)
        {
            DescriptionAttribute[] attributes =
                (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(
                    typeof(DescriptionAttribute), false);
            if (attributes.Length > 0)
            {
                return attributes[0].Description;
            }

            return value.ToString();
        }
    }
}
