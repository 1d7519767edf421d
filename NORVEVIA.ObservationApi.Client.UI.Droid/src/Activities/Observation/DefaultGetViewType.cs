/*
 * Maps a property type id to the Android view class that edits values of that type, so a caller
 * can create the matching editor for each property. Any id that matches no case, including null,
 * falls back to GenericValueView.
 */
using NORVEVIA.ObservationApi.Client.Core;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class DefaultGetViewType : IGetViewType
    {
        public System.Type GetViewTypeForPropertyTypeId(string propertyTypeId)
        {
            switch (propertyTypeId)
            {
                case PropertyTypeConstants.Integer:
                    return typeof(IntegerView);

                case PropertyTypeConstants.String:
                    return typeof(StringView);

                case PropertyTypeConstants.Decimal:
                    return typeof(DecimalView);

                case PropertyTypeConstants.Boolean:
                    return typeof(BooleanView);

                case PropertyTypeConstants.Datetime:
                    return typeof(DatetimeView);

                case PropertyTypeConstants.Codetablevalue:
                    return typeof(CodeTableValueView);

                // Unknown ids get a placeholder view rather than an exception.
                default:
                    return typeof(GenericValueView);
            }
        }
    }
}
