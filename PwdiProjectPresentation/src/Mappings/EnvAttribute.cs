/*
 * Adapts a DMS environment attribute to the string-typed attribute interface. It reads the name,
 * display name and value from the wrapped attribute on each access and writes assigned values back
 * to it.
 */
using System;
using DmsApi;
using DmsInterfaces;

namespace PwdiProjectPresentation.Mappings
{
    public class EnvAttribute : IAttribute
    {
        public const string EnvironmentAttributeType = "EnvironmentAttributeType";
        private readonly EnvironmentAttribute _attr;

        public EnvAttribute(EnvironmentAttribute attr)
        {
            _attr = attr;
        }

        public string AttributeType
        {
            get { return EnvironmentAttributeType; }
        }

        public string DisplayName
        {
            get { return _attr.DisplayName; }
        }

        public string Name
        {
            get { return _attr.Name; }
        }

        public Type Type
        {
            get { return typeof (string); }
        }

        public string Value
        {
            // A null value stays null instead of becoming an empty string; any other value is
            // turned into text with ToString.
            get { return _attr.Value == null ? null : _attr.Value.ToString(); }
            set { _attr.Value = value; }
        }
    }
}
