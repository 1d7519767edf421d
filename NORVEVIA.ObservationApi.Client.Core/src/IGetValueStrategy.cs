/*
 * Per-type value handling: validate a Value, load one by property-value id, and report its .NET
 * type.
 */
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Models;
using System;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public interface IGetValueStrategy
    {
        bool IsValidValue(Value value);
        Value GetValue(DbContext dbContext, string propertyValueId);
        Type ValueType { get; }
    }
}
