/*
 * Version data of a service with extra info and app settings, each kept both as a JSON string
 * column and as an array that SQLite does not map. Both arrays read as empty instead of null when
 * unset, so GetAppSettingValue can scan them without a null check.
 */
using SQLite;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core.Models {
    /// <summary>
    /// Bevat versie informatie van de Observation API service en
    /// een set met extra (geef eenvoudig key, value) informatie.
    /// </summary>
    public class ServiceInformation {
        ServiceExtraInfoValue[] _extraInfoValues;
        AppSetting[] _appSettings;

        public string ServiceId { get; set; }

        public string Version { get; set; }

        public string MinimumComponentVersion { get; set; }

        public string ExtraInfoValuesJsonData { get; set; }

        [Ignore]
        public ServiceExtraInfoValue[] ExtraInfoValues {
            get { return _extraInfoValues ?? new ServiceExtraInfoValue[0]; }
            set { _extraInfoValues = value; }
        }

        public string AppSettingsJsonData { get; set; }

        [Ignore]
        public AppSetting[] AppSettings {
            get { return _appSettings ?? new AppSetting[0]; }
            set { _appSettings = value; }
        }

        /// <summary>
        /// Returns the value of the first setting whose name matches exactly, with case counted, or
        /// null when none matches, and any later duplicates are ignored.
        /// </summary>
        public string GetAppSettingValue(string name) {
            var setting = AppSettings.FirstOrDefault(x => x.Name == name);
            if (setting != null) {
                return setting.Value;
            }

            return null;
        }

        public string ETag { get; set; }
    }
}
