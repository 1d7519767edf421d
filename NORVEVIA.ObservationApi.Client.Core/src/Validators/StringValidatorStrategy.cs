/*
 * Validates string input against an optional regular expression and an optional maximum length.
 * When a maximum length is set, the message carries the number of characters left, not only
 * errors.
 */
using System.Text.RegularExpressions;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Validators
{
	public class StringValidatorStrategy : IValidatorStrategy
	{
		public bool IsValid(string input, PropertyConstraints constraints, TempPropertyValue propertyValue, out string message)
		{
			return IsValid(new StringValue { String = input }, constraints, propertyValue, out message);
		}

		public bool IsValid(Value input, PropertyConstraints constraints, TempPropertyValue propertyValue,
			out string message)
		{
			message = "";
			var valid = true;
			if (input == null || constraints == null)
			{
				return true;
			}
			var stringValue = ((StringValue)input).String;
			var stringConstraints = (StringConstraints)constraints;

			// Empty or null text is valid without any regex check, and the message is the full
			// maximum length as the characters left.
			if (string.IsNullOrEmpty(stringValue))
			{
				if (stringConstraints.MaxLength != null)
				{
					message = stringConstraints.MaxLength.ToString();
				}
				return true;
			}
			if (!string.IsNullOrEmpty(stringConstraints.RegEx))
			{
				// Regex.IsMatch succeeds on a match anywhere in the text unless the pattern has
				// anchors.
				valid = Regex.IsMatch(stringValue, stringConstraints.RegEx);
			}

			if (stringConstraints.MaxLength == null && valid)
			{
				return true;
			}

			// Example: MaxLength 10 and a 12-character string give a diff of -2, so the message is
			// "-2" and the result false. With no MaxLength and a failed regex the diff is null, so
			// the message starts empty. A regex failure appends the pattern on a new line.
			int? diff = (stringConstraints.MaxLength - stringValue.Length);
			message = diff.ToString();
			if ((stringValue.Length <= stringConstraints.MaxLength) && valid)
			{
				return true;
			}
			if (!valid)
			{
				message = message +
						  string.Format("\nRegEx does not match {0}", stringConstraints.RegEx);
			}
			return false;
		}
	}
}
