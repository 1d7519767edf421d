using System.IO;
using System.Reflection;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core.TipsModels
{
	public class TipsLoader
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Throws if the resource is missing or empty, because GetResourceFile then returns null
		/// and Tips is read from the result.
		/// </summary>
		public static TipsCollection GetTipsCollection()
		{
			//Deserialize JSON string into TipsCollection
			var tips = JsonConverter.Deserialize<TipsCollection>(GetTipsAsset());
			//That are for Android
			tips.Tips = tips.Tips.Where(t => t.Android).ToList();
			//and return the list
			return tips;
		}

		//Load the JSON file filled with tips
		private static string GetTipsAsset()
		{
			return GetResourceFile("NORVEVIA.ObservationApi.Client.Core.Droid.Tips.tips.json");
		}

		//Get the tips file and return the content
		private static string GetResourceFile(string resourceName)
		{
			// The resource name must match the embedded file's namespace path exactly, otherwise
			// the stream is null.
			using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
			{
				if (stream != null)
				{
					using (var reader = new StreamReader(stream))
					{
						var result = reader.ReadToEnd();
						if (!string.IsNullOrEmpty(result))
						{
							return result;
						}
					}
				}
			}
			// Reached for a missing resource and for an empty file alike.
			Log.Error(m => m($"Error getting tips file: {resourceName}"));
			return null;
		}
	}
}
