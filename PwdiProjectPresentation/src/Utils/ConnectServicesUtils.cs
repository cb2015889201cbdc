/*
 * Holds the JSON plumbing for web services. GetUriByBuddi sends a GET request on a background
 * task, deserializes the reply with JavaScriptSerializer into BuddiServiceResponse, and yields the
 * "url" entry of its result map, or null on a web error or an unexpected shape. The remaining
 * classes are plain data shapes whose lower-case property names match the JSON keys the serializer
 * binds to. ServiceResponse carries a status code and a pending response-body task, and parses
 * that body again on each read of Instances or ChangedInstance.
 */
namespace PwdiProjectPresentation.Utils
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using System.Web.Script.Serialization;

    class ConnectServicesUtils
    {
        internal static Task<string> GetUriByBuddi(string buddiRequest)
        {
            // StartNew runs the blocking request off the caller's thread; callers await the task
            // or read its Result to get the URL.
            return Task.Factory.StartNew(() =>
            {
                var webRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(buddiRequest);
                webRequest.Method = "GET";
                webRequest.ContentType = "application/json";
                System.Net.HttpWebResponse webResponse;
                // Only WebException is caught. A deserialization error or any other exception
                // faults the returned task instead of yielding null.
                try
                {
                    webResponse = (HttpWebResponse)webRequest.GetResponse();

                    using (System.IO.Stream stream = webResponse.GetResponseStream())
                    {
                        // A missing stream yields null, the same as the other failure paths.
                        if (stream == null)
                            return null;

                        using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                        {
                            string responceFromServer = reader.ReadToEnd();
                            System.Web.Script.Serialization.JavaScriptSerializer jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                            BuddiServiceResponse myDeserializedObject = jsonSerializer.Deserialize<BuddiServiceResponse>(responceFromServer);
                            object value = null;
                            // The response or its result map may be absent. Either case, or a
                            // "url" entry that is not a string, ends with null.
                            if (myDeserializedObject != null && myDeserializedObject.result != null)
                                myDeserializedObject.result.TryGetValue("url", out value);
                            if (value is string)
                                return (value as string);
                        }
                    }
                }
                catch (WebException webException)
                {
                    // Web errors are swallowed here and the task yields null; an error response is
                    // closed so its connection goes back to the pool.
                    webResponse = (HttpWebResponse)webException.Response;
                    if (webResponse != null)
                        webResponse.Close();
                }
                return null;
            });
        }

        /// <summary>
        /// Mirrors the service's top-level JSON. Only result is read here, and only its "url" key.
        /// </summary>
        public class BuddiServiceResponse
        {
            public Dictionary<string, object> request { get; set; }
            public Dictionary<string, object> inputs { get; set; }
            public Dictionary<string, object> result { get; set; }
        }
    }

    /// <summary>
    /// Сlass for use services from citros
    /// </summary>
    public class InstanceMoniker
    {
        public string instanceId { get; set; }
        public string schemaName { get; set; }
        public string className { get; set; }
    }

    /// <summary>
    /// Сlass for use services from citros
    /// </summary>
    public class Instance : InstanceMoniker
    {
        /// <summary>
        /// Property values are untyped. GetQueryResults reads one of them back as a JSON string.
        /// </summary>
        public Dictionary<string, object> properties { get; set; }
        public string eTag { get; set; }
    }

    /// <summary>
    /// Сlass for use services from citros
    /// </summary>
    public class ChangeStateInstance : Instance
    {
        public string changeState { get; set; }
    }

    /// <summary>
    /// Cписок instances
    /// </summary>
    public class InstanceList : IEnumerable<Instance>
    {
        /// <summary>
        /// Enumeration forwards to this list, so it must be set, by deserialization or by hand,
        /// before a foreach; a null list throws.
        /// </summary>
        public List<Instance> instances { get; set; }
        public IEnumerator<Instance> GetEnumerator()
        {
            return instances.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return instances.GetEnumerator();
        }
    }

    /// <summary>
    /// Instance info
    /// </summary>
    public class ChangedInstance
    {
        public string change { get; set; }
        public Instance instanceAfterChange { get; set; }
    }

    /// <summary>
    /// Сlass for use services from citros
    /// </summary>
    public class ChangeStateMonikerInstance : InstanceMoniker
    {
        public string changeState { get; set; }
    }

    /// <summary>
    /// ChangedInstanceWrapper
    /// </summary>
    public class ChangedInstanceWrapper
    {
        public ChangedInstance changedInstance { get; set; }
    }

    /// <summary>
    /// Сlass for use services from citros
    /// Контейнер инстенса
    /// </summary>
    public class InstanceWrapper
    {
        public Instance instance { get; set; }
    }

    /// <summary>
    /// Answer from citros
    /// </summary>
    public class ServiceResponse
    {
        /// <summary>
        /// StatusCode
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// ResponseString
        /// </summary>
        public Task<string> ResponseString { get; set; }

        /// <summary>
        /// Список Instance
        /// </summary>
        public InstanceList Instances
        {
            get
            {
                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                // Result blocks until the response task finishes, and every read of this property
                // parses the body again, so callers should keep the returned list rather than read
                // it repeatedly.
                return jsSerializer.Deserialize<InstanceList>(ResponseString.Result);
            }
        }

        /// <summary>
        /// Получить результаты запроса к сервису
        /// </summary>
        /// <typeparam name="T">Type of objects</typeparam>
        /// <param name="resultPropertyName">Свойство инстанса, в котором содержится результат</param>
        public List<T> GetQueryResults<T>(string resultPropertyName) where T : class
        {
            // Expects at least one instance whose named property holds a JSON array encoded as a
            // string. First throws on an empty list, and the indexer throws if the property is
            // missing. For example, a value of "[{...},{...}]" gives a two-element List<T>.
            var queryResultsString = Instances.First().properties[resultPropertyName].ToString();

            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            return jsSerializer.Deserialize<List<T>>(queryResultsString);
        }
        
        public ChangedInstance ChangedInstance
        {
            get
            {
                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                // The body needs a top-level changedInstance member; without one the result is
                // null.
                return jsSerializer.Deserialize<ChangedInstanceWrapper>(ResponseString.Result).changedInstance;
            }
        }

        /// <summary>
        /// Callers set this themselves; it is not read from the response body by this class.
        /// </summary>
        public string ETag { get; set; }
    }
}
