namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public static class ErrorCodes
    {
        public const int NoError = -1;
        /// <summary>
        /// Equals int's default, so an unset ErrorCode reads as GenericError, not NoError.
        /// </summary>
        public const int GenericError = 0;
        public const int ConcurrencyError = 1;
        public const int NotFound = 2;
        public const int ValidationError = 3;
        /// <summary>
        /// For example, program error 5 is sent as 32005.
        /// </summary>
        public const int CustomErrorOffset = 32000; // Programspecific errors should be offset by a value to not conflict with common errors.
    }
}
