/*
 * Contract for producing a copy typed as a Value-derived T.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
  public interface IClonable<out T> where T : Value
  {
    T Clone();
  }
}
