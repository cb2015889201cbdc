/*
 * Plain data holders: a named string property, a relation to another instance given by schema,
 * class, direction and moniker, and an Instance subtype that carries a list of such relations.
 */
using System.Collections.Generic;
using Microsoft.WindowsAzure.Storage.Blob;

namespace PwdiProjectPresentation.Utils
{
    public class CustomProperty
    {
        public string Name { get; set; }
        public string Value {get;set;}
    }

    public class Relation
    {
        public string schemaName { get; set; }
        public string className { get; set; }
        public string direction { get; set; }
        public InstanceMoniker relatedInstance { get; set; }
    }
    public class InstanceWithRelations : Instance
    {
        public List<Relation> relationshipInstances { get; set; }
    }
}
