/*
 * Handles files and folders in app storage. It can create, write, append, read as bytes or as a
 * stream, copy, move, rename and delete files. It can also list a directory, zip and unzip, and
 * report sizes, free space and paths.
 */
using System.Collections.Generic;
using System.IO;

namespace Zenralix.Interfaces.Components.CommonComponents
{
    public interface IStorageManager
    {
        long DatabaseSize { get; }

        void CreateFile(string fileName);

        void DeleteFile(string fileName);

        void DeleteFolder(string path);

        void DeleteFilesWithExtension(string path, string fileExtension);

        void WriteFile(string fileName, byte[] data);

        /// <summary>
        /// WriteFile has three overloads: bytes under a file name, a file name with an absolute
        /// path, or an absolute path alone.
        /// </summary>
        void WriteFile(string fileName, string absolutePath);

        void WriteFile(string absolutePath);

        byte[] ReadFile(string fileName);

        /// <summary>
        /// CopyFile returns a long, unlike MoveFile and RenameFile, which return nothing.
        /// </summary>
        long CopyFile(string fileName, string copyFileName);

        void MoveFile(string sourceFile, string destinationFileName);

        void RenameFile(string sourceFile, string destinationFile);

        string GetPathUnderAppData();

        long GetFileSize(string fileName);

        void AppendToFile(string fileName, byte[] data);

        bool IsFileExist(string fileName);

        string GetAbsolutePath(string fileName);

        IList<string> GetDirectoryFiles(string path);

        System.DateTime GetFileCreatedAt(string fileName);

        long GetEmptyInternalStorageSize();

        long GetEmptyExternalStorageSize();

        string CreatePath(string fileName);

        string GetFolderPath(string folder);

        void CompressFile(string originalPath, string destinationZipPath);

        void DecompressFile(string zipPath, string destinationPath);

        FileStream ReadFileStream(string fileName);
    }
}
