using System.Reflection;

namespace Tools
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The attribute of type T on the enum value's field, or <paramref name="default"/> when the
        /// value has none (or is not a named member).
        /// </summary>
        public static T GetAttribute<T>(this Enum value, T @default) where T : Attribute
            => value.GetType().GetField(value.ToString())?.GetCustomAttribute<T>() ?? @default;
    }
}
