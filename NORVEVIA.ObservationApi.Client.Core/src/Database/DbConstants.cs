/*
 * Builds per-user container ids by appending the user id to a fixed base, joined with a hyphen.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Database
{
	public static class DbConstants
	{
		private const string DefaultsItemContainerIdBase = "d97be839-2a57-45b1-9b2c-32a4aea89867";

		public static string GetDefaultsContainerId (string userId)
		{
			return string.Format ("{0}-{1}", DefaultsItemContainerIdBase, userId);
		}
	}
}
