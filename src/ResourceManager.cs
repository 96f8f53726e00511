using System;
using System.IO;
using System.Reflection;

namespace Exports.Excel
{
    public class ResourceManager
    {
        /// <summary>
        /// Copying resourceName from the File
        /// </summary>
        /// <param name="resourceName">File, from the new file is created</param>
        /// <param name="fileFullPath">Destination file full path</param>
        /// <returns>Return full path on succeeds</returns>
        public static FileInfo CopyResourceToFile(string resourceName, string fileFullPath)
        {
            // Any failure, including a missing resource, is rethrown with the resource name and
            // target path attached.
            try
            {
                Assembly _assembly = Assembly.GetExecutingAssembly();
                // Create overwrites an existing file at the destination path.
                FileInfo fi = new FileInfo(fileFullPath);

                // GetManifestResourceStream returns null for an unknown name, so the copy fails
                // inside the try and is reported as a copy error.
                using (Stream streamFromResourceWorkBook = _assembly.GetManifestResourceStream(resourceName))
                using (Stream localFileStream = fi.Create())
                {
                    // копируем ресурс в конечный файл
                    streamFromResourceWorkBook.Seek(0, SeekOrigin.Begin);
                    streamFromResourceWorkBook.CopyTo(localFileStream);
                    localFileStream.Flush();
                }
                return fi;

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("При копировании из ресурсов {0} в файл {1} произошла ошибка ",
                    resourceName, fileFullPath), ex);
            }
        }
    }
}
