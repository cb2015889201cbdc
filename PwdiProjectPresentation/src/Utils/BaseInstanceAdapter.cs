/*
 * Base for the instance adapters: holds the wrapped Instance, derives a moniker from it, and
 * serializes it inside an InstanceWrapper as the JSON request body.
 */
using System.Web.Script.Serialization;

namespace PwdiProjectPresentation.Utils
{
    public class BaseInstanceAdapter
    {
        protected Instance _instance;

        public InstanceMoniker InstanceMoniker => _instance == null ? null : new InstanceMoniker() { className = _instance.className, instanceId = _instance.instanceId, schemaName = _instance.schemaName };

        public string AsJson()
        {
            var serializer = new JavaScriptSerializer();
            return serializer.Serialize(new InstanceWrapper { instance = _instance });
        }

        public Instance Instance => _instance;
    }
}
