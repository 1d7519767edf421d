/*
 * Declares a property view, identified by id, that refreshes its value and shows error messages.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IPropertyView
    {
        string PropertyId { get; }
        void UpdatePropertyValue();

        void ShowErrorMessageToUser(string message);
    }
}
