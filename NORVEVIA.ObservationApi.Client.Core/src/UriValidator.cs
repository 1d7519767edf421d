using System;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public static class UriValidator
    {
        /// <summary>
        /// Throws ApplicationException unless the string is an absolute http or https address
        /// without a trailing slash, since the HTTP client factories add the slash themselves.
        /// </summary>
        public static void Validate(string uriString)
        {
            if (string.IsNullOrWhiteSpace(uriString))
                throw new ApplicationException("The backend address is empty.");

            Uri uri;
            if (!Uri.TryCreate(uriString, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                throw new ApplicationException($"The backend address '{uriString}' is not an absolute http or https address.");

            if (uriString.EndsWith("/", StringComparison.Ordinal))
                throw new ApplicationException($"The backend address '{uriString}' must not end with '/'.");
        }
    }
}
