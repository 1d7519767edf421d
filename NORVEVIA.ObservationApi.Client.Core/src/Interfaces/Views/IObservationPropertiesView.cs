/*
 * Declares the property list of the observation screen. It exposes user and sheet ids and its
 * current items, and it takes a full item array or one item to refresh.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IObservationPropertiesView
    {
        string UserId { get; }
        string SheetId { get; }
        List<ListViewPropertyItem> Properties { get; }
        
        void SetItems(ListViewPropertyItem[] items);
        void RefreshProperty(ListViewPropertyItem item);
    }
}
