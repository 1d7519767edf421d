/*
 * Accepts any input, null included, in both overloads and always returns an empty message, so it
 * never rejects a value.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Validators
{
	public class NullValidatorStrategy : IValidatorStrategy
	{
		public bool IsValid(string input, PropertyConstraints constraints, TempPropertyValue propertyValue, out string message)
		{
			message = "";
			return true;
		}

		public bool IsValid(Value input, PropertyConstraints constraints, TempPropertyValue propertyValue, out string message)
		{
			message = "";
			return true;
		}
	}
}
