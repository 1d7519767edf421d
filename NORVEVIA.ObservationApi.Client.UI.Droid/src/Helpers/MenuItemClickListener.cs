using System;
using Android.Views;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers
{
    /// <summary>
    /// A menu item click listener around a function; its result tells whether the click was
    /// handled.
    /// </summary>
    public class MenuItemClickListener : Java.Lang.Object, IMenuItemOnMenuItemClickListener
    {
        private readonly Func<bool> _func;

        public MenuItemClickListener(Func<bool> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }
            _func = func;
        }

        public bool OnMenuItemClick(IMenuItem item)
        {
            return _func();
        }
    }
}
