// Stand-in for the Android host: the fragment lifecycle that both fragment managers (the
// platform's and the support library's) run. A store follows its host's state (activity or
// parent fragment) and moves every fragment it holds step by step to that state.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;

namespace Android.StandIn
{
    internal interface IHostedFragment
    {
        int State { get; set; }
        int ContainerId { get; set; }
        string Tag { get; set; }
        bool Detached { get; set; }
        ViewGroup Container { get; set; }
        FragmentStore Store { get; set; }
        View View { get; }
        void PerformAttach();
        void PerformCreate();
        View PerformCreateView(ViewGroup container);
        void PerformActivityCreated();
        void PerformStart();
        void PerformResume();
        void PerformPause();
        void PerformStop();
        void PerformDestroyView();
        void PerformDestroy();
    }

    internal class FragmentStore
    {
        public const int Initializing = 0;
        public const int Created = 1;
        public const int ViewCreated = 2;
        public const int ActivityCreated = 3;
        public const int Started = 4;
        public const int Resumed = 5;

        private readonly List<IHostedFragment> _fragments = new List<IHostedFragment>();
        private readonly Func<int, View> _findView;

        public FragmentStore(Android.Content.Context context, Func<int, View> findView)
        {
            Context = context;
            _findView = findView;
        }

        public Android.Content.Context Context { get; }

        public int State { get; private set; }

        public IReadOnlyList<IHostedFragment> Fragments => _fragments;

        public void Add(IHostedFragment fragment, int containerId, string tag, ViewGroup container = null)
        {
            fragment.ContainerId = containerId;
            fragment.Container = container;
            fragment.Tag = tag;
            fragment.Store = this;
            _fragments.Add(fragment);
            Move(fragment, State);
        }

        /// <summary>
        /// A fragment of a layout's fragment element: its view is made at once and put where the
        /// element is.
        /// </summary>
        public void AddFromLayout(IHostedFragment fragment, int id, string tag, ViewGroup parent)
        {
            fragment.ContainerId = id;
            fragment.Tag = tag;
            fragment.Store = this;
            fragment.Container = parent;
            _fragments.Add(fragment);
            // While the host is still being created (State below ViewCreated) the fragment keeps
            // the view it made here; the host's next move takes it on from there.
            Move(fragment, Math.Max(State, ViewCreated));
            // The fragment element's id, where it has one, names the fragment's view.
            if (fragment.View != null && id != 0)
                fragment.View.Id = id;
        }

        public void Remove(IHostedFragment fragment)
        {
            if (!_fragments.Contains(fragment))
                return;
            Move(fragment, Initializing);
            _fragments.Remove(fragment);
            fragment.Store = null;
        }

        public void Detach(IHostedFragment fragment)
        {
            fragment.Detached = true;
            Move(fragment, Math.Min(State, Created));
        }

        public void Attach(IHostedFragment fragment)
        {
            fragment.Detached = false;
            Move(fragment, State);
        }

        public void MoveTo(int state)
        {
            State = state;
            foreach (var fragment in _fragments.ToArray())
                Move(fragment, fragment.Detached ? Math.Min(state, Created) : state);
        }

        public IHostedFragment FindByTag(string tag)
        {
            return _fragments.LastOrDefault(f => f.Tag == tag);
        }

        private void Move(IHostedFragment fragment, int target)
        {
            while (fragment.State < target)
            {
                switch (fragment.State)
                {
                    case Initializing:
                        fragment.PerformAttach();
                        fragment.PerformCreate();
                        break;
                    case Created:
                        if (fragment.Container == null && fragment.ContainerId != 0)
                            fragment.Container = _findView(fragment.ContainerId) as ViewGroup;
                        var view = fragment.PerformCreateView(fragment.Container);
                        if (view != null && fragment.Container != null && view.Parent == null)
                            fragment.Container.AddView(view);
                        break;
                    case ViewCreated:
                        fragment.PerformActivityCreated();
                        break;
                    case ActivityCreated:
                        fragment.PerformStart();
                        break;
                    case Started:
                        fragment.PerformResume();
                        break;
                }
                fragment.State++;
            }
            while (fragment.State > target)
            {
                switch (fragment.State)
                {
                    case Resumed:
                        fragment.PerformPause();
                        break;
                    case Started:
                        fragment.PerformStop();
                        break;
                    case ActivityCreated:
                    case ViewCreated:
                        if (target < ViewCreated)
                        {
                            var view = fragment.View;
                            fragment.PerformDestroyView();
                            view?.Parent?.RemoveView(view);
                            fragment.State = Created;
                            continue;
                        }
                        break;
                    case Created:
                        // Leaving Created calls only PerformDestroy, and there is no detach
                        // callback, unlike Android, where a removed fragment also gets onDetach.
                        fragment.PerformDestroy();
                        break;
                }
                fragment.State--;
            }
        }
    }
}
