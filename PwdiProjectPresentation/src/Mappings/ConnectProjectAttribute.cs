/*
 * Wraps a CONNECT project property as a read-only string attribute. The name and value come from
 * the wrapped property, the display name is always empty, and assigning a value does nothing.
 */
using System;
using Bentley.Connect.Client.API.V1.Interface;
using DmsInterfaces;
using PwdiProject;

namespace PwdiProjectPresentation.Mappings
{
    public class ConnectProjectAttribute : IAttribute
    {
        public const string ConnectProjectAttributeType = "ConnectProjectAttributeType";
        private IProjectProperty _property;

        public ConnectProjectAttribute(IProjectProperty prop)
        {
            // The property is stored as given. Name and Value read it on every access, so a null
            // passed here fails only when those members are read.
            _property = prop;
        }

        public string AttributeType
        {
            get { return ConnectProjectAttributeType; }
        }

        public string DisplayName
        {
            get { return String.Empty; }
        }

        public string Name
        {
            get { return _property.Name; }
        }

        public Type Type
        {
            get { return typeof(String); }
        }

        public string Value
        {
            get { return _property.Value; }
            //CONNECT does not allow to modify property values
            set { }
        }
    }
}
