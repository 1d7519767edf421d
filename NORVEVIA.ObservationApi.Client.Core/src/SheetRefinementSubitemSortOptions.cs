/*
 * Sort options for subitems, with the subitem order fixed at Default. The getter always returns
 * Default, and the setter ignores every value and logs any value other than Default.
 */
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core
{
	public class SheetRefinementSubitemSortOptions : SheetRefinementSortOptions
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

		public override SubitemSortOrder SubitemSortOrder
		{
			get => SubitemSortOrder.Default;
			set
			{
				if (value != SubitemSortOrder.Default)
				{
					Log.Info(m => m("It is not allowed to set SubitemSortOrder to {0} for SheetRefinementSubitemSortOptions - subitems cannot have subitems", value));
				}
			}
		}

		/// <summary>
		/// Unlike the item variant, the source's subitem order is not copied, since this type can
		/// hold nothing but Default.
		/// </summary>
		public override void CopyFrom(SheetRefinementSortOptions original)
		{
			SortPropertyId = original.SortPropertyId == null ? null : new string(original.SortPropertyId.ToCharArray());
			SortOrder = original.SortOrder;
		}
	}
}
