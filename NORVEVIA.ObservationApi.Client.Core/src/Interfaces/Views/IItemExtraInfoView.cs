/*
 * Declares a view that exposes a context id and an item id.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IItemExtraInfoView
    {
        string ContextId { get; }
        string ItemId { get; }
    }
}
