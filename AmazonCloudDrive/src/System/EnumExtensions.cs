using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using System.ComponentModel;

// ReSharper disable once CheckNamespace
namespace System
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Enum constraints are checked at run time because the callers only constrain T to struct;
        /// a non-enum struct throws ArgumentException.
        /// </summary>
        static void CheckIsEnum<T>(Boolean withFlags)
        {
            if (!typeof (T).IsEnum)
                throw new ArgumentException("Type '" + typeof (T).FullName + "' is not an enum");

            if (withFlags && !Attribute.IsDefined(typeof (T), typeof (FlagsAttribute)))
                throw new ArgumentException(
                    "Type '" + typeof (T).FullName + "' doesn't have the 'Flags' attribute");
        }

        /// <summary>
        /// Gets if a value has a flag set.
        /// </summary>
        public static Boolean IsFlagSet<T>(this T value, T flag) where T: struct
        {
            CheckIsEnum<T>(true);
            // Widening to Int64 lets one code path serve every underlying enum type. A ulong value
            // above long.MaxValue throws OverflowException.
            var lValue = Convert.ToInt64(value);
            var lFlag  = Convert.ToInt64(flag);
            // True if any bit of flag is set, not all of them; a zero flag always gives false.
            return (lValue & lFlag) != 0;
        }

        /// <summary>
        /// Gets an IEnumberable that enumerates all the flag attributes in the original value.
        /// </summary>
        public static IEnumerable<T> GetFlags<T>(this T value) where T: struct
        {
            CheckIsEnum<T>(true);
            // A zero-valued member is never returned, because IsFlagSet with a zero flag is false.
            // Combined members are returned whenever any of their bits overlap.
            return Enum.GetValues(typeof(T)).Cast<T>().Where(flag => value.IsFlagSet(flag));
        }

        /// <summary>
        /// Returns a new Enum flag combining the flags of the original with the flags to be set/cleared.
        /// </summary>
        public static T SetFlags<T>(this T value, T flags, Boolean on) where T : struct
        {
            CheckIsEnum<T>(true);
            var lValue = Convert.ToInt64(value);
            var lFlag  = Convert.ToInt64(flags);
            if (on)
            {
                lValue |= lFlag;
            }
            else
            {
                // Clearing removes only the given bits, e.g. 0b0111 with flags 0b0010 gives
                // 0b0101.
                lValue &= ~lFlag;
            }
            // The result may hold bit patterns that match no named member; ToObject does not check
            // it.
            return (T) Enum.ToObject(typeof(T), lValue);
        }

        /// <summary>
        /// Returns a new Enum flag combining the flags of the original with the flags to be set.
        /// </summary>
        public static T SetFlags<T>(this T value, T flags) where T : struct
        {
            return value.SetFlags(flags, true);
        }

        /// <summary>
        /// Returns a new Enum flag combining the flags of the original with the flag to be cleared.
        /// </summary>
        public static T ClearFlags<T>(this T value, T flags) where T : struct
        {
            return value.SetFlags(flags, false);
        }

        /// <summary>
        /// Combines all the provided flags into one flag.
        /// </summary>
        public static T CombineFlags<T>(params T[] flags) where T : struct
        {
            if (flags == null) throw new ArgumentNullException(nameof(flags));
            // The cast picks the IEnumerable overload; without it the call would resolve back to
            // this params overload.
            return CombineFlags((IEnumerable<T>) flags);
        }

        /// <summary>
        /// Combines all the different flags into one flag using an IEnumerable input.
        /// </summary>
        public static T CombineFlags<T>(this IEnumerable<T> flags) where T : struct
        {
            if (flags == null) throw new ArgumentNullException(nameof(flags));

            CheckIsEnum<T>(true);
            // An empty sequence combines to the enum's zero value.
            return (T) Enum.ToObject(typeof(T), flags.Select(flag => Convert.ToInt64(flag)).Aggregate(0L, (current, lFlag) => current | lFlag));
        }

        [CanBeNull]
        public static TAttribute GetAttribute<TEnum, TAttribute>(this TEnum value) where TEnum : struct where TAttribute : class
        {
            CheckIsEnum<TEnum>(false);
            var name = Enum.GetName(typeof(TEnum), value);
            // Values with no named member, such as a combination of flags, return null instead of
            // throwing.
            if (name == null) return null;

            var field = typeof(TEnum).GetField(name);
            if (field == null) return null;

            var attr = Attribute.GetCustomAttribute(field, typeof(TAttribute)) as TAttribute;
            return attr;
        }

        [CanBeNull]
        public static string GetDescription<T>(this T value) where T: struct
        {
            return value.GetAttribute<T, DescriptionAttribute>()?.Description;
        }

        [CanBeNull]
        public static string GetQueryValueString<T>(this T value) where T : struct
        {
            return value.GetAttribute<T, Amazon.CloudDrive.Services.CloudDrive.Model.QueryValueAttribute>()?.StringName;
        }

        // Example: NetworkBlockRequestType.Download.ToMetricName returns "NetworkBlockRequestType:Download"
        public static string ToMetricName(this Enum value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // Uses the runtime type name, so a boxed value gives its own enum type, e.g.
            // "NetworkBlockRequestType:Download".
            return value.GetType().Name + ":" + value.ToString();
        }
    }
}
