namespace PwdiProjectPresentation
{
    using System;

    /// <summary>
    /// Parses the ids of document-system objects. They follow the ODMA form
    /// <c>::ODMA\&lt;system&gt;\&lt;datasource&gt;\&lt;object&gt;</c>, for example
    /// <c>::ODMA\DMSAPI\srv:main\D00000012</c>; any other id, such as a share project GUID, is not an odmaid.
    /// </summary>
    public static class OdmaidExctenstions
    {
        private const string Prefix = @"::ODMA\";

        public static bool IsOdmaid(this string id)
        {
            return id != null && id.StartsWith(Prefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// The datasource part of an odmaid; null for any other id.
        /// </summary>
        public static string GetDatasource(this string id)
        {
            if (!id.IsOdmaid())
                return null;
            var parts = id.Split('\\');
            return parts.Length > 3 ? parts[2] : null;
        }
    }
}
