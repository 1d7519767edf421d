/*
 * File operations the core uses through an interface: existence checks, move, copy, delete, read
 * and write, directory preparation, change notification and photo-file removal. AndroidFileSystem
 * implements it with System.IO, Java.IO.File and the media scanner.
 */
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Models;
using System.IO;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces
{
    public interface IFileSystem
    {
        bool FileExists(string path);
        bool DirectoryExists(string path);
        void MoveDirectory(string sourcePath, string destinationPath);
        void MoveFile(string sourcePath, string destPath);
        void CopyFile(string sourcePath, string destPath, bool overwrite);
        void DeleteFile(string path);
        void NotifyFileModification(params string[] paths);
        void EnsureDirectoryExists(string path, bool pathIsDirectory);
        string GetAbsolutePath(string path, bool pathIsDirectory);
        byte[] ReadAllBytes(string path);
        void WriteAllBytes(string path, byte[] bytes);
        void CopyTo(string path, Stream inputStream);
        void DeletePhotoFiles(IObservationApiSettings settings, Photo photo);
        void DeleteDirectoryRecursive(string path);
    }
}
