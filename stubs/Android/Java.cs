// Stand-in for Mono.Android: Java.Lang.Object, Android.OS (Bundle, IParcelable, Looper, Handler), Android.Runtime,
// Android.Util and Android.Text as the app calls them. Looper is the phone's main thread: a SynchronizationContext
// whose queue the device runs until the app is idle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public static implicit operator Object(string s) => s == null ? null : new JavaString(s);

		public virtual void Dispose()
		{
		}
	}

	/// <summary>A .NET string handed to a Java.Lang.Object slot (a view's Tag, an adapter's item).</summary>
	public sealed class JavaString : Object
	{
		private readonly string _value;

		public JavaString(string value)
		{
			_value = value;
		}

		public override string ToString() => _value;
	}

	public class Exception : System.Exception
	{
		public Exception(string message = null) : base(message)
		{
		}
	}
}

namespace Android.Runtime
{
	public interface IJavaObject
	{
	}
}

namespace Android.OS
{
	public interface IParcelable
	{
	}

	public class Bundle : Java.Lang.Object, IParcelable
	{
	}

	/// <summary>The main thread's message queue. Stub-only: Reset, Post, RunUntilIdle, Idle, Crash.</summary>
	public sealed class Looper
	{
		private readonly Queue<Action> _queue = new Queue<Action>();
		private Thread _thread;
		internal readonly LooperContext Context;

		private Looper()
		{
			Context = new LooperContext(this);
		}

		public static Looper MainLooper { get; private set; } = new Looper();

		/// <summary>Stub-only: a layout pass run whenever the queue is empty; returns true when it did work.</summary>
		public static Func<bool> Idle;

		/// <summary>Stub-only: gets each exception thrown by queued work (an app crash on a phone).</summary>
		public static Action<System.Exception> Crash;

		/// <summary>Stub-only: pending async void operations started on the main thread.</summary>
		public int PendingOperations;

		/// <summary>Stub-only: how many posted actions have run.</summary>
		public int Runs;

		/// <summary>Stub-only: true while the main thread runs an action.</summary>
		public volatile bool InAction;

		public static void Reset()
		{
			MainLooper = new Looper();
		}

		public bool IsCurrentThread => _thread == Thread.CurrentThread;

		public void Post(Action action)
		{
			lock (_queue)
			{
				_queue.Enqueue(action);
				Monitor.PulseAll(_queue);
			}
		}

		internal void Run(Action action)
		{
			InAction = true;
			try
			{
				action();
			}
			catch (System.Exception e)
			{
				if (Crash == null)
				{
					throw;
				}
				Crash(e);
			}
			finally
			{
				InAction = false;
			}
		}

		/// <summary>Stub-only: runs queued work on the calling thread until nothing is queued for settleMs and busy() is false.</summary>
		public void RunUntilIdle(Func<bool> busy = null, int settleMs = 150, int maxMs = 30000)
		{
			var old = SynchronizationContext.Current;
			var oldThread = _thread;
			SynchronizationContext.SetSynchronizationContext(Context);
			_thread = Thread.CurrentThread;
			var clock = Stopwatch.StartNew();
			try
			{
				while (true)
				{
					Action next = null;
					lock (_queue)
					{
						if (_queue.Count > 0)
						{
							next = _queue.Dequeue();
						}
					}
					if (next != null)
					{
						Runs++;
						Run(next);
						continue;
					}
					if (Idle != null && Idle())
					{
						continue;
					}
					lock (_queue)
					{
						if (_queue.Count == 0)
						{
							Monitor.Wait(_queue, settleMs);
						}
						if (_queue.Count > 0)
						{
							continue;
						}
					}
					if (busy != null && busy() && clock.ElapsedMilliseconds < maxMs)
					{
						continue;
					}
					break;
				}
			}
			finally
			{
				_thread = oldThread;
				SynchronizationContext.SetSynchronizationContext(old);
			}
		}
	}

	internal sealed class LooperContext : SynchronizationContext
	{
		private readonly Looper _looper;

		public LooperContext(Looper looper)
		{
			_looper = looper;
		}

		public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

		public override void OperationStarted() => Interlocked.Increment(ref _looper.PendingOperations);

		public override void OperationCompleted() => Interlocked.Decrement(ref _looper.PendingOperations);

		public override SynchronizationContext CreateCopy() => this;
	}

}

namespace Android.Util
{
	public enum ComplexUnitType
	{
		Sp = 2
	}

}

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		ClassText = 1,
		ClassNumber = 2,
		NumberFlagDecimal = 8192,
		TextVariationPassword = 128
	}

	public class TextChangedEventArgs : EventArgs
	{
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
	}
}

namespace Android.Text.Method
{
	/// <summary>Nothing in the app calls a member of this namespace; the class keeps it in existence.</summary>
	public class PasswordTransformationMethod : Java.Lang.Object
	{
	}
}
