/*
 * Maps a property type id to a view Type.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using System;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public interface IGetViewType
    {
        Type GetViewTypeForPropertyTypeId(string propertyTypeId);
    }
}
