/*
 * A user record with identifier, username, password and ETag, all plain strings.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class User : IDbTable, IHasETag {
        public string UserId { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string ETag { get; set; }
    }
}
