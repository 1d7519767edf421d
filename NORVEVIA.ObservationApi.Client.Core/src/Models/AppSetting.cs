/*
 * Holds one setting as a pair of name and string value.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class AppSetting {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
