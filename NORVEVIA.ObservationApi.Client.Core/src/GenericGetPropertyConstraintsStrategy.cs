/*
 * Looks up the constraints row for one property in the table named by the type parameter. A
 * missing row gives null, unless the strategy was built with isConstraintRequired, in which case
 * it throws an ApplicationException naming the property and table type.
 */
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class GenericGetPropertyConstraintsStrategy<TPropertyConstraintsTable> : IGetPropertyConstraintsStrategy where TPropertyConstraintsTable : PropertyConstraints, new()
    {
        private readonly bool _isConstraintRequired;

        public GenericGetPropertyConstraintsStrategy(bool isConstraintRequired = false)
        {
            _isConstraintRequired = isConstraintRequired;
        }

        public PropertyConstraints GetPropertyConstraints(DbContext dbContext, string propertyId)
        {
            // SingleOrDefault throws if two rows share the PropertyId, so each property may have
            // at most one constraints row.
            var constraints = dbContext.GetItems<TPropertyConstraintsTable>(x => x.PropertyId == propertyId).SingleOrDefault();

            if (_isConstraintRequired && constraints == null)
            {
                throw new System.ApplicationException(string.Format("constraints not found for property: '{0}', type: '{1}'", propertyId, typeof(TPropertyConstraintsTable)));
            }

            return constraints;
        }
    }
}
