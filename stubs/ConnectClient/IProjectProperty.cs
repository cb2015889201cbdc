// Stands in for the project property interface of the sign-in service client library.
namespace Bentley.Connect.Client.API.V1.Interface
{
    public interface IProjectProperty
    {
        string Name { get; }
        string Value { get; }
        bool Display { get; }
    }
}
