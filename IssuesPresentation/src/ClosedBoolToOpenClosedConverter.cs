/*
 * Shows the closed flag of an issue as localized status text in a one-way binding. The static
 * overload lets code get the same text without a binding.
 */
namespace IssuesPresentation
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Shows an issue's closed flag as the localized "Open"/"Close" status text
    /// </summary>
    public class ClosedBoolToOpenClosedConverter : IValueConverter
    {
        public static string Convert(bool closed)
        {
            return closed ? LocalizedStrings.ClosedBoolToOpenClosedConverter_Convert_Closed : LocalizedStrings.ClosedBoolToOpenClosedConverter_Convert_Open;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value counts as open. For example, null gives the Open text.
            return Convert(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Status text is never turned back into a flag, so a two-way binding raises
            // NotSupportedException here.
            throw new NotSupportedException();
        }
    }
}
