// Stand-in for the utilities library's file security manager. The files it decrypts (the
// scheduled-task definitions MMSInstall.xml and ClearRegistry.xml) are hidden resources of
// the product: they are not shipped, no decoder is written, so there is never a decrypted copy.
using System.IO;

namespace VAIOCare.Utilities.VCUtilities.FileSecurity
{
    public class FileSecurityManager
    {
        /// <summary>
        /// The path of a decrypted copy of the file: always empty here.
        /// </summary>
        public string GetDecryptFilePath(string encryptedFilePath)
        {
            return string.Empty;
        }

        public void DeleteDecryptFile(string decryptedFilePath)
        {
            if (File.Exists(decryptedFilePath))
            {
                File.Delete(decryptedFilePath);
            }
        }
    }
}
