namespace NORVEVIA.ObservationApi.Client.Core
{
    /// <summary>
    /// Encapsulates the results of an IsAlive check
    /// </summary>
    public class IsAliveResult
    {
        /// <summary>
        /// Returns true if determined to be alive, false otherwise
        /// </summary>
        public bool IsAlive
        {
            // Only meaningful together with Unauthorized; a server may be reachable and still
            // refuse the user.
            get;
            set;
        }

        /// <summary>
        /// Returns true if user is unauthorized, false otherwise
        /// </summary>
        public bool Unauthorized
        {
            get;
            set;
        }
    }
}
