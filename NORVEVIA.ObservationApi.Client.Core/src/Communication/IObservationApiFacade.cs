/*
 * Asynchronous calls to the observation backend: sign-in returning a User, collection reads, photo
 * bytes by id, uploads wrapped in request and response objects, a sheet delete, and health and
 * service-information checks. Every call takes the ICreateHttpClient that supplies its HttpClient,
 * so the caller picks the connection for each call.
 */
using NORVEVIA.ObservationApi.DataTransferObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public interface IObservationApiFacade
    {
        Task<User> Signin(ICreateHttpClient crc, string username, string password);
        Task<IEnumerable<Item>> Items(ICreateHttpClient crc);
        Task<byte[]> Photo(ICreateHttpClient crc, string photoId);
        Task<IEnumerable<Property>> Properties(ICreateHttpClient crc);
        Task<IEnumerable<PropertySet>> PropertySets(ICreateHttpClient crc);
        Task<IEnumerable<PropertyType>> PropertyTypes(ICreateHttpClient crc);
        Task<IEnumerable<ObservationRound>> ObservationRounds(ICreateHttpClient crc);
        Task<IEnumerable<Sheet>> Sheets(ICreateHttpClient crc);
        Task<IEnumerable<CodeTable>> CodeTables(ICreateHttpClient crc);
        Task<PostPropertyValuesResponse> PropertyValues(ICreateHttpClient crc, PostPropertyValuesRequest request);
        /// <summary>
        /// The two Items overloads differ only by the request argument: without it the call returns
        /// the item collection, and with it the call sends a PostItemsRequest and returns a
        /// PostItemsResponse.
        /// </summary>
        Task<PostItemsResponse> Items(ICreateHttpClient crc, PostItemsRequest request);
        Task<IEnumerable<Photo>> Photos(ICreateHttpClient crc);
        Task<PostItemPropertyPhotosResponse> ItemPropertyPhotos(ICreateHttpClient crc, PostItemPropertyPhotosRequest request);
        Task<Sheet> DeleteSheet(ICreateHttpClient crc, string sheetId);
        Task<IsAliveResult> IsAlive(ICreateHttpClient crc);
        Task<ServiceInformation> ServiceInformation(ICreateHttpClient crc);
    }
}
