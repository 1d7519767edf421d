/*
 * Sets up AutoMapper's static configuration for converting the service's data transfer objects
 * into client models, and client values back into data transfer objects. Before creating any map,
 * it trims AutoMapper's internal list of source extension methods through reflection. The base
 * maps for constraints and values list their concrete pairs with Include, and each pair also has
 * its own map. When a base-typed object is mapped, AutoMapper then uses the map of its runtime
 * type.
 */
using System.Collections.Generic;
using System.Reflection;
using AutoMapper;

namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
  /// <summary>
  /// Registers every map DtoMapper uses with the static AutoMapper Mapper; runs once at app start.
  /// The abstract constraint and value types map through their concrete types.
  /// </summary>
  public static class MappingConfiguration
  {
    /// <summary>
    /// Must run before anything maps through the static Mapper, and every map has to be registered
    /// inside this one Initialize callback.
    /// </summary>
    public static void ConfigureMappings()
    {
      Mapper.Initialize(cfg =>
      {
        // AutoMapper 8 offers every extension method of Enumerable as a source member, the
        // private ones included. On .NET 10 some of those have struct constraints, and closing
        // them over a type such as Value (an IClonable<Value>) throws; only public ones can be
        // meant.
        var sourceExtensionMethods = (List<MethodInfo>)typeof(Profile).GetField("_sourceExtensionMethods", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(cfg);
        // The list is reached through a private field of AutoMapper's Profile, looked up by name.
        // If no field has that name, GetField returns null and the line above throws a
        // NullReferenceException at startup.
        sourceExtensionMethods.RemoveAll(m => !m.IsPublic);
        cfg.CreateMap<DataTransferObjects.User, User>();
        cfg.CreateMap<DataTransferObjects.PropertyType, PropertyType>();
        cfg.CreateMap<DataTransferObjects.PropertySet, PropertySet>();
        cfg.CreateMap<DataTransferObjects.PropertySetProperty, PropertySetProperty>();
        cfg.CreateMap<DataTransferObjects.Property, Property>();
        // Include makes, for example, a DataTransferObjects.IntegerConstraints held as
        // PropertyConstraints map to IntegerConstraints instead of to the abstract base. Each
        // included pair still needs its own CreateMap below.
        cfg.CreateMap<DataTransferObjects.PropertyConstraints, PropertyConstraints>()
          .Include<DataTransferObjects.IntegerConstraints, IntegerConstraints>()
          .Include<DataTransferObjects.DecimalConstraints, DecimalConstraints>()
          .Include<DataTransferObjects.StringConstraints, StringConstraints>()
          .Include<DataTransferObjects.DatetimeConstraints, DatetimeConstraints>()
          .Include<DataTransferObjects.CodeTableValueConstraints, CodeTableValueConstraints>();
        // These are the concrete constraint maps the Include calls above refer to; a subtype whose
        // map is missing here cannot be mapped.
        cfg.CreateMap<DataTransferObjects.IntegerConstraints, IntegerConstraints>();
        cfg.CreateMap<DataTransferObjects.DecimalConstraints, DecimalConstraints>();
        cfg.CreateMap<DataTransferObjects.StringConstraints, StringConstraints>();
        cfg.CreateMap<DataTransferObjects.DatetimeConstraints, DatetimeConstraints>();
        cfg.CreateMap<DataTransferObjects.CodeTableValueConstraints, CodeTableValueConstraints>();
        cfg.CreateMap<DataTransferObjects.ObservationRound, ObservationRound>();
        cfg.CreateMap<DataTransferObjects.Sheet, Sheet>();
        cfg.CreateMap<DataTransferObjects.SheetItem, SheetItem>();
        cfg.CreateMap<DataTransferObjects.Item, Item>();
        cfg.CreateMap<DataTransferObjects.ItemPropertyPhoto, ItemPropertyPhoto>();
        cfg.CreateMap<DataTransferObjects.CodeTable, CodeTable>();
        cfg.CreateMap<DataTransferObjects.CodeTableValue, CodeTableValue>();
        cfg.CreateMap<DataTransferObjects.Photo, Photo>();
        // Values arrive as the abstract Value, and these Includes pick the concrete value model
        // from the runtime type of the data transfer object.
        cfg.CreateMap<DataTransferObjects.Value, Value>()
          .Include<DataTransferObjects.IntegerValue, IntegerValue>()
          .Include<DataTransferObjects.DecimalValue, DecimalValue>()
          .Include<DataTransferObjects.StringValue, StringValue>()
          .Include<DataTransferObjects.BooleanValue, BooleanValue>()
          .Include<DataTransferObjects.DatetimeValue, DatetimeValue>()
          .Include<DataTransferObjects.CodeTableValueValue, CodeTableValueValue>();
        cfg.CreateMap<DataTransferObjects.IntegerValue, IntegerValue>();
        cfg.CreateMap<DataTransferObjects.DecimalValue, DecimalValue>();
        cfg.CreateMap<DataTransferObjects.StringValue, StringValue>();
        cfg.CreateMap<DataTransferObjects.BooleanValue, BooleanValue>();
        cfg.CreateMap<DataTransferObjects.DatetimeValue, DatetimeValue>();
        cfg.CreateMap<DataTransferObjects.CodeTableValueValue, CodeTableValueValue>();
        // The reverse direction needs its own base map and Includes, because CreateMap maps only
        // one way. These maps turn client values back into data transfer objects.
        cfg.CreateMap<Value, DataTransferObjects.Value>()
          .Include<IntegerValue, DataTransferObjects.IntegerValue>()
          .Include<DecimalValue, DataTransferObjects.DecimalValue>()
          .Include<StringValue, DataTransferObjects.StringValue>()
          .Include<BooleanValue, DataTransferObjects.BooleanValue>()
          .Include<DatetimeValue, DataTransferObjects.DatetimeValue>()
          .Include<CodeTableValueValue, DataTransferObjects.CodeTableValueValue>();
        // These are the concrete reverse maps named by the Include calls just above.
        cfg.CreateMap<IntegerValue, DataTransferObjects.IntegerValue>();
        cfg.CreateMap<DecimalValue, DataTransferObjects.DecimalValue>();
        cfg.CreateMap<StringValue, DataTransferObjects.StringValue>();
        cfg.CreateMap<BooleanValue, DataTransferObjects.BooleanValue>();
        cfg.CreateMap<DatetimeValue, DataTransferObjects.DatetimeValue>();
        cfg.CreateMap<CodeTableValueValue, DataTransferObjects.CodeTableValueValue>();
      });
    }
  }
}
