/*
 * Holds the in-memory state of one observation sheet and writes edits back through short-lived
 * database contexts. That state is the sheet's properties, refinement settings, items and sheet
 * items, the list rows built from them, and per-item caches of property values and photos.
 * InitializeForSheetId must run first: it loads the sheet, its properties, the saved refinement
 * settings and the user's default values. InitializeItemsForSheet then loads items and sheet
 * items, pairs them by position into list rows, and builds the sorted, refined list. _items,
 * _sheetItems and _listViewSheetItems are index-aligned, so subitem create, update and delete edit
 * all three at the same index before rebuilding the refined list. Property values are loaded
 * lazily per item or per visible range, edited as TempPropertyValue objects, and persisted by
 * state after read-only and validation checks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Validators;

namespace NORVEVIA.ObservationApi.Client.Core
{
	public class ObservationSheetItemsLoader
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
		private readonly ObservationApiContextHolder _contextHolder;
		/// <summary>
		/// Set by LoadInitialSheetData; most members read Sheet.SheetId or Sheet.ObservationRoundId
		/// and so need InitializeForSheetId to have run.
		/// </summary>
		private Sheet _sheet;
		/// <summary>
		/// Index-aligned with _items and _listViewSheetItems: position i in each list describes the
		/// same item, which the subitem insert, update and delete code relies on.
		/// </summary>
		private List<SheetItem> _sheetItems = new List<SheetItem>();
		private List<Item> _items = new List<Item>();
		private SheetPropertyView[] _properties = new SheetPropertyView[0];
		private ListViewSheetItem _selectedListViewSheetItem;
		private ListViewPropertyItem[] _listViewPropertyItems;
		/// <summary>
		/// Rows pairing _sheetItems[i] with _items[i], kept in load order; set to null when a sheet
		/// is loaded, so the ListViewSheetItems getter hands out a new empty list until
		/// InitializeListViewSheetItems runs.
		/// </summary>
		private List<ListViewSheetItem> _listViewSheetItems = new List<ListViewSheetItem>();
		/// <summary>
		/// Readonly and cleared and refilled in place, so a reference obtained through
		/// RefinedListViewSheetItems stays the live refined list across rebuilds.
		/// </summary>
		private readonly List<ListViewSheetItem> _refinedListViewSheetItems = new List<ListViewSheetItem>();
		/// <summary>
		/// Row for the per-user defaults container item; it is not in the sheet's item lists and is
		/// matched by id in selection and local-change handling.
		/// </summary>
		private ListViewSheetItem _defaultPropertyValuesContainerItem;
		private Dictionary<string, string> _codeTableValueIdDisplayNameMap;
		/// <summary>
		/// Keyed by item id, including the defaults container id; the values map property id to the
		/// editable value. Concurrent because the background range load in
		/// LoadPropertyValuesAndPhotosForItems writes to it.
		/// </summary>
		private readonly ConcurrentDictionary<string, IDictionary<string, TempPropertyValue>> _itemPropertyValueCache = new ConcurrentDictionary<string, IDictionary<string, TempPropertyValue>>();
		/// <summary>
		/// Item id to property id to photo list; typed as IDictionary, so ClearCache adds through
		/// the interface method.
		/// </summary>
		private readonly IDictionary<string, IDictionary<string, List<Photo>>> _itemPropertyPhotosCache = new ConcurrentDictionary<string, IDictionary<string, List<Photo>>>();
		private SheetPropertyView[] _refinableItemProperties;
		private SheetPropertyView[] _refinableSubitemProperties;
		/// <summary>
		/// 0 when idle and 1 while a background range load runs; changed only through Interlocked
		/// so two range loads cannot start together.
		/// </summary>
		private int _isLoadingItemRange;
		/// <summary>
		/// Live settings; the ItemRefinement and sort option properties below read and write
		/// straight into this object, so they need a loaded sheet.
		/// </summary>
		private SheetRefinementSettings _sheetRefinementSettings;
		/// <summary>
		/// Snapshot taken by PrepareOpenRefineDialog, used by the change checks and by
		/// RestoreSheetRefinementSettings.
		/// </summary>
		private SheetRefinementSettings _previousSheetRefinementSettings;
		private string _userId;
		/// <summary>
		/// When true, RefinedProperties returns the overview columns and IsRefinementActive ignores
		/// the item and subitem column settings.
		/// </summary>
		public bool IsOverview { get; set; }

		public ObservationSheetItemsLoader(string contextId)
		{
			IsOverview = false;
			// The holder supplies the ObservationApiContext that gives database contexts,
			// settings, file system and translator through the Context property.
			_contextHolder = new ObservationApiContextHolder(contextId);
		}

		public List<SheetItem> SheetItems
		{
			get { return _sheetItems; }
		}

		public ItemRefinement ItemRefinement
		{
			get { return _sheetRefinementSettings.ItemRefinement; }
			set { _sheetRefinementSettings.ItemRefinement = value; }
		}

		public SheetRefinementItemSortOptions ItemSortOptions
		{
			get { return _sheetRefinementSettings.ItemSortOptions; }
			set { _sheetRefinementSettings.ItemSortOptions = value; }
		}

		public SheetRefinementSubitemSortOptions SubitemSortOptions
		{
			get { return _sheetRefinementSettings.SubitemSortOptions; }
			set { _sheetRefinementSettings.SubitemSortOptions = value; }
		}

		public SheetRefinementSortOptions SortOptions
		{
			// The sort options that apply now: subitem options under Subitems refinement, item
			// options under Items or Both.
			get { return ItemRefinement == ItemRefinement.Subitems ? SubitemSortOptions : ItemSortOptions; }
		}

		public List<Item> Items
		{
			get { return _items; }
		}

		public Sheet Sheet
		{
			get { return _sheet; }
		}

		public string SelectedItemId
		{
			// Null when nothing is selected; otherwise the id of the selected row, which may be
			// the defaults container.
			get { return SelectedListViewSheetItem == null ? null : _selectedListViewSheetItem.Item.ItemId; }
		}

		public ListViewSheetItem SelectedListViewSheetItem
		{
			get { return _selectedListViewSheetItem; }
			set { _selectedListViewSheetItem = value; }
		}

		public ListViewPropertyItem[] ListViewPropertyItems
		{
			get { return _listViewPropertyItems; }
			set { _listViewPropertyItems = value; }
		}

		public SheetPropertyView[] RefinableItemProperties
		{
			get { return _refinableItemProperties; }
		}

		public SheetPropertyView[] RefinableSubitemProperties
		{
			get { return _refinableSubitemProperties; }
		}

		public Dictionary<string, string> CodeTableValueIdDisplayNameMap
		{
			get { return _codeTableValueIdDisplayNameMap; }
		}

		public List<ListViewSheetItem> ListViewSheetItems
		{
			// The null fallback is a new list on each call, so adding to it does not change the
			// loader.
			get { return _listViewSheetItems ?? new List<ListViewSheetItem>(); }
		}

		public List<ListViewSheetItem> RefinedListViewSheetItems
		{
			get { return _refinedListViewSheetItems ?? new List<ListViewSheetItem>(); }
		}

		public IDictionary<string, TempPropertyValue> DefaultPropertyValues
		{
			// Requires both _userId and the defaults entry in the value cache, which
			// InitializeForSheetId provides through LoadInitialSheetData followed by
			// LoadDefaultPropertyValues.
			get
			{
				if (string.IsNullOrEmpty(_userId))
				{
					throw new ApplicationException("Cannot access default values before _userId is set");
				}

				IDictionary<string, TempPropertyValue> defaults;
				var defaultsContainerId = DbConstants.GetDefaultsContainerId(_userId);
				if (_itemPropertyValueCache.TryGetValue(defaultsContainerId, out defaults))
				{
					return defaults;
				}

				throw new ApplicationException("Default propertyValues have not been loaded!");
			}
		}

		public SheetPropertyView[] Properties
		{
			get { return _properties; }
		}

		public SheetPropertyView[] RefinedProperties
		{
			get
			{
				// Overview mode wins; otherwise a selected subitem gets the subitem columns, and a
				// selected parent or no selection gets the item columns.
				if (IsOverview)
				{
					return RefinedOverviewProperties;
				}

				if (SelectedListViewSheetItem != null && !SelectedListViewSheetItem.Item.IsParentItem)
				{
					return RefinedSubitemProperties;
				}

				return RefinedItemProperties;
			}
		}

		public SheetPropertyView[] RefinedItemProperties
		{
			get { return RefinableItemProperties.Where(x => x.IsVisibleForItemRefinement).ToArray(); }
		}

		public SheetPropertyView[] RefinedSubitemProperties
		{
			get { return RefinableSubitemProperties.Where(x => x.IsVisibleForSubitemRefinement).ToArray(); }
		}

		public SheetPropertyView[] RefinedOverviewProperties
		{
			get { return Properties.Where(x => x.IsVisibleForOverviewRefinement).ToArray(); }
		}

		public bool IsRefinementActive
		{
			get
			{
				// Builds the defaults, then copies over every part of the live settings that the
				// current mode does not use, so only relevant differences count. For example,
				// under Items refinement the subitem sort options are copied and cannot make the
				// result true.
				var originalSettings = CreateDefaultSheetRefinementSettings();
				if (_sheetRefinementSettings.ItemRefinement == ItemRefinement.Both || _sheetRefinementSettings.ItemRefinement == ItemRefinement.Items)
				{
					originalSettings.SubitemSortOptions = _sheetRefinementSettings.SubitemSortOptions;
				}

				if (_sheetRefinementSettings.ItemRefinement == ItemRefinement.Subitems)
				{
					originalSettings.ItemSortOptions = _sheetRefinementSettings.ItemSortOptions;
				}

				if (IsOverview)
				{
					//must ignore settings because they will be restored after an effective observation round refinement
					originalSettings.VisibleItemPropertyIds = _sheetRefinementSettings.VisibleItemPropertyIds;
					originalSettings.VisibleSubitemPropertyIds = _sheetRefinementSettings.VisibleSubitemPropertyIds;
				}
				else
				{
					//must ignore settings because they will be restored after an effective observation round refinement
					originalSettings.VisibleOverviewPropertyIds = _sheetRefinementSettings.VisibleOverviewPropertyIds;
				}

				// object.Equals, so whether any difference is found depends on how
				// SheetRefinementSettings defines equality.
				return !Equals(_sheetRefinementSettings, originalSettings);
			}
		}

		private void LoadInitialSheetData(DbContext ctx, string sheetId, string userId)
		{
			// Loads everything except the items; the order matters because the default settings
			// built in LoadSheetRefinementSettings read the refinable property arrays assigned
			// just before.
			if (string.IsNullOrEmpty(sheetId))
			{
				throw new ArgumentException("sheet id is required");
			}

			_sheet = ctx.Find<Sheet>(x => x.SheetId == sheetId);
			if (_sheet == null)
			{
				throw new ApplicationException(string.Format("no sheet found with sheet id '{0}'", sheetId));
			}

			_properties = ctx.GetPropertiesForSheet(sheetId).ToArray();
			// Item and subitem columns are separate subsets of the sheet's properties, each
			// ordered by its own sequence; a sheet with no item property is rejected.
			_refinableItemProperties = _properties.Where(x => x.IsItemProperty).OrderBy(x => x.ItemSequence).ToArray();
			_refinableSubitemProperties = _properties.Where(x => x.IsSubitemProperty).OrderBy(x => x.SubitemSequence).ToArray();
			if (!_refinableItemProperties.Any())
			{
				throw new ApplicationException(string.Format("no properties specified for sheet '{0}' (id: '{1}')", _sheet.DisplayName, sheetId));
			}

			_sheetRefinementSettings = LoadSheetRefinementSettings(ctx, sheetId);
			ApplySheetRefinementSettings();
			LoadCodeTableValueDisplayNames();
			// Switching sheets drops every cached value, photo list and list row from the previous
			// sheet; _userId is only assigned after this point, so the defaults are missing until
			// LoadDefaultPropertyValues runs.
			_itemPropertyValueCache.Clear();
			_itemPropertyPhotosCache.Clear();
			_listViewSheetItems = null;
			_refinedListViewSheetItems.Clear();
			_userId = userId;

			// The defaults container becomes a row of its own so it can be selected and edited
			// like an item; its SheetItem exists only in memory.
			var defaultPropertyValueContainerItem = ctx.GetDefaultPropertyValueContainerItem(userId);
			var sheetItem = new SheetItem { SheetId = Sheet.SheetId, ItemId = defaultPropertyValueContainerItem.ItemId };
			_defaultPropertyValuesContainerItem = new ListViewSheetItem(Sheet, sheetItem, defaultPropertyValueContainerItem);
		}

		private void ApplySheetRefinementSettings()
		{
			// Copies the stored visible-id lists onto each property's per-mode visibility; a
			// property whose id is in no list becomes hidden in all three modes.
			foreach (var property in _properties)
			{
				property.IsVisibleFor[PropertiesViewMode.Items] = _sheetRefinementSettings.VisibleItemPropertyIds.Contains(property.PropertyId);
				property.IsVisibleFor[PropertiesViewMode.Subitems] = _sheetRefinementSettings.VisibleSubitemPropertyIds.Contains(property.PropertyId);
				property.IsVisibleFor[PropertiesViewMode.Overview] = _sheetRefinementSettings.VisibleOverviewPropertyIds.Contains(property.PropertyId);
			}
		}

		private SheetRefinementSettings LoadSheetRefinementSettings(DbContext ctx, string sheetId)
		{
			// A missing or empty stored string falls back to defaults, which show every column.
			var sheetRefinementSettingsSerialized = ctx.GetSheetRefinementSettings(sheetId);
			return !string.IsNullOrEmpty(sheetRefinementSettingsSerialized) ? JsonConverter.Deserialize<SheetRefinementSettings>(sheetRefinementSettingsSerialized) : CreateDefaultSheetRefinementSettings();
		}

		private SheetRefinementSettings CreateDefaultSheetRefinementSettings()
		{
			// Defaults: every item, subitem and overview property visible (visibility is ignored
			// when collecting ids), both items and subitems listed, and default sort order with no
			// sort property.
			return new SheetRefinementSettings
			{
				VisibleItemPropertyIds = GetCurrentVisibleItemPropertyIds(true),
				VisibleSubitemPropertyIds = GetCurrentVisibleSubitemPropertyIds(true),
				VisibleOverviewPropertyIds = GetCurrentVisibleOverviewPropertyIds(true),
				ItemRefinement = ItemRefinement.Both,
				ItemSortOptions = CreateDefaultItemSortOptions(),
				SubitemSortOptions = CreateDefaultSubitemSortOptions()
			};
		}

		private SheetRefinementItemSortOptions CreateDefaultItemSortOptions()
		{
			return new SheetRefinementItemSortOptions
			{
				SortOrder = SortOrder.Default,
				SortPropertyId = null,
				SubitemSortOrder = SubitemSortOrder.Default
			};
		}

		private SheetRefinementSubitemSortOptions CreateDefaultSubitemSortOptions()
		{
			return new SheetRefinementSubitemSortOptions
			{
				SortOrder = SortOrder.Default,
				SortPropertyId = null
			};
		}

		public void SaveSheetRefinementSettings()
		{
			using (var ctx = Context.DbContextFactory.Create())
			{
				// The visible-id lists are refreshed from the properties' current visibility
				// before serialising, so the stored JSON matches what the user currently sees.
				_sheetRefinementSettings.VisibleItemPropertyIds = GetCurrentVisibleItemPropertyIds(false);
				_sheetRefinementSettings.VisibleSubitemPropertyIds = GetCurrentVisibleSubitemPropertyIds(false);
				_sheetRefinementSettings.VisibleOverviewPropertyIds = GetCurrentVisibleOverviewPropertyIds(false);
				ctx.UpdateSheetRefinementSettings(Sheet.SheetId, JsonConverter.Serialize(_sheetRefinementSettings));
			}
		}

		public bool TryGetItemPropertyValues(string itemId, out IDictionary<string, TempPropertyValue> map)
		{
			return _itemPropertyValueCache.TryGetValue(itemId, out map);
		}

		private void LoadCodeTableValueDisplayNames()
		{
			_codeTableValueIdDisplayNameMap = new Dictionary<string, string>();

			// One query per distinct code table used by a code-table property, merged into a
			// single value-id to display-name map; Add throws on a repeated key, so value ids must
			// be unique across those tables.
			var codeTableValues = Properties
				.Where(p => p.PropertyTypeId == PropertyTypeConstants.Codetablevalue)
				.Select(p =>
				{
					// A code-table property without CodeTableValueConstraints aborts the whole
					// sheet load.
					var codeTableValueConstraints = p.Constraints as CodeTableValueConstraints;
					if (codeTableValueConstraints == null)
					{
						throw new ApplicationException("Codetablevalue property without constaint");
					}

					return codeTableValueConstraints.CodeTableId;
				})
				.Distinct()
				.ToArray()
				.Select(GetCodeTableValues).SelectMany(codetablevalues => codetablevalues);
			foreach (var codeTableValue in codeTableValues)
			{
				_codeTableValueIdDisplayNameMap.Add(codeTableValue.CodeTableValueId, codeTableValue.DisplayValue);
			}
		}

		public CodeTableValue[] GetCodeTableValues(string codeTableId)
		{
			using (var ctx = Context.DbContextFactory.Create())
			{
				// Ordered by Sequence, then DisplayValue for equal sequences.
				return ctx.GetItems<CodeTableValue>(x => x.CodeTableId == codeTableId)
					.OrderBy(x => x.Sequence)
					.ThenBy(x => x.DisplayValue)
					.ToArray();
			}
		}

		/// <summary>
		/// Used to refuse a refinement that would show nothing; an unknown option counts as zero
		/// items.
		/// </summary>
		private int GetSheetItemCountWithRefinement(ItemRefinement refinementOption)
		{
			switch (refinementOption)
			{
				case ItemRefinement.Both:
					return _sheetItems.Count;
				case ItemRefinement.Items:
					return _sheetItems.Count(si => !si.IsSubitem);
				case ItemRefinement.Subitems:
					return _sheetItems.Count(si => si.IsSubitem);
				default:
					return 0;
			}
		}

		/// <summary>
		/// Items keeps parent items, Subitems keeps non-parent items, Both keeps all; unknown
		/// options fall through to false.
		/// </summary>
		private bool IsAllowedToAddItemWithRefinementOption(Item item, ItemRefinement refinementOption)
		{
			switch (refinementOption)
			{
				case ItemRefinement.Both:
					return true;
				case ItemRefinement.Items:
					if (item.IsParentItem)
					{
						return true;
					}

					break;
				case ItemRefinement.Subitems:
					if (!item.IsParentItem)
					{
						return true;
					}

					break;
			}

			return false;
		}

		private void LoadItemsImpl(DbContext ctx, string sheetId)
		{
			try
			{
				// The timing message reads _items.Count when the scope ends, so it reports the
				// count just loaded.
				using (LogUtils.TimedDebugLog(Log, ms => string.Format("Finished loading items in {0} ms. (count: {1})", ms, _items.Count)))
				{
					_items = ctx.GetItemsForSheet(sheetId).ToList();
				}
			}
			catch (OutOfMemoryException e)
			{
				// On out-of-memory the list is set to null before rethrowing, dropping the partial
				// data; the same pattern is used for sheet items below.
				_items = null;
				Log.Error(m => m("[LoadItemsImpl] OutOfMemoryException while loading the items"), e);
				throw;
			}
		}

		private void LoadSheetItemsImpl(DbContext ctx, string sheetId)
		{
			try
			{
				using (LogUtils.TimedDebugLog(Log, ms => string.Format("Finished loading sheet items in {0} ms. (count: {1})", ms, _sheetItems.Count)))
				{
					_sheetItems = ctx.GetSheetItemsForSheet(sheetId).ToList();
				}
			}
			catch (OutOfMemoryException e)
			{
				_sheetItems = null;
				Log.Error(m => m("[LoadSheetItemsImpl] OutOfMemoryException while loading the sheet items"), e);
				throw;
			}
		}

		public void PrepareOpenRefineDialog()
		{
			_previousSheetRefinementSettings = new SheetRefinementSettings();
			// Copies the live settings into a separate object so dialog edits to the live settings
			// can later be compared against or undone.
			_previousSheetRefinementSettings.CopyFrom(_sheetRefinementSettings);
		}

		public string[] GetCurrentVisibleItemPropertyIds(bool ignoreVisibility = false)
		{
			// With ignoreVisibility true every refinable item property id is returned in column
			// order, as the defaults need; otherwise only the visible ones.
			return RefinableItemProperties.Where(x => ignoreVisibility || x.IsVisibleForItemRefinement).Select(x => x.PropertyId).ToArray();
		}

		public string[] GetCurrentVisibleSubitemPropertyIds(bool ignoreVisibility = false)
		{
			return RefinableSubitemProperties.Where(x => ignoreVisibility || x.IsVisibleForSubitemRefinement).Select(x => x.PropertyId).ToArray();
		}

		public string[] GetCurrentVisibleOverviewPropertyIds(bool ignoreVisibility = false)
		{
			return Properties.Where(x => ignoreVisibility || x.IsVisibleForOverviewRefinement).Select(x => x.PropertyId).ToArray();
		}

		public void LoadPropertyValuesForCurrentItem(string userId)
		{
			var itemid = SelectedItemId;
			LoadPropertyValuesForItem(userId, itemid, null);
		}

		public void LoadDefaultPropertyValues(string userId)
		{
			var itemid = DbConstants.GetDefaultsContainerId(userId);
			// The filter only copies the array, so all loaded values for the defaults container
			// are kept.
			LoadPropertyValuesForItem(userId, itemid, propertyValues => propertyValues.ToArray());
		}

		private void LoadPropertyValuesForItem(string userId, string itemId, Func<PropertyValue[], PropertyValue[]> propertyValueFilter)
		{
			// A null id means no selection; nothing is loaded.
			if (itemId == null)
			{
				Log.Debug(m => m("LoadPropertyValuesForCurrentItem[{0}] - no item selected", Sheet.SheetId));
				return;
			}

			if (!TryGetItemPropertyValues(itemId, out var map))
			{
				PropertyValue[] propertyValues;
				using (var ctx = Context.DbContextFactory.Create())
				{
					// Values come from the database only on a cache miss; an item already cached
					// keeps its in-memory edits.
					propertyValues = ctx.GetInitialPropertyValues(Sheet.SheetId, new[] {itemId}).ToArray();
				}

				Log.Debug(m => m("LoadPropertyValuesForCurrentItem[{0}, {1}] - found {2} property values", Sheet.SheetId, itemId, propertyValues.Length));
				if (propertyValueFilter != null)
				{
					propertyValues = propertyValueFilter(propertyValues);
				}

				// Every sheet property gets an entry, so later lookups by property id find one:
				// either the stored value for the matching observation round or a new unsaved
				// value.
				map = Properties.ToDictionary(p => p.PropertyId, p => GetTempPropertyValue(userId, itemId, p.PropertyId, Sheet.ObservationRoundId, propertyValues));
				foreach (var tempKeyValuePair in map)
				{
					Log.Debug(m => m("- property: '{0}', item: '{1}', value: '{2}'", tempKeyValuePair.Key, tempKeyValuePair.Value.PropertyValue.ItemId, tempKeyValuePair.Value.PropertyValue.Value));
				}

				// A range load may have cached this id since the TryGet above; its map is kept.
				_itemPropertyValueCache.TryAdd(itemId, map);
			}
			else
			{
				Log.Debug(m => m("LoadPropertyValuesForCurrentItem[{0}, {1}] - property values already loaded", Sheet.SheetId, itemId));
			}
		}

		public PropertyValue CreateNewPropertyValue(string userId, string itemId, string propertyId, string observationRoundId)
		{
			// A fresh value with a new GUID id and no Value; the ETag is the current UTC time in
			// round-trip ISO 8601 format.
			return new PropertyValue
			{
				PropertyValueId = Guid.NewGuid().ToString(),
				ItemId = itemId,
				PropertyId = propertyId,
				ObservationRoundId = observationRoundId,
				UserId = userId,
				ETag = DateTime.UtcNow.ToString("o")
			};
		}

		public SubitemActionResult CreateSubitem(string parentItemId, string displayValue, string description, string barcode)
		{
			// Adds a subitem below a parent: inserts it in the database with the user's default
			// values, then puts it into the three aligned lists at its ordered place inside the
			// parent's block.
			if (parentItemId == null)
			{
				throw new ArgumentNullException("parentItemId");
			}

			if (displayValue == null)
			{
				throw new ArgumentNullException("displayValue");
			}

			// Index in the full list, which is also the parent's index in _items and _sheetItems
			// because the lists are aligned.
			var parentListViewItemIndex = _listViewSheetItems.FindIndex(x => x.Item.ItemId == parentItemId);
			if (parentListViewItemIndex < 0)
			{
				throw new ApplicationException(string.Format("parent item not found: '{0}'", parentItemId));
			}

			var itemId = Guid.NewGuid().ToString();
			var item = new Item {ItemId = itemId, ParentItemId = parentItemId, DisplayValue = displayValue, Description = description, Barcode = barcode, IsNewItem = true, HasSubitems = true, ETag = DateTime.UtcNow.ToString("o")};

			using (var ctx = Context.DbContextFactory.Create())
			{
				ctx.InsertSubitem(item);
				// Runs on the same context as the insert, after the item row exists, and needs the
				// defaults to be loaded.
				AddDefaultPropertyValuesToItem(itemId, ctx);
			}

			_items[parentListViewItemIndex].HasSubitems = true;

			// Sublist is the parent followed by its current subitems; the new row takes the
			// parent's sequence number.
			var newSublist = CreateSubitemSublist(parentListViewItemIndex);
			var sheetItem = new SheetItem
			{
				SheetId = Sheet.SheetId,
				ItemId = item.ItemId,
				Sequence = _sheetItems[parentListViewItemIndex].Sequence,
				HasLocalChanges = false,
				IsSubitem = true,
				ETag = null
			};

			var newListViewSheetItem = new ListViewSheetItem(Sheet, sheetItem, item);
			newSublist.Add(newListViewSheetItem);

			//no sorting to keep all sublist items in a proper block
			newSublist = ApplySheetItemOrdering(newSublist);

			// Turns the position inside the ordered block into an absolute index, provided the
			// parent is still first in the block. For example, with the parent at 10 and the new
			// row at block position 2, it goes in at 12 and the old row at 12 moves to 13.
			var newSheetItemIndex = newSublist.IndexOf(newListViewSheetItem) + parentListViewItemIndex;
			_items.Insert(newSheetItemIndex, item);
			_sheetItems.Insert(newSheetItemIndex, sheetItem);
			_listViewSheetItems.Insert(newSheetItemIndex, newListViewSheetItem);

			// Rows are re-sorted only when subitems are listed alone with a non-default order;
			// otherwise the rebuild keeps the full-list order so the block stays together.
			var applySorting = false;
			if (ItemRefinement == ItemRefinement.Subitems && SubitemSortOptions.SortOrder != SortOrder.Default)
			{
				applySorting = true;
			}

			UpdateRefinedSheetItems(applySorting);

			var newRefinedIndex = RefinedListViewSheetItems.IndexOf(newListViewSheetItem);

			// If the new subitem is filtered out of the refined list, the parent row is returned
			// with index -1.
			return new SubitemActionResult(newRefinedIndex < 0 ? _listViewSheetItems[parentListViewItemIndex] : newListViewSheetItem, newRefinedIndex);
		}

		private void AddDefaultPropertyValuesToItem(string itemId, DbContext ctx)
		{
			// Only defaults with an original value are copied. The item's value map is loaded
			// first (later passes hit the cache), the default is set as its current value, and the
			// value is written at once on the caller's context.
			foreach (var tempPropertyValue in DefaultPropertyValues)
			{
				if (tempPropertyValue.Value.OriginalValue != null)
				{
					var userId = tempPropertyValue.Value.PropertyValue.UserId;
					var propertyId = tempPropertyValue.Value.PropertyValue.PropertyId;
					LoadPropertyValuesForItem(userId, itemId, null);

					if (!TryGetPropertyValue(itemId, propertyId, out var subitemTempPropertyValue))
					{
						throw new ApplicationException(string.Format("AddDefaultPropertyValuesToItem - TempPropertyValue for subitem {0} not found", itemId));
					}

					subitemTempPropertyValue.UpdateCurrentValue(tempPropertyValue.Value.OriginalValue);
					AddTempPropertyValue(subitemTempPropertyValue, ctx);
				}
			}

			// Then persists whatever is still marked changed for the new item through its own
			// context.
			PersistPropertyValues(itemId);
		}

		public void ClearCache()
		{
			// Drops all cached values and photos except the selected item's and the defaults
			// container's, which are read out first and put back after the clear.
			IDictionary<string, TempPropertyValue> itemPropertyValues = null;
			IDictionary<string, List<Photo>> itemPropertyPhotos = null;
			if (SelectedItemId != null)
			{
				_itemPropertyValueCache.TryGetValue(SelectedItemId, out itemPropertyValues);
				_itemPropertyPhotosCache.TryGetValue(SelectedItemId, out itemPropertyPhotos);
			}

			// Reads _userId without a check, so this is meant for use after InitializeForSheetId.
			var defaultsContainerId = DbConstants.GetDefaultsContainerId(_userId);
			IDictionary<string, TempPropertyValue> defaultPropertyValues = null;
			_itemPropertyValueCache.TryGetValue(defaultsContainerId, out defaultPropertyValues);

			_itemPropertyValueCache.Clear();
			_itemPropertyPhotosCache.Clear();

			if (itemPropertyValues != null)
			{
				_itemPropertyValueCache.TryAdd(_selectedListViewSheetItem.Item.ItemId, itemPropertyValues);
			}

			if (defaultPropertyValues != null)
			{
				_itemPropertyValueCache.TryAdd(defaultsContainerId, defaultPropertyValues);
			}

			if (itemPropertyPhotos != null)
			{
				_itemPropertyPhotosCache.Add(_selectedListViewSheetItem.Item.ItemId, itemPropertyPhotos);
			}
		}

		private List<ListViewSheetItem> CreateSubitemSublist(int parentItemIndex)
		{
			var subList = new List<ListViewSheetItem>();
			// Takes the parent and stops at the first later row that is neither the parent nor a
			// subitem. For example, P, S, S, Q yields P, S, S.
			for (var i = parentItemIndex; i < _listViewSheetItems.Count; i++)
			{
				if (_listViewSheetItems[i].Item.ItemId != _listViewSheetItems[parentItemIndex].Item.ItemId && !_listViewSheetItems[i].Item.IsSubitem)
				{
					break;
				}

				subList.Add(_listViewSheetItems[i]);
			}

			return subList;
		}

		public SubitemUpdateResult UpdateSubitem(string itemId, string displayValue, string description, string barcode)
		{
			// Editing a subitem is refused while only parent items are listed.
			if (ItemRefinement == ItemRefinement.Items)
			{
				throw new ApplicationException("unable to update subitems while 'Item' refinement is active");
			}

			var listViewItemIndex = _listViewSheetItems.FindIndex(x => x.Item.ItemId == itemId);
			var listViewSheetItem = _listViewSheetItems[listViewItemIndex];
			var item = listViewSheetItem.Item;
			item.DisplayValue = displayValue;
			item.Description = description;
			item.Barcode = barcode;
			using (var ctx = Context.DbContextFactory.Create())
			{
				// The database row is updated before the in-memory block is reordered, so a rename
				// that changes the order is saved either way.
				ctx.Update(item, false);
			}

			int? parentItemIndex = null;
			// Walks back from the edited row to the nearest parent item; the loop stops as soon as
			// one is found.
			for (var i = listViewItemIndex; i >= 0 && !parentItemIndex.HasValue; i--)
			{
				if (_listViewSheetItems[i].Item.IsParentItem)
				{
					parentItemIndex = i;
				}
			}

			if (!parentItemIndex.HasValue)
			{
				throw new ApplicationException("parent item not found");
			}

			var newSublist = CreateSubitemSublist(parentItemIndex.Value);
			// Drops the parent so only subitems are reordered; they are written back from parent
			// index + 1, keeping all three lists aligned.
			newSublist.RemoveAt(0);
			var sortedNewSublist = ApplySheetItemOrdering(newSublist);

			for (var i = 0; i < sortedNewSublist.Count; i++)
			{
				var newIndex = parentItemIndex.Value + 1;
				_items[newIndex + i] = sortedNewSublist[i].Item;
				_sheetItems[newIndex + i] = sortedNewSublist[i].SheetItem;
				_listViewSheetItems[newIndex + i] = sortedNewSublist[i];
			}

			var applySorting = false;
			if (ItemRefinement == ItemRefinement.Subitems && SubitemSortOptions.SortOrder != SortOrder.Default)
			{
				applySorting = true;
			}

			UpdateRefinedSheetItems(applySorting);

			// StartIndex is where the first reordered subitem sits in the refined list, or -1 if
			// it is filtered out.
			return new SubitemUpdateResult(RefinedListViewSheetItems.IndexOf(sortedNewSublist[0]), sortedNewSublist, listViewSheetItem);
		}

		public void SetSelectedListViewSheetItem(string selectedItemId)
		{
			// The defaults container is matched first because it is never in the refined list.
			if (selectedItemId == _defaultPropertyValuesContainerItem.Item.ItemId)
			{
				SelectedListViewSheetItem = _defaultPropertyValuesContainerItem;
				return;
			}

			// An id that is not in the refined list falls back to its first row, or to null when
			// that list is empty.
			var selectedListViewSheetItem = RefinedListViewSheetItems.ToList().FirstOrDefault(i => i.Item.ItemId == selectedItemId);
			if (selectedListViewSheetItem != null)
			{
				SelectedListViewSheetItem = selectedListViewSheetItem;
			}
			else
			{
				SelectedListViewSheetItem = RefinedListViewSheetItems.FirstOrDefault();
			}
		}

		public SubitemActionResult DeleteSubitem(ListViewSheetItem itemToDelete)
		{
			// The context gets a callback that deletes a photo's files, for photos removed along
			// with the subitem.
			using (var ctx = Context.DbContextFactory.Create(DeletePhotoFileFunction))
			{
				ctx.DeleteSubitem(itemToDelete.Item.ItemId);
			}

			// update memory items and sheetitems
			var absoluteItemIndex = _listViewSheetItems.IndexOf(itemToDelete);
			// Removed at the same index from all three lists to keep them aligned.
			_items.RemoveAt(absoluteItemIndex);
			_sheetItems.RemoveAt(absoluteItemIndex);
			_listViewSheetItems.RemoveAt(absoluteItemIndex);

			var parentItemId = itemToDelete.Item.ParentItemId;
			var parentItemIndex = _items.FindIndex(x => x.ItemId == parentItemId);
			// The parent keeps HasSubitems only if the row now following it is a subitem. For
			// example, with the parent at 4 and its only subitem at 5 deleted, row 5 is the next
			// parent, so the flag becomes false.
			_items[parentItemIndex].HasSubitems = parentItemIndex + 1 < _items.Count && _items[parentItemIndex + 1].IsSubitem;

			//Fast way to get index before update refinement
			var itemIndexInRefinedList = RefinedListViewSheetItems.IndexOf(itemToDelete);
			if (itemIndexInRefinedList >= 0)
			{
				_refinedListViewSheetItems.RemoveAt(itemIndexInRefinedList);
			}

			// When listing subitems only and the last visible one is gone, refinement falls back
			// to Both, is saved, and index -1 is returned.
			if (ItemRefinement == ItemRefinement.Subitems && !_refinedListViewSheetItems.Any())
			{
				ItemRefinement = ItemRefinement.Both;
				SaveSheetRefinementSettings();

				//No sorting to keep all items in place
				UpdateRefinedSheetItems(false);

				// Selection moves to the deleted subitem's parent, or to the first refined row if
				// the parent is not listed.
				SelectedListViewSheetItem = RefinedListViewSheetItems.Find(x => x.Item.ItemId == parentItemId) ?? RefinedListViewSheetItems[0];
				return new SubitemActionResult(SelectedListViewSheetItem, -1);
			}

			SelectedListViewSheetItem = RefinedListViewSheetItems.Find(x => x.Item.ItemId == parentItemId) ?? RefinedListViewSheetItems[0];
			return new SubitemActionResult(SelectedListViewSheetItem, itemIndexInRefinedList);
		}

		private void DeletePhotoFileFunction(Photo photo)
		{
			Context.FileSystem.DeletePhotoFiles(Context.Settings, photo);
		}

		private TempPropertyValue GetTempPropertyValue(string userId, string itemId, string propertyId, string sheetObservationRoundId, IEnumerable<PropertyValue> propertyValues)
		{
			// Single-value properties store their values under a shared container id instead of
			// the sheet's observation round.
			string observationRoundId = GetPropertyObservationRoundId(propertyId, sheetObservationRoundId);

			// Matches item, property and resolved round; when nothing matches, an unsaved empty
			// value is created so every property has an entry.
			var propertyValue = propertyValues.FirstOrDefault(pv => pv.ItemId == itemId && pv.PropertyId == propertyId && pv.ObservationRoundId == observationRoundId);
			if (propertyValue != null)
			{
				return new TempPropertyValue(propertyValue);
			}

			propertyValue = CreateNewPropertyValue(userId, itemId, propertyId, observationRoundId);
			return new TempPropertyValue(propertyValue);
		}

		public string GetPropertyObservationRoundId(string propertyId, string sheetObservationRoundId)
		{
			// Throws for an id that is not a property of the loaded sheet.
			var property = _properties.FirstOrDefault(x => x.PropertyId == propertyId);
			if (property == null)
			{
				throw new ApplicationException(string.Format("property '{0}' not found", propertyId));
			}

			return property.IsSingleValueProperty ? DbContext.SingleValuePropertyContainerId : sheetObservationRoundId;
		}

		/// <summary>
		/// Loads values and photos for the refined rows from firstItemPositionToLoad through
		/// lastItemPositionToLoad inclusive, skipping items already cached. For example, positions
		/// 5 to 9 give a range of 5 rows.
		/// </summary>
		public void LoadPropertyValuesAndPhotosForItems(IObservationOverviewView view, int firstItemPositionToLoad, int lastItemPositionToLoad)
		{
			var items = _refinedListViewSheetItems.GetRange(firstItemPositionToLoad, (lastItemPositionToLoad + 1) - firstItemPositionToLoad);
			var itemIds = items.Select(i => i.Item.ItemId).ToList();
			var filteredItemIds = itemIds.Except(_itemPropertyValueCache.Keys).ToArray();

			var filteredItemsIndexes = new List<int>();

			// If every item in the range is cached, the view is not notified.
			if (!filteredItemIds.Any())
			{
				Log.Debug(m => m("LoadPropertyValuesAndPhotosForItems - All items already in cache"));
				return;
			}

			// Sets the flag from 0 to 1 only when it was 0; while another range is loading this
			// call returns at once, and its items load on a later call.
			if (Interlocked.CompareExchange(ref _isLoadingItemRange, 1, 0) == 1)
			{
				Log.Debug(m => m("LoadPropertyValuesAndPhotosForItems - Already loading an item range"));
				return;
			}

			Log.Debug(m => m("LoadPropertyValuesAndPhotosForItems - Start loading {0} items", items.Count));
			// The database read and caching run on a thread-pool task; the view is notified from
			// the continuation.
			Task.Run(() =>
							{
								PropertyValue[] propertyValues;
								using (var ctx = Context.DbContextFactory.Create())
								{
									// One query for all uncached items in the range, then split
									// per item in memory.
									propertyValues = ctx.GetInitialPropertyValues(Sheet.SheetId, filteredItemIds).ToArray();
								}

								Log.Debug(m => m("LoadPropertyValuesAndPhotosForItems[{0}] - found {1} property values for {2} items", Sheet.SheetId, propertyValues.Length, filteredItemIds.Length));
								foreach (var itemId in filteredItemIds)
								{
									var tempItemId = itemId;
									var propertyValueMap = Properties.ToDictionary(p => p.PropertyId, p => GetTempPropertyValue(view.UserId, tempItemId, p.PropertyId, Sheet.ObservationRoundId, propertyValues));
									// An id cached by another path between the Except filter and
									// this line keeps the map it has.
									_itemPropertyValueCache.TryAdd(itemId, propertyValueMap);

									Log.Debug(m => m("LoadPropertyValuesAndPhotosForItems[{0}] - Cached property values for item {1}", Sheet.SheetId, tempItemId, propertyValues.Length));

									var index = _refinedListViewSheetItems.FindIndex(i => i.Item.ItemId == itemId);
									// Collects each loaded item's position in the refined list;
									// FindIndex gives -1 for an item no longer listed. The list is
									// read only in the continuation, after the task has finished.
									filteredItemsIndexes.Add(index);

									//to provide better performance for photos loading will be done one by one for each item
									LoadPhotosForItem(itemId);
								}
							}).ContinueWith(t =>
											{
												// The flag is cleared and the view is notified even
												// when the task faulted, so a failure does not block
												// later range loads.
												Interlocked.Exchange(ref _isLoadingItemRange, 0);
												if (t.IsFaulted)
												{
													Log.Error(m => m("LoadPropertyValuesAndPhotosForItems - loading failed"), t.Exception);
												}
												view.ItemsLoaded(firstItemPositionToLoad, lastItemPositionToLoad, filteredItemsIndexes);
											});
		}

		public bool IsItemRefinementAllowed(ItemRefinement itemRefinement, out string notAllowedReason)
		{
			// A refinement is rejected when it would list no sheet items; the reason text includes
			// the translated lower-case option name.
			if (GetSheetItemCountWithRefinement(itemRefinement) == 0)
			{
				notAllowedReason = string.Format("no items available for '{0}' refinement", Context.Translator.Translate(itemRefinement.ToString().ToLower(), false));
				return false;
			}

			notAllowedReason = null;
			return true;
		}

		public void UpdateRefinedSheetItems(bool autoSort = true)
		{
			using (LogUtils.TimedDebugLog(Log, ms => string.Format("listview sheetitems refined in {0} ms", ms)))
			{
				// A refinement that would leave nothing listed is switched to Both and saved
				// before filtering.
				if (GetSheetItemCountWithRefinement(ItemRefinement) == 0)
				{
					ItemRefinement = ItemRefinement.Both;
					SaveSheetRefinementSettings();
				}

				// Filtering keeps the full-list order; sorting afterwards is optional so callers
				// can keep subitem blocks in place.
				_refinedListViewSheetItems.Clear();
				var addIndex = -1;
				for (var i = 0; i < ListViewSheetItems.Count; i++)
				{
					if (IsAllowedToAddItemWithRefinementOption(ListViewSheetItems[i].Item, ItemRefinement))
					{
						_refinedListViewSheetItems.Insert(++addIndex, ListViewSheetItems[i]);
					}
				}
			}

			if (autoSort)
			{
				using (LogUtils.TimedDebugLog(Log, ms => string.Format("listview sheetitems sorted in {0} ms", ms)))
				{
					SortListViewSheetItems();
				}
			}
		}

		public void LoadPhotosForCurrentItem(bool forceReload = false)
		{
			LoadPhotosForItem(SelectedItemId, forceReload);
		}

		private void LoadPhotosForItem(string itemId, bool forceReload = false)
		{
			if (itemId == null)
			{
				Log.Debug(m => m("LoadPhotosForItem[{0}] - item id is null", Sheet.SheetId));
				return;
			}

			// forceReload skips the cache; otherwise photos load only once per item.
			if (forceReload || !_itemPropertyPhotosCache.TryGetValue(itemId, out var photoMap))
			{
				using (var ctx = Context.DbContextFactory.Create())
				{
					// One photo list per sheet property for the sheet's observation round.
					photoMap = Properties.ToDictionary(p => p.PropertyId, p => ctx.GetItemPropertyPhotoForItem(itemId, p.PropertyId, Sheet.ObservationRoundId));
				}

				foreach (var tempKeyValuePair in photoMap)
				{
					Log.Debug(m => m("LoadPhotosForItem - property: '{0}', item: '{1}', photo count: '{2}'", tempKeyValuePair.Key, itemId, tempKeyValuePair.Value.Count));
				}

				// The indexer replaces any earlier map, which a forced reload needs.
				_itemPropertyPhotosCache[itemId] = photoMap;
			}
			else
			{
				Log.Debug(m => m("LoadPhotosForItem[{0}, {1}] - photos already loaded", Sheet.SheetId, itemId));
			}
		}

		public void InitializeForSheetId(string userId, string sheetId)
		{
			// Both steps share one context; the defaults load needs _userId and the sheet set by
			// the first step.
			using (var ctx = Context.DbContextFactory.Create())
			{
				LoadInitialSheetData(ctx, sheetId, userId);
				LoadDefaultPropertyValues(userId);
			}
		}

		public void InitializeItemsForSheet(string sheetId)
		{
			// Needs InitializeForSheetId first, because building rows needs the sheet and refining
			// needs the loaded settings.
			using (var ctx = Context.DbContextFactory.Create())
			{
				LoadItemsImpl(ctx, sheetId);
				LoadSheetItemsImpl(ctx, sheetId);
			}

			InitializeListViewSheetItems();
			UpdateRefinedSheetItems();
		}

		private void InitializeListViewSheetItems()
		{
			if (Sheet == null)
			{
				throw new ApplicationException("sheet is null");
			}

			if (!_items.Any())
			{
				throw new ApplicationException(string.Format("sheet '{0}' (id: '{1}') has no items", Sheet.DisplayName, Sheet.SheetId));
			}

			// Rows are made by pairing items and sheet items by position, so both queries must
			// return the same count in matching order.
			if (_items.Count != _sheetItems.Count)
			{
				throw new ApplicationException(string.Format("invalid number of items/sheetitems ({0}/{1})", _items.Count, _sheetItems.Count));
			}

			using (LogUtils.TimedDebugLog(Log, ms => string.Format("listview sheetitems created in {0} ms", ms)))
			{
				_listViewSheetItems = new List<ListViewSheetItem>(_items.Count);
				for (var i = 0; i < _sheetItems.Count; i++)
				{
					_listViewSheetItems.Insert(i, new ListViewSheetItem(Sheet, _sheetItems[i], _items[i]));
				}

				// fixing subitem information for parent items
				for (var i = 0; i < _listViewSheetItems.Count; i++)
				{
					if (_listViewSheetItems[i].Item.IsSubitem)
					{
						//subitem - at least one subitem available
						_listViewSheetItems[i].Item.HasSubitems = true;
					}
					else
					{
						var nextItemIndex = i + 1;
						if (_listViewSheetItems[i].Item.IsParentItem && nextItemIndex < _listViewSheetItems.Count)
						{
							//parent item - next item needs to be a subitem
							_listViewSheetItems[i].Item.HasSubitems = _listViewSheetItems[nextItemIndex].Item.IsSubitem;
						}
					}
				}
			}
		}

		public int FindCurrentItemIndex()
		{
			// -1 when nothing is selected or the selection is not in the refined list.
			return RefinedListViewSheetItems.FindIndex(i => i.Item.ItemId == SelectedItemId);
		}

		private ObservationApiContext Context
		{
			get { return _contextHolder.Context; }
		}

		private void SelectFirstListViewItem()
		{
			SelectedListViewSheetItem = RefinedListViewSheetItems.FirstOrDefault();
		}

		public void EnsureValidListViewSheetItemIsSelected()
		{
			// Reselects the first refined row when the selection is empty or was filtered out.
			if (SelectedListViewSheetItem == null || RefinedListViewSheetItems.All(x => x.Item.ItemId != SelectedListViewSheetItem.Item.ItemId))
			{
				SelectFirstListViewItem();
			}
		}

		public SheetPropertyView GetProperty(string propertyId)
		{
			// SingleOrDefault throws if two properties share an id.
			var property = Properties.SingleOrDefault(x => x.PropertyId == propertyId);
			if (property == null)
			{
				throw new ApplicationException(string.Format("property not found: '{0}'", propertyId));
			}

			return property;
		}

		public void PersistPropertyValues()
		{
			if (SelectedListViewSheetItem == null)
			{
				return;
			}

			PersistPropertyValues(SelectedListViewSheetItem.Item.ItemId);
		}

		public void PersistPropertyValues(string itemId)
		{
			// Items whose values were never loaded have nothing to persist.
			if (!TryGetItemPropertyValues(itemId, out var propertyMap))
			{
				return;
			}

			using (var ctx = Context.DbContextFactory.Create())
			{
				// Only values not in the Unchanged state are written; the sheet item's
				// local-change flag is refreshed only if at least one was.
				var changedPropertyValues = propertyMap.Values.Where(x => x.State != TempPropertyValueState.Unchanged).ToArray();

				foreach (var tempPropertyValue in changedPropertyValues)
				{
					PersistPropertyValue(ctx, tempPropertyValue);
				}

				if (changedPropertyValues.Any())
				{
					UpdateSheetItemHasLocalChangesFlag(ctx, Sheet.SheetId, itemId);
				}
			}
		}

		public void UpdateSheetItemHasLocalChangesFlag(DbContext ctx, string sheetId, string itemId)
		{
			// The defaults container has no sheet item, so there is no flag to update.
			if (itemId == _defaultPropertyValuesContainerItem.Item.ItemId)
			{
				return;
			}

			using (LogUtils.TimedDebugLog(Log, ms => string.Format("update local changes flags in {0} ms", ms)))
			{
				ctx.UpdateHasLocalChangesFlags(sheetId, itemId);
			}

			// The database recomputes the flag, and the result is copied onto the matching
			// in-memory sheet item; both must exist or an exception is thrown.
			var sheetItemInDb = ctx.Find<SheetItem>(x => x.SheetId == Sheet.SheetId && x.ItemId == itemId);
			if (sheetItemInDb == null)
			{
				throw new ApplicationException(string.Format("sheet item not found in db [sheet: '{0}', item: '{1}']", Sheet.SheetId, itemId));
			}

			var sheetItemInMemory = SheetItems.SingleOrDefault(x => x.SheetId == sheetItemInDb.SheetId && x.ItemId == sheetItemInDb.ItemId);
			if (sheetItemInMemory == null)
			{
				throw new ApplicationException(string.Format("in memory sheet item not found [sheet: '{0}', item: '{1}']", Sheet.SheetId, itemId));
			}

			sheetItemInMemory.HasLocalChanges = sheetItemInDb.HasLocalChanges;
		}

		private void PersistPropertyValue(DbContext ctx, TempPropertyValue propertyValue)
		{
			var temp = propertyValue;
			Log.Debug(m => m("PersistPropertyValue [{0}, {1}, {2}]: {3}, '{4}' => '{5}'", temp.PropertyValue.ItemId, temp.PropertyValue.PropertyId, temp.PropertyValue.ObservationRoundId, temp.State, temp.OriginalValue, temp.PropertyValue.Value));
			var property = GetProperty(temp.PropertyValue.PropertyId);
			var validatorStrategy = Context.GetValidatorStrategy(property.PropertyTypeId);
			string message;

			// Read-only values are skipped without error. Invalid values are flagged with
			// HasErrors and skipped, so the other changed values still persist.
			if (IsPropertyReadOnly(property, propertyValue.PropertyValue.ItemId))
			{
				Log.Warn(m => m("PersistPropertyValue - Tried to save propertyValue for item {0} for readonly property {1} -- ignored", temp.PropertyValue.ItemId, temp.PropertyValue.PropertyId));
				return;
			}

			if (!validatorStrategy.IsValid(temp.PropertyValue.Value, property.Constraints, temp, out message))
			{
				propertyValue.HasErrors = true;
				Log.Warn(m => m("Tried to save propertyValue {0}, but it doesn't pass validation with message '{1}'", temp.PropertyValue.ItemId, message));
				return;
			}

			propertyValue.HasErrors = false;
			switch (temp.State)
			{
				case TempPropertyValueState.Added:
					AddTempPropertyValue(temp, ctx);
					break;
				case TempPropertyValueState.Modified:
					ModifyTempPropertyValue(temp, ctx);
					break;
				case TempPropertyValueState.Deleted:
					DeleteTempPropertyValue(temp, ctx);
					break;
				case TempPropertyValueState.Unchanged:
					return;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private bool IsPropertyReadOnly(SheetPropertyView property, string itemId)
		{
			// The defaults container follows the subitem read-only flag; any other item follows
			// the flag for its sheet item kind. An unset flag means editable.
			bool usesSubitemReadOnlyFlag;
			var defaultsContainerId = DbConstants.GetDefaultsContainerId(_userId);
			if (itemId == defaultsContainerId)
			{
				usesSubitemReadOnlyFlag = true;
			}
			else
			{
				var sheetItem = SheetItems.FirstOrDefault(i => i.ItemId == itemId);
				usesSubitemReadOnlyFlag = sheetItem.IsSubitem;
			}

			if (!usesSubitemReadOnlyFlag)
			{
				return property.IsReadOnlyItems.HasValue && property.IsReadOnlyItems.Value;
			}
			else
			{
				return property.IsReadOnlySubitems.HasValue && property.IsReadOnlySubitems.Value;
			}
		}

		private void AddTempPropertyValue(TempPropertyValue temp, DbContext ctx)
		{
			// A value with stored original JSON counts as a change to an existing value; otherwise
			// it is marked new.
			var observationDateTime = GetObservationDateTime(Sheet.SheetId, temp.PropertyValue.ItemId, temp.PropertyValue.PropertyId);
			temp.PropertyValue.UserId = Sheet.UserId;
			temp.PropertyValue.ObservationDateTime = observationDateTime;
			if (!string.IsNullOrEmpty(temp.PropertyValue.OriginalValueJson))
			{
				temp.PropertyValue.IsNew = false;
				temp.PropertyValue.IsDeleted = false;
				temp.PropertyValue.IsChanged = true;
			}
			else
			{
				temp.PropertyValue.IsDeleted = false;
				temp.PropertyValue.IsChanged = false;
				temp.PropertyValue.IsNew = true;
			}

			InsertOrUpdatePropertyValue(ctx, temp.PropertyValue);
			temp.SetPropertyValue(temp.PropertyValue);
		}

		private void ModifyTempPropertyValue(TempPropertyValue temp, DbContext ctx)
		{
			// Marks an existing value as changed and stamps the sheet's user and the observation
			// time before writing.
			var observationDateTime = GetObservationDateTime(Sheet.SheetId, temp.PropertyValue.ItemId, temp.PropertyValue.PropertyId);

			temp.PropertyValue.IsNew = false;
			temp.PropertyValue.IsDeleted = false;
			temp.PropertyValue.IsChanged = true;
			temp.PropertyValue.UserId = Sheet.UserId;
			temp.PropertyValue.ObservationDateTime = observationDateTime;

			InsertOrUpdatePropertyValue(ctx, temp.PropertyValue);
			temp.SetPropertyValue(temp.PropertyValue);
		}

		private void DeleteTempPropertyValue(TempPropertyValue temp, DbContext ctx)
		{
			// A value never synced as existing is deleted outright and replaced by a fresh empty
			// value. Any other value is kept as a deleted marker with a null Value so the deletion
			// can be stored.
			if (temp.PropertyValue.IsNew)
			{
				// Passing the value's own round returns it unchanged for ordinary properties and
				// gives the shared container id for single-value ones.
				var observationRoundId = GetPropertyObservationRoundId(temp.PropertyValue.PropertyId, temp.PropertyValue.ObservationRoundId);
				var emptyValue = CreateNewPropertyValue(temp.PropertyValue.UserId, temp.PropertyValue.ItemId, temp.PropertyValue.PropertyId, observationRoundId);

				ctx.DeletePropertyValueById(temp.PropertyValue.PropertyValueId);
				temp.SetPropertyValue(emptyValue);
			}
			else
			{
				var observationDateTime = GetObservationDateTime(Sheet.SheetId, temp.PropertyValue.ItemId, temp.PropertyValue.PropertyId);
				temp.PropertyValue.IsNew = false;
				temp.PropertyValue.IsChanged = false;
				temp.PropertyValue.IsDeleted = true;
				temp.PropertyValue.UserId = Sheet.UserId;
				temp.PropertyValue.ObservationDateTime = observationDateTime;
				temp.PropertyValue.Value = null;

				InsertOrUpdatePropertyValue(ctx, temp.PropertyValue);
				temp.SetPropertyValue(temp.PropertyValue);
			}
		}

		private void InsertOrUpdatePropertyValue(DbContext ctx, PropertyValue propertyValue)
		{
			// A value flagged both new and deleted is rejected before any database access.
			if (propertyValue.IsNew && propertyValue.IsDeleted)
			{
				throw new ApplicationException("invalid property value (new and deleted)");
			}

			// Looked up by value id: a missing row is inserted, a row whose stored value is null
			// or differs is updated, and an equal row is left alone. Each write must report
			// exactly one affected row.
			var propertyValueInDb = ctx.GetPropertyValue(propertyValue.PropertyValueId);
			if (propertyValueInDb == null)
			{
				Log.Debug(m => m("Inserting property value with id '{0}' and value '{1}'", propertyValue.PropertyValueId, propertyValue.Value));
				var insertResult = ctx.InsertPropertyValue(propertyValue);
				if (insertResult != 1)
				{
					throw new InvalidOperationException("Unable to insert property value");
				}

				var property = Properties.FirstOrDefault(x => x.PropertyId == propertyValue.PropertyId);
				Log.Info(m => m("Inserted value for property '{0}'.", property != null ? property.Name : "[unknown]"));
			}
			else if (propertyValueInDb.Value == null || !propertyValueInDb.Value.Equals(propertyValue.Value))
			{
				Log.Debug(m => m("Updating property value with id '{0}' and value '{1}'", propertyValue.PropertyValueId, propertyValue.Value));
				var updateResult = ctx.UpdatePropertyValue(propertyValue);
				if (updateResult != 1)
				{
					throw new InvalidOperationException("Unable to update property value");
				}

				var property = Properties.FirstOrDefault(x => x.PropertyId == propertyValue.PropertyId);
				Log.Info(m => m("Updated value for property '{0}'.", property != null ? property.Name : "[unknown]"));
			}
		}

		// virtual so testcases can overload it so the systemclock doesn't mess with the resultset....
		protected virtual DateTime GetObservationDateTime(string sheetId, string itemId, string propertyId)
		{
			// Current UTC time.
			return DateTime.UtcNow;
		}

		public void RefreshPropertiesList()
		{
			ListViewPropertyItems = CreateListViewPropertyItems();
		}

		private ListViewPropertyItem[] CreateListViewPropertyItems()
		{
			// One row per currently refined column, filled from the selected item's cached value
			// and photo list.
			var listViewPropertyItems = RefinedProperties.Select(property => new ListViewPropertyItem(property, null)).ToArray();
			foreach (var item in listViewPropertyItems)
			{
				UpdateSingleListViewPropertyItem(item);
			}

			return listViewPropertyItems;
		}

		public void UpdateSingleListViewPropertyItem(ListViewPropertyItem item)
		{
			if (SelectedItemId == null)
			{
				// With no selection, every row shows an empty value and no photo.
				item.PropertyValueString = string.Empty;
				item.HasPhoto = false;
				return;
			}

			var temp = GetPropertyValue(SelectedItemId, item.Property.PropertyId);
			// When the value is not cached, the display string is left as it is.
			if (temp != null)
			{
				item.PropertyValueString = GetPropertyValueDisplayValue(temp.PropertyValue, item.Property);
			}

			item.HasPhoto = GetPhotosForItemAndProperty(SelectedItemId, item.Property.PropertyId).Any();
		}

		public void CreatePhoto(PhotoIdentifier photoIdentifier)
		{
			var propertyId = photoIdentifier.PropertyId;
			var itemId = photoIdentifier.ItemId;
			var property = GetProperty(propertyId);
			// Photos for read-only properties are not stored. The photo cache is not touched here,
			// so a forced reload is needed for new photos to show.
			if (IsPropertyReadOnly(property, itemId))
			{
				Log.Warn(m => m("Tried to save photo for readonly property {0} -- ignored", propertyId));
				return;
			}

			using (var ctx = Context.DbContextFactory.Create())
			{
				var photoId = Guid.NewGuid().ToString();
				var userId = Sheet.UserId;
				var photo = new Photo {PhotoId = photoId, DateTimeCreated = DateTime.UtcNow, FileName = photoIdentifier.FileName, UserId = userId, ETag = DateTime.UtcNow.ToString("o")};

				Log.Debug(m => m("Inserting image {0} => {1}", photo.PhotoId, photo.FileName));
				ctx.Insert(photo);

				var observationRoundId = photoIdentifier.ObservationRoundId;
				// The link row ties the photo to item, property and observation round, and flags
				// it for upload.
				var link = new ItemPropertyPhoto {PhotoId = photoId, ItemId = photoIdentifier.ItemId, PropertyId = photoIdentifier.PropertyId, ObservationRoundId = observationRoundId, ETag = DateTime.UtcNow.ToString("o"), PhotoNeedsToBeUploaded = true};
				ctx.Insert(link);
			}
		}

		public List<List<Photo>> GetPhotosGroupedByDayForProperty(string propertyId)
		{
			// Newest first, grouped by the calendar date of DateTimeCreated, with the newest day
			// first; this is the UTC day for photos created by CreatePhoto.
			return GetPhotosForItemAndProperty(SelectedItemId, propertyId).OrderByDescending(p => p.DateTimeCreated).ToList().GroupBy(p => p.DateTimeCreated.Date).OrderByDescending(d => d.Key).Select(d => d.ToList()).ToList();
		}

		public List<Photo> GetPhotosForItemAndProperty(string itemId, string propertyId)
		{
			if (itemId == null)
			{
				return new List<Photo>();
			}

			// Returns the cached list itself; an empty list means nothing is selected, the item's
			// photos are not loaded, or the property has no entry.
			if (_itemPropertyPhotosCache.TryGetValue(itemId, out var photoMap) && photoMap.TryGetValue(propertyId, out var photos))
			{
				Log.Debug(m => m("GetPhotosForItemAndProperty['{0}', '{1}'] - found photos: {2}", itemId, propertyId, photos.Count));
				return photos;
			}

			Log.Debug(m => m("GetPhotosForItemAndProperty['{0}', '{1}'] - no photos found", itemId, propertyId));
			return new List<Photo>();
		}

		private TempPropertyValue GetPropertyValue(string itemId, string propertyId)
		{
			if (!TryGetPropertyValue(itemId, propertyId, out var propertyValue))
			{
				return null;
			}

			return propertyValue;
		}

		public bool TryGetPropertyValue(string itemId, string propertyId, out TempPropertyValue tempPropertyValue)
		{
			// Two-level lookup: item id in the value cache, then property id in that item's map.
			if (TryGetItemPropertyValues(itemId, out var map) && map.TryGetValue(propertyId, out tempPropertyValue))
			{
				var propertyValue = tempPropertyValue.PropertyValue;
				Log.Debug(m => m("TryGetPropertyValue['{0}', '{1}'] - found property value: '{2}'", itemId, propertyId, propertyValue.Value));
				{
					return true;
				}
			}

			Log.Debug(m => m("TryGetPropertyValue['{0}', '{1}'] - no property value found", itemId, propertyId));
			tempPropertyValue = null;
			return false;
		}

		public string GetPropertyValueDisplayValue(PropertyValue propertyValue, SheetPropertyView property)
		{
			// A null Value shows as empty text.
			if (propertyValue.Value == null)
			{
				return string.Empty;
			}

			var value = propertyValue.Value.ToValueString();

			if (property.PropertyTypeId == PropertyTypeConstants.Codetablevalue)
			{
				// Code-table values store the value id; it is shown as the display name, or empty
				// text for an id not in the map.
				var displayValue = CodeTableValueIdDisplayNameMap.ContainsKey(value) ? CodeTableValueIdDisplayNameMap[value] : string.Empty;
				return displayValue;
			}

			return value;
		}

		public bool SheetItemRefinementSettingChanged()
		{
			return ItemRefinement != _previousSheetRefinementSettings.ItemRefinement || ItemSortOptions != _previousSheetRefinementSettings.ItemSortOptions || SubitemSortOptions != _previousSheetRefinementSettings.SubitemSortOptions;
		}

		public bool RefinedPropertiesHaveChanged()
		{
			// Compares the currently visible ids of each mode, in column order, with the snapshot;
			// any difference in membership or order counts as a change.
			if (!GetCurrentVisibleItemPropertyIds().SequenceEqual(_previousSheetRefinementSettings.VisibleItemPropertyIds))
			{
				return true;
			}

			if (!GetCurrentVisibleSubitemPropertyIds().SequenceEqual(_previousSheetRefinementSettings.VisibleSubitemPropertyIds))
			{
				return true;
			}

			if (!GetCurrentVisibleOverviewPropertyIds().SequenceEqual(_previousSheetRefinementSettings.VisibleOverviewPropertyIds))
			{
				return true;
			}

			return false;
		}

		private void SortListViewSheetItems()
		{
			// Default keeps sequence order, Ascending and Descending sort by the sort property's
			// values, and any other order sorts by whether a photo exists.
			if (SortOptions.SortOrder == SortOrder.Default)
			{
				SortViewByDefault();
			}
			else if (SortOptions.SortOrder == SortOrder.Ascending || SortOptions.SortOrder == SortOrder.Descending)
			{
				SortViewByProperty();
			}
			else
			{
				SortViewByPropertyPhoto();
			}
		}

		private void SortViewByDefault()
		{
			// We can be sure that ListViewSheetItems are always in the default Sequence sorting
			var newListViewSheetItems = ListViewSheetItems.Where(x => x.Item.IsParentItem).Select(listViewSheetItem =>
			{
				// Only parent rows are ordered; each has SortValue cleared, so ordering falls back
				// to sequence, subitem flag and name. Subitems are reattached by
				// ApplySortRefinement.
				listViewSheetItem.SortValue = null;
				return listViewSheetItem;
			}).ToList();

			ApplySortRefinement(newListViewSheetItems, ListSortDirection.Ascending);
		}

		private void SortViewByProperty()
		{
			var sortPropertyId = SortOptions.SortPropertyId;
			SheetPropertyView property;

			// The sort property is looked up among the columns of the refinement being sorted; an
			// id missing there throws.
			if (ItemRefinement == ItemRefinement.Subitems)
			{
				property = RefinableSubitemProperties.FirstOrDefault(p => p.PropertyId == sortPropertyId);
			}
			else
			{
				property = RefinableItemProperties.FirstOrDefault(p => p.PropertyId == sortPropertyId);
			}

			if (property == null)
			{
				throw new ApplicationException(string.Format("SortViewByProperty - Property with id '{0}' not found", sortPropertyId));
			}

			var observationRound = property.IsSingleValueProperty ? DbContext.SingleValuePropertyContainerId : Sheet.ObservationRoundId;
			List<PropertyValue> propertyValues;

			using (var ctx = Context.DbContextFactory.Create())
			{
				// Loads every value of the sort property in the resolved round, not just those of
				// listed items.
				propertyValues = ctx.GetPropertyValues(pv => pv.ObservationRoundId == observationRound && pv.PropertyId == sortPropertyId).ToList();
			}

			var codeTableValues = GetCodeTableValuesForProperty(property);
			List<ListViewSheetItem> newListViewSheetItems;
			using (var sortValueUtils = new SortValueUtils(property, propertyValues, codeTableValues))
			{
				// Parents are sorted unless only subitems are listed, in which case subitems are
				// sorted directly.
				var sortParentItems = ItemRefinement != ItemRefinement.Subitems;
				newListViewSheetItems = ListViewSheetItems.Where(x => x.Item.IsParentItem == sortParentItems).Select(listViewSheetItem =>
				{
					// Each row's SortValue is what SortValueUtils gives for its item id;
					// code-table values are passed in for code-table properties.
					listViewSheetItem.SortValue = sortValueUtils.GetSortValueForItem(listViewSheetItem.Item.ItemId);
					return listViewSheetItem;
				}).ToList();
			}

			ApplySortRefinement(newListViewSheetItems, SortOptions.SortOrder == SortOrder.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending);
		}

		private IEnumerable<CodeTableValue> GetCodeTableValuesForProperty(SheetPropertyView property)
		{
			// Empty unless the property is a code-table property, which must carry
			// CodeTableValueConstraints.
			var codeTableValues = new CodeTableValue[0];
			if (property.PropertyTypeId == PropertyTypeConstants.Codetablevalue)
			{
				var codeTableValueConstraints = property.Constraints as CodeTableValueConstraints;
				if (codeTableValueConstraints == null)
				{
					throw new ApplicationException("Codetablevalue property without constaint");
				}

				codeTableValues = GetCodeTableValues(codeTableValueConstraints.CodeTableId);
			}

			return codeTableValues;
		}

		private void SortViewByPropertyPhoto()
		{
			List<ItemPropertyPhoto> itemPropertyPhotos;
			using (var ctx = Context.DbContextFactory.Create())
			{
				itemPropertyPhotos = ctx.GetItemPropertyPhotosForProperty(SortOptions.SortPropertyId, Sheet.ObservationRoundId);
			}

			List<ListViewSheetItem> newListViewSheetItems;
			using (var sortValueUtils = new SortValueUtils(itemPropertyPhotos))
			{
				var sortParentItems = ItemRefinement != ItemRefinement.Subitems;
				newListViewSheetItems = ListViewSheetItems.Where(x => x.Item.IsParentItem == sortParentItems).Select(listViewSheetItem =>
				{
					listViewSheetItem.SortValue = sortValueUtils.GetSortValueHasPhotoForItem(listViewSheetItem.Item.ItemId);
					return listViewSheetItem;
				}).ToList();
			}

			// NoPhoto sorts ascending and any other photo order sorts descending.
			ApplySortRefinement(newListViewSheetItems, SortOptions.SortOrder == SortOrder.NoPhoto ? ListSortDirection.Ascending : ListSortDirection.Descending);
		}

		private void ApplySortRefinement(List<ListViewSheetItem> sortedListViewSheetItems, ListSortDirection listSortDirection)
		{
			int addIndex = -1;
			// Subitems are taken from the refined list before it is cleared, grouped by parent,
			// and keep that previous order. Under Items refinement the refined list has no
			// subitems, so none are reattached.
			var subitemDictionary = RefinedListViewSheetItems.Where(x => x.Item.IsSubitem).GroupBy(x => x.Item.ParentItemId, x => x).ToDictionary(x => x.Key, x => x.ToArray());
			_refinedListViewSheetItems.Clear();

			foreach (var item in ApplySheetItemOrdering(sortedListViewSheetItems, listSortDirection))
			{
				//only subitems with sorting
				if (ItemRefinement == ItemRefinement.Subitems && SubitemSortOptions.SortOrder != SortOrder.Default)
				{
					// Sorted subitems listed alone go in flat, in sorted order.
					RefinedListViewSheetItems.Insert(++addIndex, item);
				}
				else
				{
					//parent item
					if (ItemRefinement != ItemRefinement.Subitems)
					{
						// Otherwise each parent is inserted (unless only subitems are listed)
						// followed by its subitems, so the block stays together.
						RefinedListViewSheetItems.Insert(++addIndex, item);
					}

					//add subitems
					if (subitemDictionary.TryGetValue(item.Item.ItemId, out var subitems))
					{
						foreach (var subitem in subitems)
						{
							RefinedListViewSheetItems.Insert(++addIndex, subitem);
						}

						subitemDictionary.Remove(item.Item.ItemId);
					}
				}
			}
		}

		private List<ListViewSheetItem> ApplySheetItemOrdering(List<ListViewSheetItem> sheetItems, ListSortDirection? listSortDirection = null)
		{
			// The constant key starts an ordered sequence so optional ThenBy steps can be chained.
			var orderedLisViewSheetItems = sheetItems.OrderBy(x => 1);
			if (SortOptions.SubitemSortOrder == SubitemSortOrder.HasSubitems)
			{
				// Optional first key from the current sort options' subitem order: HasSubitems
				// puts parents with subitems first, NoSubitems puts them last.
				orderedLisViewSheetItems = orderedLisViewSheetItems.ThenByDescending(x => x.Item.HasSubitems);
			}
			else if (SortOptions.SubitemSortOrder == SubitemSortOrder.NoSubitems)
			{
				orderedLisViewSheetItems = orderedLisViewSheetItems.ThenBy(x => x.Item.HasSubitems);
			}

			if (listSortDirection.HasValue)
			{
				switch (listSortDirection)
				{
					// Ascending puts rows without a sort value last; descending puts them first.
					// For example, sort values 3, null, 1 become 1, 3, null ascending and null, 3,
					// 1 descending.
					case ListSortDirection.Ascending:
						orderedLisViewSheetItems = orderedLisViewSheetItems
							.ThenBy(x => x.SortValue == null)
							.ThenBy(x => x.SortValue);
						break;
					case ListSortDirection.Descending:
						orderedLisViewSheetItems = orderedLisViewSheetItems
							.ThenByDescending(x => x.SortValue == null)
							.ThenByDescending(x => x.SortValue);
						break;
					default:
						throw new ArgumentOutOfRangeException("listSortDirection", listSortDirection, null);
				}
			}

			// Ties are broken by sheet sequence, then parent before subitem, then case-insensitive
			// display name.
			return orderedLisViewSheetItems
				.ThenBy(x => x.SheetItem.Sequence)
				.ThenBy(x => x.Item.IsSubitem)
				.ThenBy(x => x.Item.DisplayValue.ToLowerInvariant())
				.ToList();
		}

		public ObservationOverviewItem GetObservationOverviewItemValues(IEnumerable<SheetPropertyView> properties, ObservationOverviewItem item)
		{
			// An item whose values are not cached is returned unchanged, keeping its previous
			// cells.
			var itemId = item.ItemId;
			if (!TryGetItemPropertyValues(itemId, out var valueMap))
			{
				return item;
			}

			//fill item with property values
			item.ObservationOverviewValues.Clear();

			var propertyViews = properties.ToArray();
			string lastItemPropertyId = null;
			// Finds the last item column directly followed by a non-item column. For example,
			// columns A(item), B(item), C(subitem) mark B; if no item column is followed by a
			// non-item column, none is marked.
			for (var i = propertyViews.Length - 1; i >= 1; i--)
			{
				var currentProperty = propertyViews[i];
				var prevProperty = propertyViews[i - 1];
				if (!currentProperty.IsItemProperty && prevProperty.IsItemProperty)
				{
					lastItemPropertyId = prevProperty.PropertyId;
					break;
				}
			}

			foreach (var property in propertyViews)
			{
				var propertyId = property.PropertyId;
				var propertyValueTemp = GetPropertyValue(itemId, propertyId);
				// A cell is editable when a parent meets an item column or a subitem meets a
				// subitem column.
				var allowEdit = item.IsParentItem && property.IsItemProperty || item.IsSubitem && property.IsSubitemProperty;

				var value = new ObservationOverviewValue
				{
					PropertyId = propertyId,
					ItemId = itemId,
					AllowEdit = allowEdit,
					IsLastItemProperty = propertyId == lastItemPropertyId,
					PropertyValueDisplayValue = propertyValueTemp == null ? string.Empty : GetPropertyValueDisplayValue(propertyValueTemp.PropertyValue, property),
					HasPhoto = GetPhotosForItemAndProperty(itemId, propertyId).Any()
				};

				item.ObservationOverviewValues.Add(value);
			}

			return item;
		}

		public ListViewSheetItem GetNextItemListViewSheetItem()
		{
			if (RefinedListViewSheetItems.Count == 0)
			{
				// Throws when the refined list is empty.
				throw new ApplicationException("");
			}

			var currentPosition = FindCurrentItemIndex();
			// Wraps to the first row after the last; a selection not in the list (index -1) also
			// gives the first row.
			var nextPos = currentPosition + 1;
			if (nextPos >= RefinedListViewSheetItems.Count)
			{
				nextPos = 0;
			}

			return RefinedListViewSheetItems[nextPos];
		}

		public ListViewSheetItem GetPreviousItemListViewSheetItem()
		{
			if (RefinedListViewSheetItems.Count == 0)
			{
				// Returns null when the refined list is empty.
				return null;
			}

			var currentPosition = FindCurrentItemIndex();
			// Wraps to the last row before the first; a selection not in the list gives -2, which
			// also wraps to the last row.
			var nextPos = currentPosition - 1;
			if (nextPos < 0)
			{
				nextPos = RefinedListViewSheetItems.Count - 1;
			}

			return RefinedListViewSheetItems[nextPos];
		}

		public bool IsUserAllowedToDeletePhoto(string propertyId, string photoId)
		{
			var observationRoundId = GetPropertyObservationRoundId(propertyId, Sheet.ObservationRoundId);

			Photo photo;
			ItemPropertyPhoto link;
			using (var ctx = Context.DbContextFactory.Create())
			{
				// Deletion is allowed only for a photo owned by the sheet's user, linked to the
				// selected item, property and round, and still flagged for upload.
				photo = ctx.Find<Photo>(p => p.PhotoId == photoId && p.UserId == Sheet.UserId);
				link = ctx.Find<ItemPropertyPhoto>(i => i.PhotoId == photoId && i.PropertyId == propertyId && i.ItemId == SelectedItemId && i.ObservationRoundId == observationRoundId);
			}

			if (photo != null && link != null && link.PhotoNeedsToBeUploaded)
			{
				return true;
			}

			return false;
		}

		public void RestoreSheetRefinementSettings()
		{
			// Copies the snapshot back into the live settings object and reapplies its
			// visible-column lists to the properties.
			_sheetRefinementSettings.CopyFrom(_previousSheetRefinementSettings);
			ApplySheetRefinementSettings();
		}

		public ListViewSheetItem GetParentOfSelectedItem()
		{
			if (SelectedListViewSheetItem == null)
			{
				Log.Warn(m => m("GetParentOfSelectedItem - selected list view sheet item not set"));
				return null;
			}

			if (SelectedListViewSheetItem.Item.IsParentItem)
			{
				return SelectedListViewSheetItem;
			}

			// Walks back through the full list to the nearest parent; a selection not in the list
			// gives index -1 and no parent.
			var currentItemIndex = ListViewSheetItems.IndexOf(SelectedListViewSheetItem);
			while (currentItemIndex > 0)
			{
				var item = ListViewSheetItems[--currentItemIndex];
				if (item.Item.IsParentItem)
				{
					return item;
				}
			}

			Log.Debug(m => m("GetParentOfSelectedItem - parent not found"));
			return null;
		}

		public List<ListViewSheetItem> GetSubitemDisplayValues(ListViewSheetItem parentItem)
		{
			var subItems = new List<ListViewSheetItem>();
			// Collects the subitem rows right after the parent in the full list. A parent not in
			// the list gives position 0, which the loop condition rejects, so the result is empty.
			var currentPosition = ListViewSheetItems.IndexOf(parentItem) + 1;

			while (currentPosition > 0 && currentPosition < ListViewSheetItems.Count && ListViewSheetItems[currentPosition].Item.IsSubitem)
			{
				subItems.Add(ListViewSheetItems[currentPosition++]);
			}

			return subItems;
		}

		public ItemExtraInfo GetItemExtraInfo(string itemId)
		{
			using (var ctx = Context.DbContextFactory.Create())
			{
				return ctx.GetItemExtraInfo(itemId);
			}
		}

		/// <summary>
		/// Returned by CreateSubitem and DeleteSubitem: the row to select and its refined-list
		/// index, with -1 when it cannot be placed.
		/// </summary>
		public class SubitemActionResult
		{
			private readonly int _index;
			private readonly ListViewSheetItem _listViewSheetItem;

			public SubitemActionResult(ListViewSheetItem listViewSheetItem, int index)
			{
				_listViewSheetItem = listViewSheetItem;
				_index = index;
			}

			public ListViewSheetItem ListViewSheetItem
			{
				get { return _listViewSheetItem; }
			}

			public int Index
			{
				get { return _index; }
			}
		}

		/// <summary>
		/// Returned by UpdateSubitem: the reordered subitem block, the refined index of its first
		/// row (-1 if filtered out), and the edited row.
		/// </summary>
		public class SubitemUpdateResult
		{
			private readonly int _startIndex;
			private readonly ListViewSheetItem _updatedListViewSheetItem;
			private readonly List<ListViewSheetItem> _updatedListViewSheetItems;

			public SubitemUpdateResult(int startIndex, List<ListViewSheetItem> updatedListViewSheetItems, ListViewSheetItem updatedListViewSheetItem)
			{
				_startIndex = startIndex;
				_updatedListViewSheetItems = updatedListViewSheetItems;
				_updatedListViewSheetItem = updatedListViewSheetItem;
			}

			public int StartIndex
			{
				get { return _startIndex; }
			}

			public List<ListViewSheetItem> UpdatedListViewSheetItems
			{
				get { return _updatedListViewSheetItems; }
			}

			public ListViewSheetItem UpdatedListViewSheetItem
			{
				get { return _updatedListViewSheetItem; }
			}
		}
	}
}
