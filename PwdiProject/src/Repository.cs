namespace PwdiProject
{
    public class Repository
    {
        public RepositoryType RepositoryType { get; set; }
    }

    /// <summary>
    /// Points at a folder or document in a repository: RepositoryId is the document system id, the
    /// share id or the file system path; RepositoryPath is the path shown to the user.
    /// </summary>
    public class RepositoryObjectRef
    {
        public Repository Repository { get; set; }

        public string RepositoryId { get; set; }

        public string RepositoryPath { get; set; }

        public string OriginalName { get; set; }

        public string ParentRepositoryId { get; set; }

        /// <summary>
        /// True when the linked document system folder is a project whose properties feed mappings.
        /// </summary>
        public bool MetaDataSource { get; set; }
    }
}
