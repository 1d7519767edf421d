// Stand-in for the Android host: menus (options menu, action mode menu), built from menu XML or
// from code; the device shows the items and selects them (Device.SelectMenuItem).
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.Views
{
    public interface IMenu
    {
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        bool IsEnabled { get; }
        bool IsVisible { get; }
        View ActionView { get; }
        bool CollapseActionView();
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener);
        void SetShowAsAction(ShowAsAction actionEnum);
    }

    public interface IMenuItemOnMenuItemClickListener
    {
        bool OnMenuItemClick(IMenuItem item);
    }

    public class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<MenuItem> _items = new List<MenuItem>();

        public IMenuItem Add(string title)
        {
            return Add(0, 0, 0, title);
        }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            // The groupId is not kept on the item, whereas Android stores it with the item.
            var item = new MenuItem(itemId, order, title);
            var index = _items.FindLastIndex(i => i.Order <= order) + 1;
            _items.Insert(index, item);
            return item;
        }

        public IMenuItem FindItem(int id)
        {
            return _items.FirstOrDefault(i => i.ItemId == id);
        }

        public IMenuItem GetItem(int index)
        {
            return _items[index];
        }

        public int Size()
        {
            return _items.Count;
        }

        public void Clear()
        {
            _items.Clear();
        }
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal MenuItem(int itemId, int order, string title)
        {
            ItemId = itemId;
            Order = order;
            Title = title;
        }

        public int ItemId { get; }
        public int Order { get; }
        public string Title { get; set; }
        public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(Title);
        public bool IsEnabled { get; private set; } = true;
        public bool IsVisible { get; private set; } = true;
        public int IconResource { get; private set; }
        public ShowAsAction ShowAsAction { get; private set; }
        public View ActionView { get; internal set; }
        public bool IsActionViewExpanded { get; private set; }
        internal IMenuItemOnMenuItemClickListener ClickListener { get; private set; }

        public bool CollapseActionView()
        {
            var wasExpanded = IsActionViewExpanded;
            IsActionViewExpanded = false;
            return wasExpanded;
        }

        /// <summary>
        /// The device opens the item's action view (the search box).
        /// </summary>
        public bool ExpandActionView()
        {
            IsActionViewExpanded = ActionView != null;
            return IsActionViewExpanded;
        }

        public IMenuItem SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            return this;
        }

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }

        public IMenuItem SetIcon(int iconRes)
        {
            IconResource = iconRes;
            return this;
        }

        public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener menuItemClickListener)
        {
            ClickListener = menuItemClickListener;
            return this;
        }

        public void SetShowAsAction(ShowAsAction actionEnum)
        {
            ShowAsAction = actionEnum;
        }

        public override string ToString()
        {
            return Title;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context _context;

        internal MenuInflater(Context context)
        {
            _context = context;
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            LayoutBuilder.InflateMenu(_context, menuRes, menu);
        }
    }

    /// <summary>
    /// The contextual action bar of a list in multiple-choice-modal mode.
    /// </summary>
    public class ActionMode : Java.Lang.Object
    {
        private readonly Android.Widget.AbsListView _list;

        internal ActionMode(Context context, Android.Widget.AbsListView list)
        {
            _list = list;
            MenuInflater = new MenuInflater(context);
        }

        public MenuInflater MenuInflater { get; }

        public IMenu Menu { get; } = new Menu();

        public bool IsFinished { get; private set; }

        internal Android.Widget.AbsListView.IMultiChoiceModeListener Listener => _list.MultiChoiceModeListener;

        public void Finish()
        {
            if (IsFinished)
                return;
            IsFinished = true;
            _list.OnActionModeFinished(this);
        }
    }
}
