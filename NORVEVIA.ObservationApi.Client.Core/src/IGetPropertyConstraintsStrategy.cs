/*
 * Looks up the constraints of one property by id through a given DbContext.
 */
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public interface IGetPropertyConstraintsStrategy
    {
        PropertyConstraints GetPropertyConstraints(DbContext dbContext, string propertyId);
    }
}
