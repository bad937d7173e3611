// Stand-in for Mono.Android: Android.Content (Context, Intent, shared preferences), Android.Content.Res (Resources
// read from the app's Resources/values/*.xml beside its assembly, assets from Assets/), Android.Content.PM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
	public enum FileCreationMode
	{
		Private = 0
	}

	[Flags]
	public enum ActivityFlags
	{
		NoHistory = 0x40000000,
		NewTask = 0x10000000,
		ClearTop = 0x04000000,
		NoAnimation = 0x00010000,
		ClearTask = 0x00008000
	}

	public abstract class Context : Java.Lang.Object
	{
		public virtual Resources Resources => Resources.Instance;

		public virtual AssetManager Assets => AssetManager.Instance;

		public virtual Context ApplicationContext => Application.Context;

		public string GetString(int resId) => Resources.GetString(resId);

		/// <summary>
		/// Only records the style id in ThemeResId; no theme attributes are applied to later views,
		/// unlike Android, where the theme changes how views are styled.
		/// </summary>
		public virtual void SetTheme(int resid)
		{
			ThemeResId = resid;
		}

		/// <summary>Stub-only: the style set by SetTheme (0 when none).</summary>
		public int ThemeResId { get; protected set; }

		/// <summary>
		/// The mode argument is ignored, and values are stored as JSON in name.json, unlike
		/// Android, which keeps each preferences file as XML in shared_prefs.
		/// </summary>
		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

		public virtual void StartActivity(Intent intent) => ActivityThread.StartActivity(this, intent);

		public void StartActivity(Type type) => StartActivity(new Intent(this, type));
	}

	public class ContextWrapper : Context
	{
	}

	public interface IDialogInterface
	{
		void Dismiss();
		void Cancel();
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; }
	}

	public class Intent : Java.Lang.Object
	{
		private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

		/// <summary>
		/// The package context is ignored; only the target type is kept.
		/// </summary>
		public Intent(Context packageContext, Type type)
		{
			ComponentType = type;
		}

		/// <summary>Stub-only: the activity class this intent starts.</summary>
		public Type ComponentType { get; set; }

		public ActivityFlags Flags { get; set; }

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		private Intent Put(string name, object value)
		{
			_extras[name] = value;
			return this;
		}

		public Intent PutExtra(string name, string value) => Put(name, value);
		public Intent PutExtra(string name, int value) => Put(name, value);
		public Intent PutExtra(string name, bool value) => Put(name, value);
		/// <summary>
		/// The parcelable is stored by reference, so the receiver gets the same object, where
		/// Android writes it into a parcel and the started activity reads back a new instance.
		/// </summary>
		public Intent PutExtra(string name, IParcelable value) => Put(name, value);

		public bool HasExtra(string name) => _extras.ContainsKey(name);

		public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v as string : null;

		public int GetIntExtra(string name, int defaultValue) => _extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

		public bool GetBooleanExtra(string name, bool defaultValue) => _extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;

		public IParcelable GetParcelableExtra(string name) => _extras.TryGetValue(name, out var v) ? v as IParcelable : null;
	}

	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor Remove(string key);
		ISharedPreferencesEditor Clear();
		bool Commit();
	}

	/// <summary>A preferences file kept as JSON in the device's data folder (shared_prefs/name.json).</summary>
	internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		private static readonly Dictionary<string, SharedPreferences> _open = new Dictionary<string, SharedPreferences>();
		private readonly string _file;
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		private SharedPreferences(string file)
		{
			_file = file;
			if (File.Exists(file))
			{
				foreach (var p in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateObject())
				{
					var v = p.Value;
					_values[p.Name] = v.ValueKind == JsonValueKind.String ? v.GetString()
						: v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False ? v.GetBoolean()
						: v.TryGetInt32(out var i) ? i : v.TryGetInt64(out var l) ? l : (object)v.GetSingle();
				}
			}
		}

		internal static void Reset()
		{
			lock (_open)
			{
				_open.Clear();
			}
		}

		public static SharedPreferences Get(string name)
		{
			lock (_open)
			{
				var file = Path.Combine(Application.DataFolder, "shared_prefs", name + ".json");
				if (!_open.TryGetValue(file, out var prefs))
				{
					_open[file] = prefs = new SharedPreferences(file);
				}
				return prefs;
			}
		}

		public string GetString(string key, string defValue)
		{
			lock (_values)
			{
				return _values.TryGetValue(key, out var v) && v is string t ? t : defValue;
			}
		}

		public ISharedPreferencesEditor Edit() => new Editor(this);

		private void Write(Dictionary<string, object> changes, HashSet<string> removed, bool clear)
		{
			lock (_values)
			{
				if (clear)
				{
					_values.Clear();
				}
				foreach (var key in removed)
				{
					_values.Remove(key);
				}
				foreach (var change in changes)
				{
					_values[change.Key] = change.Value;
				}
				Directory.CreateDirectory(Path.GetDirectoryName(_file));
				File.WriteAllText(_file, JsonSerializer.Serialize(_values));
			}
		}

		private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			private readonly SharedPreferences _prefs;
			private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
			private readonly HashSet<string> _removed = new HashSet<string>();
			private bool _clear;

			public Editor(SharedPreferences prefs)
			{
				_prefs = prefs;
			}

			private ISharedPreferencesEditor Put(string key, object value)
			{
				if (value == null)
				{
					return Remove(key);
				}
				_changes[key] = value;
				_removed.Remove(key);
				return this;
			}

			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

			public ISharedPreferencesEditor Remove(string key)
			{
				_changes.Remove(key);
				_removed.Add(key);
				return this;
			}

			public ISharedPreferencesEditor Clear()
			{
				_clear = true;
				return this;
			}

			public bool Commit()
			{
				// Always returns true: a failing write throws from File.WriteAllText here, whereas
				// Android's commit returns false when the write did not succeed.
				_prefs.Write(_changes, _removed, _clear);
				return true;
			}
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Portrait = 1
	}
}

namespace Android.Content.Res
{
	/// <summary>Stub-only: the app's resources: ids by name from its generated Resource class, values from Resources/values.</summary>
	public static class ResourceTable
	{
		private static Assembly _app;
		private static Dictionary<int, (string Kind, string Name)> _byId;
		private static Dictionary<string, int> _byName;
		private static Dictionary<string, XElement> _values;

		/// <summary>The app assembly: the one holding a Resource class with nested Layout and Id classes.</summary>
		public static Assembly AppAssembly
		{
			get
			{
				if (_app == null)
				{
					_app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && FindResourceClass(a) != null);
				}
				return _app;
			}
			set
			{
				_app = value;
				_byId = null;
				_values = null;
			}
		}

		private static Type FindResourceClass(Assembly a)
		{
			try
			{
				return a.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null && t.GetNestedType("Id") != null);
			}
			catch (ReflectionTypeLoadException)
			{
				return null;
			}
		}

		/// <summary>The folder the app's Resources/, Assets/ and Properties/ were copied to.</summary>
		public static string AppFolder => Path.GetDirectoryName(AppAssembly?.Location ?? typeof(ResourceTable).Assembly.Location);

		private static void Load()
		{
			if (_byId != null)
			{
				return;
			}
			var byId = new Dictionary<int, (string, string)>();
			var byName = new Dictionary<string, int>();
			var resource = AppAssembly == null ? null : FindResourceClass(AppAssembly);
			foreach (var kind in resource?.GetNestedTypes() ?? Type.EmptyTypes)
			{
				foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
				{
					var id = (int)f.GetValue(null);
					var k = kind.Name.ToLowerInvariant();
					byId[id] = (k, f.Name);
					byName[k + "/" + f.Name] = id;
				}
			}
			var values = new Dictionary<string, XElement>();
			var dir = Path.Combine(AppFolder, "Resources", "values");
			if (Directory.Exists(dir))
			{
				foreach (var file in Directory.GetFiles(dir, "*.xml"))
				{
					foreach (var e in XDocument.Load(file).Root.Elements())
					{
						var name = (string)e.Attribute("name");
						var tag = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
						if (name != null && tag != null)
						{
							values[tag + "/" + name] = e;
						}
					}
				}
			}
			_values = values;
			_byName = byName;
			_byId = byId;
		}

		/// <summary>"kind/name" of a resource id (e.g. "id/loginButton"), or null.</summary>
		public static string Name(int id)
		{
			Load();
			return _byId.TryGetValue(id, out var n) ? n.Kind + "/" + n.Name : null;
		}

		/// <summary>The id of "kind/name" (kind as in the Resource class, lower case: id, layout, string, ...), or 0.</summary>
		public static int Id(string kindAndName)
		{
			Load();
			var parts = kindAndName.Split('/');
			return parts.Length == 2 && _byName.TryGetValue(parts[0] + "/" + parts[1].Replace('.', '_'), out var id) ? id : 0;
		}

		/// <summary>The file of a layout, menu or drawable resource id.</summary>
		public static string File(int id, string kind)
		{
			var name = Name(id);
			if (name == null || !name.StartsWith(kind + "/"))
			{
				throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
			}
			var dir = Path.Combine(AppFolder, "Resources");
			var file = Directory.Exists(dir) ? Directory.GetDirectories(dir, kind + "*").SelectMany(d => Directory.GetFiles(d))
				.FirstOrDefault(f => Path.GetFileName(f).Split('.')[0] == name.Substring(kind.Length + 1)) : null;
			if (file == null)
			{
				throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " (" + name + ") has no file");
			}
			return file;
		}

		internal static XElement Value(string kind, string name)
		{
			Load();
			_values.TryGetValue(kind + "/" + name, out var e);
			return e;
		}

		internal static XElement Value(int id, string kind)
		{
			var name = Name(id);
			var e = name == null ? null : Value(kind, name.Substring(name.IndexOf('/') + 1));
			if (e == null)
			{
				throw new Resources.NotFoundException("String resource ID #0x" + id.ToString("x") + (name == null ? "" : " (" + name + ")"));
			}
			return e;
		}

		/// <summary>Resolves "@string/x" (and @color) references in an attribute value; other text is returned unescaped.</summary>
		public static string Resolve(string value)
		{
			if (value == null)
			{
				return null;
			}
			var m = Regex.Match(value, "^@(string|color)/(.+)$");
			if (m.Success)
			{
				var e = Value(m.Groups[1].Value, m.Groups[2].Value);
				return e == null ? value : Resolve(e.Value);
			}
			return Unescape(value);
		}

		internal static string Unescape(string s)
		{
			s = s.Trim();
			if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
			{
				s = s.Substring(1, s.Length - 2);
			}
			return Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
		}

		internal static XElement Manifest()
		{
			var file = Path.Combine(AppFolder, "Properties", "AndroidManifest.xml");
			return System.IO.File.Exists(file) ? XDocument.Load(file).Root : null;
		}

		/// <summary>The application label from the manifest, else the app_name string.</summary>
		public static string AppLabel
		{
			get
			{
				XNamespace android = "http://schemas.android.com/apk/res/android";
				var label = (string)Manifest()?.Element("application")?.Attribute(android + "label");
				return label != null ? Resolve(label) : Value("string", "app_name")?.Value;
			}
		}

		/// <summary>Parses #RGB, #ARGB, #RRGGBB, #AARRGGBB or an @color reference to an ARGB int.</summary>
		public static int ParseColor(string value)
		{
			value = Resolve(value);
			var hex = value.TrimStart('#');
			if (hex.Length <= 4)
			{
				hex = string.Concat(hex.Select(c => new string(c, 2)));
			}
			var argb = Convert.ToUInt32(hex, 16);
			return (int)(hex.Length == 6 ? argb | 0xff000000 : argb);
		}
	}

	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources();

		public class NotFoundException : Java.Lang.Exception
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}

		public string GetString(int id) => ResourceTable.Unescape(ResourceTable.Value(id, "string").Value);

		/// <summary>A colour value, or the default colour of a colour-state-list XML file (a &lt;selector&gt; of items with android:color).</summary>
		public Android.Graphics.Color GetColor(int id)
		{
			var name = ResourceTable.Name(id);
			if (name != null && !name.StartsWith("color/"))
			{
				var file = ResourceTable.File(id, name.Substring(0, name.IndexOf('/')));
				var color = file.EndsWith(".xml") ? XDocument.Load(file).Root.DescendantsAndSelf().Select(e => e.Attributes().FirstOrDefault(a => a.Name.LocalName == "color")?.Value).LastOrDefault(c => c != null) : null;
				if (color == null)
				{
					throw new NotFoundException("File " + Path.GetFileName(file) + " from color state list resource ID #0x" + id.ToString("x"));
				}
				return new Android.Graphics.Color(ResourceTable.ParseColor(color));
			}
			return new Android.Graphics.Color(ResourceTable.ParseColor(ResourceTable.Value(id, "color").Value));
		}

		public Android.Graphics.Drawables.Drawable GetDrawable(int id)
		{
			var name = ResourceTable.Name(id);
			if (name != null && name.StartsWith("color/"))
			{
				return new Android.Graphics.Drawables.ColorDrawable(GetColor(id));
			}
			// Only checks that a drawable file exists.
			ResourceTable.File(id, "drawable");
			// Returns a bare Drawable holding only the id, where Android decodes the file into a
			// drawable of the matching type, such as a bitmap.
			return new Android.Graphics.Drawables.Drawable { ResourceId = id };
		}
	}

	public class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Instance = new AssetManager();

		/// <summary>Opens Assets/path beside the app; a missing asset throws, as on a phone.</summary>
		public Stream Open(string fileName)
		{
			var file = Path.Combine(ResourceTable.AppFolder, "Assets", fileName);
			if (!File.Exists(file))
			{
				throw new Java.IO.FileNotFoundException(fileName);
			}
			return File.OpenRead(file);
		}
	}
}

namespace Java.IO
{
	public class IOException : Java.Lang.Exception
	{
		public IOException(string message) : base(message)
		{
		}
	}

	public class FileNotFoundException : IOException
	{
		public FileNotFoundException(string message) : base(message)
		{
		}
	}
}
