namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class ProxyUser : IDbTable
    {
        public string ProxyUserId { get; set; }

        public string UserId { get; set; }      // De gebruiker waarvoor de gebruiker met ProxyUserId kan handelen
    }
}
