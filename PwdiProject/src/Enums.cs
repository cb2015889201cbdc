namespace PwdiProject
{
    public enum FolderRole
    {
        None,
        LocationsSet,
        Working,
        Publish,
        Standards,
        Backup,
        /// <summary>
        /// External content; its documents may be linked or copied into a mapped local folder.
        /// </summary>
        ExternalContent,
        Content,
        TransmittedForward,
        FamPublish,
        FamSource,
        Attachments,
        Project,
        OutputFolder,
        Temporary,
        Trash
    }

    /// <summary>
    /// The store a repository object lives in.
    /// </summary>
    public enum RepositoryType
    {
        DMS,
        ProjectShare,
        Local,
        Rs,
        A360
    }

    public enum MappingType
    {
        DocMapping,
        ProjMapping
    }

    public enum Phase
    {
        ConceptDesign
    }

    public enum InformationType
    {
        WorkingDesign
    }

    public enum Role
    {
    }
}
