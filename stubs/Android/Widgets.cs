// Stand-in for Mono.Android: Android.Widget (text views, buttons, images, layouts, lists with adapters, Toast),
// Android.Webkit (WebView: records the page and the scripts run in it) and Android.Graphics. Plain state only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum ToastLength
	{
		Long = 1
	}

	public class Toast : Java.Lang.Object
	{
		private readonly string _text;

		private Toast(string text)
		{
			_text = text;
		}

		/// <summary>
		/// The toast is never drawn: Show only appends its text to ActivityThread.Toasts, and the
		/// context and duration given here are ignored.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

		public void Show() => ActivityThread.Toasts.Add(_text);
	}

	public class TextView : View
	{
		private string _text = "";

		public TextView(Context context) : base(context)
		{
		}

		public enum BufferType
		{
			Normal = 0
		}

		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

		/// <summary>Setting it (code or typing) raises BeforeTextChanged, TextChanged and AfterTextChanged.</summary>
		public string Text
		{
			get => _text;
			set
			{
				_text = value ?? "";
				TextChanged?.Invoke(this, new TextChangedEventArgs());
				AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
			}
		}

		public InputTypes InputType { get; set; } = InputTypes.ClassText;

		/// <summary>ARGB of the text colour (black by default).</summary>
		public int CurrentTextColor { get; private set; } = unchecked((int)0xff000000);

		public float TextSize { get; set; } = 14;

		public Typeface Typeface { get; private set; }

		public void SetText(string text, BufferType type) => Text = text;

		public void SetTextColor(Color color) => CurrentTextColor = color.ToArgb();

		/// <summary>
		/// The unit is ignored and the number is kept as given, whereas Android converts it to
		/// pixels by the unit before TextSize reports it.
		/// </summary>
		public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;

		/// <summary>
		/// The style argument is dropped and only tf is kept, whereas Android may pick a bold or
		/// italic variant of the typeface for the style.
		/// </summary>
		public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;


		internal override void Apply(string name, string value)
		{
			switch (name)
			{
				case "text":
					_text = ResourceTable.Resolve(value) ?? "";
					break;
				case "inputType":
					// Only the words "number" and "Password" in the attribute are recognised, and
					// every other value gives plain text. Android reads each flag, so variations
					// such as email addresses are lost here, and a "numberPassword" value becomes
					// a plain number class without its password variation.
					InputType = value.Contains("number") ? InputTypes.ClassNumber : value.Contains("Password") ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
					break;
				default:
					base.Apply(name, value);
					break;
			}
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}

		/// <summary>
		/// Only the bounds are checked and no cursor position is stored. Out of range, this throws
		/// .NET's IndexOutOfRangeException, where Android throws Java's IndexOutOfBoundsException.
		/// </summary>
		public void SetSelection(int index)
		{
			if (index < 0 || index > Text.Length)
			{
				throw new IndexOutOfRangeException("setSelection(" + index + ") out of bounds");
			}
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
		}
	}

	public class CompoundButton : Button
	{
		private bool _checked;

		public CompoundButton(Context context) : base(context)
		{
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public bool Checked
		{
			get => _checked;
			set
			{
				if (_checked != value)
				{
					_checked = value;
					CheckedChange?.Invoke(this, new CheckedChangeEventArgs());
				}
			}
		}

		public void Toggle() => Checked = !Checked;

		/// <summary>A tap toggles, then raises Click.</summary>
		public override bool PerformClick()
		{
			Toggle();
			base.PerformClick();
			// This always returns true, whereas Android returns whether a click listener actually
			// handled the click.
			return true;
		}

		public class CheckedChangeEventArgs : EventArgs
		{
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context)
		{
		}
	}

	public class Switch : CompoundButton
	{
		public Switch(Context context) : base(context)
		{
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context)
		{
		}

		/// <summary>Stub-only: the resource id of the image shown (0 when none).</summary>
		public int ImageResource { get; private set; }

		public void SetImageResource(int resId) => ImageResource = resId;
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context)
		{
		}
	}

	public class DatePicker : FrameLayout
	{
		public DatePicker(Context context) : base(context)
		{
		}

		public int Year { get; private set; } = DateTime.Today.Year;
		public int Month { get; private set; } = DateTime.Today.Month - 1;
		public int DayOfMonth { get; private set; } = DateTime.Today.Day;
		/// <summary>Stub-only: the date shown.</summary>
		public DateTime DateTime => new DateTime(Year, Month + 1, DayOfMonth);

		public void UpdateDate(int year, int month, int dayOfMonth)
		{
			Year = year;
			Month = month;
			DayOfMonth = dayOfMonth;
		}
	}

	public interface IAdapter
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter
	{
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		public abstract int Count { get; }

		public abstract Java.Lang.Object GetItem(int position);

		public abstract long GetItemId(int position);

		public abstract View GetView(int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }

		public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object ?? (this[position] is string s ? (Java.Lang.Object)s : null);
	}

	public interface IExpandableListAdapter
	{
		int GroupCount { get; }
		int GetChildrenCount(int groupPosition);
		Java.Lang.Object GetGroup(int groupPosition);
		Java.Lang.Object GetChild(int groupPosition, int childPosition);
		long GetGroupId(int groupPosition);
		long GetChildId(int groupPosition, int childPosition);
		bool HasStableIds { get; }
		View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
		View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
		bool IsChildSelectable(int groupPosition, int childPosition);
	}

	public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
	{
		public abstract int GroupCount { get; }
		public abstract int GetChildrenCount(int groupPosition);
		public abstract Java.Lang.Object GetGroup(int groupPosition);
		public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
		public abstract long GetGroupId(int groupPosition);
		public abstract long GetChildId(int groupPosition, int childPosition);
		public abstract bool HasStableIds { get; }
		public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
		public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
		public abstract bool IsChildSelectable(int groupPosition, int childPosition);
	}

	public class AdapterView : ViewGroup
	{
		internal bool Dirty;

		public AdapterView(Context context) : base(context)
		{
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;

		/// <summary>Rows the adapter has (plus footers in a list).</summary>
		public virtual int Count => 0;

		/// <summary>A tap on a row: raises ItemClick; true when a listener took it.</summary>
		public bool PerformItemClick(View view, int position, long id)
		{
			var handler = ItemClick;
			handler?.Invoke(this, new ItemClickEventArgs(position));
			return handler != null;
		}

		public override void AddView(View child, int index) => throw new NotSupportedException("addView(View) is not supported in AdapterView");

		internal void SetRows(IEnumerable<View> rows)
		{
			foreach (var old in Children)
			{
				old.Parent = null;
			}
			Children.Clear();
			foreach (var row in rows)
			{
				(row.Parent as ViewGroup)?.RemoveView(row);
				row.Parent = this;
				Children.Add(row);
			}
		}

		internal override bool LayoutPass()
		{
			var worked = false;
			if (Dirty)
			{
				Dirty = false;
				Refresh();
				worked = true;
			}
			return base.LayoutPass() | worked;
		}

		internal virtual void Refresh()
		{
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(int position)
			{
				Position = position;
			}

			public int Position { get; }
		}

	}

	public class Spinner : AdapterView
	{
		public Spinner(Context context) : base(context)
		{
		}
	}

	/// <summary>Saved list state: expanded groups and the first shown position.</summary>
	internal sealed class ListState : Java.Lang.Object, IParcelable
	{
		public int[] Expanded;
		public int First;
	}

	public class AbsListView : AdapterView
	{
		public AbsListView(Context context) : base(context)
		{
		}

		public int FirstVisiblePosition { get; protected set; }

		public void InvalidateViews() => Dirty = true;

		public virtual IParcelable OnSaveInstanceState() => new ListState { First = FirstVisiblePosition, Expanded = new int[0] };

		public virtual void OnRestoreInstanceState(IParcelable state)
		{
			if (state is ListState s)
			{
				FirstVisiblePosition = s.First;
			}
		}
	}

	public class ListView : AbsListView
	{
		private IListAdapter _adapter;
		protected readonly List<View> Footers = new List<View>();

		public ListView(Context context) : base(context)
		{
		}

		public IListAdapter Adapter
		{
			get => _adapter;
			set
			{
				_adapter = value;
				Rows.Clear();
				Dirty = true;
			}
		}

		/// <summary>Stub-only: the row views from the adapter, as last asked (no headers or footers).</summary>
		public List<View> Rows { get; } = new List<View>();

		public override int Count => (_adapter?.Count ?? 0) + Footers.Count;

		public Drawable Divider { get; set; }

		public int DividerHeight { get; set; } = 1;

		public void AddFooterView(View v)
		{
			Footers.Add(v);
			Dirty = true;
		}

		/// <summary>
		/// The pixel offset y is ignored, and only the position is recorded as the first visible
		/// one.
		/// </summary>
		public void SetSelectionFromTop(int position, int y) => FirstVisiblePosition = position;

		/// <summary>
		/// Unlike Android, which makes views only for the rows on screen, this asks the adapter for
		/// a view for every row and then places all of them, with the footers last.
		/// </summary>
		internal override void Refresh()
		{
			var count = _adapter?.Count ?? 0;
			var old = Rows.ToList();
			Rows.Clear();
			for (var i = 0; i < count; i++)
			{
				// The convert view offered is the row that last sat at the same position, not any
				// recycled scrap view as on Android. With no earlier row at that position, it is
				// null.
				Rows.Add(_adapter.GetView(i, i < old.Count ? old[i] : null, this));
			}
			SetRows(Rows.Concat(Footers));
		}

		/// <summary>Stub-only: a tap on row (adapter position): raises ItemClick with that position.</summary>
		public void ClickRow(int row)
		{
			if (row < 0 || row >= Rows.Count)
			{
				throw new ArgumentOutOfRangeException(nameof(row), "no row " + row);
			}
			PerformItemClick(Rows[row], row, _adapter.GetItemId(row));
		}
	}

	public class ExpandableListView : ListView
	{
		private IExpandableListAdapter _adapter;
		private readonly SortedSet<int> _expanded = new SortedSet<int>();
		private Dictionary<(int, int), View> _views = new Dictionary<(int, int), View>();

		public ExpandableListView(Context context) : base(context)
		{
		}

		public event EventHandler<GroupClickEventArgs> GroupClick;
		public event EventHandler<ChildClickEventArgs> ChildClick;

		public IExpandableListAdapter ExpandableListAdapter => _adapter;

		/// <summary>Stub-only: the shown rows as (group, child or -1, view), as last asked.</summary>
		public List<(int Group, int Child, View View)> FlatRows { get; } = new List<(int, int, View)>();

		public void SetAdapter(IExpandableListAdapter adapter)
		{
			_adapter = adapter;
			_views.Clear();
			Dirty = true;
		}

		public override int Count => FlatRows.Count + Footers.Count;

		/// <summary>
		/// The body is empty, so the child divider is ignored, unlike Android, which stores it and
		/// draws it between child rows.
		/// </summary>
		public void SetChildDivider(Drawable childDivider)
		{
		}

		public bool ExpandGroup(int groupPos)
		{
			if (_adapter == null || groupPos < 0 || groupPos >= _adapter.GroupCount)
			{
				return false;
			}
			if (_expanded.Add(groupPos))
			{
				Dirty = true;
				return true;
			}
			return false;
		}

		public bool CollapseGroup(int groupPos)
		{
			if (_expanded.Remove(groupPos))
			{
				Dirty = true;
				return true;
			}
			return false;
		}

		public bool IsGroupExpanded(int groupPosition) => _expanded.Contains(groupPosition);

		public override IParcelable OnSaveInstanceState() => new ListState { First = FirstVisiblePosition, Expanded = _expanded.ToArray() };

		public override void OnRestoreInstanceState(IParcelable state)
		{
			base.OnRestoreInstanceState(state);
			if (state is ListState s)
			{
				foreach (var g in s.Expanded)
				{
					ExpandGroup(g);
				}
			}
		}

		internal override void Refresh()
		{
			FlatRows.Clear();
			var views = new Dictionary<(int, int), View>();
			var groups = _adapter?.GroupCount ?? 0;
			_expanded.RemoveWhere(g => g >= groups);
			for (var g = 0; g < groups; g++)
			{
				var expanded = _expanded.Contains(g);
				_views.TryGetValue((g, -1), out var old);
				views[(g, -1)] = _adapter.GetGroupView(g, expanded, old, this);
				FlatRows.Add((g, -1, views[(g, -1)]));
				if (expanded)
				{
					var children = _adapter.GetChildrenCount(g);
					for (var c = 0; c < children; c++)
					{
						_views.TryGetValue((g, c), out old);
						views[(g, c)] = _adapter.GetChildView(g, c, c == children - 1, old, this);
						FlatRows.Add((g, c, views[(g, c)]));
					}
				}
			}
			_views = views;
			SetRows(FlatRows.Select(r => r.View).Concat(Footers));
		}

		/// <summary>Stub-only: a tap on a group: GroupClick, and when not handled the group expands or collapses.</summary>
		public void ClickGroup(int groupPos)
		{
			var row = FlatRows.FindIndex(r => r.Group == groupPos && r.Child == -1);
			if (row < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(groupPos), "no group " + groupPos);
			}
			var handler = GroupClick;
			var args = new GroupClickEventArgs(handler != null, groupPos);
			handler?.Invoke(this, args);
			if (!args.Handled && !CollapseGroup(groupPos))
			{
				ExpandGroup(groupPos);
			}
		}

		/// <summary>Stub-only: a tap on a shown child row: raises ChildClick.</summary>
		public void ClickChild(int groupPos, int childPos)
		{
			var row = FlatRows.FindIndex(r => r.Group == groupPos && r.Child == childPos);
			if (row < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(childPos), "no shown child " + groupPos + "/" + childPos);
			}
			ChildClick?.Invoke(this, new ChildClickEventArgs(groupPos, childPos));
		}

		public class GroupClickEventArgs : EventArgs
		{
			public GroupClickEventArgs(bool handled, int groupPosition)
			{
				Handled = handled;
				GroupPosition = groupPosition;
			}

			public bool Handled { get; set; }
			public int GroupPosition { get; }
		}

		public class ChildClickEventArgs : EventArgs
		{
			public ChildClickEventArgs(int groupPosition, int childPosition)
			{
				GroupPosition = groupPosition;
				ChildPosition = childPosition;
			}

			public int GroupPosition { get; }
			public int ChildPosition { get; }
		}

	}
}

namespace Android.Webkit
{
	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
		public bool AllowUniversalAccessFromFileURLs { get; set; }
		public bool DomStorageEnabled { get; set; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
	}

	/// <summary>No script engine: a file page is read from the assets and recorded with its query; "javascript:" URLs are recorded as run in it.</summary>
	public class WebView : Android.Widget.AbsoluteLayout
	{
		public WebView(Context context) : base(context)
		{
		}

		public WebSettings Settings { get; } = new WebSettings();

		public WebViewClient WebViewClient { get; private set; }

		/// <summary>The page's URL (with its query), null before a page loads.</summary>
		public string Url { get; private set; }

		/// <summary>Stub-only: the scripts run in the page since it loaded.</summary>
		public List<string> Scripts { get; } = new List<string>();

		public void SetWebViewClient(WebViewClient client) => WebViewClient = client;

		public void LoadUrl(string url)
		{
			// There is no script engine, so a "javascript:" URL is only recorded in Scripts and
			// never run. The page and its URL stay as they were.
			if (url.StartsWith("javascript:"))
			{
				Scripts.Add(url.Substring("javascript:".Length));
				return;
			}
			const string asset = "file:///android_asset/";
			if (url.StartsWith(asset))
			{
				var path = url.Substring(asset.Length).Split('?', '#')[0];
				// A missing asset makes Open throw here. Android instead shows its own error page
				// inside the WebView.
				Context.Assets.Open(Uri.UnescapeDataString(path)).Dispose();
			}
			Url = url;
			Scripts.Clear();
		}

		/// <summary>Stub-only: the page navigates to url (a link or script): the client may take it, else it loads.</summary>
		public void Navigate(string url)
		{
			if (WebViewClient == null || !WebViewClient.ShouldOverrideUrlLoading(this, url))
			{
				LoadUrl(url);
			}
		}
	}
}

namespace Android.Widget
{
	public class AbsoluteLayout : ViewGroup
	{
		public AbsoluteLayout(Context context) : base(context)
		{
		}
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		private readonly int _argb;

		public Color(int argb)
		{
			_argb = argb;
		}

		public int ToArgb() => _argb;

		public static readonly Color White = new Color(unchecked((int)0xffffffff));
	}

	public enum TypefaceStyle
	{
		Normal = 0
	}

	public class Typeface : Java.Lang.Object
	{
		private Typeface(string name)
		{
			Name = name;
		}

		/// <summary>Stub-only: the asset path or family name.</summary>
		public string Name { get; }

		/// <summary>Opens the font asset: a missing one throws, as on a phone.</summary>
		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
		{
			mgr.Open(path).Dispose();
			return new Typeface(path);
		}
	}

}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		/// <summary>Stub-only: the drawable resource it came from (0 when none).</summary>
		public int ResourceId { get; internal set; }
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color)
		{
			Color = color;
		}

		public Color Color { get; set; }
	}
}
