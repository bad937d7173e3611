// Stand-in for the Android support libraries (Android.Support.V4.App/.Widget/.View, Android.Support.V7.App/.Widget,
// Android.Support.Design.Widget): FragmentActivity and support fragments, AppCompatActivity with its action bar
// (home/up, tabs with listeners and custom views), DrawerLayout and the drawer toggle.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
	public class Fragment : Android.App.Fragment
	{
		public new FragmentActivity Activity => (FragmentActivity)base.Activity;
	}

	public class FragmentManager : Android.App.FragmentManager
	{
		internal FragmentManager(Android.App.Activity activity) : base(activity)
		{
		}

		public new FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
	}

	public class FragmentTransaction : Android.App.FragmentTransaction
	{
		internal FragmentTransaction(FragmentManager manager) : base(manager)
		{
		}
	}

	public class FragmentActivity : Android.App.Activity
	{
		private FragmentManager _supportFragmentManager;

		public FragmentManager SupportFragmentManager => _supportFragmentManager ?? (_supportFragmentManager = new FragmentManager(this));
	}
}

namespace Android.Support.V4.View
{
	/// <summary>Nothing in the app calls a member of this namespace; the drawer toggle uses Start.</summary>
	public static class GravityCompat
	{
		public const int Start = 8388611;
	}
}

namespace Android.Support.V4.Widget
{
	/// <summary>Children with layout_gravity start/left/end/right are drawers, shown only while open.</summary>
	public class DrawerLayout : ViewGroup
	{
		private readonly HashSet<Android.Views.View> _open = new HashSet<Android.Views.View>();
		private readonly List<IDrawerListener> _listeners = new List<IDrawerListener>();

		public DrawerLayout(Context context) : base(context)
		{
		}

		public interface IDrawerListener
		{
			void OnDrawerClosed(Android.Views.View drawerView);
			void OnDrawerOpened(Android.Views.View drawerView);
			void OnDrawerSlide(Android.Views.View drawerView, float slideOffset);
			void OnDrawerStateChanged(int newState);
		}

		private static string Side(string gravity) => gravity == null ? null : gravity.Contains("start") || gravity.Contains("left") ? "start" : gravity.Contains("end") || gravity.Contains("right") ? "end" : null;

		private static string Side(int gravity) => gravity == 3 || gravity == 8388611 ? "start" : gravity == 5 || gravity == 8388613 ? "end" : null;

		private Android.Views.View Drawer(string side) => Children.FirstOrDefault(c => c.LayoutAttributes.TryGetValue("layout_gravity", out var g) && Side(g) == side);

		private bool IsDrawer(Android.Views.View v) => v.LayoutAttributes.TryGetValue("layout_gravity", out var g) && Side(g) != null;

		public override bool Shows(Android.Views.View child) => !IsDrawer(child) || _open.Contains(child);

		public void SetDrawerListener(IDrawerListener listener)
		{
			_listeners.Clear();
			_listeners.Add(listener);
		}

		public void OpenDrawer(int gravity) => OpenDrawer(Drawer(Side(gravity)));

		/// <summary>
		/// Opens at once, and each listener gets one slide at 1, then opened, then state 0. The
		/// support library instead animates the drawer, reporting many slide offsets and the
		/// dragging and settling states first.
		/// </summary>
		public void OpenDrawer(Android.Views.View drawerView)
		{
			if (drawerView != null && _open.Add(drawerView))
			{
				_listeners.ToList().ForEach(l =>
				{
					l.OnDrawerSlide(drawerView, 1f);
					l.OnDrawerOpened(drawerView);
					l.OnDrawerStateChanged(0);
				});
			}
		}

		public void CloseDrawer(int gravity) => CloseDrawer(Drawer(Side(gravity)));

		public void CloseDrawer(Android.Views.View drawerView)
		{
			if (drawerView != null && _open.Remove(drawerView))
			{
				_listeners.ToList().ForEach(l =>
				{
					l.OnDrawerSlide(drawerView, 0f);
					l.OnDrawerClosed(drawerView);
					l.OnDrawerStateChanged(0);
				});
			}
		}

		public void CloseDrawers() => _open.ToList().ForEach(CloseDrawer);

		public bool IsDrawerOpen(int drawerGravity) => Drawer(Side(drawerGravity)) is Android.Views.View v && _open.Contains(v);
	}
}

namespace Android.Support.V7.Widget
{
	/// <summary>Nothing in the app calls a member of this namespace; the class keeps it in existence.</summary>
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : base(context)
		{
		}
	}
}

namespace Android.Support.Design.Widget
{
	/// <summary>Nothing in the app calls a member of this namespace; the class keeps it in existence.</summary>
	public class NavigationView : FrameLayout
	{
		public NavigationView(Context context) : base(context)
		{
		}
	}
}

namespace Android.Support.V7.App
{
	using Android.Support.V4.App;
	using Android.Support.V4.View;
	using Android.Support.V4.Widget;

	public class AppCompatActivity : FragmentActivity
	{
		private ActionBar _actionBar;

		public ActionBar SupportActionBar => _actionBar ?? (_actionBar = new ActionBar(this));

		/// <summary>Stub-only: the drawer toggle made for this activity, if any (it shows the home button).</summary>
		public ActionBarDrawerToggle DrawerToggle { get; internal set; }
	}

	public class ActionBar : Java.Lang.Object
	{
		private readonly AppCompatActivity _activity;
		private readonly List<Tab> _tabs = new List<Tab>();

		internal ActionBar(AppCompatActivity activity)
		{
			_activity = activity;
		}

		/// <summary>Stub-only: the flags as set.</summary>
		public bool DisplayHomeAsUpEnabled { get; private set; }
		public bool HomeButtonEnabled { get; private set; }
		public int NavigationMode { get; set; }

		public int TabCount => _tabs.Count;

		public Tab SelectedTab { get; private set; }

		public int SelectedNavigationIndex => SelectedTab?.Position ?? -1;

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;

		public void SetHomeButtonEnabled(bool enabled) => HomeButtonEnabled = enabled;

		public Tab NewTab() => new Tab(this);

		public Tab GetTabAt(int index) => index >= 0 && index < _tabs.Count ? _tabs[index] : null;

		/// <summary>The first tab added is selected at once.</summary>
		public void AddTab(Tab tab)
		{
			tab.Position = _tabs.Count;
			_tabs.Add(tab);
			if (_tabs.Count == 1)
			{
				SelectTab(tab);
			}
		}

		/// <summary>Unselects the current tab and selects this one, each listener given one fragment transaction.</summary>
		public void SelectTab(Tab tab)
		{
			var ft = _activity.SupportFragmentManager.BeginTransaction();
			if (tab == SelectedTab)
			{
				tab?.Listener?.OnTabReselected(tab, ft);
			}
			else
			{
				var old = SelectedTab;
				SelectedTab = tab;
				if (old != null)
				{
					old.Listener?.OnTabUnselected(old, ft);
				}
				tab?.Listener?.OnTabSelected(tab, ft);
			}
			if (!ft.IsEmpty)
			{
				ft.Commit();
			}
		}

		public interface ITabListener
		{
			void OnTabSelected(Tab tab, Android.Support.V4.App.FragmentTransaction ft);
			void OnTabUnselected(Tab tab, Android.Support.V4.App.FragmentTransaction ft);
			void OnTabReselected(Tab tab, Android.Support.V4.App.FragmentTransaction ft);
		}

		public class Tab : Java.Lang.Object
		{
			private readonly ActionBar _bar;

			internal Tab(ActionBar bar)
			{
				_bar = bar;
			}

			public int Position { get; internal set; } = -1;
			public Android.Views.View CustomView { get; private set; }
			internal ITabListener Listener;

			public Tab SetTabListener(ITabListener listener)
			{
				Listener = listener;
				return this;
			}

			public Tab SetCustomView(int layoutResId)
			{
				CustomView = _bar._activity.LayoutInflater.Inflate(layoutResId, null);
				return this;
			}

		}
	}

	/// <summary>Opens and closes the start drawer from the action bar's home button and hears the drawer's changes.</summary>
	public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
	{
		private readonly DrawerLayout _drawer;

		/// <summary>
		/// The two content-description resources are ignored. The toggle is not added as a drawer
		/// listener here; the caller still has to do that.
		/// </summary>
		public ActionBarDrawerToggle(Android.App.Activity activity, DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
		{
			_drawer = drawerLayout;
			if (activity is AppCompatActivity a)
			{
				a.DrawerToggle = this;
			}
		}

		/// <summary>
		/// Does nothing here, while the support library's toggle redraws its indicator icon to
		/// match the drawer's open or closed state.
		/// </summary>
		public void SyncState()
		{
		}

		public bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item == null || item.ItemId != Android.Resource.Id.Home)
			{
				return false;
			}
			if (_drawer.IsDrawerOpen(GravityCompat.Start))
			{
				_drawer.CloseDrawer(GravityCompat.Start);
			}
			else
			{
				_drawer.OpenDrawer(GravityCompat.Start);
			}
			return true;
		}

		public virtual void OnDrawerOpened(Android.Views.View drawerView)
		{
		}

		public virtual void OnDrawerClosed(Android.Views.View drawerView)
		{
		}

		public virtual void OnDrawerSlide(Android.Views.View drawerView, float slideOffset)
		{
		}

		public virtual void OnDrawerStateChanged(int newState)
		{
		}
	}
}
