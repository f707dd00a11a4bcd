// Replacement for vFrame's vFrame.Core.FileReaders.FileReader: reads files from the local disk.
using System.IO;

namespace vFrame.Core.FileReaders
{
    public class FileReader
    {
        public bool FileExist(string path)
        {
            return File.Exists(path);
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }
    }
}
