// Stand-in for AndroidX.Fragment.App (Fragment, DialogFragment, FragmentManager, FragmentTransaction, FragmentActivity): Android's lifecycle order, transactions on the UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace AndroidX.Fragment.App
{
	public class FragmentActivity : Activity
	{
		public FragmentManager SupportFragmentManager => Fragments;
	}

	public class Fragment : Java.Lang.Object
	{
		internal int state;
		internal int containerId;
		internal string tag;
		internal Bundle saved;
		internal FragmentManager manager;

		public FragmentActivity Activity => manager?.activity as FragmentActivity;
		public Context Context => manager?.activity;
		public Resources Resources => (Context ?? throw new InvalidOperationException("Fragment " + GetType().Name + " not attached to a context.")).Resources;
		public View View { get; internal set; }
		public Bundle Arguments { get; set; }
		public bool IsAdded => manager != null && manager.added.Contains(this);
		public bool IsRemoving { get; internal set; }
		/// <summary>
		/// This stub always reports false; AndroidX reports true after the fragment is detached.
		/// </summary>
		public bool IsDetached => false;
		public bool IsVisible => IsAdded && View != null && View.IsShown;

		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnDestroy() { }
		public virtual void OnSaveInstanceState(Bundle outState) { }

		internal virtual void CreateView()
		{
			var container = containerId == 0 ? null : manager.activity.FindViewById<ViewGroup>(containerId)
				?? throw new ArgumentException("No view found for id 0x" + containerId.ToString("x") + " for fragment " + GetType().Name);
			View = OnCreateView(manager.activity.LayoutInflater, container, saved);
			if (View == null) return;
			(View.Parent as ViewGroup)?.RemoveView(View);
			container?.AddView(View);
			OnViewCreated(View, saved);
		}

		internal virtual void DestroyView()
		{
			OnDestroyView();
			(View?.Parent as ViewGroup)?.RemoveView(View);
			View = null;
		}

		internal virtual void Started(bool on) { }
	}

	public class DialogFragment : Fragment
	{
		public Dialog Dialog { get; private set; }

		public virtual void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();
		public void Dismiss() => UiThread.Run(() => { if (IsAdded) manager.BeginTransaction().Remove(this).CommitAllowingStateLoss(); });

		internal override void CreateView()
		{
			Dialog = new Dialog(manager.activity);
			View = OnCreateView(manager.activity.LayoutInflater, null, saved);
			if (View != null)
			{
				Dialog.SetContentView(View);
				OnViewCreated(View, saved);
			}
			Dialog.Dismissed = Dismiss;
		}

		internal override void Started(bool on)
		{
			Dialog.Window.DecorView.Visibility = on ? ViewStates.Visible : ViewStates.Gone;
			if (on) Dialog.Show();
		}

		internal override void DestroyView()
		{
			base.DestroyView();
			Dialog.Dismissed = null;
			Dialog.Dismiss();
			Dialog = null;
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		internal readonly Activity activity;
		internal readonly List<Fragment> added = new List<Fragment>();
		readonly Queue<FragmentTransaction> pending = new Queue<FragmentTransaction>();
		int state;

		internal FragmentManager(Activity activity, Fragment parent) { this.activity = activity; }

		/// <summary>
		/// This stub keeps no back stack: the count is always 0 and PopBackStack does nothing,
		/// unlike AndroidX.
		/// </summary>
		public int BackStackEntryCount => 0;
		public void PopBackStack() { }
		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

		public bool ExecutePendingTransactions()
		{
			var any = false;
			while (true)
			{
				FragmentTransaction t;
				lock (pending) if (!pending.TryDequeue(out t)) return any;
				t.Execute();
				any = true;
			}
		}

		internal void Enqueue(FragmentTransaction t)
		{
			lock (pending) pending.Enqueue(t);
			UiThread.Post(() => { if (activity.state >= 0) ExecutePendingTransactions(); });
		}

		internal void MoveTo(int target)
		{
			state = target;
			foreach (var f in added.ToArray()) Move(f, target);
		}

		internal void AddFragment(Fragment f, int containerId, string tag)
		{
			if (added.Contains(f))
			{
				if (f.containerId == containerId) return;
				RemoveFragment(f);
			}
			f.manager = this;
			f.containerId = containerId;
			f.tag = tag;
			f.IsRemoving = false;
			added.Add(f);
			Move(f, state);
		}

		internal void RemoveFragment(Fragment f)
		{
			if (!added.Contains(f)) return;
			f.IsRemoving = true;
			Move(f, 0);
			added.Remove(f);
			f.IsRemoving = false;
			f.saved = null;
		}

		void Move(Fragment f, int target)
		{
			while (f.state < target)
			{
				switch (f.state++)
				{
					case 0: f.OnCreate(f.saved); break;
					case 1: f.CreateView(); break;
					case 2: f.OnStart(); f.Started(true); break;
					case 3: f.OnResume(); break;
				}
			}
			while (f.state > target)
			{
				switch (f.state--)
				{
					case 4: f.OnPause(); break;
					case 3: f.OnStop(); f.Started(false); break;
					case 2: f.DestroyView(); break;
					case 1: f.OnDestroy(); break;
				}
			}
		}

		internal void Save(Bundle outState)
		{
			var i = 0;
			foreach (var f in added)
			{
				var b = new Bundle();
				f.OnSaveInstanceState(b);
				b.PutString(":type", f.GetType().AssemblyQualifiedName);
				b.PutInt(":container", f.containerId);
				b.PutString(":tag", f.tag);
				if (f.Arguments != null) b.PutBundle(":args", f.Arguments);
				outState.PutBundle(":fragment" + i++, b);
			}
		}

		internal void Restore(Bundle saved)
		{
			for (var i = 0; saved?.GetBundle(":fragment" + i) is Bundle b; i++)
			{
				var f = (Fragment)Activator.CreateInstance(Type.GetType(b.GetString(":type")));
				f.Arguments = b.GetBundle(":args");
				f.saved = b;
				AddFragment(f, b.GetInt(":container"), b.GetString(":tag"));
			}
		}
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager manager;
		readonly List<Action> ops = new List<Action>();

		internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

		public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Op(() =>
		{
			foreach (var f in manager.added.Where(f => f.containerId == containerViewId && f != fragment).ToArray()) manager.RemoveFragment(f);
			manager.AddFragment(fragment, containerViewId, null);
		});

		public FragmentTransaction Add(Fragment fragment, string tag) => Op(() => manager.AddFragment(fragment, 0, tag));
		public FragmentTransaction Remove(Fragment fragment) => Op(() => manager.RemoveFragment(fragment));

		FragmentTransaction Op(Action op) { ops.Add(op); return this; }

		/// <summary>
		/// This stub always returns 0, while AndroidX returns a negative number unless the
		/// transaction was added to the back stack.
		/// </summary>
		public int Commit() { manager.Enqueue(this); return 0; }
		/// <summary>
		/// This stub behaves exactly like Commit here.
		/// </summary>
		public int CommitAllowingStateLoss() => Commit();

		internal void Execute() { foreach (var op in ops) op(); }
	}
}
