/*
 * Converts API data transfer objects into the client's local model types. Most conversions go
 * through the static AutoMapper Mapper, and some are written by hand. Most collection overloads
 * return a result object that groups the top-level entities with their flattened child rows, such
 * as sheets with sheet items or code tables with their values. The item overload does the most
 * work. It builds items, photos, property values, a value lookup keyed by property value ID, extra
 * info rows and proxy users, and times each stage in debug logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.DataTransferObjects;
using AutoMapper;
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
  public class DtoMapper
  {
    /// <summary>
    /// Shared by all instances. Only the item mapping uses it, for its timed debug messages.
    /// </summary>
    private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

    public User FromDto(DataTransferObjects.User userDto)
    {
      return Mapper.Map<DataTransferObjects.User, User>(userDto);
    }

    /// <summary>
    /// Copies the scalar fields by hand. The setting and extra info arrays are filled only when
    /// both the DTO container and its Values are non-null; otherwise they keep their defaults.
    /// </summary>
    public ServiceInformation FromDto(DataTransferObjects.ServiceInformation serviceInformationDto)
    {
      var serviceInformation = new ServiceInformation
      {
        ServiceId = serviceInformationDto.ServiceId,
        Version = serviceInformationDto.Version,
        MinimumComponentVersion = serviceInformationDto.MinimumComponentVersion,

        // Handled later on
        ExtraInfoValuesJsonData = null,
        AppSettingsJsonData = null,

        ETag = serviceInformationDto.ETag
      };

      if (serviceInformationDto.AppSettings != null && serviceInformationDto.AppSettings.Values != null)
      {
        serviceInformation.AppSettings = serviceInformationDto.AppSettings.Values.Select(
          x => new AppSetting
          {
            Name = x.Name,
            Value = x.Value
          }).ToArray();
      }

      if (serviceInformationDto.ExtraInfo != null && serviceInformationDto.ExtraInfo.Values != null)
      {
        serviceInformation.ExtraInfoValues = serviceInformationDto.ExtraInfo.Values.Select(
          x => new ServiceExtraInfoValue
          {
            Sequence = x.Sequence,
            Key = x.Key,
            Value = x.Value
          }).ToArray();
      }

      return serviceInformation;
    }

    /// <summary>
    /// Returns a deferred query, so each enumeration of the result maps every property type again.
    /// </summary>
    public IEnumerable<PropertyType> FromDto(IEnumerable<DataTransferObjects.PropertyType> propertyTypes)
    {
      return propertyTypes.Select(Mapper.Map<DataTransferObjects.PropertyType, PropertyType>);
    }

    public PropertySetsMappingResult FromDto(IEnumerable<DataTransferObjects.PropertySet> propertySets)
    {
      // Copying the input into a list lets the two queries below both enumerate the same snapshot.
      // Both queries are still deferred until the result is read.
      var propertySetsList = propertySets.ToList();
      var localPropertySets = propertySetsList.Select(Mapper.Map<DataTransferObjects.PropertySet, PropertySet>);
      // Flattens the properties of every set into one sequence in set order. For sets with 2 and 3
      // properties this gives 5 PropertySetProperty rows.
      var localPropertySetProperties =
        propertySetsList.SelectMany(x => x.PropertySetProperties).Select(
          Mapper.Map<DataTransferObjects.PropertySetProperty, PropertySetProperty>);
      return new PropertySetsMappingResult {PropertySets = localPropertySets, PropertySetProperties = localPropertySetProperties};
    }

    public PropertiesMappingResult FromDto(IEnumerable<DataTransferObjects.Property> properties)
    {
      var propertiesList = properties.ToList();
      var localProperties = propertiesList.Select(Mapper.Map<DataTransferObjects.Property, Property>);
      // Maps one constraints object per property, so PropertyConstraints stays index-aligned with
      // Properties.
      var localPropertyConstraints =
        propertiesList.Select(x => x.Constraints).Select(Mapper.Map<DataTransferObjects.PropertyConstraints, PropertyConstraints>);

      return new PropertiesMappingResult() {Properties = localProperties, PropertyConstraints = localPropertyConstraints};
    }

    public ObservationRoundsMappingResult FromDto(IEnumerable<DataTransferObjects.ObservationRound> observationRounds)
    {
      var observationRoundsList = observationRounds.ToList();
      var localObservationRounds =
        observationRoundsList.Select(Mapper.Map<DataTransferObjects.ObservationRound, ObservationRound>);
      return new ObservationRoundsMappingResult()
                                           {ObservationRounds = localObservationRounds};
    }

    /// <summary>
    /// Unlike the overloads above, this one materializes both sequences, so mapping happens once,
    /// here.
    /// </summary>
    public SheetsMappingResult FromDto(IEnumerable<DataTransferObjects.Sheet> sheets)
    {
      var sheetsList = sheets.ToList();

      var localSheets = sheetsList.Select(Mapper.Map<DataTransferObjects.Sheet, Sheet>);

      var localSheetItems =
        sheetsList
          .SelectMany(x => x.SheetItems)
          .Select(Mapper.Map<DataTransferObjects.SheetItem, SheetItem>);
      return new SheetsMappingResult()
                          {
                            Sheets = localSheets.ToArray(),
                            SheetItems = localSheetItems.ToArray()
                          };
    }

    public ItemsMappingResult FromDto(DataTransferObjects.Item[] items)
    {
      // Starts empty so the timed log message that reads its Length has an array to read before
      // the sized array is assigned.
      var extraInfos = new ItemExtraInfo[0];
      Item[] localItems;
      using (LogUtils.TimedDebugLog(Log, ms => $"created items in {ms} ms"))
        localItems =
          items.Select(Mapper.Map<DataTransferObjects.Item, Item>)
            .ToArray();

      ItemPropertyPhoto[] localPropertyPhotos;
      using (LogUtils.TimedDebugLog(Log, ms => $"created property photos in {ms} ms"))
        localPropertyPhotos =
          items.SelectMany(x => x.PropertyPhotos)
            .Select(Mapper.Map<DataTransferObjects.ItemPropertyPhoto, ItemPropertyPhoto>)
            .ToArray();

      // The log lambdas capture pvCount by closure. They report whatever value it holds when they
      // run, not -1.
      var pvCount = -1;
      PropertyValue[] localPropertyValues;
      using (LogUtils.TimedDebugLog(Log, ms => $"initialized property value array in {ms} ms (size: {pvCount})"))
      {
        // The total across all items sizes the array exactly. For items with 2 and 3 property
        // values, this gives an array of 5.
        pvCount = items.SelectMany(x => x.PropertyValues).Count();
        localPropertyValues = new PropertyValue[pvCount];
      }

      using (LogUtils.TimedDebugLog(Log, ms => $"created property values in {ms} ms"))
      {
        // Pre-increment from -1 makes the first write go to index 0. Across the nested loops the
        // writes cover indices 0 to pvCount - 1 in item order.
        var pvIndex = -1;
        var itemsCount = items.Length;
        for (var i = 0; i < itemsCount; i++)
        {
          // ReSharper disable once ForCanBeConvertedToForeach
          var itemPropertyValuesCount = items[i].PropertyValues.Count;
          // ReSharper disable once LoopCanBeConvertedToQuery
          // ReSharper disable once ForCanBeConvertedToForeach
          for (var j = 0; j < itemPropertyValuesCount; j++)
          {
            var propertyValue = items[i].PropertyValues.ElementAt(j);
            // Copies the scalar fields by hand. The Value payload is mapped separately into
            // localValues and joined back by PropertyValueId.
            var localPropertyValue = new PropertyValue
                                     {
                                       PropertyValueId = propertyValue.PropertyValueId,
                                       ItemId = propertyValue.ItemId,
                                       PropertyId = propertyValue.PropertyId,
                                       ObservationRoundId = propertyValue.ObservationRoundId,
                                       UserId = propertyValue.UserId,
                                       ObservationDateTime = propertyValue.ObservationDateTime,
                                       ETag = propertyValue.ETag
                                     };
            localPropertyValues[++pvIndex] = localPropertyValue;
          }
        }
      }

      IDictionary<string, Value> localValues;
      using (LogUtils.TimedDebugLog(Log, ms => $"created values in {ms} ms"))
        localValues =
          items.SelectMany(x => x.PropertyValues).ToDictionary(x => x.PropertyValueId, x => Mapper.Map<DataTransferObjects.Value, Value>(x.Value));

      using (LogUtils.TimedDebugLog(Log, ms => $"assigned original JSON values in {ms} ms"))
      {
        var localPropertyValuesCount = localPropertyValues.Length;
        for (var i = 0; i < localPropertyValuesCount; i++)
        {
          // Every local property value was built from the same DTOs as the dictionary, so its ID
          // is present as a key.
          var value = localValues[localPropertyValues[i].PropertyValueId];
          var jsonValue = new JsonPropertyValue
                          {
                            UserId = localPropertyValues[i].UserId,
                            ObservationDateTime = localPropertyValues[i].ObservationDateTime,
                            Value = value
                          };

          // Clears IsNew and stores a JSON snapshot of user, observation time and value as
          // OriginalValueJson.
          localPropertyValues[i].IsNew = false;
          localPropertyValues[i].OriginalValueJson = JsonConvert.SerializeObject(jsonValue);
        }
      }

      using (LogUtils.TimedDebugLog(Log,
                                    ms =>
                                      $"initialized extra info values array in {ms} ms (size: {extraInfos.Length})"))
      {
        // Only items with ExtraInfo get a row. With 3 items where only the first and last have
        // ExtraInfo, the size is 2.
        var size = items.Count(x => x.ExtraInfo != null);
        extraInfos = new ItemExtraInfo[size];
      }

      using (LogUtils.TimedDebugLog(Log, ms => $"created extra info values in {ms} ms"))
      {
        // Pre-increment from -1 matches the filtered count above. In the 3-item example, writes go
        // to indices 0 and 1.
        var i = -1;
        foreach (var item in items.Where(x => x.ExtraInfo != null))
        {
          var values =
            item.ExtraInfo.Values.Select(
              value => new ItemExtraInfoValue
                       {
                         Sequence = value.Sequence,
                         Key = value.Key,
                         Value = value.Value
                       }).ToArray();

          // The extra info values are stored as one JSON string per item rather than as separate
          // rows.
          var valuesJsonString = JsonConvert.SerializeObject(values);

          extraInfos[++i] = new ItemExtraInfo
                            {
                              ItemId = item.ItemId,
                              ExtraInfoValuesJsonData = valuesJsonString,
                              ETag = item.ExtraInfo.ETag
                            };
        }
      }

      IEnumerable<ProxyUser> localUsers;
      using (LogUtils.TimedDebugLog(Log, ms => $"created proxy users in {ms} ms"))
        localUsers =
          items.SelectMany(x => x.PropertyValues)
            .Select(x => x.UserId)
            .Distinct()
            .Select(
              userId =>
                new ProxyUser
                {
                  ProxyUserId = userId,
                  UserId = userId
                }).ToArray();


      return new ItemsMappingResult
                          {
                            Items = localItems,
                            ItemPropertyPhotos = localPropertyPhotos,
                            PropertyValues = localPropertyValues,
                            Values = localValues,
                            ExtraInfos = extraInfos,
                            Users = localUsers.ToArray()
                          };
    }

    /// <summary>
    /// The reverse direction, used for a single value. It relies on the Mapper having a map from
    /// the local Value back to the DTO.
    /// </summary>
    public DataTransferObjects.Value ToDto(Value value)
    {
      return Mapper.Map<Value, DataTransferObjects.Value>(value);
    }

    public CodeTableMappingResult FromDto(IEnumerable<DataTransferObjects.CodeTable> codeTables)
    {
      var codeTablesList = codeTables.ToList();
      var localCodeTables =
        codeTablesList.Select(Mapper.Map<DataTransferObjects.CodeTable, CodeTable>);

      var localCodeTableValues =
        codeTablesList
          .SelectMany(x => x.Values)
          .Select(Mapper.Map<DataTransferObjects.CodeTableValue, CodeTableValue>);
      return new CodeTableMappingResult {CodeTables = localCodeTables, CodeTableValues = localCodeTableValues};
    }

    public PhotosMappingsResult FromDto(IEnumerable<DataTransferObjects.Photo> photos)
    {
      // This is the only overload that checks its argument for null.
      if (photos == null) throw new ArgumentNullException(nameof(photos));

      var photosList = photos.ToList();
      var localPhotos = photosList.Select(Mapper.Map<DataTransferObjects.Photo, Photo>);
      var result = new PhotosMappingsResult
                   {
                     Photos = localPhotos.ToArray(),
                     Users =
                       photosList.Select(x => x.UserId)
                         .Distinct()
                         .Select(
                           userId =>
                             new ProxyUser
                             {
                               ProxyUserId = userId,
                               UserId = userId
                             })
                         .ToArray()
                   };

      foreach (var photo in result.Photos)
        photo.FileName = $"{photo.PhotoId}.jpg";

      return result;
    }
  }
}
