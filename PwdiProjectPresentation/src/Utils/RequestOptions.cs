/*
 * Bundles an instance and a dictionary of free-form options into a request that renders itself as
 * JSON.
 */
using System.Collections.Generic;

namespace PwdiProjectPresentation.Utils
{
    public class RequestOptions
    {
        public Dictionary<string,object> CustomOptions { get; set; }
    }

    public class Request
    {
        public Instance instance { get; set; }
        public RequestOptions requestOptions { get; set; }

        public string AsJson()
        {
            var sr = new System.Web.Script.Serialization.JavaScriptSerializer();
            // JavaScriptSerializer writes this object's public properties, instance and
            // requestOptions, into one JSON string.
            return sr.Serialize(this);
        }
    }
}
