/*
 * Reads one value row of the TValueTable table by PropertyValueId and checks whether a Value
 * object belongs to exactly that table type.
 */
using System;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class GenericGetValueStrategy<TValueTable> : IGetValueStrategy where TValueTable : Value, new()
    {
        private readonly Type _type = typeof(TValueTable);

        public Value GetValue(DbContext dbContext, string propertyValueId)
        {
            return dbContext.GetItems<TValueTable>(x => x.PropertyValueId == propertyValueId).SingleOrDefault();
        }

        public bool IsValidValue(Value value)
        {
            // The type must match exactly, so a subclass of TValueTable is rejected, while null
            // counts as valid.
            return value == null || value.GetType() == ValueType;
        }

        public Type ValueType
        {
            get { return _type; }
        }
    }
}
