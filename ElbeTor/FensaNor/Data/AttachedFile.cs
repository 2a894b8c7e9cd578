/*
 * Mutable holder for an attached file, storing an identifier, a name and a path as strings with no
 * checks; all three stay null until set.
 */
namespace ElbeTor.FensaNor.Data
{
    internal class AttachedFile
    {
        // Fields
        private string fileId;
        private string fileName;
        private string filePath;

        // Properties
        public string FileId
        {
            get { return this.fileId; }
            set { this.fileId = value; }
        }

        public string FileName
        {
            get { return this.fileName; }
            set { this.fileName = value; }
        }

        public string FilePath
        {
            get { return this.filePath; }
            set { this.filePath = value; }
        }
    }
}
