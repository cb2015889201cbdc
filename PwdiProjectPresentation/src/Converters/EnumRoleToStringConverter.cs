namespace PwdiProjectPresentation.Converters
{
    public static class EnumRoleToStringConverter
    {
        /// <summary>
        /// The localized name of a person role: the text whose key is
        /// "EnumRoleToStringConverter_Convert_" followed by the role's member name.
        /// </summary>
        public static string GetName(object role)
        {
            return LocalizedStrings.ResourceManager.GetString("EnumRoleToStringConverter_Convert_" + role, LocalizedStrings.Culture) ?? role.ToString();
        }
    }
}
