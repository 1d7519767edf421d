/*
 * Holds a sheet's refinement choice, its item and subitem sort options and three ordered lists of
 * visible property ids, and gives them value semantics. CopyFrom takes another instance's values,
 * building fresh sort-option objects but sharing the id arrays. Equals compares field by field and
 * the id arrays element by element in order, while GetHashCode folds those arrays by content.
 */
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core
{

	public class SheetRefinementSettings
	{
		/// <summary>
		/// Throws on a null source at the first property read. The id arrays are assigned by
		/// reference, so later edits to their elements show in both instances.
		/// </summary>
		public void CopyFrom(SheetRefinementSettings source)
		{
			ItemRefinement = source.ItemRefinement;
			// New instances keep this object from holding the same sort-option objects as the
			// source.
			var itemSortOptions = new SheetRefinementItemSortOptions();
			itemSortOptions.CopyFrom(source.ItemSortOptions);
			ItemSortOptions = itemSortOptions;
			var subitemSortOptions = new SheetRefinementSubitemSortOptions();
			subitemSortOptions.CopyFrom(source.SubitemSortOptions);
			SubitemSortOptions = subitemSortOptions;
			VisibleItemPropertyIds = source.VisibleItemPropertyIds;
			VisibleSubitemPropertyIds = source.VisibleSubitemPropertyIds;
			VisibleOverviewPropertyIds = source.VisibleOverviewPropertyIds;
		}

		public ItemRefinement ItemRefinement { get; set; }

		public SheetRefinementItemSortOptions ItemSortOptions { get; set; }

		public SheetRefinementSubitemSortOptions SubitemSortOptions { get; set; }

		public string[] VisibleItemPropertyIds { get; set; }

		public string[] VisibleSubitemPropertyIds { get; set; }

		public string[] VisibleOverviewPropertyIds { get; set; }

		protected bool Equals(SheetRefinementSettings other)
		{
			// Sort options are compared by their three fields, not by their own Equals. Id arrays
			// must match in length and order, so ["a","b"] differs from ["b","a"]. Both sides need
			// non-null sort options and arrays.
			return ItemRefinement == other.ItemRefinement && ItemSortOptions.SortOrder == other.ItemSortOptions.SortOrder &&
				   ItemSortOptions.SubitemSortOrder == other.ItemSortOptions.SubitemSortOrder &&
				   string.Equals(ItemSortOptions.SortPropertyId, other.ItemSortOptions.SortPropertyId) &&
				   SubitemSortOptions.SortOrder == other.SubitemSortOptions.SortOrder &&
				   SubitemSortOptions.SubitemSortOrder == other.SubitemSortOptions.SubitemSortOrder &&
				   string.Equals(SubitemSortOptions.SortPropertyId, other.SubitemSortOptions.SortPropertyId) &&
				   VisibleItemPropertyIds.SequenceEqual(other.VisibleItemPropertyIds) &&
				   VisibleSubitemPropertyIds.SequenceEqual(other.VisibleSubitemPropertyIds) &&
				   VisibleOverviewPropertyIds.SequenceEqual(other.VisibleOverviewPropertyIds);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// Requires an exact type match, so an instance of a derived class never equals a
			// base-class instance here.
			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((SheetRefinementSettings) obj);
		}

		public override int GetHashCode()
		{
			// Each step multiplies by 397 and XORs the next field; the id arrays are hashed by their
			// contents, as Equals compares them. Overflow wraps in the default unchecked context.
			int hashCode = (int) ItemRefinement;
			hashCode = (hashCode * 397) ^ (ItemSortOptions != null ? ItemSortOptions.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ (SubitemSortOptions != null ? SubitemSortOptions.GetHashCode() : 0);
			// A null array, an empty array and [null, null] all contribute 0, since (0*397)^0 = 0
			// at each step.
			hashCode = (hashCode * 397) ^ (VisibleItemPropertyIds != null ? VisibleItemPropertyIds.Aggregate(0, (hash, id) => (hash * 397) ^ (id != null ? id.GetHashCode() : 0)) : 0);
			hashCode = (hashCode * 397) ^ (VisibleSubitemPropertyIds != null ? VisibleSubitemPropertyIds.Aggregate(0, (hash, id) => (hash * 397) ^ (id != null ? id.GetHashCode() : 0)) : 0);
			hashCode = (hashCode * 397) ^ (VisibleOverviewPropertyIds != null ? VisibleOverviewPropertyIds.Aggregate(0, (hash, id) => (hash * 397) ^ (id != null ? id.GetHashCode() : 0)) : 0);

			return hashCode;
		}
	}
}
