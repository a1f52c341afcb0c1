using System;

namespace com.pelvania.common.utils
{
    /// <summary>
    /// Flag tests on enums, e.g. fontStyle.Has(FontStyles.Bold).
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// True when every flag of _value is set in _type.
        /// </summary>
        public static bool Has<T>(this Enum _type, T _value)
        {
            long flags = Convert.ToInt64(_value);
            return (Convert.ToInt64(_type) & flags) == flags;
        }
    }
}
