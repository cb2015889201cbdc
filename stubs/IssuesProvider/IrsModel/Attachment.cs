// Stands in for the issue-service client's attachment: one file in the issue's attachments folder.
using System.IO;

namespace IssuesProvider.IrsModel
{
    public class Attachment
    {
        internal Attachment(string path)
        {
            Path = path;
        }

        internal string Path { get; }

        public string FileName => System.IO.Path.GetFileName(Path);

        /// <summary>
        /// The file's bytes, read from the store.
        /// </summary>
        public byte[] Content => File.ReadAllBytes(Path);
    }
}
