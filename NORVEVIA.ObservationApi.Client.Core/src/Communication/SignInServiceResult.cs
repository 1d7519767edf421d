using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    /// <summary>
    /// A user means the sign-in succeeded; FailedOnline with a user means it succeeded offline
    /// after the online attempt failed.
    /// </summary>
    public class SignInServiceResult
    {
        public User User { get; set; }
        public string ErrorMessage { get; set; }
        public bool FailedOnline { get; set; }
    }
}
