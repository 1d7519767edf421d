/*
 * Validates decimal input against an optional minimum, maximum and scale. The string overload
 * parses with the invariant culture and then hands the number to the value overload, which does
 * the range and scale checks and builds the message for the user.
 */
using System.Globalization;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Validators
{
	public class DecimalValidatorStrategy : IValidatorStrategy
	{
		public bool IsValid(string input, PropertyConstraints constraints, TempPropertyValue propertyValue, out string message)
		{
			message = "";
			// An empty field counts as valid, because this strategy does not check whether a value
			// is required.
			if (string.IsNullOrEmpty(input))
			{
				return true;
			}
			decimal decimalValue;
			// NumberStyles.Any allows a sign, thousands separators and an exponent, so "1e3"
			// parses as 1000.
			if (!decimal.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out decimalValue))
			{
				message = "Invalid value";
				return false;
			}
			return IsValid(new DecimalValue { Decimal = decimalValue }, constraints, propertyValue, out message);
		}

		public bool IsValid(Value input, PropertyConstraints constraints, TempPropertyValue propertyValue,
			out string message)
		{
			message = "";
			if (input == null || constraints == null)
			{
				return true;
			}
			// The casts expect the decimal value and constraint types, and any other type throws
			// InvalidCastException.
			var inputValue = ((DecimalValue)input).Decimal;
			var decimalConstraints = (DecimalConstraints)constraints;

			// A missing bound falls back to the extreme decimal value, so it never limits. Scale
			// is checked only for values in range: with Scale 2, 1.234 rounds to 1.23, differs and
			// fails, while 1.230 rounds to an equal decimal and passes.
			if (inputValue <= (decimalConstraints.MaxValue ?? decimal.MaxValue) && inputValue >= (decimalConstraints.MinValue ?? decimal.MinValue))
			{
				if (decimalConstraints.Scale != null)
				{
					if (decimal.Round(inputValue, decimalConstraints.Scale.Value) != inputValue)
					{
						message = $"Max. {decimalConstraints.Scale} decimal places";
						return false;
					}
				}
				return true;
			}
			// Past the range check the value is out of range, so if it is not above the maximum it
			// must be below the minimum.
			if (inputValue > (decimalConstraints.MaxValue ?? decimal.MaxValue))
			{
				message = "Cannot be larger than " + (decimalConstraints.MaxValue ?? decimal.MaxValue);
				return false;
			}
			message = "Cannot be smaller than " + (decimalConstraints.MinValue ?? decimal.MinValue);
			return false;
		}
	}
}
