/*
 * Plain data for one tip: platform flags, a title, the full text and an image resource name.
 */
namespace NORVEVIA.ObservationApi.Client.Core.TipsModels
{
	public class Tip
	{
		public bool IOS { get; set; }

		public bool Android { get; set; }

		//Tip Title
		public string Title { get; set; }

		//Tip Content
		public string FullText { get; set; }

		public string ImageResourceName { get; set; }
	}
}
