/*
 * Looks up English translations in embedded JSON resources named after an app, and falls back to
 * the default file when the app's own file has no entry. The app name is lowercased and replaced
 * by the default unless it is one of the allowed names. Each lookup reads and parses the resource
 * again, and a missing or empty resource leaves the text unchanged.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using Newtonsoft.Json.Linq;

namespace NORVEVIA.ObservationApi.Client.Core.Translations
{
	public class Translator
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
		private static readonly string[] AllowedAppNames = { "mercado", "ebridafield" };
		private const string DefaultAppName = "default";
		private const string LanguageCode = "en";
		private readonly string _appName;

		public Translator(string appName)
		{
			_appName = CheckAppName(appName);
		}

		public string Translate(string text, bool upperCaseFirstChar = false)
		{
			return Translate(_appName, text, upperCaseFirstChar);
		}

		public static string Translate(string appName, string text, bool upperCaseFirstChar = false)
		{
			appName = CheckAppName(appName);
			var result = TryGetTranslation(appName, text);
			// The fallback is detected by the result still equalling the input, so an entry that
			// maps a key to itself also triggers the default lookup. Example: Translate("x",
			// "Save") turns "x" into "default", so no second lookup runs.
			if (result == text && !string.IsNullOrEmpty(appName) && appName.ToLower() != DefaultAppName)
			{
				// there is no transalations i custom file, but we try the default
				result = TryGetTranslation(DefaultAppName, text);
			}
			if (upperCaseFirstChar)
			{
				return FirstCharToUpper(result);
			}
			return result;
		}

		/// <summary>
		/// Throws ArgumentNullException for null or empty text. It returns the text itself when the
		/// resource is missing or has no matching key, and keys are matched case-sensitively.
		/// </summary>
		private static string TryGetTranslation(string appName, string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				throw new ArgumentNullException(nameof(text));
			}

			var jsonString = GetTranslationsJsonString(appName);
			if (string.IsNullOrEmpty(jsonString))
			{
				return text;
			}

			var translations = JObject.Parse(jsonString);
			JToken translationToken;
			var result = text;
			if (translations.TryGetValue(text, out translationToken))
			{
				result = (string)translationToken;
			}
			return result;
		}

		/// <summary>
		/// Because it throws on empty input, an entry whose value is empty or null makes Translate
		/// throw when upperCaseFirstChar is set.
		/// </summary>
		private static string FirstCharToUpper(string input)
		{
			if (string.IsNullOrEmpty(input))
			{
				throw new ArgumentNullException(nameof(input));
			}

			var characterArray = input.ToCharArray();
			characterArray[0] = char.ToUpperInvariant(characterArray[0]);
			return new string(characterArray);
		}

		private static string GetTranslationsJsonString(string appName)
		{
			if (string.IsNullOrEmpty(appName))
			{
				appName = DefaultAppName;
			}
			// Example: the app name "default" resolves to the resource
			// NORVEVIA.ObservationApi.Client.Core.Droid.Translations.default_en.json.
			return GetFile(GetFileName(appName.ToLower()));
		}

		private static string GetFileName(string appName)
		{
			return $"{appName}_{LanguageCode}.json";
		}

		private static string CheckAppName(string appName)
		{
			if (string.IsNullOrEmpty(appName))
			{
				return DefaultAppName;
			}

			// The comparison uses the lowercase name, so an allowed name in mixed case is accepted
			// and returned in lowercase.
			return AllowedAppNames.Contains(appName.ToLower()) ? appName.ToLower() : DefaultAppName;
		}

		private static string GetFile(string fileName)
		{
			return GetResourceFile($"NORVEVIA.ObservationApi.Client.Core.Droid.Translations.{fileName}");
		}

		private static string GetResourceFile(string resourceName)
		{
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
			Log.Error(m => m($"Error getting translation file: {resourceName}"));
			return null;
		}
	}
}
