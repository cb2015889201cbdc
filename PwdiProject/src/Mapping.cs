using System.Xml.Linq;

namespace PwdiProject
{
    public class Mapping : NamedObject
    {
        /// <summary>
        /// The environment the mapping is for.
        /// </summary>
        public string Target { get; set; }

        public MappingType Type { get; set; }

        /// <summary>
        /// Writes the mapping alone, without the project, to an XML file; false when it could not be
        /// written.
        /// </summary>
        public bool ToDetachedXml(string path)
        {
            return ProjectFile.Save(ProjectFile.Write(this), path);
        }

        /// <summary>
        /// Reads a mapping that ToDetachedXml wrote; null when the file holds no mapping.
        /// </summary>
        public static Mapping FromDetachedXml(string path)
        {
            var e = XDocument.Load(path).Root;
            return e.Name == "Mapping" ? ProjectFile.ReadMapping(e) : null;
        }
    }
}
