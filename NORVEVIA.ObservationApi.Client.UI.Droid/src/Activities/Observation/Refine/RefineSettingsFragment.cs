/*
 * Lets the user choose between items, subitems or both, and hosts the sort options that belong to
 * the choice. OnCreate builds the presenter from the context id in the arguments. OnCreateView
 * labels and wires the three buttons. OnResume asks the presenter for the current refinement, and
 * SetCurrentItemRefinement marks the chosen button and puts the matching RefineSortFragment into
 * the sort container as a child fragment. Clicks pass through ChangeItemRefinement, which shows
 * the choice and then sends it to the presenter. _shownSortViewType records which sort fragment is
 * in place so that it is only replaced when the sort type changes.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using Fragment = Android.Support.V4.App.Fragment;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Refine
{
    /// <summary>
    /// Refine dialog tab that chooses whether items, subitems or both are listed, with the sort
    /// options below it. The sort options are those of the chosen rows: subitems have their own,
    /// items and both share the item ones; the matching RefineSortFragment is put in the sort
    /// container.
    /// </summary>
    public class RefineSettingsFragment : Fragment, IRefineSettingsView
    {
        private const string ArgsContextId = "Args.ContextId";

        private IRefinePresenter _presenter;
        private Button _btnShowItems;
        private Button _btnShowSubItems;
        private Button _btnShowBoth;
        /// <summary>
        /// Last value from the presenter; ChangeItemRefinement passes it on because a click does
        /// not supply it.
        /// </summary>
        private bool _isSubitemRefinementAllowed;
        /// <summary>
        /// Null while no sort fragment has been put in the current view's container.
        /// </summary>
        private ObservationSortViewType? _shownSortViewType;

        private string ContextId { get { return Arguments.GetString(ArgsContextId); } }

        public static RefineSettingsFragment NewInstance(string contextId)
        {
            var bundle = new Bundle();
            bundle.PutString(ArgsContextId, contextId);
            return new RefineSettingsFragment { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var context = ObservationApiContextManager.Instance.GetContext(ContextId);
            if (context == null) throw new ApplicationException(String.Format("Unable to create presenter. No context with id {0}", ContextId));

            _presenter = context.CreateRefinePresenter();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ObservationSettingsView, container, false);
            var translator = ObservationApiContextManager.Instance.GetContext(ContextId).Translator;

            view.FindViewById<TextView>(Resource.Id.txtShowTitle).Text = "Show";

            _btnShowItems = view.FindViewById<Button>(Resource.Id.btnShowItems);
            _btnShowItems.Text = translator.Translate("items", true);
            _btnShowItems.Click += OnBtnShowItemsClick;

            _btnShowSubItems = view.FindViewById<Button>(Resource.Id.btnShowSubItems);
            _btnShowSubItems.Text = translator.Translate("subitems", true);
            _btnShowSubItems.Click += OnBtnShowSubItemsClick;

            _btnShowBoth = view.FindViewById<Button>(Resource.Id.btnShowBoth);
            _btnShowBoth.Text = "Both";
            _btnShowBoth.Click += OnBtnShowBothClick;

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Answers with SetCurrentItemRefinement.
            _presenter.OnResumeObservationSettingsView(this);
        }

        public override void OnDestroyView()
        {
            _btnShowItems.Click -= OnBtnShowItemsClick;
            _btnShowSubItems.Click -= OnBtnShowSubItemsClick;
            _btnShowBoth.Click -= OnBtnShowBothClick;
            // Cleared with the view, so the first SetCurrentItemRefinement on a new view puts in a
            // sort fragment instead of skipping it as already shown.
            _shownSortViewType = null;
            base.OnDestroyView();
        }

        public void SetCurrentItemRefinement(ItemRefinement currentRefinement, bool isSubitemRefinementAllowed)
        {
            _isSubitemRefinementAllowed = isSubitemRefinementAllowed;

            // Exactly one of the three buttons is selected when the value is Items, Subitems or
            // Both.
            _btnShowItems.Selected = currentRefinement == ItemRefinement.Items;
            _btnShowSubItems.Selected = currentRefinement == ItemRefinement.Subitems;
            _btnShowBoth.Selected = currentRefinement == ItemRefinement.Both;
            // This only disables the subitems button; if the refinement is already Subitems, the
            // button stays selected.
            _btnShowSubItems.Enabled = isSubitemRefinementAllowed;

            // Items and Both share the item sort view. For example, going from Items to Both asks
            // for Items again, so ShowSortView keeps the fragment that is already there.
            ShowSortView(currentRefinement == ItemRefinement.Subitems ? ObservationSortViewType.Subitems : ObservationSortViewType.Items);
        }

        public void ShowToastMessage(string message)
        {
            Toast.MakeText(Activity, message, ToastLength.Short).Show();
        }

        private void OnBtnShowItemsClick(object sender, EventArgs e)
        {
            ChangeItemRefinement(ItemRefinement.Items);
        }

        private void OnBtnShowSubItemsClick(object sender, EventArgs e)
        {
            ChangeItemRefinement(ItemRefinement.Subitems);
        }

        private void OnBtnShowBothClick(object sender, EventArgs e)
        {
            ChangeItemRefinement(ItemRefinement.Both);
        }

        /// <summary>
        /// The choice is shown first; when the presenter refuses it, it shows a message and sets
        /// the previous refinement back through SetCurrentItemRefinement.
        /// </summary>
        private void ChangeItemRefinement(ItemRefinement itemRefinement)
        {
            SetCurrentItemRefinement(itemRefinement, _isSubitemRefinementAllowed);
            // The buttons are updated before the presenter call, so the presenter's reply through
            // SetCurrentItemRefinement comes after this one and is the last to update them.
            _presenter.SetObservationItemRefinement(this, itemRefinement);
        }

        private void ShowSortView(ObservationSortViewType viewType)
        {
            // A nullable comparison: while _shownSortViewType is null it never equals viewType, so
            // the first call always replaces.
            if (_shownSortViewType == viewType)
            {
                return;
            }

            _shownSortViewType = viewType;
            // Uses the child fragment manager because the sort fragment lives inside this
            // fragment's layout. The commit is not carried out at once; the manager runs it later.
            ChildFragmentManager.BeginTransaction()
                .Replace(Resource.Id.flSortFragment, RefineSortFragment.NewInstance(ContextId, viewType))
                .Commit();
        }
    }
}
