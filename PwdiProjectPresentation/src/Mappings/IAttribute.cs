/*
 * Describes one named attribute with a CLR type, a display name and a string value that callers
 * can overwrite.
 */
using System;

namespace PwdiProjectPresentation.Mappings
{
    public interface IAttribute
    {
        string Name { get; }
        Type Type { get; }
        string Value { get;  set; }
        string DisplayName { get; }
        string AttributeType { get; }
    }
}
