/*
 * A shared constraints strategy that returns null for every property without touching the database
 * context. The private constructor leaves Instance as the only object ever created.
 */
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class NullGetPropertyConstraintsStrategy : IGetPropertyConstraintsStrategy
    {
        public static readonly IGetPropertyConstraintsStrategy Instance = new NullGetPropertyConstraintsStrategy();

        private NullGetPropertyConstraintsStrategy()
        {
        }

        public PropertyConstraints GetPropertyConstraints(DbContext dbContext, string propertyId)
        {
            return null;
        }
    }
}
