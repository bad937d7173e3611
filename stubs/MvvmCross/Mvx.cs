// Stand-in for MvvmCross 3 IoC (Cirrious.CrossCore.Mvx and its simple IoC container): singletons,
// constructor injection. Mvx.Reset() is stub-only: the device calls it at each new device start.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.Ioc;

namespace Cirrious.CrossCore
{
	public static class Mvx
	{
		private static MvxSimpleIoCContainer _container = new MvxSimpleIoCContainer();

		public static void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
		{
			_container.RegisterSingleton(typeof(TInterface), instance);
		}

		public static T Resolve<T>() where T : class
		{
			return (T)_container.Resolve(typeof(T));
		}

		public static bool CanResolve<T>() where T : class
		{
			return _container.CanResolve(typeof(T));
		}

		public static object IocConstruct(Type type)
		{
			return _container.IocConstruct(type);
		}

		/// <summary>Stub-only: forgets every registration, the value converters and the setup singleton.</summary>
		public static void Reset()
		{
			_container = new MvxSimpleIoCContainer();
			MvxAndroidSetupSingleton.ResetInstance();
		}
	}
}

namespace Cirrious.MvvmCross.Ioc
{
	public class MvxSimpleIoCContainer
	{
		private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
		private readonly object _lock = new object();

		public void RegisterSingleton(Type type, object instance)
		{
			lock (_lock)
			{
				_factories[type] = () => instance;
			}
		}

		public bool CanResolve(Type type)
		{
			lock (_lock)
			{
				return _factories.ContainsKey(type);
			}
		}

		public object Resolve(Type type)
		{
			Func<object> factory;
			lock (_lock)
			{
				if (!_factories.TryGetValue(type, out factory))
				{
					throw new InvalidOperationException("Mvx: nothing is registered for " + type.FullName);
				}
			}
			return factory();
		}

		/// <summary>Builds the type with the public constructor of most parameters that can all be resolved.</summary>
		public object IocConstruct(Type type)
		{
			var ctor = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
				.OrderByDescending(c => c.GetParameters().Length)
				.FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
			if (type.IsAbstract || ctor == null)
			{
				throw new InvalidOperationException("Mvx: cannot construct " + type.FullName + " (abstract, or a constructor parameter is not registered)");
			}
			var args = ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
			try
			{
				return ctor.Invoke(args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}
	}
}
