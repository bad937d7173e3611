// Stand-in for MvvmCross 3 Android bindings (local:MvxBind): parses each view's MvxBind text and binds Text, Click,
// Checked and Enabled to dotted view-model paths, with converters by name.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Converters;

namespace Cirrious.MvvmCross.Binding.Droid
{
	public static class MvxLayoutBinder
	{
		/// <summary>Binds every view of the tree that has an MvxBind attribute; dispose the results to unbind.</summary>
		public static List<IDisposable> Bind(View root, object dataContext)
		{
			var bindings = new List<IDisposable>();
			Walk(root, dataContext, bindings);
			return bindings;
		}

		private static void Walk(View view, object dataContext, List<IDisposable> bindings)
		{
			string spec;
			if (view.LayoutAttributes != null && view.LayoutAttributes.TryGetValue("MvxBind", out spec) && !string.IsNullOrWhiteSpace(spec))
			{
				var enabled = new MvxEnabledState(view);
				foreach (var clause in spec.Split(';').Select(c => c.Trim()).Where(c => c.Length > 0))
				{
					bindings.Add(new MvxViewBinding(view, dataContext, clause, enabled));
				}
			}
			var group = view as ViewGroup;
			if (group != null)
			{
				for (int i = 0; i < group.ChildCount; i++)
				{
					Walk(group.GetChildAt(i), dataContext, bindings);
				}
			}
		}
	}

	/// <summary>A view's Enabled when both an Enabled binding and a command's CanExecute drive it.</summary>
	internal class MvxEnabledState
	{
		private readonly View _view;
		public bool Bound = true;
		public bool CanExecute = true;

		public MvxEnabledState(View view)
		{
			_view = view;
		}

		public void Apply()
		{
			var value = Bound && CanExecute;
			if (_view.Enabled != value)
			{
				_view.Enabled = value;
			}
		}
	}

	/// <summary>One clause "Target Path[, Converter=Name][, CommandParameter=x]".</summary>
	internal class MvxViewBinding : IDisposable
	{
		private readonly View _view;
		private readonly object _dataContext;
		private readonly string _target;
		private readonly MvxPathObserver _source;
		private readonly IMvxValueConverter _converter;
		private readonly object _commandParameter;
		private readonly MvxEnabledState _enabled;
		private bool _writingView;

		public MvxViewBinding(View view, object dataContext, string clause, MvxEnabledState enabled)
		{
			_view = view;
			_dataContext = dataContext;
			_enabled = enabled;
			var space = clause.IndexOfAny(new[] { ' ', '\t' });
			_target = space < 0 ? clause : clause.Substring(0, space);
			var parts = (space < 0 ? "" : clause.Substring(space + 1)).Split(',').Select(p => p.Trim()).ToArray();
			// Only the Converter and CommandParameter options are read; any other key, such as
			// ConverterParameter, FallbackValue or Mode, is dropped without a message, unlike
			// MvvmCross, which honours those options.
			foreach (var option in parts.Skip(1))
			{
				var eq = option.IndexOf('=');
				var key = eq < 0 ? option : option.Substring(0, eq).Trim();
				var value = eq < 0 ? null : option.Substring(eq + 1).Trim().Trim('\'', '"');
				if (key == "Converter")
				{
					_converter = FindConverter(value);
				}
				else if (key == "CommandParameter")
				{
					_commandParameter = value;
				}
			}
			_source = new MvxPathObserver(dataContext, parts[0], UpdateView);
			if (_target == "Click")
			{
				_view.Click += OnClick;
				if (_dataContext is INotifyPropertyChanged npc)
				{
					npc.PropertyChanged += OnAnyPropertyChanged;
				}
			}
			else if (_target == "Text" && _view is EditText)
			{
				((EditText)_view).TextChanged += OnViewTextChanged;
			}
			else if (_target == "Checked" && _view is CompoundButton)
			{
				((CompoundButton)_view).CheckedChange += OnViewCheckedChange;
			}
			UpdateView();
		}

		public void Dispose()
		{
			_source.Dispose();
			_view.Click -= OnClick;
			if (_dataContext is INotifyPropertyChanged npc)
			{
				npc.PropertyChanged -= OnAnyPropertyChanged;
			}
			if (_view is EditText edit)
			{
				edit.TextChanged -= OnViewTextChanged;
			}
			if (_view is CompoundButton button)
			{
				button.CheckedChange -= OnViewCheckedChange;
			}
		}

		private static IMvxValueConverter FindConverter(string name)
		{
			var registry = Mvx.CanResolve<IMvxValueConverterRegistry>() ? Mvx.Resolve<IMvxValueConverterRegistry>() : null;
			var converter = registry == null ? null : registry.Find(name);
			if (converter == null)
			{
				Console.Error.WriteLine("Mvx binding: no converter named " + name);
			}
			return converter;
		}

		private object Convert(object value, Type targetType)
		{
			// The converter always gets a null parameter here, whereas MvvmCross passes the
			// clause's ConverterParameter through to it.
			return _converter == null ? value : _converter.Convert(value, targetType, null, CultureInfo.CurrentUICulture);
		}

		private void UpdateView()
		{
			if (_target == "Click")
			{
				RefreshCanExecute();
				return;
			}
			var value = _source.GetValue();
			var writing = _writingView;
			_writingView = true;
			try
			{
				switch (_target)
				{
					case "Text":
						var text = Convert(value, typeof(string));
						var str = text == null ? "" : text.ToString();
						var textView = (TextView)_view;
						if ((textView.Text ?? "") != str)
						{
							textView.Text = str;
						}
						break;
					case "Checked":
						var check = (CompoundButton)_view;
						var isChecked = ToBool(Convert(value, typeof(bool)));
						if (check.Checked != isChecked)
						{
							check.Checked = isChecked;
						}
						break;
					case "Enabled":
						_enabled.Bound = ToBool(Convert(value, typeof(bool)));
						_enabled.Apply();
						break;
					// Only Text, Checked, Enabled and Click are known targets in this stub. Any
					// other target, several of which MvvmCross binds by default, only prints a
					// message and leaves the view unchanged.
					default:
						Console.Error.WriteLine("Mvx binding: " + _view.GetType().Name + " has no target " + _target);
						break;
				}
			}
			catch (Exception e)
			{
				// As MvvmCross does: a failed update of the view is reported, not thrown.
				Console.Error.WriteLine("Mvx binding: " + _target + " " + _source.Path + " failed: " + (e.InnerException ?? e).Message);
			}
			finally
			{
				_writingView = writing;
			}
		}

		private static bool ToBool(object value)
		{
			bool parsed;
			return value is bool b ? b : value != null && (!bool.TryParse(value.ToString(), out parsed) || parsed);
		}

		private void WriteBack(object viewValue)
		{
			if (_writingView)
			{
				return;
			}
			try
			{
				_source.SetValue(viewValue);
			}
			catch (Exception e)
			{
				// As MvvmCross does: a value the property cannot take is not written back.
				Console.Error.WriteLine("Mvx binding: write-back to " + _source.Path + " ignored: " + (e.InnerException ?? e).Message);
			}
		}

		private void OnViewTextChanged(object sender, EventArgs e)
		{
			WriteBack(((TextView)_view).Text);
		}

		private void OnViewCheckedChange(object sender, EventArgs e)
		{
			WriteBack(((CompoundButton)_view).Checked);
		}

		private void OnClick(object sender, EventArgs e)
		{
			var command = _source.GetValue() as ICommand;
			if (command != null && command.CanExecute(_commandParameter))
			{
				command.Execute(_commandParameter);
			}
		}

		private void RefreshCanExecute()
		{
			// Enabled follows CanExecute only when a view-model property change makes the binding
			// read the command again. This stub never subscribes to the command's
			// CanExecuteChanged, which MvvmCross's click binding listens to.
			var command = _source.GetValue() as ICommand;
			_enabled.CanExecute = command == null || command.CanExecute(_commandParameter);
			_enabled.Apply();
		}

		/// <summary>The app's commands are often new per get: any view-model change re-reads the command.</summary>
		private void OnAnyPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RefreshCanExecute();
		}
	}

	/// <summary>Follows a dotted property path, re-subscribing below an intermediate object that changes.</summary>
	internal class MvxPathObserver : IDisposable
	{
		private readonly object _root;
		private readonly string[] _parts;
		private readonly Action _changed;
		private readonly object[] _sources;
		private readonly PropertyChangedEventHandler[] _handlers;

		public MvxPathObserver(object root, string path, Action changed)
		{
			_root = root;
			Path = path;
			_parts = path == "." ? new string[0] : path.Split('.').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
			_changed = changed;
			_sources = new object[_parts.Length];
			_handlers = new PropertyChangedEventHandler[_parts.Length];
			for (int i = 0; i < _parts.Length; i++)
			{
				var level = i;
				_handlers[i] = (s, e) =>
				{
					if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _parts[level])
					{
						Hook(level + 1);
						_changed();
					}
				};
			}
			Hook(0);
		}

		public string Path { get; private set; }

		public object GetValue()
		{
			if (_parts.Length == 0)
			{
				return _root;
			}
			var last = Last();
			return last == null ? null : Read(last, _parts[_parts.Length - 1]);
		}

		public void SetValue(object value)
		{
			var last = Last();
			var property = last == null || _parts.Length == 0 ? null : FindProperty(last.GetType(), _parts[_parts.Length - 1]);
			if (property != null && property.CanWrite)
			{
				property.SetValue(last, MvxValueConverterRegistry.ChangeType(value, property.PropertyType));
			}
		}

		public void Dispose()
		{
			Unhook(0);
		}

		private object Last()
		{
			return _parts.Length == 0 ? _root : _sources[_parts.Length - 1];
		}

		private void Hook(int from)
		{
			Unhook(from);
			for (int i = from; i < _parts.Length; i++)
			{
				var source = i == 0 ? _root : (_sources[i - 1] == null ? null : Read(_sources[i - 1], _parts[i - 1]));
				_sources[i] = source;
				if (source is INotifyPropertyChanged npc)
				{
					npc.PropertyChanged += _handlers[i];
				}
			}
		}

		private void Unhook(int from)
		{
			for (int i = from; i < _parts.Length; i++)
			{
				if (_sources[i] is INotifyPropertyChanged npc)
				{
					npc.PropertyChanged -= _handlers[i];
				}
				_sources[i] = null;
			}
		}

		private static object Read(object source, string name)
		{
			var property = FindProperty(source.GetType(), name);
			try
			{
				if (property == null)
				{
					throw new MissingMemberException(source.GetType().Name, name);
				}
				return property.GetValue(source);
			}
			catch (Exception e)
			{
				// As MvvmCross does: a path that cannot be read is reported and reads as null.
				Console.Error.WriteLine("Mvx binding: reading " + name + " failed: " + (e.InnerException ?? e).Message);
				return null;
			}
		}

		/// <summary>The most derived public property of that name (a `new` property hides its base's).</summary>
		public static PropertyInfo FindProperty(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
			{
				var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (property != null)
				{
					return property;
				}
			}
			return null;
		}
	}
}
