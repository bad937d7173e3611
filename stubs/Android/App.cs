// Stand-in for Mono.Android: Android.App (Application, Activity and its lifecycle, fragments, dialogs, toasts' owner).
// ActivityThread (stub-only) is the phone's activity manager: it starts, stacks, pauses and finishes activities
// on the main Looper, as the device program asks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ActivityAttribute : Attribute
	{
		public bool MainLauncher { get; set; }
		public string Label { get; set; }
		public string Theme { get; set; }
		public bool NoHistory { get; set; }
		public bool HardwareAccelerated { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
	}

	public enum ActionBarNavigationMode
	{
		/// <summary>
		/// Only Tabs is declared in this stub. It keeps Android's value 2, while Android's Standard
		/// (0) and List (1) modes are absent.
		/// </summary>
		Tabs = 2
	}

	public class Application : ContextWrapper
	{
		/// <summary>Stub-only: the device's data folder (shared preferences live under it).</summary>
		public static string DataFolder { get; private set; } = Path.GetFullPath(".device-data");

		public static Context Context { get; private set; } = new Application();

		/// <summary>Stub-only: a new application context over the given data folder.</summary>
		public static void Reset(string dataFolder)
		{
			DataFolder = Path.GetFullPath(dataFolder);
			Directory.CreateDirectory(DataFolder);
			SharedPreferences.Reset();
			Context = new Application();
		}
	}

	/// <summary>Stub-only: the phone's activity manager (the back stack) and what the screen showed (toasts, hits).</summary>
	public static class ActivityThread
	{
		public static readonly List<Activity> Stack = new List<Activity>();
		public static readonly List<string> Toasts = new List<string>();
		public static readonly List<string> Hits = new List<string>();

		public static Activity Top => Stack.Count == 0 ? null : Stack[Stack.Count - 1];

		/// <summary>Clears every activity and record and makes a new main looper and application context.</summary>
		public static void Reset(string dataFolder)
		{
			Stack.Clear();
			Toasts.Clear();
			Hits.Clear();
			Looper.Reset();
			Application.Reset(dataFolder);
			Looper.Idle = LayoutPass;
		}

		public static void Launch(Type activityType) => StartActivity(Application.Context, new Intent(Application.Context, activityType));

		internal static void StartActivity(Context from, Intent intent)
		{
			if (intent.ComponentType == null || !typeof(Activity).IsAssignableFrom(intent.ComponentType))
			{
				throw new ActivityNotFoundException("No Activity found to handle " + intent.ComponentType);
			}
			Looper.MainLooper.Post(() => Start(intent));
		}

		private static void Start(Intent intent)
		{
			var type = intent.ComponentType;
			var prev = Stack.LastOrDefault(a => a.IsResumed);
			if (intent.Flags.HasFlag(ActivityFlags.ClearTask) && intent.Flags.HasFlag(ActivityFlags.NewTask))
			{
				Stack.ToList().ForEach(Destroy);
			}
			else if (intent.Flags.HasFlag(ActivityFlags.ClearTop))
			{
				var at = Stack.FindLastIndex(a => a.GetType() == type);
				if (at >= 0)
				{
					Stack.Skip(at).ToList().ForEach(Destroy);
				}
			}
			if (prev != null && prev.IsResumed)
			{
				prev.PerformPause();
			}
			var activity = (Activity)Activator.CreateInstance(type);
			activity.Intent = intent;
			Stack.Add(activity);
			try
			{
				activity.PerformCreate();
				if (!activity.IsFinishing)
				{
					activity.PerformStart();
					activity.PerformResume();
				}
			}
			catch
			{
				Stack.Remove(activity);
				throw;
			}
			foreach (var below in Stack.Where(a => a != activity).ToList())
			{
				if (below.IsStarted)
				{
					below.PerformStop();
				}
				if (below.NoHistory || below.IsFinishing)
				{
					Destroy(below);
				}
			}
			if (activity.IsFinishing)
			{
				Remove(activity);
			}
		}

		private static void Destroy(Activity a)
		{
			if (a.IsResumed)
			{
				a.PerformPause();
			}
			if (a.IsStarted)
			{
				a.PerformStop();
			}
			Stack.Remove(a);
			if (!a.IsDestroyed)
			{
				a.PerformDestroy();
			}
		}

		/// <summary>Finishes an activity; the one below, if any, comes back.</summary>
		internal static void Remove(Activity a)
		{
			if (!Stack.Contains(a))
			{
				if (!a.IsDestroyed && a.IsCreated)
				{
					a.PerformDestroy();
				}
				return;
			}
			var wasTop = a == Top;
			Destroy(a);
			var top = Top;
			if (wasTop && top != null && !top.IsResumed)
			{
				if (!top.IsStarted)
				{
					top.PerformStart();
				}
				top.PerformResume();
			}
		}

		/// <summary>Back on the phone: cancels the top dialog when cancelable, else the activity's OnBackPressed.</summary>
		public static void Back()
		{
			var top = Top;
			if (top == null)
			{
				return;
			}
			var dialog = top.Dialogs.LastOrDefault();
			if (dialog != null)
			{
				if (dialog.Cancelable)
				{
					dialog.Cancel();
				}
				return;
			}
			top.OnBackPressed();
		}

		/// <summary>The layout pass: builds the options menu when invalid and asks lists of the shown screen for their rows.</summary>
		public static bool LayoutPass()
		{
			var top = Top;
			if (top == null || !top.IsResumed)
			{
				return false;
			}
			var worked = false;
			Looper.MainLooper.Run(() =>
			{
				if (top.MenuInvalid)
				{
					top.BuildOptionsMenu();
					worked = true;
				}
				foreach (var root in new[] { top.ContentView }.Concat(top.Dialogs.Select(d => d.ContentView)).Where(v => v != null))
				{
					worked |= root.LayoutPass();
				}
			});
			return worked;
		}
	}

	public class ActivityNotFoundException : Java.Lang.Exception
	{
		public ActivityNotFoundException(string message) : base(message)
		{
		}
	}

	public class Activity : ContextWrapper
	{
		private LayoutInflater _inflater;
		private FragmentManager _fragmentManager;

		public Intent Intent { get; set; }

		public string Title { get; set; }

		public bool IsFinishing { get; private set; }

		public bool IsDestroyed { get; private set; }

		/// <summary>Stub-only lifecycle state, kept by the activity manager.</summary>
		public bool IsCreated { get; private set; }
		public bool IsStarted { get; private set; }
		public bool IsResumed { get; private set; }

		/// <summary>Stub-only: the root of the last SetContentView (null before).</summary>
		public View ContentView { get; private set; }

		/// <summary>Stub-only: open dialogs, the top one last.</summary>
		public List<Dialog> Dialogs { get; } = new List<Dialog>();

		/// <summary>Stub-only: the options menu as last built (null before).</summary>
		public IMenu OptionsMenu { get; private set; }

		internal bool MenuInvalid;

		internal ActivityAttribute Attribute => GetType().GetCustomAttribute<ActivityAttribute>(false);

		/// <summary>Stub-only: NoHistory from [Activity] or the intent's flags.</summary>
		public bool NoHistory => (Attribute?.NoHistory ?? false) || (Intent != null && Intent.Flags.HasFlag(ActivityFlags.NoHistory));

		public LayoutInflater LayoutInflater => _inflater ?? (_inflater = new LayoutInflater(this));

		public virtual MenuInflater MenuInflater => new MenuInflater(this);

		public FragmentManager FragmentManager => _fragmentManager ?? (_fragmentManager = new FragmentManager(this));

		public virtual void SetContentView(int layoutResID)
		{
			ContentView = LayoutInflater.Inflate(layoutResID, null);
		}

		public View FindViewById(int id) => ContentView?.FindViewById(id);

		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		public virtual void Finish()
		{
			IsFinishing = true;
			Looper.MainLooper.Post(() => ActivityThread.Remove(this));
		}

		public virtual void OnBackPressed() => Finish();

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		internal void PerformCreate()
		{
			var attribute = Attribute;
			Title = attribute?.Label != null ? ResourceTable.Resolve(attribute.Label) : ResourceTable.AppLabel;
			if (attribute?.Theme != null)
			{
				ThemeResId = ResourceTable.Id(attribute.Theme.TrimStart('@'));
			}
			IsCreated = true;
			// The bundle is always null in this stub, so saved state is never handed back. Android
			// passes the saved state when it recreates an activity.
			OnCreate(null);
		}

		internal void PerformStart()
		{
			// Only the flag changes here. Unlike Android, this stub runs no OnStart callback.
			IsStarted = true;
		}

		internal void PerformResume()
		{
			IsResumed = true;
			OnResume();
			// As on a phone, the options menu exists once the activity shows, before any later answer comes in.
			if (OptionsMenu == null)
			{
				BuildOptionsMenu();
			}
		}

		internal void PerformPause()
		{
			// Only IsResumed is cleared. Unlike Android, this stub runs no OnPause callback.
			IsResumed = false;
		}

		internal void PerformStop()
		{
			// Only IsStarted is cleared. Unlike Android, this stub runs no OnStop callback.
			IsStarted = false;
		}

		internal void PerformDestroy()
		{
			IsDestroyed = true;
			IsFinishing = true;
			Dialogs.Clear();
			OnDestroy();
		}

		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		public virtual void InvalidateOptionsMenu()
		{
			MenuInvalid = true;
		}

		internal void BuildOptionsMenu()
		{
			MenuInvalid = false;
			var menu = new Menu(this);
			OptionsMenu = OnCreateOptionsMenu(menu) ? menu : new Menu(this);
		}

		public void RegisterForContextMenu(View view)
		{
			view.ContextMenuOwner = this;
		}

		public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
		{
		}

		/// <summary>Stub-only: a tap on an options menu item (Android.Resource.Id.Home for the home/up button).</summary>
		public bool PerformOptionsItem(int itemId)
		{
			var item = itemId == Android.Resource.Id.Home ? new MenuItem { ItemId = itemId, Title = "home" } : OptionsMenu?.FindItem(itemId);
			if (item == null || !item.IsVisible || !item.IsEnabled)
			{
				throw new InvalidOperationException("no enabled menu item " + (ResourceTable.Name(itemId) ?? itemId.ToString()));
			}
			return OnOptionsItemSelected(item);
		}

		/// <summary>Stub-only: a long-pressed view asks its activity for its context menu (the app adds no item, so none opens).</summary>
		internal void ShowContextMenu(View v, IContextMenuContextMenuInfo info)
		{
			OnCreateContextMenu(new Menu(this), v, info);
		}
	}

	public class Fragment : Java.Lang.Object
	{
		public Activity Activity { get; internal set; }
		public View View { get; internal set; }
		public string Tag { get; internal set; }
		public bool IsDetached { get; internal set; }
		internal FragmentManager Manager;
		internal int ContainerId;

		public virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

		public virtual void OnActivityCreated(Bundle savedInstanceState)
		{
		}

		internal virtual void Create()
		{
			OnCreate(null);
			CreateView();
		}

		internal void CreateView()
		{
			var container = ContainerId == 0 ? null : Activity.FindViewById(ContainerId) as ViewGroup;
			View = OnCreateView(Activity.LayoutInflater, container, null);
			if (View != null && container != null)
			{
				container.AddView(View);
			}
			OnActivityCreated(null);
		}

		internal void DestroyView()
		{
			(View?.Parent as ViewGroup)?.RemoveView(View);
			View = null;
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		internal readonly Activity Activity;
		internal readonly List<Fragment> Fragments = new List<Fragment>();

		internal FragmentManager(Activity activity)
		{
			Activity = activity;
		}

		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		private readonly FragmentManager _manager;
		private readonly List<Action> _ops = new List<Action>();
		private bool _committed;

		internal FragmentTransaction(FragmentManager manager)
		{
			_manager = manager;
		}

		internal bool IsEmpty => _ops.Count == 0;

		private FragmentTransaction Op(Action op)
		{
			_ops.Add(op);
			return this;
		}

		public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);

		public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);

		private FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Op(() =>
		{
			fragment.Manager = _manager;
			fragment.Activity = _manager.Activity;
			fragment.ContainerId = containerViewId;
			fragment.Tag = tag ?? fragment.Tag;
			_manager.Fragments.Add(fragment);
			fragment.Create();
		});

		public FragmentTransaction Detach(Fragment fragment) => Op(() =>
		{
			if (!fragment.IsDetached)
			{
				fragment.IsDetached = true;
				fragment.DestroyView();
			}
		});

		public FragmentTransaction Attach(Fragment fragment) => Op(() =>
		{
			if (fragment.IsDetached)
			{
				fragment.IsDetached = false;
				fragment.CreateView();
			}
		});

		public int Commit()
		{
			if (_committed)
			{
				// A second commit throws InvalidOperationException in this stub, where Android
				// throws IllegalStateException.
				throw new InvalidOperationException("commit already called");
			}
			_committed = true;
			Looper.MainLooper.Post(() => _ops.ForEach(op => op()));
			// This always returns 0 in this stub. Android returns the back stack entry's id, or a
			// negative number when the transaction was not added to the back stack.
			return 0;
		}
	}

	public class DialogFragment : Fragment
	{
		private bool _cancelable = true;

		public Dialog Dialog { get; private set; }

		public bool Cancelable
		{
			get => _cancelable;
			set
			{
				_cancelable = value;
				Dialog?.SetCancelable(value);
			}
		}

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

		public int Show(FragmentTransaction transaction, string tag) => transaction.Add(this, tag).Commit();

		public virtual void Dismiss()
		{
			if (Dialog != null && Dialog.IsShowing)
			{
				Dialog.Dismiss();
			}
			else
			{
				Gone();
			}
		}

		internal override void Create()
		{
			OnCreate(null);
			Dialog = OnCreateDialog(null);
			Dialog.Fragment = this;
			Dialog.SetCancelable(_cancelable);
			View = OnCreateView(Activity.LayoutInflater, null, null);
			if (View != null)
			{
				Dialog.SetContentView(View);
			}
			OnActivityCreated(null);
			Dialog.Show();
		}

		internal void Gone()
		{
			Manager?.Fragments.Remove(this);
			Manager = null;
		}
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		internal DialogFragment Fragment;
		private Activity _owner;

		public Dialog(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public Window Window { get; } = new Window();

		public bool IsShowing { get; private set; }

		/// <summary>Stub-only: title, cancelable flag and content as set.</summary>
		public string Title { get; private set; }
		public bool Cancelable { get; private set; } = true;
		public View ContentView { get; private set; }

		public void SetTitle(int titleId) => Title = Context.GetString(titleId);

		public void SetCancelable(bool flag) => Cancelable = flag;

		public void SetContentView(View view) => ContentView = view;

		public virtual void Show()
		{
			if (IsShowing)
			{
				return;
			}
			_owner = Context as Activity ?? ActivityThread.Top;
			_owner?.Dialogs.Add(this);
			IsShowing = true;
		}

		public virtual void Dismiss()
		{
			if (!IsShowing)
			{
				return;
			}
			IsShowing = false;
			_owner?.Dialogs.Remove(this);
			Fragment?.Gone();
		}

		public void Cancel()
		{
			// Here Cancel is the same as Dismiss. Android's Cancel also notifies a cancel listener
			// before dismissing.
			Dismiss();
		}
	}

	public class AlertDialog : Dialog
	{
		public AlertDialog(Context context) : base(context)
		{
		}

		/// <summary>Stub-only: the message and the single-choice items as set.</summary>
		public string Message { get; private set; }
		public string[] Items { get; private set; }
		public int CheckedItem { get; private set; } = -1;
		private EventHandler<DialogClickEventArgs> _itemHandler;

		public void SetMessage(string message) => Message = message;

		/// <summary>Stub-only: a tap on list item index (a single-choice list stays open: the handler closes it).</summary>
		public void ClickItem(int index)
		{
			if (Items == null || index < 0 || index >= Items.Length)
			{
				throw new ArgumentOutOfRangeException(nameof(index), "no item " + index);
			}
			CheckedItem = index;
			_itemHandler?.Invoke(this, new DialogClickEventArgs(index));
		}

		public class Builder : Java.Lang.Object
		{
			private readonly AlertDialog _dialog;

			public Builder(Context context)
			{
				_dialog = new AlertDialog(context);
			}

			public Builder SetTitle(int titleId)
			{
				_dialog.SetTitle(titleId);
				return this;
			}

			public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog.Items = items;
				_dialog.CheckedItem = checkedItem;
				_dialog._itemHandler = handler;
				return this;
			}

			public AlertDialog Show()
			{
				_dialog.Show();
				return _dialog;
			}
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context)
		{
		}
	}

	public class DatePickerDialog : AlertDialog
	{
		private readonly EventHandler<DateSetEventArgs> _callBack;

		public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
		{
			_callBack = callBack;
			DatePicker = new DatePicker(context);
			DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
		}

		public DatePicker DatePicker { get; }

		/// <summary>Stub-only: the user sets a date and taps OK.</summary>
		public void Pick(DateTime date)
		{
			DatePicker.UpdateDate(date.Year, date.Month - 1, date.Day);
			_callBack?.Invoke(this, new DateSetEventArgs(DatePicker, date.Year, date.Month - 1, date.Day));
			Dismiss();
		}

		public class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs(DatePicker view, int year, int monthOfYear, int dayOfMonth)
			{
				View = view;
				Year = year;
				MonthOfYear = monthOfYear;
				DayOfMonth = dayOfMonth;
			}

			public DatePicker View { get; }
			public int Year { get; }
			public int MonthOfYear { get; }
			public int DayOfMonth { get; }
			public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
		}
	}
}
