/*
 * Describes a named, typed source that exposes its attributes as a sequence, along with the
 * underlying source object.
 */
using System.Collections.Generic;

namespace PwdiProjectPresentation.Mappings
{
    public interface IAttributeSource
    {
        string Name { get; }
        IEnumerable<IAttribute> Attributes { get;  }
        object AttrSource { get; }
        string Type { get; }
    }
}
