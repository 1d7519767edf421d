namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class PropertyValueError : IDbTable {
        public string PropertyValueErrorId { get; set; }
        public string PropertyValueId { get; set; }
        public int ErrorCode { get; set; }
        public string Message { get; set; }
    }
}
