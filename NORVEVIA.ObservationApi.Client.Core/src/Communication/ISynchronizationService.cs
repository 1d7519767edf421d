/*
 * Client workflow on top of the backend: sign-in, full synchronization and local-data refresh that
 * report to an ISynchronisationDialog and stop through a CancellationToken, single-photo download
 * through an IPictureUtility, and liveness and version checks.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public interface ISynchronizationService
    {
        Task<SignInServiceResult> Signin(string username, string password);
        Task<string> Synchronize(ISynchronisationDialog synchronisationDialog, string userId, string sessionId, CancellationToken cancellationToken);
        Task UpdateLocalData(ISynchronisationDialog synchronisationDialog, string userId, string sessionId, CancellationToken cancellationToken);
        Task DownloadPhoto(string photoId, string userId, IPictureUtility pictureUtility);

        Task<IsAliveResult> CheckIfBackendIsAlive();
        void CheckServiceInformationVersion();
    }
}
