/*
 * Holds constant tracking identifiers as static get-only properties, each returning a literal
 * equal to its own property name, such as CreateAsset returning "CreateAsset".
 */
namespace PwdiProjectPresentation.FeatureTracking
{
    /// <summary>
    /// Feature tracking ids.
    /// </summary>
    internal class FeatureTrackingIds
    {
        public static string CreateProjectPW
        {
            get
            {
                // A string literal is interned, so every read yields the same instance; renaming
                // the property leaves this value unchanged unless the literal is edited too.
                return "CreateProjectPW";
            }
        }

        public static string LoadProjectPW
        {
            get
            {
                return "LoadProjectPW";
            }
        }

        public static string CreateProjectShare
        {
            get
            {
                return "CreateProjectShare";
            }
        }

        public static string LoadProjectShare
        {
            get
            {
                return "LoadProjectShare";
            }
        }

        /// <summary>
        /// From here down the identifiers name single created items and carry no PW or Share
        /// suffix, unlike the four project ones above.
        /// </summary>
        public static string CreateAsset
        {
            get
            {
                return "CreateAsset";
            }
        }

        public static string CreateComponent
        {
            get
            {
                return "CreateComponent";
            }
        }

        public static string CreatePerson
        {
            get
            {
                return "CreatePerson";
            }
        }

        public static string CreateLocation
        {
            get
            {
                return "CreateLocation";
            }
        }

        public static string CreateItem
        {
            get
            {
                return "CreateItem";
            }
        }

        public static string CreateMapping
        {
            get
            {
                return "CreateMapping";
            }
        }
    }
}
