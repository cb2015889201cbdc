/*
 * Adapters that wrap a ProjectShare Instance and expose its loosely typed properties dictionary as
 * typed Folder and File properties. Constructors build the request shapes that ProjectShareAPI
 * sends. An id-only instance gives a partial update. A ChangeStateInstance marked New gives a root
 * folder. An InstanceWithRelations links a new item to its parent folder through a backward
 * FolderHasContent relation. Instances returned by the service are wrapped as they are, so getters
 * read whatever keys the response carried, and setters write into the same dictionary that AsJson
 * later serializes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web.Script.Serialization;
using PwdiProjectPresentation.Utils;

namespace PwdiProjectPresentation.ProjectShare
{
    public class PsFolder : BaseInstanceAdapter
    {
        /// <summary>
        /// Wraps a service instance by reference, so setters on this adapter change that instance.
        /// </summary>
        public PsFolder(Instance instance)
        {
            _instance = instance;
        }

        /// <summary>
        /// Only the id and an empty property bag are set, so anything assigned afterwards (Name,
        /// Description) forms the whole update body, as RenameFolder uses it.
        /// </summary>
        public PsFolder(string id)
        {
            _instance = new Instance() { instanceId = id, schemaName = "ProjectShare", className = "Folder", properties = new Dictionary<string, object>() };
        }

        /// <summary>
        /// Creates a New-state folder with RootFolder set to true; CreateRootFolder passes the
        /// project id as the folder id.
        /// </summary>
        public PsFolder(string id, bool root)
        {
            _instance = new ChangeStateInstance { instanceId = id, schemaName = "ProjectShare", className = "Folder", changeState = "New", properties = new Dictionary<string, object>() };
            _instance.properties["RootFolder"] = true;
        }

        /// <summary>
        /// No instanceId is given, so the service assigns it; the backward FolderHasContent
        /// relation to the existing parent makes the new folder content of parentFolderId.
        /// </summary>
        public PsFolder(string name, string parentFolderId)
        {
            _instance = new InstanceWithRelations
            {
                className = "Folder",
                schemaName = "ProjectShare",
                properties = new Dictionary<string, object>
                {
                    { "ContentType", "Folder" },
                    { "Name", name },
                },
                relationshipInstances = new List<Relation>{
                    new Relation{
                        className = "FolderHasContent",
                        schemaName = "ProjectShare",
                        direction = "backward",
                        relatedInstance = new ChangeStateMonikerInstance {
                            className = "Folder",
                            schemaName = "ProjectShare",
                            instanceId = parentFolderId,
                            changeState  = "existing"
                        },
                    },
                },
            };
        }

        /// <summary>
        /// Read-only, so it is only meaningful on instances returned by the service; the indexer
        /// needs the Path key present, and a non-string value reads as null.
        /// </summary>
        public string Path => _instance.properties["Path"] as string;

        public string Name { get => _instance.properties["Name"] as string; set => _instance.properties["Name"] = value; }
        public string Description { get => _instance.properties["Description"] as string; set => _instance.properties["Description"] = value; }

        /// <summary>
        /// Returns Guid.Empty when the id is null or not a GUID, e.g. an id of "abc" gives
        /// Guid.Empty rather than an exception.
        /// </summary>
        public Guid InstanceGuidId
        {
            get
            {
                if (!Guid.TryParse(_instance.instanceId, out var id))
                    id = Guid.Empty;
                return id;
            }
        }
    }

    public class PsFile : BaseInstanceAdapter, IFileInformation
    {
        public PsFile(string id)
        {
            _instance = new Instance() { instanceId = id, schemaName = "ProjectShare", className = "File", properties = new Dictionary<string, object>() };
        }

        /// <summary>
        /// Starts with FileExists false and the local size; CreateFile later sends a separate
        /// update setting FileExists true once the blob upload succeeds. The parent is referenced
        /// by a plain InstanceMoniker without a change state.
        /// </summary>
        public PsFile(string name, long size, string parentFolderId)
        {
            _instance = new InstanceWithRelations
            {
                className = "File",
                schemaName = "ProjectShare",
                properties = new Dictionary<string, object>
                {
                    { "FileExists", false },
                    { "Size", size },
                    { "Name", name },
                },
                relationshipInstances = new List<Relation>{
                    new Relation{
                        className = "FolderHasContent",
                        schemaName = "ProjectShare",
                        direction = "backward",
                        relatedInstance = new InstanceMoniker {
                            className = "Folder",
                            schemaName = "ProjectShare",
                            instanceId = parentFolderId,
                        },
                    },
                },
            };
        }

        public PsFile(Instance instance)
        {
            _instance = instance;
        }

        // The current state of the lock on the file. Use true to lock, false to unlock.
        public bool Locked { get => (bool)_instance.properties["Locked"]; set => _instance.properties["Locked"] = value; }
        // Value is true when file is uploaded.
        public bool FileExists { get => (bool)_instance.properties["FileExists"]; set => _instance.properties["FileExists"] = value; }
        /// <summary>
        /// The cast unboxes, so the stored object must be exactly a long; a boxed int would throw
        /// InvalidCastException.
        /// </summary>
        public long Size { get => (long)_instance.properties["Size"]; set => _instance.properties["Size"] = value; }

        public string ModifiedTimeStamp => _instance.properties["ModifiedTimeStamp"] as string;
        public string ModifiedBy => _instance.properties["ModifiedBy"] as string;
        public string Path { get => _instance.properties["Path"] as string; set => _instance.properties["Path"] = value; }
        /// <summary>
        /// CreateFile reads this from the created instance as the blob upload target.
        /// </summary>
        public string AccessUrl => _instance.properties["AccessUrl"] as string;

        public string Name { get => _instance.properties["Name"] as string; set => _instance.properties["Name"] = value; }
        public string Description { get => _instance.properties["Description"] as string; set => _instance.properties["Description"] = value; }

        /// <summary>
        /// The getter builds a new list on each call: a missing key gives an empty list, entries
        /// that are not string-keyed dictionaries or lack Name or Value are skipped, and values go
        /// through ToString. The setter stores the typed list itself, so on the same object the
        /// getter then yields an empty list, because CustomProperty items are not dictionaries.
        /// </summary>
        public List<CustomProperty> CustomProperties {
            get
            {
                var result = new List<CustomProperty>();
                // "CustomProperties": [
                //      {
                //          "Name" : "GroupId",
                //          "Value": "group1"
                //      }
                // ],
                if (_instance.properties.TryGetValue("CustomProperties", out var obj) && obj is IEnumerable value)
                    foreach (var item in value)
                    {
                        if (!(item is Dictionary<string, object> dict)) continue;
                        if (dict.TryGetValue("Name", out var name) && dict.TryGetValue("Value", out var val))
                            result.Add(new CustomProperty { Name = name.ToString(), Value = val.ToString() });
                    }
                return result;
            }
            set => _instance.properties["CustomProperties"] = value;
        }

        public string InstanceId => _instance.instanceId;
        /// <summary>
        /// Same rule as PsFolder: an id that does not parse as a GUID gives Guid.Empty.
        /// </summary>
        public Guid InstanceGuidId
        {
            get
            {
                if (!Guid.TryParse(InstanceId, out var id))
                    id = Guid.Empty;
                return id;
            }
        }
    }
}
