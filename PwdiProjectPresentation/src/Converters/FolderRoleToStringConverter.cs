/*
 * Turns a FolderRole into its display name taken from LocalizedStrings, so the text follows
 * whatever culture LocalizedStrings is set to. It serves one-way WPF bindings directly and code
 * through the static GetName helper. Roles without a case, and values that are not a FolderRole,
 * yield an empty string rather than null.
 */
namespace PwdiProjectPresentation.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using PwdiProject;

    public class FolderRoleToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unlike the image converter, this switch has a case for LocationsSet, so that role
            // gets a name of its own.
            if (value is FolderRole)
                switch ((FolderRole)value)
                {
                    case FolderRole.LocationsSet:
                        return LocalizedStrings.FolderRoleToStringConverter_Convert_Locations_Set;
                    case FolderRole.Working:
                        return LocalizedStrings.FolderRoleToStringConverter_Convert_Working_Folder;
                    case FolderRole.Publish:
                        return LocalizedStrings.FolderRoleToStringConverter_Convert_Publish_Folder;
                    case FolderRole.Standards:
                        return LocalizedStrings.FolderRoleToStringConverter_Convert_Standards_Folder;
                    case FolderRole.Backup:
                        return LocalizedStrings.FolderRoleToStringConverter_Convert_Backup_Folder;
                    case FolderRole.ExternalContent:
                        return LocalizedStrings.FolderRoleToStringConverter_Convert_External_Content_Folder;
                    case FolderRole.TransmittedForward:
                        return LocalizedStrings.FolderRoleToStringConverter_Convert_eTransmit_Folder;
                    case FolderRole.FamPublish:
                        return LocalizedStrings.FolderRoleToStringConverter_Convert_Family_Publish_Folder;
                    case FolderRole.FamSource:
                        return LocalizedStrings.FolderRoleToStringConverter_Convert_Family_Source_Folder;
                }
            // An empty string rather than null, so a bound text shows nothing and GetName's "as
            // string" cast still returns a non-null value.
            return "";
        }

        /// <summary>
        /// Only one-way conversion is supported, so a two-way binding throws here when it writes
        /// back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        private static FolderRoleToStringConverter _instance = new FolderRoleToStringConverter();
        /// <summary>
        /// Takes object rather than FolderRole, so a caller may pass any value. Anything that is
        /// not a FolderRole returns an empty string.
        /// </summary>
        public static string GetName(object role)
        {
            return _instance.Convert(role, null, null, null) as string;
        }
    }
}
