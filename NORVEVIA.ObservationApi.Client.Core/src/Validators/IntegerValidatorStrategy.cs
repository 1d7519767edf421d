/*
 * Validates integer input against an optional minimum and maximum. The string overload parses with
 * int.TryParse, so the current culture applies, and passes the number to the value overload for
 * the range check.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Validators
{
	public class IntegerValidatorStrategy : IValidatorStrategy
	{
		public bool IsValid(string input, PropertyConstraints constraints, TempPropertyValue propertyValue, out string message)
		{
			message = "";
			var intConstraints = (IntegerConstraints)constraints;
			// Only an exact empty string counts as empty. Null fails TryParse and gets "Invalid
			// value", and so does text outside the int range.
			if (input == "")
			{
				return true;
			}
			int intValue;
			if (!int.TryParse(input, out intValue))
			{
				message = "Invalid value";
				return false;
			}
			return IsValid(new IntegerValue { Integer = intValue }, constraints, propertyValue, out message);
		}

		public bool IsValid(Value input, PropertyConstraints constraints, TempPropertyValue propertyValue,
			out string message)
		{
			message = "";
			if (input == null || constraints == null)
			{
				return true;
			}
			var inputValue = ((IntegerValue)input).Integer;
			var integerConstraints = (IntegerConstraints)constraints;

			// Missing bounds become int.MinValue or int.MaxValue. Example: with MinValue 1 and
			// MaxValue 10, the value 12 gives "Cannot be larger than 10" and 0 gives "Cannot be
			// smaller than 1".
			if (inputValue <= (integerConstraints.MaxValue ?? int.MaxValue) && inputValue >= (integerConstraints.MinValue ?? int.MinValue))
			{
				return true;
			}
			if (inputValue > (integerConstraints.MaxValue ?? int.MaxValue))
			{
				message = "Cannot be larger than " + (integerConstraints.MaxValue ?? int.MaxValue);
				return false;
			}
			message = "Cannot be smaller than " + (integerConstraints.MinValue ?? int.MinValue);
			return false;
		}
	}
}
