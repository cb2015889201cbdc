using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace PwdiProject
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The Display name of an enum value, or its member name when it has none.
        /// </summary>
        public static string GetEnumDisplayValue(this object value)
        {
            var display = value.GetType().GetField(value.ToString())?.GetCustomAttribute<DisplayAttribute>();
            return display != null ? display.GetName() : value.ToString();
        }
    }
}
