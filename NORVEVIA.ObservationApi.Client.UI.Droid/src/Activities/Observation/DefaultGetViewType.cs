using NORVEVIA.ObservationApi.Client.Core;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class DefaultGetViewType : IGetViewType
    {
        /// <summary>
        /// Maps a property type id to the view class that edits it. The match is exact and
        /// case-sensitive.
        /// </summary>
        public System.Type GetViewTypeForPropertyTypeId(string propertyTypeId)
        {
            switch (propertyTypeId)
            {
                case "integer":
                    return typeof(IntegerView);

                case "string":
                    return typeof(StringView);

                case "decimal":
                    return typeof(DecimalView);

                case "boolean":
                    return typeof(BooleanView);

                case "datetime":
                    return typeof(DatetimeView);

                case "codetablevalue":
                    return typeof(CodeTableValueView);

                default:
                    // Unknown ids get the placeholder view instead of an error.
                    return typeof(GenericValueView);
            }
        }
    }
}
