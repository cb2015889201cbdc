/*
 * Adapts a DMS project folder property to the string attribute interface. Value reads and writes
 * pass straight through to the property. Name drops a leading project prefix, while RawName keeps
 * the full stored name.
 */
using System;
using DmsInterfaces;
using PwdiProject;

namespace PwdiProjectPresentation.Mappings
{
    public class ProjectAttribute : IAttribute
    {
        public const string RichProjectAttributeType = "RichProjectAttributeType";

        private const string ProjectPrefix = "PROJECT_";
        private DmsApi.ProjectFolderProperty _property;

        public ProjectAttribute(DmsApi.ProjectFolderProperty prop)
        {
            _property = prop;
        }

        public string RawName
        {
            get { return _property.Name; }
        }

        public string Name
        {
            get
            {
                // Example: a property named PROJECT_Client reports Name as Client. A name without
                // the prefix is returned unchanged, and so is one with the prefix in another
                // letter case, because StartsWith here is case-sensitive.
                if (_property.Name.StartsWith(ProjectPrefix))
                {
                    return _property.Name.Substring(ProjectPrefix.Length);
                }
                return _property.Name;
            }
        }

        public Type Type
        {
            get { return typeof(string);}
        }

        public string Value
        {
            // A null value stays null; any other value is converted with ToString.
            get { return _property.Value == null ? null : _property.Value.ToString(); }

            set { _property.Value = value; }
        }

        public string AttributeType
        {
            get { return RichProjectAttributeType; }
        }

        public string DisplayName
        {
            get { return _property.DisplayName; }
        }
    }
}
