/*
 * Checks Android runtime permissions, by default storage read and write and camera. Below Android
 * M the action runs straight away. On M and later it runs only if every permission is already
 * granted; otherwise all listed permissions are requested with RequestPermissionsId, and the reply
 * must be passed to CheckPermissionGrantResults, which closes the activity when any permission is
 * denied.
 */
using System;
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

namespace NORVEVIA.ObservationApi.Client.Core.Droid
{
    public static class ObsApiPermissionsChecker
    {
        public const int RequestPermissionsId = 1001;
        private static readonly string[] RequiredRuntimePermissions =
        {
            Manifest.Permission.ReadExternalStorage,
            Manifest.Permission.WriteExternalStorage,
            Manifest.Permission.Camera,
        };

        public static void CheckRequiredRuntimePermissions(Activity activity, Action onPermissionsOkAction, string[] permissionsToCheck = null)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                var permissionsToUse = permissionsToCheck ?? RequiredRuntimePermissions;
                var hasAllPermissions = true;
                foreach (var requiredPermission in permissionsToUse)
                {
                    if (activity.CheckSelfPermission(requiredPermission) != Permission.Granted)
                    {
                        hasAllPermissions = false;
                        break;
                    }
                }
                if (hasAllPermissions)
                {
                    onPermissionsOkAction();
                }
                else
                {
                    // The whole list is requested, including permissions already granted, and
                    // onPermissionsOkAction is not called here.
                    activity.RequestPermissions(permissionsToUse, RequestPermissionsId);
                }
            }
            else
            {
                onPermissionsOkAction();
            }
        }

        public static bool CheckPermissionGrantResults(Permission[] grantResults, Activity activity)
        {
            var allGranted = true;
            // An empty grantResults array, which Android returns when the request is interrupted,
            // counts as all granted.
            foreach (var grantResult in grantResults)
            {
                if (grantResult != Permission.Granted)
                {
                    allGranted = false;
                }
            }
            if (!allGranted)
            {
                CloseAppAndShowToastToUser(activity);
            }
            return allGranted;
        }

        private static void CloseAppAndShowToastToUser(Activity activity)
        {
            Toast.MakeText(activity, "This app cannot function without these permissions. Please accept all of them. Go to application info to activate them manually", ToastLength.Long).Show();
            // Finish closes only this activity, after the toast is queued.
            activity.Finish();
        }
    }
}
