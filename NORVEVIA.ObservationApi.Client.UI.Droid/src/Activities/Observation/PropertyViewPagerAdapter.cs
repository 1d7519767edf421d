/*
 * Feeds a ViewPager one PropertyFragment per visible property id and fits FragmentsPerPage
 * fragments side by side by giving each a fraction of the page width. Helpers map a fragment
 * position to its page number, to the first position of its page and to whether it lies on the
 * last page. The callback is also cast to ObservationDetailsFragment, which supplies the context,
 * user and sheet ids and the presenter, and it is attached to every instantiated fragment. Because
 * GetItemPosition returns PositionNone for every item, ChangeFragments makes the pager rebuild all
 * fragments.
 */
using System;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using Java.Lang;
using Math = System.Math;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class PropertyViewPagerAdapter : FragmentStatePagerAdapter
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private int _fragmentsPerPage;
        private string[] _visiblePropertyIds;
        private bool _showSuspectPropertiesOnly;
        private readonly IObservationViewPagerCallback _callback;
        private readonly int _propertyType;

        public string[] VisiblePropertyIds
        {
            get { return _visiblePropertyIds; }
        }

        private ObservationDetailsFragment DetailsFragment
        {
            get { return _callback as ObservationDetailsFragment; }
        }

        public PropertyViewPagerAdapter(FragmentManager fm, string[] visiblePropertyIds, int fragmentsPerPage, IObservationViewPagerCallback callback, int propertyType)
            : base(fm)
        {
            _visiblePropertyIds = visiblePropertyIds;
            // Assigned through the property after _visiblePropertyIds is set, because the setter
            // clamps against that array's length.
            FragmentsPerPage = fragmentsPerPage;
            _callback = callback;
            _propertyType = propertyType;
        }

        public int CalculatePageStartIndexForPosition(int position)
        {
            // Rounds up to the page that holds the position, then steps back one page. With 3 per
            // page and position 4: ceil(5/3) = 2, and 2*3 - 3 = 3.
            return (int)System.Math.Ceiling((position+1) / (double)FragmentsPerPage) * FragmentsPerPage - FragmentsPerPage;  
        }

        public int FragmentsPerPage
        {
            get
            {
                return _fragmentsPerPage;
            }
            // A value larger than the number of ids becomes that number, and a result of 0 becomes
            // 1. Example: 5 with 3 ids gives 3; any value with no ids gives 0, then 1.
            set
            {
                if (value > _visiblePropertyIds.Length)
                {
                    Log.Debug(m => m("Calculated fragments per page ({0}) was larger than properties count ({1}). Fragments per page set to {1}", value, _visiblePropertyIds.Length));
                    _fragmentsPerPage = _visiblePropertyIds.Length;
                }
                else
                {
                    _fragmentsPerPage = value;
                }

                if (_fragmentsPerPage == 0)
                {
                    Log.Debug(m => m("Fragments per page cannot be 0. Fragments per page set to 1"));
                    _fragmentsPerPage = 1;
                }
                    
            }
        }

        public override Fragment GetItem(int position)
        {
            var propertyId = _visiblePropertyIds[position];
            // The observation round is resolved per property through the details fragment's
            // presenter.
            var observationRoundId = DetailsFragment.Presenter.GetPropertyObservationRoundId(propertyId);
            return PropertyFragment.NewInstance(DetailsFragment.ContextId, DetailsFragment.UserId, DetailsFragment.SheetId, propertyId, observationRoundId, _propertyType);
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            // The base call returns the fragment already held for the position or one built by
            // GetItem. The callback is set each time, so restored fragments get it too.
            var propertyFragment = (PropertyFragment) base.InstantiateItem(container, position);
            propertyFragment.ViewPagerCallback = _callback;
            return propertyFragment;
        }

        /// <summary>
        /// Goes through InstantiateItem, so it returns the existing fragment or creates one, and
        /// the callback is set in both cases.
        /// </summary>
        public PropertyFragment GetRegisteredFragment(ViewPager viewPager, int position)
        {
            return InstantiateItem(viewPager, position) as PropertyFragment;
        }

        public bool IsPostionInLastViewPagerPage(int position)
        {
            // True when a page-wide window starting at the position reaches the last item. With
            // Count 10 and 3 per page, position 7 gives 9 >= 9, which is true; position 6 gives 8
            // >= 9, which is false.
            if (position + (FragmentsPerPage - 1) >= Count - 1)
            {
                return true; 
            }
            return false;
        }

        public int GetPageForViewPagerPosition(int position)
        {
            // Returns a 1-based page number. With 3 per page, positions 0 to 2 are page 1 and
            // position 3 is page 2.
            return (int) Math.Ceiling((decimal)(position + 1) / FragmentsPerPage);
        }

        public override int GetItemPosition(Java.Lang.Object @object)
        {
            // PositionNone makes the pager drop and recreate every fragment on
            // NotifyDataSetChanged instead of keeping existing ones.
            return PositionNone;
        }

        public override int Count
        {
            get
            {
                return _visiblePropertyIds.Length;
            }
        }

        /// <summary>
        /// Used to determine in which direction the view pager needs to shift.
        /// </summary>
        public int PreviousViewPagerPosition { get; set; }

        public override float GetPageWidth(int position)
        {
            // With 4 per page each fragment takes 0.25 of the pager width. The setter keeps the
            // divisor at 1 or more for non-negative input.
            return 1f/_fragmentsPerPage;
        }

        public void ChangeFragments(string[] propertyIds)
        {
            _visiblePropertyIds = propertyIds;
            // FragmentsPerPage is not clamped again against the new array's length.
            NotifyDataSetChanged();
        }
    }
}
