/*
 * Describes a shared file's metadata: when and by whom it was last modified, its path, access URL,
 * name and description, and its instance id as both a string and a Guid.
 */
using System;
using PwdiProjectPresentation.ProjectPresentation;

namespace PwdiProjectPresentation.ProjectShare
{
    public interface IFileInformation
    {
        string ModifiedTimeStamp { get; }
        string ModifiedBy { get; }
        string Path { get; }
        string AccessUrl { get; }
        string Name { get; }
        string Description { get; }
        string InstanceId { get;  }
        Guid   InstanceGuidId { get;  }
    }
}
