/*
 * Enumerates five source kinds; none has an explicit value, so Model is 0 and Family is 4.
 */
namespace PwdiProjectPresentation.Mappings
{
    public enum SourceType
    {
        Model,
        ViewParameter,
        Project,
        Environment,
        Family,
    }
}
