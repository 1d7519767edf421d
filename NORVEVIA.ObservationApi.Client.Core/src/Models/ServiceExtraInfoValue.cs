/*
 * One extra entry of service information, a key and a value with an integer Sequence.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class ServiceExtraInfoValue {
        public int Sequence { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
