/*
 * Declares a view that receives the array of refinable properties to choose from.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IRefineSelectPropertiesView
    {
        void SetRefinableProperties(SheetPropertyView[] refinableProperties);
    }
}
