/*
 * Outcome of validating a subitem. The shared Success instance carries no message, and Invalid
 * builds a failed result with a message. The private constructor rules out any other combination.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public class ValidateSubitemResult
    {
        public static ValidateSubitemResult Success { get; } = new ValidateSubitemResult(true, null);

        private ValidateSubitemResult(bool isValid, string validationMessage)
        {
            IsValid = isValid;
            ValidationMessage = validationMessage;
        }

        public static ValidateSubitemResult Invalid(string message)
        {
            return new ValidateSubitemResult(false, message);
        }

        public bool IsValid { get; }

        public string ValidationMessage { get; }
    }
}
