// Stand-in for MvvmCross 3 Droid parts: IMvxAndroidCurrentTopActivity, MvxAndroidSetup, MvxAndroidSetupSingleton,
// MvxActionBarActivity (view model by IoC from the most derived ViewModel property, layout bindings).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.MvvmCross.Binding.Droid;
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.CrossCore.Droid.Platform
{
	public interface IMvxAndroidCurrentTopActivity
	{
		Activity Activity { get; }
	}

	public class MvxAndroidCurrentTopActivity : IMvxAndroidCurrentTopActivity
	{
		public Activity Activity { get; set; }

		/// <summary>The registered instance, registered first when missing.</summary>
		public static MvxAndroidCurrentTopActivity Instance
		{
			get
			{
				if (!Mvx.CanResolve<IMvxAndroidCurrentTopActivity>())
				{
					Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxAndroidCurrentTopActivity());
				}
				return (MvxAndroidCurrentTopActivity)Mvx.Resolve<IMvxAndroidCurrentTopActivity>();
			}
		}
	}
}

namespace Cirrious.MvvmCross.Droid.Platform
{
	public abstract class MvxAndroidSetup
	{
		protected MvxAndroidSetup(Context applicationContext)
		{
			ApplicationContext = applicationContext;
		}

		protected Context ApplicationContext { get; private set; }

		/// <summary>Registers the top-activity tracker and converter registry, creates the app, fills the converters.</summary>
		public virtual void Initialize()
		{
			// This stub's setup does only these four steps. MvvmCross's setup also creates the IoC
			// provider, loads plugins, and sets up its views and presenters.
			_ = MvxAndroidCurrentTopActivity.Instance;
			var registry = new MvxValueConverterRegistry();
			Mvx.RegisterSingleton<IMvxValueConverterRegistry>(registry);
			CreateApp();
			FillValueConverters(registry);
		}

		protected abstract IMvxApplication CreateApp();

		protected abstract void FillValueConverters(IMvxValueConverterRegistry registry);
	}

	public class MvxAndroidSetupSingleton
	{
		private static MvxAndroidSetupSingleton _instance;
		private readonly MvxAndroidSetup _setup;
		private bool _initialized;

		private MvxAndroidSetupSingleton(MvxAndroidSetup setup)
		{
			_setup = setup;
		}

		/// <summary>Finds the one concrete MvxAndroidSetup in the caller's assembly and makes it with the context.</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
		{
			if (_instance == null)
			{
				var type = Assembly.GetCallingAssembly().GetTypes().FirstOrDefault(t => typeof(MvxAndroidSetup).IsAssignableFrom(t) && !t.IsAbstract);
				if (type == null)
				{
					throw new InvalidOperationException("Mvx: no MvxAndroidSetup subclass found");
				}
				_instance = new MvxAndroidSetupSingleton((MvxAndroidSetup)Activator.CreateInstance(type, applicationContext));
			}
			return _instance;
		}

		public void EnsureInitialized()
		{
			if (!_initialized)
			{
				_initialized = true;
				_setup.Initialize();
			}
		}

		internal static void ResetInstance()
		{
			_instance = null;
		}
	}
}

namespace Cirrious.MvvmCross.Droid.Views
{
	public class MvxActionBarActivity : AppCompatActivity
	{
		private IMvxViewModel _viewModel;
		private List<IDisposable> _bindings = new List<IDisposable>();
		private bool _bindPending;

		public IMvxViewModel ViewModel
		{
			get { return _viewModel; }
			set
			{
				_viewModel = value;
				if (_bindPending && value != null)
				{
					BindContentView();
				}
			}
		}

		/// <summary>After base: the view model of the most derived ViewModel property's type, built by IoC, then Start(), then OnViewModelSet().</summary>
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			MvxAndroidCurrentTopActivity.Instance.Activity = this;
			if (ViewModel == null)
			{
				var type = ViewModelType();
				if (type == null)
				{
					return;
				}
				// The view model is built straight from the property's type, and only Start() is
				// called. It skips the Init call with request parameters and the ReloadState call
				// from saved state, which MvvmCross's view-model loading makes before Start.
				var viewModel = (IMvxViewModel)Mvx.IocConstruct(type);
				ViewModel = viewModel;
				viewModel.Start();
			}
			OnViewModelSet();
		}

		protected virtual void OnViewModelSet()
		{
		}

		protected override void OnResume()
		{
			base.OnResume();
			MvxAndroidCurrentTopActivity.Instance.Activity = this;
		}

		protected override void OnDestroy()
		{
			ClearBindings();
			base.OnDestroy();
		}

		public override void SetContentView(int layoutResID)
		{
			base.SetContentView(layoutResID);
			BindContentView();
		}

		private void BindContentView()
		{
			ClearBindings();
			_bindPending = ViewModel == null;
			if (!_bindPending && ContentView != null)
			{
				_bindings = MvxLayoutBinder.Bind(ContentView, ViewModel);
			}
		}

		private void ClearBindings()
		{
			foreach (var binding in _bindings)
			{
				binding.Dispose();
			}
			_bindings.Clear();
		}

		private Type ViewModelType()
		{
			for (var type = GetType(); type != null; type = type.BaseType)
			{
				var property = type.GetProperty("ViewModel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (property != null && typeof(IMvxViewModel).IsAssignableFrom(property.PropertyType))
				{
					var vmType = property.PropertyType;
					return vmType.IsAbstract || vmType.IsInterface ? null : vmType;
				}
			}
			return null;
		}
	}
}
