/*
 * Hands out DbContext instances for one database file, creating and seeding the file first if it
 * is missing. The existence check runs in the constructor and again on every Create call, so a
 * file removed in between is rebuilt before a context opens it. A new database gets its schema
 * from a DDL script, then one ApplicationInfo row per entry of
 * ApplicationInfoConstants.AutoInsertValues, after which the file system is told the file changed.
 */
using System;
using System.IO;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class DbContextFactory : IDbContextFactory
    {
        private readonly IFileSystem _fileSystem;
        private readonly string _databasePath;
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private IFileSystem FileSystem
        {
            get { return _fileSystem; }
        }

        public DbContextFactory(IFileSystem fileSystem, string databasePath)
        {
            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem");
            }

            _fileSystem = fileSystem;
            _databasePath = databasePath;
            // Checking here means a missing database is created when the factory is built rather
            // than on the first Create.
            EnsureDatabaseExists(databasePath);
        }

        public virtual DbContext Create()
        {
            EnsureDatabaseExists(_databasePath);
            return new DbContext(_databasePath);
        }

        public virtual DbContext Create(Action<Photo> deletePhotoFunction)
        {
            EnsureDatabaseExists(_databasePath);
            return new DbContext(_databasePath, deletePhotoFunction);
        }

        private void EnsureDatabaseExists(string databasePath)
        {
            var databaseDirectory = Path.GetDirectoryName(databasePath);

            // GetDirectoryName returns null for a null path or a root path, which is rejected
            // here; the directory itself is neither checked nor created.
            if (databaseDirectory == null)
            {
                throw new InvalidOperationException("unable to determine database path");
            }

            // is there a database file
            if (!FileSystem.FileExists(databasePath))
            {
                InitializeNewDatabase(databasePath);
            }
        }

        private void InitializeNewDatabase(string databasePath)
        {
            using (var context = new DbContext(databasePath))
            {
                // The schema must exist before the seed rows below can be inserted.
                context.ExecuteDBScript("ddl-script.sql", false);

                // Each key/value pair becomes one ApplicationInfo row, inserted one at a time on
                // the same context.
                foreach (var value in ApplicationInfoConstants.AutoInsertValues.Select(x => new ApplicationInfo() { Name = x.Key, Value = x.Value }))
                {
                    context.Insert(value);
                }
            }

            // Runs after the using block has disposed the context, so the notification follows the
            // finished writes.
            FileSystem.NotifyFileModification(databasePath);
        }
    }
}
