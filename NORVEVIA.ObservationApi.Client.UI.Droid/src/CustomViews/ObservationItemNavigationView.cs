/*
 * Bar that shows the current observation item and lets the user step to the previous or next item
 * or open a dialog with the item's details. Every action goes through the observation presenter,
 * looked up on each access by casting the hosting Context to IHasObservationPresenter.
 * SelectedItemChanged refreshes the title and description from the presenter's selected item and
 * then briefly flashes a background highlight. The details dialog receives whatever context id
 * SetContextId last stored.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews
{
    public class ObservationItemNavigationView : FrameLayout
    {
        TextView _currentItemTextView;
        TextView _currentItemDescriptionView;
        string _contextId;
        LinearLayout _currentItemInfoFlashBackground;
        /// <summary>
        /// Resolved anew on every access, not cached; hosting this view in a Context that does not
        /// implement IHasObservationPresenter makes any presenter use throw an
        /// ApplicationException.
        /// </summary>
        IObservationPresenter Presenter
        {
            get
            {
                IHasObservationPresenter hasObservationPresenter = Context as IHasObservationPresenter;

                if (hasObservationPresenter != null)
                {
                    return hasObservationPresenter.ObservationPresenter;
                }

                throw new ApplicationException("ObservationItemNavigationView should be used in an activity that implements IHasObservationPresenter");
            }
        }

        public ObservationItemNavigationView(Context context) : base(context)
        {
            InitializeNavigationView();
        }

        public ObservationItemNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitializeNavigationView();
        }

        public ObservationItemNavigationView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            InitializeNavigationView();
        }

        void InitializeNavigationView()
        {
            View view = LayoutInflater.From(Context).Inflate(Resource.Layout.ObservationItemNavigationView, this, true);
            _currentItemTextView = view.FindViewById<TextView>(Resource.Id.currentItemTextView);
            _currentItemDescriptionView = view.FindViewById<TextView>(Resource.Id.currentItemDescriptionView);
            _currentItemInfoFlashBackground = view.FindViewById<LinearLayout>(Resource.Id.llBackgroundFlashCurrentItem);
            // Tapping the info area opens the details dialog; the arrow buttons hand off directly
            // to the presenter's navigation methods.
            view.FindViewById<RelativeLayout>(Resource.Id.currentItemInfo).Click += ItemInfoLayoutOnClick;
            view.FindViewById<ImageButton>(Resource.Id.nextButton).Click += NextButtonOnClick;
            view.FindViewById<ImageButton>(Resource.Id.prevButton).Click += PreviousButtonOnClick;
        }

        void ItemInfoLayoutOnClick(object sender, EventArgs eventArgs)
        {
            // The dialog needs a FragmentActivity's SupportFragmentManager, so with any other
            // Context the tap does nothing.
            FragmentActivity activity = Context as FragmentActivity;

            if (activity == null)
            {
                return;
            }

            ListViewSheetItem selectedListViewSheetItem = Presenter.SelectedListViewSheetItem;

            if (selectedListViewSheetItem == null)
            {
                Log.Debug(m => m("ItemInfoLayoutOnClick - ObservationPresenter.SelectedListViewSheetItem is null"));
                Toast.MakeText(Context, "Something went wrong, please try to click again later.", ToastLength.Short).Show();
                return;
            }

            // A NullReferenceException from hiding the keyboard is logged and swallowed so the
            // dialog still opens.
            try
            {
                Presenter.HideKeyboard();
            }
            catch (NullReferenceException ex)
            {
                Log.Error(m => m("ItemInfoLayoutOnClick - NullReferenceException in ObservationPresenter.HideKeyboard()"), ex);
            }

            // Shown under the tag itemInfoDialog with the stored context id and the selected
            // item's id.
            ItemInfoDialogFragment.NewInstance(_contextId, selectedListViewSheetItem.Item.ItemId)
                .Show(activity.SupportFragmentManager, "itemInfoDialog");
        }

        public void SetContextId(string contextId)
        {
            _contextId = contextId;
        }

        void FlashItemInfo()
        {
            // Alpha goes 0 to 1, holds at 1, then falls back to 0; ValueAnimator spaces the four
            // values evenly over 500 ms, so each step lasts about 167 ms and the background ends
            // fully transparent.
            var animator = ValueAnimator.OfFloat(0, 1, 1, 0);
            animator.SetDuration(500);

            animator.Update += (sender, args) =>
            {
                float value = (float)args.Animation.AnimatedValue;
                _currentItemInfoFlashBackground.Alpha = value;
            };

            animator.Start();
        }

        void PreviousButtonOnClick(object sender, EventArgs eventArgs)
        {
            Presenter.NavigateToPreviousObservationItem();
        }

        void NextButtonOnClick(object sender, EventArgs eventArgs)
        {
            Presenter.NavigateToNextObservationItem();
        }

        public void SelectedItemChanged()
        {
            // Without a selected item the displayed texts stay as they were and no flash runs.
            if (Presenter.SelectedListViewSheetItem == null)
            {
                return;
            }

            Core.Models.Item item = Presenter.SelectedListViewSheetItem.Item;

            _currentItemTextView.Text = Presenter.ItemNavigationDisplayValueForCurrentItem();

            // Gone, not Invisible, so an item without a description takes up no space in the bar.
            if (string.IsNullOrEmpty(item.Description))
            {
                _currentItemDescriptionView.Visibility = ViewStates.Gone;
            }
            else
            {
                _currentItemDescriptionView.Visibility = ViewStates.Visible;
                _currentItemDescriptionView.Text = item.Description;
            }

            FlashItemInfo();
        }

        static readonly ILogger Log = LogManager.GetCurrentClassLogger();
    }
}
