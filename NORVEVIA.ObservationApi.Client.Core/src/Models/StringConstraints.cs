namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class StringConstraints : PropertyConstraints, IDbTable {
        public int? MaxLength { get; set; }

        /// <remarks> Op het moment van dit schrijven (5/7 2012) werd <see cref="RegEx"/> niet gebruikt. </remarks>
        public string RegEx { get; set; }
    }
}
