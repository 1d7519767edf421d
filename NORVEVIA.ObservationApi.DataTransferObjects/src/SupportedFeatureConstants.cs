/*
 * Names the optional features; All lists AddSubitems, the only one defined.
 */
namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public static class SupportedFeatureConstants
    {
        public const string AddSubitems = "subitems.add";
	    public static readonly string[] All = { AddSubitems };
    }
}
