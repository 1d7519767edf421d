/*
 * Pairs an item's display text with its extra info values.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class ItemExtraInfoDisplayData
    {
        public string DisplayValue { get; set; }

        public ItemExtraInfoValue[] ExtraInfoValues { get; set; }
    }
}
