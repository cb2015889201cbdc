/*
 * Turns an HTTP status code into a localized message for display, optionally naming the thing the
 * failed request concerned.
 */
using System.Net;

namespace PwdiProjectPresentation.Utils
{
    public static class ErrorUtils
    {
        /// <summary>
        /// For NotFound, NotAcceptable, Forbidden and NotModified, a non-empty what is placed into
        /// the {0} slot of a format string, and a null or empty what picks the generic text; the
        /// other cases ignore what.
        /// </summary>
        public static string ToErrorDescription(this HttpStatusCode code, string what = null)
        {
            switch (code)
            {
                case HttpStatusCode.RequestTimeout:
                    return LocalizedStrings.ErrorUtils_TimeoOut;
                case HttpStatusCode.InternalServerError:
                    return LocalizedStrings.ErrorUtils_ToErrorDescription_Unknown_error_on_server;
                case HttpStatusCode.Unauthorized:
                    return LocalizedStrings.ErrorUtils_ToErrorDescription_User_is_not_logged_in;
                case HttpStatusCode.NotFound:
                    // For example, with what = "Report" the NotFound format string gets "Report"
                    // as its single argument.
                    return string.IsNullOrEmpty(what) ? LocalizedStrings.ErrorUtils_ToErrorDescription_Not_Found : 
                        string.Format(LocalizedStrings.ErrorUtils_ToErrorDescription__0__is_not_found, what);
                case HttpStatusCode.NotAcceptable:
                    return string.IsNullOrEmpty(what) ? LocalizedStrings.ErrorUtils_ToErrorDescription_Not_Acceptable :
                        string.Format(LocalizedStrings.ErrorUtils_ToErrorDescription_Action_is_not_acceptable_for__0_, what);
                case HttpStatusCode.Forbidden:
                    return string.IsNullOrEmpty(what) ? LocalizedStrings.ErrorUtils_ToErrorDescription_Access_denied :
                        string.Format(LocalizedStrings.ErrorUtils_ToErrorDescription_Access_to__0__is_denied, what);
                case HttpStatusCode.NotModified:
                    return string.IsNullOrEmpty(what) ? LocalizedStrings.ErrorUtils_ToErrorDescription_Not_modified :
                        string.Format(LocalizedStrings.ErrorUtils_ToErrorDescription__0__is_not_modified, what);
                default:
                    // Unlisted codes, success codes included, yield an empty string rather than
                    // null.
                    return "";
            }
        }
    }
}
