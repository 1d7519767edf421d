using Android.Content;
using NORVEVIA.ObservationApi.Client.UI.Droid;

namespace QuaviNor.Droid
{
    /// <summary>
    /// The app's settings: everything comes from the UI library's Android settings; the app adds
    /// the images of its login screen (drawable resource names).
    /// </summary>
    public class DalmeliaObservationApiSettings : AndroidObservationApiSettings
    {
        public DalmeliaObservationApiSettings(Context applicationContext, string applicationName, string applicationVersion, string logManagerUri, string publicDirectory)
            : base(applicationContext, applicationName, applicationVersion, logManagerUri, publicDirectory)
        {
        }

        public override string LoginBackgroundName => "login_background";

        public override string LoginLogoName => "login_logo";
    }
}
