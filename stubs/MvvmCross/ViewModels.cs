// Stand-in for MvvmCross 3 view models (Cirrious.MvvmCross.ViewModels): MvxViewModel, MvxCommand(<T>), MvxApplication.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Cirrious.MvvmCross.ViewModels
{
	public interface IMvxViewModel : INotifyPropertyChanged
	{
		void Start();
	}

	public abstract class MvxViewModel : IMvxViewModel
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void Start()
		{
		}

		public void RaisePropertyChanged<T>(Expression<Func<T>> property)
		{
			RaisePropertyChanged(PropertyName(property));
		}

		public void RaisePropertyChanged(string propertyName)
		{
			RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// The event is raised synchronously on the calling thread. In MvvmCross,
		/// MvxNotifyPropertyChanged marshals it to the UI thread by default.
		/// </summary>
		public virtual void RaisePropertyChanged(PropertyChangedEventArgs args)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, args);
			}
		}

		internal static string PropertyName(LambdaExpression property)
		{
			var body = property.Body;
			if (body is UnaryExpression unary)
			{
				body = unary.Operand;
			}
			var member = body as MemberExpression;
			if (member == null)
			{
				throw new ArgumentException("Mvx: the expression must name a property: " + property);
			}
			return member.Member.Name;
		}
	}

	public class MvxCommand : ICommand
	{
		private readonly Action _execute;
		private readonly Func<bool> _canExecute;

		public MvxCommand(Action execute, Func<bool> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		/// <summary>Never raised: a Click binding re-reads CanExecute on each view-model change.</summary>
		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute();
		}

		public void Execute(object parameter)
		{
			if (CanExecute(parameter))
			{
				_execute();
			}
		}
	}

	public class MvxCommand<T> : ICommand
	{
		private readonly Action<T> _execute;
		private readonly Func<T, bool> _canExecute;

		public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		/// <summary>Never raised: a Click binding re-reads CanExecute on each view-model change.</summary>
		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute(Cast(parameter));
		}

		public void Execute(object parameter)
		{
			if (CanExecute(parameter))
			{
				_execute(Cast(parameter));
			}
		}

		private static T Cast(object parameter)
		{
			if (parameter == null)
			{
				return default(T);
			}
			if (parameter is T typed)
			{
				return typed;
			}
			var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			return (T)(type.IsEnum ? Enum.Parse(type, parameter.ToString()) : Convert.ChangeType(parameter, type, CultureInfo.InvariantCulture));
		}
	}

	public interface IMvxApplication
	{
	}

	/// <summary>
	/// This stub is empty, unlike MvvmCross's MvxApplication, which offers Initialize and
	/// RegisterAppStart for choosing the first view model.
	/// </summary>
	public abstract class MvxApplication : IMvxApplication
	{
	}
}
