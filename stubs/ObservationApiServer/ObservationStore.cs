// A replacement for the servers the app talks to (the Observation API and the log manager),
// written for running the app here. This file holds the data: the seed it starts from, what the
// client posts (kept in memory), and the per-user views that the GETs answer from.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using NORVEVIA.ObservationApi.DataTransferObjects;
using Norvevia.LogManager.DataTransferObjects;

namespace ObservationApiServer
{
    public class ObservationStore
    {
        private const string NoRoundId = "d7b5e0f6-c858-414b-bf24-cb24029f45b1";
        private const string DefaultsItemPrefix = "d97be839-2a57-45b1-9b2c-32a4aea89867-";

        private static readonly Dictionary<string, Type> ValueTypes = new Dictionary<string, Type>
        {
            { "integer", typeof(IntegerValue) },
            { "string", typeof(StringValue) },
            { "decimal", typeof(DecimalValue) },
            { "boolean", typeof(BooleanValue) },
            { "datetime", typeof(DatetimeValue) },
            { "codetablevalue", typeof(CodeTableValueValue) },
        };

        private readonly object _gate = new object();
        private readonly JsonSerializer _serializer;
        private readonly List<string> _apiKeys;
        private readonly ServiceInformation _serviceInformation;
        private readonly List<SeedUser> _users;
        private readonly List<PropertyType> _propertyTypes = new List<PropertyType>();
        private readonly Dictionary<string, CodeTable> _codeTables;
        private readonly Dictionary<string, Property> _properties;
        private readonly Dictionary<string, PropertySet> _propertySets;
        private readonly Dictionary<string, ObservationRound> _rounds;
        private readonly Dictionary<string, Sheet> _sheets;
        private readonly HashSet<string> _finalSheets = new HashSet<string>();
        private readonly Dictionary<string, Item> _items;
        private readonly Dictionary<string, PropertyValue> _values = new Dictionary<string, PropertyValue>();
        private readonly Dictionary<string, SeedPhoto> _photos = new Dictionary<string, SeedPhoto>();
        private readonly List<ItemPropertyPhoto> _links = new List<ItemPropertyPhoto>();
        private readonly List<LogEntry> _logEntries = new List<LogEntry>();

        public static ObservationStore Load(string seedPath)
        {
            var settings = new JsonSerializerSettings { FloatParseHandling = FloatParseHandling.Decimal };
            var seed = JsonConvert.DeserializeObject<SeedFile>(File.ReadAllText(seedPath), settings);
            return new ObservationStore(seed, Path.GetDirectoryName(seedPath));
        }

        public ObservationStore(SeedFile seed, string seedDirectory)
        {
            var problems = new List<string>();
            var config = seed.Config ?? new SeedConfig();
            _apiKeys = config.ApiKeys ?? new List<string>();
            PathPrefix = config.PathPrefix ?? "";
            JsonSettings = new JsonSerializerSettings
            {
                SerializationBinder = new DtoBinder(config.DtoAssemblyName ?? typeof(Value).Assembly.GetName().Name),
                MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
            };
            _serializer = JsonSerializer.Create(JsonSettings);

            _serviceInformation = seed.ServiceInformation ?? new ServiceInformation { Version = "4.0.0" };
            _serviceInformation.SupportedFeatures = _serviceInformation.SupportedFeatures ?? new string[0];
            StampExtraInfo(_serviceInformation.ExtraInfo);
            _serviceInformation.ETag = ETagOf(_serviceInformation);

            _users = seed.Users ?? new List<SeedUser>();
            var users = Index(_users, u => u.UserId, "user", problems);
            Index(_users, u => u.Username?.ToLowerInvariant(), "username", problems);
            foreach (var type in ValueTypes)
            {
                var propertyType = new PropertyType { PropertyTypeId = type.Key, Name = KindOf(type.Key) };
                propertyType.ETag = ETagOf(propertyType);
                _propertyTypes.Add(propertyType);
            }

            _codeTables = Index(seed.CodeTables, t => t.CodeTableId, "code table", problems);
            foreach (var table in _codeTables.Values)
            {
                table.Values = table.Values ?? new Collection<CodeTableValue>();
                foreach (var value in table.Values)
                {
                    value.CodeTableId = table.CodeTableId;
                    value.ETag = ETagOf(value);
                }
                Index(table.Values, v => v.CodeTableValueId, "code table value", problems);
                table.ETag = ETagOf(table);
            }

            var properties = (seed.Properties ?? new List<SeedProperty>()).Select(p => ToProperty(p, problems)).Where(p => p != null);
            _properties = Index(properties, p => p.PropertyId, "property", problems);

            _propertySets = Index(seed.PropertySets, s => s.PropertySetId, "property set", problems);
            foreach (var set in _propertySets.Values)
            {
                set.PropertySetProperties = set.PropertySetProperties ?? new Collection<PropertySetProperty>();
                foreach (var setProperty in set.PropertySetProperties)
                {
                    setProperty.PropertySetId = set.PropertySetId;
                    Require(_properties, setProperty.PropertyId, "property", problems);
                    setProperty.ETag = ETagOf(setProperty);
                }
                set.ETag = ETagOf(set);
            }

            _rounds = Index(seed.ObservationRounds, r => r.ObservationRoundId, "observation round", problems);
            foreach (var round in _rounds.Values)
            {
                round.ETag = ETagOf(round);
            }

            _items = Index(seed.Items, i => i.ItemId, "item", problems);
            foreach (var item in _items.Values)
            {
                StampExtraInfo(item.ExtraInfo);
                if (item.ParentItemId != null)
                {
                    Require(_items, item.ParentItemId, "parent item", problems);
                }
            }

            _sheets = Index(seed.Sheets, s => s.SheetId, "sheet", problems);
            foreach (var sheet in _sheets.Values)
            {
                Require(users, sheet.UserId, "user", problems);
                Require(_propertySets, sheet.PropertySetId, "property set", problems);
                if (sheet.SubitemPropertySetId != null)
                {
                    Require(_propertySets, sheet.SubitemPropertySetId, "property set", problems);
                }
                Require(_rounds, sheet.ObservationRoundId, "observation round", problems);
                sheet.SheetItems = sheet.SheetItems ?? new Collection<SheetItem>();
                foreach (var sheetItem in sheet.SheetItems)
                {
                    sheetItem.SheetId = sheet.SheetId;
                    if (Require(_items, sheetItem.ItemId, "item", problems) && _items[sheetItem.ItemId].ParentItemId != null)
                    {
                        problems.Add("sheet " + sheet.SheetId + " lists subitem " + sheetItem.ItemId);
                    }
                    sheetItem.ETag = ETagOf(sheetItem);
                }
                sheet.ETag = ETagOf(sheet);
            }

            foreach (var seedValue in seed.PropertyValues ?? new List<SeedPropertyValue>())
            {
                var problem = SeedValue(seedValue);
                if (problem != null)
                {
                    problems.Add("property value " + seedValue.PropertyValueId + ": " + problem);
                }
            }

            foreach (var photo in seed.Photos ?? new List<SeedPhoto>())
            {
                photo.Bytes = photo.EncodedBytes != null
                    ? Convert.FromBase64String(photo.EncodedBytes)
                    : File.ReadAllBytes(Path.Combine(seedDirectory, photo.File ?? photo.PhotoId + ".jpg"));
                photo.DateTimeCreated = ToUtc(photo.DateTimeCreated);
                _photos.Add(photo.PhotoId, photo);
                foreach (var link in photo.Links ?? new List<ItemPropertyPhoto>())
                {
                    string round;
                    int code;
                    var problem = CheckTarget(link.ItemId, link.PropertyId, link.ObservationRoundId, null, out round, out code);
                    if (problem != null)
                    {
                        problems.Add("photo " + photo.PhotoId + ": " + problem);
                        continue;
                    }
                    AddLink(link.ItemId, link.PropertyId, round, photo.PhotoId);
                }
            }

            var ids = _rounds.Keys.Concat(_items.Keys).Concat(_sheets.Keys).Concat(_values.Keys).Concat(_photos.Keys);
            foreach (var id in ids.Where(i => i == null || i == NoRoundId || i.StartsWith(DefaultsItemPrefix)))
            {
                problems.Add("missing or reserved id '" + id + "'");
            }
            if (problems.Count > 0)
            {
                throw new InvalidDataException("seed: " + string.Join("; ", problems));
            }
        }

        // Newtonsoft settings for requests and responses: "$type" names the DTO assembly.
        public JsonSerializerSettings JsonSettings { get; }

        public string PathPrefix { get; }

        public string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, JsonSettings);
        }

        public bool IsApiKeyValid(string key)
        {
            return _apiKeys.Count == 0 || (key != null && _apiKeys.Contains(key));
        }

        public SeedUser FindUser(string username, string password)
        {
            lock (_gate)
            {
                return _users.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase)
                    && u.Password == password);
            }
        }

        public User SignIn(string username, string password)
        {
            var seedUser = FindUser(username?.Trim(), password?.Trim());
            if (seedUser == null)
            {
                return null;
            }
            var user = new User { UserId = seedUser.UserId, Username = seedUser.Username };
            user.ETag = ETagOf(user);
            return user;
        }

        public ServiceInformation GetServiceInformation()
        {
            return _serviceInformation;
        }

        // The list GETs (v2/{resource}): what the caller's active sheets need, and all six types.
        public object List(string resource, SeedUser user)
        {
            lock (_gate)
            {
                var sheets = ActiveSheets(user);
                switch (resource)
                {
                    case "propertytypes":
                        return _propertyTypes.ToArray();
                    case "propertysets":
                        return SetIdsOf(sheets).Select(id => _propertySets[id]).ToArray();
                    case "properties":
                        return PropertiesOf(sheets).ToArray();
                    case "codetables":
                        return PropertiesOf(sheets).Select(p => p.Constraints).OfType<CodeTableValueConstraints>()
                            .Select(c => c.CodeTableId).Distinct().Select(id => _codeTables[id]).ToArray();
                    case "observationrounds":
                        return sheets.Select(s => s.ObservationRoundId).Distinct().Select(id => _rounds[id]).ToArray();
                    case "sheets":
                        return sheets.ToArray();
                    case "items":
                        return Items(user);
                    default:
                        return Photos(user);
                }
            }
        }

        private Item[] Items(SeedUser user)
        {
            var result = new List<Item>();
            var values = _values.Values.ToLookup(v => v.ItemId);
            var links = _links.ToLookup(l => l.ItemId);
            foreach (var entry in VisibleItems(user))
            {
                var stored = _items[entry.Key];
                var item = new Item
                {
                    ItemId = stored.ItemId,
                    DisplayValue = stored.DisplayValue,
                    Description = stored.Description,
                    Barcode = stored.Barcode,
                    ParentItemId = stored.ParentItemId,
                    ExtraInfo = stored.ExtraInfo,
                    PropertyValues = values[entry.Key].Where(v => Visible(v.PropertyId, v.ObservationRoundId, entry.Value)).ToList(),
                    PropertyPhotos = links[entry.Key].Where(l => Visible(l.PropertyId, l.ObservationRoundId, entry.Value)).ToList(),
                };
                item.ETag = ETagOf(item);
                result.Add(item);
            }
            return result.ToArray();
        }

        private Photo[] Photos(SeedUser user)
        {
            var visible = VisibleItems(user);
            return _links.Where(l => visible.ContainsKey(l.ItemId) && Visible(l.PropertyId, l.ObservationRoundId, visible[l.ItemId]))
                .Select(l => l.PhotoId).Distinct().Select(id => _photos[id])
                .Select(p =>
                {
                    var photo = new Photo { PhotoId = p.PhotoId, DateTimeCreated = p.DateTimeCreated, UserId = p.UserId };
                    photo.ETag = ETagOf(photo);
                    return photo;
                }).ToArray();
        }

        public byte[] GetPhotoBytes(string photoId)
        {
            lock (_gate)
            {
                SeedPhoto photo;
                return photoId != null && _photos.TryGetValue(photoId, out photo) ? photo.Bytes : null;
            }
        }

        // New subitems keep the client's id (RealId = TempId); a known id is mapped again.
        public object PostItems(SeedUser user, PostItemsRequest request)
        {
            lock (_gate)
            {
                var mappings = new List<PostItemsResponseIdMappingItem>();
                var errors = new List<PostItemsResponseErrorItem>();
                var batch = (request.Values ?? new PostItemsRequestItem[0]).Where(v => v != null).ToList();
                var maxLength = _serviceInformation.AppSettings?.Values?
                    .FirstOrDefault(s => s.Name == AppSettingsConstants.ItemDisplayValueMaxLength)?.Value;
                while (batch.Count > 0)
                {
                    // Parents first: an item waits while its parent is still in the batch.
                    var value = batch.FirstOrDefault(v => !batch.Any(p => p.ItemId == v.ParentItemId)) ?? batch[0];
                    batch.Remove(value);
                    int code;
                    var message = AddItem(value, maxLength, out code);
                    if (message != null)
                    {
                        errors.Add(new PostItemsResponseErrorItem { ItemId = value.ItemId, ErrorCode = code, Message = message });
                        continue;
                    }
                    mappings.Add(new PostItemsResponseIdMappingItem { TempId = value.ItemId, RealId = value.ItemId, ETag = ETagOf(_items[value.ItemId]) });
                }
                return new PostItemsResponse { IdMappings = mappings.ToArray(), Errors = errors.ToArray() };
            }
        }

        // Upserts by id or by (item, property, round); a null Value deletes. Last writer wins.
        public object PostPropertyValues(SeedUser user, PostPropertyValuesRequest request)
        {
            lock (_gate)
            {
                var mappings = new List<PostPropertyValuesResponseIdMappingItem>();
                var errors = new List<PostPropertyValuesResponseErrorItem>();
                foreach (var value in (request.Values ?? new PostPropertyValuesRequestItem[0]).Where(v => v != null))
                {
                    string round;
                    int code;
                    var id = value.PropertyValueId;
                    if (string.IsNullOrEmpty(id))
                    {
                        errors.Add(new PostPropertyValuesResponseErrorItem { ErrorCode = ErrorCodes.ValidationError, Message = "PropertyValueId is required" });
                        continue;
                    }
                    var message = CheckTarget(value.ItemId, value.PropertyId, value.ObservationRoundId, value.Value, out round, out code);
                    if (value.Value == null)
                    {
                        // A delete is always confirmed, found or not.
                        if (!_values.Remove(id) && message == null)
                        {
                            RemoveByKey(value.ItemId, value.PropertyId, round);
                        }
                        mappings.Add(new PostPropertyValuesResponseIdMappingItem { TempId = id, RealId = null });
                        continue;
                    }
                    if (message != null)
                    {
                        errors.Add(new PostPropertyValuesResponseErrorItem { PropertyValueId = id, ErrorCode = code, Message = message });
                        continue;
                    }
                    var stored = StoreValue(id, value.ItemId, value.PropertyId, round, value.UserId ?? user.UserId,
                        ToUtc(value.ObservationDateTime), value.Value, Guid.NewGuid().ToString("N"));
                    mappings.Add(new PostPropertyValuesResponseIdMappingItem { TempId = id, RealId = id, ETag = stored.ETag });
                }
                return new PostPropertyValuesResponse { IdMappings = mappings.ToArray(), Errors = errors.ToArray() };
            }
        }

        // Stores a new photo (a new id on every call, retries included) and links it.
        public object PostItemPropertyPhotos(SeedUser user, PostItemPropertyPhotosRequest request)
        {
            lock (_gate)
            {
                string round;
                int code;
                var message = CheckTarget(request.ItemId, request.PropertyId, request.ObservationRoundId, null, out round, out code);
                var bytes = new byte[(request.EncodedBytes ?? "").Length];
                var length = 0;
                if (message == null && (!Convert.TryFromBase64String(request.EncodedBytes ?? "", bytes, out length) || length == 0))
                {
                    message = "EncodedBytes is not base64 image data";
                    code = ErrorCodes.ValidationError;
                }
                var response = new PostItemPropertyPhotosResponse { FileName = request.FileName };
                if (message != null)
                {
                    response.Errors = new[] { new PostItemPropertyPhotoResponseErrorItem { ErrorCode = code, Message = message } };
                    return response;
                }
                var photo = new SeedPhoto
                {
                    PhotoId = Guid.NewGuid().ToString(),
                    UserId = request.UserId ?? user.UserId,
                    DateTimeCreated = ToUtc(request.DateTimeCreated),
                    FileName = request.FileName,
                    Bytes = bytes.Take(length).ToArray(),
                };
                _photos.Add(photo.PhotoId, photo);
                AddLink(request.ItemId, request.PropertyId, round, photo.PhotoId);
                response.PhotoId = photo.PhotoId;
                return response;
            }
        }

        // Marks the caller's sheet final and returns it (again, when already final); null when
        // the sheet is unknown or someone else's.
        public Sheet MarkSheetFinal(SeedUser user, string sheetId)
        {
            lock (_gate)
            {
                Sheet sheet;
                if (sheetId == null || !_sheets.TryGetValue(sheetId, out sheet) || sheet.UserId != user.UserId)
                {
                    return null;
                }
                _finalSheets.Add(sheetId);
                return sheet;
            }
        }

        public void AddLogEntries(IEnumerable<LogEntry> entries)
        {
            lock (_gate)
            {
                foreach (var entry in entries.Where(e => e != null))
                {
                    _logEntries.RemoveAll(e => entry.LogEntryId != null && e.LogEntryId == entry.LogEntryId);
                    _logEntries.Add(entry);
                }
            }
        }

        public LogEntry[] GetLogEntries()
        {
            lock (_gate)
            {
                return _logEntries.ToArray();
            }
        }

        private List<Sheet> ActiveSheets(SeedUser user)
        {
            return _sheets.Values.Where(s => s.UserId == user.UserId && !_finalSheets.Contains(s.SheetId)).ToList();
        }

        private static IEnumerable<string> SetIdsOf(IEnumerable<Sheet> sheets)
        {
            return sheets.SelectMany(SetIds).Distinct();
        }

        private IEnumerable<Property> PropertiesOf(IEnumerable<Sheet> sheets)
        {
            return SetIdsOf(sheets).SelectMany(id => _propertySets[id].PropertySetProperties)
                .Select(p => p.PropertyId).Distinct().Select(id => _properties[id]);
        }

        // The top-level items of the caller's active sheets and all their subitems, parents
        // first, each with the sheets it is seen through.
        private Dictionary<string, List<Sheet>> VisibleItems(SeedUser user)
        {
            var result = new Dictionary<string, List<Sheet>>();
            var children = _items.Values.Where(i => i.ParentItemId != null).ToLookup(i => i.ParentItemId, i => i.ItemId);
            foreach (var sheet in ActiveSheets(user))
            {
                var queue = new Queue<string>(sheet.SheetItems.OrderBy(i => i.Sequence).Select(i => i.ItemId));
                var seen = new HashSet<string>();
                while (queue.Count > 0)
                {
                    var id = queue.Dequeue();
                    if (!seen.Add(id))
                    {
                        continue;
                    }
                    if (!result.ContainsKey(id))
                    {
                        result[id] = new List<Sheet>();
                    }
                    result[id].Add(sheet);
                    foreach (var child in children[id])
                    {
                        queue.Enqueue(child);
                    }
                }
            }
            return result;
        }

        // A value or photo link shows through a sheet whose property sets hold the property, in
        // the sheet's round (or with no round, for a single-value property).
        private bool Visible(string propertyId, string roundId, List<Sheet> sheets)
        {
            var single = _properties[propertyId].IsSingleValueProperty;
            return sheets.Any(s => SetIds(s).Any(set => _propertySets[set].PropertySetProperties.Any(p => p.PropertyId == propertyId))
                && (single ? roundId == null : roundId == s.ObservationRoundId));
        }

        private static IEnumerable<string> SetIds(Sheet sheet)
        {
            return new[] { sheet.PropertySetId, sheet.SubitemPropertySetId }.Where(id => id != null);
        }

        // Checks an item, property, round and value against what the store holds; gives the
        // round to store (null for single-value properties) or an error message and code.
        private string CheckTarget(string itemId, string propertyId, string roundId, Value value, out string round, out int code)
        {
            round = roundId == NoRoundId ? null : roundId;
            code = ErrorCodes.NotFound;
            Property property;
            if (itemId == null || !_items.ContainsKey(itemId))
            {
                return "item '" + itemId + "' not found";
            }
            if (propertyId == null || !_properties.TryGetValue(propertyId, out property))
            {
                return "property '" + propertyId + "' not found";
            }
            code = ErrorCodes.ValidationError;
            if (property.IsSingleValueProperty)
            {
                round = null;
            }
            else if (round == null || !_rounds.ContainsKey(round))
            {
                return "observation round '" + round + "' does not fit property '" + propertyId + "'";
            }
            if (value != null && value.GetType() != ValueTypes[property.PropertyTypeId])
            {
                return value.GetType().Name + " does not fit property type '" + property.PropertyTypeId + "'";
            }
            var codeValue = value as CodeTableValueValue;
            if (codeValue != null && !_codeTables[((CodeTableValueConstraints)property.Constraints).CodeTableId].Values
                .Any(v => v.CodeTableValueId == codeValue.CodeTableValueId))
            {
                return "code table value '" + codeValue.CodeTableValueId + "' not in the property's code table";
            }
            code = ErrorCodes.NoError;
            return null;
        }

        private string AddItem(PostItemsRequestItem value, string maxLength, out int code)
        {
            code = ErrorCodes.ValidationError;
            if (string.IsNullOrEmpty(value.ItemId) || value.ItemId.StartsWith(DefaultsItemPrefix))
            {
                return "ItemId is missing or reserved";
            }
            if (_items.ContainsKey(value.ItemId))
            {
                return null;
            }
            if (value.ParentItemId == null)
            {
                return "only subitems (with a ParentItemId) can be added";
            }
            if (!_items.ContainsKey(value.ParentItemId))
            {
                code = ErrorCodes.NotFound;
                return "parent item '" + value.ParentItemId + "' not found";
            }
            int max;
            if (string.IsNullOrEmpty(value.DisplayValue)
                || (int.TryParse(maxLength, out max) && value.DisplayValue.Length > max))
            {
                return "DisplayValue is empty or longer than " + maxLength;
            }
            var item = new Item
            {
                ItemId = value.ItemId,
                DisplayValue = value.DisplayValue,
                Description = value.Description,
                Barcode = value.Barcode,
                ParentItemId = value.ParentItemId,
            };
            _items.Add(item.ItemId, item);
            return null;
        }

        private PropertyValue StoreValue(string id, string itemId, string propertyId, string round, string userId,
            DateTime observed, Value value, string etag)
        {
            _values.Remove(id);
            RemoveByKey(itemId, propertyId, round);
            value.PropertyValueId = id;
            var stored = new PropertyValue
            {
                PropertyValueId = id,
                ItemId = itemId,
                PropertyId = propertyId,
                ObservationDateTime = observed,
                UserId = userId,
                ObservationRoundId = round,
                Value = value,
            };
            stored.ETag = etag ?? ETagOf(stored);
            _values[id] = stored;
            return stored;
        }

        private void RemoveByKey(string itemId, string propertyId, string round)
        {
            foreach (var old in _values.Values.Where(v => v.ItemId == itemId && v.PropertyId == propertyId && v.ObservationRoundId == round).ToList())
            {
                _values.Remove(old.PropertyValueId);
            }
        }

        private void AddLink(string itemId, string propertyId, string round, string photoId)
        {
            var link = new ItemPropertyPhoto { ItemId = itemId, PropertyId = propertyId, ObservationRoundId = round, PhotoId = photoId };
            link.ETag = ETagOf(link);
            _links.Add(link);
        }

        private string SeedValue(SeedPropertyValue seed)
        {
            Property property;
            if (seed.PropertyId == null || !_properties.TryGetValue(seed.PropertyId, out property) || seed.Value == null)
            {
                return "unknown property or no value";
            }
            if (_values.ContainsKey(seed.PropertyValueId ?? ""))
            {
                return "duplicate id";
            }
            // Each Value class has one field of its own (Integer, String, ..., CodeTableValueId).
            var type = ValueTypes[property.PropertyTypeId];
            var value = (Value)Activator.CreateInstance(type);
            var field = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)[0];
            try
            {
                field.SetValue(value, seed.Value.ToObject(field.PropertyType));
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is JsonException)
            {
                return "value '" + seed.Value + "' does not fit " + property.PropertyTypeId;
            }
            string round;
            int code;
            var problem = CheckTarget(seed.ItemId, seed.PropertyId, seed.ObservationRoundId, value, out round, out code);
            if (problem != null)
            {
                return problem;
            }
            if (_values.Values.Any(v => v.ItemId == seed.ItemId && v.PropertyId == seed.PropertyId && v.ObservationRoundId == round))
            {
                return "a value for this item, property and round exists already";
            }
            StoreValue(seed.PropertyValueId, seed.ItemId, seed.PropertyId, round, seed.UserId, ToUtc(seed.ObservationDateTime), value, null);
            return null;
        }

        private Property ToProperty(SeedProperty seed, List<string> problems)
        {
            if (seed.PropertyId == null || seed.PropertyTypeId == null || !ValueTypes.ContainsKey(seed.PropertyTypeId))
            {
                problems.Add("property " + seed.PropertyId + " has no id or an unknown type '" + seed.PropertyTypeId + "'");
                return null;
            }
            // Datetime and code-table properties always get constraints; boolean ones never do.
            var type = seed.PropertyTypeId;
            PropertyConstraints result = null;
            if (type != "boolean" && (seed.Constraints != null || type == "datetime" || type == "codetablevalue"))
            {
                var className = typeof(Value).Namespace + "." + KindOf(type) + "Constraints";
                result = (PropertyConstraints)(seed.Constraints ?? new JObject()).ToObject(typeof(Value).Assembly.GetType(className));
            }
            var codeTable = result as CodeTableValueConstraints;
            if (codeTable != null && (codeTable.CodeTableId == null || !_codeTables.ContainsKey(codeTable.CodeTableId)))
            {
                problems.Add("property " + seed.PropertyId + " needs a known CodeTableId");
                return null;
            }
            if (result != null)
            {
                result.PropertyId = seed.PropertyId;
            }
            var property = new Property
            {
                PropertyId = seed.PropertyId,
                Name = seed.Name ?? seed.PropertyId,
                PropertyTypeId = seed.PropertyTypeId,
                Constraints = result,
                IsSingleValueProperty = seed.IsSingleValueProperty,
            };
            property.ETag = ETagOf(property);
            return property;
        }

        // "integer" gives Integer, "codetablevalue" CodeTableValue: the DTO class names' stem.
        private static string KindOf(string propertyTypeId)
        {
            var name = ValueTypes[propertyTypeId].Name;
            return name.Substring(0, name.Length - "Value".Length);
        }

        private void StampExtraInfo(ExtraInfo extraInfo)
        {
            if (extraInfo != null)
            {
                extraInfo.Values = extraInfo.Values ?? new ExtraInfoValue[0];
                extraInfo.ETag = ETagOf(extraInfo);
            }
        }

        private static DateTime ToUtc(DateTime value)
        {
            // The client sends times without a designator; they are UTC.
            return value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }

        // A content hash: the first 16 hex digits of SHA-256 over the JSON without its ETag, so
        // it is never null and changes exactly when the content does.
        private string ETagOf(object dto)
        {
            var json = JObject.FromObject(dto, _serializer);
            json.Remove("ETag");
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(json.ToString(Formatting.None)));
            return Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
        }

        private static Dictionary<string, T> Index<T>(IEnumerable<T> list, Func<T, string> key, string what, List<string> problems)
        {
            var index = new Dictionary<string, T>();
            foreach (var entry in list ?? Enumerable.Empty<T>())
            {
                var id = key(entry);
                if (id == null || index.ContainsKey(id))
                {
                    problems.Add("missing or duplicate " + what + " id '" + id + "'");
                    continue;
                }
                index.Add(id, entry);
            }
            return index;
        }

        private static bool Require<T>(Dictionary<string, T> index, string id, string what, List<string> problems)
        {
            if (id != null && index.ContainsKey(id))
            {
                return true;
            }
            problems.Add("unknown " + what + " '" + id + "'");
            return false;
        }

        // Writes "$type" as "Namespace.Class, configured assembly"; reads it by the class's
        // simple name, from the DTO assembly only.
        private class DtoBinder : ISerializationBinder
        {
            private readonly string _assemblyName;

            public DtoBinder(string assemblyName)
            {
                _assemblyName = assemblyName;
            }

            public Type BindToType(string assemblyName, string typeName)
            {
                var simpleName = typeName.Substring(typeName.LastIndexOf('.') + 1);
                var type = typeof(Value).Assembly.GetTypes().FirstOrDefault(t => t.Name == simpleName && !t.IsAbstract);
                if (type == null)
                {
                    throw new JsonSerializationException("unknown $type '" + typeName + "'");
                }
                return type;
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = serializedType.Assembly == typeof(Value).Assembly ? _assemblyName : serializedType.Assembly.GetName().Name;
                typeName = serializedType.FullName;
            }
        }
    }

    public class SeedFile
    {
        public SeedConfig Config { get; set; }
        public ServiceInformation ServiceInformation { get; set; }
        public List<SeedUser> Users { get; set; }
        public List<CodeTable> CodeTables { get; set; }
        public List<SeedProperty> Properties { get; set; }
        public List<PropertySet> PropertySets { get; set; }
        public List<ObservationRound> ObservationRounds { get; set; }
        public List<Item> Items { get; set; }
        public List<Sheet> Sheets { get; set; }
        public List<SeedPropertyValue> PropertyValues { get; set; }
        public List<SeedPhoto> Photos { get; set; }
    }

    public class SeedConfig
    {
        // Accepted X-Api-Key values; empty means no check.
        public List<string> ApiKeys { get; set; }
        public string DtoAssemblyName { get; set; }
        public string PathPrefix { get; set; }
    }

    public class SeedUser
    {
        public string UserId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class SeedProperty
    {
        public string PropertyId { get; set; }
        public string Name { get; set; }
        public string PropertyTypeId { get; set; }
        public bool IsSingleValueProperty { get; set; }
        // The constraint fields without "$type"; the class follows from PropertyTypeId.
        public JObject Constraints { get; set; }
    }

    public class SeedPropertyValue
    {
        public string PropertyValueId { get; set; }
        public string ItemId { get; set; }
        public string PropertyId { get; set; }
        public string ObservationRoundId { get; set; }
        public string UserId { get; set; }
        public DateTime ObservationDateTime { get; set; }
        // A bare scalar, typed by the property (a CodeTableValueId for code-table properties).
        public JToken Value { get; set; }
    }

    public class SeedPhoto
    {
        public string PhotoId { get; set; }
        public string UserId { get; set; }
        public DateTime DateTimeCreated { get; set; }
        public string FileName { get; set; }
        // The JPEG as base64, or else File: a path relative to the seed file.
        public string EncodedBytes { get; set; }
        public string File { get; set; }
        public List<ItemPropertyPhoto> Links { get; set; }
        [JsonIgnore]
        public byte[] Bytes { get; set; }
    }
}
