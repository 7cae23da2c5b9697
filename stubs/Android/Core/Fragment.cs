// Stand-in for AndroidX.Fragment.App: fragments follow their activity's lifecycle; transactions
// add/replace/remove them in a container view (by id) with tags and a back stack, run after the
// committing code returns (or at once by ExecutePendingTransactions), as on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        internal enum Lifecycle { Initial, Attached, Created, ViewCreated, Started, Resumed }

        internal Lifecycle State;
        internal FragmentManager Manager;
        internal int ContainerId;
        internal ViewGroup Container;
        internal bool Added;

        public Fragment() { }

        public string Tag { get; internal set; }

        public Bundle Arguments { get; set; }

        public Context Context => Manager?.Activity;

        public FragmentActivity Activity => Manager?.Activity;

        public FragmentManager FragmentManager => Manager;

        public Resources Resources => Resources.Instance;

        public View View { get; private set; }

        public bool IsAdded => Added && Manager != null;

        public bool IsResumed => State == Lifecycle.Resumed;

        public bool IsVisible => IsAdded && View != null && View.Visibility == ViewStates.Visible && State >= Lifecycle.Started;

        public bool UserVisibleHint { get; set; } = true;

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual void OnAttach(Context context) { }

        public virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }

        public virtual void OnActivityCreated(Bundle savedInstanceState) { }

        public virtual void OnStart() { }

        public virtual void OnResume() { }

        public virtual void OnPause() { }

        public virtual void OnStop() { }

        public virtual void OnSaveInstanceState(Bundle outState) { }

        public virtual void OnDestroyView() { }

        public virtual void OnDestroy() { }

        public virtual void OnDetach() { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        // Every permission is granted (the stand-in asks nobody).
        public void RequestPermissions(string[] permissions, int requestCode) =>
            Ui.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Permission.Granted).ToArray()));

        public void StartActivity(Intent intent) => (Activity ?? throw new InvalidOperationException("Fragment not attached")).StartActivity(intent);

        // Moves this fragment up or down its lifecycle to TARGET.
        internal void MoveTo(Lifecycle target)
        {
            while (State < target)
            {
                switch (State)
                {
                    case Lifecycle.Initial:
                        State = Lifecycle.Attached;
                        OnAttach(Manager.Activity);
                        break;
                    case Lifecycle.Attached:
                        State = Lifecycle.Created;
                        // OnCreate, OnCreateView, OnViewCreated and OnActivityCreated always get a
                        // null bundle in this stub, unlike Android, which passes the saved state
                        // when a fragment is recreated.
                        OnCreate(null);
                        break;
                    case Lifecycle.Created:
                        State = Lifecycle.ViewCreated;
                        var container = Container ?? (ContainerId == 0 ? null : Manager.Activity.FindViewById<ViewGroup>(ContainerId)
                            ?? throw new InvalidOperationException($"No view found for id {Res.IdName(ContainerId)} for fragment {GetType().Name}"));
                        Container = container;
                        View = OnCreateView(new LayoutInflater(Manager.Activity), container, null);
                        if (View != null)
                        {
                            container?.AddView(View);
                            OnViewCreated(View, null);
                        }
                        OnActivityCreated(null);
                        break;
                    case Lifecycle.ViewCreated:
                        State = Lifecycle.Started;
                        OnStart();
                        break;
                    case Lifecycle.Started:
                        State = Lifecycle.Resumed;
                        OnResume();
                        break;
                }
            }
            while (State > target)
            {
                switch (State)
                {
                    case Lifecycle.Resumed:
                        State = Lifecycle.Started;
                        OnPause();
                        break;
                    case Lifecycle.Started:
                        State = Lifecycle.ViewCreated;
                        OnStop();
                        break;
                    case Lifecycle.ViewCreated:
                        State = Lifecycle.Created;
                        OnDestroyView();
                        View?.ParentGroup?.RemoveView(View);
                        View = null;
                        Container = ContainerId == 0 ? Container : null;
                        break;
                    case Lifecycle.Created:
                        State = Lifecycle.Attached;
                        OnDestroy();
                        break;
                    case Lifecycle.Attached:
                        State = Lifecycle.Initial;
                        OnDetach();
                        break;
                }
            }
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager manager;

        public FragmentManager SupportFragmentManager => manager ??= new FragmentManager(this);

        internal override bool PopBackStack() => manager != null && manager.PopNow();

        internal override void MoveFragments() => manager?.Dispatch();
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentActivity Activity;
        readonly List<Fragment> added = new List<Fragment>();
        readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
        readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();

        internal FragmentManager(FragmentActivity activity) { Activity = activity; }

        public int BackStackEntryCount => backStack.Count;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) =>
            added.LastOrDefault(f => f.Tag == tag) ?? backStack.SelectMany(t => t.Ops).Select(o => o.Fragment).LastOrDefault(f => f.Tag == tag && f.Manager != null);

        public Fragment FindFragmentById(int id) => added.LastOrDefault(f => f.ContainerId == id);

        public bool ExecutePendingTransactions()
        {
            var any = false;
            while (pending.Count > 0)
            {
                var transaction = pending[0];
                pending.RemoveAt(0);
                Run(transaction);
                any = true;
            }
            return any;
        }

        public void PopBackStack() => Ui.Post(() => PopNow());

        internal void Enqueue(FragmentTransaction transaction)
        {
            pending.Add(transaction);
            Ui.Post(() => ExecutePendingTransactions());
        }

        // The state fragments of this activity are to be in.
        Fragment.Lifecycle Target => Activity.State switch
        {
            Android.App.Activity.Lifecycle.Initial => Fragment.Lifecycle.Created,
            Android.App.Activity.Lifecycle.Created => Fragment.Lifecycle.ViewCreated,
            Android.App.Activity.Lifecycle.Started => Fragment.Lifecycle.Started,
            Android.App.Activity.Lifecycle.Resumed => Fragment.Lifecycle.Resumed,
            _ => Fragment.Lifecycle.Initial,
        };

        internal void Dispatch()
        {
            foreach (var fragment in added.ToList())
                fragment.MoveTo(Target);
        }

        internal void AddNow(Fragment fragment, int containerId, ViewGroup container, string tag)
        {
            if (fragment.IsAdded)
                throw new InvalidOperationException($"Fragment {fragment.GetType().Name} already added");
            fragment.Manager = this;
            fragment.ContainerId = containerId;
            fragment.Container = container;
            if (tag != null)
                fragment.Tag = tag;
            fragment.Added = true;
            added.Add(fragment);
            fragment.MoveTo(Target);
        }

        // Takes a fragment out; kept for the back stack it only loses its view.
        internal void RemoveNow(Fragment fragment, bool keep)
        {
            if (!added.Remove(fragment))
                return;
            fragment.Added = false;
            fragment.MoveTo(keep ? Fragment.Lifecycle.Created : Fragment.Lifecycle.Initial);
            if (!keep)
                fragment.Manager = null;
        }

        void Run(FragmentTransaction transaction)
        {
            foreach (var op in transaction.Ops)
            {
                switch (op.Kind)
                {
                    case FragmentTransaction.OpKind.Add:
                        AddNow(op.Fragment, op.ContainerId, null, op.Tag);
                        break;
                    case FragmentTransaction.OpKind.Replace:
                        op.Removed = added.Where(f => f.ContainerId == op.ContainerId).ToList();
                        foreach (var old in op.Removed)
                            RemoveNow(old, transaction.BackStack);
                        AddNow(op.Fragment, op.ContainerId, null, op.Tag);
                        break;
                    case FragmentTransaction.OpKind.Remove:
                        RemoveNow(op.Fragment, transaction.BackStack);
                        break;
                }
            }
            if (transaction.BackStack)
                backStack.Add(transaction);
        }

        // Undoes the last back-stack transaction.
        internal bool PopNow()
        {
            ExecutePendingTransactions();
            if (backStack.Count == 0)
                return false;
            var transaction = backStack[^1];
            backStack.RemoveAt(backStack.Count - 1);
            foreach (var op in Enumerable.Reverse(transaction.Ops))
            {
                switch (op.Kind)
                {
                    case FragmentTransaction.OpKind.Add:
                        RemoveNow(op.Fragment, false);
                        break;
                    case FragmentTransaction.OpKind.Replace:
                        RemoveNow(op.Fragment, false);
                        foreach (var old in op.Removed)
                            AddNow(old, old.ContainerId, null, null);
                        break;
                    case FragmentTransaction.OpKind.Remove:
                        AddNow(op.Fragment, op.Fragment.ContainerId, null, null);
                        break;
                }
            }
            return true;
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        internal enum OpKind { Add, Replace, Remove }

        internal sealed class Op
        {
            internal OpKind Kind;
            internal Fragment Fragment;
            internal int ContainerId;
            internal string Tag;
            internal List<Fragment> Removed = new List<Fragment>();
        }

        readonly FragmentManager manager;
        internal readonly List<Op> Ops = new List<Op>();
        internal bool BackStack;
        bool committed;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            Ops.Add(new Op { Kind = OpKind.Add, Fragment = fragment, ContainerId = containerViewId, Tag = tag });
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            Ops.Add(new Op { Kind = OpKind.Replace, Fragment = fragment, ContainerId = containerViewId, Tag = tag });
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            Ops.Add(new Op { Kind = OpKind.Remove, Fragment = fragment });
            return this;
        }

        /// <summary>
        /// In this stub the name is ignored and only a flag is set, unlike Android, which stores
        /// the name on the back-stack entry so popBackStack can pop back to that entry by name.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name)
        {
            BackStack = true;
            return this;
        }

        public int Commit()
        {
            if (committed)
                throw new InvalidOperationException("commit already called");
            committed = true;
            manager.Enqueue(this);
            // This stub always returns 0, unlike Android, which returns the back-stack entry's
            // identifier when AddToBackStack was called and a negative number otherwise.
            return 0;
        }
    }

    public abstract class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        readonly FragmentManager manager;

        public FragmentPagerAdapter(FragmentManager fm) { manager = fm; }

        public abstract Fragment GetItem(int position);

        // The page's fragment, made (and added into the pager) when it doesn't exist yet.
        internal Fragment Instantiate(AndroidX.ViewPager.Widget.ViewPager pager, int position)
        {
            var tag = $"android:switcher:{pager.Id}:{position}";
            var fragment = manager.FindFragmentByTag(tag);
            if (fragment != null && fragment.IsAdded)
                return fragment;
            fragment = GetItem(position);
            manager.AddNow(fragment, 0, pager, tag);
            return fragment;
        }

        internal void Destroy(Fragment fragment) => manager.RemoveNow(fragment, false);
    }
}
