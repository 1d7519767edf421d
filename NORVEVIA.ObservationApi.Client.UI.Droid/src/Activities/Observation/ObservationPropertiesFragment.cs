/*
 * Shows the observation's properties as a clickable list inside ObservationActivity, which
 * supplies the presenter and, through its intent, the context, user and sheet ids. The fragment
 * reports resume and pause to the presenter, which pushes whole lists in through SetItems and
 * single updates through RefreshProperty. SetItems and OnActivityCreated may run in either order:
 * whichever comes first creates the recycler adapter, and the other reuses it. Tapping a property
 * navigates to it and closes the activity's left drawer.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using Android.Content;
using System;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class ObservationPropertiesFragment : Fragment, IObservationPropertiesView
    {
        private RecyclerViewNoAnimations _propertiesRecyclerView;
        private LinearLayoutManager _propertiesLayoutManager;
        private PropertyRecyclerAdapter _propertiesRecyclerAdapter;
        /// <summary>
        /// Works only inside ObservationActivity; any other host throws on each presenter call.
        /// </summary>
        private IObservationPresenter Presenter
        {
            get
            {
                var observationActivity = Activity as ObservationActivity;
                if (observationActivity == null)
                {
                    throw new ApplicationException("Activity is not of type ObservationActivity");
                }
                return observationActivity.ObservationPresenter;
            }
        }

        /// <summary>
        /// These ids come from the hosting activity's intent, not from fragment arguments.
        /// </summary>
        private string ContextId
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
        public List<ListViewPropertyItem> Properties { get; set; }

        /// <summary>
        /// On resume and on pause alike, the presenter is told before the base call.
        /// </summary>
        public override void OnResume()
        {
            Presenter.OnResumeObservationPropertiesView(this);
            base.OnResume();
        }

        public override void OnPause()
        {
            Presenter.OnPauseObservationPropertiesView(this);
            base.OnPause();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ObservationPropertiesView, container, false);
            _propertiesRecyclerView = view.FindViewById<RecyclerViewNoAnimations>(Resource.Id.rvProperties);
            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            _propertiesLayoutManager = new LinearLayoutManager(Activity);
            _propertiesRecyclerView.SetLayoutManager(_propertiesLayoutManager);
            // The adapter starts with no items, unless SetItems came first and made it already.
            _propertiesRecyclerAdapter = _propertiesRecyclerAdapter ?? new PropertyRecyclerAdapter(Presenter, null);
            // The click handler is attached here in both cases, so clicks work whether or not
            // SetItems built the adapter.
            _propertiesRecyclerAdapter.OnListViewPropertyItemClicked += OnListViewPropertyItemClicked;
            _propertiesRecyclerView.SetAdapter(_propertiesRecyclerAdapter);
        }

        /// <summary>
        /// The drawer closes even when the tapped item is null.
        /// </summary>
        private void OnListViewPropertyItemClicked(ListViewPropertyItem propertyItem, int position)
        {
            if (propertyItem != null)
            {
                Presenter.NavigateToProperty(propertyItem);
            }
            var observationActivity = Activity as ObservationActivity;
            if (observationActivity != null)
            {
                observationActivity.CloseLeftDrawer();
            }
        }

        /// <summary>
        /// May be called from any thread, because the work is posted to the UI thread. A null array
        /// throws at once, before anything is posted.
        /// </summary>
        public void SetItems(ListViewPropertyItem[] items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            Activity.RunOnUiThread(() =>
            {
                if (_propertiesRecyclerAdapter == null)
                {
                    _propertiesRecyclerAdapter = new PropertyRecyclerAdapter(Presenter, items);

                }
                else
                {
                    _propertiesRecyclerAdapter.SetListViewPropertyItems(items);
                }
                // Attaches the adapter when OnActivityCreated has not yet done so.
                if (_propertiesRecyclerView.GetAdapter() == null)
                {
                    _propertiesRecyclerView.SetAdapter(_propertiesRecyclerAdapter);
                }
            });
        }

        /// <summary>
        /// Unlike SetItems, this runs on the caller's thread and needs the adapter to exist
        /// already.
        /// </summary>
        public void RefreshProperty(ListViewPropertyItem item)
        {
            _propertiesRecyclerAdapter.UpdateListViewPropertyItem(item);
        }
    }
}
