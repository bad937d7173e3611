// Stand-in for Mono.Android: Android.Views (View, ViewGroup, LayoutInflater building one stand-in view per layout
// element, menus from Resources/menu, MotionEvent) and Android.Resource (framework ids). Views keep state and raise
// their events when the device touches them; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android
{
	public static class Resource
	{
		public static class Id
		{
			public const int Home = 16908332;
		}
	}
}

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	[Flags]
	public enum GravityFlags
	{
		Left = 3
	}

	public enum WindowFeatures
	{
		NoTitle = 1
	}

	[Flags]
	public enum SoftInput
	{
		AdjustPan = 32
	}

	public enum MotionEventActions
	{
		Down = 0,
		Move = 2
	}

	public class Window : Java.Lang.Object
	{
		/// <summary>
		/// Always returns true and changes nothing. Android applies the feature and throws if
		/// content was already added.
		/// </summary>
		public bool RequestFeature(WindowFeatures featureId) => true;
	}

	public class MotionEvent : Java.Lang.Object
	{
		private float _x, _y;

		public MotionEvent(MotionEventActions action, float x, float y)
		{
			Action = action;
			_x = x;
			_y = y;
		}

		public MotionEventActions Action { get; }

		public float GetX() => _x;

		public float GetY() => _y;

		public void SetLocation(float x, float y)
		{
			_x = x;
			_y = y;
		}
	}

	public class View : Java.Lang.Object
	{
		public View(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public int Id { get; set; }

		public Java.Lang.Object Tag { get; set; }

		public ViewStates Visibility { get; set; }

		public bool Enabled { get; set; } = true;

		public float Alpha { get; set; } = 1f;

		public bool FocusableInTouchMode { get; set; } = true;

		public bool VerticalScrollBarEnabled { get; set; } = true;

		/// <summary>
		/// Always 0, since no layout positions are computed here.
		/// </summary>
		public int Top => 0;

		public int MinimumWidth { get; private set; }

		public ViewGroup Parent { get; internal set; }

		/// <summary>Stub-only: the XML attributes of the element this view was inflated from, by local name.</summary>
		public IDictionary<string, string> LayoutAttributes { get; } = new Dictionary<string, string>();

		public Drawable Background { get; set; }

		internal Activity ContextMenuOwner;
		internal IOnTouchListener TouchListener;

		public event EventHandler Click;

		public bool IsShown
		{
			get
			{
				for (var v = this; v != null; v = v.Parent)
				{
					if (v.Visibility != ViewStates.Visible || (v.Parent != null && !v.Parent.Shows(v)))
					{
						return false;
					}
				}
				return true;
			}
		}

		public View FindViewById(int id) => id == 0 ? null : FindViewTraversal(id);

		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

		/// <summary>Stub-only: this view and every view under it, depth first.</summary>
		public virtual IEnumerable<View> Descendants()
		{
			yield return this;
		}

		public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : Context.Resources.GetDrawable(resid);

		public void SetBackgroundColor(Android.Graphics.Color color) => Background = new ColorDrawable(color);

		public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;

		public void SetOnTouchListener(IOnTouchListener l) => TouchListener = l;

		/// <summary>
		/// Has no effect here, while Android uses the flag when resizing windows for the soft
		/// keyboard.
		/// </summary>
		public void SetScrollContainer(bool isScrollContainer)
		{
		}

		/// <summary>A tap: raises Click; true when a listener took it.</summary>
		public virtual bool PerformClick()
		{
			var handler = Click;
			handler?.Invoke(this, EventArgs.Empty);
			return handler != null;
		}

		/// <summary>A long press: the context menu when registered.</summary>
		public virtual bool PerformLongClick()
		{
			if (ContextMenuOwner != null)
			{
				ContextMenuOwner.ShowContextMenu(this, null);
				return true;
			}
			return false;
		}

		/// <summary>Stub-only: lists ask their adapters for rows here; true when anything was redone.</summary>
		internal virtual bool LayoutPass() => false;

		/// <summary>Stub-only: applies one layout attribute (local name, raw value) while inflating.</summary>
		internal virtual void Apply(string name, string value)
		{
			switch (name)
			{
				case "id":
					Id = LayoutInflater.ParseId(value);
					break;
				case "visibility":
					Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
					break;
				case "enabled":
					Enabled = value != "false";
					break;
			}
		}

		public interface IOnTouchListener
		{
			bool OnTouch(View v, MotionEvent e);
		}
	}

	public class ViewGroup : View
	{
		protected readonly List<View> Children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public int ChildCount => Children.Count;

		public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;

		public virtual void AddView(View child)
		{
			AddView(child, -1);
		}

		public virtual void AddView(View child, int index)
		{
			if (child.Parent != null)
			{
				throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			}
			child.Parent = this;
			if (index < 0)
			{
				Children.Add(child);
			}
			else
			{
				Children.Insert(index, child);
			}
		}

		public virtual void RemoveView(View child)
		{
			if (Children.Remove(child))
			{
				child.Parent = null;
			}
		}

		public virtual void RemoveAllViews()
		{
			Children.ForEach(c => c.Parent = null);
			Children.Clear();
		}

		/// <summary>Stub-only: false for a child the group keeps off screen (a closed drawer).</summary>
		public virtual bool Shows(View child) => true;

		internal override View FindViewTraversal(int id)
		{
			if (Id == id)
			{
				return this;
			}
			foreach (var child in Children.ToList())
			{
				var found = child.FindViewTraversal(id);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public override IEnumerable<View> Descendants() => new View[] { this }.Concat(Children.ToList().SelectMany(c => c.Descendants()));

		internal override bool LayoutPass()
		{
			var worked = false;
			foreach (var child in Children.ToList().Where(c => c.Visibility == ViewStates.Visible && Shows(c)))
			{
				worked |= child.LayoutPass();
			}
			return worked;
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		private static Dictionary<string, Type> _types;
		private readonly Context _context;

		public LayoutInflater(Context context)
		{
			_context = context;
		}

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		/// <summary>Inflates Resources/layout/&lt;name&gt;.xml; attached to root, returns root.</summary>
		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var view = Build(XDocument.Load(ResourceTable.File(resource, "layout")).Root);
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		internal static int ParseId(string value)
		{
			var at = value.IndexOf("id/", StringComparison.Ordinal);
			return at < 0 ? 0 : ResourceTable.Id(value.Substring(at));
		}

		private static Type TypeOf(string tag)
		{
			if (_types == null)
			{
				var order = new[] { "Android.Widget", "Android.Views", "Android.Webkit" };
				_types = typeof(View).Assembly.GetTypes().Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.IsPublic)
					.OrderBy(t => Array.IndexOf(order, t.Namespace) is int i && i >= 0 ? i : 9)
					.GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
			}
			_types.TryGetValue(tag.Substring(tag.LastIndexOf('.') + 1), out var type);
			return type;
		}

		private View Build(XElement element)
		{
			var tag = element.Name.LocalName;
			// A tag with no matching class becomes a LinearLayout when it has child elements, else
			// a plain View. Android's LayoutInflater would fail with an inflate exception instead.
			var type = TypeOf(tag) ?? (element.HasElements ? typeof(Android.Widget.LinearLayout) : typeof(View));
			var view = (View)Activator.CreateInstance(type, _context);
			foreach (var a in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
			{
				view.LayoutAttributes[a.Name.LocalName] = a.Value;
				view.Apply(a.Name.LocalName, a.Value);
			}
			if (view is ViewGroup group && !(view is Android.Widget.AdapterView))
			{
				foreach (var child in element.Elements())
				{
					group.AddView(Build(child));
				}
			}
			return view;
		}
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		string Title { get; }
		bool IsEnabled { get; }
		bool IsVisible { get; }
		IMenuItem SetEnabled(bool enabled);
		IMenuItem SetVisible(bool visible);
	}

	public interface IMenu
	{
		IMenuItem Add(int groupId, int itemId, int order, string title);
		IMenuItem FindItem(int id);
		IMenuItem GetItem(int index);
		int Size();
	}

	public interface IContextMenu : IMenu
	{
	}

	public interface IContextMenuContextMenuInfo
	{
	}

	internal sealed class MenuItem : Java.Lang.Object, IMenuItem
	{
		public int ItemId { get; set; }
		public string Title { get; set; }
		public bool IsEnabled { get; set; } = true;
		public bool IsVisible { get; set; } = true;

		public IMenuItem SetEnabled(bool enabled)
		{
			IsEnabled = enabled;
			return this;
		}

		public IMenuItem SetVisible(bool visible)
		{
			IsVisible = visible;
			return this;
		}
	}

	/// <summary>Options and context menus: items in order.</summary>
	internal sealed class Menu : Java.Lang.Object, IContextMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem>();

		public Menu(Context context)
		{
		}

		/// <summary>
		/// The group id and order are dropped, so items stay in the order they were added, where
		/// Android sorts them by their order value.
		/// </summary>
		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem { ItemId = itemId, Title = title };
			Items.Add(item);
			return item;
		}

		public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

		public IMenuItem GetItem(int index) => Items[index];

		public int Size() => Items.Count;
	}

	public class MenuInflater : Java.Lang.Object
	{
		private readonly Context _context;

		public MenuInflater(Context context)
		{
			_context = context;
		}

		/// <summary>Adds the items of Resources/menu/&lt;name&gt;.xml (groups and sub-menus flattened) to the menu.</summary>
		public void Inflate(int menuRes, IMenu menu)
		{
			foreach (var e in XDocument.Load(ResourceTable.File(menuRes, "menu")).Root.Descendants().Where(e => e.Name.LocalName == "item"))
			{
				string Attr(string name) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;
				var item = (MenuItem)menu.Add(0, Attr("id") == null ? 0 : LayoutInflater.ParseId(Attr("id")), 0, ResourceTable.Resolve(Attr("title")) ?? "");
				item.IsVisible = Attr("visible") != "false";
				item.IsEnabled = Attr("enabled") != "false";
			}
		}
	}
}
