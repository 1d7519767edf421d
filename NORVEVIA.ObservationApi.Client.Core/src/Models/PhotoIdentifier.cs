namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    /// <summary>
    /// A photo taken for an item, property and observation round, before its Photo row exists.
    /// </summary>
    public class PhotoIdentifier
    {
        public string ItemId { get; set; }
        public string PropertyId { get; set; }
        public string ObservationRoundId { get; set; }
        public string FileName { get; set; }
    }
}
