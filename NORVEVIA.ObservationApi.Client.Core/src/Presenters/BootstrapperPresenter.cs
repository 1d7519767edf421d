/*
 * Runs startup work in a fixed order. It first decides whether to delete the separate log
 * database, then makes sure the app directories exist, restores and upgrades the main database,
 * and moves pictures. The log database is removed when no main database exists or when its version
 * is below 3.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
	public class BootstrapperPresenter : PresenterBase, IBootstrapperPresenter
    {
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public BootstrapperPresenter(string contextId) : base(contextId)
        {
        }

        public virtual void OnCreate()
        {
			// Example: a main database at version 2 sets the flag, version 3 or later keeps the
			// log database, and with no main database file the log database is deleted.
			var deleteLogDb = false;
			if (ObservationApiContext.FileSystem.FileExists(ObservationApiContext.DatabasePath))
			{
				if (ObservationApiContext.IsDatabaseVersionSmallerThen(3))
				{
					deleteLogDb = true;
				}
			}
			else
			{
				deleteLogDb = true;
			}

			if (deleteLogDb)
			{
				//if we upgrade from an application version smaller then 3, we del the logging db, because of possibly invalid data from the old logging implementation. 
				DeleteLogDb();
			}

			Log.Info(m => m("Starting application..."));
            ObservationApiContext.EnsureAllAppDirectoriesExist();
            ObservationApiContext.RestoreDatabase();
            ObservationApiContext.UpgradeDatabase();
			ObservationApiContext.MoveOldPictureDirectoryToPicturesFolder();
			ObservationApiContext.MovePicturesToPrivateFolderIfNeeded();
		}

		private void DeleteLogDb()
		{
			if (ObservationApiContext.FileSystem.FileExists(ObservationApiContext.LogDatabasePath))
			{
				ObservationApiContext.FileSystem.DeleteFile(ObservationApiContext.LogDatabasePath);
			}
		}
    }
}
