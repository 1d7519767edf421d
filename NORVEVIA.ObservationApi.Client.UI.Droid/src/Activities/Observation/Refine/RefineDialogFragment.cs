using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using DialogFragment = Android.Support.V4.App.DialogFragment;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using FragmentPagerAdapter = Android.Support.V4.App.FragmentPagerAdapter;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Refine
{
    /// <summary>
    /// The refine dialog: a tab with the item filter and the sort options, and tabs with the
    /// properties to show (one for the overview grid; one for items and, when the sheet has
    /// subitems, one for subitems on the observation screen). The tabs edit the refinement in the
    /// context's sheet item loader as the user goes. Save closes the dialog when the refine
    /// presenter allows it; Cancel and Back have the host's presenter restore the previous
    /// refinement. Either way the host's OnDismiss then runs, where the host's presenter applies
    /// (or, after a cancel, skips) the refinement.
    /// </summary>
    public class RefineDialogFragment : DialogFragment, IRefineDialog
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private const string ArgsContextId = "Args.ContextId";
        private const string ArgsIsOverview = "Args.IsOverview";

        private IRefinePresenter _presenter;
        private ViewPager _viewPager;
        private Button _btnSave;
        private Button _btnCancel;
        private readonly List<RefineDialogTab> _tabs = new List<RefineDialogTab>();

        private string ContextId { get { return Arguments.GetString(ArgsContextId); } }

        private bool IsOverview { get { return Arguments.GetBoolean(ArgsIsOverview); } }

        /// <summary>
        /// The host's presenter, which restores the refinement on cancel. Resolved from the host
        /// activity on each use, so it is only valid while the fragment is attached.
        /// </summary>
        private IObservationPresenterBase HostPresenter
        {
            get
            {
                var hasObservationPresenter = Activity as IHasObservationPresenter;
                if (hasObservationPresenter == null)
                {
                    throw new ApplicationException("RefineDialogFragment can only be used within an activity that implements IHasObservationPresenter");
                }
                return hasObservationPresenter.ObservationPresenterBase;
            }
        }

        /// <summary>
        /// The refinement edited is the one of the sheet that the context's sheet item loader
        /// holds, so the sheet id is not needed.
        /// </summary>
        public static DialogFragment NewInstance(string contextId, string sheetId, bool isOverview)
        {
            var bundle = new Bundle();
            bundle.PutString(ArgsContextId, contextId);
            bundle.PutBoolean(ArgsIsOverview, isOverview);
            return new RefineDialogFragment { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetStyle(DialogFragment.StyleNoTitle, Theme);

            var context = ObservationApiContextManager.Instance.GetContext(ContextId);
            if (context == null) throw new ApplicationException(String.Format("Unable to create presenter. No context with id {0}", ContextId));

            _presenter = context.CreateRefinePresenter();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ObservationOverviewRefineDialogView, container, false);
            var translator = ObservationApiContextManager.Instance.GetContext(ContextId).Translator;

            var tabSort = view.FindViewById<RefineDialogTab>(Resource.Id.tabRefineSort);
            var tabItemProperties = view.FindViewById<RefineDialogTab>(Resource.Id.tabRefineItemProperties);
            var tabSubitemProperties = view.FindViewById<RefineDialogTab>(Resource.Id.tabRefineSubitemProperties);
            var tabOverviewProperties = view.FindViewById<RefineDialogTab>(Resource.Id.tabRefineOverviewProperties);

            // Each page is a tab header and the fragment it shows; tabs without a page are hidden.
            var pages = new List<Func<Fragment>>();

            tabSort.SetText("Show & sort");
            AddPage(tabSort, pages, () => RefineSettingsFragment.NewInstance(ContextId));

            if (IsOverview)
            {
                tabOverviewProperties.SetText("Properties");
                AddPage(tabOverviewProperties, pages, () => RefineSelectPropertiesFragment.NewInstance(ContextId, PropertiesViewMode.Overview));
                tabItemProperties.Visibility = ViewStates.Gone;
                tabSubitemProperties.Visibility = ViewStates.Gone;
            }
            else
            {
                tabItemProperties.SetText(string.Format("{0} properties", translator.Translate("item", true)));
                AddPage(tabItemProperties, pages, () => RefineSelectPropertiesFragment.NewInstance(ContextId, PropertiesViewMode.Items));

                if (_presenter.IsRefineSubitemPropertiesEnabled)
                {
                    tabSubitemProperties.SetText(string.Format("{0} properties", translator.Translate("subitem", true)));
                    AddPage(tabSubitemProperties, pages, () => RefineSelectPropertiesFragment.NewInstance(ContextId, PropertiesViewMode.Subitems));
                }
                else
                {
                    tabSubitemProperties.Visibility = ViewStates.Gone;
                }
                tabOverviewProperties.Visibility = ViewStates.Gone;
            }

            _viewPager = view.FindViewById<ViewPager>(Resource.Id.viewPagerSortOptions);
            // Every page stays alive, so the tabs keep their state while the user switches.
            _viewPager.OffscreenPageLimit = pages.Count;
            _viewPager.Adapter = new RefinePagerAdapter(ChildFragmentManager, pages);
            _viewPager.PageSelected += ViewPagerOnPageSelected;
            SelectTab(0);

            _btnSave = view.FindViewById<Button>(Resource.Id.btnSave);
            _btnSave.Click += OnBtnSaveClick;
            _btnCancel = view.FindViewById<Button>(Resource.Id.btnCancel);
            _btnCancel.Click += OnBtnCancelClick;

            return view;
        }

        private void AddPage(RefineDialogTab tab, List<Func<Fragment>> pages, Func<Fragment> createFragment)
        {
            var pageIndex = pages.Count;
            pages.Add(createFragment);
            _tabs.Add(tab);
            tab.Click += (sender, args) => _viewPager.SetCurrentItem(pageIndex, true);
        }

        private void ViewPagerOnPageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            SelectTab(e.Position);
        }

        private void SelectTab(int position)
        {
            for (int i = 0; i < _tabs.Count; i++)
            {
                _tabs[i].SetSelected(i == position);
                _tabs[i].Selected = i == position;
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            Dialog.SetCanceledOnTouchOutside(false);
        }

        private void OnBtnSaveClick(object sender, EventArgs e)
        {
            // The presenter shows why the refinement cannot be saved.
            if (_presenter.CanCloseRefineDialog(this))
            {
                Dismiss();
            }
        }

        private void OnBtnCancelClick(object sender, EventArgs e)
        {
            HostPresenter.OnRefineDialogCancelled();
            Dismiss();
        }

        /// <summary>
        /// Back cancels the dialog like the Cancel button.
        /// </summary>
        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            HostPresenter.OnRefineDialogCancelled();
        }

        /// <summary>
        /// The host hears of every dismissal; its presenter applies the refinement unless it was
        /// cancelled.
        /// </summary>
        public override void OnDismiss(IDialogInterface dialog)
        {
            var dismissListener = Activity as IDialogInterfaceOnDismissListener;

            _viewPager.PageSelected -= ViewPagerOnPageSelected;
            _btnSave.Click -= OnBtnSaveClick;
            _btnCancel.Click -= OnBtnCancelClick;

            base.OnDismiss(dialog);

            if (dismissListener != null)
            {
                dismissListener.OnDismiss(dialog);
            }
        }

        public void ShowMessageToUser(string title, string message, string buttonText)
        {
            new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(buttonText, (sender, args) => { })
                .Show();
        }

        /// <summary>
        /// The tab pages live in the dialog's child fragment manager.
        /// </summary>
        private class RefinePagerAdapter : FragmentPagerAdapter
        {
            private readonly List<Func<Fragment>> _pages;

            public RefinePagerAdapter(FragmentManager fm, List<Func<Fragment>> pages) : base(fm)
            {
                _pages = pages;
            }

            public override int Count
            {
                get { return _pages.Count; }
            }

            public override Fragment GetItem(int position)
            {
                return _pages[position]();
            }
        }
    }
}
