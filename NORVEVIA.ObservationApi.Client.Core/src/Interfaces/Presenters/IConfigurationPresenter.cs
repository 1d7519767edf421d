/*
 * Declares the configuration screen presenter: read-only strings for version, backend address, API
 * key and SQLite version, one editing flag, and a database backup action on a view.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IConfigurationPresenter
    {
        void BackupDatabase(IConfigurationView view);

        string VersionString { get;  }
        string BackendUri { get; }
        string ApiKey { get; }
        string SqliteVersion { get; }
        bool AllowEditCompressImages { get; }
    }
}
