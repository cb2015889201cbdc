/*
 * Converts a Project to a single XML element and back. Write walks the mappings, component types
 * and folder tree recursively; null values become absent attributes, and links between objects
 * become Ids. Read fills a Project and records every object it creates in a shared dictionary
 * keyed by Id. This lets a folder find its AttributeMapping among the mappings already read, and
 * lets attachments be linked to items in a final pass over the whole tree. ReadMapping also reads
 * detached mapping files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PwdiProject
{
    /// <summary>
    /// The XML form of the project file: the project element holds the mappings, the component
    /// types and the folder tree; folders hold their subfolders and items, items their attachments.
    /// Links between objects (folder to mapping, attachment to item) are written as Ids.
    /// </summary>
    internal static class ProjectFile
    {
        /// <summary>
        /// Project.Load reads a file only when its root element has this name.
        /// </summary>
        internal const string RootName = "Project";
        /// <summary>
        /// Written as the Version attribute, which Project.Load exposes as LoadedVersion.
        /// </summary>
        private const string FormatVersion = "1";

        /// <summary>
        /// Writes an element to a file; false when the file could not be written.
        /// </summary>
        internal static bool Save(XElement element, string path)
        {
            // Only IO and access errors become false; any other exception reaches the caller.
            try
            {
                element.Save(path);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        internal static XElement Write(Project p)
        {
            // XElement skips null content, so absent properties and unlinked references add
            // nothing. Bools are written as true/false and Guids in their standard text form.
            return new XElement(RootName,
                Attr("Version", FormatVersion), Attr("Id", p.Id), Attr("Name", p.Name), Attr("Description", p.Description),
                Attr("ConnectProjectId", p.ConnectProjectId), Attr("ConnectProjectName", p.ConnectProjectName),
                Attr("UseCopyInsteadSymbolicLink", p.UseCopyInsteadSymbolicLink), Attr("UpdateProjectOnOpen", p.UpdateProjectOnOpen),
                p.Mappings.Select(Write),
                p.ComponentTypes.Select(t => new XElement("ComponentType", Attr("Id", t.Id), Attr("Name", t.Name))),
                p.Folders.Select(Write));
        }

        internal static XElement Write(Mapping m)
        {
            // Enum values are written as member names, which Enum<T> parses back.
            return new XElement("Mapping", Attr("Id", m.Id), Attr("Name", m.Name), Attr("Target", m.Target), Attr("Type", m.Type));
        }

        private static XElement Write(ProjectFolder f)
        {
            // Only the Id of AttributeMapping is stored, and ReadFolder resolves it again.
            // Subfolders nest, so the tree is written to any depth.
            return new XElement("Folder",
                Attr("Id", f.Id), Attr("Name", f.Name), Attr("FolderRole", f.FolderRole),
                Attr("PopulateWithBoundContent", f.PopulateWithBoundContent), Attr("NamingRule", f.NamingRule),
                Attr("AttributeMapping", f.AttributeMapping?.Id), Attr("CreateVersionsOnPublish", f.CreateVersionsOnPublish),
                Attr("MappedLocalFolder", f.MappedLocalFolder), Attr("UsesMappedLocalFolder", f.UsesMappedLocalFolder),
                Write("MappedRepositoryFolder", f.MappedRepositoryFolder),
                f.Folders.Select(Write),
                f.Items.Select(Write));
        }

        private static XElement Write(ProjectItem i)
        {
            // Each attachment stores the Id of the item it refers to, which may be in a different
            // folder.
            return new XElement("Item",
                Attr("Id", i.Id), Attr("Name", i.Name), Attr("Phase", i.Phase), Attr("Type", i.Type), Attr("Version", i.Version),
                Write("Document", i.Document),
                i.Attachments.Select(a => new XElement("Attachment",
                    Attr("Id", a.Id), Attr("Name", a.Name), Attr("ProjectItem", a.ProjectItem?.Id), Attr("AttachmentType", a.AttachmentType))));
        }

        private static XElement Write(string name, RepositoryObjectRef r)
        {
            // An unlinked reference yields no element, and ReadRef turns the missing element back
            // into null.
            if (r == null)
                return null;
            return new XElement(name,
                Attr("RepositoryType", r.Repository.RepositoryType), Attr("RepositoryId", r.RepositoryId), Attr("RepositoryPath", r.RepositoryPath),
                Attr("OriginalName", r.OriginalName), Attr("ParentRepositoryId", r.ParentRepositoryId), Attr("MetaDataSource", r.MetaDataSource));
        }

        private static XAttribute Attr(string name, object value)
        {
            // Attr returns null for a null value, and XElement drops it. For example, a null
            // Description writes no attribute and reads back as null.
            return value == null ? null : new XAttribute(name, value);
        }

        /// <summary>
        /// Fills the project from its root element and puts every object read into objects.
        /// </summary>
        internal static void Read(Project p, XElement root, Dictionary<Guid, NamedObject> objects)
        {
            // Id and the bool attributes use explicit casts, so a file missing one of them throws
            // instead of taking a default. Missing string attributes read as null.
            p.Id = (Guid)root.Attribute("Id");
            p.Name = (string)root.Attribute("Name");
            p.Description = (string)root.Attribute("Description");
            p.ConnectProjectId = (string)root.Attribute("ConnectProjectId");
            p.ConnectProjectName = (string)root.Attribute("ConnectProjectName");
            p.UseCopyInsteadSymbolicLink = (bool)root.Attribute("UseCopyInsteadSymbolicLink");
            p.UpdateProjectOnOpen = (bool)root.Attribute("UpdateProjectOnOpen");
            // Mappings and component types enter objects before any folder is read, so a folder's
            // AttributeMapping Id can be resolved during ReadFolder.
            foreach (var e in root.Elements("Mapping"))
                p.Mappings.Add(Add(objects, ReadMapping(e)));
            foreach (var e in root.Elements("ComponentType"))
                p.ComponentTypes.Add(Add(objects, new ComponentType { Id = (Guid)e.Attribute("Id"), Name = (string)e.Attribute("Name") }));
            // Folders are read depth first. Every folder, item and attachment read is added to
            // objects.
            foreach (var e in root.Elements("Folder"))
                p.Add(ReadFolder(p, e, objects));
            // Attachments may point at items further down the file, so they are linked last. An item
            // that has left the project leaves the attachment without one.
            foreach (var e in root.Descendants("Attachment"))
                ((Attachment)objects[(Guid)e.Attribute("Id")]).ProjectItem = Ref<ProjectItem>(objects, e, "ProjectItem");
        }

        internal static Mapping ReadMapping(XElement e)
        {
            // The Id from the file is kept, so a mapping keeps its identity across write and read.
            return new Mapping { Id = (Guid)e.Attribute("Id"), Name = (string)e.Attribute("Name"), Target = (string)e.Attribute("Target"), Type = Enum<MappingType>(e, "Type") };
        }

        private static ProjectFolder ReadFolder(Project p, XElement e, Dictionary<Guid, NamedObject> objects)
        {
            // The folder enters objects before its subfolders and items are read.
            var folder = Add(objects, new ProjectFolder
            {
                Id = (Guid)e.Attribute("Id"),
                Name = (string)e.Attribute("Name"),
                FolderRole = Enum<FolderRole>(e, "FolderRole"),
                PopulateWithBoundContent = (bool)e.Attribute("PopulateWithBoundContent"),
                NamingRule = (string)e.Attribute("NamingRule"),
                AttributeMapping = Ref<Mapping>(objects, e, "AttributeMapping"),
                CreateVersionsOnPublish = (bool)e.Attribute("CreateVersionsOnPublish"),
                MappedLocalFolder = (string)e.Attribute("MappedLocalFolder"),
                UsesMappedLocalFolder = (bool)e.Attribute("UsesMappedLocalFolder"),
                MappedRepositoryFolder = ReadRef(e.Element("MappedRepositoryFolder"))
            });
            // The recursion shares the same project and dictionary, so nesting of any depth is
            // read.
            foreach (var fe in e.Elements("Folder"))
                folder.Add(ReadFolder(p, fe, objects));
            foreach (var ie in e.Elements("Item"))
            {
                var item = Add(objects, new ProjectItem
                {
                    Id = (Guid)ie.Attribute("Id"),
                    Name = (string)ie.Attribute("Name"),
                    Phase = Enum<Phase>(ie, "Phase"),
                    Type = Enum<InformationType>(ie, "Type"),
                    Version = (string)ie.Attribute("Version"),
                    Document = ReadRef(ie.Element("Document"))
                });
                // An attachment gets its master item here, but its ProjectItem is set only in the
                // last pass of Read.
                foreach (var ae in ie.Elements("Attachment"))
                    item.Attachments.Add(Add(objects, new Attachment
                    {
                        Id = (Guid)ae.Attribute("Id"),
                        Name = (string)ae.Attribute("Name"),
                        AttachmentType = Enum<InformationType>(ae, "AttachmentType"),
                        MasterObject = item
                    }));
                // Each item goes into both its folder and the project's flat list, keeping the two
                // in step as Project requires.
                folder.Add(item);
                p.Add(item);
            }
            return folder;
        }

        private static RepositoryObjectRef ReadRef(XElement e)
        {
            // A missing element means no link, matching Write's null.
            if (e == null)
                return null;
            // Each reference gets its own Repository with only its type set. MetaDataSource must
            // be present; the other attributes may be absent.
            return new RepositoryObjectRef
            {
                Repository = new Repository { RepositoryType = Enum<RepositoryType>(e, "RepositoryType") },
                RepositoryId = (string)e.Attribute("RepositoryId"),
                RepositoryPath = (string)e.Attribute("RepositoryPath"),
                OriginalName = (string)e.Attribute("OriginalName"),
                ParentRepositoryId = (string)e.Attribute("ParentRepositoryId"),
                MetaDataSource = (bool)e.Attribute("MetaDataSource")
            };
        }

        private static T Add<T>(Dictionary<Guid, NamedObject> objects, T obj) where T : NamedObject
        {
            // The indexer overwrites any earlier entry, so with a duplicate Id the dictionary
            // keeps the last object read.
            objects[obj.Id] = obj;
            return obj;
        }

        private static T Ref<T>(Dictionary<Guid, NamedObject> objects, XElement e, string name) where T : NamedObject
        {
            // A missing attribute casts to null and an unknown Id finds nothing, and both give
            // null. An object of another type also gives null, for example a folder Id given as
            // AttributeMapping.
            var id = (Guid?)e.Attribute(name);
            NamedObject obj = null;
            if (id != null)
                objects.TryGetValue(id.Value, out obj);
            return obj as T;
        }

        private static T Enum<T>(XElement e, string name)
        {
            // Parses the member name case-sensitively. A missing attribute or an unknown name
            // throws.
            return (T)System.Enum.Parse(typeof(T), (string)e.Attribute(name));
        }
    }
}
