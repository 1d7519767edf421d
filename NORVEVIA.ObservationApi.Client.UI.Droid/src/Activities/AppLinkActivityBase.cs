/*
 * Handles an incoming app link that carries new app settings. OnCreate builds a presenter from the
 * context registered under the subclass's ContextId. When the launching intent carries data, it
 * checks runtime permissions before handing the link text to the presenter, through the checker's
 * callback or through OnRequestPermissionsResult. The presenter then drives the screen by calling
 * back the view methods. These are dialogs that finish the activity, delete data or move on to
 * login, and SaveNewSettings, which stores the URL and API key the presenter exposes.
 */
using Android.App;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Login;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities
{
    public abstract class AppLinkActivityBase : Activity, IAppLinkView
    {
        private IAppLinkPresenter _presenter;
        /// <summary>
        /// Throws instead of returning null, so any view callback that runs before
        /// CreateAppLinkPresenter fails with a clear message.
        /// </summary>
        private IAppLinkPresenter Presenter
        {
            get
            {
                if (_presenter == null)
                {
                    throw new System.ApplicationException("Presenter cannot be null");
                }
                return _presenter;
            }
            set
            {
                _presenter = value;
            }
        }

        /// <summary>
        /// Subclasses supply the id of a registered context; it selects the presenter here and is
        /// passed on to the login screen.
        /// </summary>
        protected abstract string ContextId { get; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The presenter is created before the intent check because the permission callback and
            // every dialog handler reach it through Presenter.
            CreateAppLinkPresenter();

            // An intent with no data string still gets a presenter, but the presenter is never
            // called and no content view is set here.
            if (!string.IsNullOrEmpty(Intent.DataString))
            {
                // CheckIntentForAppLink is passed as the callback; when a permission request is
                // raised instead, its result returns through OnRequestPermissionsResult, which
                // calls the same method.
                ObsApiPermissionsChecker.CheckRequiredRuntimePermissions(this, CheckIntentForAppLink, null);
            }
        }

        private void CheckIntentForAppLink()
        {
            Presenter.OnApplinkReceived(this, Intent.DataString);
        }

        private void CreateAppLinkPresenter()
        {
            var context = ObservationApiContextManager.Instance.GetContext(ContextId);
            if (context == null)
            {
                throw new System.ApplicationException(string.Format("Unable to create presenter. No context with id {0}", ContextId));
            }
            Presenter = context.CreateAppLinkPresenter();
        }

        public void ShowWarningDialog(string message)
        {
            // Not cancelable, so the user must choose: delete existing data and keep the new
            // settings through the presenter, or drop the link and go to login.
            new AlertDialog.Builder(this)
                .SetTitle("App configuration")
                .SetMessage(message)
                .SetPositiveButton("Delete all data and continue", (sender, args) =>
                {
                    DeleteAllDataAndContinue();
                })
                .SetNegativeButton("Cancel", (sender, args) =>
                {
                    StartLoginActivity();
                })
                .SetCancelable(false)
                .Show();
        }

        private void DeleteAllDataAndContinue()
        {
            Presenter.RemoveAllDataAndSaveNewSettings(this);
        }

        /// <summary>
        /// ShowError and ShowInvalidUriError close this activity on OK without starting login.
        /// </summary>
        public void ShowError(string text)
        {
            new AlertDialog.Builder(this)
                .SetTitle("Error")
                .SetMessage(text)
                .SetCancelable(false)
                .SetPositiveButton("OK", (sender, args) => Finish())
                .Show();
        }

        public void ShowInvalidUriError(string message)
        {
            new AlertDialog.Builder(this)
                .SetTitle("Invalid settings URL")
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton("OK", (sender, args) => Finish())
                .Show();
        }

        /// <summary>
        /// The already-configured and success dialogs both lead to login on OK.
        /// </summary>
        public void ShowAlreadyConfiguredDialog(string message)
        {
            new AlertDialog.Builder(this)
                .SetTitle("Already configured")
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton("OK", (sender, args) => StartLoginActivity())
                .Show();
        }

        public void ShowSuccessDialog(string message)
        {
            new AlertDialog.Builder(this)
                .SetTitle("App configured")
                .SetMessage(message)
                .SetPositiveButton("OK", (sender, args) => StartLoginActivity())
                .SetCancelable(false)
                .Show();
        }

        public void SaveNewSettings()
        {
            // Commit writes both values synchronously, so they are stored before the presenter
            // continues.
            var editor = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext).Edit();
            editor.PutString("configuration_connection_backenduri", Presenter.Url);
            editor.PutString("configuration_api_key", Presenter.ApiKey);
            editor.Commit();
        }
        
        private void StartLoginActivity()
        {
            // BeforeStartLogin runs before the login activity is launched.
            Presenter.BeforeStartLogin();
            var intent = LoginActivity.NewInstance(this, ContextId);
            // ClearTop with SingleTop reuses a LoginActivity already in the task and removes the
            // activities above it, instead of stacking a new one; Finish then removes this screen.
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            StartActivity(intent);
            Finish();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Results of other requests are ignored, and when CheckPermissionGrantResults returns
            // false the link is not passed on.
            if (requestCode == ObsApiPermissionsChecker.RequestPermissionsId)
            {
                if (ObsApiPermissionsChecker.CheckPermissionGrantResults(grantResults, this))
                {
                    CheckIntentForAppLink();
                }
            }
        }
    }
}
