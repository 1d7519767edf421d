/*
 * Sort options for top-level items, with a subitem order that can be set. CopyFrom copies the
 * subitem order, the sort order and a new string instance of the sort property id, and a null id
 * stays null.
 */
namespace NORVEVIA.ObservationApi.Client.Core
{
	public class SheetRefinementItemSortOptions : SheetRefinementSortOptions
	{
		private SubitemSortOrder _subItemSortOrder;

		public override SubitemSortOrder SubitemSortOrder
		{
			get => _subItemSortOrder;
			set
			{
				_subItemSortOrder = value;
			}
		}

		public override void CopyFrom(SheetRefinementSortOptions original)
		{
			_subItemSortOrder = original.SubitemSortOrder;
			SortPropertyId = original.SortPropertyId == null ? null : new string(original.SortPropertyId.ToCharArray());
			SortOrder = original.SortOrder;
		}
	}
}
