/*
 * Implements IFileSystem on Android, with System.IO for file work and Java.IO.File for creating
 * directories. Writes, moves and copies first create the missing parent directory through
 * EnsureDirectoryExists, which throws if it cannot. MoveFile, CopyFile and DeleteFile report each
 * change to the Android media scanner through NotifyFileModification. MoveDirectory is built from
 * MoveFile and DeleteFile.
 */
using System;
using Android.Content;
using System.IO;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core.Droid
{
    public class AndroidFileSystem : IFileSystem
    {
        private static readonly NORVEVIA.ObservationApi.Client.Core.Logging.ILogger Log = NullLogger.Instance;
        private readonly Context _context;
        public AndroidFileSystem(Context context)
        {
            // The context is required up front because the media scanner calls in
            // NotifyFileModification need it.
            if (context == null)
                throw new ArgumentNullException("context");
            this._context = context;
        }
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Files are grouped by directory, each directory is recreated under the target, and the
        /// source tree is deleted last. Example: source "a/src" with "a/src/x/f.jpg" gives key
        /// "a/src/x", target folder "b/dst/x". Directories holding no files are never enumerated,
        /// so they are not recreated.
        /// </summary>
        public void MoveDirectory(string sourcePath, string destinationPath)
        {
            // Trailing slashes, backslashes and spaces are trimmed so the source path is a prefix
            // of each enumerated directory. Example: "a/src/ " becomes "a/src".
            var trimmedSourcePath = sourcePath.TrimEnd('\\', '/', ' ');
            var trimmedTargetPath = destinationPath.TrimEnd('\\', '/', ' ');

            var files = from file in Directory.EnumerateFiles(trimmedSourcePath, "*", SearchOption.AllDirectories)
                        group file by Path.GetDirectoryName(file);
            foreach (var folder in files)
            {
                // Only the leading source path is replaced, so the same text deeper in the tree
                // stays.
                var targetFolder = trimmedTargetPath + folder.Key.Substring(trimmedSourcePath.Length);
                EnsureDirectoryExists(targetFolder, pathIsDirectory: true);

                foreach (var file in folder)
                {
                    var targetFilePath = Path.Combine(targetFolder, Path.GetFileName(file));
                    // The two-argument File.Move throws when the destination exists, so an
                    // existing target is deleted first.
                    if (File.Exists(targetFilePath))
                    {
                        DeleteFile(targetFilePath);
                    }
                    MoveFile(file, targetFilePath);
                }
            }
            // The target must not lie inside the source, or it is removed here too.
            Directory.Delete(trimmedSourcePath, recursive: true);
        }

        public void MoveFile(string sourcePath, string destPath)
        {
            EnsureDirectoryExists(destPath, pathIsDirectory: false);
            File.Move(sourcePath, destPath);
            // Each of the two paths has changed, one now missing and one new, so both are scanned.
            NotifyFileModification(sourcePath, destPath);
        }

        public void CopyFile(string sourcePath, string destPath, bool overwrite)
        {
            EnsureDirectoryExists(destPath, pathIsDirectory: false);
            File.Copy(sourcePath, destPath, overwrite: overwrite);
            NotifyFileModification(sourcePath, destPath);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
            NotifyFileModification(path);
        }

        public void NotifyFileModification(params string[] paths)
        {
            Android.Media.MediaScannerConnection.ScanFile(_context, paths, null, null);
        }

        /// <summary>
        /// Creates the directory, or the file's parent when pathIsDirectory is false, as a side
        /// effect.
        /// </summary>
        public string GetAbsolutePath(string path, bool pathIsDirectory)
        {
            var file = new Java.IO.File(path);
            EnsureDirectoryExists(file, pathIsDirectory);
            return file.AbsolutePath;
        }

        public void EnsureDirectoryExists(string path, bool pathIsDirectory)
        {
            EnsureDirectoryExists(new Java.IO.File(path), pathIsDirectory);
        }

        /// <summary>
        /// Example: "/data/photos/a.jpg" with pathIsDirectory false checks "/data/photos". Mkdirs
        /// creates every missing level, and a false result becomes an ApplicationException.
        /// </summary>
        private void EnsureDirectoryExists(Java.IO.File file, bool pathIsDirectory)
        {
            var path = file.AbsolutePath;
            if (!pathIsDirectory)
                file = new Java.IO.File(Path.GetDirectoryName(path));

            if (file.Exists())
                return;
            if (!file.Mkdirs())
                throw new ApplicationException($"Unable to create directory: '{file.AbsolutePath}'");
        }

        /// <summary>
        /// WriteAllBytes and CopyTo overwrite an existing file and do not notify the media scanner.
        /// </summary>
        public void WriteAllBytes(string path, byte[] bytes)
        {
            EnsureDirectoryExists(path, false);
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>
        /// The stream is read from its current position and is not disposed here.
        /// </summary>
        public void CopyTo(string targetPath, Stream inputStream)
        {
            EnsureDirectoryExists(targetPath, false);
            // Create truncates an existing file, so no old bytes stay past the copied data.
            using (var fileStream = File.Create(targetPath))
            {
                inputStream.CopyTo(fileStream);
            }
        }

        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// A missing full photo or thumbnail is skipped rather than raising.
        /// </summary>
        public void DeletePhotoFiles(IObservationApiSettings settings, Photo photo)
        {
            DeleteIfExists(Path.Combine(settings.PhotoDirectory, photo.FileName));
            DeleteIfExists(Path.Combine(settings.ThumbnailDirectory, photo.FileName));
        }

        private void DeleteIfExists(string photoPath)
        {
            if (!FileExists(photoPath))
            {
                return;
            }
            DeleteFile(photoPath);
        }

        /// <summary>
        /// Does not notify the media scanner; a missing directory is a no-op.
        /// </summary>
        public void DeleteDirectoryRecursive(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }
}
