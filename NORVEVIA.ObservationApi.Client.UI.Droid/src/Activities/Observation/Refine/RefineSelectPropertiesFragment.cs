/*
 * Shows a switch list of properties for one view mode and lets the user mark them all or none. The
 * context id and the mode travel in the arguments bundle. OnCreate builds a refine presenter from
 * that context, and OnCreateView wires the view. OnResume asks the presenter for the properties,
 * and the answer builds the adapter on the first call and only refills it after that.
 * OnDestroyView drops the adapter together with the view, so a recreated view gets a new adapter
 * bound to its new RecyclerView.
 */
using System;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using Fragment = Android.Support.V4.App.Fragment;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Refine
{
    /// <summary>
    /// Refine dialog tab with a switch per property that shows or hides it in one view mode
    /// (items, subitems or the overview grid); the switches change the properties' visibility at
    /// once, and select all / deselect all change every property of the mode.
    /// </summary>
    public class RefineSelectPropertiesFragment : Fragment, IRefineSelectPropertiesView
    {
        /// <summary>
        /// Keys into the arguments bundle; NewInstance writes them and the two properties below
        /// read them back.
        /// </summary>
        private const string ArgsContextId = "Args.ContextId";
        private const string ArgsMode = "Args.Mode";

        private IRefinePresenter _presenter;
        private RecyclerView _recyclerView;
        private RefinablePropertiesRecyclerAdapter _adapter;
        private View _llSelectAllProperties;
        private View _llDeselectAllProperties;

        private string ContextId { get { return Arguments.GetString(ArgsContextId); } }

        /// <summary>
        /// The bundle holds the mode as an int, so it is cast back here; NewInstance stores
        /// (int)mode under the same key.
        /// </summary>
        private PropertiesViewMode Mode { get { return (PropertiesViewMode)Arguments.GetInt(ArgsMode); } }

        /// <summary>
        /// The values live in Arguments rather than in fields, so a fragment that Android recreates
        /// reads the same context id and mode.
        /// </summary>
        public static RefineSelectPropertiesFragment NewInstance(string contextId, PropertiesViewMode mode)
        {
            var bundle = new Bundle();
            bundle.PutString(ArgsContextId, contextId);
            bundle.PutInt(ArgsMode, (int)mode);
            return new RefineSelectPropertiesFragment { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The refine presenter keeps no state of its own, so each tab has its own.
            var context = ObservationApiContextManager.Instance.GetContext(ContextId);
            // Without a context there is no presenter, so creation fails here rather than with a
            // null presenter in OnResume.
            if (context == null) throw new ApplicationException(String.Format("Unable to create presenter. No context with id {0}", ContextId));

            _presenter = context.CreateRefinePresenter();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.RefineSelectPropertiesFragment, container, false);
            var translator = ObservationApiContextManager.Instance.GetContext(ContextId).Translator;

            var txtInfo = view.FindViewById<TextView>(Resource.Id.txtInfo);
            // Only Items and Subitems get a translated noun; every other mode falls to the fixed
            // overview text.
            switch (Mode)
            {
                case PropertiesViewMode.Items:
                    txtInfo.Text = string.Format("Properties shown for {0}", translator.Translate("items"));
                    break;
                case PropertiesViewMode.Subitems:
                    txtInfo.Text = string.Format("Properties shown for {0}", translator.Translate("subitems"));
                    break;
                default:
                    txtInfo.Text = "Properties shown in the overview";
                    break;
            }

            _llSelectAllProperties = view.FindViewById<View>(Resource.Id.llSelectAllProperties);
            _llSelectAllProperties.Click += OnSelectAllPropertiesClick;
            _llDeselectAllProperties = view.FindViewById<View>(Resource.Id.llDeselectAllProperties);
            _llDeselectAllProperties.Click += OnDeselectAllPropertiesClick;

            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerViewSelectableProperties);
            // The list has no adapter yet; it stays empty until the presenter calls
            // SetRefinableProperties.
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Activity));

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Answers with SetRefinableProperties.
            _presenter.OnResumeObservationOverviewSelectPropertiesView(this, Mode);
        }

        public override void OnDestroyView()
        {
            _llSelectAllProperties.Click -= OnSelectAllPropertiesClick;
            _llDeselectAllProperties.Click -= OnDeselectAllPropertiesClick;
            // Without this reset, the first SetRefinableProperties after the view is recreated
            // would only refill the old adapter, which is still attached to the destroyed
            // RecyclerView, and the new list would stay empty.
            _adapter = null;
            base.OnDestroyView();
        }

        public void SetRefinableProperties(SheetPropertyView[] refinableProperties)
        {
            // The first answer for a view creates the adapter and attaches it; later answers, such
            // as one on each resume, replace the data and keep the adapter.
            if (_adapter == null)
            {
                _adapter = new RefinablePropertiesRecyclerAdapter(refinableProperties, Mode);
                _recyclerView.SetAdapter(_adapter);
            }
            else
            {
                _adapter.SetProperties(refinableProperties);
            }
        }

        private void OnSelectAllPropertiesClick(object sender, EventArgs e)
        {
            // Before the first SetRefinableProperties there is no adapter, so a click then does
            // nothing.
            _adapter?.SelectAllProperties();
        }

        private void OnDeselectAllPropertiesClick(object sender, EventArgs e)
        {
            _adapter?.DeselectAllProperties();
        }
    }
}
