/*
 * Declares the default property values dialog. It receives properties with string-keyed display
 * values and a header text, exposes the user id, and can be closed.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IDefaultPropertyValuesView
    {
        void SetPropertiesAndValues(SheetPropertyView[] properties, IDictionary<string, string> propertyDisplayValues);
        void CloseDialog();
        void SetHeaderInfoText(string headerText);
        string UserId { get; }
    }
}
