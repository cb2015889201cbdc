/*
 * Lists user command identifiers as one enum, with zero kept for a command that is not recognised.
 */
namespace PwdiProjectPresentation
{
    /// <summary>
    /// Identifiers of the user commands, one may have.
    /// </summary>
    public enum CommandId
    {
        /// <summary>
        /// Zero is what an unset CommandId holds; the other members count up by one in declaration
        /// order, so Open is 1 and inserting a member shifts every later number.
        /// </summary>
        Unknown = 0,     
        Open,
        CreateLocalCopy,
        OpenReadOnly,
        Add,
        Delete,
        Rename,
        Reload,
        ReloadAll,
        BindToFileSystem,
        Synchronise,
        Associate,
        CreateItem,
        CreateFolder,       
        CreateComponent,
        CreateLocation,
        CreateZone,
        CreateLevel,
        CreateAsset,
        Create,
        BindTo,
        Export,
        Edit,
        Import,
        ImportSystem,
        ImportComponentType,  
        Save,
        SaveAs,
        Properties,
        ShowInExplorer,
        AssingnConnectedProject,
        Unlock,
    }
}
