// Stand-in for the Android host: Activity, the parts the app calls (Android cannot be had here).
using Android.Content;

namespace Android.App
{
    public partial class Activity : ContextWrapper
    {
        public bool IsFinishing { get; private set; }

        public virtual void Finish()
        {
            IsFinishing = true;
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
        }

        public virtual void RequestPermissions(string[] permissions, int requestCode)
        {
        }
    }
}
