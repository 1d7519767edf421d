/*
 * Validation strategy contract that checks string or Value input against PropertyConstraints for a
 * TempPropertyValue, returning validity plus a message through an out parameter.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Validators
{
  public interface IValidatorStrategy
  {
    bool IsValid(string input, PropertyConstraints constraints, TempPropertyValue propertyValue,
                 out string message);

    bool IsValid(Value input, PropertyConstraints constraints, TempPropertyValue propertyValue,
                 out string message);
  }
}
