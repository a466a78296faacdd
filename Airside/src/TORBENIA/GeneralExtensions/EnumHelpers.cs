using System;
using System.ComponentModel;
using System.Reflection;

namespace TORBENIA.GeneralExtensions
{
    /// <summary>
    /// Helpers for enums.
    /// </summary>
    public static class EnumHelpers
    {
        /// <summary>
        /// True when every bit of flag is set in value. A flag of 0 (None) is always contained.
        /// </summary>
        public static bool HasFlag(Enum value, Enum flag)
        {
            long flagBits = Convert.ToInt64(flag);
            return (Convert.ToInt64(value) & flagBits) == flagBits;
        }

        /// <summary>
        /// The text of the member's [Description] attribute, or the member name when it has none.
        /// </summary>
        public static string Description(this Enum value)
        {
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            if (field != null)
            {
                var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (attribute != null)
                {
                    return attribute.Description;
                }
            }

            return name;
        }
    }
}
