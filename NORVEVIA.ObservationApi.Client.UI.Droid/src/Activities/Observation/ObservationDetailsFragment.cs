using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    /// <summary>
    /// The property pages of the observation screen: one pager for the properties of items and one
    /// for those of subitems, of which the presenter has one shown at a time. A pager page holds as
    /// many property fragments side by side as the width allows (each at least the configured
    /// minimum width); a swipe moves by a whole page. It reads its ids from the host activity's
    /// intent and works only inside an activity that implements IHasObservationPresenter.
    /// </summary>
    public class ObservationDetailsFragment : Fragment, IObservationViewPagerCallback, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private ObservationViewPager _itemViewPager;
        private ObservationViewPager _subItemViewPager;
        private TextView _pagingTextView;
        private bool _showSubitemProperties;

        /// <summary>
        /// Read by PropertyViewPagerAdapter to create the property fragments.
        /// </summary>
        public IObservationPresenter Presenter
        {
            get
            {
                var iHasObservationPresenter = Activity as IHasObservationPresenter;
                if (iHasObservationPresenter == null)
                {
                    throw new ApplicationException("Activity does not implement IHasObservationPresenter");
                }
                return iHasObservationPresenter.ObservationPresenter;
            }
        }

        public string ContextId
        {
            get { return Activity.Intent.GetStringExtra(ObservationActivity.ParameterContextId); }
        }

        public string UserId
        {
            get { return Activity.Intent.GetStringExtra(ObservationActivity.ParameterUserId); }
        }

        public string SheetId
        {
            get { return Activity.Intent.GetStringExtra(ObservationActivity.ParameterSheetId); }
        }

        private ObservationViewPager CurrentViewPager
        {
            get { return _showSubitemProperties ? _subItemViewPager : _itemViewPager; }
        }

        private int CurrentPropertyType
        {
            get { return _showSubitemProperties ? PropertyFragmentPropertyType.SubitemProperty : PropertyFragmentPropertyType.ItemProperty; }
        }

        /// <summary>
        /// The live property fragments of the pager that is shown.
        /// </summary>
        private IEnumerable<PropertyFragment> CurrentPropertyFragments
        {
            get
            {
                return ChildFragmentManager.Fragments
                    .OfType<PropertyFragment>()
                    .Where(f => f.View != null && f.PropertyType == CurrentPropertyType)
                    .ToList();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ObservationDetailsView, container, false);

            _itemViewPager = view.FindViewById<ObservationViewPager>(Resource.Id.itemViewPager);
            _subItemViewPager = view.FindViewById<ObservationViewPager>(Resource.Id.subItemViewPager);
            _pagingTextView = view.FindViewById<TextView>(Resource.Id.pagingTextView);

            return view;
        }

        /// <summary>
        /// The pagers get their adapters once the activity (and with it the presenter and the
        /// sheet's properties) exists. Until the first layout the width is not known, so the
        /// number of fragments per page is set again then.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            var fragmentsPerPage = CalculateFragmentsPerPage();

            InitializeViewPager(_itemViewPager, Presenter.RefinedItemProperties, fragmentsPerPage, PropertyFragmentPropertyType.ItemProperty);
            InitializeViewPager(_subItemViewPager, Presenter.RefinedSubitemProperties, fragmentsPerPage, PropertyFragmentPropertyType.SubitemProperty);

            UpdateViewPagerVisibility();

            View.ViewTreeObserver.AddOnGlobalLayoutListener(this);
        }

        private void InitializeViewPager(ObservationViewPager viewPager, SheetPropertyView[] properties, int fragmentsPerPage, int propertyType)
        {
            var adapter = new PropertyViewPagerAdapter(ChildFragmentManager, GetPropertyIds(properties), fragmentsPerPage, this, propertyType);

            // The pages next to the shown ones are kept, so a swipe by a whole page finds its
            // fragments ready.
            viewPager.OffscreenPageLimit = adapter.FragmentsPerPage;
            viewPager.Adapter = adapter;
            viewPager.PageSelected += ViewPagerOnPageSelected;
        }

        public void OnGlobalLayout()
        {
            var fragmentsPerPage = CalculateFragmentsPerPage();

            SetFragmentsPerPage(_itemViewPager, fragmentsPerPage);
            SetFragmentsPerPage(_subItemViewPager, fragmentsPerPage);
            UpdatePagingText();

            // Only the first layout is needed; later ones would rebuild the pages for nothing.
            View.ViewTreeObserver.RemoveGlobalOnLayoutListener(this);
        }

        private int CalculateFragmentsPerPage()
        {
            return PropertiesPerPageHelper.CalculatePropertiesPerPage(Presenter, View.Width, 1);
        }

        private void SetFragmentsPerPage(ObservationViewPager viewPager, int fragmentsPerPage)
        {
            var adapter = viewPager.PropertyViewPagerAdapter;
            var previousFragmentsPerPage = adapter.FragmentsPerPage;

            adapter.FragmentsPerPage = fragmentsPerPage;

            if (adapter.FragmentsPerPage != previousFragmentsPerPage)
            {
                Log.Debug(m => m("SetFragmentsPerPage - {0} fragments per page", adapter.FragmentsPerPage));
                viewPager.OffscreenPageLimit = adapter.FragmentsPerPage;
                adapter.NotifyDataSetChanged();
            }
        }

        private static string[] GetPropertyIds(SheetPropertyView[] properties)
        {
            return properties.Select(p => p.PropertyId).ToArray();
        }

        /// <summary>
        /// A swipe moves the pager by one property; it is turned into a move by a whole page:
        /// forward to the next page's first property, back to the first property of the page the
        /// pager arrived in. Positions within the last page are left as they are.
        /// </summary>
        private void ViewPagerOnPageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            var viewPager = (ObservationViewPager)sender;
            var adapter = viewPager.PropertyViewPagerAdapter;
            var position = e.Position;
            var pageStartIndex = adapter.CalculatePageStartIndexForPosition(position);

            if (position != pageStartIndex && !adapter.IsPostionInLastViewPagerPage(position))
            {
                var targetPosition = position > adapter.PreviousViewPagerPosition ? pageStartIndex + adapter.FragmentsPerPage : pageStartIndex;
                adapter.PreviousViewPagerPosition = targetPosition;
                viewPager.SetCurrentItem(targetPosition, true);
                return;
            }

            adapter.PreviousViewPagerPosition = position;
            UpdatePagingText();
        }

        /// <summary>
        /// Shows the page number of the shown pager, e.g. "2 / 3": the page of the last property
        /// in view, so the last page counts as such even where it overlaps the one before.
        /// </summary>
        private void UpdatePagingText()
        {
            var viewPager = CurrentViewPager;
            var adapter = viewPager.PropertyViewPagerAdapter;

            if (adapter.Count == 0)
            {
                _pagingTextView.Text = string.Empty;
                return;
            }

            var lastPositionInView = Math.Min(viewPager.CurrentItem + adapter.FragmentsPerPage - 1, adapter.Count - 1);
            var page = adapter.GetPageForViewPagerPosition(lastPositionInView);
            var pageCount = adapter.GetPageForViewPagerPosition(adapter.Count - 1);
            _pagingTextView.Text = string.Format("{0} / {1}", page, pageCount);
        }

        private void UpdateViewPagerVisibility()
        {
            _itemViewPager.Visibility = _showSubitemProperties ? ViewStates.Gone : ViewStates.Visible;
            _subItemViewPager.Visibility = _showSubitemProperties ? ViewStates.Visible : ViewStates.Gone;
            UpdatePagingText();
        }

        public void ShowItemProperties()
        {
            _showSubitemProperties = false;
            UpdateViewPagerVisibility();
        }

        public void ShowSubitemProperties()
        {
            _showSubitemProperties = true;
            UpdateViewPagerVisibility();
        }

        public void JumpToFirstPropertyView()
        {
            JumpToPosition(_itemViewPager, 0);
            JumpToPosition(_subItemViewPager, 0);
        }

        private void JumpToPosition(ObservationViewPager viewPager, int position)
        {
            viewPager.PropertyViewPagerAdapter.PreviousViewPagerPosition = position;
            viewPager.SetCurrentItem(position, false);
            UpdatePagingText();
        }

        /// <summary>
        /// Goes to the page that holds the property at this index of the shown properties; an
        /// index of -1 (not found) is ignored.
        /// </summary>
        public void NavigateToPropertyIndex(int index)
        {
            var viewPager = CurrentViewPager;
            var adapter = viewPager.PropertyViewPagerAdapter;

            if (index < 0 || index >= adapter.Count)
            {
                Log.Warn(m => m("NavigateToPropertyIndex - index {0} out of range (count: {1})", index, adapter.Count));
                return;
            }

            JumpToPosition(viewPager, adapter.CalculatePageStartIndexForPosition(index));
        }

        /// <summary>
        /// Binds the shown property fragments again to the current item's values and photos.
        /// </summary>
        public void RefreshPropertyViews()
        {
            foreach (var propertyFragment in CurrentPropertyFragments)
            {
                propertyFragment.UpdateView();
            }
        }

        /// <summary>
        /// Writes what the shown property fragments hold into the current item's values.
        /// </summary>
        public void UpdatePropertyValues()
        {
            foreach (var propertyFragment in CurrentPropertyFragments)
            {
                propertyFragment.UpdatePropertyValue();
            }
        }

        /// <summary>
        /// The refinement changed which properties are shown: both pagers get the new properties
        /// and start at their first page.
        /// </summary>
        public void OnSelectedPropertiesHaveChanged()
        {
            var fragmentsPerPage = CalculateFragmentsPerPage();

            ChangeProperties(_itemViewPager, Presenter.RefinedItemProperties, fragmentsPerPage);
            ChangeProperties(_subItemViewPager, Presenter.RefinedSubitemProperties, fragmentsPerPage);

            JumpToFirstPropertyView();
        }

        private void ChangeProperties(ObservationViewPager viewPager, SheetPropertyView[] properties, int fragmentsPerPage)
        {
            var adapter = viewPager.PropertyViewPagerAdapter;

            adapter.ChangeFragments(GetPropertyIds(properties));
            // ChangeFragments keeps the old count per page; it is clamped again for the new
            // properties.
            adapter.FragmentsPerPage = fragmentsPerPage;
            viewPager.OffscreenPageLimit = adapter.FragmentsPerPage;
        }

        /// <summary>
        /// Returns true when the keyboard was hidden.
        /// </summary>
        public bool HideKeyboardAndClearFocus()
        {
            var keyboardWasShown = _itemViewPager.UnfocusFocusedView();
            keyboardWasShown |= _subItemViewPager.UnfocusFocusedView();
            return keyboardWasShown;
        }

        /// <summary>
        /// A scanned value goes into the property being edited, or else into the first property of
        /// the shown page.
        /// </summary>
        public void SetScannedValue(string scannedValue)
        {
            var focusedView = Activity.Window.CurrentFocus;
            var propertyFragment = CurrentPropertyFragments.FirstOrDefault(f => f.IsEditing(focusedView));

            if (propertyFragment == null)
            {
                var viewPager = CurrentViewPager;
                var adapter = viewPager.PropertyViewPagerAdapter;
                if (adapter.Count == 0)
                {
                    Log.Warn(m => m("SetScannedValue - no property to put the scanned value in"));
                    return;
                }
                propertyFragment = adapter.GetRegisteredFragment(viewPager, viewPager.CurrentItem);
            }

            propertyFragment.PropertyValueView?.SetScannedValue(scannedValue);
        }

        #region IObservationViewPagerCallback

        public void UnfocusFocusedView()
        {
            HideKeyboardAndClearFocus();
        }

        /// <summary>
        /// The value views pass no fragment; the pager page is then the one that holds the
        /// focused view.
        /// </summary>
        public void EditTextFieldClicked(Fragment child, View focused)
        {
            var viewPager = CurrentViewPager;

            View page = child != null ? child.View : focused;
            while (page != null && page.Parent != viewPager)
            {
                page = page.Parent as View;
            }

            viewPager.RequestManualChildFocus(page ?? focused, focused);
        }

        #endregion

        public override void OnDestroyView()
        {
            _itemViewPager.PageSelected -= ViewPagerOnPageSelected;
            _subItemViewPager.PageSelected -= ViewPagerOnPageSelected;

            base.OnDestroyView();
        }
    }
}
