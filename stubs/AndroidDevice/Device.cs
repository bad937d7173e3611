// Stand-in for the phone: loads the app, starts its launcher activity on the main looper, takes touches by view id
// and prints the screen. The same calls serve the device program (Program.cs) and the tests (C# API).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Activity = Android.App.Activity;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content.Res;
using Android.Gms.Analytics;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace AndroidDevice
{
	/// <summary>An app crash (app code threw during a touch); Screen is what the phone showed after it.</summary>
	public sealed class AppCrashException : Exception
	{
		public AppCrashException(Exception inner, string screen) : base("The app threw: " + inner.Message, inner)
		{
			Screen = screen;
		}

		public string Screen { get; }
	}

	public sealed class Device : IDisposable
	{
		private int _toastsShown, _hitsShown;

		private Device()
		{
		}

		/// <summary>Exceptions thrown by app code so far.</summary>
		public List<Exception> Errors { get; } = new List<Exception>();

		/// <summary>When true (the default) a touch during which the app threw ends with AppCrashException.</summary>
		public bool ThrowOnAppError { get; set; } = true;

		public Activity CurrentActivity => ActivityThread.Top;

		/// <summary>Resets every static part (MvvmCross, the activity manager, the looper), points the app at apiUrl and starts its launcher.</summary>
		public static Device Start(string apiUrl, string dataFolder = null, bool throwOnAppError = true)
		{
			HttpWatch.Enable();
			HttpWatch.Created = 0;
			Cirrious.CrossCore.Mvx.Reset();
			if (apiUrl != null)
			{
				Environment.SetEnvironmentVariable("NETPAY_API_URL", apiUrl);
			}
			var app = Assembly.Load("NetPayMobile.AndroidApp");
			ResourceTable.AppAssembly = app;
			ActivityThread.Reset(dataFolder ?? ".device-data");
			var device = new Device { ThrowOnAppError = throwOnAppError };
			Looper.Crash = device.Errors.Add;
			var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>(false)?.MainLauncher == true)
				?? throw new InvalidOperationException("no activity has [Activity(MainLauncher = true)]");
			device.Settle(() => ActivityThread.Launch(launcher), 0);
			return device;
		}

		public void Dispose()
		{
			if (Looper.Crash == (Action<Exception>)Errors.Add)
			{
				Looper.Crash = null;
			}
		}

		/// <summary>Runs one command line (type, click, longpress, item, group, child, tab, menu, back, pick, url, screen).</summary>
		public string Run(string line)
		{
			var parts = line.Trim().Split(' ', 2 + (line.TrimStart().StartsWith("type ") ? 0 : 2), StringSplitOptions.RemoveEmptyEntries);
			string Arg(int i) => i < parts.Length ? parts[i] : throw new ArgumentException("missing argument " + i + " of: " + line);
			int Num(int i) => int.Parse(Arg(i), CultureInfo.InvariantCulture);
			switch (parts.Length == 0 ? "" : parts[0])
			{
				case "type":
					var rest = Arg(1).Split(' ', 2);
					return Type(rest[0], rest.Length > 1 ? rest[1] : "");
				case "click": return Click(Arg(1));
				case "longpress": return LongPress(Arg(1));
				case "item": return Item(Arg(1), Num(2));
				case "group": return Group(Arg(1), Num(2));
				case "child": return Child(Arg(1), Num(2), Num(3));
				case "tab": return Tab(Num(1));
				case "menu": return Menu(Arg(1));
				case "back": return Back();
				case "pick": return Pick(Arg(1));
				case "url": return Url(Arg(1));
				case "screen":
				case "": return Screen();
				default: throw new ArgumentException("unknown command: " + parts[0]);
			}
		}

		public string Type(string id, string text)
		{
			var view = Find<EditText>(id);
			if (!view.Enabled || !view.FocusableInTouchMode)
			{
				throw new InvalidOperationException(id + " does not take typing");
			}
			return Touch(() =>
			{
				// The whole text is set in one step and the cursor goes to its end, so change
				// listeners fire once per command rather than once per key as they would for real
				// typing.
				view.Text = text;
				view.SetSelection(view.Text.Length);
			});
		}

		public string Click(string id)
		{
			var view = Find<View>(id);
			// On a disabled view the tap throws, whereas a phone would simply ignore the touch.
			if (!view.Enabled)
			{
				throw new InvalidOperationException(id + " is disabled");
			}
			return Touch(() => view.PerformClick());
		}

		public string LongPress(string id)
		{
			var view = Find<View>(id);
			return Touch(() => view.PerformLongClick());
		}

		public string Item(string listId, int row)
		{
			var list = Find<ListView>(listId);
			return Touch(() => list.ClickRow(row));
		}

		public string Group(string listId, int group)
		{
			var list = Find<ExpandableListView>(listId);
			return Touch(() => list.ClickGroup(group));
		}

		public string Child(string listId, int group, int child)
		{
			var list = Find<ExpandableListView>(listId);
			return Touch(() => list.ClickChild(group, child));
		}

		public string Tab(int n)
		{
			var bar = (CurrentActivity as AppCompatActivity)?.SupportActionBar;
			var tab = bar?.GetTabAt(n) ?? throw new InvalidOperationException("no tab " + n);
			return Touch(() => bar.SelectTab(tab));
		}

		/// <summary>A tap on an options menu item by id name, "home" for the home/up button.</summary>
		public string Menu(string itemId)
		{
			var activity = CurrentActivity ?? throw new InvalidOperationException("no activity");
			if (itemId == "home")
			{
				if (!HasHome(activity))
				{
					throw new InvalidOperationException("no home button");
				}
				return Touch(() => activity.PerformOptionsItem(Android.Resource.Id.Home));
			}
			var id = IdOf(itemId);
			if (activity.OptionsMenu?.FindItem(id) == null)
			{
				throw new InvalidOperationException("no menu item " + itemId);
			}
			return Touch(() => activity.PerformOptionsItem(id));
		}

		public string Back() => Touch(ActivityThread.Back);

		/// <summary>Answers the open picker: a date (yyyy-MM-dd) for a date picker, an index for a list.</summary>
		public string Pick(string value)
		{
			switch (TopDialog)
			{
				case DatePickerDialog date:
					var day = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
					return Touch(() => date.Pick(day));
				case AlertDialog list when list.Items != null:
					var index = int.Parse(value, CultureInfo.InvariantCulture);
					return Touch(() => list.ClickItem(index));
				default:
					throw new InvalidOperationException("no picker is open");
			}
		}

		/// <summary>The shown page navigates to url, as its own link or script would.</summary>
		public string Url(string url)
		{
			var web = Shown().OfType<WebView>().FirstOrDefault() ?? throw new InvalidOperationException("no web view is shown");
			return Touch(() => web.Navigate(url));
		}

		/// <summary>The shown view with this id name: in the top dialog when one is open, else in the activity.</summary>
		public T Find<T>(string id) where T : View
		{
			var number = IdOf(id);
			var view = Shown().FirstOrDefault(v => v.Id == number) ?? throw new InvalidOperationException("no shown view " + id);
			return view as T ?? throw new InvalidOperationException(id + " is a " + view.GetType().Name + ", not a " + typeof(T).Name);
		}

		private static int IdOf(string name) => ResourceTable.Id("id/" + name) is int id && id != 0 ? id : throw new InvalidOperationException("no id " + name);

		private static Dialog TopDialog => ActivityThread.Top?.Dialogs.LastOrDefault(d => !(d is ProgressDialog));

		private static IEnumerable<View> Shown()
		{
			var root = TopDialog != null ? TopDialog.ContentView : ActivityThread.Top?.ContentView;
			return root == null ? Enumerable.Empty<View>() : root.Descendants().Where(v => v.IsShown);
		}

		private static bool HasHome(Activity a) => a is AppCompatActivity c && (c.SupportActionBar.DisplayHomeAsUpEnabled || c.SupportActionBar.HomeButtonEnabled || c.DrawerToggle != null);

		private string Touch(Action touch) => Settle(touch, Errors.Count) ?? Screen();

		/// <summary>Runs the touch on the main looper until the app is idle; throws when the app threw (and ThrowOnAppError).</summary>
		private string Settle(Action touch, int errors)
		{
			var looper = Looper.MainLooper;
			looper.Post(touch);
			looper.RunUntilIdle(() => HttpWatch.Busy(looper) || (looper.PendingOperations > 0 && !WaitingOnUser()));
			if (ThrowOnAppError && Errors.Count > errors)
			{
				throw new AppCrashException(Errors[errors], Screen());
			}
			return null;
		}

		private static bool WaitingOnUser() => TopDialog != null;

		/// <summary>What the phone shows now, with the toasts, hits and app errors since the last print.</summary>
		public string Screen()
		{
			var sb = new StringBuilder();
			var activity = CurrentActivity;
			if (activity == null)
			{
				sb.AppendLine("(no activity: the app is closed)");
			}
			else
			{
				sb.AppendLine("== " + activity.GetType().Name + " \"" + activity.Title + "\" ==");
				if (activity.ContentView != null)
				{
					Print(sb, activity.ContentView, "  ");
				}
				var bar = (activity as AppCompatActivity)?.SupportActionBar;
				if (bar != null && bar.TabCount > 0)
				{
					sb.AppendLine("tabs: " + string.Join(" | ", Enumerable.Range(0, bar.TabCount).Select(i => (bar.SelectedNavigationIndex == i ? "*" : "") + "[" + i + "] " + TabText(bar.GetTabAt(i)))));
				}
				var items = new List<string>();
				if (HasHome(activity))
				{
					items.Add("home");
				}
				items.AddRange(MenuItems(activity.OptionsMenu));
				if (items.Count > 0)
				{
					sb.AppendLine("menu: " + string.Join(" | ", items));
				}
				foreach (var dialog in activity.Dialogs)
				{
					PrintDialog(sb, dialog);
				}
			}
			foreach (var toast in ActivityThread.Toasts.Skip(_toastsShown))
			{
				sb.AppendLine("toast: \"" + toast + "\"");
			}
			foreach (var hit in ActivityThread.Hits.Skip(_hitsShown))
			{
				sb.AppendLine("hit: " + hit);
			}
			_toastsShown = ActivityThread.Toasts.Count;
			_hitsShown = ActivityThread.Hits.Count;
			return sb.ToString();
		}

		private static string TabText(ActionBar.Tab tab) => string.Join(" ", tab.CustomView?.Descendants().OfType<TextView>().Where(t => t.IsShown && t.Text != "").Select(t => "\"" + t.Text + "\"") ?? new string[0]);

		private static IEnumerable<string> MenuItems(IMenu menu)
		{
			for (var i = 0; i < (menu?.Size() ?? 0); i++)
			{
				var item = menu.GetItem(i);
				if (item.IsVisible)
				{
					yield return "[" + IdName(item.ItemId) + "] \"" + item.Title + "\"" + (item.IsEnabled ? "" : " disabled");
				}
			}
		}

		private static void PrintDialog(StringBuilder sb, Dialog dialog)
		{
			if (dialog is ProgressDialog progress)
			{
				sb.AppendLine("progress: \"" + progress.Message + "\"");
				return;
			}
			var alert = dialog as AlertDialog;
			sb.AppendLine((dialog is DatePickerDialog ? "date picker" : alert?.Items != null ? "list picker" : "dialog")
				+ (dialog.Title != null ? " \"" + dialog.Title + "\"" : "") + (dialog is DatePickerDialog d ? " " + d.DatePicker.DateTime.ToString("yyyy-MM-dd") : ""));
			if (alert?.Message != null)
			{
				sb.AppendLine("  message \"" + alert.Message + "\"");
			}
			for (var i = 0; i < (alert?.Items?.Length ?? 0); i++)
			{
				sb.AppendLine("  " + (i == alert.CheckedItem ? "*" : "") + i + ": \"" + alert.Items[i] + "\"");
			}
			if (dialog.ContentView != null)
			{
				Print(sb, dialog.ContentView, "  ");
			}
		}

		private static string IdName(int id)
		{
			if (id == 0)
			{
				return "";
			}
			var name = ResourceTable.Name(id);
			return name != null && name.StartsWith("id/") ? name.Substring(3) : "0x" + id.ToString("x");
		}

		private static void Print(StringBuilder sb, View view, string indent)
		{
			if (view.Visibility != ViewStates.Visible)
			{
				return;
			}
			var line = Describe(view);
			if (view is ExpandableListView expandable)
			{
				sb.AppendLine(indent + line + " " + expandable.ExpandableListAdapter?.GroupCount + " groups");
				foreach (var row in expandable.FlatRows)
				{
					sb.AppendLine(indent + (row.Child < 0 ? "  group " + row.Group + (expandable.IsGroupExpanded(row.Group) ? " (expanded)" : "") : "    child " + row.Group + "/" + row.Child) + ": " + Flat(row.View));
				}
				PrintFooters(sb, expandable, expandable.FlatRows.Select(r => r.View), indent);
				return;
			}
			if (view is ListView list)
			{
				sb.AppendLine(indent + line + " " + list.Rows.Count + " rows");
				for (var i = 0; i < list.Rows.Count; i++)
				{
					sb.AppendLine(indent + "  row " + i + ": " + Flat(list.Rows[i]));
				}
				PrintFooters(sb, list, list.Rows, indent);
				return;
			}
			if (line != null)
			{
				sb.AppendLine(indent + line);
			}
			if (view is WebView web)
			{
				sb.AppendLine(indent + "  page " + (web.Url ?? "(none)"));
				web.Scripts.ForEach(s => sb.AppendLine(indent + "  script " + s));
			}
			else if (view is ViewGroup group)
			{
				for (var i = 0; i < group.ChildCount; i++)
				{
					var child = group.GetChildAt(i);
					if (group.Shows(child))
					{
						Print(sb, child, line == null ? indent : indent + "  ");
					}
				}
			}
		}

		private static void PrintFooters(StringBuilder sb, ListView list, IEnumerable<View> rows, string indent)
		{
			var skip = new HashSet<View>(rows);
			for (var i = 0; i < list.ChildCount; i++)
			{
				if (!skip.Contains(list.GetChildAt(i)))
				{
					sb.AppendLine(indent + "  footer: " + Flat(list.GetChildAt(i)));
				}
			}
		}

		/// <summary>A row on one line: each shown view worth printing in it.</summary>
		private static string Flat(View row) => string.Join("  ", row.Descendants().Where(v => v.IsShown || IsUnder(v, row)).Select(v => Describe(v, true)).Where(d => d != null));

		private static bool IsUnder(View v, View row)
		{
			for (; v != null; v = v.Parent)
			{
				if (v.Visibility != ViewStates.Visible)
				{
					return false;
				}
				if (v == row)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>"[id] Kind "text" state", or null for a plain layout without an id.</summary>
		private static string Describe(View v) => Describe(v, false);

		private static string Describe(View v, bool row)
		{
			var parts = new List<string>();
			var id = IdName(v.Id);
			var kind = row && (v.GetType() == typeof(TextView) || v.GetType() == typeof(ImageView)) ? "" : v.GetType().Name;
			parts.Add(((id != "" ? "[" + id + "] " : "") + kind).Trim());
			var worth = id != "";
			if (v is TextView text)
			{
				if (text.Text != "" || !(v is CompoundButton))
				{
					parts.Add("\"" + text.Text.Replace("\n", "\\n") + "\"");
				}
				worth |= text.Text != "";
			}
			if (v is CompoundButton check)
			{
				parts.Add(check.Checked ? "checked" : "unchecked");
				worth = true;
			}
			if (v is ImageView image && image.ImageResource != 0)
			{
				parts.Add(ResourceTable.Name(image.ImageResource) ?? "image");
			}
			if (v is EditText edit)
			{
				worth = true;
				if (!edit.FocusableInTouchMode)
				{
					parts.Add("read-only");
				}
			}
			if (!v.Enabled)
			{
				parts.Add("disabled");
			}
			if (Math.Abs(v.Alpha - 1) > 0.001 && v.Alpha < 1)
			{
				parts.Add("alpha " + v.Alpha.ToString("0.##", CultureInfo.InvariantCulture));
			}
			if (v.Tag is Java.Lang.JavaString tag && tag.ToString() != "")
			{
				parts.Add("tag \"" + tag + "\"");
			}
			return worth || v is WebView || v is ListView ? string.Join(" ", parts) : null;
		}
	}

	/// <summary>
	/// Counts HTTP requests in flight (System.Net.Http's diagnostic events), so the device waits for answers; also a
	/// request made (WebRequest.Create, as RestSharp does) but not yet sent from the thread pool, and a response whose
	/// continuation the looper has not run yet (up to 3 s). A response waits (up to 2 s) while the main thread runs an
	/// action, as a phone's network is never quicker than the screen's own work.
	/// </summary>
	internal sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>, System.Net.IWebRequestCreate
	{
		public static int InFlight, Created;
		private static bool _enabled;
		private static int _runsAtStop = -1;
		private static long _stopAt;

		public static bool Busy(Looper looper) => InFlight > 0 || Created > 0 || (looper.Runs == _runsAtStop && Environment.TickCount64 - _stopAt < 3000);

#pragma warning disable SYSLIB0014
		public System.Net.WebRequest Create(Uri uri)
		{
			Interlocked.Increment(ref Created);
			return System.Net.WebRequest.CreateDefault(uri);
		}
#pragma warning restore SYSLIB0014

		public static void Enable()
		{
			if (!_enabled)
			{
				_enabled = true;
				DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
#pragma warning disable SYSLIB0014
				System.Net.WebRequest.RegisterPrefix("http://127.0.0.1", new HttpWatch());
#pragma warning restore SYSLIB0014
			}
		}

		public void OnNext(DiagnosticListener listener)
		{
			if (listener.Name == "HttpHandlerDiagnosticListener")
			{
				listener.Subscribe(this, (name, a, b) => true);
			}
		}

		public void OnNext(KeyValuePair<string, object> e)
		{
			if (e.Key == "System.Net.Http.HttpRequestOut.Start")
			{
				Interlocked.Increment(ref InFlight);
				if (Created > 0)
				{
					Interlocked.Decrement(ref Created);
				}
			}
			else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
			{
				var looper = Looper.MainLooper;
				for (var waited = 0; looper.InAction && !looper.IsCurrentThread && waited < 2000; waited++)
				{
					Thread.Sleep(1);
				}
				_stopAt = Environment.TickCount64;
				_runsAtStop = Looper.MainLooper.Runs;
				Interlocked.Decrement(ref InFlight);
			}
		}

		public void OnCompleted()
		{
		}

		public void OnError(Exception error)
		{
		}
	}
}
