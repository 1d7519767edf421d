using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Login;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bootstrapper
{
    /// <summary>
    /// Subclasses supply ContextId, which selects the context that creates the presenter and that
    /// is handed on to login.
    /// </summary>
    public abstract class SplashScreenActivityBase : Activity, IBootstrapperView
    {
        private IBootstrapperPresenter _presenter;

        private IBootstrapperPresenter Presenter
        {
            get
            {
                if (_presenter == null)
                {
                    throw new ApplicationException("Presenter cannot be null");
                }

                return _presenter;
            }
            set { _presenter = value; }
        }

        protected  abstract string  ContextId { get; }

        protected SplashScreenActivityBase()
        {
        }

        /// <summary>
        /// Per the Android contract, RequestWindowFeature must be called before any content is
        /// added, so it comes before any layout work.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            CreateBootstrapperPresenter();
        }

        private void CreateBootstrapperPresenter()
        {
            var context = ObservationApiContextManager.Instance.GetContext(ContextId);

            if (context == null)
            {
                throw new ApplicationException(string.Format("Unable to create presenter. No context with id {0}", ContextId));
            }

            Presenter = context.CreateBootstrapperPresenter();
        }

        /// <summary>
        /// Permission checking runs on each resume. When everything is already granted, the
        /// callback starts the presenter and opens login. The resume that follows a grant finds
        /// the splash already finishing, as OnRequestPermissionsResult has opened login.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (IsFinishing)
                return;

            ObsApiPermissionsChecker.CheckRequiredRuntimePermissions(this, () =>
                                                                         {
                                                                             Presenter.OnCreate();
                                                                             OpenLoginActivity();
                                                                         });
        }

        /// <summary>
        /// Finishes the splash so Back from login does not return here.
        /// </summary>
        void OpenLoginActivity()
        {
            var intent = LoginActivity.NewInstance(ApplicationContext, ContextId);
            StartActivity(intent);

            Finish();
        }

        /// <summary>
        /// Only the permission checker's request code is handled; other codes
        /// are ignored. When a grant is denied, the screen stays open and nothing more happens
        /// here.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode != ObsApiPermissionsChecker.RequestPermissionsId)
                return;

            var grantSucceeded = ObsApiPermissionsChecker.CheckPermissionGrantResults(grantResults, this);
            
            if (!grantSucceeded)
            {
                return;
            }

            // All required permissions have been granted.
            Presenter.OnCreate();
            OpenLoginActivity();            
        }
    }
}
