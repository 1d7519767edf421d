/*
 * Gives sort settings for sheet refinements value equality: two instances are equal only when they
 * share a runtime type, sort order, subitem sort order and sort property id. Subclasses supply the
 * subitem order and copying.
 */
namespace NORVEVIA.ObservationApi.Client.Core
{
    public abstract class SheetRefinementSortOptions
    {
        public string SortPropertyId { get; set; }
        public SortOrder SortOrder { get; set; }
        public abstract SubitemSortOrder SubitemSortOrder { get; set; }
        public abstract void CopyFrom(SheetRefinementSortOptions original);

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match means a subclass never equals a sibling with identical fields.
            if (obj.GetType() != GetType()) return false;
            return Equals((SheetRefinementSortOptions) obj);
        }

        protected bool Equals(SheetRefinementSortOptions other)
        {
            // The static string.Equals treats two null ids as equal.
            return SortOrder == other.SortOrder && SubitemSortOrder == other.SubitemSortOrder && string.Equals(SortPropertyId, other.SortPropertyId);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash combines the three values that Equals compares, so equal instances hash
                // alike.
                var hashCode = (int) SortOrder;
                hashCode = (hashCode * 397) ^ (int) SubitemSortOrder;
                hashCode = (hashCode * 397) ^ (SortPropertyId != null ? SortPropertyId.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
