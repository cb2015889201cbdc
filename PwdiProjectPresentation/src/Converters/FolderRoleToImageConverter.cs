/*
 * Maps a FolderRole value to a pack URI string that names a 16-pixel location icon in this
 * assembly's Images/Locations folder. It serves one-way WPF bindings directly and code through the
 * static GetImage helper. Roles without a case here, and values that are not a FolderRole at all,
 * get the undefined-folder icon.
 */
namespace PwdiProjectPresentation.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using PwdiProject;

    public class FolderRoleToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type test lets a binding pass null or any other object without an invalid cast.
            // LocationsSet and any other role that has no case here fall through to the default
            // icon below.
            if (value is FolderRole)
                switch ((FolderRole)value)
                {
                    case FolderRole.Working:
                        return "/PwdiProjectPresentation;component/Images/Locations/folder16.png";
                    case FolderRole.Publish:
                        return "/PwdiProjectPresentation;component/Images/Locations/Publish16.png";
                    case FolderRole.Standards:
                        return "/PwdiProjectPresentation;component/Images/Locations/Standards16.png";
                    case FolderRole.Backup:
                        return "/PwdiProjectPresentation;component/Images/Locations/Backup16.png";
                    case FolderRole.ExternalContent:
                        return "/PwdiProjectPresentation;component/Images/Locations/XrefContent16.png";
                    case FolderRole.TransmittedForward:
                        return "/PwdiProjectPresentation;component/Images/Locations/eTransmit16.png";
                    case FolderRole.FamPublish:
                        return "/PwdiProjectPresentation;component/Images/Locations/FamPublish16.png";
                    case FolderRole.FamSource:
                        return "/PwdiProjectPresentation;component/Images/Locations/FamSource16.png";
                }
            return "/PwdiProjectPresentation;component/Images/Locations/undeffolder16.png";
        }

        /// <summary>
        /// Only one-way conversion is supported, so a two-way binding throws here when it writes
        /// back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Convert reads no fields, so one shared instance can serve every GetImage call.
        /// </summary>
        private static FolderRoleToImageConverter _instance = new FolderRoleToImageConverter();
        /// <summary>
        /// Null is passed for the target type, parameter and culture because Convert reads none of
        /// them. Every branch of Convert returns a string, so the result here is never null.
        /// </summary>
        public static string GetImage(FolderRole role)
        {
            return _instance.Convert(role, null, null, null) as string;
        }
    }
}
